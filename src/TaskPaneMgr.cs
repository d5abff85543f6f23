using System.Windows.Forms;
using Microsoft.Office.Tools;
using Excel = Microsoft.Office.Interop.Excel;

namespace SolverStudio
{
    /// <summary>
    /// Makes and holds the model pane and the viewer pane. When the pane is shared (Excel before
    /// 2013) one TaskPaneMgr serves every workbook; otherwise each workbook gets its own, whose
    /// panes belong to the workbook's window.
    /// </summary>
    public class TaskPaneMgr
    {
        static TaskPaneMgr _sharedTaskPaneMgr;
        CustomTaskPane _taskPane;
        CustomTaskPane _viewerTaskPane;
        TaskPaneUserControl _taskPaneControl;
        TaskPaneUserControl2 _viewerTaskPaneControl;

        /// <summary>
        /// A null workbook makes panes shown with every window.
        /// </summary>
        private TaskPaneMgr(Excel.Workbook workbook)
        {
            _taskPaneControl = new TaskPaneUserControl();
            _viewerTaskPaneControl = new TaskPaneUserControl2();
            _taskPane = AddPane(_taskPaneControl, "SolverStudio", workbook);
            _taskPane.VisibleChanged += (s, e) => Globals.Ribbon.ShowTaskPaneState();
            _viewerTaskPane = AddPane(_viewerTaskPaneControl, "SolverStudio Viewer", workbook);
        }

        private static CustomTaskPane AddPane(UserControl control, string title, Excel.Workbook workbook)
        {
            if (workbook == null)
                return Globals.ThisAddIn.CustomTaskPanes.Add(control, title);
            return Globals.ThisAddIn.CustomTaskPanes.Add(control, title, workbook.Windows[1]);
        }

        /// <summary>
        /// The shared TaskPaneMgr when the pane is shared, else a new one for the workbook.
        /// </summary>
        public static TaskPaneMgr GetTaskPaneMgr(Excel.Workbook workbook)
        {
            if (!Globals.ThisAddIn.TaskPaneIsShared)
                return new TaskPaneMgr(workbook);
            if (_sharedTaskPaneMgr == null)
                _sharedTaskPaneMgr = new TaskPaneMgr(null);
            return _sharedTaskPaneMgr;
        }

        /// <summary>
        /// The shared model pane; null when the pane is not shared or not made yet.
        /// </summary>
        public static CustomTaskPane SharedTaskPane
        {
            get { return _sharedTaskPaneMgr == null ? null : _sharedTaskPaneMgr.TaskPane; }
        }

        public CustomTaskPane TaskPane
        {
            get { return _taskPane; }
        }

        public CustomTaskPane ViewerTaskPane
        {
            get { return _viewerTaskPane; }
        }

        public TaskPaneUserControl TaskPaneControl
        {
            get { return _taskPaneControl; }
        }

        public TaskPaneUserControl2 ViewerTaskPaneControl
        {
            get { return _viewerTaskPaneControl; }
        }

        /// <summary>
        /// The WorkBookMgr whose model the pane shows; null when none.
        /// </summary>
        public WorkBookMgr OwningWorkBookMgr { get; set; }

        /// <summary>
        /// Shows the model's language in the pane's language menu.
        /// </summary>
        public void SetLanguage(string languageName)
        {
            _taskPaneControl.ShowLanguage(languageName);
        }
    }
}
