/*
 * Gathers information from the selected browser page into context variables: HTML source, address,
 * title, image URLs and link URLs. Each item is gathered only when its output variable name is
 * non-empty. Every asynchronous CefSharp call is waited on synchronously through .Result. Images
 * and links come from script resources joined into one script that ends by calling a function
 * named by rnd. The JSON array it returns is deserialized and passed to FillUrl together with the
 * page address.
 */
using CefSharp;
using CefSharp.WinForms;
using litcore.iecef;
using litsdk;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace litcef
{
    [ActivityInfo(Name = "页面信息", IsFront = false, IsWinForm = true, RefFile = nameof(CefSharp), Index = 28)]

    public class CefPageInfo : PageInfo
    {
        public override void Execute(ActivityContext context)
        {
            CefLoad.LoadBrowser();
            ChromiumWebBrowser chromeHost = CefLoad.CefUI_Select!.browser;
            // Generated once and used by both script calls; it is appended as "{rnd}();", so it
            // names the function each script invokes last.
            var rnd = XPath.GetRnd();

            if (string.IsNullOrEmpty(HtmlVarName) == false)
            {
                string html;
                // The main frame's source comes first, and the other frames' sources are appended
                // to it.
                html = chromeHost.GetBrowser().MainFrame
                .GetSourceAsync().Result;
                try
                {
                    // Any exception while enumerating or reading frames is swallowed, so html
                    // keeps whatever was joined before the failure.
                    foreach (var name in chromeHost.GetBrowser().GetFrameNames())
                    {
                        var frame = chromeHost.GetBrowser().GetFrame(name);
                        if (frame.IsMain)
                        {
                            // Skipped because the main frame's source is already in html.
                            continue;
                        }
                        html += frame.GetSourceAsync().Result;
                    }
                }
                catch
                {
                }
                // Stored even when the frame loop failed part way.
                context.SetVarStr(HtmlVarName!, html);
            }

            if (string.IsNullOrEmpty(UrlVarName) == false)
            {
                context.SetVarStr(UrlVarName!, chromeHost.Address);
            }

            if (string.IsNullOrEmpty(TitleVarName) == false)
            {
                string title = "";
                try
                {
                    // If the script result is null, ToString throws and the catch leaves the title
                    // as an empty string.
                    title = chromeHost.GetBrowser().MainFrame.EvaluateScriptAsync("document.title.toString()")
                        .Result.Result.ToString();
                }
                catch
                {
                }
                context.SetVarStr(this.TitleVarName!, title);
            }

            if (string.IsNullOrEmpty(this.ImagesVarName) == false)
            {
                List<string> imgList = new();
                // 获取图片地址
                var result = chromeHost.GetBrowser().MainFrame.EvaluateScriptAsync($"{Resources.Mutationobserver_pattern}{Resources.PageInfo_get_AllResource_pattern}{Resources.PageInfo_get_MultimediaResource_pattern}{Resources.PageInfo_get_ImageResource_pattern}{rnd}();", null, 1, null).Result.Result;
                // When the script returns nothing, the empty list from above is stored.
                if (result != null)
                {
                    // For example, a result of ["a.png","/b.png"] becomes a two-item list, which
                    // FillUrl then processes together with chromeHost.Address.
                    imgList = FillUrl(JsonConvert.DeserializeObject<List<string>>(result.ToString()!)!, chromeHost.Address!);
                }
                context.SetVarList(this.ImagesVarName!, imgList);
            }
            // href

            if (string.IsNullOrEmpty(this.HrefsVarName) == false)
            {
                List<string> hrefs = new();
                // 获取超链接
                var result = chromeHost.GetBrowser().MainFrame.EvaluateScriptAsync($"{Resources.Mutationobserver_pattern}{Resources.PageInfo_get_AllResource_pattern}{Resources.PageInfo_get_DocumentForHref_pattern}{Resources.PageInfo_get_ATagHrefResource_pattern}{rnd}();", null, 1, null).Result.Result;
                if (result != null)
                {
                    hrefs = FillUrl(JsonConvert.DeserializeObject<List<string>>(result.ToString()!)!, chromeHost.Address!);
                }
                context.SetVarList(this.HrefsVarName!, hrefs);
            }
            // Logged once, after every requested item has been stored.
            API.WriteLog("页面信息获取结束");
        }

        public override void Validate(ActivityContext context)
        {
            if (CefLoad.LazyInstance.IsValueCreated == false)
            {
                if (API.GetMainForm != null)
                {
                    CefLoad.LazyInstance.Value.LoadHomeBrowser();
                }
            }
            base.Validate(context);
        }

        public override void ShowConfig()
        {
            if (CefLoad.LazyInstance.IsValueCreated == false)
            {
                CefLoad.LazyInstance.Value.LoadHomeBrowser();
            }
            base.ShowConfig();
        }
        public override ActivityGroup Group => ActivityGroup.hy;
    }
}
