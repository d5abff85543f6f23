/*
 * Builds a dialog that lists the versions ThisAddIn reports in a read-only, scrollable text box
 * above an OK button. The button closes the dialog and is also the default for Enter.
 */
using System.Drawing;
using System.Windows.Forms;

namespace SolverStudio
{
    /// <summary>
    /// Shows the versions that ThisAddIn reports: the package, the helper add-in, PuLP and the
    /// solvers; a program that is not there shows its getter's placeholder.
    /// </summary>
    public class AboutForm : Form
    {
        public AboutForm()
        {
            ThisAddIn addIn = Globals.ThisAddIn;
            Text = "About SolverStudio";
            Size = new Size(600, 400);
            // GetAMPLVersion is given the path that GetAMPLPath finds, and a null result is
            // replaced with a placeholder here.
            string versions = "SolverStudio package version: " + addIn.GetSolverStudioPackageVersion() +
                "\nSolverStudioTools version: " + addIn.GetSolverStudioToolsVersion() +
                "\nPuLP version: " + addIn.GetPuLPVersion() +
                "\nGLPSol version: " + addIn.GetGLPSolVersion() +
                "\nGAMS version: " + addIn.GetGAMSVersion() +
                "\nCMPL version: " + addIn.GetCMPLVersion() +
                "\nAMPL version: " + (addIn.GetAMPLVersion(addIn.GetAMPLPath(false, false)) ?? "<ampl.exe not found>");
            TextBox text = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Fill };
            // A multiline TextBox does not break lines on a bare \n, so the text is split into
            // Lines instead; stray \r characters are removed first.
            text.Lines = versions.Replace("\r", "").Split('\n');
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
            // The Fill box is added before the Bottom button, so the button docks first and the
            // box fills the space that remains.
            Controls.Add(text);
            Controls.Add(ok);
            AcceptButton = ok;
            // Focus starts on the button rather than inside the text.
            ActiveControl = ok;
        }
    }
}
