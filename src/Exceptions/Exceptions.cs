using System;
using System.Diagnostics;
using System.Windows.Forms;
using Quest.Toad.Util;
using Quest.Toad.Notification;

namespace Quest.Toad.Exceptions
{
    /// <summary>
    /// Shows exceptions while no main window is on screen; the main window shows them itself.
    /// </summary>
    public sealed class ExceptionSink : INotificationSubscriber
    {
        public void Exception(object sender, Exception exception)
        {
            if (Global.MainForm == null || !Global.MainForm.Visible)
            {
                MessageBox.Show(exception.Message, Global.ApplicationTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }

    /// <summary>
    /// Writes exceptions to the program's event log.
    /// </summary>
    public sealed class ExceptionLogger : INotificationSubscriber
    {
        public void Exception(object sender, Exception exception)
        {
            try
            {
                using (EventLog log = new EventLog(Global.EventLogName, ".", Global.EventLogSourceName))
                {
                    log.WriteEntry(exception.ToString(), EventLogEntryType.Error);
                }
            }
            catch (System.Exception)
            {
                // A log that can't be written must not hide the exception from the other subscribers.
            }
        }
    }
}
