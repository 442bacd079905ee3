/*
 * Queues insert, update and delete actions on Data rows and writes them to the SQLite target in
 * one transaction. The ActionsFactory is built around this updater. RunActions orders the queued
 * actions so that a row is inserted before any row that refers to it, builds parameterised SQL for
 * each action from the table's columns (which GetColumns reads once per table and caches), and
 * turns references and blanks into storable values through ToDbValue. Each successful insert
 * writes its new ID back into its Data object, and later references and later runs rely on that
 * ID. A failed run rolls back and undoes those IDs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Mono.Data.Sqlite;

namespace CompoundDatabaseClassLibrary.Actions
{
    /// <summary>
    /// Queues actions (through ActionsFactory) and writes them to the target database.
    /// </summary>
    public class DBUpdater : IDisposable
    {
        /// <summary>
        /// Receives a percentage already mapped into the range set by SetProgressUpdateRange.
        /// </summary>
        public delegate void ProgressUpdate(float percent);

        /// <summary>
        /// Emptied at the start of every RunActions, so actions queued afterwards belong to the
        /// next run.
        /// </summary>
        private readonly List<DataAction> queue = new List<DataAction>();
        // Table -> (column -> default value), read once per table with PRAGMA table_info.
        private readonly Dictionary<string, Dictionary<string, object>> tables = new Dictionary<string, Dictionary<string, object>>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// May be null, as Program passes it; then no event is raised after a run.
        /// </summary>
        private readonly CompoundDatabase.DatabaseUpdateEventHandler updateHandler;
        /// <summary>
        /// With these defaults progress runs from 0 to 100 until SetProgressUpdateRange narrows it,
        /// for example to 20 to 60 for one phase of a larger job.
        /// </summary>
        private float progressStart = 0.0f;
        private float progressEnd = 100.0f;

        public DBUpdater(CompoundDatabase targetDB, CompoundDatabase.DatabaseUpdateEventHandler updateHandler)
        {
            Database = targetDB;
            this.updateHandler = updateHandler;
            ActionsFactory = new ActionsFactory(this);
        }

        public ActionsFactory ActionsFactory { get; private set; }

        public CompoundDatabase Database { get; private set; }

        /// <summary>
        /// Told the progress, within the range set by SetProgressUpdateRange, while actions run; may be null.
        /// </summary>
        public ProgressUpdate ProgressUpdater { get; set; }

        public void SetProgressUpdateRange(float start, float end)
        {
            // Takes effect from the next progress report onward; progress is mapped linearly
            // between the two values.
            progressStart = start;
            progressEnd = end;
        }

        internal void Queue(DataAction action)
        {
            // Only holds the action; nothing reaches the database until RunActions.
            queue.Add(action);
        }

        /// <summary>
        /// The queued (not yet run) actions of the given type that are instances of actionClass.
        /// </summary>
        public ArrayList GetActions(ActionType actionType, Type actionClass)
        {
            // A new list on each call, in queue order; after RunActions it is empty, because the
            // queue has been cleared.
            ArrayList actions = new ArrayList();
            foreach (DataAction action in queue)
            {
                if (action.ActionType == actionType && actionClass.IsInstanceOfType(action))
                {
                    actions.Add(action);
                }
            }
            return actions;
        }

        /// <summary>
        /// Runs every queued action in one transaction and empties the queue. An action runs once no
        /// row it references is still waiting for its insert; a reference is written as the
        /// referenced row's ID (0 when it has none). An insert writes the new ID into its Data, and
        /// an insert whose Data already has an ID is not repeated. On failure everything is rolled
        /// back, the error goes to Database.LastError and false is returned.
        /// </summary>
        public bool RunActions()
        {
            // The queue is copied and cleared first, so a failed run does not leave its actions
            // queued for another try.
            List<DataAction> remaining = new List<DataAction>(queue);
            queue.Clear();
            // Holds the rows that some action will insert and that have no ID yet; an action that
            // references one of them must wait. Rows that already have an ID are left out, because
            // their insert is skipped.
            HashSet<Data> pending = new HashSet<Data>();
            foreach (DataAction action in remaining)
            {
                if (action.ActionType == ActionType.INSERT && action.Data.GetID() == null)
                {
                    pending.Add(action.Data);
                }
            }

            List<Data> inserted = new List<Data>();
            int total = remaining.Count;
            int done = 0;
            using (SqliteTransaction transaction = Database.Connection.BeginTransaction())
            {
                try
                {
                    // Each pass runs every action that is not waiting and keeps the rest for the
                    // next pass. Example: for a queue of [insert ion detail B, which references
                    // compound A; insert A], pass 1 holds B back, inserts A (say with ID 7) and
                    // removes A from pending, and pass 2 inserts B with 7 in its reference column.
                    while (remaining.Count > 0)
                    {
                        List<DataAction> waiting = new List<DataAction>();
                        foreach (DataAction action in remaining)
                        {
                            if (IsWaiting(action, pending, transaction))
                            {
                                waiting.Add(action);
                                continue;
                            }
                            Execute(action, transaction, inserted);
                            // Removed at once, so a later action in the same pass that references
                            // this row no longer waits.
                            pending.Remove(action.Data);
                            if (ProgressUpdater != null)
                            {
                                // Example: with the range 20 to 60 and four actions, the reports
                                // are 30, 40, 50 and 60; skipped inserts count as done too.
                                ProgressUpdater(progressStart + (progressEnd - progressStart) * ++done / total);
                            }
                        }
                        // A pass that ran nothing can never make progress, as when A references B
                        // and B references A; the exception rolls everything back.
                        if (waiting.Count == remaining.Count)
                        {
                            throw new InvalidOperationException("Circular references between " + waiting.Count + " queued rows.");
                        }
                        remaining = waiting;
                    }
                    transaction.Commit();
                }
                catch (Exception e)
                {
                    // Each row inserted in this run has its primary-key entry passed to
                    // RemoveDataAt, because the IDs written into those rows refer to rows that the
                    // rollback discarded.
                    transaction.Rollback();
                    foreach (Data data in inserted)
                    {
                        data.RemoveDataAt(data.PrimaryKey);
                    }
                    // Only the message is kept, and callers learn of the failure from the false
                    // result.
                    Database.LastError = e.Message;
                    return false;
                }
            }

            // Raised only after a commit that had at least one action, even if every insert in it
            // was skipped because its row already had an ID.
            if (total > 0 && updateHandler != null)
            {
                updateHandler(this, EventArgs.Empty);
            }
            return true;
        }

        /// <summary>
        /// True when a column of the action's row references a row whose insert has not run, or
        /// (for an update or delete) when its own row has not been inserted yet.
        /// </summary>
        private bool IsWaiting(DataAction action, HashSet<Data> pending, SqliteTransaction transaction)
        {
            // An unknown table throws here, inside RunActions' try, so the run is rolled back.
            // Entries whose key is not a column of the table are ignored, as Execute does not
            // write them, and a reference to the row itself never waits.
            Dictionary<string, object> columns = GetColumns(action.Data.TableName, transaction);
            foreach (KeyValuePair<string, object> entry in action.Data.Entries)
            {
                Data data = Data.Referenced(entry.Value);
                if (data != null && data != action.Data && columns.ContainsKey(entry.Key) && pending.Contains(data))
                {
                    return true;
                }
            }
            // An update or delete needs its row's ID for the WHERE clause, so it waits while that
            // row's insert is still pending.
            return action.ActionType != ActionType.INSERT && pending.Contains(action.Data);
        }

        private void Execute(DataAction action, SqliteTransaction transaction, List<Data> inserted)
        {
            Data data = action.Data;
            string table = data.TableName;
            Dictionary<string, object> columns = GetColumns(table, transaction);
            using (SqliteCommand command = new SqliteCommand(Database.Connection))
            {
                command.Transaction = transaction;
                List<string> names = new List<string>();
                foreach (KeyValuePair<string, object> entry in data.Entries)
                {
                    object columnDefault;
                    // The primary key is never written as a value: inserts leave it to the
                    // database, and updates use it only in the WHERE clause.
                    if (columns.TryGetValue(entry.Key, out columnDefault) && !string.Equals(entry.Key, data.PrimaryKey, StringComparison.OrdinalIgnoreCase))
                    {
                        names.Add("[" + entry.Key + "]");
                        // Parameters are named @p1, @p2 and so on in the order their columns are
                        // added, and the INSERT and UPDATE texts below rebuild those names by
                        // index.
                        command.Parameters.AddWithValue("@p" + names.Count, ToDbValue(entry.Value, columnDefault));
                    }
                }

                switch (action.ActionType)
                {
                    case ActionType.INSERT:
                        // A row that already has an ID is stored already, so the insert is skipped
                        // and the row is not added to inserted.
                        if (data.GetID() != null)
                        {
                            return;
                        }
                        if (names.Count == 0)
                        {
                            // A row with no writable column still gets a new row, with every
                            // column taking its default.
                            command.CommandText = "INSERT INTO [" + table + "] DEFAULT VALUES";
                        }
                        else
                        {
                            string[] parameters = new string[names.Count];
                            for (int i = 0; i < names.Count; i++)
                            {
                                parameters[i] = "@p" + (i + 1);
                            }
                            command.CommandText = "INSERT INTO [" + table + "] (" + string.Join(", ", names) + ") VALUES (" + string.Join(", ", parameters) + ")";
                        }
                        command.ExecuteNonQuery();
                        // Read on the same connection straight after the insert, so it returns
                        // this row's rowid; Convert.ToInt32 narrows SQLite's 64-bit value.
                        command.CommandText = "SELECT last_insert_rowid()";
                        command.Parameters.Clear();
                        // The new ID goes into the Data object itself, which is how later
                        // references and later runs see it.
                        data[data.PrimaryKey] = Convert.ToInt32(command.ExecuteScalar());
                        inserted.Add(data);
                        break;
                    case ActionType.UPDATE:
                        // With nothing to set, the method returns without touching the database.
                        if (names.Count == 0)
                        {
                            return;
                        }
                        for (int i = 0; i < names.Count; i++)
                        {
                            names[i] += " = @p" + (i + 1);
                        }
                        command.CommandText = "UPDATE [" + table + "] SET " + string.Join(", ", names) + " WHERE [" + data.PrimaryKey + "] = @id";
                        // @id is added after @p1 to @pN, so it does not clash with the value
                        // parameters.
                        command.Parameters.AddWithValue("@id", data.GetID());
                        command.ExecuteNonQuery();
                        break;
                    case ActionType.DELETE:
                        command.CommandText = "DELETE FROM [" + table + "] WHERE [" + data.PrimaryKey + "] = @id";
                        // The value parameters built above are dropped, because the DELETE text
                        // uses only @id.
                        command.Parameters.Clear();
                        command.Parameters.AddWithValue("@id", data.GetID());
                        command.ExecuteNonQuery();
                        break;
                }
            }
        }

        /// <summary>
        /// The value to store: a referenced row's ID (0 for none), the column default for a blank,
        /// a float through its shortest text, an enum as int, other non-primitive values as text.
        /// </summary>
        private static object ToDbValue(object value, object columnDefault)
        {
            Data data = Data.Referenced(value);
            if (data != null)
            {
                // A reference becomes the referenced row's ID, or 0 when that row has none, as for
                // a row that was never queued for insert.
                value = data.GetID() ?? 0;
            }
            if (Data.IsBlank(value))
            {
                // This is the default read by GetColumns: a whole number as a long, other text
                // without its quotes, or DBNull when the column declares no default.
                return columnDefault;
            }
            if (value is float)
            {
                // Going through the round-trip text keeps the decimal the float was written as:
                // 0.1f becomes 0.1, not the 0.100000001490116 that plain widening gives.
                return double.Parse(((float)value).ToString("R", CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
            }
            if (value is Enum)
            {
                // Stored as the enum's number, not its name.
                return Convert.ToInt32(value);
            }
            // Byte arrays and values with a primitive type code (numbers, strings, bool, DateTime,
            // decimal, DBNull) pass through unchanged; anything else is stored as its ToString
            // text.
            if (value is byte[] || Convert.GetTypeCode(value) != TypeCode.Object)
            {
                return value;
            }
            return value.ToString();
        }

        /// <summary>
        /// The columns of a table (case-insensitive) with their default values.
        /// </summary>
        private Dictionary<string, object> GetColumns(string table, SqliteTransaction transaction)
        {
            Dictionary<string, object> columns;
            // Cached per updater under a case-insensitive table name, so each table is queried
            // only once.
            if (tables.TryGetValue(table, out columns))
            {
                return columns;
            }

            columns = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            // Runs on the open transaction, since the connection is inside one; SQLite returns no
            // rows for a table that does not exist.
            using (SqliteCommand command = new SqliteCommand("PRAGMA table_info([" + table + "])", Database.Connection, transaction))
            using (SqliteDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    object columnDefault = reader["dflt_value"];
                    long number;
                    if (columnDefault is string)
                    {
                        string text = (string)columnDefault;
                        // dflt_value holds SQL text: "0" becomes the long 0 and "'none'" becomes
                        // none, while any other expression stays as its text.
                        columnDefault = long.TryParse(text, out number) ? (object)number : text.Trim('\'');
                    }
                    columns[(string)reader["name"]] = columnDefault;
                }
            }
            if (columns.Count == 0)
            {
                // Turns a missing table into an error, which inside RunActions rolls the run back.
                throw new InvalidOperationException("The database has no table " + table + ".");
            }
            tables[table] = columns;
            return columns;
        }

        public void Dispose()
        {
            // Actions still in the queue are dropped without running, and the column cache is
            // emptied.
            queue.Clear();
            tables.Clear();
        }
    }
}
