// PLACEHOLDER: to be written
using System.Windows.Forms;
using Microsoft.Office.Tools;
using Excel = Microsoft.Office.Interop.Excel;
namespace ExcelHost
{
    public class HostForm : Form
    {
        public HostForm(Excel.Application application) { }
        public void ShowAddIn(AddInBase addIn) { }
    }
}
