// STAND-IN for the VSTO runtime (Microsoft.Office.Tools): the add-in base class that the host
// program starts, and the custom task panes it hands the add-in.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Office.Tools.Ribbon;
using Excel = Microsoft.Office.Interop.Excel;

namespace Microsoft.Office.Tools
{
    public class CustomTaskPane
    {
        private bool _visible;
        private readonly CustomTaskPaneCollection _owner;

        internal CustomTaskPane(CustomTaskPaneCollection owner, UserControl control, string title, object window)
        {
            _owner = owner;
            Control = control;
            Title = title;
            Window = window;
            Width = 400;
        }

        public UserControl Control { get; private set; }
        public string Title { get; private set; }
        /// <summary>The Excel window the pane belongs to; null for a pane shown with every window.</summary>
        public object Window { get; private set; }
        public int Width { get; set; }

        public bool Visible
        {
            get { return _visible; }
            set
            {
                if (_visible == value) return;
                _visible = value;
                if (VisibleChanged != null) VisibleChanged(this, EventArgs.Empty);
                _owner.RaiseChanged();
            }
        }

        public event EventHandler VisibleChanged;
    }

    public class CustomTaskPaneCollection : IEnumerable<CustomTaskPane>
    {
        private readonly List<CustomTaskPane> _panes = new List<CustomTaskPane>();

        public CustomTaskPane Add(UserControl control, string title) { return Add(control, title, null); }

        public CustomTaskPane Add(UserControl control, string title, object window)
        {
            CustomTaskPane pane = new CustomTaskPane(this, control, title, window);
            _panes.Add(pane);
            RaiseChanged();
            return pane;
        }

        public int Count { get { return _panes.Count; } }
        public CustomTaskPane this[int index] { get { return _panes[index]; } }
        public IEnumerator<CustomTaskPane> GetEnumerator() { return _panes.ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

        /// <summary>Stand-in only: raised when a pane is added, removed, shown or hidden, so the host can lay them out.</summary>
        public event EventHandler Changed;
        internal void RaiseChanged() { if (Changed != null) Changed(this, EventArgs.Empty); }
    }

    /// <summary>The base of an add-in's ThisAddIn class. The host calls StartAddIn and StopAddIn.</summary>
    public abstract class AddInBase
    {
        private Excel.Application _hostApplication;

        public event EventHandler Startup;
        public event EventHandler Shutdown;

        public CustomTaskPaneCollection CustomTaskPanes { get; private set; }

        protected T GetHostItem<T>(Type type, string name) { return (T)(object)_hostApplication; }

        protected virtual void Initialize() { }
        protected virtual void FinishInitialization() { OnStartup(); }
        protected virtual void OnStartup() { if (Startup != null) Startup(this, EventArgs.Empty); }
        protected virtual void OnShutdown() { if (Shutdown != null) Shutdown(this, EventArgs.Empty); }
        protected virtual IRibbonExtension[] CreateRibbonObjects() { return new IRibbonExtension[0]; }

        /// <summary>Host side: hands over the application and the task pane collection, then starts the add-in.</summary>
        public void StartAddIn(Excel.Application application)
        {
            _hostApplication = application;
            CustomTaskPanes = new CustomTaskPaneCollection();
            Initialize();
            GetRibbons();  // VSTO asks for the ribbons before Startup
            FinishInitialization();
        }

        /// <summary>Host side: the add-in's ribbons.</summary>
        public IRibbonExtension[] GetRibbons() { return _ribbons ?? (_ribbons = CreateRibbonObjects()); }
        private IRibbonExtension[] _ribbons;

        /// <summary>Host side: shuts the add-in down.</summary>
        public void StopAddIn() { OnShutdown(); }
    }
}

namespace Microsoft.Office.Tools.Ribbon
{
    public interface IRibbonExtension { }

    public delegate void RibbonControlEventHandler(object sender, RibbonControlEventArgs e);

    public class RibbonControlEventArgs : EventArgs
    {
        public RibbonControlEventArgs(RibbonControl control) { Control = control; }
        public RibbonControl Control { get; private set; }
    }

    public class RibbonControl
    {
        public string Name { get; set; }
        public string Label { get; set; }
        public bool Enabled { get; set; } = true;
    }

    public class RibbonButton : RibbonControl
    {
        public event RibbonControlEventHandler Click;

        /// <summary>Host side: a click on the button.</summary>
        public virtual void PerformClick() { if (Click != null) Click(this, new RibbonControlEventArgs(this)); }
    }

    public class RibbonToggleButton : RibbonButton
    {
        public bool Checked { get; set; }

        /// <summary>Host side: a click flips Checked, then raises Click.</summary>
        public override void PerformClick()
        {
            Checked = !Checked;
            base.PerformClick();
        }
    }

    public class RibbonGroup : RibbonControl
    {
        public List<RibbonControl> Items { get; } = new List<RibbonControl>();
    }

    public class RibbonTab : RibbonControl
    {
        public List<RibbonGroup> Groups { get; } = new List<RibbonGroup>();
    }

    public class RibbonBase : IRibbonExtension
    {
        public List<RibbonTab> Tabs { get; } = new List<RibbonTab>();
    }
}
