// Stand-in for Windows' WMI: instances are files in the folder that SPOOL_DIR names.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace System.Management
{
    /// <summary>
    /// Reads the data folder: one subfolder per WMI class, one file per instance and one
    /// Property=Value line per property.
    /// </summary>
    internal static class SpoolFolder
    {
        /// <summary>
        /// The class's folder under SPOOL_DIR, read at each call.
        /// </summary>
        public static string ClassDirectory(string className)
        {
            string root = Environment.GetEnvironmentVariable("SPOOL_DIR");
            if (string.IsNullOrEmpty(root))
                throw new InvalidOperationException("SPOOL_DIR does not name the spool folder");
            return Path.Combine(root, className);
        }

        /// <summary>
        /// The text of each instance file of the class, by path; a file that vanishes while it is
        /// read is left out.
        /// </summary>
        public static SortedDictionary<string, string> ReadInstances(string className)
        {
            SortedDictionary<string, string> instances = new SortedDictionary<string, string>(StringComparer.Ordinal);
            string[] files;
            try
            {
                files = Directory.GetFiles(ClassDirectory(className));
            }
            catch (DirectoryNotFoundException)
            {
                return instances;
            }

            foreach (string file in files)
            {
                try
                {
                    instances[file] = File.ReadAllText(file);
                }
                catch (IOException)
                {
                }
            }
            return instances;
        }

        /// <summary>
        /// Parses an instance file's lines into typed property values.
        /// </summary>
        public static Dictionary<string, object> Parse(string text)
        {
            Dictionary<string, object> properties = new Dictionary<string, object>();
            foreach (string line in text.Split('\n'))
            {
                int equals = line.IndexOf('=');
                if (equals > 0)
                    properties[line.Substring(0, equals).Trim()] = ParseValue(line.Substring(equals + 1).TrimEnd('\r'));
            }
            return properties;
        }

        private static object ParseValue(string value)
        {
            int number;
            if (value == "true" || value == "false")
                return value == "true";
            if (int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
                return number;
            if (value.StartsWith("{") && value.EndsWith("}"))
            {
                string inner = value.Substring(1, value.Length - 2);
                string[] items = inner.Length == 0 ? new string[0] : inner.Split(',');
                ushort item;
                if (items.All(i => ushort.TryParse(i, NumberStyles.Integer, CultureInfo.InvariantCulture, out item)))
                    return items.Select(i => ushort.Parse(i, CultureInfo.InvariantCulture)).ToArray();
                return items;
            }
            return value;
        }
    }
}
