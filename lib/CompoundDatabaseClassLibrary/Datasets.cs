/*
 * Typed read models over the compound database tables. Each dataset class hands its base a fixed
 * SELECT and a factory that wraps every DataRowBuilder in the matching row class, whose properties
 * each read one named result column. Property names are free, but the quoted strings must match
 * the query's result columns, aliases included. Rows relate through integer IDs: compounds link to
 * groups through CompoundsInGroups, ion details link to a compound, an ion mode and up to five
 * traces, and quantitation details link to an ion detail and to each other. The SIR and column
 * lookup queries rename columns so that one row class can serve several tables.
 */
using System.Data;

namespace CompoundDatabaseClassLibrary
{
    public class CompoundDataset : BaseDataset
    {
        /// <summary>
        /// Every dataset repeats this pattern, and the lambda is the only place that picks the row
        /// type. A new table therefore needs both a query and a row class whose column strings
        /// match that query's result set.
        /// </summary>
        public CompoundDataset() : base("SELECT * FROM Compound", b => new CompoundDataRow(b)) { }
    }

    public class CompoundDataRow : BaseDataRow
    {
        public CompoundDataRow(DataRowBuilder builder) : base(builder) { }
        public int CompoundID => I("CompoundID");
        public string Name => S("Name");
        public string Formula => S("Formula");
        /// <summary>
        /// Mass is held as text, like Formula and CAS; the test fixtures write values such as
        /// '194.19'.
        /// </summary>
        public string Mass => S("Mass");
        public string CAS => S("CAS");
        public string Info => S("Info");
        public string Structure => S("Structure");
    }

    public class GroupDataset : BaseDataset
    {
        public GroupDataset() : base("SELECT * FROM Groups", b => new GroupDataRow(b)) { }
    }

    public class GroupDataRow : BaseDataRow
    {
        public GroupDataRow(DataRowBuilder builder) : base(builder) { }
        /// <summary>
        /// The Groups key column is GroupsID, while CompoundsInGroups names the same value GroupID,
        /// so joins must pair CompoundsInGroups.GroupID with Groups.GroupsID.
        /// </summary>
        public int GroupID => I("GroupsID");
        public string Name => S("Name");
    }

    public class CompoundsInGroupDataset : BaseDataset
    {
        public CompoundsInGroupDataset() : base("SELECT * FROM CompoundsInGroups", b => new CompoundsInGroupDataRow(b)) { }
    }

    public class CompoundsInGroupDataRow : BaseDataRow
    {
        public CompoundsInGroupDataRow(DataRowBuilder builder) : base(builder) { }
        /// <summary>
        /// Each row links one compound to one group, so a compound in two groups has two rows here.
        /// </summary>
        public int CompoundsInGroupID => I("CompoundsInGroupID");
        public int CompoundID => I("CompoundID");
        public int GroupID => I("GroupID");
    }

    public class CompoundTypeDataSet : BaseDataset
    {
        public CompoundTypeDataSet() : base("SELECT * FROM CompoundType", b => new CompoundTypeDataRow(b)) { }
    }

    public class CompoundTypeDataRow : BaseDataRow
    {
        public CompoundTypeDataRow(DataRowBuilder builder) : base(builder) { }
        public int CompoundTypeID => I("CompoundTypeID");
        public string Name => S("Name");
    }

    public class IonModeDataset : BaseDataset
    {
        public IonModeDataset() : base("SELECT * FROM IonMode", b => new IonModeDataRow(b)) { }
    }

    /// <summary>
    /// An ion mode; MixesWithN is the ID of a mode that may be acquired with it (0 = none).
    /// </summary>
    public class IonModeDataRow : BaseDataRow
    {
        public IonModeDataRow(DataRowBuilder builder) : base(builder) { }
        public int IonModeID => I("IonModeID");
        public string Name => S("Name");
        public int MixesWith1 => I("MixesWith1");
        public int MixesWith2 => I("MixesWith2");
        public int MixesWith3 => I("MixesWith3");
        public int MixesWith4 => I("MixesWith4");
        public int MixesWith5 => I("MixesWith5");
        public int MixesWith6 => I("MixesWith6");
        public int MixesWith7 => I("MixesWith7");
        public int MixesWith8 => I("MixesWith8");
        public int MixesWith9 => I("MixesWith9");
        public bool GC => B("GC");
    }

    public class IonDetailsDataSet : BaseDataset
    {
        public IonDetailsDataSet() : base("SELECT * FROM IonDetails", b => new IonDetailsDataRow(b)) { }
    }

