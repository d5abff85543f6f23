// PLACEHOLDER: to be written
using System.Collections.Generic;
namespace SolverStudio
{
    public class LanguageMgr
    {
        public Dictionary<string, Language> Languages { get { throw new System.NotImplementedException(); } }
    }
}
