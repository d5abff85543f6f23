using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using IronPython.Hosting;
using Microsoft.Scripting.Hosting;
using Excel = Microsoft.Office.Interop.Excel;

namespace SolverStudio
{
    /// <summary>
    /// A language models can be written in; the one the add-in carries is Python, run in
    /// IronPython against the sheet's data items.
    /// </summary>
    public class Language
    {
        private string _displayName;

        public Language(string displayName)
        {
            _displayName = displayName;
        }

        public string DisplayName
        {
            get { return _displayName; }
        }

        /// <summary>
        /// IronPython ships with the add-in, so Python is always available.
        /// </summary>
        public bool IsAvailable
        {
            get { return true; }
        }

        /// <summary>
        /// Runs the model text in IronPython while PythonRunnerDlg is shown. Single-cell data items
        /// are read and written live, lists and dictionaries are Python variables, and DataItems
        /// holds them all. Output and errors go to the pane; data item creation errors stop the
        /// run before it starts. Changed dictionaries are written back at the end, after an error
        /// or a cancel too.
        /// </summary>
        public void RunModel(Excel.Worksheet worksheet, StoredFile storedFile)
        {
            TaskPaneUserControl pane = Globals.ThisAddIn.ActiveTaskPaneControl;
            // Made first: the data item dictionaries need a Python context to compare keys.
            ScriptEngine engine = Python.CreateEngine();
            RangeMgr.InitManager();
            ManagedDataItems dataItems;
            try
            {
                dataItems = new ManagedDataItems(worksheet);
            }
            catch (DataItemCreationException e)
            {
                pane.AppendToOutput(e.Message + "\r\n");
                return;
            }

            // Lets a model import the add-in's classes, e.g. "from SolverStudio import GamsSupport".
            engine.Runtime.LoadAssembly(typeof(Language).Assembly);
            ICollection<string> searchPaths = engine.GetSearchPaths();
            foreach (string path in new[] { Globals.ThisAddIn.GetPythonLibPath(false), Globals.ThisAddIn.GetPuLPSourcePath(false) })
                if (path != null)
                    searchPaths.Add(path);
            engine.SetSearchPaths(searchPaths);
            Globals.ThisAddIn.AppendSolversPathsToPathEnvironmentVariable();

            EventRaisingStreamWriter writer = new EventRaisingStreamWriter(Stream.Null);
            writer.StringWritten += (sender, e) => pane.AppendToOutput(e.Value);
            engine.Runtime.IO.SetOutput(new WriterStream(writer), writer);

            ScriptScope baseScope = engine.CreateScope();
            foreach (KeyValuePair<object, object> item in dataItems.Lists.Concat(dataItems.Dictionaries))
                baseScope.SetVariable((string)item.Key, item.Value);
            baseScope.SetVariable("DataItems", dataItems);
            ScriptScope scope = engine.CreateScope(new DynamicLookupDictionary(baseScope, dataItems.SingleCellRanges, dataItems.Lists, dataItems.Dictionaries));

            PythonRunnerDlg dialog = new PythonRunnerDlg(() =>
            {
                try
                {
                    engine.Execute(storedFile.FileText, scope);
                }
                catch (Exception e) when (!(e is ThreadAbortException))
                {
                    pane.AppendToOutput(engine.GetService<ExceptionOperations>().FormatException(e) + "\r\n");
                }
            });
            Globals.ThisAddIn._pythonRunnerDlg = dialog;
            try
            {
                dialog.ShowDialog();
            }
            finally
            {
                Globals.ThisAddIn._pythonRunnerDlg = null;
                dialog.Dispose();
                foreach (IndexedRangeDictionary dictionary in dataItems.Dictionaries.Values)
                    dictionary.WriteBack();
                RangeMgr.WriteBackAll();
            }
        }

        /// <summary>
        /// IronPython 3 writes its output as bytes to the stream it is given and never uses the
        /// writer, so this stream hands the text on to the writer, whose StringWritten event then
        /// reaches the pane.
        /// </summary>
        private class WriterStream : Stream
        {
            private TextWriter _writer;

            public WriterStream(TextWriter writer)
            {
                _writer = writer;
            }

            public override void Write(byte[] buffer, int offset, int count)
            {
                _writer.Write(Encoding.UTF8.GetString(buffer, offset, count));
            }

            public override bool CanRead { get { return false; } }
            public override bool CanSeek { get { return false; } }
            public override bool CanWrite { get { return true; } }
            public override long Length { get { throw new NotSupportedException(); } }
            public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
            public override void Flush() { }
            public override int Read(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }
            public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
            public override void SetLength(long value) { throw new NotSupportedException(); }
        }
    }
}
