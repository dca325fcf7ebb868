using System;
using System.IO;
using System.Data;
using System.Text;
using System.Drawing;
using System.Threading;
using System.Diagnostics;
using System.Windows.Forms;
using System.ComponentModel;
using System.Collections.Generic;
using System.Security.Principal;
using Quest.FastData;
using Quest.Toad.Cache;
using Quest.Elevation;
using Quest.Toad.Gui;
using Quest.Toad.Map;
using Quest.Toad.Util;
using Quest.Toad.Plugin;
using Quest.Toad.Notification;
using Quest.Toad.Exceptions;
using Quest.Toad.Settings;
using Quest.Toad.Loading;
using Quest.Toad.WebBrowser;
using Quest.Toad.ActionManagement;
using Quest.Toad.ConnectionManager;
using Quest.Toad.Gui.Dialogs;
using Quest.Toad.Util.InterprocessDataCopy;

namespace Quest.Toad
{
    /// <summary>
    /// Startup form for the application that loads the plugins
    /// and initializes the settings.
    /// </summary>
    public sealed class StartupForm : Form
    {
        /// <summary>
        /// Assembly loader that enumerates and loads the plugins
        /// and their dependencies.
        /// </summary>
        private AssemblyLoader assemblyLoader;

        /// <summary>
        /// Progress bar control.
        /// </summary>
        private Control progress;

        /// <summary>
        /// Display for the "Splash" screen
        /// </summary>
        private SplashControl splashControl1;

        /// <summary>
        /// Exceptions on the Windows Forms UI thread go to the subscribers registered at the top of
        /// Main.
        /// </summary>
        public static void ApplicationThreadException(object sender, ThreadExceptionEventArgs e)
        {
            NotificationManager.Exception(sender, e.Exception);
        }

        public static void AppDomainUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            NotificationManager.Exception(sender, ((Exception)e.ExceptionObject));
        }