    /// <summary>
    /// Ion details; Type is a CompoundDatabase.TransMode and AcquisitionDetailsN point into the MRM or SIR table.
    /// </summary>
    public class IonDetailsDataRow : BaseDataRow
    {
        public IonDetailsDataRow(DataRowBuilder builder) : base(builder) { }
        public int IonDetailsID => I("IonDetailsID");
        public int CompoundID => I("CompoundID");
        public int IonModeID => I("IonModeID");
        /// <summary>
        /// Type separates MRM from SIR ion details; the import tests find SIR rows with Type = 1.
        /// </summary>
        public int Type => I("Type");
        public int SpectrumID => I("SpectrumID");
        /// <summary>
        /// These are five trace slots, and an unused slot holds 0. When a trace is deleted its slot
        /// is reset to 0.
        /// </summary>
        public int AcquisitionDetails1 => I("AcquisitionDetails1");
        public int AcquisitionDetails2 => I("AcquisitionDetails2");
        public int AcquisitionDetails3 => I("AcquisitionDetails3");
        public int AcquisitionDetails4 => I("AcquisitionDetails4");
        public int AcquisitionDetails5 => I("AcquisitionDetails5");
    }

    /// <summary>
    /// An MRM or SIR trace; a SIR row gives its Mass as both ParentMass and ProductMass, and CE 0.
    /// </summary>
    public abstract class AcquisitionDetailsBaseDataRow : BaseDataRow
    {
        protected AcquisitionDetailsBaseDataRow(DataRowBuilder builder) : base(builder) { }
        /// <summary>
        /// The properties carry an AcquisitionDetails_ prefix but the column strings do not. The
        /// MRM table and the SIR query's aliases both supply AcquisitionDetailsID, ParentMass,
        /// ProductMass, CV and CE, so this one set of accessors reads either table.
        /// </summary>
        public int AcquisitionDetails_ID => I("AcquisitionDetailsID");
        public float AcquisitionDetails_ParentMass => F("ParentMass");
        public float AcquisitionDetails_ProductMass => F("ProductMass");
        public int AcquisitionDetails_CV => I("CV");
        public int AcquisitionDetails_CE => I("CE");
    }

    public class MRMAcquisitionDetailsDataSet : BaseDataset
    {
        public MRMAcquisitionDetailsDataSet() : base("SELECT * FROM MRMAcquisitionDetails", b => new MRMAcquisitionDetailsDataRow(b)) { }
    }

    public class MRMAcquisitionDetailsDataRow : AcquisitionDetailsBaseDataRow
    {
        public MRMAcquisitionDetailsDataRow(DataRowBuilder builder) : base(builder) { }
    }

    public class SIRAcquisitionDetailsDataSet : BaseDataset
    {
        /// <summary>
        /// This result set matches the MRM table's columns only through its aliases. Any column
        /// added to the base row class needs a matching alias or constant in this query as well.
        /// </summary>
        public SIRAcquisitionDetailsDataSet() : base("SELECT AcquisitionDetailsID, Mass AS ParentMass, Mass AS ProductMass, CV, 0 AS CE FROM SIRAcquisitionDetails",
            b => new SIRAcquisitionDetailsDataRow(b)) { }
    }

    public class SIRAcquisitionDetailsDataRow : AcquisitionDetailsBaseDataRow
    {
        public SIRAcquisitionDetailsDataRow(DataRowBuilder builder) : base(builder) { }
    }

    public class QuanIonDetailsDataset : BaseDataset
    {
        public QuanIonDetailsDataset() : base("SELECT * FROM QuanIonDetails", b => new QuanIonDetailsDataRow(b)) { }
    }

    public class QuanIonDetailsDataRow : BaseDataRow
    {
        public QuanIonDetailsDataRow(DataRowBuilder builder) : base(builder) { }
        public int QuanIonDetailsID => I("QuanIonDetailsID");
        /// <summary>
        /// Main and UseInResponse are independent flags: the database import test expects a row
        /// with Main false but UseInResponse true.
        /// </summary>
        public bool Main => B("Main");
        public float Ratio => F("Ratio");
        public bool UseInResponse => B("UseInResponse");
        /// <summary>
        /// Holds the AcquisitionDetailsID of an MRM trace, the same ID that an IonDetails slot
        /// holds for that trace.
        /// </summary>
        public int AcquisitionDetailsID => I("AcquisitionDetailsID");
    }

    public class QuantitationDetailsDataSet : BaseDataset
    {
        public QuantitationDetailsDataSet() : base("SELECT * FROM QuantitationDetails", b => new QuantitationDetailsDataRow(b)) { }
    }

