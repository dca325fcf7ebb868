/*
 * Starts the program as a separate Mono process with command-line options and a fresh data folder,
 * answers its dialogs through the harness, and checks exit codes and the files left behind. Cases
 * cover the analyst licence check, licence-key migration, licence editing, unreadable settings,
 * the profiling relaunch and the install-time extension cache.
 */
using System.IO;
using System.Linq;
using System.Diagnostics;
using Xunit;

namespace Quest.Toad.Tests
{
    /// <summary>
    /// Toad.exe started as a user would, up to the licence check and the branches before it.
    /// </summary>
    public class StartTests : System.IDisposable
    {
        private static readonly string toad = Path.Combine(Harness.ToadDirectory, "Toad.exe");

        [Fact]
        public void CheckAnalystExitsWithTheRefusalAndClearsTheStartingMarker()
        {
            string data = Harness.NewFolder();
            // The checkanalyst option is expected to end with a non-zero code once the analyst
            // licence is refused.
            Process process = Harness.Start(toad, "-license=checkanalyst", "-datadir=" + data);

            Assert.NotEqual(0, Harness.Exit(process));
            // The per-process starting marker in the temp folder is named by process id and must
            // be gone after exit.
            Assert.False(File.Exists(Path.Combine(Path.GetTempPath(), "ToadAppStarting." + process.Id)));
            Assert.Contains("ApplicationInitializationStarted", File.ReadAllText(Path.Combine(data, "ActionLog.txt")));
        }

        [Fact]
        public void FirstStartMigratesTheNewestKeyAndCancelEndsTheProgram()
        {
            string root = Harness.NewFolder();
            foreach (string version in new[] { "1.9.0.0", "1.10.0.0" })
            {
                Directory.CreateDirectory(Path.Combine(root, version));
                File.WriteAllText(Path.Combine(root, version, "License.key"), version);
            }

            // The data folder sits beside the older version folders, where the migration looks for
            // earlier keys.
            string data = Path.Combine(root, "2.0.0.0");
            Process process = Harness.Start(toad, "-datadir=" + data);
            Harness.Answer("License Key", "key Escape");

            Assert.Equal(0, Harness.Exit(process));
            Assert.Equal("1.10.0.0", File.ReadAllText(Path.Combine(data, "License.key")));
        }

        [Fact]
        public void LicenseEditRefusesEmptyAndInvalidKeysThenExits()
        {
            string data = Harness.NewFolder();
            Process process = Harness.Start(toad, "-license=edit", "-datadir=" + data);
            // Return on an empty key raises a message box titled "Toad", which is dismissed before
            // anything is saved.
            Harness.Answer("License Key", "key Return");
            Harness.Answer("Toad", "key Return");
            Assert.False(File.Exists(Path.Combine(data, "License.key")));

            // Answer clicks inside the dialog first, so the typed text reaches its input field.
            Harness.Answer("License Key", "type ABC-123");
            Harness.Answer("License Key", "key Return");
            Harness.Answer("Toad", "key Return");
            Harness.Answer("License Key", "key Escape");

            Assert.Equal(0, Harness.Exit(process));
            // The invalid key is still expected to be written even though it was refused.
            Assert.Equal("ABC-123", File.ReadAllText(Path.Combine(data, "License.key")));
        }

        [Fact]
        public void UnreadableSettingsAreShownLoggedAndReplacedByDefaults()
        {
            string data = Harness.NewFolder();
            string log = Harness.NewFolder();
            File.WriteAllText(Path.Combine(data, "Settings.xml"), "<not xml");
            // Set before Start, so the child inherits the variable and logs into this folder.
            System.Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + log);
            Process process = Harness.Start(toad, "-datadir=" + data);
            // The settings error box comes first; the licence dialog follows once defaults are in
            // place.
            Harness.Answer("Toad", "key Return");
            Harness.Answer("License Key", "key Escape");

