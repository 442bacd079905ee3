// Stand-in: the ADO.NET plumbing (connection, command, data adapter) shared by the stand-ins for
// the Windows text and Excel drivers. A connection string "Data Source=<path>" names the file or
// directory; a command "SELECT * FROM [name]" returns the table that the connection reads.
using System;
using System.Data;
using System.Data.Common;
using System.Text.RegularExpressions;

namespace Stubs.Data
{
    /// <summary>
    /// A connection to a file or directory, given as "Data Source" in the connection string.
    /// </summary>
    public abstract class FileConnection : DbConnection
    {
        private string connectionString = "";
        private ConnectionState state = ConnectionState.Closed;

        public override string ConnectionString
        {
            get { return connectionString; }
            set { connectionString = value; }
        }

        public override string DataSource
        {
            get { return (string)new DbConnectionStringBuilder { ConnectionString = connectionString }["Data Source"]; }
        }

        public override string Database { get { return DataSource; } }
        public override string ServerVersion { get { return "1.0"; } }
        public override ConnectionState State { get { return state; } }
        public override void Open() { state = ConnectionState.Open; }
        public override void Close() { state = ConnectionState.Closed; }
        public override void ChangeDatabase(string databaseName) { throw new NotSupportedException(); }
        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) { throw new NotSupportedException(); }
        protected override DbCommand CreateDbCommand() { return new FileCommand { Connection = this }; }

        /// <summary>
        /// Returns the whole table of the given name.
        /// </summary>
        public abstract DataTable Select(string tableName);
    }

    /// <summary>
    /// Runs "SELECT * FROM [name]" against its FileConnection.
    /// </summary>
    public class FileCommand : DbCommand
    {
        public override string CommandText { get; set; }
        public override int CommandTimeout { get; set; }
        public override CommandType CommandType { get; set; }
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }
        protected override DbConnection DbConnection { get; set; }
        protected override DbTransaction DbTransaction { get; set; }
        protected override DbParameterCollection DbParameterCollection { get { throw new NotSupportedException(); } }
        public override void Cancel() { }
        public override void Prepare() { }
        public override int ExecuteNonQuery() { throw new NotSupportedException(); }
        public override object ExecuteScalar() { throw new NotSupportedException(); }
        protected override DbParameter CreateDbParameter() { throw new NotSupportedException(); }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            Match match = Regex.Match(CommandText, @"^\s*SELECT\s+\*\s+FROM\s*\[(.+)\]\s*$", RegexOptions.IgnoreCase);
            if (!match.Success)
            {
                throw new NotSupportedException("Unsupported command: " + CommandText);
            }
            return ((FileConnection)DbConnection).Select(match.Groups[1].Value).CreateDataReader();
        }
    }

    /// <summary>
    /// Fills data sets from a FileCommand.
    /// </summary>
    public class FileDataAdapter : DbDataAdapter
    {
    }
}
