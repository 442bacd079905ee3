using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UtilityClassLibrary;

namespace ResourceClassLibrary
{
    /// <summary>
    /// Looks up the user messages in the embedded table ResourceClassLibrary.Messages.txt
    /// (Key=message lines; lines starting with # are comments).
    /// </summary>
    public static class ResourceMgr
    {
        private static readonly Dictionary<string, string> messages = Load();

        private static Dictionary<string, string> Load()
        {
            Dictionary<string, string> table = new Dictionary<string, string>();
            using (Stream s = Assembly.GetExecutingAssembly().GetManifestResourceStream("ResourceClassLibrary.Messages.txt"))
            using (StreamReader reader = new StreamReader(s))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    int eq = line.IndexOf('=');
                    if (eq > 0 && !line.StartsWith("#"))
                    {
                        table[line.Substring(0, eq)] = line.Substring(eq + 1);
                    }
                }
            }
            return table;
        }

        /// <summary>
        /// Returns the message for the key, or the key itself if the table lacks it.
        /// </summary>
        public static string GetString(string key)
        {
            string message;
            return messages.TryGetValue(key, out message) ? message : key;
        }

        /// <summary>
        /// Returns the message formatted with the arguments; with none it is the raw message.
        /// </summary>
        public static string GetStringFormatted(string key, params object[] args)
        {
            return StringUtils.GetFormatted(GetString(key), args);
        }
    }
}
