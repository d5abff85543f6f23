using System.IO;
using System.Windows.Forms;

namespace SolverStudio
{
    /// <summary>
    /// The viewer pane: shows the text of a file, read-only.
    /// </summary>
    public class TaskPaneUserControl2 : UserControl
    {
        TextBox _textBox;

        public TaskPaneUserControl2()
        {
            _textBox = new TextBox { Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, WordWrap = false };
            Controls.Add(_textBox);
        }

        public void ConnectToFile(string fileName)
        {
            _textBox.Text = File.ReadAllText(fileName);
        }
    }
}
