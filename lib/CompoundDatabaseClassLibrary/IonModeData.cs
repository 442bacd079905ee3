using System;
using CompoundDatabaseClassLibrary.Actions;
using Mono.Data.Sqlite;

namespace CompoundDatabaseClassLibrary
{
    /// <summary>
    /// An IonMode row: "Name", "MixesWith1".."MixesWith9", "GC". One made by ActionsDataFactory
    /// takes its ID ("IonModeID") from the target's ion mode of the same Name.
    /// </summary>
    public class IonModeData : Data
    {
        internal CompoundDatabase Database;

        public IonModeData() : base("IonMode", "IonModeID Name MixesWith1 MixesWith2 MixesWith3 MixesWith4 MixesWith5 MixesWith6 MixesWith7 MixesWith8 MixesWith9 GC") { }

        internal override object GetID()
        {
            object name = FindData("Name");
            if (FindData(PrimaryKey) == null && Database != null && name != null)
            {
                using (SqliteCommand command = new SqliteCommand("SELECT IonModeID FROM IonMode WHERE Name = @name", Database.Connection))
                {
                    command.Parameters.AddWithValue("@name", name.ToString());
                    object id = command.ExecuteScalar();
                    if (id != null && !(id is DBNull))
                    {
                        this[PrimaryKey] = Convert.ToInt32(id);
                    }
                }
            }
            return FindData(PrimaryKey);
        }
    }
}
