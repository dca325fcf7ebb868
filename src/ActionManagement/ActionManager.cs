/*
 * Maps each subfolder of the application folder, by its folder name, to the .NET assemblies
 * directly inside it, and appends tab-separated entries to a log file in the data folder. Init
 * clears and refills the shared static dictionary that Modules exposes, so readers see the folders
 * as of the last Init call. Each file is first probed with GetAssemblyName, which reads its
 * metadata without loading it, so native DLLs drop out before a PluginAssembly is made.
 */
using System;
using System.IO;
using System.Reflection;
using System.Collections.Generic;
using Quest.Toad.Util;
using Quest.Toad.Plugin;

namespace Quest.Toad.ActionManagement
{
    /// <summary>
    /// The assemblies of one plugin folder.
    /// </summary>
    public sealed class ActionModule
    {
        public List<PluginAssembly> AssemblyPaths { get; set; }
    }

    public static class ActionManager
    {
        private static readonly Dictionary<string, ActionModule> modules = new Dictionary<string, ActionModule>();

        public static Dictionary<string, ActionModule> Modules
        {
            get { return modules; }
        }

        /// <summary>
        /// One module per plugin folder under the application folder.
        /// </summary>
        public static void Init()
        {
            // Clearing first keeps a repeated Init from holding modules for folders that no longer
            // exist.
            modules.Clear();
            foreach (string folder in Directory.GetDirectories(Global.ApplicationDirectory))
            {
                ActionModule module = new ActionModule { AssemblyPaths = new List<PluginAssembly>() };
                // Only files directly in the folder are taken; subfolders of a plugin folder
                // aren't searched.
                foreach (string path in Directory.GetFiles(folder, "*.dll"))
                {
                    try
                    {
                        // The result is discarded; the call only serves to throw
                        // BadImageFormatException for files that aren't .NET assemblies.
                        AssemblyName.GetAssemblyName(path);
                        module.AssemblyPaths.Add(new PluginAssembly(path));
                    }
                    catch (BadImageFormatException)
                    {
                        // not a .NET assembly
                    }
                }

                // The key is the last path segment, and a folder with no assemblies still gets a
                // module with an empty list.
                modules[Path.GetFileName(folder)] = module;
            }
        }
    }

    public static class ActionInvoker
    {
        /// <summary>
        /// Appends one time-stamped line to the action log in the data folder.
        /// </summary>
        public static void AppendLogEntry(string action, string detail)
        {
            // AppendAllText creates the file but not its folder, so the folder is made first; this
            // does nothing if it exists.
            Directory.CreateDirectory(Global.ApplicationDataDirectory);
            File.AppendAllText(Path.Combine(Global.ApplicationDataDirectory, "ActionLog.txt"),
                string.Format("{0:yyyy-MM-dd HH:mm:ss}\t{1}\t{2}{3}", DateTime.Now, action, detail, Environment.NewLine));
        }
    }
}
