// Stand-in for the Windows Excel driver: the connection string "Data Source=<workbook>" names an
// .xls or .xlsx file, read through ExcelDataReader. GetSchema("Tables") lists the sheets as
// "Name$"; "SELECT * FROM[Name$]" returns that sheet with its first row as column names.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using ExcelDataReader;

namespace Stubs.Data
{
    /// <summary>
    /// Provider factory of the Excel driver stand-in.
    /// </summary>
    public sealed class ExcelProviderFactory : DbProviderFactory
    {
        public static readonly ExcelProviderFactory Instance = new ExcelProviderFactory();

        public override DbConnection CreateConnection() { return new ExcelConnection(); }
        public override DbCommand CreateCommand() { return new FileCommand(); }
        public override DbDataAdapter CreateDataAdapter() { return new FileDataAdapter(); }
    }

    /// <summary>
    /// A connection to one workbook.
    /// </summary>
    public class ExcelConnection : FileConnection
    {
        /// <summary>
        /// "Tables" gives one row per sheet, with its name as "Name$" in TABLE_NAME.
        /// </summary>
        public override DataTable GetSchema(string collectionName)
        {
            if (!collectionName.Equals("Tables", StringComparison.OrdinalIgnoreCase))
            {
                throw new NotSupportedException(collectionName);
            }
            DataTable tables = new DataTable("Tables");
            tables.Columns.Add("TABLE_NAME", typeof(string));
            foreach (DataTable sheet in ReadSheets(null))
            {
                tables.Rows.Add(sheet.TableName + "$");
            }
            return tables;
        }

        public override DataTable Select(string tableName)
        {
            string sheetName = tableName.TrimEnd('$');
            List<DataTable> sheets = ReadSheets(sheetName);
            if (sheets.Count == 0)
            {
                throw new ArgumentException("No sheet named " + tableName);
            }
            return sheets[0];
        }

        /// <summary>
        /// Reads the sheets of the workbook in order; with a name, only that sheet and with its
        /// rows, else every sheet without rows.
        /// </summary>
        private List<DataTable> ReadSheets(string sheetName)
        {
            List<DataTable> sheets = new List<DataTable>();
            using (FileStream stream = File.Open(DataSource, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (IExcelDataReader reader = ExcelReaderFactory.CreateReader(stream))
            {
                do
                {
                    if (sheetName == null)
                    {
                        sheets.Add(new DataTable(reader.Name));
                    }
                    else if (reader.Name == sheetName)
                    {
                        sheets.Add(ReadSheet(reader));
                    }
                }
                while (reader.NextResult());
            }
            return sheets;
        }

        /// <summary>
        /// The first row names the columns (blank names become F1, F2, ...). A column whose
        /// values are all of one type keeps it; a mixed one holds their text. Blank rows are skipped.
        /// </summary>
        private static DataTable ReadSheet(IExcelDataReader reader)
        {
            DataTable table = new DataTable(reader.Name);
            if (!reader.Read())
            {
                return table;
            }
            string[] names = new string[reader.FieldCount];
            for (int i = 0; i < names.Length; i++)
            {
                object name = reader.GetValue(i);
                names[i] = name == null || name.ToString().Trim().Length == 0 ? "F" + (i + 1) : name.ToString();
            }
            List<object[]> rows = new List<object[]>();
            Type[] types = new Type[names.Length];
            while (reader.Read())
            {
                object[] values = new object[names.Length];
                bool blank = true;
                for (int i = 0; i < names.Length && i < reader.FieldCount; i++)
                {
                    values[i] = reader.GetValue(i);
                    if (values[i] != null)
                    {
                        blank = false;
                        types[i] = types[i] == null || types[i] == values[i].GetType() ? values[i].GetType() : typeof(string);
                    }
                }
                if (!blank)
                {
                    rows.Add(values);
                }
            }
            for (int i = 0; i < names.Length; i++)
            {
                table.Columns.Add(names[i], types[i] ?? typeof(string));
            }
            foreach (object[] values in rows)
            {
                DataRow row = table.NewRow();
                for (int i = 0; i < names.Length; i++)
                {
                    row[i] = values[i] == null ? DBNull.Value : types[i] == typeof(string) ? values[i].ToString() : values[i];
                }
                table.Rows.Add(row);
            }
            return table;
        }
    }
}
