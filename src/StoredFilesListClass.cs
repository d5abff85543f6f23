// PLACEHOLDER: to be written
using System.Collections.Generic;
using System.Xml.Serialization;
using Excel = Microsoft.Office.Interop.Excel;
namespace SolverStudio
{
    public class StoredFilesListClass
    {
        [XmlIgnore] public WorkBookMgr WorkBookMgr { get; set; }
        public StoredFile Get(Excel.Worksheet worksheet) { throw new System.NotImplementedException(); }
        public bool DeleteOrphannedModels() { throw new System.NotImplementedException(); }
        public bool IsEmpty() { throw new System.NotImplementedException(); }
        public string utf8XMLString() { throw new System.NotImplementedException(); }
        public void ConvertWorksheetNameToReference(Excel.Workbook workbook) { throw new System.NotImplementedException(); }
    }
}
