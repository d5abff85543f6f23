// PLACEHOLDER: to be written
using System.Windows.Forms;
namespace SolverStudio
{
    public class TaskPaneUserControl2 : UserControl
    {
        public void ConnectToFile(string fileName) { throw new System.NotImplementedException(); }
    }
}
