/*
 * Defines queued row changes and the factory that makes them. Each action pairs one ActionType
 * with one Data. Callers get the factory from a DBUpdater, as OrphanManager does through
 * dbUpdater.ActionsFactory. Every Create method queues its action in that updater before returning
 * it, so the queue follows creation order. The caller may still fill in the returned action's Data
 * afterwards. Delete actions, for example, come back with an empty Data that needs its primary key
 * set.
 */
namespace CompoundDatabaseClassLibrary.Actions
{
    /// <summary>
    /// What an action does to its row. ADD is another name for INSERT.
    /// </summary>
    public enum ActionType
    {
        /// <summary>
        /// ADD and INSERT share the value 0, UPDATE is 1 and DELETE is 2. A switch can therefore
        /// list only one of ADD or INSERT as a case, and ToString on that value may give either
        /// name.
        /// </summary>
        INSERT,
        ADD = INSERT,
        UPDATE,
        DELETE
    }

    /// <summary>
    /// One queued change of one row. Data is the very object given to the factory, so values set
    /// on it before RunActions are written.
    /// </summary>
    public abstract class DataAction
    {
        /// <summary>
        /// The constructor is internal, so code outside this library cannot build an action
        /// directly. Outside code gets actions only from ActionsFactory, which also queues them.
        /// </summary>
        internal DataAction(ActionType actionType, Data data)
        {
            ActionType = actionType;
            Data = data;
        }

        /// <summary>
        /// The private setter fixes the kind of change when the action is built. A queued action
        /// cannot later be turned from an insert into a delete.
        /// </summary>
        public ActionType ActionType { get; private set; }

        /// <summary>
        /// This is fixed at construction, so an action always stands for one row object.
        /// Data.Referenced reads this property when an action is stored as another row's value, and
        /// resolves it to that row.
        /// </summary>
        public Data Data { get; private set; }
    }

    /// <summary>
    /// The concrete action classes add no members. Only their type tells the kinds of change apart,
    /// while the table name and columns come from the Data they hold.
    /// </summary>
    public class CompoundAction : DataAction
    {
        internal CompoundAction(ActionType t, Data d) : base(t, d) { }
    }

    public class GroupAction : DataAction
    {
        internal GroupAction(ActionType t, Data d) : base(t, d) { }
    }

    public class CompoundsInGroupsAction : DataAction
    {
        internal CompoundsInGroupsAction(ActionType t, Data d) : base(t, d) { }
    }

    public class CompoundTypeAction : DataAction
    {
        internal CompoundTypeAction(ActionType t, Data d) : base(t, d) { }
    }

    public class IonDetailsAction : DataAction
    {
        internal IonDetailsAction(ActionType t, Data d) : base(t, d) { }
    }

    /// <summary>
    /// This class is abstract, so an acquisition action is always an MRM or a SIR action.
    /// ActionsFactory.Acquisition picks between them.
    /// </summary>
    public abstract class AcquisitionDetailsAction : DataAction
    {
        internal AcquisitionDetailsAction(ActionType t, Data d) : base(t, d) { }
    }

    public class MRMAcquisitionDetailsAction : AcquisitionDetailsAction
    {
        internal MRMAcquisitionDetailsAction(ActionType t, Data d) : base(t, d) { }
    }

    public class SIRAcquisitionDetailsAction : AcquisitionDetailsAction
    {
        internal SIRAcquisitionDetailsAction(ActionType t, Data d) : base(t, d) { }
    }

    public class QuantitationDetailsAction : DataAction
    {
        internal QuantitationDetailsAction(ActionType t, Data d) : base(t, d) { }
    }

    public class QuanIonDetailsAction : DataAction
    {
        internal QuanIonDetailsAction(ActionType t, Data d) : base(t, d) { }
    }

    public class SpectrumAction : DataAction
    {
        internal SpectrumAction(ActionType t, Data d) : base(t, d) { }
    }

    public class CompoundsInAnalysisAction : DataAction
    {
        internal CompoundsInAnalysisAction(ActionType t, Data d) : base(t, d) { }
    }

    public class AnalysisAction : DataAction
    {
        internal AnalysisAction(ActionType t, Data d) : base(t, d) { }
    }

    public class MethodAction : DataAction
    {
        internal MethodAction(ActionType t, Data d) : base(t, d) { }
    }

    public class ColumnAction : DataAction
    {
        internal ColumnAction(ActionType t, Data d) : base(t, d) { }
    }

    public class ColumnChemistryAction : DataAction
    {
        internal ColumnChemistryAction(ActionType t, Data d) : base(t, d) { }
    }

    public class ColumnLengthAction : DataAction
    {
        internal ColumnLengthAction(ActionType t, Data d) : base(t, d) { }
    }

    public class ColumnDiameterAction : DataAction
    {
        internal ColumnDiameterAction(ActionType t, Data d) : base(t, d) { }
    }

    public class ColumnParticleAction : DataAction
    {
        internal ColumnParticleAction(ActionType t, Data d) : base(t, d) { }
    }

