using System;
using Microsoft.Office.Tools.Ribbon;

namespace SolverStudio
{
    /// <summary>
    /// The add-in's ribbon tab: Show Model (a toggle), Solve, Examples, Settings and About.
    /// </summary>
    public class SolverStudioRibbon : RibbonBase
    {
        internal RibbonToggleButton ToggleBtnShowTaskPane;
        internal RibbonButton BtnSolve;
        internal RibbonButton BtnExamples;
        internal RibbonButton BtnSettings;
        internal RibbonButton BtnAbout;

        public SolverStudioRibbon()
        {
            RibbonTab tab = new RibbonTab { Label = "SolverStudio" };
            RibbonGroup group = new RibbonGroup { Label = "SolverStudio" };
            ToggleBtnShowTaskPane = new RibbonToggleButton { Name = "ToggleBtnShowTaskPane", Label = "Show Model" };
            BtnSolve = new RibbonButton { Name = "BtnSolve", Label = "Solve" };
            BtnExamples = new RibbonButton { Name = "BtnExamples", Label = "Examples" };
            BtnSettings = new RibbonButton { Name = "BtnSettings", Label = "Settings" };
            BtnAbout = new RibbonButton { Name = "BtnAbout", Label = "About" };
            ToggleBtnShowTaskPane.Click += (s, e) => Globals.ThisAddIn.Application_ToggleBtnShowTaskPane_Click(s, e);
            BtnSolve.Click += (s, e) => Globals.ThisAddIn.Application_BtnSolve_Click(s, e);
            BtnExamples.Click += (s, e) => Globals.ThisAddIn.ShowSolverStudioExamples();
            BtnSettings.Click += (s, e) => Globals.ThisAddIn.ShowSolverStudioSettings();
            BtnAbout.Click += (s, e) => DialogExtensions.ShowDialogWithExcelAsParent(new AboutForm());
            group.Items.AddRange(new RibbonControl[] { ToggleBtnShowTaskPane, BtnSolve, BtnExamples, BtnSettings, BtnAbout });
            tab.Groups.Add(group);
            Tabs.Add(tab);
            Globals.ThisAddIn.Application.WindowActivate += (wb, wn) => ShowTaskPaneState();
            Globals.ThisAddIn.Application.WindowDeactivate += (wb, wn) => ShowTaskPaneState();
        }

        /// <summary>
        /// Presses Show Model exactly when the active workbook's model pane is visible, so that a
        /// click, which flips the button before it runs, always flips the pane. Called when a
        /// model pane is shown or hidden and when a window is activated or deactivated.
        /// </summary>
        internal void ShowTaskPaneState()
        {
            WorkBookMgr mgr = WorkBookMgr.ActiveWorkBookMgr;
            ToggleBtnShowTaskPane.Checked = mgr != null && mgr.TaskPaneMgr.TaskPane.Visible;
        }
    }
}
