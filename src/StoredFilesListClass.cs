using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using Excel = Microsoft.Office.Interop.Excel;

namespace SolverStudio
{
    /// <summary>
    /// The models of a workbook, one per worksheet, serialized into the workbook's custom XML part
    /// in the add-in's XML namespace.
    /// </summary>
    public class StoredFilesListClass
    {
        List<StoredFile> _storedFiles = new List<StoredFile>();

        public List<StoredFile> StoredFiles
        {
            get { return _storedFiles; }
            set { _storedFiles = value; }
        }

        [XmlIgnore]
        public WorkBookMgr WorkBookMgr { get; set; }

        /// <summary>
        /// The sheet's model; a sheet without one gets a new, empty Python model with its pane shown.
        /// </summary>
        public StoredFile Get(Excel.Worksheet worksheet)
        {
            StoredFile storedFile = _storedFiles.Find(f => f.Worksheet == worksheet);
            if (storedFile == null)
            {
                storedFile = new StoredFile { Worksheet = worksheet, FileText = "", LanguageName = "Python", ModelPaneVisible = true };
                _storedFiles.Add(storedFile);
            }
            return storedFile;
        }

        /// <summary>
        /// Drops the models whose sheet is no longer in the workbook (deleted, or not found when
        /// read); returns whether any went.
        /// </summary>
        public bool DeleteOrphannedModels()
        {
            List<Excel.Worksheet> worksheets = WorkBookMgr.Workbook.Worksheets.Cast<Excel.Worksheet>().ToList();
            return _storedFiles.RemoveAll(f => !worksheets.Contains(f.Worksheet)) > 0;
        }

        public bool IsEmpty()
        {
            return _storedFiles.Count == 0;
        }

        /// <summary>
        /// The models as UTF-8 XML whose root is in the add-in's XML namespace.
        /// </summary>
        public string utf8XMLString()
        {
            MemoryStream stream = new MemoryStream();
            XmlSerializer serializer = new XmlSerializer(typeof(StoredFilesListClass), Globals.ThisAddIn.XMLNameSpace);
            serializer.Serialize(new StreamWriter(stream, new UTF8Encoding(false)), this);
            return Encoding.UTF8.GetString(stream.ToArray());
        }

        /// <summary>
        /// Links each model read from the XML to the workbook's sheet of its stored name.
        /// </summary>
        public void ConvertWorksheetNameToReference(Excel.Workbook workbook)
        {
            foreach (StoredFile storedFile in _storedFiles)
                foreach (Excel.Worksheet worksheet in workbook.Worksheets)
                    if (worksheet.Name == storedFile.WorksheetNameAsStored)
                        storedFile.Worksheet = worksheet;
        }
    }
}
