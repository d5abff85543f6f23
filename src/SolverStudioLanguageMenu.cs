/*
 * Adds entries to the drop-down of one ToolStripMenuItem. Add appends a separator when the name is
 * "-" and otherwise a clickable item whose handler runs through SafeEventHandler, so an exception
 * thrown on click appears in a message box.
 */
using System;
using System.Windows.Forms;

namespace SolverStudio
{
    public class SolverStudioLanguageMenu
    {
        public SolverStudioLanguageMenu(ToolStripMenuItem toolStripMenuItem)
        {
            _toolStripMenuItem = toolStripMenuItem;
        }

        private ToolStripMenuItem _toolStripMenuItem;
        public ToolStripMenuItem ToolStripMenuItem
        {
            get { return _toolStripMenuItem; }
        }

        /// <summary>
        /// Returns null for a separator, and the new item otherwise, so callers can change it
        /// further.
        /// </summary>
        public ToolStripMenuItem Add(string name, EventHandler eventHandler)
        {
            if (name == "-")
            {
                // separator line
                ToolStripSeparator s = new ToolStripSeparator();
                _toolStripMenuItem.DropDownItems.Add(s);
                return null;
            }
            else
            {
                SafeEventHandler handler = new SafeEventHandler(eventHandler);
                ToolStripMenuItem item = new ToolStripMenuItem(name);
                item.Click += new EventHandler(handler.RunEvent);
                _toolStripMenuItem.DropDownItems.Add(item);
                return item;
            }
        }

        /// <summary>
        /// Gives the same result as calling Add with "-".
        /// </summary>
        public void AddSeparator()
        {
            ToolStripSeparator s = new ToolStripSeparator();
            _toolStripMenuItem.DropDownItems.Add(s);
        }
    }
}
