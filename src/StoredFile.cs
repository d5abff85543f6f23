// PLACEHOLDER: to be written
using System.Xml.Serialization;
using Excel = Microsoft.Office.Interop.Excel;
namespace SolverStudio
{
    public class StoredFile
    {
        public string WorksheetNameAsStored { get; set; }
        [XmlIgnore] public Excel.Worksheet Worksheet { get; set; }
        public string FileText { get; set; }
        public string LanguageName { get; set; }
        public int EditorSelectionStart { get; set; }
        public int EditorSelectionEnd { get; set; }
        public int EditorFirstVisibleLine { get; set; }
        public bool ModelPaneVisible { get; set; }
    }
}