            Assert.Equal(0, Harness.Exit(process));
            // Mono stores each entry as a file under the log's folder; Single demands exactly one.
            string entry = File.ReadAllText(Directory.GetFiles(Path.Combine(log, "Toad"), "*.log").Single());
            Assert.Contains("Source: Toad Studio", entry);
            Assert.Contains("XML", entry);
        }

        [Fact]
        public void ProfileStartsOneProfiledChildAndEnds()
        {
            string data = Harness.NewFolder();
            Process process = Harness.Start(toad, "-profile", "-datadir=" + data);
            Harness.Answer("Toad Profiler", "key Return");
            Assert.Equal(0, Harness.Exit(process));
            // No action log means the parent relaunched itself without starting up.
            Assert.False(File.Exists(Path.Combine(data, "ActionLog.txt")), "the parent started up too");

            string logFile = "LOG_FILENAME=" + Path.Combine(data, "ToadProfile.log");
            // The child is found by scanning /proc for a process whose environment names this
            // test's log file; the unique data folder keeps other runs from matching.
            var children = Directory.GetDirectories("/proc").Select(Path.GetFileName).Where(id => id.All(char.IsDigit))
                .Select(id => new { Id = int.Parse(id), Environment = ReadEnvironment(id) })
                .Where(p => p.Environment.Contains(logFile)).ToList();
            // Killed before the assertions, since the harness did not start the child and cannot
            // end it.
            children.ForEach(p => Process.GetProcessById(p.Id).Kill());

            Assert.Single(children);
            Assert.Contains("COR_ENABLE_PROFILING=1", children[0].Environment);
            Assert.Contains("COR_PROFILER={6F94D869-5049-4c08-9B10-AB6BC0F12C72}", children[0].Environment);
        }

        [Fact]
        public void InstallInitBuildsTheExtensionCacheFromEmpty()
        {
            string app = Harness.NewFolder();
            // The program is copied to a private folder so the plugin subfolders do not touch the
            // shared application directory.
            foreach (string file in Directory.GetFiles(Harness.ToadDirectory).Where(f => !f.EndsWith(".pdb")))
            {
                File.Copy(file, Path.Combine(app, Path.GetFileName(file)));
            }

            foreach (string plugin in new[] { "First", "Second" })
            {
                Directory.CreateDirectory(Path.Combine(app, plugin));
                Harness.Compile(Path.Combine(app, plugin, plugin + ".dll"),
                    "public class " + plugin + "Extension : Quest.Toad.Plugin.IAssemblyExtension { public int Size = 3; }");
            }

            string data = Harness.NewFolder();
            string cache = Path.Combine(data, "ExtensionCache");
            // The first run builds the cache; after a stale file is planted, the second must
            // rebuild from empty and drop it.
            Assert.Equal(0, Harness.Exit(Harness.Start(Path.Combine(app, "Toad.exe"), "-installinit", "-datadir=" + data)));
            File.WriteAllText(Path.Combine(cache, "Stale.xml"), "");
            Assert.Equal(0, Harness.Exit(Harness.Start(Path.Combine(app, "Toad.exe"), "-installinit", "-datadir=" + data)));

            // Cache files are named folder_assembly.xml, for example First_First.dll.xml.
            Assert.Equal(new[] { "First_First.dll.xml", "Second_Second.dll.xml" },
                Directory.GetFiles(cache).Select(Path.GetFileName).OrderBy(f => f));
            Assert.Contains("<Size>3</Size>", File.ReadAllText(Path.Combine(cache, "First_First.dll.xml")));
        }

        public void Dispose()
        {
            Harness.KillStarted();
        }

        private static string[] ReadEnvironment(string id)
        {
            try
            {
                // The environ file holds NUL-separated NAME=VALUE entries.
                return File.ReadAllText("/proc/" + id + "/environ").Split('\0');
            }
            catch (System.IO.IOException)
            {
                // A process that exits mid-scan or belongs to another user is treated as having an
                // empty environment.
                return new string[0];
            }
            catch (System.UnauthorizedAccessException)
            {
                return new string[0];
            }
        }
    }
}
