using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using litcore.ictype;
using Xunit;
using static litcef.Tests.Host;

namespace litcef.Tests
{
    [Collection("host")]
    public class ActivityTests
    {
        const string Box = "<div id='box' style='width:60px;height:30px;background:#0000ff'>box</div>";

        [Fact]
        public void Navigate_waits_until_the_page_stops_loading_or_the_timeout()
        {
            var server = Serve(line =>
            {
                if (line.Contains("never")) return null;
                Thread.Sleep(2500);
                return "<title>slow</title>";
            });
            var context = Context(("port", server.Port));
            var log = Run(context, Open("http://127.0.0.1:{port}/page"), Js("document.title", "title"));
            Assert.Equal("slow", context.GetStr("title"));
            Assert.DoesNotContain("操作超时", log);

            var navigate = Open("http://127.0.0.1:{port}/never");
            navigate.TimeOutSenconds = 2;
            Assert.Contains("操作超时", Run(context, navigate));
        }

        [Fact]
        public void PageInfo_gives_the_html_of_every_frame_the_url_title_and_absolute_image_and_link_urls()
        {
            Page("info-frame.html", "<p>FRAME-BODY</p>");
            var url = Page("info.html", "<title>info</title><img src='img/a.png'><a href='sub/b.html'>b</a><a href='https://example.org/c'>c</a><iframe src='info-frame.html'></iframe>");
            var context = Context();
            Run(context, Open(url), new CefPageInfo { HtmlVarName = "html", UrlVarName = "url", TitleVarName = "title", ImagesVarName = "images", HrefsVarName = "" });
            var html = context.GetStr("html");
            Assert.True(html.IndexOf("FRAME-BODY") > html.IndexOf("info-frame.html"));
            Assert.Equal(url, context.GetStr("url"));
            Assert.Equal("info", context.GetStr("title"));
            Assert.Equal(new[] { url.Replace("info.html", "img/a.png") }, context.Variables["images"]);
            Assert.False(context.Variables.ContainsKey(""));

            context = Context();
            Run(context, new CefPageInfo { HrefsVarName = "hrefs" });
            Assert.Equal(new[] { url.Replace("info.html", "sub/b.html"), "https://example.org/c" }, context.Variables["hrefs"]);
        }

        [Fact]
        public void Proxy_sends_later_pages_through_the_server_until_it_is_cancelled()
        {
            var proxy = Serve(line => "<body>" + line + "</body>");
            var context = Context(("proxy", "127.0.0.1:" + proxy.Port));
            var log = Run(context, new CefProxy { ProxySetting = "{proxy}" }, Open("http://litcef.test/page"), Js("document.body.innerText", "body"));
            Assert.Contains("代理已设定为：127.0.0.1:" + proxy.Port, log);
            Assert.Equal("GET http://litcef.test/page HTTP/1.1", context.GetStr("body"));

            Assert.Contains("代理已被取消", Run(context, new CefProxy { ProxySetting = "" }, Open("http://litcef.test/other")));
            Assert.DoesNotContain(proxy.Requests, line => line.Contains("other"));
        }

        [Fact]
        public void RunJs_saves_the_value_of_the_script_run_in_the_frame_named()
        {
            Page("js-frame.html", "<p id='p'>in frame</p>");
            var context = Context(("n", 20));
            var inFrame = Js("document.getElementById('p').innerText", "text");
            inFrame.FrameName = "named";
            Run(context, Open(Page("js.html", "<iframe name='named' src='js-frame.html'></iframe>")), Js("{n} + 22", "sum"), inFrame);
            Assert.Equal("42", context.GetStr("sum"));
            Assert.Equal("in frame", context.GetStr("text"));

            Assert.Equal("未找到指定的Frame：nope", Error(new CefRunJs { JsCode = "1", FrameName = "nope" }));
        }

        [Fact]
        public void ScreenShot_saves_the_element_in_the_format_chosen_or_in_a_new_temp_file()
        {
            var file = PathOf("box.jpg");
            var context = Context(("file", file));
            Run(context, Open(Page("shot.html", Box)),
                new CefScreenShot { XPathStr = "//*[@id='box']", SaveFilePathVarName = "file", ImageFormat = "Jpeg" },
                new CefScreenShot { XPathStr = "//*[@id='box']", SaveFilePathVarName = "temp", UseTempPath = true, ImageFormat = "Png" });
            using (var jpeg = new Bitmap(file))
            {
                Assert.Equal(ImageFormat.Jpeg, jpeg.RawFormat);
                Assert.Equal(new Size(60, 30), jpeg.Size);
                Assert.True(jpeg.GetPixel(30, 20).B > 200 && jpeg.GetPixel(30, 20).R < 50);
            }
            Assert.NotEqual(file, context.GetStr("temp"));
            using (var png = new Bitmap(context.GetStr("temp")))
                Assert.Equal(ImageFormat.Png, png.RawFormat);
        }

        [Fact]
        public void ScreenShot_fails_without_an_xpath_a_frame_or_an_element()
        {
            Assert.Equal("未选择元素", Error(new CefScreenShot { XPathStr = "" }));
            Assert.Equal("未找到Iframe元素:nope", Error(new CefScreenShot { XPathStr = "//div", FrameName = "nope" }));
            Assert.Equal("截图失败", Error(new CefScreenShot { XPathStr = "//*[@id='none']" }));
        }

