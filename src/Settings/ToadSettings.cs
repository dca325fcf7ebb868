using System.IO;
using DevExpress.LookAndFeel;
using Quest.Toad.Util;

namespace Quest.Toad.Settings
{
    /// <summary>
    /// The user's settings, kept as one XML file in the data folder.
    /// </summary>
    public class ToadSettings
    {
        /// <summary>
        /// The download page.
        /// </summary>
        public static string ToadStudioOnlineURL = "https://www.example.com/toad/download";

        public bool AskedUsageReporting;
        public bool AllowUsageReporting;
        public bool AllowMultipleToadProcesses;
        public string SkinName;

        public static string SettingsFile
        {
            get { return Path.Combine(Global.ApplicationDataDirectory, "Settings.xml"); }
        }

        /// <summary>
        /// The one licence key file.
        /// </summary>
        public static string LicenseKeyFile
        {
            get { return Path.Combine(Global.ApplicationDataDirectory, LicenseKeyFileName); }
        }

        internal const string LicenseKeyFileName = "License.key";

        /// <summary>
        /// The saved settings, or null where there is no file yet.
        /// </summary>
        public static ToadSettings LoadSettings()
        {
            return (ToadSettings)XmlFile.Load(typeof(ToadSettings), SettingsFile);
        }

        public void SetupDefaults()
        {
            SkinName = "Office 2010 Blue";
        }

        public void ApplyLookAndFeel()
        {
            UserLookAndFeel.Default.SkinName = SkinName;
        }

        public void SaveSettings()
        {
            XmlFile.Save(SettingsFile, this);
        }
    }
}
