using System;
using System.Linq;
using System.Xml.Serialization;
using Microsoft.Office.Core;
using System.IO;
using System.Windows.Forms;
using Microsoft.Scripting;
using Microsoft.Scripting.Hosting;
using IronPython;
using IronPython.Hosting;
using IronPython.Runtime;
using System.Text;
using System.Diagnostics;
using System.Threading;
using System.Management;
using System.Xml;
using ScintillaNET;
using System.ComponentModel;
using System.Xml.Schema;
using System.Runtime.InteropServices;

using Excel = Microsoft.Office.Interop.Excel;


namespace SolverStudio
{
    public class WorkBookMgr
    {
        Excel.Workbook _workbook;

        //This is the data stored in memory about embedded code, prior to storage in the XML in the file
        StoredFilesListClass _storedFiles;

        //Data is occasionally saved to the original file to ensure the latest versions are always there
        DateTime _nextXMLUpdateDateTime = DateTime.Now;

        // An object that represents the highlighted stored file in the task pane (and, currently, the shown/hidden state of the task pane as well).
        StoredFile _currentStoredFile;

        // The add-in that owns the task pane
        ThisAddIn _thisAddIn;

        bool _isConnectedToTaskPane;
        bool _ignoreTextChangedEvents;
        bool _dirty;
        static WorkBookMgr _activeWorkBookMgr;
        TaskPaneMgr _taskPaneMgr;

        //This is the name of the workbook when this object is created
        //We need this for when workbook==null (which we cant get the name from then)
        string _workbookNameAtCreation; 

        public WorkBookMgr()
        {
            _workbook = null;
            _thisAddIn = null;
        }

        /// <summary>
        /// Manages the models of the workbook: reads any stored in it, takes its task pane (the
        /// shared one when the pane is shared) and follows the workbook's events. activate makes
        /// it the active manager at once.
        /// </summary>
        public WorkBookMgr(Excel.Workbook workbook, ThisAddIn thisAddIn, bool activate)
        {
            _workbook = workbook;
            _thisAddIn = thisAddIn;
            _workbookNameAtCreation = workbook.Name;
            _taskPaneMgr = TaskPaneMgr.GetTaskPaneMgr(workbook);

            if (!ReadAnyStoredFilesFromCustomXMLPart())
            {
                _storedFiles = new StoredFilesListClass();
                _storedFiles.WorkBookMgr = this;
            }

            _workbook.Activate += Workbook_WorkbookActivate;
            _workbook.Deactivate += Workbook_WorkbookDeactivate;
            _workbook.BeforeSave += Workbook_WorkbookBeforeSave;
            _workbook.SheetActivate += Workbook_SheetActivate;
            _workbook.WindowActivate += WorkBookMgr_WindowActivate;
            _workbook.WindowDeactivate += WorkBookMgr_WindowDeactivate;

            if (activate)
                Workbook_WorkbookActivate();
        }

        private void WorkBookMgr_WindowActivate(Excel.Window Wn)
        {
            Trace.WriteLine((string)(MgrDescription + ".WindowActivate: Window.Caption=" + Wn.Caption + ", Window.WindowNumber=" + Wn.WindowNumber));
        }

        private void WorkBookMgr_WindowDeactivate(Excel.Window Wn)
        {
            Trace.WriteLine((string)(MgrDescription + ".WindowDeactivate: Window.Caption=" + Wn.Caption + ", Window.WindowNumber=" + Wn.WindowNumber));
        }

        public static WorkBookMgr ActiveWorkBookMgr
        {
            get
            {
                return _activeWorkBookMgr;
            }
        }

        public static bool ActiveMgrOwnsWorkbook(Excel.Workbook workbook)
        {
            if (_activeWorkBookMgr == null)
                return false;

            return Object.ReferenceEquals(_activeWorkBookMgr.Workbook, workbook);
        }

        public StoredFile ActiveStoredFile
        {
            get
            {
                return _currentStoredFile;
            }
        }

        public TaskPaneMgr TaskPaneMgr
        {
            get
            {
                return _taskPaneMgr;
            }
        }

