using System;
using System.Windows.Forms;
using ScintillaNET;

namespace SolverStudio
{
    /// <summary>
    /// The model pane: a tool strip (Run, the language menu, Import GDX), the model's editor and,
    /// below it, the output of runs.
    /// </summary>
    public class TaskPaneUserControl : UserControl
    {
        Scintilla _editorTextBox;
        ToolStrip _toolStrip;
        TextBox _outputTextBox;
        SolverStudioLanguageMenu _languageMenu;

        public TaskPaneUserControl()
        {
            _editorTextBox = new Scintilla { Dock = DockStyle.Fill };
            _outputTextBox = new TextBox { Dock = DockStyle.Bottom, Height = 150, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, WordWrap = false };

            // One item per language, named by its DisplayName and tagged with its key
            _languageMenu = new SolverStudioLanguageMenu(new ToolStripMenuItem("Language"));
            foreach (var language in Globals.ThisAddIn.LanguageMgr.Languages)
                _languageMenu.Add(language.Value.DisplayName, (sender, e) => ChooseLanguage(language.Key)).Tag = language.Key;

            _toolStrip = new ToolStrip();
            _toolStrip.Items.AddRange(new ToolStripItem[] {
                new ToolStripMenuItem("Run", null, runToolStripMenuItem_Click),
                _languageMenu.ToolStripMenuItem,
                new ToolStripMenuItem("Import GDX...", null, new SafeEventHandler(importGDXToolStripMenuItem_Click).RunEvent) });

            // Docking goes from the last control added, so the editor fills what the others leave
            Controls.Add(_editorTextBox);
            Controls.Add(_outputTextBox);
            Controls.Add(_toolStrip);
        }

        public Scintilla EditorTextBox
        {
            get { return _editorTextBox; }
        }

        public ToolStrip ToolStrip
        {
            get { return _toolStrip; }
        }

        public TextBox OutputTextBox
        {
            get { return _outputTextBox; }
        }

        public event EventHandler<LanguageChangedEventArgs> LanguageChanged;
        public event EventHandler RunModelClicked;

        /// <summary>
        /// Appends to the output; from a worker thread it is handed to the pane's thread.
        /// </summary>
        public void AppendToOutput(string text)
        {
            if (_outputTextBox.InvokeRequired)
                _outputTextBox.Invoke((MethodInvoker)delegate { AppendToOutput(text); });
            else
                _outputTextBox.AppendText(text);
        }

        public void runToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (RunModelClicked != null)
                RunModelClicked(this, e);
        }

        /// <summary>
        /// Checks the language's item and shows its DisplayName on the menu; a name LanguageMgr
        /// does not know is shown as it is.
        /// </summary>
        internal void ShowLanguage(string languageName)
        {
            Language language;
            _languageMenu.ToolStripMenuItem.Text = Globals.ThisAddIn.LanguageMgr.Languages.TryGetValue(languageName, out language) ? language.DisplayName : languageName;
            foreach (ToolStripMenuItem item in _languageMenu.ToolStripMenuItem.DropDownItems)
                item.Checked = (string)item.Tag == languageName;
        }

        private void ChooseLanguage(string languageName)
        {
            ShowLanguage(languageName);
            if (LanguageChanged != null)
                LanguageChanged(this, new LanguageChangedEventArgs(languageName));
        }

        private void importGDXToolStripMenuItem_Click(object sender, EventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog { Filter = "GDX files (*.gdx)|*.gdx" };
            if (dialog.ShowDialog() != DialogResult.OK)
                return;
            GamsSupport.OpenGDX(dialog.FileName);
            GamsSupport.ImportGDX(0, dialog.FileName, false, false);
            GamsSupport.CloseGDX(0);
        }
    }
}
