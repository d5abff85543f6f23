/*
 * Event data holding a new language name, which only the constructor sets and which stays
 * read-only afterwards.
 */
using System;

namespace SolverStudio {
    public class LanguageChangedEventArgs : EventArgs {
        public LanguageChangedEventArgs(string newLanguageName) {
            NewLanguageName = newLanguageName;
        }

        public string NewLanguageName { get; private set; }
    }
}