        public string MgrDescription
        {
            get
            {
                // Example: a manager created for "Book1" whose workbook was later saved as "Book2"
                // describes itself as "Book1->Book2". Once the workbook is closed, the name part
                // becomes "Book1->[closed]".
                string fileName = (Workbook!=null? Workbook.Name : "[closed]");

                if (fileName != _workbookNameAtCreation)
                    fileName = _workbookNameAtCreation + "->" + fileName;

                return "WorkBookMgr(" + fileName + "," + this.GetHashCode().ToString() + ")";
            }
        }

        /// <summary>
        /// Gets the encapsulated workbook object if the workbook still exists
        /// Otherwise, if the workbook has been closed (i.e the object is COM Excel.Workbook returns null
        /// </summary>
        public Excel.Workbook Workbook
        {

            get
            {
                // Reading Name on a closed workbook throws a COMException. That is the only test
                // used here for whether the workbook still exists, and the property returns null
                // in that case.
                try
                {
                    string workbookName = _workbook.Name; //this generates an exception on a workbook that has been closed
                    return _workbook;
                }
                catch (COMException)
                {
                    return null;
                }
            }
        }

        public bool Dirty
        {
            get
            {
                return _dirty;
            }
            //Marking the workbook as dirty, may in fact save the model to the workbook as well
            //We do this up to once every X seconds to limit the number of times this is saved (e.g. while typing)
            set
            {
                _dirty = value;
                if (_dirty)
                {
                    // The workbook is always marked unsaved, even when the write is deferred, so
                    // Excel still prompts to save.
                    _workbook.Saved = false;

                    if (DateTime.Now > _nextXMLUpdateDateTime)
                    {
                        WriteCustomXMLPart();
                        _dirty = false;
                        _nextXMLUpdateDateTime = DateTime.Now.AddSeconds(10.0);
                    }
                }
            }
        }

        /// <summary>
        /// Sets _dirty without touching _workbook.Saved, so Excel does not prompt for a save, but
        /// the next BeforeSave still writes the XML.
        /// </summary>
        public void MarkWorkbookAsChangedButNotNeedingSaving()
        {
            _dirty = true;
        }

        public void UpdateModelFromFile()
        {
            if (TaskPaneMgr.TaskPaneControl.EditorTextBox.InvokeRequired)
            {
                TaskPaneMgr.TaskPaneControl.EditorTextBox.Invoke((MethodInvoker)delegate { RefreshTaskPaneView(); });
                return;
            }
            RefreshTaskPaneView();
        }


        //Update the control to show the text and language of the current worksheet
        public void RefreshTaskPaneView()
        {
            //Save the state of the _ignoreTextChangedEvents flag
            bool ignoreTextChangedEventsPreviously = _ignoreTextChangedEvents;
            // Assigning Text below raises TextChanged. Without this flag, the load would be copied
            // back into _currentStoredFile and mark the workbook dirty.
            _ignoreTextChangedEvents = true;

            //If there is no file attached, clear the text box and disable the control
            if (_currentStoredFile == null)
            {
                TaskPaneMgr.TaskPaneControl.EditorTextBox.Text = "";

                //Reset Undo
                TaskPaneMgr.TaskPaneControl.EditorTextBox.UndoRedo.EmptyUndoBuffer();

                //Disable the textbox and toolstrip. This will be shown as a greyed-out control.
                TaskPaneMgr.TaskPaneControl.EditorTextBox.Enabled = false;
                TaskPaneMgr.TaskPaneControl.ToolStrip.Enabled = false;
            }
            else
            {
                // The text must be set before the caret and scroll positions, since the positions
                // refer to offsets and lines within that text.
                TaskPaneMgr.TaskPaneControl.EditorTextBox.Text = _currentStoredFile.FileText;
                TaskPaneMgr.TaskPaneControl.EditorTextBox.Caret.Anchor = _currentStoredFile.EditorSelectionStart;
                TaskPaneMgr.TaskPaneControl.EditorTextBox.Caret.Position = _currentStoredFile.EditorSelectionEnd;
                TaskPaneMgr.TaskPaneControl.EditorTextBox.Lines.FirstVisibleIndex = _currentStoredFile.EditorFirstVisibleLine;

                //Reset Undo
                TaskPaneMgr.TaskPaneControl.EditorTextBox.UndoRedo.EmptyUndoBuffer();

                //Enable the textbox
                TaskPaneMgr.TaskPaneControl.EditorTextBox.Enabled = true;
                TaskPaneMgr.SetLanguage(_currentStoredFile.LanguageName);
                TaskPaneMgr.TaskPaneControl.ToolStrip.Enabled = true;
                TaskPaneMgr.TaskPane.Visible = _currentStoredFile.ModelPaneVisible;
            }


            //Restore previous state of _ignoreTextChangedEvents
            _ignoreTextChangedEvents = ignoreTextChangedEventsPreviously;
        }

