// PLACEHOLDER: to be written
namespace SolverStudio
{
    public class SupportItemNotFoundException : SolverStudioException { public SupportItemNotFoundException(string m) : base(m) { } }
}
