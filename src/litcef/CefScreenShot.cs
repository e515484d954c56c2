/*
 * Takes a screenshot of a web element in the currently selected embedded browser tab, then either
 * puts it on the clipboard or saves it as an image file. Execute turns the configured XPath into a
 * script, runs it in the chosen frame, and decodes the base64 text the script returns into a
 * bitmap. Validate and ShowConfig first make sure the shared CefLoad instance exists and its home
 * browser is loaded, so that a selected tab's browser is available before Execute runs.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CefSharp.WinForms;
using litcore.ictype;
using litcore.iecef;
using litsdk;

// ReSharper disable once CheckNamespace

namespace litcef
{
    [ActivityInfo(Name = "网页截图", IsFront = false, IsWinForm = true, RefFile = "CefSharp", Index = 20)]
    public class CefScreenShot : ScreenShot
    {
        public override void Execute(ActivityContext context)
        {
            CefLoad.LoadBrowser();

            // Works on whichever tab CefLoad.CefUI_Select currently points at; the tab-switch
            // activity is what changes that selection.
            var browser = CefLoad.CefUI_Select.browser;
            object result;
            switch (ScreenShotType)
            {
                case ScreenShotType.Browser:
                {
                    // Variables in the XPath are replaced first, and an empty result is rejected
                    // before any frame lookup.
                    var xpath = context.ReplaceVar(XPathStr);
                    if (xpath == "") throw new Exception("未选择元素");
                    var frame = CefLoad.GetIframe(browser, FrameName);
                    if (frame == null) throw new Exception(@"未找到Iframe元素:" + FrameName);
                    // Entries separated by a comma and a space become separate lines, so "a, b"
                    // becomes the list ["a", "b"] that is passed to the script builder.
                    var strJs = XPath.CefImageByXPathJs(xpath.Replace(", ", "\n")
                        .Split('\n').ToList(), false);
                    // Blocks on the task's Result until the script finishes; the third argument is
                    // the script's start line. A null value means the script produced no image and
                    // leads to the failure branch below.
                    result = frame.EvaluateScriptAsync(strJs, @"", 1).Result.Result;

                    if (result != null)
                    {
                        var imageBytes = Convert.FromBase64String(result.ToString());
                        context.GetStr(SaveFilePathVarName);
                        var bmp = new Bitmap(new MemoryStream(imageBytes));
                        // The clipboard branch returns at once, so no file is written and the path
                        // variable is left as it was.
                        if (SaveToClipboard)
                        {
                            Clipboard.SetImage(Image.FromHbitmap(bmp.GetHbitmap()));
                            API.WriteLog("截图已写入剪贴板");
                            return;
                        }
                        else
                        {
                            // With UseTempPath a new temporary file is created and its path is
                            // stored back in the variable so later activities can find the image;
                            // otherwise the path is read from that variable.
                            var tmpFilename = UseTempPath
                                ? Path.GetTempFileName()
                                : context.GetStr(SaveFilePathVarName);
                            if (UseTempPath) context.SetVarStr(SaveFilePathVarName, tmpFilename);

                            // Any format name other than Jpeg, Bmp or Png falls back to Jpeg.
                            switch (ImageFormat)
                            {
                                case "Jpeg":
                                    bmp.Save(tmpFilename, System.Drawing.Imaging.ImageFormat.Jpeg);
                                    break;
                                case "Bmp":
                                    bmp.Save(tmpFilename, System.Drawing.Imaging.ImageFormat.Bmp);
                                    break;
                                case "Png":
                                    bmp.Save(tmpFilename, System.Drawing.Imaging.ImageFormat.Png);
                                    break;
                                default:
                                    bmp.Save(tmpFilename, System.Drawing.Imaging.ImageFormat.Jpeg);
                                    break;
                            }

                            bmp.Dispose();
                            API.WriteLog(@"页面截图已保存：" + tmpFilename);
                        }
                    }
                    else
                    {
                        throw new Exception(@"截图失败");
                    }

                    break;
                }
                // Other screenshot types do nothing in this activity.
                default:
                {
                    break;
                }
            }
        }

        public override void Validate(ActivityContext context)
        {
            // The lazy instance is created only when a main form exists, so validation without a
            // UI does not build a browser.
            if (!CefLoad.LazyInstance.IsValueCreated && API.GetMainForm != null) CefLoad.LazyInstance.Value.LoadHomeBrowser();
            base.Validate(context);
        }

        public override void ShowConfig()
        {
            if (!CefLoad.LazyInstance.IsValueCreated) CefLoad.LazyInstance.Value.LoadHomeBrowser();
            // FullSupport is cleared before the base configuration dialog runs.
            FullSupport = false;
            base.ShowConfig();
        }

        public override ActivityGroup Group => ActivityGroup.WebBrowser;
    }
}
