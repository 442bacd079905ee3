using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace FileUtilitiesClassLibrary
{
    public static class FileUtils
    {
        /// <summary>
        /// Lists the files directly in the directory whose bare names match the filter, sorted by
        /// name; fullPaths gives each as a full path, otherwise as its bare name.
        /// </summary>
        public static List<string> GetFileNamesFromDirectory(string directory, Regex fileFilter, bool fullPaths)
        {
            List<string> names = new List<string>();
            foreach (string path in Directory.GetFiles(directory))
            {
                string name = Path.GetFileName(path);
                if (fileFilter.IsMatch(name))
                {
                    names.Add(fullPaths ? Path.GetFullPath(path) : name);
                }
            }
            names.Sort(StringComparer.OrdinalIgnoreCase);
            return names;
        }
    }
}
