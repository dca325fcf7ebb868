using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics;
using System.CodeDom.Compiler;
using Microsoft.CSharp;
using Quest.Toad.Util;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Quest.Toad.Tests
{
    /// <summary>
    /// Starts Toad.exe under Mono and answers its windows with xdotool.
    /// </summary>
    static class Harness
    {
        private static readonly List<Process> started = new List<Process>();

        /// <summary>
        /// Ends what a test left running, so that no window of it takes the next test's keys.
        /// </summary>
        public static void KillStarted()
        {
            foreach (Process process in started.Where(p => !p.HasExited))
            {
                process.Kill();
            }

            started.Clear();
        }

        public static string ToadDirectory
        {
            get { return Global.ApplicationDirectory; }
        }

        public static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "toad-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        public static Process Start(string exe, params string[] args)
        {
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + exe + "\" " + string.Join(" ", args.Select(a => "\"" + a + "\"")));
            info.UseShellExecute = false;
            info.EnvironmentVariables["XDG_CONFIG_HOME"] = NewFolder();
            Process process = Process.Start(info);
            started.Add(process);
            return process;
        }

        public static int Exit(Process process)
        {
            Assert.True(process.WaitForExit(60000), "Toad.exe did not end");
            return process.ExitCode;
        }

        /// <summary>
        /// Waits for the window with this title, clicks into it, then presses the keys (or types the
        /// text) of the xdotool action.
        /// </summary>
        public static void Answer(string title, string action)
        {
            string search = "search --sync --onlyvisible --name \"^" + title + "$\"";
            // A window that closes while xdotool searches fails the search, so it is tried again.
            Stopwatch waited = Stopwatch.StartNew();
            while (!Xdotool(search))
            {
                Assert.True(waited.Elapsed.TotalSeconds < 40, "no window " + title);
            }

            Xdotool(search + " mousemove --window %1 20 20 click 1 sleep 0.5 " + action);
            System.Threading.Thread.Sleep(500);
        }

        private static bool Xdotool(string arguments)
        {
            Process xdotool = Process.Start(new ProcessStartInfo("timeout", "10 xdotool " + arguments) { UseShellExecute = false, RedirectStandardError = true });
            xdotool.StandardError.ReadToEnd();
            xdotool.WaitForExit();
            return xdotool.ExitCode == 0;
        }

        public static void Compile(string output, string source)
        {
            CompilerParameters options = new CompilerParameters(new[] { "System.dll", Path.Combine(ToadDirectory, "Toad.exe") }, output);
            options.GenerateExecutable = output.EndsWith(".exe");
            CompilerResults results = new CSharpCodeProvider().CompileAssemblyFromSource(options, source);
            Assert.False(results.Errors.HasErrors, string.Join("\n", results.Errors.Cast<CompilerError>()));
        }
    }
}
