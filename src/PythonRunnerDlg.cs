// PLACEHOLDER: to be written
using System.Windows.Forms;
namespace SolverStudio
{
    public class PythonRunnerDlg : Form
    {
    }
}