    /// <summary>
    /// Makes actions and queues each one in its DBUpdater. Insert and update actions work on the
    /// Data given (an update finds its row by the Data's primary key); delete actions, and the
    /// compounds-in-analysis insert, come with a new Data on which the caller sets the values.
    /// </summary>
    public class ActionsFactory
    {
        /// <summary>
        /// Every action made by this factory goes into this one updater's queue.
        /// </summary>
        private readonly DBUpdater updater;

        internal ActionsFactory(DBUpdater updater)
        {
            this.updater = updater;
        }

        /// <summary>
        /// The action is queued first and then returned with its concrete type, so each Create
        /// method can return a typed action in a single expression. Calling a Create method twice
        /// queues two separate actions, even when both hold the same Data.
        /// </summary>
        private T Queue<T>(T action) where T : DataAction
        {
            updater.Queue(action);
            return action;
        }

        /// <summary>
        /// Each insert or update method wraps the caller's own Data object. Values set on that Data
        /// after the call are still part of the action.
        /// </summary>
        public ColumnChemistryAction CreateColumnChemistryInsertAction(ColumnChemistryData d) { return Queue(new ColumnChemistryAction(ActionType.INSERT, d)); }
        public ColumnChemistryAction CreateColumnChemistryUpdateAction(ColumnChemistryData d) { return Queue(new ColumnChemistryAction(ActionType.UPDATE, d)); }
        public ColumnLengthAction CreateColumnLengthInsertAction(ColumnLengthData d) { return Queue(new ColumnLengthAction(ActionType.INSERT, d)); }
        public ColumnLengthAction CreateColumnLengthUpdateAction(ColumnLengthData d) { return Queue(new ColumnLengthAction(ActionType.UPDATE, d)); }
        public ColumnDiameterAction CreateColumnDiameterInsertAction(ColumnDiameterData d) { return Queue(new ColumnDiameterAction(ActionType.INSERT, d)); }
        public ColumnDiameterAction CreateColumnDiameterUpdateAction(ColumnDiameterData d) { return Queue(new ColumnDiameterAction(ActionType.UPDATE, d)); }
        public ColumnParticleAction CreateColumnParticleInsertAction(ColumnParticleData d) { return Queue(new ColumnParticleAction(ActionType.INSERT, d)); }
        public ColumnParticleAction CreateColumnParticleUpdateAction(ColumnParticleData d) { return Queue(new ColumnParticleAction(ActionType.UPDATE, d)); }
        public ColumnAction CreateColumnInsertAction(ColumnData d) { return Queue(new ColumnAction(ActionType.INSERT, d)); }
        public ColumnAction CreateColumnUpdateAction(ColumnData d) { return Queue(new ColumnAction(ActionType.UPDATE, d)); }
        public MethodAction CreateMethodInsertAction(MethodData d) { return Queue(new MethodAction(ActionType.INSERT, d)); }
        public MethodAction CreateMethodUpdateAction(MethodData d) { return Queue(new MethodAction(ActionType.UPDATE, d)); }
        public AnalysisAction CreateAnalysisInsertAction(AnalysisData d) { return Queue(new AnalysisAction(ActionType.INSERT, d)); }
        public AnalysisAction CreateAnalysisUpdateAction(AnalysisData d) { return Queue(new AnalysisAction(ActionType.UPDATE, d)); }
        public CompoundAction CreateCompoundInsertAction(CompoundData d) { return Queue(new CompoundAction(ActionType.INSERT, d)); }
        public CompoundAction CreateCompoundUpdateAction(CompoundData d) { return Queue(new CompoundAction(ActionType.UPDATE, d)); }
        public GroupAction CreateGroupInsertAction(GroupData d) { return Queue(new GroupAction(ActionType.INSERT, d)); }
        public GroupAction CreateGroupUpdateAction(GroupData d) { return Queue(new GroupAction(ActionType.UPDATE, d)); }
        /// <summary>
        /// This method is internal and used by OrphanManager. OrphanManager sets GroupsID on the
        /// returned Data, for example to 7, which makes the action delete group 7.
        /// </summary>
        internal GroupAction CreateGroupDeleteAction() { return Queue(new GroupAction(ActionType.DELETE, new GroupData())); }
        public CompoundsInGroupsAction CreateCompoundInGroupsInsertAction(CompoundsInGroupsData d) { return Queue(new CompoundsInGroupsAction(ActionType.INSERT, d)); }
        public CompoundsInGroupsAction CreateCompoundInGroupsUpdateAction(CompoundsInGroupsData d) { return Queue(new CompoundsInGroupsAction(ActionType.UPDATE, d)); }
        /// <summary>
        /// The new CompoundsInGroupsData holds no values, so the caller must set the key of the row
        /// to delete.
        /// </summary>
        public CompoundsInGroupsAction CreateCompoundInGroupsDeleteAction() { return Queue(new CompoundsInGroupsAction(ActionType.DELETE, new CompoundsInGroupsData())); }
        public CompoundTypeAction CreateCompoundTypeInsertAction(CompoundTypeData d) { return Queue(new CompoundTypeAction(ActionType.INSERT, d)); }
        public CompoundTypeAction CreateCompoundTypeUpdateAction(CompoundTypeData d) { return Queue(new CompoundTypeAction(ActionType.UPDATE, d)); }
        /// <summary>
        /// This is internal, like the group delete, and OrphanManager fills in CompoundTypeID on
        /// the returned Data.
        /// </summary>
        internal CompoundTypeAction CreateCompoundTypeDeleteAction() { return Queue(new CompoundTypeAction(ActionType.DELETE, new CompoundTypeData())); }
        public IonDetailsAction CreateIonDetailsInsertAction(IonDetailsData d) { return Queue(new IonDetailsAction(ActionType.INSERT, d)); }
        public IonDetailsAction CreateIonDetailsUpdateAction(IonDetailsData d) { return Queue(new IonDetailsAction(ActionType.UPDATE, d)); }
        /// <summary>
        /// The result is typed as the abstract base, because the concrete class depends on the kind
        /// of Data passed in.
        /// </summary>
        public AcquisitionDetailsAction CreateAcquisitionDetailsInsertAction(AcquisitionDetailsData d) { return Acquisition(ActionType.INSERT, d); }
        public AcquisitionDetailsAction CreateAcquisitionDetailsUpdateAction(AcquisitionDetailsData d) { return Acquisition(ActionType.UPDATE, d); }
        /// <summary>
        /// An MRM insert goes through CreateAcquisitionDetailsInsertAction, which makes an MRM
        /// action whenever it is given MRM data.
        /// </summary>
        public MRMAcquisitionDetailsAction CreateMRMAcquisitionDetailsUpdateAction(MRMAcquisitionDetailsData d) { return Queue(new MRMAcquisitionDetailsAction(ActionType.UPDATE, d)); }
        public MRMAcquisitionDetailsAction CreateMRMAcquisitionDetailsDeleteAction() { return Queue(new MRMAcquisitionDetailsAction(ActionType.DELETE, new MRMAcquisitionDetailsData())); }
        public SIRAcquisitionDetailsAction CreateSIRAcquisitionDetailsUpdateAction(SIRAcquisitionDetailsData d) { return Queue(new SIRAcquisitionDetailsAction(ActionType.UPDATE, d)); }
        public SIRAcquisitionDetailsAction CreateSIRAcquisitionDetailsDeleteAction() { return Queue(new SIRAcquisitionDetailsAction(ActionType.DELETE, new SIRAcquisitionDetailsData())); }
        public SpectrumAction CreateSpectrumInsertAction(SpectrumData d) { return Queue(new SpectrumAction(ActionType.INSERT, d)); }
        public SpectrumAction CreateSpectrumUpdateAction(SpectrumData d) { return Queue(new SpectrumAction(ActionType.UPDATE, d)); }
        /// <summary>
        /// The returned SpectrumData is empty, so SpectrumID must be set on it before the queue
        /// runs.
        /// </summary>
        public SpectrumAction CreateSpectrumDeleteAction() { return Queue(new SpectrumAction(ActionType.DELETE, new SpectrumData())); }
        public QuantitationDetailsAction CreateQuantitationDetailsInsertAction(QuantitationDetailsData d) { return Queue(new QuantitationDetailsAction(ActionType.INSERT, d)); }
        public QuantitationDetailsAction CreateQuantitationDetailsUpdateAction(QuantitationDetailsData d) { return Queue(new QuantitationDetailsAction(ActionType.UPDATE, d)); }
        public QuanIonDetailsAction CreateQuanIonDetailsInsertAction(QuanIonDetailsData d) { return Queue(new QuanIonDetailsAction(ActionType.INSERT, d)); }
        public QuanIonDetailsAction CreateQuanIonDetailsUpdateAction(QuanIonDetailsData d) { return Queue(new QuanIonDetailsAction(ActionType.UPDATE, d)); }
        public QuanIonDetailsAction CreateQuanIonDetailsDeleteAction() { return Queue(new QuanIonDetailsAction(ActionType.DELETE, new QuanIonDetailsData())); }
        /// <summary>
        /// The caller sets AnalysisID and IonDetailsID on the returned Data. Either value may be
        /// another action or Data, which the DBUpdater replaces with that row's ID when it writes.
        /// </summary>
        public CompoundsInAnalysisAction CreateCompoundsInAnalysisInsertAction() { return Queue(new CompoundsInAnalysisAction(ActionType.INSERT, new CompoundsInAnalysisData())); }

        /// <summary>
        /// An MRM or SIR action, by the kind of trace.
        /// </summary>
        private AcquisitionDetailsAction Acquisition(ActionType actionType, AcquisitionDetailsData d)
        {
            // Any data that is not MRM falls through to a SIR action. A null d also fails this
            // type test, so it too yields a SIR action, one whose Data is null.
            if (d is MRMAcquisitionDetailsData)
            {
                return Queue(new MRMAcquisitionDetailsAction(actionType, d));
            }
            // For example, a SIRAcquisitionDetailsData fails the MRM test above and ends up here,
            // queued as a SIRAcquisitionDetailsAction.
            return Queue(new SIRAcquisitionDetailsAction(actionType, d));
        }
    }
}
