// PLACEHOLDER: to be written
namespace SolverStudio
{
    public class SettingsForm : System.Windows.Forms.Form { }
}