        public void ConnectToTaskPane()
        {
            // Can come in multiple times, especially when a worksheet is connected to simultaneously by multiple instances, so exit if so
            if (_isConnectedToTaskPane)
                return;

            // If another workbook is already connected to the task pane, disconnect it
            if (TaskPaneMgr.OwningWorkBookMgr != null)
            {
                // The pane is disconnected through _activeWorkBookMgr, not through
                // OwningWorkBookMgr.
                _activeWorkBookMgr.DisconnectFromTaskPane();
            }

            // Set this as the active holder of the task pane
            TaskPaneMgr.OwningWorkBookMgr = this;

            // Connect the workbook to the task pane
            RefreshTaskPaneView();

            // Now start to listen for events
            TaskPaneMgr.TaskPaneControl.EditorTextBox.TextChanged += TaskPaneTextChanged;
            TaskPaneMgr.TaskPaneControl.EditorTextBox.Scroll += TaskPaneEditorScrolled;
            TaskPaneMgr.TaskPaneControl.EditorTextBox.KeyPress += TaskPaneEditorKeyPress;
            TaskPaneMgr.TaskPaneControl.EditorTextBox.SelectionChanged += TaskPaneEditorPositionsChanged;
            TaskPaneMgr.TaskPaneControl.LanguageChanged += TaskPaneLanguageChanged;
            TaskPaneMgr.TaskPaneControl.RunModelClicked += RunModel;
            TaskPaneMgr.TaskPane.VisibleChanged += TaskPaneVisibleChanged;
            _isConnectedToTaskPane = true;
        }

        private void DisconnectFromTaskPane()
        {
            // May come in multiple times, especially when a worksheet or chart is deselected, so exit if so
            if (!_isConnectedToTaskPane)
                return;

            // Stop listening for events
            TaskPaneMgr.TaskPaneControl.EditorTextBox.TextChanged -= TaskPaneTextChanged;
            TaskPaneMgr.TaskPaneControl.EditorTextBox.Scroll -= TaskPaneEditorScrolled;
            TaskPaneMgr.TaskPaneControl.EditorTextBox.KeyPress -= TaskPaneEditorKeyPress;
            TaskPaneMgr.TaskPaneControl.EditorTextBox.SelectionChanged -= TaskPaneEditorPositionsChanged;
            TaskPaneMgr.TaskPaneControl.LanguageChanged -= TaskPaneLanguageChanged;
            TaskPaneMgr.TaskPaneControl.RunModelClicked -= RunModel;
            TaskPaneMgr.TaskPane.VisibleChanged -= TaskPaneVisibleChanged;

            // Set the file about to be disconnected-from to null.
            _currentStoredFile = null;

            // Clear out the view of all data.
            RefreshTaskPaneView();

            // Mark the pane as owned by no manager.
            TaskPaneMgr.OwningWorkBookMgr = null;

            // Needed to ensure this disconnection can be reversed later
            _isConnectedToTaskPane = false;
        }

        /// <summary>
        /// Orphaned models are removed before the write below so that they are left out of the
        /// saved XML. Setting Dirty here may already write the XML if the 10-second window has
        /// passed.
        /// </summary>
        public void Workbook_WorkbookBeforeSave(bool SaveAsUI, ref bool Cancel)
        {
            //Delete models that have no sheets in the workbook 
            if (_storedFiles.DeleteOrphannedModels())
            {
                this.Dirty = true;
            }

            //If the model is dirty (i.e. the XML has not been saved because of our "we only save the Custom XML... every N seconds" optimisation), 
            //or the XML is not yet marked as saved in Excel, then save the custom XML
            //(comparing dirty with _workbook.Saved saves saving the XML when nothing has changed)
            if (this.Dirty || !_workbook.Saved)
            {
                WriteCustomXMLPart();
                // This also resets the throttle flag, so the next edit starts a fresh dirty state.
                this.Dirty = false;
            }
        }


