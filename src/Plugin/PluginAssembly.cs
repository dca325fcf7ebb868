using System;
using System.Linq;
using System.Reflection;

namespace Quest.Toad.Plugin
{
    /// <summary>
    /// Implemented by the one public class of a plugin assembly that extends the program. Its
    /// instance is kept in the extension cache, serialized as XML.
    /// </summary>
    public interface IAssemblyExtension
    {
    }

    public sealed class PluginAssembly
    {
        private Type extensionType;
        private bool extensionTypeFound;

        public PluginAssembly(string path)
        {
            Path = path;
        }

        public string Path { get; private set; }

        /// <summary>
        /// The public class in the assembly that implements IAssemblyExtension, or null.
        /// </summary>
        public Type AssemblyExtensionType
        {
            get
            {
                if (!extensionTypeFound)
                {
                    extensionType = Assembly.LoadFrom(Path).GetExportedTypes().FirstOrDefault(
                        t => t.IsClass && !t.IsAbstract && typeof(IAssemblyExtension).IsAssignableFrom(t));
                    extensionTypeFound = true;
                }

                return extensionType;
            }
        }
    }
}
