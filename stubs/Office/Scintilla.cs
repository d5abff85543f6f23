// PLACEHOLDER: to be written
using System.Windows.Forms;
namespace ScintillaNET
{
    public class Caret { public int Anchor { get; set; } public int Position { get; set; } }
    public class LineCollection { public int FirstVisibleIndex { get; set; } }
    public class UndoRedo { public void EmptyUndoBuffer() { } }
    public class Scintilla : TextBox
    {
        public Caret Caret { get; } = new Caret();
        public new LineCollection Lines { get; } = new LineCollection();
        public UndoRedo UndoRedo { get; } = new UndoRedo();
        public event ScrollEventHandler Scroll;
        public event System.EventHandler SelectionChanged;
    }
}