        /// <summary>
        /// Main entry point for the application.
        /// </summary>
        [STAThread]
        public static int MainApplicationEntryPoint(string[] args)
        {
            // setup com security so we 
            // can access DDHelp.dll
            ComSecurityInitializer.InitComSecurity();

            // Subscribers are registered before the handlers below are hooked, so the first
            // exception routed through them already has a sink and a logger.
            NotificationManager.AddSubscriber(new ExceptionSink());
            NotificationManager.AddSubscriber(new ExceptionLogger());

            Application.ThreadException += ApplicationThreadException;
            AppDomain.CurrentDomain.UnhandledException += AppDomainUnhandledException;

            // do this before anything else so we can
            // process the command line options correctly.
            Global.CommandLineArguments = new CommandLineArguments(args);

            Application.EnableVisualStyles();
            Application.DoEvents();

            // Runs before any form is created so DevExpress skins apply to every form, including
            // the splash.
            DevExpress.Skins.SkinManager.EnableFormSkins();
            DevExpress.Utils.ToolTipController.DefaultController.ToolTipType = DevExpress.Utils.ToolTipType.Standard;

            // Rename the main thread.
            // A thread's Name can be set only once, and a second assignment throws
            // InvalidOperationException. Nothing else may rename this thread.
            Thread.CurrentThread.Name = "Toad UI Thread";

            // change the max number of threads.....
            // DO NOT MODIFY.
            int maxWorkerThreads;
            int maxCompletionPortThreads;
            // The pool's worker limit only ever goes down to 50, never up, and the I/O completion
            // limit is kept. SetMaxThreads returns false and changes nothing if 50 is below the
            // processor count or the current minimum. The result is not checked.
            ThreadPool.GetMaxThreads(out maxWorkerThreads, out maxCompletionPortThreads);
            if (maxWorkerThreads > 50)
            {
                maxWorkerThreads = 50;
                ThreadPool.SetMaxThreads(maxWorkerThreads, maxCompletionPortThreads);
            }

            // they actually changed it....
            if (Global.CommandLineArguments["datadir"] != null)
            {
                // This must come before the profile log path, settings load and debug log below,
                // because each of them is built from ApplicationDataDirectory.
                Global.ApplicationDataDirectory = Global.CommandLineArguments["datadir"];
            }

            if (Global.CommandLineArguments["profile"] == "true")
            {
                // Starts this same executable again as a child process. COR_ENABLE_PROFILING=1 and
                // COR_PROFILER tell the CLR in the child to load the profiler registered under
                // that CLSID.
                ProcessStartInfo startInfo = new ProcessStartInfo(Path.Combine(Global.ApplicationDirectory, "Toad.exe"));
                if (startInfo.EnvironmentVariables.ContainsKey("COR_ENABLE_PROFILING"))
                {
                    startInfo.EnvironmentVariables["COR_ENABLE_PROFILING"] = "1";
                }
                else
                {
                    startInfo.EnvironmentVariables.Add("COR_ENABLE_PROFILING", "1");
                }

                if (startInfo.EnvironmentVariables.ContainsKey("COR_PROFILER"))
                {
                    startInfo.EnvironmentVariables["COR_PROFILER"] = "{6F94D869-5049-4c08-9B10-AB6BC0F12C72}";
                }
                else
                {
                    startInfo.EnvironmentVariables.Add("COR_PROFILER", "{6F94D869-5049-4c08-9B10-AB6BC0F12C72}");
                }

                string outFile = Path.Combine(Global.ApplicationDataDirectory, "ToadProfile.log");

                if (startInfo.EnvironmentVariables.ContainsKey("LOG_FILENAME"))
                {
                    startInfo.EnvironmentVariables["LOG_FILENAME"] = outFile;
                }
                else
                {
                    startInfo.EnvironmentVariables.Add("LOG_FILENAME", outFile);
                }

                // Required when environment variables are set. With shell execute, Process.Start
                // throws instead of passing them to the child.
                startInfo.UseShellExecute = false;

                // We can't put this text in the split screen because it will
                // not fit
                MessageBox.Show(Global.GetString(typeof(StartupForm),
                    "The Toad profiler is based on DotNetProfiler, Copyright (c) " +
                    "2006 Jane Example (profiler@example.com) provided under the following license.\n " +
                    "\nThis software is provided 'as-is', without any express or implied warranty. " +
                    "In no event will the author be held liable for any damages arising from the use " +
                    "of this software. Permission to use, copy, modify, distribute and sell this " +
                    "software for any purpose is hereby granted without fee, provided that the above " +
                    "copyright notice appear in all copies and that both that copyright notice and " +
                    "this permission notice appear in supporting documentation."),
                    Global.GetString(typeof(StartupForm), "Toad Profiler"));

                Process.Start(startInfo);
                Application.Exit();
                // Application.Exit does not end a process that has no message loop yet.
                return Global.ExitCode;
            }

            if (Global.CommandLineArguments["batch"] == "true")
            {
                Global.BatchMode = true;
            }

            // create the mutex.  Just in case we have a zombie process floating around, we need to be able to
            // start a new toad process
            bool mutexCreated;
            // initiallyOwned is false, so this never waits. mutexCreated is false when a process
            // already holds the name. The mutex is kept in Global so the name stays held until
            // CleanUp closes it.
            Global.ToadMutex = new Mutex(false, Global.MutexAppCode, out mutexCreated);

            // Need this because if this process is launched to create a file association we don't want
            // it to be a process that is imported back eventually.
            // We need to shut down the process to have it open the URI associated with
            // "prestart path args" before the main process starts up
            Global.PreStart = Global.CommandLineArguments["prestart"] == "true"
                && Global.CommandLineArguments.Parameters.Count == 1;

            // if we are really starting up
            if ((!mutexCreated) && Global.CommandLineArguments.Parameters.Count == 0)
            {
                InterprocessDataCopy primaryCopy = new InterprocessDataCopy();
                string prestartKey = "ToadStudioPreStart" + Global.MutexAppCode;
                primaryCopy.Channels.Add(prestartKey);

                if (primaryCopy.Channels[prestartKey].Send(GetCommandLineFiles(), true) > 0)
                {
                    // Clear the command line arguments so we keep loading
                    Global.CommandLineArguments.Parameters.Clear();
                    Global.CommandLineArguments.Files.Clear();
                    Global.PreStart = true;
                }
            }

            // do dotnet vs. vs2010 registration manipulation early.
            PluginHookup.Hookup();

            AssemblyLoader loader = new AssemblyLoader();
            Global.AssemblyLoader = loader;

            // This stays "Unknown" if querying the identity throws. The exception is swallowed so
            // the log entry below is always written.
            string elevation = "Unknown";

            try
            {
                WindowsIdentity CurrentIdentity = WindowsIdentity.GetCurrent();
                WindowsPrincipal CurrentPrincipal = new WindowsPrincipal(CurrentIdentity);

                bool LeastPrivilege = ElevationTools.IsReallyVista() && !ElevationTools.IsElevated();

                // Under UAC a filtered administrator token fails this role check, so a
                // non-elevated administrator falls through to the "UAC" branch.
                if (CurrentPrincipal.IsInRole(WindowsBuiltInRole.Administrator))
                {
                    elevation = "Administrator";
                }
                else
                {
                    if (LeastPrivilege)
                    {
                        elevation = "UAC";
                    }
                    else
                    {
                        elevation = "User";
                    }
                }
            }
            catch
            {
            }

            ActionInvoker.AppendLogEntry("ApplicationInitializationStarted", elevation);

            if (Global.CommandLineArguments["ui"] != null)
            {
                // Set before settings and forms load so their resources use this culture. An
                // unrecognised name throws CultureNotFoundException here.
                Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(Global.CommandLineArguments["ui"]);
            }


            try
            {
                Global.Settings = ToadSettings.LoadSettings();
            }
            catch (Exception ex)
            {
                // don't let this exception prevent shutdown
                NotificationManager.Exception(null, ex);
            }

            // Covers both a load that threw and one that returned null, so Settings is never null
            // after this point.
            if (Global.Settings == null)
            {
                Global.Settings = new ToadSettings();
                Global.Settings.SetupDefaults();
            }

            Global.Settings.ApplyLookAndFeel();

            // installinit builds the extension cache for every plugin assembly that has an
            // extension type, then exits without showing any UI.
            if (Global.CommandLineArguments["installinit"] != null)
            {
                AssemblyExtensionHandler.ClearCache();

                ActionManager.Init();

                foreach (KeyValuePair<string, ActionModule> kvp in ActionManager.Modules)
                {
                    if (kvp.Value.AssemblyPaths != null)
                    {
                        foreach (PluginAssembly pluginAssembly in kvp.Value.AssemblyPaths)
                        {
                            if (pluginAssembly.AssemblyExtensionType != null)
                            {
                                AssemblyExtensionHandler.GetExtension(pluginAssembly);
                            }
                        }
                    }
                }

                Application.ExitThread();
                Application.Exit();
                // Environment.Exit ends the process. The return below exists only to satisfy the
                // compiler.
                Environment.Exit(Global.ExitCode);

                return 0;
            }
            else if (Global.CommandLineArguments["license"] == "edit")
            {
                using (LicenseForm form = new LicenseForm())
                {
                    form.StartUp = true;
                    form.StartPosition = FormStartPosition.CenterScreen;
                    form.ShowDialog();
                }

                Application.ExitThread();
                Application.Exit();
                Environment.Exit(Global.ExitCode);

                return 0;
            }
            else if (Global.CommandLineArguments["license"] == "checkanalyst")
            {
                int returnValue = MapValidation.IsValidAnalystLicense();

                Application.ExitThread();
                Application.Exit();
                Environment.Exit(returnValue);

                return returnValue;
            }
            else if (Global.IsBeta && MapValidation.IsExpiredAppDate(BetaDate))
            {
                DialogResult result = MessageBox.Show(Global.GetString(typeof(StartupForm), "This BETA period has expired. We will redirect you to Quest's website to download the latest version."), Global.ApplicationTitle, MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk);

                if (result == DialogResult.OK)
                {
                    Process.Start(ToadResolver.ResolveLink(ToadSettings.ToadStudioOnlineURL));
                }

                Application.ExitThread();
                Application.Exit();
                Environment.Exit(0);

                return 0;
            }

            // Runs before MapValidation.Initialize so validation sees the migrated key.
            if (Global.FirstRunOnNewVersion)
            {
                // Migrate the license to the new settings directory.
                Migration.MigrateLicenseKey();
            }

            // Expired freeware always exits. Otherwise the licence dialog is shown, where only
            // Abort exits and any other result continues startup.
            if (!MapValidation.Initialize())
            {
                if (MapValidation.IsExpiredFreeware)
                {
                    MessageBox.Show(Global.GetString(typeof(StartupForm), "The Freeware period has expired.  Please visit Quest's website to download the latest version."), Global.ApplicationTitle, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);

                    Application.ExitThread();
                    Application.Exit();
                    Environment.Exit(Global.ExitCode);
                    return Global.ExitCode;
                }

                using (LicenseForm form = new LicenseForm())
                {
                    form.StartUp = true;
                    form.StartPosition = FormStartPosition.CenterScreen;
                    if (form.ShowDialog() == DialogResult.Abort)
                    {
                        Application.ExitThread();
                        Application.Exit();
                        Environment.Exit(Global.ExitCode);
                        return Global.ExitCode;
                    }
                }
            }

            if (Global.IsBeta)
            {
                Global.BetaDateStr = BetaDate;
            }


            // Any value marks the question as asked so it is not prompted again. Only "true"
            // allows reporting, and any other value disallows it.
            if (Global.CommandLineArguments["feedback"] != null)
            {
                Global.Settings.AskedUsageReporting = true;
                Global.Settings.AllowUsageReporting = Global.CommandLineArguments["feedback"] == "true";
            }

            // Files are forwarded only when another instance exists, multiple processes are
            // disallowed, and this is neither batch nor pre-start. If Send reports zero, this
            // process starts as a full instance.
            if (!Global.BatchMode && !Global.PreStart
                && (!Global.Settings.AllowMultipleToadProcesses) && !mutexCreated)
            {
                // we aren't supposed to start a new instance of Toad Studio.
                // So send the command line arguments (files to be opened) to the primary process
                InterprocessDataCopy primaryCopy = new InterprocessDataCopy();
                string commandlineKey = "ToadStudioCommandLine" + Global.MutexAppCode;
                primaryCopy.Channels.Add(commandlineKey);
                if (primaryCopy.Channels[commandlineKey].Send(GetCommandLineFiles(), true) > 0)
                {
                    // primary instance received files, no need to open new "instance"
                    // of Toad Studio.
                    Application.ExitThread();
                    Application.Exit();
                    Environment.Exit(Global.ExitCode);

                    return Global.ExitCode;
                }
            }

            TextWriterTraceListener debugLog = null;
            if (Global.DebugSwitch)
            {
                string diagnosticsDebugOutput = Path.Combine(Global.ApplicationDataDirectory, "DiagnosticsDebugOutput.txt");
                // TextWriterTraceListener appends to an existing file, so the old output is
                // deleted to start each run fresh.
                if (File.Exists(diagnosticsDebugOutput))
                {
                    File.Delete(diagnosticsDebugOutput);
                }

                debugLog = new TextWriterTraceListener(diagnosticsDebugOutput);

                Debug.Listeners.Add(debugLog);
            }

            StartupForm startupForm = new StartupForm(loader);

            // In batch and pre-start modes the splash is not shown, but plugins still load.
            if (!Global.BatchMode && !Global.PreStart)
            {
                startupForm.Show();
            }

            startupForm.LoadPlugins();

            // Runs the message loop until Global.MainForm closes. Everything after this is
            // shutdown.
            Application.Run(Global.MainForm);

            // Settings and document recovery are saved only outside batch mode. The connection
            // hierarchy below is saved in every mode.
            if (!Global.BatchMode)
            {
                Global.Settings.SaveSettings();
                Global.DocumentRecoveryManager.ShutDown();
            }

            ConnectionHierarchyStorage.Instance.Save(Global.ConnHierarchy);

            ActionInvoker.AppendLogEntry("ApplicationShutdown", null);

            // Discarding takes precedence, and expiry is applied only when the cache is kept.
            if (CacheSettings.Instance.DiscardCacheOnExit)
            {
                CacheManager.Instance.ClearCache(false);
            }
            else
            {
                if (CacheSettings.Instance.ExpireDiskCacheOnStartExit)
                {
                    CacheManager.Instance.ExpireCache();
                }
            }

            // Persisting comes after clearing or expiring, so the disk copy reflects them.
            if (!CacheSettings.Instance.DontUseDiskCache && !CacheSettings.Instance.DisableCaching)
            {
                CacheManager.Instance.PersistMemoryCache();
            }

            if (Global.DebugSwitch && debugLog != null)
            {
                // Flushed before Environment.Exit so buffered trace output reaches the file.
                debugLog.Flush();
            }

            // Closing the mutex frees the name for the next instance.
            CleanUp();

            Application.ExitThread();
            Application.Exit();

            try
            {
                // Kill runs only if Exit returns. Failures from either call are ignored.
                Environment.Exit(Global.ExitCode);
                Process.GetCurrentProcess().Kill();
            }
            catch
            {
            }

            return Global.ExitCode;
        } // Main

