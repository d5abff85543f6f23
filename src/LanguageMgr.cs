using System.Collections.Generic;

namespace SolverStudio
{
    /// <summary>
    /// The languages a model can be written in, by the name a StoredFile keeps; Python is the
    /// only one.
    /// </summary>
    public class LanguageMgr
    {
        private Dictionary<string, Language> _languages = new Dictionary<string, Language> { { "Python", new Language("Python") } };

        public Dictionary<string, Language> Languages
        {
            get { return _languages; }
        }
    }
}
