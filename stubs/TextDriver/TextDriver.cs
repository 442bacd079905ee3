// Stand-in for the Windows text driver: reads the delimited file named in "SELECT * FROM [name]"
// from the directory in the connection string ("Data Source=<directory>"), as described by that
// directory's Schema.ini (ColNameHeader, Format, DecimalSymbol=., ColN=name type).
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Text;

namespace Stubs.Data
{
    /// <summary>
    /// Provider factory of the text driver stand-in.
    /// </summary>
    public sealed class TextProviderFactory : DbProviderFactory
    {
        public static readonly TextProviderFactory Instance = new TextProviderFactory();

        public override DbConnection CreateConnection() { return new TextConnection(); }
        public override DbCommand CreateCommand() { return new FileCommand(); }
        public override DbDataAdapter CreateDataAdapter() { return new FileDataAdapter(); }
    }

    /// <summary>
    /// A connection to a directory of delimited files.
    /// </summary>
    public class TextConnection : FileConnection
    {
        public override DataTable Select(string tableName)
        {
            Dictionary<string, string> schema = ReadSchema(tableName);
            string format;
            // CSVDelimited, and no Format at all, mean a comma.
            char delim = ',';
            if (!schema.TryGetValue("Format", out format))
            {
                format = "CSVDelimited";
            }
            if (format.StartsWith("Tab", StringComparison.OrdinalIgnoreCase))
            {
                delim = '\t';
            }
            else if (format.StartsWith("Delimited(", StringComparison.OrdinalIgnoreCase))
            {
                delim = format[10];
            }
            string header;
            bool hasHeader = !schema.TryGetValue("ColNameHeader", out header) || header.Trim().Equals("True", StringComparison.OrdinalIgnoreCase);

            List<List<string>> rows = Parse(File.ReadAllText(Path.Combine(DataSource, tableName)), delim);
            DataTable table = new DataTable(tableName);
            string col;
            for (int i = 1; schema.TryGetValue("Col" + i, out col); i++)
            {
                // "name type", where a name holding spaces may be quoted.
                col = col.Trim();
                int split = col.StartsWith("\"") ? col.IndexOf('"', 1) + 1 : col.LastIndexOf(' ');
                string type = split > 0 ? col.Substring(split).Trim() : "Text";
                string name = (split > 0 ? col.Substring(0, split) : col).Trim().Trim('"');
                table.Columns.Add(name, type.Equals("Integer", StringComparison.OrdinalIgnoreCase) ? typeof(int)
                    : type.Equals("Double", StringComparison.OrdinalIgnoreCase) ? typeof(double) : typeof(string));
            }
            if (table.Columns.Count == 0)
            {
                // No column entries: names from the header line, else F1, F2, ...
                int count = rows.Count > 0 ? rows[0].Count : 0;
                for (int i = 0; i < count; i++)
                {
                    table.Columns.Add(hasHeader ? rows[0][i] : "F" + (i + 1), typeof(string));
                }
            }
            for (int r = hasHeader ? 1 : 0; r < rows.Count; r++)
            {
                DataRow row = table.NewRow();
                for (int i = 0; i < table.Columns.Count && i < rows[r].Count; i++)
                {
                    row[i] = ToValue(rows[r][i], table.Columns[i].DataType);
                }
                table.Rows.Add(row);
            }
            return table;
        }

        /// <summary>
        /// Empty and unreadable values become DBNull, as the text driver gives them.
        /// </summary>
        private static object ToValue(string value, Type type)
        {
            int i;
            double d;
            if (value.Length == 0)
            {
                return DBNull.Value;
            }
            if (type == typeof(int))
            {
                return int.TryParse(value.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out i) ? (object)i : DBNull.Value;
            }
            if (type == typeof(double))
            {
                return double.TryParse(value.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? (object)d : DBNull.Value;
            }
            return value;
        }

        /// <summary>
        /// Returns the keys of the Schema.ini section named after the file (empty when absent).
        /// </summary>
        private Dictionary<string, string> ReadSchema(string tableName)
        {
            Dictionary<string, string> keys = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            string path = Path.Combine(DataSource, "Schema.ini");
            if (!File.Exists(path))
            {
                return keys;
            }
            bool inSection = false;
            foreach (string line in File.ReadAllLines(path))
            {
                string trimmed = line.Trim();
                if (trimmed.StartsWith("["))
                {
                    inSection = trimmed.Trim('[', ']').Equals(tableName, StringComparison.OrdinalIgnoreCase);
                }
                else if (inSection && trimmed.Contains("="))
                {
                    // The value is kept untrimmed, as Format=Delimited(x) may hold a tab.
                    int eq = line.IndexOf('=');
                    keys[line.Substring(0, eq).Trim()] = line.Substring(eq + 1);
                }
            }
            return keys;
        }

        /// <summary>
        /// Splits delimited text into rows of fields: quoted fields may hold delimiters, line
        /// breaks and doubled quotes. Blank lines are skipped.
        /// </summary>
        private static List<List<string>> Parse(string text, char delim)
        {
            List<List<string>> rows = new List<List<string>>();
            List<string> row = new List<string>();
            StringBuilder field = new StringBuilder();
            bool quoted = false;
            for (int i = 0; i <= text.Length; i++)
            {
                char c = i < text.Length ? text[i] : '\n';
                if (quoted)
                {
                    if (c != '"')
                    {
                        field.Append(c);
                    }
                    else if (i + 1 < text.Length && text[i + 1] == '"')
                    {
                        field.Append(c);
                        i++;
                    }
                    else
                    {
                        quoted = false;
                    }
                }
                else if (c == '"')
                {
                    quoted = true;
                }
                else if (c == delim)
                {
                    row.Add(field.ToString());
                    field.Clear();
                }
                else if (c == '\r' || c == '\n')
                {
                    if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n')
                    {
                        i++;
                    }
                    if (row.Count > 0 || field.Length > 0)
                    {
                        row.Add(field.ToString());
                        rows.Add(row);
                    }
                    row = new List<string>();
                    field.Clear();
                }
                else
                {
                    field.Append(c);
                }
            }
            return rows;
        }
    }
}
