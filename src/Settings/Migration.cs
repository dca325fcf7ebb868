/*
 * Copies the licence key over from the data folder of another version when the current data folder
 * has none. Data folders are named by version under one parent folder, so each sibling whose name
 * parses as a version and holds a key is a candidate, and the highest version is chosen.
 */
using System;
using System.IO;
using System.Linq;
using Quest.Toad.Util;

namespace Quest.Toad.Settings
{
    public static class Migration
    {
        /// <summary>
        /// Where the data folder has no licence key, copies the one of the newest other version's
        /// folder beside it.
        /// </summary>
        public static void MigrateLicenseKey()
        {
            DirectoryInfo current = new DirectoryInfo(Global.ApplicationDataDirectory);
            // Nothing is done when a key is already present or there is no parent folder to
            // search.
            if (File.Exists(ToadSettings.LicenseKeyFile) || current.Parent == null || !current.Parent.Exists)
            {
                return;
            }

            Version version;
            // For example, with siblings "5.1", "5.10" and "beta" that all hold keys, "beta"
            // doesn't parse and "5.10" wins, since versions compare by number rather than as text.
            string newest = current.Parent.GetDirectories()
                .Where(d => d.Name != current.Name && Version.TryParse(d.Name, out version)
                    && File.Exists(Path.Combine(d.FullName, ToadSettings.LicenseKeyFileName)))
                .OrderByDescending(d => Version.Parse(d.Name))
                .Select(d => Path.Combine(d.FullName, ToadSettings.LicenseKeyFileName))
                .FirstOrDefault();
            if (newest != null)
            {
                // File.Copy doesn't create the target folder, so the data folder is made first.
                current.Create();
                File.Copy(newest, ToadSettings.LicenseKeyFile);
            }
        }
    }
}
