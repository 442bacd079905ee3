using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace MSMethodClassLibrary
{
    /// <summary>
    /// One "[Name]" section of a method file with its "Key=Value" lines (keys ignore case).
    /// Blank lines and lines starting with '#' are skipped. Numbers use the invariant culture.
    /// MSMethod and CQuanMethod read their files through this class.
    /// </summary>
    internal class MethodFileSection : Dictionary<string, string>
    {
        public readonly string Name;
        public readonly int Line;

        private MethodFileSection(string name, int line) : base(StringComparer.OrdinalIgnoreCase)
        {
            Name = name;
            Line = line;
        }

        public static List<MethodFileSection> Read(string path)
        {
            List<MethodFileSection> sections = new List<MethodFileSection>();
            string[] lines = File.ReadAllLines(path);
            for (int i = 0; i < lines.Length; i++)
            {
                string line = lines[i].Trim();
                if (line.Length == 0 || line[0] == '#') continue;
                int eq = line.IndexOf('=');
                if (line[0] == '[' && line.EndsWith("]"))
                    sections.Add(new MethodFileSection(line.Substring(1, line.Length - 2).Trim(), i + 1));
                else if (eq > 0 && sections.Count > 0)
                    sections[sections.Count - 1][line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
                else
                    throw new FormatException("line " + (i + 1) + ": expected [Section] or Key=Value, found \"" + line + "\"");
            }
            return sections;
        }

        /// <summary>The value, or "" when the key is absent.</summary>
        public string Text(string key)
        {
            string value;
            return TryGetValue(key, out value) ? value : "";
        }

        /// <summary>The number, or 0 when the key is absent.</summary>
        public double Number(string key)
        {
            double number;
            string value = Text(key);
            if (value.Length == 0) return 0;
            if (!double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                throw Bad(key, value, "a number");
            return number;
        }

        /// <summary>The whole number, or 0 when the key is absent.</summary>
        public int Integer(string key)
        {
            int number;
            string value = Text(key);
            if (value.Length == 0) return 0;
            if (!int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
                throw Bad(key, value, "a whole number");
            return number;
        }

        /// <summary>true or false, false when the key is absent.</summary>
        public bool Flag(string key)
        {
            bool flag;
            string value = Text(key);
            if (value.Length == 0) return false;
            if (!bool.TryParse(value, out flag))
                throw Bad(key, value, "true or false");
            return flag;
        }

        /// <summary>An enum value by name (any case); the key is required.</summary>
        public T Choice<T>(string key) where T : struct
        {
            T choice;
            string value = Text(key);
            if (!Enum.TryParse(value, true, out choice))
                throw Bad(key, value, "one of " + string.Join(", ", Enum.GetNames(typeof(T))));
            return choice;
        }

        public FormatException Fail(string message)
        {
            return new FormatException("[" + Name + "] at line " + Line + ": " + message);
        }

        private FormatException Bad(string key, string value, string expected)
        {
            return Fail(key + "=" + value + " is not " + expected);
        }
    }
}