        [Fact]
        public void Scroll_moves_to_the_top_the_bottom_or_by_the_distance()
        {
            var context = Context(("by", "300"));
            Run(context, Open(Page("scroll.html", "<div style='height:5000px'></div>")),
                new CefScroll { ScrollType = ScrollType.Down, ScrollBy = "{by}" }, Js("scrollY", "down"),
                new CefScroll { ScrollType = ScrollType.Up, ScrollBy = "100" }, Js("scrollY", "up"),
                new CefScroll { ScrollType = ScrollType.Button }, Js("scrollY", "bottom"),
                new CefScroll { ScrollType = ScrollType.Top }, Js("scrollY", "top"));
            Assert.Equal(new[] { "300", "200", "0" }, new[] { "down", "up", "top" }.Select(context.GetStr));
            Assert.True(int.Parse(context.GetStr("bottom")) > 4000);

            Assert.Equal("向上滚动的距离无效：1.5", Error(new CefScroll { ScrollType = ScrollType.Down, ScrollBy = "1.5" }));
        }

        [Fact]
        public void SwitchTab_opens_selects_and_closes_tabs()
        {
            var context = Context(("tab", "second"));
            Run(context, new CefSwitchTab { SwitchTabType = SwitchTabType.Last, DefaultTab = true }, Open(Page("tab-default.html", "<title>default</title>")),
                new CefSwitchTab { SwitchTabType = SwitchTabType.NewTab, TabName = "{tab}" }, Open(Page("tab.html", "<title>second</title>")),
                new CefSwitchTab { SwitchTabType = SwitchTabType.Last, DefaultTab = true }, Js("document.title", "default"),
                new CefSwitchTab { SwitchTabType = SwitchTabType.Last, UseRegex = true, TabName = "^sec" }, Js("document.title", "regex"),
                new CefSwitchTab { SwitchTabType = SwitchTabType.NewTab, TabName = "third" },
                new CefSwitchTab { SwitchTabType = SwitchTabType.Last, LastTab = true }, Js("document.title", "last"),
                new CefSwitchTab { SwitchTabType = SwitchTabType.Close, TabName = "second" });
            Assert.Equal("default", context.GetStr("default"));
            Assert.Equal("second", context.GetStr("regex"));
            Assert.Equal("", context.GetStr("last"));
            var names = litsdk.API.GetTabPages().Select(t => t.AccessibleName).ToList();
            Assert.Contains("second", names);
            Assert.Contains("当前选择浏览器", names);
            Assert.DoesNotContain("third", names);

            var log = Run(context, new CefSwitchTab { SwitchTabType = SwitchTabType.CloseAndChangeDefault, TabName = "second" }, Js("document.title", "after"));
            Assert.Contains("已选中CefUi标签页：当前选择浏览器", log);
            Assert.DoesNotContain("second", litsdk.API.GetTabPages().Select(t => t.AccessibleName));
            Assert.Equal("default", context.GetStr("after"));
        }

        [Fact]
        public void SwitchTab_fails_on_a_missing_tab_and_keeps_the_default_one()
        {
            Assert.Equal("未找到CefUi标签页", Error(new CefSwitchTab { SwitchTabType = SwitchTabType.Last, TabName = "missing" }));
            Assert.Equal("默认标签页不能关闭", Error(new CefSwitchTab { SwitchTabType = SwitchTabType.CloseAndChangeDefault, DefaultTab = true }));
        }

        [Fact]
        public void ToPdf_writes_the_page_at_the_path()
        {
            var pdf = PathOf("page.pdf");
            File.Delete(pdf);
            Run(Context(("pdf", pdf)), Open(Page("pdf.html", "<h1>PDF</h1>")), new CefToPdf { PdfPath = "{pdf}", ScaleFactor = 50 });
            Assert.StartsWith("%PDF", File.ReadAllText(pdf));

            var missing = PathOf("missing/page.pdf");
            Assert.Equal("生成PDF失败：" + missing, Error(new CefToPdf { PdfPath = missing }));
        }

        [Fact]
        public void XPath_gets_into_each_kind_of_variable_sets_and_clicks()
        {
            var context = Context(("text", ""), ("number", 0), ("list", new List<string> { "first" }), ("name", "litcef"));
            Run(context, Open(Page("xpath.html", "<span class='n'>42</span><span class='n'>7</span><input id='name'><button id='go' onclick=\"this.innerText='clicked '+document.getElementById('name').value\">go</button>")),
                new CefXPath { XPathType = XPathType.GetAttValue, XPathStr = "//span[@class='n']", Attribute = "className", RWVarName = "text" },
                new CefXPath { XPathType = XPathType.GetAttValue, XPathStr = "//span[@class='n']", Attribute = "innerText", RWVarName = "number" },
                new CefXPath { XPathType = XPathType.GetAttValue, XPathStr = "//span[1]\n//span[2]", Attribute = "innerText", RWVarName = "list" },
                new CefXPath { XPathType = XPathType.SetAttValue, XPathStr = "//*[@id='name']", Attribute = "value", RWVarName = "name" },
                new CefXPath { XPathType = XPathType.Click, XPathStr = "//*[@id='go']", Sleep = 300 },
                Js("document.getElementById('go').innerText", "button"));
            Assert.Equal("n", context.GetStr("text"));
            Assert.Equal(42, context.Variables["number"]);
            Assert.Equal(new[] { "first", "42", "7" }, context.Variables["list"]);
            Assert.Equal("clicked litcef", context.GetStr("button"));

            Assert.Equal("SetAttValue值为 NULL", Error(new CefXPath { XPathType = XPathType.SetAttValue, XPathStr = "//*[@id='none']", Attribute = "value" }));
            Assert.Equal("XPath为空", Error(new CefXPath { XPathStr = " " }));
            Assert.Equal("指定的FrameName错误:nope", Error(new CefXPath { XPathStr = "//span", FrameName = "nope" }));
        }
    }
}
