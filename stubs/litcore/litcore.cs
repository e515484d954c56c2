// Stand-in for litcore, the host's core activity definitions (no registry serves it): the settings
// that litcef's activities read and set, the enums that they name and the scripts that they run.
using System;
using System.Collections.Generic;
using System.Linq;
using litsdk;
using Newtonsoft.Json;

namespace litcore.ictype
{
    public enum XPathType { GetAttValue, SetAttValue, Click }

    public enum ScreenShotType { Browser }

    public enum ScrollType { Top, Button, Up, Down }

    public enum SwitchTabType { NewTab, Last, CloseAndChangeDefault, Close }
}

namespace litcore.iecef
{
    using litcore.ictype;

    public abstract class Navigate : ProcessActivity
    {
        public string Url { get; set; } = "";
        public string Referer { get; set; } = "";
        public bool NewWindow { get; set; }
        public int TimeOutSenconds { get; set; } = 30;
        public bool SupportReferer { get; set; } = true;
    }

    public abstract class PageInfo : ProcessActivity
    {
        public string HtmlVarName { get; set; } = "";
        public string UrlVarName { get; set; } = "";
        public string TitleVarName { get; set; } = "";
        public string ImagesVarName { get; set; } = "";
        public string HrefsVarName { get; set; } = "";

        /// <summary>
        /// Each URL made absolute against the page's address, in order.
        /// </summary>
        public static List<string> FillUrl(List<string> urls, string pageAddress) =>
            urls.Select(u => Uri.TryCreate(new Uri(pageAddress), u, out var url) ? url.AbsoluteUri : u).ToList();
    }

    public abstract class Proxy : ProcessActivity
    {
        public string ProxySetting { get; set; } = "";
    }

    public abstract class RunJs : ProcessActivity
    {
        public string JsCode { get; set; } = "";
        public string FrameName { get; set; } = "";
        public string SaveVarName { get; set; } = "";
        public bool SupportSaveJsReturn { get; set; }
    }

    public abstract class ScreenShot : ProcessActivity
    {
        public ScreenShotType ScreenShotType { get; set; }
        public string XPathStr { get; set; } = "";
        public string FrameName { get; set; } = "";
        public bool SaveToClipboard { get; set; }
        public bool UseTempPath { get; set; }
        public string SaveFilePathVarName { get; set; } = "";
        public string ImageFormat { get; set; } = "Png";
        public bool FullSupport { get; set; } = true;
    }

    public abstract class Scroll : ProcessActivity
    {
        public ScrollType ScrollType { get; set; }
        public string ScrollBy { get; set; } = "100";
    }

    public abstract class SwitchTab : ProcessActivity
    {
        public SwitchTabType SwitchTabType { get; set; }
        public string TabName { get; set; } = "";
        public bool DefaultTab { get; set; }
        public bool LastTab { get; set; }
        public bool UseRegex { get; set; }
    }

    public abstract class ToPdf : ProcessActivity
    {
        public string PdfPath { get; set; } = "";
        public int ScaleFactor { get; set; } = 100;
    }

    public abstract class XPath : ProcessActivity
    {
        public XPathType XPathType { get; set; }
        public string XPathStr { get; set; } = "";
        public string FrameName { get; set; } = "";
        public string Attribute { get; set; } = "innerText";
        public string RWVarName { get; set; } = "";

        /// <summary>
        /// Milliseconds to wait after the action.
        /// </summary>
        public int Sleep { get; set; }

        /// <summary>
        /// A script that finds, into E, every element of each XPath line in the frame where it runs,
        /// then runs body with the attribute name in a.
        /// </summary>
        static string ForEach(List<string> lines, string attribute, string body) =>
            "(function(){var a=" + JsonConvert.SerializeObject(attribute) + ",E=[];" + JsonConvert.SerializeObject(lines) +
            ".forEach(function(x){x=x.trim();if(!x)return;var s=document.evaluate(x,document,null,7,null);" +
            "for(var i=0;i<s.snapshotLength;i++)E.push(s.snapshotItem(i))});" + body + "})()";

