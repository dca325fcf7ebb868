using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Quest.Toad.Util;

namespace Quest.Toad.Plugin
{
    /// <summary>
    /// Lets plugins built against other versions of an assembly load.
    /// </summary>
    public static class PluginHookup
    {
        private static bool hookedUp;

        public static void Hookup()
        {
            if (!hookedUp)
            {
                hookedUp = true;
                AppDomain.CurrentDomain.AssemblyResolve += ResolveAssembly;
            }
        }

        /// <summary>
        /// Resolves a reference by name alone: to the copy already loaded, else the one under the
        /// application folder, whatever version was asked for.
        /// </summary>
        private static Assembly ResolveAssembly(object sender, ResolveEventArgs args)
        {
            string name = new AssemblyName(args.Name).Name;
            Assembly loaded = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == name);
            if (loaded != null)
            {
                return loaded;
            }

            string path = Directory.GetFiles(Global.ApplicationDirectory, name + ".dll", SearchOption.AllDirectories).FirstOrDefault();
            return path == null ? null : Assembly.LoadFrom(path);
        }
    }
}
