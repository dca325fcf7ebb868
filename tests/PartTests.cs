/*
 * Drives the program's parts in-process against a fresh data folder per test, each through its own
 * code path: argument parsing, settings round trip, plugin loading, the pre-start channel, the
 * shutdown sequence and the event-log uninstaller. Helper executables are compiled at run time
 * against the program and started under Mono by the harness. Global is static and shared, so each
 * test resets the folders and flags it needs before use.
 */
using System;
using System.IO;
using System.Linq;
using System.Diagnostics;
using System.Windows.Forms;
using System.Collections.Generic;
using Quest.Toad.Gui;
using Quest.Toad.Util;
using Quest.Toad.Cache;
using Quest.Toad.Loading;
using Quest.Toad.Settings;
using Quest.Toad.ActionManagement;
using Quest.Toad.ConnectionManager;
using Xunit;

namespace Quest.Toad.Tests
{
    /// <summary>
    /// The parts that run behind the licence check, through their own code.
    /// </summary>
    public class PartTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test points the global data
        /// directory at its own empty temporary folder before anything reads it.
        /// </summary>
        private readonly string data = Global.ApplicationDataDirectory = Harness.NewFolder();

        public void Dispose()
        {
            // Kills any process a test started through the harness, so a leftover process cannot
            // outlive the test.
            Harness.KillStarted();
        }

        [Fact]
        public void OptionsAreReadWhateverTheirCaseAndTheRestAreFiles()
        {
            // A name=value option yields its value, a bare option yields "true", and arguments
            // without a leading dash land in Files.
            CommandLineArguments arguments = new CommandLineArguments(new[] { "-Feedback=false", "-batch", "a.sql" });

            Assert.Equal("false", arguments["feedback"]);
            Assert.Equal("true", arguments["BATCH"]);
            Assert.Null(arguments["ui"]);
            Assert.Equal(new[] { "a.sql" }, arguments.Files);
        }

        [Fact]
        public void SettingsSavedAtExitAreLoadedOnTheNextStart()
        {
            // The folder is new, so no settings file exists yet, and that absence is what the test
            // expects to mark a first run.
            Assert.Null(ToadSettings.LoadSettings());
            Assert.True(Global.FirstRunOnNewVersion);

            new ToadSettings { AskedUsageReporting = true }.SaveSettings();

            Assert.True(ToadSettings.LoadSettings().AskedUsageReporting);
            Assert.False(Global.FirstRunOnNewVersion);
        }

