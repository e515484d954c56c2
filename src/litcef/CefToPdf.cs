/*
 * Exports the page in the currently selected CefUI browser to a PDF file as a workflow activity.
 * Execute makes sure the browsers are loaded, resolves variables in the configured path, applies
 * the scale factor and prints. Validate and ShowConfig first make sure the lazily created loader
 * exists and its home browser is loaded.
 */
using System;
using CefSharp;
using litcore.iecef;
using litsdk;

namespace litcef
{
    [ActivityInfo(Name = "生成PDF", IsFront = false, Index = 44, IsWinForm = true, RefFile = "CefSharp")]
    public class CefToPdf : ToPdf
    {
        public override void Execute(ActivityContext context)
        {
            CefLoad.LoadBrowser();

            var browser = CefLoad.CefUI_Select.browser;

            string pdfPath = context.ReplaceVar(PdfPath);

            CefSharp.PdfPrintSettings printSetting = new CefSharp.PdfPrintSettings();
            printSetting.ScaleFactor = ScaleFactor;
            // Waits until the PDF is written; a failed export ends the activity.
            if (!browser.GetMainFrame().Browser.PrintToPdfAsync( pdfPath, printSetting).Result)
                throw new Exception("生成PDF失败：" + pdfPath);
            API.WriteLog("生成PDF路径：" + pdfPath);
        }
        public override void Validate(ActivityContext context)
        {
            // The loader is created here only when the main-form accessor is set. Once the loader
            // exists, LoadHomeBrowser is not called again.
            if (!CefLoad.LazyInstance.IsValueCreated && API.GetMainForm != null)
            {
                CefLoad.LazyInstance.Value.LoadHomeBrowser();
            }

            base.Validate(context);
        }
        public override void ShowConfig()
        {
            if (!CefLoad.LazyInstance.IsValueCreated)
            {
                CefLoad.LazyInstance.Value.LoadHomeBrowser();
            }

            base.ShowConfig();
        }

        public override ActivityGroup Group => ActivityGroup.Tab;

    }
}
