using System.IO;

namespace Quest.Toad.Util
{
    /// <summary>
    /// Keeps recovery copies of open documents in its folder under the data folder.
    /// </summary>
    public sealed class DocumentRecoveryManager
    {
        private static string RecoveryDirectory
        {
            get { return Path.Combine(Global.ApplicationDataDirectory, "Recovery"); }
        }

        /// <summary>
        /// The exit is clean, so the recovery copies are removed.
        /// </summary>
        public void ShutDown()
        {
            if (Directory.Exists(RecoveryDirectory))
            {
                Directory.Delete(RecoveryDirectory, true);
            }
        }
    }
}
