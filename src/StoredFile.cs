using System.Runtime.InteropServices;
using System.Xml.Serialization;
using Excel = Microsoft.Office.Interop.Excel;

namespace SolverStudio
{
    /// <summary>
    /// The model of one worksheet, as kept in the workbook's custom XML part: its text, language,
    /// editor positions and whether the model pane is shown.
    /// </summary>
    public class StoredFile
    {
        string _worksheetNameAsStored;

        /// <summary>
        /// The sheet's name; while the sheet exists it follows the sheet, so a renamed sheet keeps
        /// its model.
        /// </summary>
        public string WorksheetNameAsStored
        {
            get
            {
                try
                {
                    if (Worksheet != null)
                        _worksheetNameAsStored = Worksheet.Name;
                }
                catch (COMException)
                {
                }
                return _worksheetNameAsStored;
            }
            set { _worksheetNameAsStored = value; }
        }

        /// <summary>
        /// The live sheet; null when no sheet of the workbook has the stored name.
        /// </summary>
        [XmlIgnore]
        public Excel.Worksheet Worksheet { get; set; }

        public string FileText { get; set; }
        public string LanguageName { get; set; }
        public int EditorSelectionStart { get; set; }
        public int EditorSelectionEnd { get; set; }
        public int EditorFirstVisibleLine { get; set; }
        public bool ModelPaneVisible { get; set; }
    }
}
