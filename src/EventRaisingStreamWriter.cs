using System;
using System.IO;
using System.Text;

namespace SolverStudio {
    // Inherits from StreamWriter but also adds an event StringWritten that Launches whenever a string is written to the stream
    public class EventRaisingStreamWriter : StreamWriter {
        public event EventHandler<MyEvtArgs<string>> StringWritten;

        /// <summary>
        /// Output is encoded as UTF-8 regardless of the stream's origin.
        /// </summary>
        public EventRaisingStreamWriter(Stream s) : base(s, Encoding.UTF8) {
        }

        /// <summary>
        /// Handlers run synchronously on the writing thread, after the text has reached the base
        /// writer.
        /// </summary>
        void LaunchEvent(string txtWritten) {
            if(StringWritten != null) {
                StringWritten(this, new MyEvtArgs<string>(txtWritten));
            }
        }

        /// <summary>
        /// Only string and bool writes raise the event; other Write overloads go straight to the
        /// base writer without notifying listeners.
        /// </summary>
        public override void Write(string value) {
            base.Write(value);
            LaunchEvent(value);
        }

        public override void Write(bool value) {
            // The base bool write hands on to Write(string) above, which would raise the event too.
            base.Write(value.ToString());
            LaunchEvent(value.ToString());
        }

    }
}