        //This method is called when this workbook becomes the active workbook
        //Any previously active workbook manager is deactivated, this one takes over the task pane,
        //and the model for the active sheet is shown
        public void Workbook_WorkbookActivate()
        {
            // Closed managers are dealt with first, so the deactivation below does not act on a
            // workbook that no longer exists.
            DeactivateCurrentWorkbookMgrIfWorkbookHasClosed(MgrDescription + ".WorkbookActivate");
            Globals.ThisAddIn._workBookMgrs.PurgeWorkBookMgrsOfClosedWorkBooks();

            //If this method is being called multiple times with the same workbook then exit quickly
            if (Object.ReferenceEquals(_activeWorkBookMgr, this))
            {
                Trace.WriteLine((string)(MgrDescription + ".WorkBookActivate: Already active workbook " + _workbook.Name + ", sheet " + _workbook.ActiveSheet.Name));
                return;
            }

            Trace.WriteLine((string)(MgrDescription + ".WorkBookActivate: Activating workbook " + _workbook.Name + ", sheet " + _workbook.ActiveSheet.Name));
            

            // When workbooks are deactivated, Workbook_Deactivated doesnt always occur, so we need to deactivate the current workbook manager, if any
            // when a new one is activated
            if (_activeWorkBookMgr != null)
                _activeWorkBookMgr.Workbook_WorkbookDeactivate();

            //Set [this] to the active one
            _activeWorkBookMgr = this;

            // Connect the workbook to the task pane
            ConnectToTaskPane();

            // Shows the model for whichever sheet is active in this workbook.
            Workbook_SheetActivate(_workbook.ActiveSheet);
        }

        public void Workbook_WorkbookDeactivate()
        {
            // The pane is only disconnected when it is shared. In all cases, this manager stops
            // being the active one.
            if ( Globals.ThisAddIn.TaskPaneIsShared)
                DisconnectFromTaskPane();
            _activeWorkBookMgr = null;
        }

        //Checks whether the workbook of the active workbook mgr has been closed,
        //and if so deactivates that workbook mgr
        public static void DeactivateCurrentWorkbookMgrIfWorkbookHasClosed(string handlerName)
        {
            // Workbook returns null once the workbook has been closed.
            if ((ActiveWorkBookMgr != null) && (ActiveWorkBookMgr.Workbook == null))
                ActiveWorkBookMgr.Workbook_WorkbookDeactivate();
        }

        private void TaskPaneVisibleChanged(object sender, EventArgs e)
        {
            //Protect against exceptions
            if (_currentStoredFile != null)
            {
                try
                {
                    //If this changes the pane visible property of the current file, mark the workbook as changed
                    if (_currentStoredFile.ModelPaneVisible != _thisAddIn.ActiveTaskPane.Visible)
                    {

                        //This needs to be "as if" there has been a change. The task pane does not belong to a workbook.
                        //Seeing as the user could have opened a new workbook, then closed the task pane, with the state command disabled on the old workbook.
                        //And then upon saving the new workbook, the task pane state is lost.
                        this.MarkWorkbookAsChangedButNotNeedingSaving();

                        _currentStoredFile.ModelPaneVisible = _thisAddIn.ActiveTaskPane.Visible;
                    }
                }
                catch (Exception)
                {
                }
            }
        }



        // Handlers for the task pane's events
        public void TaskPaneTextChanged(object sender, EventArgs e)
        {
            // While the view is being loaded, the text is not copied back and nothing is marked
            // dirty.
            if (!_ignoreTextChangedEvents )
            {
                _currentStoredFile.FileText = (sender as Scintilla).Text; 
                Dirty = true;
            }
        }

        // Events to record the most-recent text and scroll positions
        public void TaskPaneEditorScrolled(object sender, ScrollEventArgs e)
        {
            if (_currentStoredFile != null)
            {
                // Scroll and caret positions are stored, but they never set Dirty, so moving
                // around alone does not prompt a save.
                _currentStoredFile.EditorFirstVisibleLine = (sender as Scintilla).Lines.FirstVisibleIndex;
            }
            //Dont consider positions to cause dirty state
        }