        private static void CleanUp()
        {
            if (Global.ToadMutex != null)
            {
                // The mutex was created unowned, so closing the handle is enough and no
                // ReleaseMutex is needed.
                Global.ToadMutex.Close();
            }

            FastUtil.CleanupSpool();
        }

        /// <summary>
        /// Used to make a copy of the command line arguments to open to
        /// be passed to the primary instance
        /// </summary>
        /// <returns></returns>
        private static string[] GetCommandLineFiles()
        {
            // Works on a copy, so Global's file list is unchanged. Existing files become absolute
            // paths because the receiving process has its own working directory. Entries that
            // don't exist are sent as given.
            string[] files = Global.CommandLineArguments.Files.ToArray();

            for (int i = 0; i < files.Length; i++)
            {
                if (File.Exists(files[i]))
                {
                    files[i] = new FileInfo(files[i]).FullName;
                }
            }

            return files;
        }

        /// <summary>
        /// Loads the plugins and initializes all variables.
        /// </summary>
        private void LoadPlugins()
        {
            // Assemblies load on a separate thread while this UI thread builds MainForm and pumps
            // messages, so the splash keeps repainting.
            Thread thread = Plugin.Plugin.CreateThread(new ThreadStart(LoadAssemblies));
            thread.Start();

            // Lets make this look pretty...
            Application.DoEvents();

            MainForm form = new MainForm();
            NotificationManager.AddSubscriber(form);

            form.Load += new EventHandler(form_Load);

            // Move to the second stage of the progress bar setup....
            // which has now finished delegating out the plugins.
            progressStep = 2;

            progress.Refresh();

            // Polls every 200 ms and pumps messages in between. This returns only when the loader
            // thread ends, which always happens because LoadAssemblies catches every exception.
            while (thread.Join(200) == false)
            {
                Application.DoEvents();
            }
        }

