using System;
using System.IO;
using System.Reflection;

namespace Quest.Toad.Loading
{
    /// <summary>
    /// Enumerates and loads the plugins and their dependencies.
    /// </summary>
    public sealed class AssemblyLoader
    {
        /// <summary>
        /// Answers true where the assembly at this path is to be loaded normally.
        /// </summary>
        public delegate bool LoadHandler(string assemblyName);

        public event LoadHandler AssemblyLoaded;

        /// <summary>
        /// Loads every .dll in the folder and its subfolders that all handlers answer true for.
        /// </summary>
        public void Load(string directory)
        {
            foreach (string path in Directory.GetFiles(directory, "*.dll", SearchOption.AllDirectories))
            {
                LoadHandler handlers = AssemblyLoaded;
                if (handlers != null && Array.Exists(handlers.GetInvocationList(), h => !((LoadHandler)h)(path)))
                {
                    continue;
                }

                try
                {
                    Assembly.LoadFrom(path);
                }
                catch (BadImageFormatException)
                {
                    // not a .NET assembly
                }
            }
        }
    }
}
