using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace UtilityClassLibrary
{
    /// <summary>
    /// String helpers for names and report messages.
    /// </summary>
    public static class StringUtils
    {
        private static readonly Regex WHITESPACE = new Regex(@"\s+");

        /// <summary>
        /// Trims a name and collapses each run of white space to one space; null gives "". Case
        /// and punctuation are kept.
        /// </summary>
        public static string Prepare(string s)
        {
            return s == null ? "" : WHITESPACE.Replace(s.Trim(), " ");
        }

        /// <summary>
        /// Joins the items' texts with the separator; a null item gives "".
        /// </summary>
        public static string Format<T>(IEnumerable<T> items, string separator)
        {
            List<string> texts = new List<string>();
            foreach (T item in items)
            {
                texts.Add(item == null ? "" : item.ToString());
            }
            return String.Join(separator, texts);
        }

        public static string GetFormatted(string format, object arg0)
        {
            return GetFormatted(format, new object[] { arg0 });
        }

        /// <summary>
        /// Formats like String.Format. With no arguments the text is returned as it is, and if the
        /// text does not fit the arguments (a brace in data, a missing argument) the text is
        /// returned unformatted.
        /// </summary>
        public static string GetFormatted(string format, params object[] args)
        {
            if (args == null || args.Length == 0)
            {
                return format;
            }
            try
            {
                return String.Format(format, args);
            }
            catch (FormatException)
            {
                return format;
            }
        }
    }
}
