using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace SolverStudio
{
    /// <summary>
    /// Shown while a model runs: the run goes on a worker thread once the dialog is shown, the
    /// dialog closes when the run ends, and Cancel aborts the run. There is no close box, so only
    /// the end of the run closes it.
    /// </summary>
    public class PythonRunnerDlg : Form
    {
        private Thread _worker;

        public PythonRunnerDlg(ThreadStart run)
        {
            Text = "SolverStudio";
            ControlBox = false;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(260, 80);
            Controls.Add(new Label { Text = "Running the Python model...", AutoSize = true, Location = new Point(12, 12) });
            Button cancelButton = new Button { Text = "Cancel", Location = new Point(12, 44) };
            cancelButton.Click += (sender, e) => _worker.Abort();
            Controls.Add(cancelButton);
            _worker = new Thread(() =>
            {
                try
                {
                    run();
                }
                finally
                {
                    BeginInvoke((MethodInvoker)Close);
                }
            });
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            _worker.Start();
        }
    }
}
