using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using Mono.Data.Sqlite;

namespace CompoundDatabaseClassLibrary
{
    /// <summary>
    /// A whole table (or query) held in memory as typed rows, keyed by the first selected column.
    /// </summary>
    public abstract class BaseDataset : IDisposable
    {
        private readonly string query;
        private readonly RowTable table;

        protected BaseDataset(string query, Func<DataRowBuilder, DataRow> newRow)
        {
            this.query = query;
            table = new RowTable(newRow);
        }

        /// <summary>
        /// The rows by primary key.
        /// </summary>
        public Dictionary<int, DataRow> Dic { get; } = new Dictionary<int, DataRow>();

        /// <summary>
        /// Loads every row of the query from the database, replacing what was held.
        /// </summary>
        public void FillFromDB(CompoundDatabase db)
        {
            Dic.Clear();
            table.Clear();
            using (SqliteCommand command = new SqliteCommand(query, db.Connection))
            using (SqliteDataReader reader = command.ExecuteReader())
            {
                if (table.Columns.Count == 0)
                    for (int i = 0; i < reader.FieldCount; i++)
                        table.Columns.Add(reader.GetName(i), typeof(object));
                object[] values = new object[reader.FieldCount];
                while (reader.Read())
                {
                    reader.GetValues(values);
                    Dic[Convert.ToInt32(values[0])] = table.Rows.Add(values);
                }
            }
        }

        /// <summary>
        /// The row with this primary key, or null.
        /// </summary>
        public DataRow GetRow(int id)
        {
            DataRow row;
            return Dic.TryGetValue(id, out row) ? row : null;
        }

        public void Dispose()
        {
            Dic.Clear();
            table.Dispose();
        }

        private class RowTable : DataTable
        {
            private readonly Func<DataRowBuilder, DataRow> newRow;

            public RowTable(Func<DataRowBuilder, DataRow> newRow)
            {
                this.newRow = newRow;
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return newRow(builder);
            }
        }
    }

    /// <summary>
    /// Base of the typed rows: reads a column as int, float, bool or string (NULL gives 0, false or "").
    /// </summary>
    public abstract class BaseDataRow : DataRow
    {
        protected BaseDataRow(DataRowBuilder builder) : base(builder)
        {
        }

        protected int I(string column)
        {
            object value = this[column];
            return value is DBNull ? 0 : Convert.ToInt32(value, CultureInfo.InvariantCulture);
        }

        protected float F(string column)
        {
            object value = this[column];
            return value is DBNull ? 0 : Convert.ToSingle(value, CultureInfo.InvariantCulture);
        }

        protected bool B(string column)
        {
            object value = this[column];
            return !(value is DBNull) && Convert.ToBoolean(value, CultureInfo.InvariantCulture);
        }

        protected string S(string column)
        {
            object value = this[column];
            return value is DBNull ? "" : Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}
