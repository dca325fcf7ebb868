using System;
using System.IO;
using System.Diagnostics;

namespace Torritix.Toad.Interprocess
{
    /// <summary>
    /// State of this process that other processes can see.
    /// </summary>
    public static class ToadProcess
    {
        static ToadProcess()
        {
            AppDomain.CurrentDomain.ProcessExit += (sender, e) =>
            {
                Action callback = OnShutdownCallback;
                OnShutdownCallback = null;
                if (callback != null)
                {
                    callback();
                }
            };
        }

        public static bool IsInterprocessInsideToadProcess { get; set; }

        /// <summary>
        /// Runs once, when the process exits.
        /// </summary>
        public static event Action OnShutdownCallback;

        /// <summary>
        /// The marker file that tells other processes this one is starting.
        /// </summary>
        private static string AppStartingMarker
        {
            get { return Path.Combine(Path.GetTempPath(), "ToadAppStarting." + Process.GetCurrentProcess().Id); }
        }

        public static void SetInterprocessAppStartingState()
        {
            File.WriteAllText(AppStartingMarker, string.Empty);
        }

        public static void ResetInterprocessAppStartingState()
        {
            File.Delete(AppStartingMarker);
        }
    }
}
