using System.Drawing;
using System.Windows.Forms;
using SolverStudio.ExeFinders;

namespace SolverStudio
{
    /// <summary>
    /// Lists each external program with the path its finder finds, and lets the user set a path
    /// of their own (or clear it, to search again). A change is kept at once, and the found path
    /// shown again.
    /// </summary>
    public class SettingsForm : Form
    {
        public SettingsForm()
        {
            Text = "SolverStudio Settings";
            Size = new Size(900, 420);
            TableLayoutPanel table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 3, AutoScroll = true };
            table.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
            table.Controls.Add(new Label { Text = "Program", AutoSize = true });
            table.Controls.Add(new Label { Text = "Found at", AutoSize = true });
            table.Controls.Add(new Label { Text = "Your own path (empty: search for it)", AutoSize = true });
            foreach (ExeFinder finder in Globals.ThisAddIn.ExeFinders.All)
            {
                Label found = new Label { Text = FoundText(finder), AutoSize = true };
                TextBox userPath = new TextBox { Name = finder.Name, Text = finder.UserPath, Dock = DockStyle.Fill };
                userPath.TextChanged += (s, e) =>
                {
                    finder.UserPath = userPath.Text;
                    found.Text = FoundText(finder);
                };
                table.Controls.Add(new Label { Text = finder.Name + " (" + finder.ExeName + ")", AutoSize = true });
                table.Controls.Add(found);
                table.Controls.Add(userPath);
            }
            Button close = new Button { Text = "Close", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
            Controls.Add(table);
            Controls.Add(close);
            AcceptButton = close;
        }

        private static string FoundText(ExeFinder finder)
        {
            return finder.FindExe(false) ?? "<not found>";
        }
    }
}