        /// <summary>
        /// A JSON array of the attribute of every element found: its DOM property of that name
        /// where it has one, else its attribute.
        /// </summary>
        public static string CefGetAttByXPathJs(List<string> lines, string attribute, bool _) => ForEach(lines, attribute,
            "return JSON.stringify(E.map(function(e){var v=e[a];return v!=null&&typeof v!='object'&&typeof v!='function'?String(v):e.getAttribute(a)}))");

        public static string CefSetAttByXPathJs(List<string> lines, string attribute, string value, bool _) => ForEach(lines, attribute,
            "var v=" + JsonConvert.SerializeObject(value) + ";E.forEach(function(e){if(a in e)e[a]=v;else e.setAttribute(a,v)});return String(E.length>0)");

        public static string CefClickByXPathJs(List<string> lines, string attribute, bool _) => ForEach(lines, attribute,
            "E.forEach(function(e){e.click()});return String(E.length>0)");

        /// <summary>
        /// A Promise of the Base64 PNG of the first element found: an img or canvas drawn as it is,
        /// any other element through an SVG foreignObject copy of its markup; null when none is found.
        /// </summary>
        public static string CefImageByXPathJs(List<string> lines, bool _) => ForEach(lines, "", @"var e=E[0];if(!e)return null;
return new Promise(function(ok,no){var r=e.getBoundingClientRect(),w=Math.ceil(r.width)||1,h=Math.ceil(r.height)||1,c=document.createElement('canvas');
c.width=w;c.height=h;var d=function(s){c.getContext('2d').drawImage(s,0,0,w,h);ok(c.toDataURL('image/png').split(',')[1])};
if(e.tagName=='CANVAS'||e.tagName=='IMG')return d(e);
var i=new Image();i.onload=function(){try{d(i)}catch(x){no(x)}};i.onerror=no;
i.src='data:image/svg+xml;charset=utf-8,'+encodeURIComponent('<svg xmlns=""http://www.w3.org/2000/svg"" width=""'+w+'"" height=""'+h+'""><foreignObject width=""100%"" height=""100%"">'+new XMLSerializer().serializeToString(e)+'</foreignObject></svg>')})");

        public static string GetRnd() => "r" + Guid.NewGuid().ToString("N");

        /// <summary>
        /// The helper injected into each page loaded while a flow is designed: records the XPath of
        /// each element clicked, and defines the $ that the picking script calls; its bind gives the
        /// XPath clicked since the last call, else null.
        /// </summary>
        public static string GetAfterLoadJs() => @"(function(){if(window.$&&$.litcef)return;var p=null,H={};
function x(e){if(e.id)return '//*[@id=""'+e.id+'""]';var s='';for(;e&&e.nodeType==1;e=e.parentNode){var i=1,b=e.previousElementSibling;
for(;b;b=b.previousElementSibling)if(b.tagName==e.tagName)i++;s='/'+e.tagName.toLowerCase()+'['+i+']'+s}return s}
document.addEventListener('click',function(e){p=x(e.target)},true);
window.$=function(s){var n=typeof s=='string'?[].slice.call(document.querySelectorAll(s)):[s],w={length:n.length,
blur:function(){n.forEach(function(e){e.blur&&e.blur()});return w},
focus:function(){n.forEach(function(e){e.focus&&e.focus()});return w},
unbind:function(t){t.split(' ').forEach(function(k){n.forEach(function(e){e.removeEventListener(k.split('.')[0],H[k])})});return w},
bind:function(t,f){t.split(' ').forEach(function(k){H[k]=f;n.forEach(function(e){e.addEventListener(k.split('.')[0],f)})});var r=p;p=null;return r}};
return w};$.litcef=1})()";
    }
}
