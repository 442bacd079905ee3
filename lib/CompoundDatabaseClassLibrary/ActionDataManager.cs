using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using CompoundDatabaseClassLibrary.Actions;

namespace CompoundDatabaseClassLibrary
{
    /// <summary>
    /// Holds the pending rows of one import, one list per table, and the factory that makes them.
    /// </summary>
    public class ActionDataManager : IDisposable
    {
        private readonly List<IList> lists = new List<IList>();

        public ActionDataManager(CompoundDatabase targetDB)
        {
            Database = targetDB;
            ActionsDataFactory = new ActionsDataFactory(this);
            CompoundTablesActionData = new CompoundTablesActionData(lists);
            AcquisitionTablesActionData = new AcquisitionTablesActionData(lists);
            QuantitationTablesActionData = new QuantitationTablesActionData(lists);
            ChromatographyTablesActionData = new ChromatographyTablesActionData(lists);
            AnalysisTablesActionData = new AnalysisTablesActionData(lists);
        }

        /// <summary>
        /// The target database.
        /// </summary>
        internal CompoundDatabase Database { get; private set; }

        public ActionsDataFactory ActionsDataFactory { get; private set; }

        public CompoundTablesActionData CompoundTablesActionData { get; private set; }

        public AcquisitionTablesActionData AcquisitionTablesActionData { get; private set; }

        public QuantitationTablesActionData QuantitationTablesActionData { get; private set; }

        public ChromatographyTablesActionData ChromatographyTablesActionData { get; private set; }

        public AnalysisTablesActionData AnalysisTablesActionData { get; private set; }

        /// <summary>
        /// When show is true, writes every list (its row count and each row's values) to the trace output.
        /// </summary>
        public void Show(bool show)
        {
            if (!show)
            {
                return;
            }
            foreach (IList list in lists)
            {
                Trace.WriteLine(list.GetType().GetGenericArguments()[0].Name + ": " + list.Count);
                foreach (Data data in list)
                {
                    Trace.WriteLine("  " + data.GetDataDetailsIgnore());
                }
            }
        }

        /// <summary>
        /// Drops from the lists the rows that hold no values.
        /// </summary>
        public void CleanUp()
        {
            foreach (IList list in lists)
            {
                for (int i = list.Count - 1; i >= 0; i--)
                {
                    if (((Data)list[i]).IsEmpty)
                    {
                        list.RemoveAt(i);
                    }
                }
            }
        }

        /// <summary>
        /// Empties every list.
        /// </summary>
        public void Dispose()
        {
            foreach (IList list in lists)
            {
                list.Clear();
            }
        }
    }
}
