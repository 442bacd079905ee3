/*
 * Loads lookup tables from a target compound database into memory and indexes them by name or by
 * parent ID, so an import can resolve the names it reads to existing IDs. MapTargetDatabase is the
 * entry point. It clears every map, then fills analysis, chromatography, compound, quantitation
 * and acquisition data in that order, and many tables load only when the ActionDataManager holds
 * import data for them. The loaded datasets go into datasetHolder, the maps are exposed through
 * properties, and FindIDFromName looks names up in them. A failure in any step is logged and gives
 * a false result; several steps first report it with the table and row name.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using CompoundDatabaseClassLibrary;
using CompoundDatabaseClassLibrary.Actions;
using UtilityClassLibrary;

namespace ImporterClassLibrary
{
    /// <summary>
    /// Implements IDisposable for the dataset holder. The finalizer does no work, so cleanup of
    /// datasetHolder depends on Dispose being called.
    /// </summary>
    public class ImportMap : IDisposable
    {
        #region Member Variables
        #region Main Database
        /// <summary>
        /// The database that every FillFromDB call reads from.
        /// </summary>
        private CompoundDatabase targetDB;
        /// <summary>
        /// Decides which ion detail rows are mapped. An MRM mode keeps only MRM rows, a SIR mode
        /// keeps only SIR rows, and any other mode keeps all rows.
        /// </summary>
        private CompoundDatabase.TransMode transMode;
        /// <summary>
        /// Receives every dataset the mapping steps load. It is public, is also exposed through
        /// DSHolder, and is null after Dispose.
        /// </summary>
        public DatasetHolder datasetHolder;
        /// <summary>
        /// Set by MapTargetDatabase. Its data list counts decide which tables get loaded, so the
        /// public Map methods that read it need MapTargetDatabase, or an earlier assignment, to
        /// have run first.
        /// </summary>
        private ActionDataManager actionDataMgr;
        #endregion
        /// <summary>
        /// Optional; every report call checks Report for null first.
        /// </summary>
        private Reporter reporter;

        /// <summary>
        /// The name-to-ID maps are filled from each table's Name and ID columns. The int-to-list
        /// maps group child row IDs under a parent ID.
        /// </summary>
        private DictionaryMgr.Dictionary_StringToId compoundNameToIDMap = new DictionaryMgr.Dictionary_StringToId();
        private Dictionary<int, List<int>> compoundIDToIonDetailIDsMap = new Dictionary<int, List<int>>();
        private DictionaryMgr.Dictionary_StringToId groupNameToIDMap = new DictionaryMgr.Dictionary_StringToId();
        private Dictionary<int, List<int>> compoundIDToCompoundsInGroupsIDs = new Dictionary<int, List<int>>();
        private Dictionary<int, List<int>> groupIDToCompoundsInGroupsIDs = new Dictionary<int, List<int>>();
        private DictionaryMgr.Dictionary_StringToId analysisNameToIDMap = new DictionaryMgr.Dictionary_StringToId();
        private DictionaryMgr.Dictionary_StringToId columnChemistryNameToIDMap = new DictionaryMgr.Dictionary_StringToId();
        private DictionaryMgr.Dictionary_StringToId columnLengthNameToIDMap = new DictionaryMgr.Dictionary_StringToId();
        private DictionaryMgr.Dictionary_StringToId columnDiameterNameToIDMap = new DictionaryMgr.Dictionary_StringToId();
        private DictionaryMgr.Dictionary_StringToId columnParticleNameToIDMap = new DictionaryMgr.Dictionary_StringToId();
        private DictionaryMgr.Dictionary_StringToId columnNameToIDMap = new DictionaryMgr.Dictionary_StringToId();
        private DictionaryMgr.Dictionary_StringToId methodNameToIDMap = new DictionaryMgr.Dictionary_StringToId();
        private Dictionary<int, List<int>> ionDetailIDToQuantitationDetailIDsMap = new Dictionary<int, List<int>>();
        private DictionaryMgr.Dictionary_StringToId compoundTypeNameToIDMap = new DictionaryMgr.Dictionary_StringToId();
        #endregion

        #region constructor, destructor, GetId
        /// <summary>
        /// Builds a map with no reporter, so the mapping steps report nothing until one is set
        /// through Report or MapTargetDatabase.
        /// </summary>
        public ImportMap(CompoundDatabase targetDB, CompoundDatabase.TransMode transMode):this(targetDB, transMode, null)
        {

        }
        public ImportMap(CompoundDatabase targetDB, CompoundDatabase.TransMode transMode, Reporter reporter)
        {
            this.targetDB = targetDB;
            this.transMode = transMode;
            this.reporter = reporter;
            this.datasetHolder = new DatasetHolder();
        }

        ~ImportMap()
        {
        }
        /// <summary>
        /// Empties all maps and disposes the dataset holder. Setting the holder to null makes a
        /// second call skip it.
        /// </summary>
        public virtual void Dispose()
        {
            ClearMaps();
            if (datasetHolder != null)
            {
                datasetHolder.Dispose();
                datasetHolder = null;
            }
        }
        /// <summary>
        /// Returns -1 for null data. Otherwise it reads the object's Name field as text and
        /// resolves it through the private overload.
        /// </summary>
        public int FindIDFromName(Data dataObj, DictionaryMgr.Dictionary_StringToId nameToIDMap)
        {
            if (dataObj == null)
            {
                return -1;
            }
            string name = dataObj.FindData("Name").ToString();
            return FindIDFromName(name, nameToIDMap);
        }
        /// <summary>
        /// Looks the name up after StringUtils.Prepare and lower-casing it. A miss returns -1
        /// rather than throwing.
        /// </summary>
        private static int FindIDFromName(string name, DictionaryMgr.Dictionary_StringToId nameToIDMap)
        {
            string preparedName = StringUtils.Prepare(name).ToLower();
            int id = 0;
            if (nameToIDMap.TryGetValue(preparedName, out id))
            {
                return id;
            }
            return -1;
        }
         #endregion

        #region Methods
        /// <summary>
        /// Clearing first lets the same instance be mapped again without duplicate-key failures
        /// from the Add calls. The steps run in a fixed order and stop at the first exception,
        /// which is logged and gives false. Maps filled before that point stay filled and later
        /// ones stay empty.
        /// </summary>
        public bool MapTargetDatabase(ActionDataManager actionDataMgr, SummaryViewReporter reporter)
        {
            this.actionDataMgr = actionDataMgr;
            // The summary reporter replaces any reporter given to the constructor and stays for
            // later direct calls.
            this.reporter = reporter;
            ClearMaps();
            try
            {
                MapTargetDatabaseAnalysisTables();
                MapTargetChromatographyTables();
                MapTargetDatabaseCompoundTables();
                MapTargetDatabaseQuantitationTables();
                MapTargetAcquisitionTables();
            }
            catch (Exception e)
            {
                Logger.LOGGER.HandleException(e);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Quantitation details load only when the import has quantitation details, and compound
        /// types only when it has compound types.
        /// </summary>
        public void MapTargetDatabaseQuantitationTables()
        {
            if (actionDataMgr.QuantitationTablesActionData.QuantitationDetailsData.DataList.Count > 0)
            {
                MapQuantitationDetails();
            }
            if (actionDataMgr.QuantitationTablesActionData.CompoundTypeData.DataList.Count > 0)
            {
                MapCompoundTypeTable();
            }
            // Quan ion details are matched for the quantitation details of the import.
            if (actionDataMgr.QuantitationTablesActionData.QuantitationDetailsData.DataList.Count > 0)
            {
                datasetHolder.QuanIonDetailsDS = new QuanIonDetailsDataset();
                datasetHolder.QuanIonDetailsDS.FillFromDB(targetDB);//pretty small, so keep all in memory
            }

        }
        /// <summary>
        /// Groups quantitation detail IDs under the ion detail they belong to. For example, rows
        /// (ID 10, ion 5), (ID 11, ion 5) and (ID 12, ion 7) give 5 → [10, 11] and 7 → [12].
        /// </summary>
        private void MapQuantitationDetails()
        {
            datasetHolder.QuantitationDetailsDS = new QuantitationDetailsDataSet();
            datasetHolder.QuantitationDetailsDS.FillFromDB(targetDB);//pretty small, so keep all in memory
            foreach (KeyValuePair<int, DataRow> kvp in datasetHolder.QuantitationDetailsDS.Dic)
            {
                QuantitationDetailsDataRow row = kvp.Value as QuantitationDetailsDataRow;
                List<int> quantitationIDs;
                if (ionDetailIDToQuantitationDetailIDsMap.TryGetValue(row.QuantitationDetails_IonDetailsID, out quantitationIDs))
                {
                    quantitationIDs.Add(row.QuantitationDetails_ID);
                    ionDetailIDToQuantitationDetailIDsMap[row.QuantitationDetails_IonDetailsID] = quantitationIDs;
                }
                else
                {
                    quantitationIDs = new List<int>();
                    quantitationIDs.Add(row.QuantitationDetails_ID);
                    ionDetailIDToQuantitationDetailIDsMap.Add(row.QuantitationDetails_IonDetailsID, quantitationIDs);
                }
            }
        }
        /// <summary>
        /// Unlike the other name maps, a failure here is rethrown without a report, so it reaches
        /// the user only through MapTargetDatabase's log.
        /// </summary>
        public void MapCompoundTypeTable()
        {
            try
            {
                datasetHolder.CompoundTypeDS = new CompoundTypeDataSet();
                datasetHolder.CompoundTypeDS.FillFromDB(targetDB);//pretty small, so keep all in memory
                foreach (KeyValuePair<int, DataRow> kvp in datasetHolder.CompoundTypeDS.Dic)
                {
                    CompoundTypeDataRow row = kvp.Value as CompoundTypeDataRow;
                    string name = row.Name;
                    compoundTypeNameToIDMap.Add(row.Name, row.CompoundTypeID);
                }
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }
        /// <summary>
        /// Each lookup table loads only if the import carries rows for it. The four column
        /// attribute tables share one generic loader, while columns and methods have their own.
        /// </summary>
        public void MapTargetChromatographyTables()
        {
            if (actionDataMgr.ChromatographyTablesActionData.ColumnChemistryData.DataList.Count > 0)
            {
                datasetHolder.ColumnChemistryDS = new ColumnChemistryDataset();
                MapTargetChromatographyTable(datasetHolder.ColumnChemistryDS, columnChemistryNameToIDMap, "Column Chemistry Table");
            }
            if (actionDataMgr.ChromatographyTablesActionData.ColumnLengthData.DataList.Count > 0)
            {
                datasetHolder.ColumnLengthDS = new ColumnLengthDataset();
                MapTargetChromatographyTable(datasetHolder.ColumnLengthDS, columnLengthNameToIDMap, "Column Length Table");
            }
            if (actionDataMgr.ChromatographyTablesActionData.ColumnDiameterData.DataList.Count > 0)
            {
                datasetHolder.ColumnDiameterDS = new ColumnDiameterDataset();
                MapTargetChromatographyTable(datasetHolder.ColumnDiameterDS, columnDiameterNameToIDMap, "Column Diameter Table");
            }
            if (actionDataMgr.ChromatographyTablesActionData.ColumnParticleData.DataList.Count > 0)
            {
                datasetHolder.ColumnParticleDS = new ColumnParticleDataset();
                MapTargetChromatographyTable(datasetHolder.ColumnParticleDS, columnParticleNameToIDMap, "Column Particle Table");
            }
            if (actionDataMgr.ChromatographyTablesActionData.ColumnData.DataList.Count > 0)
            {
                MapColumnTable();
            }
            if (actionDataMgr.ChromatographyTablesActionData.MethodData.DataList.Count > 0)
            {
                MapMethodsTable();
            }
        }
        public void MapColumnTable()
        {
            // rowName tracks the last row reached, so the error report can name it. If FillFromDB
            // itself fails, it is still empty.
            string rowName = "";
            try
            {
                datasetHolder.ColumnsDS = new ColumnDataset();
                datasetHolder.ColumnsDS.FillFromDB(targetDB);//pretty small, so keep all in memory
                foreach (KeyValuePair<int, DataRow> kvp in datasetHolder.ColumnsDS.Dic)
                {
                    ColumnDataRow row = kvp.Value as ColumnDataRow;
                    rowName = row.Name;
                    columnNameToIDMap.Add(row.Name, row.ColumnID);
                }
            }
            catch (Exception exp)
            {
                if (Report != null)
                {
                    Report.Output(Reporter.MODE.ERROR, FormatError("Column Table", rowName, exp));
                }
                throw exp;
            }
        }
        public void MapMethodsTable()
        {
            // Same pattern as MapColumnTable: the last row name reached goes into the report
            // before the exception is rethrown.
            string rowName = "";
            try
            {
                datasetHolder.MethodsDS = new MethodsDataset();
                datasetHolder.MethodsDS.FillFromDB(targetDB);//pretty small, so keep all in memory
                foreach (KeyValuePair<int, DataRow> kvp in datasetHolder.MethodsDS.Dic)
                {
                    MethodsDataRow row = kvp.Value as MethodsDataRow;
                    rowName = row.Name;
                    methodNameToIDMap.Add(row.Name, row.MethodID);
                }
            }
            catch (Exception exp)
            {
                if (Report != null)
                {
                    Report.Output(Reporter.MODE.ERROR, FormatError("Method Table", rowName, exp));
                }
                throw exp;
            }
        }
        /// <summary>
        /// Fills the given dataset from the target database and adds each row's Name and ID to the
        /// given map. Because the map is used as a Dictionary&lt;string, int&gt;, a repeated name
        /// makes Add throw. The report then carries the caller's table label, such as "Column
        /// Length Table", and that row's name.
        /// </summary>
        public void MapTargetChromatographyTable(ColumnBaseDataset columnBaseDS, Dictionary<string, int> columnBaseNameToIDMap, string tableName)
        {
            string rowName = "";
            try
            {
                columnBaseDS.FillFromDB(targetDB);//pretty small, so keep all in memory
                foreach (KeyValuePair<int, DataRow> kvp in columnBaseDS.Dic)
                {
                    ColumnBaseDataRow row = kvp.Value as ColumnBaseDataRow;
                    rowName = row.Name;
                    columnBaseNameToIDMap.Add(row.Name, row.ID);
                }
            }
            catch (Exception exp)
            {
                if (Report != null)
                {
                    Report.Output(Reporter.MODE.ERROR, FormatError(tableName, rowName, exp));
                }
                throw exp;
            }
        }
        /// <summary>
        /// Analysis data loads on every mapping, with no check on the import data, unlike most
        /// other groups.
        /// </summary>
        public void MapTargetDatabaseAnalysisTables()
        {
            MapAnalysisTable();
            MapCompoundsInAnalysisTable();
        }
        public void MapAnalysisTable()
        {
            string rowName = "";
            try
            {
                datasetHolder.AnalysesDS = new AnalysesDataset();
                datasetHolder.AnalysesDS.FillFromDB(targetDB);//pretty small, so keep all in memory
                foreach (KeyValuePair<int, DataRow> kvp in datasetHolder.AnalysesDS.Dic)
                {
                    AnalysesDataRow row = kvp.Value as AnalysesDataRow;
                    rowName = row.Name;
                    analysisNameToIDMap.Add(row.Name, row.AnalysisID);
                }
            }
            catch (Exception exp)
            {
                if (Report != null)
                {
                    Report.Output(Reporter.MODE.ERROR, FormatError("Analysis Table", rowName, exp));
                }
                throw exp;
            }
        }
        /// <summary>
        /// Held only in datasetHolder; no map is built from it.
        /// </summary>
        private void MapCompoundsInAnalysisTable()
        {
            datasetHolder.CompoundsInAnalysisDS = new CompoundsInAnalysesDataSet();
            datasetHolder.CompoundsInAnalysisDS.FillFromDB(targetDB);//might be a medium size.  hold it in memory 
        }
        /// <summary>
        /// Compounds and groups load only when the import has them, but the compound-group links
        /// always load. Ion details are checked separately against the acquisition data. The link
        /// maps can therefore hold compound IDs while the compound name map stays empty.
        /// </summary>
        public void MapTargetDatabaseCompoundTables()
        {
            if (actionDataMgr.CompoundTablesActionData.CompoundData.DataList.Count > 0)
            {
                MapCompoundTable();
            }
            if (actionDataMgr.CompoundTablesActionData.GroupData.DataList.Count > 0)
            {
               MapGroupTable();
            }
            MapCompoundsInGroupsTable();
            this.MapCompoundIDToIonDetailsIDs();
        }
        /// <summary>
        /// Runs only when the import has ion details. Kept rows are grouped by compound, so ion
        /// details 3 and 4 of compound 8 give 8 → [3, 4]. The spectrum table loads only on this
        /// path.
        /// </summary>
        private void MapCompoundIDToIonDetailsIDs()
        {
            if (actionDataMgr.AcquisitionTablesActionData.IonDetailsData.DataList.Count > 0)
            {
                datasetHolder.IonDetailsDS = new IonDetailsDataSet();
                datasetHolder.IonDetailsDS.FillFromDB(targetDB);
                foreach (KeyValuePair<int, DataRow> kvp in datasetHolder.IonDetailsDS.Dic)
                {
                    IonDetailsDataRow row = kvp.Value as IonDetailsDataRow;
                    // Each row's Type is read as a TransMode. With an MRM transMode, a row whose
                    // type is not MRM is skipped, and likewise for SIR. When transMode is neither,
                    // every row is kept.
                    if (CompoundDatabase.IsMRM(transMode) && !CompoundDatabase.IsMRM((CompoundDatabase.TransMode)row.Type))
                    {
                        continue;
                    }
                    else if (CompoundDatabase.IsSIR(transMode) && !CompoundDatabase.IsSIR((CompoundDatabase.TransMode)row.Type))
                    {
                        continue;
                    }

                    List<int> ionDetailIDs;
                    if (this.compoundIDToIonDetailIDsMap.TryGetValue(row.CompoundID, out ionDetailIDs))
                    {
                        ionDetailIDs.Add(row.IonDetailsID);
                        this.compoundIDToIonDetailIDsMap[row.CompoundID] = ionDetailIDs;
                    }
                    else
                    {
                        ionDetailIDs = new List<int>();
                        ionDetailIDs.Add(row.IonDetailsID);
                        this.compoundIDToIonDetailIDsMap.Add(row.CompoundID, ionDetailIDs);
                    }
                }
                this.MapSpectrumTable();
            }
        }
        private void MapSpectrumTable()
        {
            datasetHolder.SpectrumDS = new SpectrumDataset();
            datasetHolder.SpectrumDS.FillFromDB(targetDB);
        }

        /// <summary>
        /// Fills CompoundDS and maps each compound name to its ID. A failure is reported with the
        /// row reached and rethrown.
        /// </summary>
        public void MapCompoundTable()
        {
            string rowName = "";
            try
            {
                datasetHolder.CompoundDS = new CompoundDataset();
                datasetHolder.CompoundDS.FillFromDB(targetDB);
                foreach (KeyValuePair<int, DataRow> kvp in datasetHolder.CompoundDS.Dic)
                {
                    CompoundDataRow row = kvp.Value as CompoundDataRow;
                    rowName = row.Name;
                    this.compoundNameToIDMap.Add(row.Name, row.CompoundID);
                }
            }
            catch (Exception exp)
            {
                if (Report != null)
                {
                    Report.Output(Reporter.MODE.ERROR, FormatError("Compound Table", rowName, exp));
                }
                throw exp;
            }
        }
        /// <summary>
        /// Fills GroupsDS and maps each group name to its ID, with the same report-and-rethrow
        /// handling as the compound table.
        /// </summary>
        public void MapGroupTable()
        {
            string rowName = "";
            try
            {
                datasetHolder.GroupsDS = new GroupDataset();
                datasetHolder.GroupsDS.FillFromDB(targetDB);//pretty small, so keep all in memory
                foreach (KeyValuePair<int, DataRow> kvp in datasetHolder.GroupsDS.Dic)
                {
                    GroupDataRow row = kvp.Value as GroupDataRow;
                    rowName = row.Name;
                    groupNameToIDMap.Add(row.Name, row.GroupID);
                }
            }
            catch (Exception exp)
            {
                if (Report != null)
                {
                    Report.Output(Reporter.MODE.ERROR, FormatError("Group Table", rowName, exp));
                }
                throw exp;
            }
        }
        /// <summary>
        /// Each link row is indexed twice, under its compound and under its group, so either side
        /// finds its link IDs. For example, rows (link 1, compound 8, group 2) and (link 2,
        /// compound 8, group 3) give compound 8 → [1, 2], group 2 → [1] and group 3 → [2].
        /// </summary>
        public void MapCompoundsInGroupsTable()
        {
            datasetHolder.CompoundsInGroupsDS = new CompoundsInGroupDataset();
            datasetHolder.CompoundsInGroupsDS.FillFromDB(targetDB);//might be a bit big, hold it in memory

            foreach (KeyValuePair<int, DataRow> kvp in datasetHolder.CompoundsInGroupsDS.Dic)
            {
                CompoundsInGroupDataRow row = kvp.Value as CompoundsInGroupDataRow;
                List<int> compoundsInGroupsIDs;
                if (this.compoundIDToCompoundsInGroupsIDs.TryGetValue(row.CompoundID, out compoundsInGroupsIDs))
                {
                    compoundsInGroupsIDs.Add(row.CompoundsInGroupID);
                    this.compoundIDToCompoundsInGroupsIDs[row.CompoundID] = compoundsInGroupsIDs;
                }
                else
                {
                    compoundsInGroupsIDs = new List<int>();
                    compoundsInGroupsIDs.Add(row.CompoundsInGroupID);
                    this.compoundIDToCompoundsInGroupsIDs.Add(row.CompoundID, compoundsInGroupsIDs);
                }
                compoundsInGroupsIDs = null;
                if (this.groupIDToCompoundsInGroupsIDs.TryGetValue(row.GroupID, out compoundsInGroupsIDs))
                {
                    compoundsInGroupsIDs.Add(row.CompoundsInGroupID);
                    this.groupIDToCompoundsInGroupsIDs[row.GroupID] = compoundsInGroupsIDs;
                }
                else
                {
                    compoundsInGroupsIDs = new List<int>();
                    compoundsInGroupsIDs.Add(row.CompoundsInGroupID);
                    this.groupIDToCompoundsInGroupsIDs.Add(row.GroupID, compoundsInGroupsIDs);
                }
            }
        }
        /// <summary>
        /// MRM and SIR acquisition details and ion modes load on every mapping, whatever the
        /// transMode, and no maps are built from them.
        /// </summary>
        public void MapTargetAcquisitionTables()
        {
            datasetHolder.MrmAcquisitionDetailsDS = new MRMAcquisitionDetailsDataSet();
            datasetHolder.MrmAcquisitionDetailsDS.FillFromDB(targetDB);

            datasetHolder.SirAcquisitionDetailsDS = new SIRAcquisitionDetailsDataSet();
            datasetHolder.SirAcquisitionDetailsDS.FillFromDB(targetDB);

            datasetHolder.IonModesDS = new IonModeDataset();
            datasetHolder.IonModesDS.FillFromDB(targetDB);
        }
        /// <summary>
        /// Empties the maps but leaves the loaded datasets alone. A later mapping replaces only the
        /// tables it reloads, so a table skipped on that run keeps its earlier dataset.
        /// </summary>
        public void ClearMaps()
        {
            analysisNameToIDMap.Clear();
            methodNameToIDMap.Clear();
            compoundNameToIDMap.Clear();

            groupNameToIDMap.Clear();
            compoundIDToCompoundsInGroupsIDs.Clear();
            groupIDToCompoundsInGroupsIDs.Clear();

            compoundIDToIonDetailIDsMap.Clear();

            ionDetailIDToQuantitationDetailIDsMap.Clear();

            columnNameToIDMap.Clear();
            compoundTypeNameToIDMap.Clear();
            columnChemistryNameToIDMap.Clear();
            columnLengthNameToIDMap.Clear();
            columnDiameterNameToIDMap.Clear();
            columnParticleNameToIDMap.Clear();
        }
        /// <summary>
        /// Builds the report line from the table label, the last row name reached and the exception
        /// message. For example, "Group Table", "A" and "x" give "Error : in database table[Group
        /// Table] at row[A] - Exception thrown[x]".
        /// </summary>
        static private string FormatError(string tableName, string rowName, Exception exp)
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendFormat("Error : in database table[{0}] at row[{1}] - Exception thrown[{2}]", tableName, rowName, exp.Message);

            return sb.ToString();
        }
        #endregion

        #region Access
        /// <summary>
        /// Same object as the public datasetHolder field. Setting it changes what Dispose will
        /// dispose.
        /// </summary>
        public DatasetHolder DSHolder
        {
            get { return this.datasetHolder; }
            set { this.datasetHolder = value; }
        }
        public Reporter Report
        {
            get { return this.reporter; }
            set { this.reporter = value; }
        }
        /// <summary>
        /// The setters replace a map wholesale. ClearMaps and the mapping steps then act on the
        /// replacement, so a map handed in here is emptied by the next MapTargetDatabase.
        /// </summary>
        public DictionaryMgr.Dictionary_StringToId CompoundNameToIDMap
        {
            set { compoundNameToIDMap = value; }
            get { return compoundNameToIDMap; }
        }
        public Dictionary<int, List<int>> CompoundIDToIonDetailIDsMap
        {
            set { compoundIDToIonDetailIDsMap = value; }
            get { return compoundIDToIonDetailIDsMap; }
        }
        public DictionaryMgr.Dictionary_StringToId GroupNameToIDMap
        {
            set { groupNameToIDMap = value; }
            get { return groupNameToIDMap; }
        }
        public Dictionary<int, List<int>> CompoundIDToCompoundsInGroupsIDs
        {
            set { compoundIDToCompoundsInGroupsIDs = value; }
            get { return compoundIDToCompoundsInGroupsIDs; }
        }
        public Dictionary<int, List<int>> GroupIDToCompoundsInGroupsIDs
        {
            set { groupIDToCompoundsInGroupsIDs = value; }
            get { return groupIDToCompoundsInGroupsIDs; }
        }
        public DictionaryMgr.Dictionary_StringToId AnalysisNameToIDMap
        {
            set { analysisNameToIDMap = value; }
            get { return analysisNameToIDMap; }
        }
        public DictionaryMgr.Dictionary_StringToId ColumnChemistryNameToIDMap
        {
            set { columnChemistryNameToIDMap = value; }
            get { return columnChemistryNameToIDMap; }
        }
        public DictionaryMgr.Dictionary_StringToId ColumnLengthNameToIDMap
        {
            set { columnLengthNameToIDMap = value; }
            get { return columnLengthNameToIDMap; }
        }
        public DictionaryMgr.Dictionary_StringToId ColumnDiameterNameToIDMap
        {
            set { columnDiameterNameToIDMap = value; }
            get { return columnDiameterNameToIDMap; }
        }
        public DictionaryMgr.Dictionary_StringToId ColumnParticleNameToIDMap
        {
            set { columnParticleNameToIDMap = value; }
            get { return columnParticleNameToIDMap; }
        }
        public DictionaryMgr.Dictionary_StringToId ColumnNameToIDMap
        {
            set { columnNameToIDMap = value; }
            get { return columnNameToIDMap; }
        }
        public DictionaryMgr.Dictionary_StringToId MethodNameToIDMap
        {
            set { methodNameToIDMap = value; }
            get { return methodNameToIDMap; }
        }
        public Dictionary<int, List<int>> IonDetailIDToQuantitationDetailIDsMap
        {
            set { ionDetailIDToQuantitationDetailIDsMap = value; }
            get { return ionDetailIDToQuantitationDetailIDsMap; }
        }
        public DictionaryMgr.Dictionary_StringToId CompoundTypeNameToIDMap
        {
            set { compoundTypeNameToIDMap = value; }
            get { return compoundTypeNameToIDMap; }
        }
        #endregion
    }
}
