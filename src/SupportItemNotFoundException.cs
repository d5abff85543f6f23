using System;

namespace SolverStudio
{
    /// <summary>
    /// Thrown when a support file, folder or program must exist but none of the places searched
    /// holds it; the message names those places.
    /// </summary>
    [Serializable]
    public class SupportItemNotFoundException : SolverStudioException
    {
        public SupportItemNotFoundException(string message) : base(message) { }
    }
}
