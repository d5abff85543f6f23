// PLACEHOLDER: to be written
using System;
using System.Windows.Forms;
using ScintillaNET;
namespace SolverStudio
{
    public class TaskPaneUserControl : UserControl
    {
        public Scintilla EditorTextBox { get { throw new System.NotImplementedException(); } }
        public ToolStrip ToolStrip { get { throw new System.NotImplementedException(); } }
        public TextBox OutputTextBox { get { throw new System.NotImplementedException(); } }
        public event EventHandler<LanguageChangedEventArgs> LanguageChanged;
        public event EventHandler RunModelClicked;
        public void AppendToOutput(string text) { throw new System.NotImplementedException(); }
        public void runToolStripMenuItem_Click(object sender, EventArgs e) { throw new System.NotImplementedException(); }
    }
}
