using System;
using System.Collections.Generic;

namespace CyraLio.models
{
    /// <summary>
    /// Arguments of the form /key:value, e.g. /silent:1. Keys match ignoring case.
    /// </summary>
    public class CommandLine
    {
        private readonly Dictionary<string, string> arguments = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public CommandLine(string[] args)
        {
            foreach (string arg in args)
            {
                int colon = arg.IndexOf(':');
                if (arg.StartsWith("/") && colon > 1)
                    arguments[arg.Substring(1, colon - 1)] = arg.Substring(colon + 1);
            }
        }

        /// <summary>
        /// Null for an absent key.
        /// </summary>
        public string this[string key]
        {
            get
            {
                string value;
                return arguments.TryGetValue(key, out value) ? value : null;
            }
        }
    }
}