        private void form_Load(object sender, EventArgs e)
        {
            // Dispose is deferred instead of disposing the splash inside MainForm's Load event.
            Global.BeginInvoke(new ThreadStart(DisposeStartupForm));
        }

        private void DisposeStartupForm()
        {
            this.Dispose();
        }

        /// <summary>
        /// Loads the assemblies on the current thread.
        /// </summary>
        private void LoadAssemblies()
        {
            try
            {
                // Assigned on the loader thread before plugins load. Main saves it at shutdown.
                Global.ConnHierarchy = ConnectionHierarchy.Instance;

                assemblyLoader.Load(Global.ApplicationDirectory);
            }
            catch (System.Exception ex)
            {
                // The exception is reported, not rethrown, so the thread always ends and the join
                // loop in LoadPlugins finishes.
                NotificationManager.Exception(this, ex);
            }
        } // LoadAssemblies

        /// <summary>
        /// Progress step.  Determines how much progress is displayed.
        /// </summary>
        int progressStep = 1;

        /// <summary>
        /// Create a new instance of the StartupForm.
        /// </summary>
        public StartupForm(AssemblyLoader assemblyLoader)
        {
            InitializeComponent();

            this.assemblyLoader = assemblyLoader;
            // Removed again in Dispose. A new delegate for the same target and method unsubscribes
            // this one.
            this.assemblyLoader.AssemblyLoaded += new AssemblyLoader.LoadHandler(LoadAssembly);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // Removing a handler that is no longer subscribed does nothing, so repeated Dispose
            // calls are harmless.
            this.assemblyLoader.AssemblyLoaded -= new AssemblyLoader.LoadHandler(LoadAssembly);

            base.Dispose(disposing);
        }

