using System.Collections.Generic;
using System.Linq;
using Excel = Microsoft.Office.Interop.Excel;

namespace SolverStudio
{
    /// <summary>
    /// Maps each managed workbook to its WorkBookMgr.
    /// </summary>
    public class WorkBookMgrs : Dictionary<Excel.Workbook, WorkBookMgr>
    {
        ThisAddIn _thisAddIn;

        public WorkBookMgrs(ThisAddIn thisAddIn)
        {
            _thisAddIn = thisAddIn;
        }

        /// <summary>
        /// Drops the managers whose workbook has been closed (WorkBookMgr.Workbook is then null).
        /// </summary>
        public void PurgeWorkBookMgrsOfClosedWorkBooks()
        {
            foreach (var entry in this.Where(kv => kv.Value.Workbook == null).ToList())
                Remove(entry.Key);
        }
    }
}