        public void TaskPaneEditorPositionsChanged(object sender, EventArgs e)
        {
            if (_currentStoredFile != null)
            {
                _currentStoredFile.EditorSelectionStart = (sender as Scintilla).Caret.Anchor;
                _currentStoredFile.EditorSelectionEnd = (sender as Scintilla).Caret.Position;
            }
            //Dont consider positions to cause dirty state
        }

        public void TaskPaneEditorKeyPress(object sender, KeyPressEventArgs e)
        {
            _currentStoredFile.EditorFirstVisibleLine = (sender as Scintilla).Lines.FirstVisibleIndex;
            //Dont consider positions to cause dirty state
        }


        // Save off the current language when the user changes it 
        public void TaskPaneLanguageChanged(object sender, LanguageChangedEventArgs e)
        {
            if (_currentStoredFile.LanguageName != e.NewLanguageName)
            {
                _currentStoredFile.LanguageName = e.NewLanguageName;
                //Changing the language on a model marks the workbook as dirty, but only when the model has some text
                if (!string.IsNullOrEmpty(_currentStoredFile.FileText))
                {
                    Dirty = true;
                }
            }
        }

        /// <summary>
        /// Runs the model in the currently selected worksheet in the active task pane.
        /// </summary>
        public void RunModel(object sender, EventArgs e)
        {
            try
            {
                Language language;
                // A language name not found in LanguageMgr gives a different message from a
                // language that is known but unavailable.
                if (_thisAddIn.LanguageMgr.Languages.TryGetValue(_currentStoredFile.LanguageName, out language))
                {
                    if (language.IsAvailable)
                    {
                        language.RunModel(_workbook.ActiveSheet, _currentStoredFile);
                        // Running a model may change sheet contents, so the workbook is marked
                        // unsaved.
                        _workbook.Saved = false;
                    }
                    else
                    {
                        MessageBox.Show("SolverStudio Error: Unable to run the model because it uses the language '" + language.DisplayName
                            + "' which is not available in this SolverStudio installation. You may wish to choose another language, or try upgrading SolverStudio; see About SolverStudio for website and version information."
                            , "SolverStudio Error");
                    }
                }
                else
                {
                    MessageBox.Show("SolverStudio Error: Unable to run the model because it uses the language '" + _currentStoredFile.LanguageName 
                        + "' which is not recognised by this version of SolverStudio. You may wish to try another language, or try upgrading SolverStudio; see About SolverStudio for website and version information."
                        , "SolverStudio Error");
                }
            }
            catch (System.Threading.ThreadAbortException)
            {
                throw;
            }
            catch (Exception ex)
            {
                MessageBox.Show("SolverStudio Error: Unable to run model.\n\n" + MgrDescription + ":\n" + ex.Message, "SolverStudio Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        // This routine lets the plugin know that the user just switched worksheets in the UI.  If so, please connect to the new sheet.
        public void Workbook_SheetActivate(Object workSheetOrChart)
        {
            // Charts and other non-worksheet sheets give null here, which clears the current
            // model.
            Excel.Worksheet sheet = workSheetOrChart as Excel.Worksheet;
            if (sheet != null)
            {
                Trace.WriteLine(MgrDescription + ".SheetActivate: Connecting to worksheet " + sheet.Name);
                _currentStoredFile = _storedFiles.Get(sheet);
            }
            else
            {
                //No worksheet - disconnect current spec
                _currentStoredFile = null;
            }

            //When this occurs in response to selecting a new sheet, we dont want the TextChanged event to occur,
            //as the forced Togle of the Visible event on the task pane causes the state to be lost (since no worksheet is selected for updates at this point)
            bool ignoreTextChangedEventsPreviously = _ignoreTextChangedEvents;
            _ignoreTextChangedEvents = true;

            this.RefreshTaskPaneView();

            //Restore previous state
            _ignoreTextChangedEvents = ignoreTextChangedEventsPreviously;
        }

        //Write the custom XML part to the file. Ensures the desired XML namespace is used.
        //First, remove the existing workspecs addin XML part, if any
        //Then , ad the new one
        private void WriteCustomXMLPart()
        {
            try
            {
                // Only the first part in this namespace is deleted. COM collections are 1-based,
                // so [1] is the first part.
                CustomXMLParts existingCustomParts = _workbook.CustomXMLParts.SelectByNamespace(Globals.ThisAddIn.XMLNameSpace);
                int cnt = existingCustomParts.Count;
                if (cnt > 0)
                {
                    CustomXMLPart cpart = existingCustomParts[1];
                    cpart.Delete();
                }

                // When no models are stored, no part is added, so an existing part is effectively
                // removed from the workbook.
                if (!_storedFiles.IsEmpty())
                {
                    _workbook.CustomXMLParts.Add(_storedFiles.utf8XMLString(), Type.Missing);
                }
            }
            catch ( Exception e )
            {
                string problem = e.Message;

                MessageBox.Show("Error writing the Custom XML part:\n" + problem + "\nPlease report this error message in detail to the author, support@modeltool.example. Thanks.");
            }
        }

        // A static method which returns a boolean value indicating whether or not the current workbook has embedded worksheets.(Used for enabling the menu option.)
        public static bool HasSolverStudioCustomXMLPart(Excel.Workbook workbook)
        {
            try
            {
                CustomXMLParts existingCustomParts = workbook.CustomXMLParts.SelectByNamespace(Globals.ThisAddIn.XMLNameSpace);
                // Any error while querying the parts is treated as "no part".
                if (existingCustomParts.Count > 0)
                    return true;
                else
                    return false;
            }
            catch
            {
                return false;
            }
        }

        //Returns the XML string stored in the custom XML part in the workbook, or null if none exists
        public string CustomXMLPartStringInWorkbook()
        {
            string ret = null;

            //Get the XML part in the file with the correct namespace, if present
            try
            {
                CustomXMLParts existingCustomParts = _workbook.CustomXMLParts.SelectByNamespace(Globals.ThisAddIn.XMLNameSpace);
                int cnt = existingCustomParts.Count;
                if (cnt > 0)
                {
                    CustomXMLPart cpart = existingCustomParts[1];
                    string customXMLString = cpart.XML;
                    ret = customXMLString;
                }
            }
            catch
            {
            }

            return ret;
        }

        //This is called at the beginning, to initialise the StoredSheetsClass with what's in the file
        private bool ReadAnyStoredFilesFromCustomXMLPart()
        {
            //Get the XML part in the file with the correct namespace, if present
            //and read the XML into the object model _storedFiles
            try
            {
                string customXMLString = CustomXMLPartStringInWorkbook();
                if (!string.IsNullOrEmpty(customXMLString))
                {
                    // The XML string is re-encoded as UTF-8 bytes so that XmlTextReader can read
                    // it from a stream.
                    UTF8Encoding utf8Encoder = new UTF8Encoding();
                    byte[] Bytes = utf8Encoder.GetBytes(customXMLString);
                    MemoryStream InputStream = new MemoryStream(Bytes);
                    XmlSerializer Serializer = new XmlSerializer(typeof(StoredFilesListClass), Globals.ThisAddIn.XMLNameSpace);
                    XmlTextReader InputTextStream = new XmlTextReader(InputStream);
                    // All whitespace is kept, so the indentation and blank lines in the stored
                    // model code survive the round trip.
                    InputTextStream.WhitespaceHandling = WhitespaceHandling.All;
                    // With normalization off, line endings and characters in the stored code are
                    // not altered.
                    InputTextStream.Normalization = false;
                    // A null resolver means no external entities or DTDs are fetched while reading
                    // the part.
                    InputTextStream.XmlResolver = null;
                    _storedFiles = (StoredFilesListClass)Serializer.Deserialize(InputTextStream);
                    // Sheet names stored in the XML are mapped to live Worksheet references in
                    // this workbook.
                    _storedFiles.ConvertWorksheetNameToReference(_workbook);  //convert any WorksheetNameAsStored to a Worksheet reference
                    _storedFiles.WorkBookMgr = this;

                    return true;
                }
            }
            catch ( Exception e )
            {
                string problem = e.Message;
                MessageBox.Show("Error reading the Custom XML part:\n" + problem + "\nPlease report this error message in detail to the author, support@modeltool.example. Thanks.");
            }

            // Returns false both when there is no part and when reading fails. In that case
            // _storedFiles is not replaced.
            return false;
        }

        //Return the custom XML part in string form
        public string CustomXMLPartString()
        {
            return _storedFiles.utf8XMLString();
        }
    }
}
