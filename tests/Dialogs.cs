using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace SolverStudio.Tests
{
    /// <summary>
    /// Closes the message boxes (and other dialogs) that the code under test shows, recording their
    /// text: under Xvfb nobody clicks them. The timer ticks inside the dialog's own message loop.
    /// </summary>
    public sealed class Dialogs : System.IDisposable
    {
        private readonly Timer _timer = new Timer { Interval = 50 };
        public readonly List<string> Texts = new List<string>();

        public Dialogs()
        {
            _timer.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                    if (f.Modal)
                    {
                        Texts.Add(f.Text + ": " + string.Join(" ", f.Controls.Cast<Control>().Select(c => c.Text)));
                        f.Close();
                    }
            };
            _timer.Start();
        }

        public string All { get { return string.Join("\n", Texts); } }

        public void Dispose() { _timer.Stop(); _timer.Dispose(); }
    }
}