    public class QuantitationDetailsDataRow : BaseDataRow
    {
        public QuantitationDetailsDataRow(DataRowBuilder builder) : base(builder) { }
        /// <summary>
        /// Ties one ion detail to a method and a compound type, and through the columns below to
        /// other rows of this same table.
        /// </summary>
        public int QuantitationDetails_ID => I("QuantitationDetailsID");
        public int QuantitationDetails_IonDetailsID => I("IonDetailsID");
        public int QuantitationDetails_MethodID => I("MethodID");
        public int QuantitationDetails_CompoundTypeID => I("CompoundTypeID");
        public bool QuantitationDetails_UseRRT => B("UseRRT");
        public float QuantitationDetails_RT => F("RT");
        public float QuantitationDetails_RRT => F("RRT");
        public bool QuantitationDetails_UsePPM => B("UsePPM");
        public float QuantitationDetails_MassWindow => F("MassWindow");
        /// <summary>
        /// RRTRefID and the six IS columns hold QuantitationDetailsID values of other rows in this
        /// table, or 0 when unset. Two rows may refer to each other, as the internal-standard
        /// import test builds.
        /// </summary>
        public int QuantitationDetails_RRTRefID => I("RRTRefID");
        public int QuantitationDetails_IS1ID => I("IS1ID");
        public int QuantitationDetails_IS2ID => I("IS2ID");
        public int QuantitationDetails_IS3ID => I("IS3ID");
        public int QuantitationDetails_IS4ID => I("IS4ID");
        public int QuantitationDetails_IS5ID => I("IS5ID");
        public int QuantitationDetails_IS6ID => I("IS6ID");
        public int QuantitationDetails_CalRefID => I("CalRefID");
        /// <summary>
        /// The digit moves between property and column: QuanIonDetails_ID1 reads QuanIonDetails1ID.
        /// </summary>
        public int QuanIonDetails_ID1 => I("QuanIonDetails1ID");
        public int QuanIonDetails_ID2 => I("QuanIonDetails2ID");
        public int QuanIonDetails_ID3 => I("QuanIonDetails3ID");
        public int QuanIonDetails_ID4 => I("QuanIonDetails4ID");
        public int QuanIonDetails_ID5 => I("QuanIonDetails5ID");
    }

    public class SpectrumDataset : BaseDataset
    {
        public SpectrumDataset() : base("SELECT * FROM Spectrum", b => new SpectrumDataRow(b)) { }
    }

    public class SpectrumDataRow : BaseDataRow
    {
        public SpectrumDataRow(DataRowBuilder builder) : base(builder) { }
        public int SpectrumID => I("SpectrumID");
    }

    public class AnalysesDataset : BaseDataset
    {
        public AnalysesDataset() : base("SELECT * FROM Analyses", b => new AnalysesDataRow(b)) { }
    }

    public class AnalysesDataRow : BaseDataRow
    {
        public AnalysesDataRow(DataRowBuilder builder) : base(builder) { }
        public int AnalysisID => I("AnalysisID");
        public string Name => S("Name");
        public int MethodID => I("MethodID");
        public string Info => S("Info");
        public string Summary => S("Summary");
    }

    public class CompoundsInAnalysesDataSet : BaseDataset
    {
        public CompoundsInAnalysesDataSet() : base("SELECT * FROM CompoundsInAnalyses", b => new CompoundsInAnalysesDataRow(b)) { }
    }

    public class CompoundsInAnalysesDataRow : BaseDataRow
    {
        public CompoundsInAnalysesDataRow(DataRowBuilder builder) : base(builder) { }
        public int CompoundsInAnalysisID => I("CompoundsInAnalysisID");
        public int AnalysisID => I("AnalysisID");
        /// <summary>
        /// An analysis lists ion details, not compounds; the compound is reached through
        /// IonDetails.CompoundID.
        /// </summary>
        public int IonDetailsID => I("IonDetailsID");
    }

    public class MethodsDataset : BaseDataset
    {
        public MethodsDataset() : base("SELECT * FROM Methods", b => new MethodsDataRow(b)) { }
    }

    public class MethodsDataRow : BaseDataRow
    {
        public MethodsDataRow(DataRowBuilder builder) : base(builder) { }
        public int MethodID => I("MethodID");
        public string Name => S("Name");
        /// <summary>
        /// Matches Columns.ColumnsID, the key that ColumnDataRow reads.
        /// </summary>
        public int ColumnID => I("ColumnID");
        public bool GC => B("GC");
        public string AutosamplerType => S("AutosamplerType");
        public string DetectorType1 => S("DetectorType1");
        public string DetectorType2 => S("DetectorType2");
        public string Summary => S("Summary");
        public string Advice => S("Advice");
    }

