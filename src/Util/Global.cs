using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Resources;
using System.Reflection;
using System.Diagnostics;
using Quest.Toad.Gui;
using Quest.Toad.Loading;
using Quest.Toad.Settings;
using Quest.Toad.ConnectionManager;

namespace Quest.Toad.Util
{
    /// <summary>
    /// State shared by the whole process.
    /// </summary>
    public static class Global
    {
        public const string EventLogSourceName = "Toad Studio";
        public const string EventLogName = "Toad";

        /// <summary>
        /// Names this program in the mutex and the interprocess channel names.
        /// </summary>
        public const string MutexAppCode = "ToadStudio_5D7C2B1E9A4F4C61";

        public const string ApplicationTitle = "Toad";

        private static readonly BooleanSwitch debugSwitch = new BooleanSwitch("DebugSwitch", "Writes DiagnosticsDebugOutput.txt");

        private static string applicationDataDirectory;

        public static CommandLineArguments CommandLineArguments { get; set; }
        public static bool BatchMode { get; set; }
        public static bool PreStart { get; set; }
        public static Mutex ToadMutex { get; set; }
        public static AssemblyLoader AssemblyLoader { get; set; }
        public static ToadSettings Settings { get; set; }
        public static MainForm MainForm { get; set; }
        public static ConnectionHierarchy ConnHierarchy { get; set; }
        public static readonly DocumentRecoveryManager DocumentRecoveryManager = new DocumentRecoveryManager();
        public static int ExitCode { get; set; }
        public static string BetaDateStr { get; set; }

        public static bool DebugSwitch
        {
            get { return debugSwitch.Enabled; }
        }

        /// <summary>
        /// The folder of Toad.exe, without a trailing separator.
        /// </summary>
        public static string ApplicationDirectory
        {
            get { return Path.GetDirectoryName(typeof(Global).Assembly.Location); }
        }

        public static string ApplicationDataDirectory
        {
            get
            {
                return applicationDataDirectory ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    ApplicationTitle, typeof(Global).Assembly.GetName().Version.ToString());
            }
            set { applicationDataDirectory = value; }
        }

        public static bool IsBeta
        {
            get
            {
                return typeof(Global).Assembly.GetCustomAttributes<AssemblyInformationalVersionAttribute>()
                    .Any(a => a.InformationalVersion.IndexOf("beta", StringComparison.OrdinalIgnoreCase) >= 0);
            }
        }

        /// <summary>
        /// True while this version's data folder holds no settings file yet.
        /// </summary>
        public static bool FirstRunOnNewVersion
        {
            get { return !File.Exists(ToadSettings.SettingsFile); }
        }

        /// <summary>
        /// The text from the type's resources for the current UI culture, else the text itself.
        /// </summary>
        public static string GetString(Type type, string text)
        {
            try
            {
                return new ResourceManager(type).GetString(text) ?? text;
            }
            catch (MissingManifestResourceException)
            {
                return text;
            }
        }

        /// <summary>
        /// Runs the delegate on the main form's thread.
        /// </summary>
        public static IAsyncResult BeginInvoke(Delegate method)
        {
            return MainForm.BeginInvoke(method);
        }
    }
}
