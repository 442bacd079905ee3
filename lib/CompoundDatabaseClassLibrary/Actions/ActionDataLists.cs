/*
 * Keeps the pending rows of an import in typed lists, grouped by table family, plus a factory that
 * makes empty rows and files each one in its list. Every ActionDataList adds its inner List<T> to
 * the one shared List<IList> that ActionDataManager owns, so the manager's Show, CleanUp and
 * Dispose reach every table without knowing its type. The table-family classes only decide which
 * lists exist and the order in which they join the shared list. The factory looks those lists up
 * through its manager each time it makes a row, so the manager can create the factory before it
 * creates the table classes.
 */
using System.Collections;
using System.Collections.Generic;

namespace CompoundDatabaseClassLibrary.Actions
{
    /// <summary>
    /// The pending rows of one table.
    /// </summary>
    public class ActionDataList<T> where T : Data
    {
        /// <summary>
        /// Readonly because the manager holds this very instance; adding or removing through
        /// DataList changes what the manager sees.
        /// </summary>
        private readonly List<T> dataList = new List<T>();

        /// <param name="all">Every list of the owning manager; this one joins it.</param>
        internal ActionDataList(List<IList> all)
        {
            // Lists join in construction order, which is the order in which Show prints them and
            // CleanUp walks them.
            all.Add(dataList);
        }

        public List<T> DataList
        {
            // Returns the list itself, not a copy, and the factory adds new rows to it directly.
            get { return dataList; }
        }

        /// <summary>
        /// The first item whose value of key matches value (see Data.Compare), or null.
        /// </summary>
        public T Find(string key, object value)
        {
            // Wraps the single pair in one-element arrays so that both overloads share one
            // matching rule.
            return Find(new string[] { key }, new object[] { value });
        }

        /// <summary>
        /// The first item whose values of all keys match values (see Data.Compare), or null.
        /// </summary>
        public T Find(string[] keys, object[] values)
        {
            // List.Find scans in insertion order and returns default(T), which is null for these
            // classes, when nothing matches; if several rows match, the earliest-made one is
            // returned.
            return dataList.Find(d => d.Compare(keys, values));
        }

        public bool Remove(T data)
        {
            // Removes the first entry that List.Remove finds equal to data, and returns false when
            // there is none.
            return dataList.Remove(data);
        }
    }

    public class CompoundTablesActionData
    {
        internal CompoundTablesActionData(List<IList> all)
        {
            // These three lists join the shared list in this order and come before the acquisition
            // lists, because ActionDataManager builds this class first.
            CompoundData = new ActionDataList<CompoundData>(all);
            GroupData = new ActionDataList<GroupData>(all);
            CompoundsInGroupsData = new ActionDataList<CompoundsInGroupsData>(all);
        }

        public ActionDataList<CompoundData> CompoundData { get; private set; }
        public ActionDataList<GroupData> GroupData { get; private set; }
        public ActionDataList<CompoundsInGroupsData> CompoundsInGroupsData { get; private set; }
    }

    public class AcquisitionTablesActionData
    {
        internal AcquisitionTablesActionData(List<IList> all)
        {
            // The ion-detail list joins before the MRM and SIR detail lists, and Show and CleanUp
            // follow that order.
            IonDetailsData = new ActionDataList<IonDetailsData>(all);
            MRMAcquisitionDetailsData = new ActionDataList<MRMAcquisitionDetailsData>(all);
            SIRAcquisitionDetailsData = new ActionDataList<SIRAcquisitionDetailsData>(all);
        }

        public ActionDataList<IonDetailsData> IonDetailsData { get; private set; }
        public ActionDataList<MRMAcquisitionDetailsData> MRMAcquisitionDetailsData { get; private set; }
        public ActionDataList<SIRAcquisitionDetailsData> SIRAcquisitionDetailsData { get; private set; }
    }

    public class QuantitationTablesActionData
    {
        internal QuantitationTablesActionData(List<IList> all)
        {
            // The three quantitation lists join after the acquisition lists and before the
            // chromatography ones.
            QuantitationDetailsData = new ActionDataList<QuantitationDetailsData>(all);
            QuanIonDetailsData = new ActionDataList<QuanIonDetailsData>(all);
            CompoundTypeData = new ActionDataList<CompoundTypeData>(all);
        }

        public ActionDataList<QuantitationDetailsData> QuantitationDetailsData { get; private set; }
        public ActionDataList<QuanIonDetailsData> QuanIonDetailsData { get; private set; }
        public ActionDataList<CompoundTypeData> CompoundTypeData { get; private set; }
    }

    public class ChromatographyTablesActionData
    {
        internal ChromatographyTablesActionData(List<IList> all)
        {
            ColumnChemistryData = new ActionDataList<ColumnChemistryData>(all);
            ColumnLengthData = new ActionDataList<ColumnLengthData>(all);
            ColumnDiameterData = new ActionDataList<ColumnDiameterData>(all);
            ColumnParticleData = new ActionDataList<ColumnParticleData>(all);
            ColumnData = new ActionDataList<ColumnData>(all);
            // Method rows are kept beside the column rows that a method can reference through its
            // ColumnID.
            MethodData = new ActionDataList<MethodData>(all);
        }

