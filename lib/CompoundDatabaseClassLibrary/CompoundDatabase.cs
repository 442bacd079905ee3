using System;
using System.IO;
using Mono.Data.Sqlite;

namespace CompoundDatabaseClassLibrary
{
    /// <summary>
    /// A compound database: one SQLite file, created with the embedded schema when it does not exist.
    /// </summary>
    public class CompoundDatabase : IDisposable
    {
        /// <summary>
        /// Acquisition mode of an ion-detail record; its int value is stored in IonDetails.Type.
        /// </summary>
        public enum TransMode : int
        {
            UNKNOWN = 0,
            SIR = 1,
            MRM = 2
        }

        public delegate void DatabaseUpdateEventHandler(object sender, EventArgs e);

        public CompoundDatabase(string fileName)
        {
            FileName = fileName;
            bool create = !File.Exists(fileName);
            Connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = fileName }.ToString());
            Connection.Open();
            if (create)
            {
                string schema;
                using (Stream stream = typeof(CompoundDatabase).Assembly.GetManifestResourceStream("CompoundDatabaseClassLibrary.Schema.sql"))
                using (StreamReader reader = new StreamReader(stream))
                    schema = reader.ReadToEnd();
                using (SqliteCommand command = new SqliteCommand(schema, Connection))
                    command.ExecuteNonQuery();
            }
        }

        public string FileName { get; }

        /// <summary>
        /// The open connection to the database file.
        /// </summary>
        public SqliteConnection Connection { get; }

        /// <summary>
        /// The last error met while writing to the database.
        /// </summary>
        public string LastError { get; set; }

        /// <summary>
        /// The schema version (SQLite user_version).
        /// </summary>
        public int Version()
        {
            using (SqliteCommand command = new SqliteCommand("PRAGMA user_version", Connection))
                return Convert.ToInt32(command.ExecuteScalar());
        }

        public static bool IsMRM(TransMode mode)
        {
            return mode == TransMode.MRM;
        }

        public static bool IsSIR(TransMode mode)
        {
            return mode == TransMode.SIR;
        }

        /// <summary>
        /// The mode as text ("MRM", "SIR", "UNKNOWN").
        /// </summary>
        public static string GetAcquisitionMode(TransMode mode)
        {
            return mode.ToString();
        }

        public void Dispose()
        {
            Connection.Dispose();
        }
    }
}
