/*
 * Splits the arguments into options and files in one pass inside the constructor; the indexer then
 * looks up options. An argument of two or more characters that starts with "-" is an option; any
 * other argument, including a lone "-", is a file. Option names ignore case, and a repeated name
 * keeps its last value.
 */
using System;
using System.Collections.Generic;

namespace Quest.Toad.Util
{
    /// <summary>
    /// Options of the form -name=value (a bare -name means "true"); every other argument is a file.
    /// </summary>
    public sealed class CommandLineArguments
    {
        public CommandLineArguments(string[] args)
        {
            Parameters = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            Files = new List<string>();
            foreach (string arg in args)
            {
                int equals = arg.IndexOf('=');
                // Length is tested first, so "-" and "" are treated as files rather than options.
                if (arg.Length < 2 || arg[0] != '-')
                {
                    Files.Add(arg);
                }
                else if (equals < 0)
                {
                    Parameters[arg.Substring(1)] = "true";
                }
                else
                {
                    // The split is at the first "=", so "-Out=a=b" gives "Out" the value "a=b",
                    // and a later lookup of "out" finds it.
                    Parameters[arg.Substring(1, equals - 1)] = arg.Substring(equals + 1);
                }
            }
        }

        public Dictionary<string, string> Parameters { get; private set; }

        public List<string> Files { get; private set; }

        /// <summary>
        /// The option's value, or null.
        /// </summary>
        public string this[string name]
        {
            get
            {
                string value;
                return Parameters.TryGetValue(name, out value) ? value : null;
            }
        }
    }
}