        public ActionDataList<ColumnChemistryData> ColumnChemistryData { get; private set; }
        public ActionDataList<ColumnLengthData> ColumnLengthData { get; private set; }
        public ActionDataList<ColumnDiameterData> ColumnDiameterData { get; private set; }
        public ActionDataList<ColumnParticleData> ColumnParticleData { get; private set; }
        public ActionDataList<ColumnData> ColumnData { get; private set; }
        public ActionDataList<MethodData> MethodData { get; private set; }
    }

    public class AnalysisTablesActionData
    {
        internal AnalysisTablesActionData(List<IList> all)
        {
            // The analysis family has this one list, and it is the last to join the shared list.
            AnalysisData = new ActionDataList<AnalysisData>(all);
        }

        public ActionDataList<AnalysisData> AnalysisData { get; private set; }
    }

    /// <summary>
    /// Makes new, empty Data objects; each one joins its table's list in the owning manager
    /// (spectra, ion modes, method blobs and compounds-in-analysis links have no list).
    /// </summary>
    public class ActionsDataFactory
    {
        /// <summary>
        /// The lists are reached through the manager on every call, which is why the manager can
        /// build this factory before its table classes exist.
        /// </summary>
        private readonly ActionDataManager manager;

        internal ActionsDataFactory(ActionDataManager manager)
        {
            this.manager = manager;
        }

        /// <summary>
        /// Appends the row and returns the same object, so the caller fills a row that is already
        /// queued; a row that is made but never filled stays in its list until the manager's
        /// CleanUp drops empty rows.
        /// </summary>
        private static T Add<T>(ActionDataList<T> list, T data) where T : Data
        {
            list.DataList.Add(data);
            return data;
        }

        public CompoundData CreateCompoundActionData()
        {
            // Each call makes a new row, so calling twice for one compound gives two rows; Find
            // can be used first to look for an existing one.
            return Add(manager.CompoundTablesActionData.CompoundData, new CompoundData());
        }

        public GroupData CreateGroupActionData()
        {
            return Add(manager.CompoundTablesActionData.GroupData, new GroupData());
        }

        public CompoundsInGroupsData CreateCompoundInGroupsActionData()
        {
            return Add(manager.CompoundTablesActionData.CompoundsInGroupsData, new CompoundsInGroupsData());
        }

        public IonDetailsData CreateIonDetailsActionData()
        {
            return Add(manager.AcquisitionTablesActionData.IonDetailsData, new IonDetailsData());
        }

        public MRMAcquisitionDetailsData CreateMRMAcquisitionDetailsActionData()
        {
            return Add(manager.AcquisitionTablesActionData.MRMAcquisitionDetailsData, new MRMAcquisitionDetailsData());
        }

        public SIRAcquisitionDetailsData CreateSIRAcquisitionDetailsActionData()
        {
            return Add(manager.AcquisitionTablesActionData.SIRAcquisitionDetailsData, new SIRAcquisitionDetailsData());
        }

        public QuantitationDetailsData CreateQuantitationDetailsActionData()
        {
            return Add(manager.QuantitationTablesActionData.QuantitationDetailsData, new QuantitationDetailsData());
        }

        public QuanIonDetailsData CreateQuanIonDetailsActionData()
        {
            return Add(manager.QuantitationTablesActionData.QuanIonDetailsData, new QuanIonDetailsData());
        }

        public CompoundTypeData CreateCompoundTypeActionData()
        {
            return Add(manager.QuantitationTablesActionData.CompoundTypeData, new CompoundTypeData());
        }

        public ColumnChemistryData CreateColumnChemistryActionData()
        {
            return Add(manager.ChromatographyTablesActionData.ColumnChemistryData, new ColumnChemistryData());
        }

        public ColumnLengthData CreateColumnLengthActionData()
        {
            return Add(manager.ChromatographyTablesActionData.ColumnLengthData, new ColumnLengthData());
        }

        public ColumnDiameterData CreateColumnDiameterActionData()
        {
            return Add(manager.ChromatographyTablesActionData.ColumnDiameterData, new ColumnDiameterData());
        }

        public ColumnParticleData CreateColumnParticleActionData()
        {
            return Add(manager.ChromatographyTablesActionData.ColumnParticleData, new ColumnParticleData());
        }

        public ColumnData CreateColumnActionData()
        {
            return Add(manager.ChromatographyTablesActionData.ColumnData, new ColumnData());
        }

        public MethodData CreateMethodActionData()
        {
            return Add(manager.ChromatographyTablesActionData.MethodData, new MethodData());
        }

        public AnalysisData CreateAnalysisActionData()
        {
            return Add(manager.AnalysisTablesActionData.AnalysisData, new AnalysisData());
        }

        public SpectrumData CreateSpectrumActionData()
        {
            // These objects join no list, so the manager's Show, CleanUp and Dispose never see
            // them, and the caller holds the only reference.
            return new SpectrumData();
        }

        public MethodBlobData CreateMethodBlobActionData()
        {
            return new MethodBlobData();
        }

        public CompoundsInAnalysisData CreateCompoundsInAnalysisActionData()
        {
            return new CompoundsInAnalysisData();
        }

        /// <summary>
        /// An ion mode that takes its ID from the target's IonMode row of the same Name.
        /// </summary>
        public IonModeData CreateIonModeActionData()
        {
            // Carries the manager's target database so that, once its Name is set, the row can be
            // matched to the target's IonMode row; it is kept in no list.
            return new IonModeData { Database = manager.Database };
        }
    }
}
