// PLACEHOLDER: to be written
using System.Windows.Forms;
namespace SolverStudio
{
    public static class DialogExtensions
    {
        public static DialogResult ShowDialogWithExcelAsParent(this Form form) { throw new System.NotImplementedException(); }
    }
}
