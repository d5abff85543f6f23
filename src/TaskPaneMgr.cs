// PLACEHOLDER: to be written
using Microsoft.Office.Tools;
namespace SolverStudio
{
    public class TaskPaneMgr
    {
        public static TaskPaneMgr GetTaskPaneMgr(Microsoft.Office.Interop.Excel.Workbook workbook) { throw new System.NotImplementedException(); }
        public static CustomTaskPane SharedTaskPane { get { throw new System.NotImplementedException(); } }
        public CustomTaskPane TaskPane { get { throw new System.NotImplementedException(); } }
        public CustomTaskPane ViewerTaskPane { get { throw new System.NotImplementedException(); } }
        public TaskPaneUserControl TaskPaneControl { get { throw new System.NotImplementedException(); } }
        public TaskPaneUserControl2 ViewerTaskPaneControl { get { throw new System.NotImplementedException(); } }
        public WorkBookMgr OwningWorkBookMgr { get; set; }
        public void SetLanguage(string languageName) { throw new System.NotImplementedException(); }
    }
}
