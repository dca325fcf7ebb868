/*
 * Static constructor sets the interprocess AppStarting state and flags the process as Toad before
 * Main runs, registering a shutdown callback that resets it; Main then hands off to StartupForm.
 */
using System;
using Torritix.Toad.Interprocess;
using Quest.Toad;

namespace Quest.Toad
{
    class ToadProcessEntryPoint
    {
        private static Action _onshutdown;

        static ToadProcessEntryPoint()
        {
            // set interprocess AppStarting state
            ToadProcess.SetInterprocessAppStartingState();
            ToadProcess.IsInterprocessInsideToadProcess = true;
            ToadProcess.OnShutdownCallback += () =>
            {
                // reset interprocess AppStarting state
                ToadProcess.ResetInterprocessAppStartingState();
            };
        }

        /// <summary>
        /// Runs the main thread in a single-threaded COM apartment.
        /// </summary>
        [STAThread]
        public static int Main(string[] args)
        {
            // Returns StartupForm's result as the exit code.
            return StartupForm.MainApplicationEntryPoint(args);
        }
    }
}
