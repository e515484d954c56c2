using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using CefSharp;
using litcore.ictype;
using litsdk;
using Xunit;
using static litcef.Tests.Host;

namespace litcef.Tests
{
    [Collection("host")]
    public class BrowserTests
    {
        static CefXPath Click(string xpath, int sleep = 0) => new CefXPath { XPathType = XPathType.Click, XPathStr = xpath, Sleep = sleep };

        class Menu : IMenuModel
        {
            public bool Clear() => true;
        }

        [Fact]
        public void While_designing_each_element_clicked_reaches_SetXPath_and_a_right_click_pauses_picking()
        {
            var picked = new List<string>();
            var setXPath = API.SetXPath;
            var context = Context();
            API.GetDesignActivityContext = () => context;
            API.SetXPath = (name, xpaths) => { lock (picked) picked.AddRange(xpaths); };
            CefUI design = null;
            bool Picked(string xpath)
            {
                for (var i = 0; i < 30; i++, Thread.Sleep(100))
                    lock (picked) if (picked.Contains(xpath)) return true;
                return false;
            }
            try
            {
                Window.Invoke(new Action(() => API.AddTabPage(design = new CefUI { AccessibleName = "design" })));
                Run(context, new CefSwitchTab { SwitchTabType = SwitchTabType.Last, TabName = "design" },
                    Open(Page("design.html", "<p id='a'>a</p><div><span>b</span><span>c</span></div>")));
                Window.Invoke(new Action(() => Cursor.Position = design.PointToScreen(new Point(design.Width / 2, design.Height / 2))));
                Run(context, Click("//*[@id='a']"));
                Assert.True(Picked("//*[@id=\"a\"]"));

                design.browser.MenuHandler.RunContextMenu(design.browser, null, null, null, new Menu(), null);
                Run(context, Click("//span[2]"));
                Assert.False(Picked("/html[1]/body[1]/div[1]/span[2]"));
                design.browser.MenuHandler.RunContextMenu(design.browser, null, null, null, new Menu(), null);
                Assert.True(Picked("/html[1]/body[1]/div[1]/span[2]"));
            }
            finally
            {
                API.GetDesignActivityContext = null;
                API.SetXPath = setXPath;
                Run(context, new CefSwitchTab { SwitchTabType = SwitchTabType.CloseAndChangeDefault, TabName = "design" });
            }
        }

        [Fact]
        public void A_window_the_page_opens_loads_in_a_new_tab_when_the_browser_Tag_is_true_else_in_the_same_browser()
        {
            var popup = Page("popup.html", "<title>popup</title>");
            var opener = Open(Page("opener.html", "<button id='open' onclick=\"window.open('popup.html')\">open</button>"));
            opener.NewWindow = true;
            var context = Context();
            Run(context, opener, Click("//*[@id='open']", 2000),
                new CefSwitchTab { SwitchTabType = SwitchTabType.Last, TabName = popup }, Js("document.title", "title"),
                new CefSwitchTab { SwitchTabType = SwitchTabType.CloseAndChangeDefault, TabName = popup });
            Assert.Equal("popup", context.GetStr("title"));

            opener.NewWindow = false;
            Run(context, opener, Click("//*[@id='open']", 2000), Js("location.href", "same"));
            Assert.Equal(popup, context.GetStr("same"));
        }

        [Fact]
        public void Alert_confirm_and_prompt_are_accepted()
        {
            var context = Context();
            Run(context, Open(Page("dialogs.html", "<button id='b' onclick=\"alert('a');document.title=JSON.stringify([confirm('c'),prompt('p','d')])\">b</button>")),
                Click("//*[@id='b']"), Js("document.title", "answers"));
            Assert.Equal("[true,\"\"]", context.GetStr("answers"));
        }

        [Fact]
        public void A_download_is_saved_at_DefaultDownloadPath_and_dropped_while_it_is_empty()
        {
            var target = PathOf("download.txt");
            File.Delete(target);
            Run(Context(), Open(Page("download.html", "<a id='dl' href='data:text/plain,litcef-download' download='d.txt'>d</a>")));
            var handler = CefLoad.CefUI_Select.ClientDownloadHandler;
            handler.DefaultDownloadPath = target;
            Run(Context(), Click("//*[@id='dl']"));
            for (var i = 0; i < 50 && !File.Exists(target); i++) Thread.Sleep(100);
            Assert.Equal("litcef-download", File.ReadAllText(target));

            File.Delete(target);
            handler.DefaultDownloadPath = "";
            Run(Context(), Click("//*[@id='dl']", 1500));
            Assert.False(File.Exists(target));
        }

        [Fact]
        public void Each_request_the_page_makes_is_written_to_the_console()
        {
            var url = Page("requests.html", "<img src='requests.png'>");
            var log = Run(Context(), Open(url));
            Assert.Contains("GET " + url, log);
            Assert.Contains("GET " + url.Replace(".html", ".png"), log);
        }

        [Fact]
        public void ShowConfig_of_each_activity_brings_up_the_default_browser_and_opens_its_settings()
        {
            var activities = new ProcessActivity[] { new CefNavigate(), new CefPageInfo(), new CefProxy(), new CefRunJs(), new CefScreenShot(), new CefScroll(), new CefSwitchTab(), new CefToPdf(), new CefXPath() };
            var shown = new List<object>();
            Window.Invoke(new Action(() =>
            {
                var timer = new System.Windows.Forms.Timer { Interval = 100, Enabled = true };
                timer.Tick += (s, e) =>
                {
                    foreach (var dialog in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
                    {
                        shown.Add(dialog.Controls.OfType<PropertyGrid>().Single().SelectedObject);
                        dialog.Close();
                    }
                };
                foreach (var activity in activities) activity.ShowConfig();
                timer.Dispose();
            }));
            Assert.Equal(activities, shown);
            Assert.Contains(CefUI.Instance, API.GetTabPages());
            Assert.False(((CefNavigate)activities[0]).SupportReferer);
            Assert.True(((CefRunJs)activities[3]).SupportSaveJsReturn);
            Assert.False(((CefScreenShot)activities[4]).FullSupport);
        }
    }
}