    public class MethodBlobsDataset : BaseDataset
    {
        public MethodBlobsDataset() : base("SELECT * FROM MethodBlobs", b => new MethodBlobsDataRow(b)) { }
    }

    public class MethodBlobsDataRow : BaseDataRow
    {
        public MethodBlobsDataRow(DataRowBuilder builder) : base(builder) { }
        public int MethodID => I("MethodID");
        public string Extension => S("Extension");
        /// <summary>
        /// The as cast gives null instead of throwing for DBNull or any other non-byte[] value, so
        /// callers must handle a null Blob.
        /// </summary>
        public byte[] Blob => this["Blob"] as byte[];
    }

    public class ColumnDataset : BaseDataset
    {
        public ColumnDataset() : base("SELECT * FROM Columns", b => new ColumnDataRow(b)) { }
    }

    public class ColumnDataRow : BaseDataRow
    {
        public ColumnDataRow(DataRowBuilder builder) : base(builder) { }
        /// <summary>
        /// The Columns key is ColumnsID, not ColumnID.
        /// </summary>
        public int ColumnID => I("ColumnsID");
        public string Name => S("Name");
    }

    /// <summary>
    /// The columns joined with the names of their chemistry, length, diameter and particle.
    /// </summary>
    public class CompositeColumnDataset : BaseDataset
    {
        /// <summary>
        /// The LEFT JOINs keep every column even when its ChemistryID, LengthID, DiameterID or
        /// ParticleID has no matching lookup row; that name then comes back as NULL. The aliases
        /// Chemistry, Length, Diameter and Particle are the names CompositeColumnDataRow reads.
        /// </summary>
        public CompositeColumnDataset() : base("SELECT c.ColumnsID, c.Name, ch.Name AS Chemistry, l.Name AS Length, d.Name AS Diameter, p.Name AS Particle, c.GC, c.PartNo, c.Info"
            + " FROM Columns c LEFT JOIN ColumnChemistry ch ON ch.ColumnChemistryID = c.ChemistryID LEFT JOIN ColumnLength l ON l.ColumnLengthID = c.LengthID"
            + " LEFT JOIN ColumnDiameter d ON d.ColumnDiameterID = c.DiameterID LEFT JOIN ColumnParticle p ON p.ColumnParticleID = c.ParticleID",
            b => new CompositeColumnDataRow(b)) { }
    }

    public class CompositeColumnDataRow : BaseDataRow
    {
        public CompositeColumnDataRow(DataRowBuilder builder) : base(builder) { }
        public int ColumnID => I("ColumnsID");
        public string Name => S("Name");
        public string Chemistry => S("Chemistry");
        public string Length => S("Length");
        public string Diameter => S("Diameter");
        public string Particle => S("Particle");
        public bool GC => B("GC");
        public string PartNo => S("PartNo");
        public string Info => S("Info");
    }

    /// <summary>
    /// Base of the chemistry, length, diameter and particle tables (ID and Name).
    /// </summary>
    public abstract class ColumnBaseDataset : BaseDataset
    {
        /// <summary>
        /// The table name builds both the key column and the FROM clause, so its key must be that
        /// name plus ID. For example, ColumnChemistry gives SELECT ColumnChemistryID AS ID, Name
        /// FROM ColumnChemistry. The ID alias lets one row class serve all four lookup tables.
        /// </summary>
        protected ColumnBaseDataset(string table) : base("SELECT " + table + "ID AS ID, Name FROM " + table, b => new ColumnBaseDataRow(b)) { }
    }

    public class ColumnBaseDataRow : BaseDataRow
    {
        public ColumnBaseDataRow(DataRowBuilder builder) : base(builder) { }
        public int ID => I("ID");
        public string Name => S("Name");
    }

    public class ColumnChemistryDataset : ColumnBaseDataset
    {
        public ColumnChemistryDataset() : base("ColumnChemistry") { }
    }

    public class ColumnLengthDataset : ColumnBaseDataset
    {
        public ColumnLengthDataset() : base("ColumnLength") { }
    }

    public class ColumnDiameterDataset : ColumnBaseDataset
    {
        public ColumnDiameterDataset() : base("ColumnDiameter") { }
    }

    public class ColumnParticleDataset : ColumnBaseDataset
    {
        public ColumnParticleDataset() : base("ColumnParticle") { }
    }
}
