/*
 * Scrolls the page in the currently selected embedded browser tab to the top or the bottom, or up
 * or down by a pixel amount taken from a variable-expanded setting. Each case sends a short script
 * to the main frame without waiting for it, then pauses before returning. Validate and ShowConfig
 * make sure the shared CefLoad instance and its home browser exist first.
 */
using System;
using System.Threading;

// ReSharper disable once CheckNamespace

namespace litcef
{
    [litsdk.ActivityInfo(Name = "滚动条移动", IsFront = false, IsWinForm = true, RefFile = "CefSharp", Index = 48)]
    public class CefScroll : litcore.iecef.Scroll
    {
        public override void Execute(litsdk.ActivityContext context)
        {
            CefLoad.LoadBrowser();
            var browser = CefLoad.CefUI_Select.browser;
            switch (ScrollType)
            {
                case litcore.ictype.ScrollType.Top:
                    browser.GetBrowser().MainFrame.ExecuteJavaScriptAsync(@"window.scrollTo(0,0)", @"", 1);
                    litsdk.API.WriteLog(@"页面已滚动到顶部");
                    break;
                case litcore.ictype.ScrollType.Button:
                    // A very large y offset scrolls as far down as the page allows, because the
                    // browser clamps it to the maximum scroll position.
                    browser.GetBrowser().MainFrame.ExecuteJavaScriptAsync(@"window.scrollTo(0,9999999)", @"", 1);
                    litsdk.API.WriteLog(@"页面已滚动到底部");
                    break;
                case litcore.ictype.ScrollType.Up:
                case litcore.ictype.ScrollType.Down:
                {
                    var tmpScrollBy = context.ReplaceVar(ScrollBy);
                    if (int.TryParse(tmpScrollBy, out var tmp))
                    {
                        // Up is made by negating the distance: a setting of 200 scrolls by
                        // (0,-200), and Down scrolls by (0,200).
                        if (ScrollType == litcore.ictype.ScrollType.Up) tmp = 0 - tmp;
                        browser.GetBrowser().MainFrame.ExecuteJavaScriptAsync(
                            $@"window.scrollBy(0,{tmp})", @"", 1);
                        if (ScrollType == litcore.ictype.ScrollType.Down)
                            litsdk.API.WriteLog(@"页面向下滚动（相对）：" + tmpScrollBy + @"单位:px");
                        else
                            litsdk.API.WriteLog(@"页面向上滚动（相对）：" + tmpScrollBy + @"单位:px");
                    }
                    else
                    {
                        // A value that is not an integer stops the activity with an exception, for
                        // either direction.
                        throw new Exception(@"向上滚动的距离无效：" + tmpScrollBy);
                    }

                    break;
                }
                default:
                    break;
            }

            // The script calls are not awaited, so this fixed 300 ms pause is the only wait before
            // the next activity. It also runs for scroll types that no case handles.
            Thread.Sleep(300);
        }

        public override void Validate(litsdk.ActivityContext context)
        {
            if (!CefLoad.LazyInstance.IsValueCreated && litsdk.API.GetMainForm != null)
                CefLoad.LazyInstance.Value.LoadHomeBrowser();
            base.Validate(context);
        }

        public override void ShowConfig()
        {
            if (!CefLoad.LazyInstance.IsValueCreated) CefLoad.LazyInstance.Value.LoadHomeBrowser();

            base.ShowConfig();
        }

        public override litsdk.ActivityGroup Group => litsdk.ActivityGroup.WebBrowser;
    }
}