        [Fact]
        public void PluginFoldersLoadAndOtherRootAssembliesDoNot()
        {
            // The plugin goes into a subfolder and the other library straight into the application
            // directory; only the subfolder one should be loaded.
            string plugins = Path.Combine(Global.ApplicationDirectory, "TestPlugins");
            string root = Path.Combine(Global.ApplicationDirectory, "RootLibrary.dll");
            Directory.CreateDirectory(plugins);
            Harness.Compile(Path.Combine(plugins, "FolderPlugin.dll"), "public class FolderPlugin { }");
            Harness.Compile(root, "public class RootLibrary { }");
            try
            {
                AssemblyLoader loader = new AssemblyLoader();
                using (new StartupForm(loader))
                {
                    loader.Load(Global.ApplicationDirectory);
                }

                List<string> loaded = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetName().Name).ToList();
                Assert.Contains("FolderPlugin", loaded);
                Assert.DoesNotContain("RootLibrary", loaded);
            }
            finally
            {
                // The compiled files sit in the shared application directory, so they are removed
                // even when an assertion fails.
                Directory.Delete(plugins, true);
                File.Delete(root);
            }
        }

        [Fact]
        public void PreStartedMainFormShowsWithFilesSentByAnotherProcess()
        {
            string sender = Path.Combine(Global.ApplicationDirectory, "ChannelSender.exe");
            // The helper's exit code is the result of Send: the test expects 1 when someone
            // listens on the channel and 0 when no one does.
            Harness.Compile(sender, "class Sender { static int Main(string[] a) { " +
                "var copy = new Quest.Toad.Util.InterprocessDataCopy.InterprocessDataCopy(); copy.Channels.Add(a[0]); " +
                "return copy.Channels[a[0]].Send(new[] { a[1] }, true); } }");
            string file = Path.Combine(data, "query.sql");
            File.WriteAllText(file, "select 1");
            // Empty arguments plus PreStart make Show leave the form hidden until another process
            // sends it files.
            Global.CommandLineArguments = new CommandLineArguments(new string[0]);
            Global.PreStart = true;
            using (MainForm form = new MainForm())
            {
                form.Show();
                Assert.False(form.Visible);

                // The channel name must match the one the pre-started form listens on.
                Process process = Harness.Start(sender, "ToadStudioPreStart" + Global.MutexAppCode, file);
                Stopwatch waited = Stopwatch.StartNew();
                while (!form.Visible && waited.Elapsed.TotalSeconds < 30)
                {
                    // The channel's data is handled on this thread's message loop, so messages are
                    // pumped here, for at most 30 seconds.
                    Application.DoEvents();
                }

                Assert.Equal(1, Harness.Exit(process));
                Assert.True(form.Visible);
                // The sent file's text should appear in the first page of the form's tab control.
                Assert.Equal("select 1", ((TabControl)form.Controls[0]).TabPages[0].Controls[0].Text);
                Assert.Equal(0, Harness.Exit(Harness.Start(sender, "NoOneListens", file)));
            }
        }

        [Fact]
        public void ShutdownKeepsConnectionsLogsAndExpiresTheCache()
        {
            string cache = Path.Combine(data, "Cache.xml");
            // Under the default cache settings the eight-day-old entry is expected to expire and
            // the other to stay.
            XmlFile.Save(cache, new List<CacheEntry> { new CacheEntry { Key = "old", Created = DateTime.Now.AddDays(-8) }, new CacheEntry { Key = "new" } });
            Directory.CreateDirectory(Path.Combine(data, "Recovery"));
            ConnectionHierarchy.Instance.Connections.Add("scott@orcl");

            // as Main shuts down with the default cache settings
            Global.DocumentRecoveryManager.ShutDown();
            ConnectionHierarchyStorage.Instance.Save(ConnectionHierarchy.Instance);
            // The log entry goes to ActionLog.txt in the test's data folder.
            ActionInvoker.AppendLogEntry("ApplicationShutdown", null);
            CacheManager.Instance.ExpireCache();
            // The memory cache is persisted after expiry, and the check reads the saved file back.
            CacheManager.Instance.PersistMemoryCache();

            Assert.False(Directory.Exists(Path.Combine(data, "Recovery")));
            Assert.Equal(new[] { "scott@orcl" }, ConnectionHierarchyStorage.Instance.Load().Connections);
            Assert.Contains("ApplicationShutdown", File.ReadAllText(Path.Combine(data, "ActionLog.txt")));
            Assert.Equal(new[] { "new" }, ((List<CacheEntry>)XmlFile.Load(typeof(List<CacheEntry>), cache)).Select(e => e.Key));
        }

        [Fact]
        public void UninstallRemovesTheLogAndItsSourceOnlyWhereTheyExist()
        {
            // Mono keeps event logs as files in the folder this variable names, so a fresh folder
            // starts with no logs.
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + Harness.NewFolder());
            EventLog.CreateEventSource(Global.EventLogSourceName, Global.EventLogName);

            new ToadEventLogInstaller().Uninstall(null);
            // The second call finds neither log nor source and must complete without throwing.
            new ToadEventLogInstaller().Uninstall(null);

            Assert.False(EventLog.Exists(Global.EventLogName));
            Assert.False(EventLog.SourceExists(Global.EventLogSourceName));
        }
    }
}
