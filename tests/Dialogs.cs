using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace SolverStudio.Tests
{
    /// <summary>
    /// Closes the message boxes (or, with a filter, other modal forms) that the code under test
    /// shows, recording their text: under Xvfb nobody clicks them. The timer ticks inside the
    /// dialog's own message loop, so it must be made on the thread that shows the dialog.
    /// </summary>
    public sealed class Dialogs : System.IDisposable
    {
        private readonly Timer _timer = new Timer { Interval = 50 };
        public readonly List<string> Texts = new List<string>();

        public Dialogs(System.Func<Form, bool> filter = null)
        {
            filter = filter ?? (f => f.GetType().Name.Contains("MessageBox"));
            _timer.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                    if (f.Modal && filter(f))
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
