/*
 * Wraps an EventHandler so that any exception it throws is shown in a message box titled
 * "SolverStudio" instead of escaping the event.
 */
using System;
using System.Windows.Forms;

namespace SolverStudio
{
    public class SafeEventHandler
    {
        public SafeEventHandler(EventHandler eventHandler)
        {
            _eventHandler = eventHandler;
        }

        private EventHandler _eventHandler;

        public void RunEvent(object sender, EventArgs e)
        {
            try
            {
                _eventHandler(sender, e);
            }
            catch (Exception ex)
            {
                MessageBox.Show("An error occurred: " + ex.Message, "SolverStudio"); 
            }
        }
    }

}
