using System;
using System.Collections.Generic;
using Mono.Data.Sqlite;

namespace CompoundDatabaseClassLibrary.Actions
{
    /// <summary>
    /// Queues in the DBUpdater the deletion of target rows that nothing uses any more. It reads
    /// the target as it stands, so it is used after the import's actions have run.
    /// </summary>
    public class OrphanManager
    {
        private readonly DBUpdater dbUpdater;
        private readonly CompoundDatabase targetDB;

        public OrphanManager(ActionDataManager actionDataMgr, DBUpdater dbUpdater, CompoundDatabase targetDB)
        {
            this.dbUpdater = dbUpdater;
            this.targetDB = targetDB;
        }

        /// <summary>
        /// Queues the deletion of every group that no compound belongs to.
        /// </summary>
        public void RemoveGroupOrphanedItems()
        {
            foreach (int id in ReadIDs("SELECT GroupsID FROM Groups WHERE GroupsID NOT IN (SELECT GroupID FROM CompoundsInGroups WHERE GroupID IS NOT NULL)"))
            {
                dbUpdater.ActionsFactory.CreateGroupDeleteAction().Data["GroupsID"] = id;
            }
        }

        /// <summary>
        /// Queues the deletion of every compound type that no quantitation details row uses.
        /// </summary>
        public void RemoveCompoundTypeOrphanedItems()
        {
            foreach (int id in ReadIDs("SELECT CompoundTypeID FROM CompoundType WHERE CompoundTypeID NOT IN (SELECT CompoundTypeID FROM QuantitationDetails WHERE CompoundTypeID IS NOT NULL)"))
            {
                dbUpdater.ActionsFactory.CreateCompoundTypeDeleteAction().Data["CompoundTypeID"] = id;
            }
        }

        private List<int> ReadIDs(string query)
        {
            List<int> ids = new List<int>();
            using (SqliteCommand command = new SqliteCommand(query, targetDB.Connection))
            using (SqliteDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    ids.Add(Convert.ToInt32(reader[0]));
                }
            }
            return ids;
        }
    }
}
