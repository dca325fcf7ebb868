using System;
using System.IO;
using Quest.Toad.Util;

namespace Quest.Toad.Plugin
{
    /// <summary>
    /// The extension cache: one XML file per plugin assembly, kept between runs.
    /// </summary>
    public static class AssemblyExtensionHandler
    {
        private static string CacheDirectory
        {
            get { return Path.Combine(Global.ApplicationDataDirectory, "ExtensionCache"); }
        }

        /// <summary>
        /// The assembly's extension from the cache; where the cache has none, a new one, stored there.
        /// </summary>
        public static IAssemblyExtension GetExtension(PluginAssembly pluginAssembly)
        {
            // Named by the path under the application folder, so equal file names in two plugin
            // folders don't meet.
            string name = pluginAssembly.Path.Substring(Global.ApplicationDirectory.Length + 1)
                .Replace(Path.DirectorySeparatorChar, '_');
            string file = Path.Combine(CacheDirectory, name + ".xml");
            IAssemblyExtension extension = (IAssemblyExtension)XmlFile.Load(pluginAssembly.AssemblyExtensionType, file);
            if (extension == null)
            {
                extension = (IAssemblyExtension)Activator.CreateInstance(pluginAssembly.AssemblyExtensionType);
                XmlFile.Save(file, extension);
            }

            return extension;
        }

        public static void ClearCache()
        {
            if (Directory.Exists(CacheDirectory))
            {
                Directory.Delete(CacheDirectory, true);
            }
        }
    }
}