        /// <summary>
        /// Loads configuration files and hostverters only for
        /// the Toad root assemblies (the files installed with Toad).
        /// </summary>
        private static bool CheckLoadAssembly(string name)
        {
            // The prefix test is case-sensitive. The +1 skips the separator after the directory,
            // which assumes ApplicationDirectory has no trailing separator. For example, "C:\App"
            // and "C:\App\toadcore.dll" give sub "toadcore.dll".
            if (name.StartsWith(Global.ApplicationDirectory))
            {
                // Plugin .dlls in the application root directory
                // that need to load "settings.xml" and the hostverter dlls.
                string sub = name.Substring(Global.ApplicationDirectory.Length + 1);

                // Files in subdirectories and outside the application directory always load. In
                // the root, only the three named files do, compared case-insensitively.
                if (sub.IndexOf(Path.DirectorySeparatorChar) >= 0)
                {
                    return true;
                }

                return
                    string.Compare(sub, "toadplugin.dll", true) == 0 ||
                    string.Compare(sub, "toadcore.dll", true) == 0 ||
                    string.Compare(sub, "toadcontrols.dll", true) == 0;
            }

            return true;
        }

        /// <summary>
        /// Load diagnostics for the specified assembly.
        /// </summary>
        /// <param name="assemblyName">Name of the assembly to load.</param>
        /// <returns>true if the assembly should be loaded normally; otherwise, false
        /// if alternate loading is performed (i.e. the assembly is augmented with a .NET assembly).</returns>
        private bool LoadAssembly(string assemblyName)
        {
            return CheckLoadAssembly(assemblyName);
        }

