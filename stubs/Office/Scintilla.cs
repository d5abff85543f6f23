// STAND-IN for ScintillaNET (the Scintilla editor control), whose package is not served and whose
// native editor does not run here: a plain text editor, no highlighting, with the members the
// add-in uses. It keeps the selection's anchor and caret and the first visible line. As Scintilla
// reports them after the fact, SelectionChanged and Scroll come from the user's moves only, not
// from changes made in code. A view that must show the caret scrolls to it.
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace ScintillaNET
{
    /// <summary>
    /// The selection: Anchor is the end that stays put, Position the caret.
    /// </summary>
    public class Caret
    {
        private readonly Scintilla _editor;
        private int _anchor;

        internal Caret(Scintilla editor)
        {
            _editor = editor;
        }

        public int Anchor
        {
            get { return _anchor == _editor.SelectionStart + _editor.SelectedText.Length ? _anchor : _editor.SelectionStart; }
            set { Select(value, Position); }
        }

        public int Position
        {
            get { return Anchor == _editor.SelectionStart ? _editor.SelectionStart + _editor.SelectedText.Length : _editor.SelectionStart; }
            set { Select(Anchor, value); }
        }

        private void Select(int anchor, int position)
        {
            _anchor = anchor;
            _editor.FromCode(() => _editor.Select(Math.Min(anchor, position), Math.Abs(position - anchor)));
        }

        /// <summary>
        /// A selection the user collapsed puts the anchor at the caret, so a selection the user
        /// then extends keeps its direction.
        /// </summary>
        internal void Follow()
        {
            if (_editor.SelectedText.Length == 0)
                _anchor = _editor.SelectionStart;
        }
    }

    /// <summary>
    /// The lines of the text: the one shown at the top.
    /// </summary>
    public class LineCollection
    {
        private readonly Scintilla _editor;
        private int _firstVisibleIndex;

        internal LineCollection(Scintilla editor)
        {
            _editor = editor;
        }

        /// <summary>
        /// Setting it scrolls the editor (when shown) so the line is at the top, and leaves the
        /// selection as it was. Mono's Select scrolls the caret into view, so the view is put
        /// back through Mono's own vertical scroll bar (a private field of TextBoxBase).
        /// </summary>
        public int FirstVisibleIndex
        {
            get { return _firstVisibleIndex; }
            set
            {
                _firstVisibleIndex = value;
                int first = _editor.GetFirstCharIndexFromLine(value);
                if (!_editor.IsHandleCreated || first < 0)
                    return;
                int start = _editor.SelectionStart, length = _editor.SelectedText.Length;
                ScrollBar scrollBar = (ScrollBar)typeof(TextBoxBase).GetField("vscroll", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(_editor);
                _editor.FromCode(() =>
                {
                    _editor.Select(_editor.TextLength, 0);
                    _editor.ScrollToCaret();
                    _editor.Select(first, 0);
                    _editor.ScrollToCaret();
                    int top = scrollBar.Value;
                    _editor.Select(start, length);
                    scrollBar.Value = top;
                });
            }
        }

        /// <summary>
        /// Takes the top line from the view after the user scrolled it.
        /// </summary>
        internal void Follow()
        {
            _firstVisibleIndex = _editor.GetLineFromCharIndex(_editor.GetCharIndexFromPosition(new Point(1, 1)));
        }
    }

    public class UndoRedo
    {
        private readonly Scintilla _editor;

        internal UndoRedo(Scintilla editor)
        {
            _editor = editor;
        }

        public void EmptyUndoBuffer()
        {
            _editor.ClearUndo();
        }
    }

    public class Scintilla : RichTextBox
    {
        private bool _fromCode;

        public Scintilla()
        {
            Caret = new Caret(this);
            Lines = new LineCollection(this);
            UndoRedo = new UndoRedo(this);
            WordWrap = false;
            AcceptsTab = true;
            DetectUrls = false;
            Font = new Font(FontFamily.GenericMonospace, 10);
        }

        public Caret Caret { get; private set; }
        public new LineCollection Lines { get; private set; }
        public UndoRedo UndoRedo { get; private set; }

        public event ScrollEventHandler Scroll;
        public new event EventHandler SelectionChanged;

        public override string Text
        {
            get { return base.Text; }
            set { FromCode(() => base.Text = value); }
        }

        /// <summary>
        /// Runs a change made in code: the selection and scroll events it causes are not raised.
        /// </summary>
        internal void FromCode(Action change)
        {
            bool fromCodeBefore = _fromCode;
            _fromCode = true;
            try
            {
                change();
            }
            finally
            {
                _fromCode = fromCodeBefore;
            }
        }

        /// <summary>
        /// Reported once the change is complete, as Scintilla does.
        /// </summary>
        protected override void OnSelectionChanged(EventArgs e)
        {
            base.OnSelectionChanged(e);
            if (_fromCode)
                return;
            BeginInvoke((MethodInvoker)delegate
            {
                Caret.Follow();
                if (SelectionChanged != null)
                    SelectionChanged(this, e);
            });
        }

        protected override void OnVScroll(EventArgs e)
        {
            base.OnVScroll(e);
            if (_fromCode)
                return;
            Lines.Follow();
            if (Scroll != null)
                Scroll(this, new ScrollEventArgs(ScrollEventType.ThumbPosition, Lines.FirstVisibleIndex));
        }
    }
}
