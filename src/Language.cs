// PLACEHOLDER: to be written
using Excel = Microsoft.Office.Interop.Excel;
namespace SolverStudio
{
    public class Language
    {
        public string DisplayName { get { throw new System.NotImplementedException(); } }
        public bool IsAvailable { get { throw new System.NotImplementedException(); } }
        public void RunModel(Excel.Worksheet worksheet, StoredFile storedFile) { throw new System.NotImplementedException(); }
    }
}
