/*
 * Selects, creates or closes embedded browser tabs by name and records the chosen one in
 * CefLoad.CefUI_Select, which the other browser activities act on. Execute first scans every open
 * tab page of exact type CefUI, keeping the full list and the last tab whose name equals the
 * resolved tab name. NewTab either reuses that match or adds a new tab. The other modes pick a
 * target by default, last, regex or exact name, and then select it, close it, or close every other
 * tab. The home tab held by CefUI.Instance is never closed here.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using litsdk;

// ReSharper disable once CheckNamespace

namespace litcef
{
    [litsdk.ActivityInfo(Name = "标签页切换", IsFront = false, IsWinForm = true, RefFile = "CefSharp", Index = 36)]
    public class CefSwitchTab : litcore.iecef.SwitchTab
    {
        public override void Execute(litsdk.ActivityContext context)
        {
            CefLoad.LoadBrowser();

            var tabName = context.ReplaceVar(TabName);
            CefUI tmpCefUi = null;
            var listCefUiTab = new List<CefUI>();

            foreach (var tab in litsdk.API.GetTabPages())
            {
                // The exact type comparison skips any tab that is not a CefUI itself, including
                // subclasses.
                if (tab.GetType() != typeof(CefUI)) continue;

                var cefUiTab = tab as CefUI;
                listCefUiTab.Add(cefUiTab);

                // Later matches overwrite earlier ones, so when names repeat the last such tab
                // wins here, while Find below returns the first.
                if (cefUiTab.AccessibleName != tabName) continue;

                tmpCefUi = cefUiTab;
            }

            if (SwitchTabType == litcore.ictype.SwitchTabType.NewTab)
            {
                if (tmpCefUi != null)
                {
                    CefLoad.CefUI_Select = tmpCefUi;
                    litsdk.API.WriteLog(@"已选中CefUi标签页：" + tabName);
                    return;
                }

                tmpCefUi = new CefUI();

                tmpCefUi.AccessibleName = tabName;
                litsdk.API.AddTabPage(tmpCefUi);
                CefLoad.CefUI_Select = tmpCefUi;

                litsdk.API.WriteLog(@"已选中CefUi标签页：" + tabName);
                return;
            }

            // The flags are checked in order, so DefaultTab takes precedence over LastTab, and
            // both take precedence over UseRegex.
            if (DefaultTab)
            {
                tmpCefUi = CefUI.Instance;
            }
            else if (LastTab)
            {
                // Throws an index exception when no CefUI tab is open.
                tmpCefUi = listCefUiTab[listCefUiTab.Count - 1];
            }
            else if (UseRegex)
            {
                foreach (var tab in listCefUiTab)
                    if (Regex.IsMatch(tab.AccessibleName, tabName))
                    {
                        tmpCefUi = tab;
                        break;
                    }
            }
            else
            {
                tmpCefUi = listCefUiTab.Find(a => a.AccessibleName == tabName);
            }

            if (tmpCefUi == null) throw new Exception(@"未找到CefUi标签页");

            switch (SwitchTabType)
            {
                case litcore.ictype.SwitchTabType.Last:
                    CefLoad.CefUI_Select = tmpCefUi;
                    litsdk.API.WriteLog(@"已选中CefUi标签页：" + tmpCefUi.AccessibleName);
                    break;
                case litcore.ictype.SwitchTabType.CloseAndChangeDefault:
                    if (tmpCefUi.Equals(CefUI.Instance)) throw new Exception(@"默认标签页不能关闭");
                    // The browser is disposed before the tab is removed, and the selection then
                    // falls back to the home tab even if a different tab was selected.
                    tmpCefUi.browser.Dispose();
                    litsdk.API.CloseTabPage(tmpCefUi);
                    CefLoad.CefUI_Select = CefUI.Instance;

                    litsdk.API.WriteLog(@"已选中CefUi标签页：" + CefLoad.CefUI_Select.AccessibleName);
                    break;
                case litcore.ictype.SwitchTabType.Close:
                {
                    var isCloseSelect = false;
                    foreach (var cefUiTab in listCefUiTab)
                    {
                        if (cefUiTab.Equals(tmpCefUi)) continue;
                        if (cefUiTab.Equals(CefUI.Instance)) continue;

                        cefUiTab.Dispose();
                        // Tracks whether a closed tab held the selected browser, so that the
                        // selection can be moved to the home tab afterwards.
                        isCloseSelect |= cefUiTab.browser.Equals(CefLoad.CefUI_Select.browser);
                        litsdk.API.CloseTabPage(cefUiTab);
                    }

                    if (isCloseSelect) CefLoad.CefUI_Select = CefUI.Instance;
                    litsdk.API.WriteLog(@"已关闭其他CefUi标签页，保留：" + tmpCefUi.AccessibleName);
                    break;
                }
                default:
                    break;
            }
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