        /// <summary>
        /// Initializes the design time variables for the form.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(StartupForm));
            splashControl1 = new SplashControl();
            progress = new Control();
            ((ISupportInitialize)(splashControl1)).BeginInit();
            SuspendLayout();
            // 
            // splashControl1
            // 
            splashControl1.BackColor = Color.Black;
            resources.ApplyResources(splashControl1, "splashControl1");
            splashControl1.Name = "splashControl1";
            // 
            // progress
            // 
            progress.BackColor = Color.Black;
            resources.ApplyResources(progress, "progress");
            progress.ForeColor = Color.RoyalBlue;
            progress.Name = "progress";
            progress.Paint += new PaintEventHandler(progress_Paint);
            // 
            // StartupForm
            // 
            resources.ApplyResources(this, "$this");
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            ControlBox = false;
            Controls.Add(this.progress);
            Controls.Add(splashControl1);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            Name = "StartupForm";
            ShowInTaskbar = false;
            ((ISupportInitialize)(splashControl1)).EndInit();
            ResumeLayout(false);

        }

        private static string BetaDate = "4/18/2012";

        /// <summary>
        /// Paint the progress bar.
        /// </summary>
        private void progress_Paint(object sender, PaintEventArgs e)
        {
            // clear the box
            using (SolidBrush brush = new SolidBrush(Color.Black))
            {
                e.Graphics.FillRectangle(brush, this.progress.Bounds);
            }

            // The bar is inset 3 px on each side and each step adds a third of the inner width.
            // Width 306 gives (300 / 3) × 2 = 200 px at step 2. Integer division can leave step 3
            // up to 2 px short.
            int width = ((this.progress.Width - 6) / 3) * this.progressStep;
            Rectangle blueBox = new Rectangle(3, 3, width, this.progress.Height - 6);
            using (System.Drawing.Drawing2D.LinearGradientBrush brush = new System.Drawing.Drawing2D.LinearGradientBrush(blueBox, Color.CornflowerBlue, Color.RoyalBlue, System.Drawing.Drawing2D.LinearGradientMode.Vertical))
            {
                e.Graphics.FillRectangle(brush, blueBox);
            }
        }
    }
}
