/*
 * Registers an event log and its source at install time and removes both on uninstall; the
 * constructor hands an EventLogInstaller built from Global's names to the Installers collection so
 * the installer run applies it.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Configuration.Install;
using System.Collections;
using Quest.Toad.Util;

namespace Quest.Toad
{
    /// <summary>
    /// Set up custom event log for any log entries performed.
    /// </summary>
    [RunInstaller(true)]
    public sealed class ToadEventLogInstaller : Installer
    {
        private EventLogInstaller toadEventLogInstaller;

        public ToadEventLogInstaller()
        {
            this.toadEventLogInstaller = new EventLogInstaller();
            this.toadEventLogInstaller.Source = Global.EventLogSourceName;
            this.toadEventLogInstaller.Log = Global.EventLogName;

            Installers.Add(toadEventLogInstaller);
        }

        /// <summary>
        /// Removes the source first, then the log itself, and only when the log exists.
        /// </summary>
        public override void Uninstall(IDictionary savedState)
        {
            if(EventLog.Exists(Global.EventLogName))
            {
                EventLog.DeleteEventSource(Global.EventLogSourceName);
                EventLog.Delete(Global.EventLogName);
            }
        }
    }
} // end namespace Quest.Toad
