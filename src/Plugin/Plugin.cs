/*
 * Creates background threads that run the given work under the calling thread's culture and UI
 * culture, so formatting and resource lookups match the caller.
 */
using System.Threading;
using System.Globalization;

namespace Quest.Toad.Plugin
{
    public static class Plugin
    {
        /// <summary>
        /// An unstarted background thread that carries the caller's culture and UI culture.
        /// </summary>
        public static Thread CreateThread(ThreadStart start)
        {
            // Captured here on the caller's thread, because the lambda runs later on the new
            // thread, where CurrentThread is no longer the caller.
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            CultureInfo uiCulture = Thread.CurrentThread.CurrentUICulture;
            Thread thread = new Thread(() =>
            {
                Thread.CurrentThread.CurrentCulture = culture;
                Thread.CurrentThread.CurrentUICulture = uiCulture;
                start();
            });
            // A background thread does not keep the process alive once all foreground threads have
            // ended.
            thread.IsBackground = true;
            return thread;
        }
    }
}
