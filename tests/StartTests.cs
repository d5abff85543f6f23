/*
 * Checks the first Show Model click on a freshly started add-in. The click must create a manager
 * for the active workbook and make it the active manager. It must also show that workbook's pane
 * and leave the toggle checked.
 */
using Microsoft.Office.Tools.Ribbon;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

namespace SolverStudio.Tests
{
    public class StartTests
    {
        [Fact]
        public void ShowModelMakesAManagerForTheActiveWorkbookAndShowsItsPane()
        {
            Excel.Application app;
            ThisAddIn addIn = AddInFixture.Start(out app);
            Excel.Workbook wb = app.Workbooks.Add();
            SolverStudioRibbon ribbon = (SolverStudioRibbon)addIn.GetRibbons()[0];

            ribbon.ToggleBtnShowTaskPane.PerformClick();

            Assert.True(addIn._workBookMgrs.ContainsKey(wb));
            Assert.Same(addIn._workBookMgrs[wb], WorkBookMgr.ActiveWorkBookMgr);
            Assert.True(addIn.ActiveTaskPane.Visible);
            Assert.True(ribbon.ToggleBtnShowTaskPane.Checked);
        }
    }
}
