// PLACEHOLDER: to be written
namespace SolverStudio
{
    public class AboutForm : System.Windows.Forms.Form { }
}
