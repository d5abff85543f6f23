using System;
using System.IO;
using Excel = Microsoft.Office.Interop.Excel;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace SolverStudio.Tests
{
    /// <summary>
    /// Starts the add-in in a new stand-in Excel the way the host program does (ExcelHost.Program.LoadAddIn).
    /// </summary>
    public static class AddInFixture
    {
        public static ThisAddIn Start(out Excel.Application application)
        {
            application = new Excel.Application();
            // Excel has one active manager; one left by an earlier test's Excel is let go
            if (WorkBookMgr.ActiveWorkBookMgr != null)
                WorkBookMgr.ActiveWorkBookMgr.Workbook_WorkbookDeactivate();
            return (ThisAddIn)ExcelHost.Program.LoadAddIn(typeof(ThisAddIn).Assembly.Location, application);
        }

        public static string TempDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "sstest-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Directory.CreateDirectory(dir);
            return dir;
        }
    }
}
