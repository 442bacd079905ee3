/*
 * Imports compounds, and optionally their SIR or MRM ion details and retention times, from a
 * delimited file into action data held by an ActionDataManager. StartImport runs the steps in
 * order: OkToImport checks the file and that the mode suits the transition mode, ImportFile keeps
 * the first dataset whose table and mandatory headers fit the mode, and CreateActionData walks
 * that table row by row. Each row finds or adds compounds, ion details, acquisition, quantitation,
 * compound type and group records through the DataMapHelp maps, so later rows reuse earlier
 * records. Errors go to Report records keyed by compound name, and StopOnError decides whether the
 * first failure ends the run.
 */
namespace ImporterClassLibrary
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Text;
    using CVConversionClassLibrary = ConeVoltageConversionClassLibrary;
    using CompoundDatabaseClassLibrary;
    using MassSpectrometerClassLibrary;
    using MSMethodClassLibrary;
    using QuantifyClassLibrary;
    using UtilityClassLibrary;
    using Limits = UtilityClassLibrary.Limits<float>;
    using Actions = CompoundDatabaseClassLibrary.Actions;

    /// <summary>
    /// Each instance holds one import mode, one file and one ActionDataManager. The rowIndex and
    /// dataSet fields change while it runs, so an instance handles one import at a time.
    /// </summary>
    public class CompoundAndIonImporter : BaseImporter, ISingleImportable
    {
        /// <summary>
        /// The ordinal of each value indexes columnDefs, so the order here must match the order of
        /// the column definition arrays. COMPOUNDS_ONLY is 0 and COMPOUNDS_AND_IONDETAILS_MRM_RT is
        /// 4. Adding or reordering a value without doing the same in columnDefs makes the importer
        /// check the wrong columns.
        /// </summary>
        public enum IMPORT_MODE
        {
            COMPOUNDS_ONLY
            , COMPOUNDS_AND_IONDETAILS_SIR
            , COMPOUNDS_AND_IONDETAILS_SIR_RT
            , COMPOUNDS_AND_IONDETAILS_MRM
            , COMPOUNDS_AND_IONDETAILS_MRM_RT
        };

        #region Constants

        /// <summary>
        /// GetDataTableName picks one of these names by mode, and IsDataValid and the import loops
        /// only read a table with that exact name from the dataset. Both SIR modes share one table
        /// name, and so do both MRM modes.
        /// </summary>
        public const string TABLE_COMPOUND_AND_ION_SIR = "COMPOUND_AND_ION_SIR";
        public const string TABLE_COMPOUND_AND_ION_MRM = "COMPOUND_AND_ION_MRM";
        public const string TABLE_COMPOUNDS_ONLY = "COMPOUND_ONLY";

        /// <summary>
        /// These names are the header texts looked for in the file. CheckColumnHeaders compares
        /// them trimmed and upper-cased. SetData also passes FIELD_NAME, FIELD_FORMULA and the
        /// others as the keys it writes into action data.
        /// </summary>
        private const string FIELD_NAME = "name";
        private const string FIELD_FORMULA = "formula";
        private const string FIELD_MASS = "mass";
        private const string FIELD_CAS = "cas";
        private const string FIELD_INFO = "info";
        private const string FIELD_STRUCTURE = "structure";
        private const string FIELD_GROUPNAME = "groupname";
        private const string FIELD_IONMODE = "ionmode";
        private const string FIELD_TRACE = "trace";
        private const string FIELD_PRECURSOR = "precursor";
        private const string FIELD_PRODUCT = "product";
        private const string FIELD_CV = "cv";
        private const string FIELD_CE = "ce";
        private const string FIELD_RT = "rt";
        private const string FIELD_COMPOUND_TYPE = "compoundtype";

        /// <summary>
        /// Not referenced in this class.
        /// </summary>
        private const string SEPERATOR = "_%_";

        #endregion

        /// <summary>
        /// Fixed at construction. It selects the column set, the table name and which import
        /// routine CreateActionData runs.
        /// </summary>
        protected IMPORT_MODE importMode;
        /// <summary>
        /// Reads the file into datasets. It is given this importer's column definitions before
        /// reading and shares this importer's Report.
        /// </summary>
        protected FileImporter importer;
        /// <summary>
        /// Collects every action record this import creates. Callers read the finished result
        /// through ActionDataMgr.
        /// </summary>
        protected ActionDataManager actionDataManager;
        
        /// <summary>
        /// Passes null for both analysis and method, so the action data manager starts with
        /// neither. Quantitation details then receive whatever methodData the base class holds.
        /// </summary>
        public CompoundAndIonImporter(CompoundDatabase targetDB, CompoundDatabase.TransMode transMode, 
            IonModeDataset ionModeDS, IMPORT_MODE importMode, FileImporter importer, string importFileName)
            : this(targetDB, transMode, ionModeDS, importMode, importer, importFileName, 
                   null, null)
        {}

        /// <summary>
        /// Starts as a fresh ConversionData so that CreateAcquisitionDetailsData always has one.
        /// Only the constructor that takes a conversion replaces it.
        /// </summary>
        private CVConversionClassLibrary.ConversionData conversionData = new CVConversionClassLibrary.ConversionData();

        /// <summary>
        /// One array per IMPORT_MODE value, in enum order. Every set repeats the compound columns.
        /// SIR adds ion mode, trace and cv, and MRM adds ion mode, precursor, product, cv and ce.
        /// Each RT variant also adds rt and compoundtype. The Mandatory flag on each definition
        /// decides which headers CheckColumnHeaders demands and which cells IsDataRowValid
        /// requires.
        /// </summary>
        protected ColumnDef[][] columnDefs = new ColumnDef[][]
        {
            new ColumnDef[]
            {   
                new ColumnDef(FIELD_NAME, true, ColumnDef.Types.Text)
                ,new ColumnDef(FIELD_FORMULA, ColumnDef.Types.Text)
                ,new ColumnDef(FIELD_MASS, ColumnDef.Types.Double)
                ,new ColumnDef(FIELD_CAS, ColumnDef.Types.Text)
                ,new ColumnDef(FIELD_INFO, ColumnDef.Types.Text)
                ,new ColumnDef(FIELD_STRUCTURE, ColumnDef.Types.Text)
                ,new ColumnDef(FIELD_GROUPNAME, ColumnDef.Types.Text)
            }
            ,new ColumnDef[]
            {   
                new ColumnDef(FIELD_NAME, true, ColumnDef.Types.Text)
                ,new ColumnDef(FIELD_FORMULA, ColumnDef.Types.Text)
                ,new ColumnDef(FIELD_MASS, ColumnDef.Types.Double)
                ,new ColumnDef(FIELD_CAS, ColumnDef.Types.Text)
                ,new ColumnDef(FIELD_INFO, ColumnDef.Types.Text)
                ,new ColumnDef(FIELD_STRUCTURE, ColumnDef.Types.Text)
                ,new ColumnDef(FIELD_GROUPNAME, ColumnDef.Types.Text)
                ,new ColumnDef(FIELD_IONMODE, true, ColumnDef.Types.Text)
                ,new ColumnDef(FIELD_TRACE, true, ColumnDef.Types.Text)
                ,new ColumnDef(FIELD_CV, true, ColumnDef.Types.Integer)
            }
            ,new ColumnDef[]
            {   
                new ColumnDef(FIELD_NAME, true, ColumnDef.Types.Text)
                ,new ColumnDef(FIELD_FORMULA, ColumnDef.Types.Text)
                ,new ColumnDef(FIELD_MASS, ColumnDef.Types.Double)
                ,new ColumnDef(FIELD_CAS, ColumnDef.Types.Text)
                ,new ColumnDef(FIELD_INFO, ColumnDef.Types.Text)
                ,new ColumnDef(FIELD_STRUCTURE, ColumnDef.Types.Text)
                ,new ColumnDef(FIELD_GROUPNAME, ColumnDef.Types.Text)
                ,new ColumnDef(FIELD_IONMODE, true, ColumnDef.Types.Text)
                ,new ColumnDef(FIELD_TRACE, true, ColumnDef.Types.Text)
                ,new ColumnDef(FIELD_CV, true, ColumnDef.Types.Integer)
                ,new ColumnDef(FIELD_RT, ColumnDef.Types.Double)
                ,new ColumnDef(FIELD_COMPOUND_TYPE, ColumnDef.Types.Text)
            }
            ,new ColumnDef[]
            {   
                new ColumnDef(FIELD_NAME, true, ColumnDef.Types.Text)
                ,new ColumnDef(FIELD_FORMULA, ColumnDef.Types.Text)
                ,new ColumnDef(FIELD_MASS, ColumnDef.Types.Double)
                ,new ColumnDef(FIELD_CAS, ColumnDef.Types.Text)
                ,new ColumnDef(FIELD_INFO, ColumnDef.Types.Text)
                ,new ColumnDef(FIELD_STRUCTURE, ColumnDef.Types.Text)
                ,new ColumnDef(FIELD_GROUPNAME, ColumnDef.Types.Text)
                ,new ColumnDef(FIELD_IONMODE, true, ColumnDef.Types.Text)
                ,new ColumnDef(FIELD_PRECURSOR, true, ColumnDef.Types.Double)
                ,new ColumnDef(FIELD_PRODUCT, true, ColumnDef.Types.Double)
                ,new ColumnDef(FIELD_CV, true, ColumnDef.Types.Integer)
                ,new ColumnDef(FIELD_CE, true, ColumnDef.Types.Integer)
            }
            ,new ColumnDef[]
            {
                new ColumnDef(FIELD_NAME, true, ColumnDef.Types.Text)
                ,new ColumnDef(FIELD_FORMULA, ColumnDef.Types.Text)
                ,new ColumnDef(FIELD_MASS, ColumnDef.Types.Double)
                ,new ColumnDef(FIELD_CAS, ColumnDef.Types.Text)
                ,new ColumnDef(FIELD_INFO, ColumnDef.Types.Text)
                ,new ColumnDef(FIELD_STRUCTURE, ColumnDef.Types.Text)
                ,new ColumnDef(FIELD_GROUPNAME, ColumnDef.Types.Text)
                ,new ColumnDef(FIELD_IONMODE, true, ColumnDef.Types.Text)
                ,new ColumnDef(FIELD_PRECURSOR, true, ColumnDef.Types.Double)
                ,new ColumnDef(FIELD_PRODUCT, true, ColumnDef.Types.Double)
                ,new ColumnDef(FIELD_CV, true, ColumnDef.Types.Integer)
                ,new ColumnDef(FIELD_CE, true, ColumnDef.Types.Integer)
                ,new ColumnDef(FIELD_RT, ColumnDef.Types.Double)
                ,new ColumnDef(FIELD_COMPOUND_TYPE, ColumnDef.Types.Text)
            }
        };

        /// <summary>
        /// This is the row number shown in report messages. Each import loop resets it to 1 and
        /// adds one before handling a row, so the first data row is reported as 2.
        /// </summary>
        private int rowIndex = 1;

        /// <summary>
        /// The base class receives the analysis and method. Each one that is not null is also added
        /// to this manager's action data lists, so it goes out with the imported records.
        /// </summary>
        public CompoundAndIonImporter(CompoundDatabase targetDB, CompoundDatabase.TransMode transMode, 
            IonModeDataset ionModeDS, IMPORT_MODE importMode, FileImporter importer, string importFileName, 
            CompoundDatabaseClassLibrary.Actions.AnalysisData analysis, CompoundDatabaseClassLibrary.Actions.MethodData method)
            : base(targetDB, transMode, ionModeDS, importFileName, analysis, method)
        {
            this.importMode = importMode;
            this.importer = importer;
            this.actionDataManager = new ActionDataManager(targetDB);
            // ImportManager writes the analysis and method that this importer's action data holds.
            if (analysis != null) this.actionDataManager.AnalysisTablesActionData.AnalysisData.DataList.Add(analysis);
            if (method != null) this.actionDataManager.ChromatographyTablesActionData.MethodData.DataList.Add(method);

            // The file importer writes into the same report, so its parse messages sit beside this
            // importer's messages.
            this.importer.Report = this.Report;
        }

        /// <summary>
        /// Runs the full constructor first and then replaces the default conversion data.
        /// CreateAcquisitionDetailsData therefore uses the caller's cone voltage mapping and
        /// switch.
        /// </summary>
        public CompoundAndIonImporter(CompoundDatabase targetDB, CompoundDatabase.TransMode transMode, 
            IonModeDataset ionModeDS, IMPORT_MODE importMode, FileImporter importer, string importFileName, 
            CompoundDatabaseClassLibrary.Actions.AnalysisData analysis, CompoundDatabaseClassLibrary.Actions.MethodData method,
            ConeVoltageConversionClassLibrary.ConversionData conversion)
            : this(targetDB, transMode, ionModeDS, importMode, importer, importFileName, analysis, method)
        {
            this.conversionData = conversion;
        }

        #region Destructor
        ~CompoundAndIonImporter()
        {
            this.Dispose();
        }

        /// <summary>
        /// This only disposes the shared Report. The finalizer calls the same method.
        /// </summary>
        public virtual void Dispose()
        {
            this.Report.Dispose();
        }
        #endregion

        /// <summary>
        /// A dataset passes when the file importer accepts it for this mode's table name and that
        /// table has every mandatory column for the mode. A missing table also fails in
        /// CheckColumnHeaders, which reports a null table.
        /// </summary>
        public bool IsDataValid()
        {
            if (!this.importer.IsDataSetValid(this.dataSet, this.GetDataTableName()))
            {
                return false;
            }

            DataTable table = this.importer.FindDataTable(this.dataSet, this.GetDataTableName());
            if (!this.CheckColumnHeaders(table, this.importMode))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The column definitions for the current mode must be set before the file is read. Each
        /// dataset the file yields is tried in turn, and the first one that passes IsDataValid
        /// stays in dataSet. When none pass, the result is false and dataSet is left holding the
        /// last one tried.
        /// </summary>
        public bool ImportFile()
        {
            DataSet[] dsArray;
            this.importer.ColumnDefinitions(this.columnDefs[(int)this.importMode]);
            dsArray = this.importer.ImportFileMultipleDatasets(this.importFileName);
            foreach (DataSet ds in dsArray)
            {
                this.dataSet = ds;
                if (this.IsDataValid())
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Only the _RT mode also imports retention times, quantitation details and compound types.
        /// </summary>
        private bool ImportSIRCompoundsAndIonModes()
        {
            bool useRT = (this.importMode == IMPORT_MODE.COMPOUNDS_AND_IONDETAILS_SIR_RT);
            return this.ImportCompoundsAndIonModes(false, useRT);
        }

        private bool ImportMRMCompoundsAndIonModes()
        {
            bool useRT = (this.importMode == IMPORT_MODE.COMPOUNDS_AND_IONDETAILS_MRM_RT);
            return this.ImportCompoundsAndIonModes(true, useRT);
        }

        /// <summary>
        /// Reads name, formula, mass, CAS, info, structure and groups from each row. A name that is
        /// already in the compound map counts as a duplicate error, because this mode adds no ion
        /// rows that could repeat a compound. Rows whose mandatory cells are all empty are skipped
        /// silently.
        /// </summary>
        private bool ImportCompoundsOnly()
        {
            bool result = true;
            List<string> mandatoryColNames = this.GetColumns(this.columnDefs[(int)this.importMode], true);
            foreach (DataTable table in this.dataSet.Tables)
            {
                if (table.TableName == this.GetDataTableName())
                {
                    int total = table.Rows.Count;
                    // The stepper gets the bounds 20 and 30 and the row count. UpdateProgress is
                    // only called when the stepper says a step boundary has been reached.
                    BusyControlStepper stepper = new BusyControlStepper(20.0f, 30.0f, total);

                    this.rowIndex = 1;
                    foreach (DataRow row in table.Rows)
                    {
                        if (stepper.ShouldMoveToNextStep(this.rowIndex))
                        {
                            this.UpdateProgress(stepper.MoveToNextStep());
                        }

                        // The index is raised before any check, so every report for this row,
                        // including a skipped one, carries the row's own number.
                        ++this.rowIndex;
                        bool allColumnsAreBlank = true;
                        bool incompleteMandatoryData = false;
                        this.IsDataRowValid(row, mandatoryColNames, ref allColumnsAreBlank, ref incompleteMandatoryData);
                        if (!allColumnsAreBlank)
                        {
                            if (incompleteMandatoryData)
                            {
                                // Each failure follows the same rule: StopOnError returns false at
                                // once, otherwise the result is marked false and the loop goes on
                                // to the next row.
                                if (this.importPrefsGeneral.StopOnError)
                                {
                                    return false;
                                }

                                result = false;
                                continue;
                            }

                            // The trimmed original name is kept for messages. The Prepare'd form
                            // is used as the map key and is the name stored on the compound.
                            string tmpCompoundName = row[FIELD_NAME].ToString().Trim();
                            string compoundName = UtilityClassLibrary.StringUtils.Prepare(tmpCompoundName);
                            Actions.CompoundData cd = this.DataMapHelp.FindCompoundData(compoundName);
                            if (cd == null)
                            {
                                cd = this.CreateCompoundData(row, tmpCompoundName, compoundName);
                                if (cd == null)
                                {
                                    if (this.importPrefsGeneral.StopOnError)
                                    {
                                        return false;
                                    }

                                    result = false;
                                    continue;
                                }
                            }
                            else
                            {
                                this.Report.Records.Add(compoundName, new RecordItem(Reporter.MODE.ERROR, ResourceClassLibrary.ResourceMgr.GetString("ErrorDuplicateCompoundName"), this.Report.Format(tmpCompoundName)));
                                this.Report.Records.Add(compoundName, new RecordItem(Reporter.MODE.GENERAL, this.ReportWhereData(FIELD_NAME, row)));
                                if (this.importPrefsGeneral.StopOnError)
                                {
                                    return false;
                                }

                                result = false;
                                continue;
                            }

                            if (!this.CreateGroupAndCompoundsInGroupsData(row, cd, compoundName))
                            {
                                if (this.importPrefsGeneral.StopOnError)
                                {
                                    return false;
                                }

                                result = false;
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Handles both SIR and MRM. Each row may add one acquisition (trace, or precursor and
        /// product) to its compound's ion details for the row's ion mode. In RT modes the row also
        /// adds a quantitation ion and a compound type. Rows for one compound must be next to each
        /// other: once a different compound appears, the earlier one is closed, and later rows
        /// naming it are rejected.
        /// </summary>
        private bool ImportCompoundsAndIonModes(bool isMRM, bool useRT)
        {
            // Maps each prepared compound name to whether its block of rows has ended. It is built
            // fresh for each call.
            Dictionary<string, bool> compoundCompleted = new Dictionary<string,bool>();
            // StoreIonModeID fills this shared list during the loop. Clearing it first keeps ion
            // modes from an earlier call out of the checks after the loop.
            this.ionModeIDsAlreadyProcessed.Clear();

            bool result = true;
            List<string> mandatoryColNames = this.GetColumns(this.columnDefs[(int)this.importMode], true);

            foreach (DataTable table in this.dataSet.Tables)
            {
                if (table.TableName == this.GetDataTableName())
                {
                    int total = table.Rows.Count;
                    BusyControlStepper stepper = new BusyControlStepper(20.0f, 30.0f, total);

                    this.rowIndex = 1;
                    string prevCompoundName = "";
                    foreach (DataRow row in table.Rows)
                    {
                        if (stepper.ShouldMoveToNextStep(this.rowIndex))
                        {
                            this.UpdateProgress(stepper.MoveToNextStep());
                        }

                        ++this.rowIndex;
                        bool allColumnsAreBlank = true;
                        bool incompleteMandatoryData = false;
                        this.IsDataRowValid(row, mandatoryColNames, ref allColumnsAreBlank, ref incompleteMandatoryData);
                        if (!allColumnsAreBlank)
                        {
                            if (incompleteMandatoryData)
                            {
                                if (this.importPrefsGeneral.StopOnError)
                                {
                                    return false;
                                }

                                result = false;
                                continue;
                            }

                            string tmpCompoundName = row[FIELD_NAME].ToString().Trim();
                            string tmpIonModeStr = row[FIELD_IONMODE].ToString().Trim();
                            string compoundName = UtilityClassLibrary.StringUtils.Prepare(tmpCompoundName);
                            // Example for rows A, A, B, A. The first A is added as open and
                            // becomes the previous name. The second A finds an open entry and goes
                            // on. B is added, which closes A, and B becomes the previous name. The
                            // last A finds A closed and is rejected.
                            if (compoundCompleted.ContainsKey(compoundName))
                            {
                                if (compoundCompleted[compoundName])
                                {
                                    // The compound has already been completed earlier in this import!
                                    // If there is existing data, it will be kept, but the new data will be ignored.
                                    this.Report.Records.Add(compoundName, new RecordItem(Reporter.MODE.ERROR, ResourceClassLibrary.ResourceMgr.GetString("ErrorCompoundAlreadyProcessed"), this.Report.Format(tmpCompoundName), this.Report.Format(tmpIonModeStr)));
                                    this.Report.Records.Add(compoundName, new RecordItem(Reporter.MODE.GENERAL, this.ReportWhereData(row)));
                                    if (this.importPrefsGeneral.StopOnError)
                                    {
                                        return false;
                                    }

                                    result = false;
                                    continue;
                                }
                            }
                            else
                            {
                                // Only a name seen for the first time changes prevCompoundName.
                                // Only the current compound can still be open, because every
                                // earlier one was closed when its successor appeared.
                                compoundCompleted.Add(compoundName, false);
                                if (prevCompoundName.Length == 0)
                                {
                                    prevCompoundName = compoundName;
                                }
                                else if (!prevCompoundName.Equals(compoundName))
                                {
                                    compoundCompleted[prevCompoundName] = true;
                                    prevCompoundName = compoundName;
                                }
                            }

                            Actions.CompoundData cd = this.DataMapHelp.FindCompoundData(compoundName);
                            if (cd == null)
                            {
                                cd = this.CreateCompoundData(row, tmpCompoundName, compoundName);
                                if (cd == null)
                                {
                                    if (this.importPrefsGeneral.StopOnError)
                                    {
                                        return false;
                                    }

                                    result = false;
                                    continue;
                                }
                            }
                            else
                            {
                                // If CAS or formula differ from the stored compound, the error is
                                // counted but the row is not skipped, so its ion data is still
                                // imported under the existing compound.
                                if (!this.CheckCompoundForVariations(compoundName, cd, row))
                                {
                                    if (this.importPrefsGeneral.StopOnError)
                                    {
                                        return false;
                                    }

                                    result = false;
                                }
                            }

                            // An unknown or unsupported ion mode skips the row entirely. The
                            // compound record made above stays in the map.
                            if (!this.IsIonModeValid(row, compoundName, tmpIonModeStr))
                            {
                                if (this.importPrefsGeneral.StopOnError)
                                {
                                    return false;
                                }

                                result = false;
                                continue;
                            }

                            int ionModeID = this.ionModeHelper.GetIonModeID(tmpIonModeStr);
                            this.StoreIonModeID(ionModeID);

                            // There is one ion details record per compound, ion mode text and
                            // transition mode. It is created on the first row for that
                            // combination, and later rows add acquisitions to it.
                            Actions.IonDetailsData ionDetailsData = this.DataMapHelp.FindIonDetailsData(compoundName, tmpIonModeStr, this.transMode);
                            if (ionDetailsData == null)
                            {
                                ionDetailsData = this.actionDataManager.ActionsDataFactory.CreateIonDetailsActionData();
                                ionDetailsData["CompoundID"] = cd;
                                ionDetailsData["IonModeID"] = ionModeID;
                                ionDetailsData["Type"] = (int)this.transMode;

                                this.DataMapHelp.AddCompoundToIonDetailsData(compoundName, tmpIonModeStr, this.transMode, ionDetailsData);
                            }

                            Actions.AcquisitionDetailsData acquisitionDetailsData = null;
                            // The base class returns the next free acquisition key on this ion
                            // details record, or null when every slot is used. When it is null,
                            // this row adds nothing more, but the row is not skipped with
                            // continue, and the import goes on to the next row.
                            string acquisitionDetailsDataKey = BaseImporter.GetNextAcquisitionDetailsDataKey(ionDetailsData);
                            if (acquisitionDetailsDataKey == null)
                            {
                                this.Report.Records.Add(compoundName, new RecordItem(Reporter.MODE.ERROR, ResourceClassLibrary.ResourceMgr.GetString("ErrorMaximumAcquisitions"), this.Report.Format(tmpCompoundName), this.Report.Format(tmpIonModeStr)));
                                this.Report.Records.Add(compoundName, new RecordItem(Reporter.MODE.GENERAL, this.ReportWhereData(row)));
                                if (this.importPrefsGeneral.StopOnError)
                                {
                                    return false;
                                }

                                result = false;
                            }
                            else
                            {
                                if (!this.CreateAcquisitionDetailsData(compoundName, tmpIonModeStr, acquisitionDetailsDataKey, ref ionDetailsData, row, out acquisitionDetailsData))
                                {
                                    if (this.importPrefsGeneral.StopOnError)
                                    {
                                        return false;
                                    }

                                    result = false;
                                }
                                else
                                {
                                    // This block only checks the rt text. A blank cell or "no"
                                    // counts as zero, and text that does not parse skips the row.
                                    // CreateQuantitationDetails reads and stores the value from
                                    // the row again.
                                    if (useRT)
                                    {
                                        object objRT = this.GetColumnDataFromRow(row, FIELD_RT);
                                        float currentRT = 0.0f;
                                        if (objRT != null)
                                        {
                                            string rtStrValue = objRT.ToString();
                                            if (rtStrValue.Length == 0 || rtStrValue.ToLower().Equals("no"))
                                            {
                                                currentRT = 0.0f;
                                            }
                                            else
                                            {
                                                if (!Single.TryParse(objRT.ToString(), out currentRT))
                                                {
                                                    this.Report.Records.Add(compoundName, new RecordItem(Reporter.MODE.ERROR, ResourceClassLibrary.ResourceMgr.GetString("ErrorInvalidRT"), this.Report.Format(objRT != null ? objRT.ToString() : ""), this.Report.Format(tmpCompoundName), this.Report.Format(tmpIonModeStr)));
                                                    this.Report.Records.Add(compoundName, new RecordItem(Reporter.MODE.GENERAL, this.ReportWhereData(FIELD_RT, row)));
                                                    if (this.importPrefsGeneral.StopOnError)
                                                    {
                                                        return false;
                                                    }

                                                    result = false;
                                                    continue;
                                                }
                                            }
                                        }

                                        // This links a quantitation ion to the acquisition just
                                        // made. A failure skips the compound type and group steps
                                        // for this row.
                                        Actions.QuantitationDetailsData quantitationDetailsData = null;
                                        if (!this.CreateQuantitationDetails(row, ionDetailsData, acquisitionDetailsData, compoundName, tmpIonModeStr, out quantitationDetailsData))
                                        {
                                            if (this.importPrefsGeneral.StopOnError)
                                            {
                                                return false;
                                            }

                                            result = false;
                                            continue;
                                        }

                                        if (!this.CreateCompoundTypeData(row, quantitationDetailsData, cd, compoundName))
                                        {
                                            if (this.importPrefsGeneral.StopOnError)
                                            {
                                                return false;
                                            }

                                            result = false;
                                            continue;
                                        }
                                    }

                                    // Group membership is applied on every accepted row, and
                                    // CreateGroupAndCompoundsInGroupsData ignores pairs that are
                                    // already linked.
                                    if (!this.CreateGroupAndCompoundsInGroupsData(row, cd, compoundName))
                                    {
                                        if (this.importPrefsGeneral.StopOnError)
                                        {
                                            return false;
                                        }

                                        result = false;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // The checks after the loop run only in RT modes. The import must have produced at
            // least one quantitation detail, and the base class check on the number of ion details
            // must pass.
            if (useRT)
            {
                int count = this.actionDataManager.QuantitationTablesActionData.QuantitationDetailsData.DataList.Count;
                if (count == 0)
                {
                    this.Report.Output(Reporter.MODE.ERROR, ResourceClassLibrary.ResourceMgr.GetString("ErrorNoQuantitationDetails"));
                    if (this.importPrefsGeneral.StopOnError)
                    {
                        return false;
                    }

                    result = false;
                }

                bool overflow = this.HaveMaximumIonDetailsBeenExceeded(this.actionDataManager);
                if (overflow)
                {
                    if (this.importPrefsGeneral.StopOnError)
                    {
                        return false;
                    }

                    result = false;
                }
            }

            // The base class compatibility check runs over the ion mode IDs collected by
            // StoreIonModeID during the loop.
            if (useRT)
            {
                if (!this.AreIonModesCompatible())
                {
                    if (this.importPrefsGeneral.StopOnError)
                    {
                        return false;
                    }

                    result = false;
                }
            }

            return result;
        }

        /// <summary>
        /// There are two stages. The ion mode helper must know the text (it returns -1 when it does
        /// not), and the current instrument's ion mode list must contain it. Each failure writes an
        /// error and a pointer to the ionmode cell.
        /// </summary>
        private bool IsIonModeValid(DataRow row, string compoundNameP, string ionModeStr)
        {
            int ionModeID = this.ionModeHelper.GetIonModeID(ionModeStr);
            if (ionModeID == -1)
            {
                this.Report.Records.Add(compoundNameP, new RecordItem(Reporter.MODE.ERROR, ResourceClassLibrary.ResourceMgr.GetString("ErrorInvalidIonMode"), this.Report.Format(ionModeStr)));
                this.Report.Records.Add(compoundNameP, new RecordItem(Reporter.MODE.GENERAL, this.ReportWhereData(FIELD_IONMODE, row)));
                return false;
            }

            IonModeData imd = MSGlobals.CurrentInstrument.IonModes.FindIonModeData(ionModeStr, false);
            if (imd == null)
            {
                this.Report.Records.Add(compoundNameP, new RecordItem(Reporter.MODE.ERROR, ResourceClassLibrary.ResourceMgr.GetString("ErrorUnsupportedIonModeForInstrument"), this.Report.Format(ionModeStr), this.Report.Format(MSGlobals.CurrentInstrument.InstrumentName)));
                this.Report.Records.Add(compoundNameP, new RecordItem(Reporter.MODE.GENERAL, this.ReportWhereData(FIELD_IONMODE, row)));
                return false;
            }

            return true;
        }

        /// <summary>
        /// A missing or null cas cell is accepted. Otherwise the prepared text must construct a CAS
        /// object, and an InvalidCASException turns into an error record and false.
        /// </summary>
        private bool IsCASValid(DataRow row, string compoundName)
        {
            object obj = this.GetColumnDataFromRow(row, FIELD_CAS);
            if (obj != null)
            {
                string casStr = UtilityClassLibrary.StringUtils.Prepare(obj.ToString());
                try
                {
                    UtilityClassLibrary.CAS cas = new UtilityClassLibrary.CAS(casStr);
                }
                catch (UtilityClassLibrary.InvalidCASException)
                {
                    this.Report.Records.Add(compoundName, new RecordItem(Reporter.MODE.ERROR, ResourceClassLibrary.ResourceMgr.GetString("ErrorInvalidCASCode"), this.Report.Format(casStr), this.Report.Format(compoundName)));
                    this.Report.Records.Add(compoundName, new RecordItem(Reporter.MODE.GENERAL, this.ReportWhereData(FIELD_CAS, row)));
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns false with add null when the key is already on the ion details, when the row's
        /// masses repeat an existing acquisition, when the range checks fail, or when the
        /// transition mode is neither MRM nor SIR. On success the new record is stored under key.
        /// If cone voltage conversion fails, add is still returned but is not stored.
        /// </summary>
        private bool CreateAcquisitionDetailsData(string compoundName, string ionModeStr, string key,
                                                  ref Actions.IonDetailsData idd, DataRow row,
                                                  out Actions.AcquisitionDetailsData add)
        {
            if (!idd.ContainsKey(key))
            {
                // The helper is built before the mode branch, so both MRM and SIR use the same
                // conversion mapping and report.
                ConeVoltageConversionHelper cvHelper =
                    new ConeVoltageConversionHelper(this.conversionData.InstrumentMapping, this.Report);

                if (CompoundDatabase.IsMRM(this.transMode))
                {
                    if (this.DoMRMTracesAlreadyExist(compoundName, ionModeStr, key, idd, row))
                    {
                        add = null;
                        return false;
                    }

                    if (!this.CheckMRMAcquisitionDetailsAreValid(compoundName, ionModeStr, row))
                    {
                        add = null;
                        return false;
                    }

                    add = this.actionDataManager.ActionsDataFactory.CreateMRMAcquisitionDetailsActionData();
                    // Masses and energies are stored as trimmed cell text, not as numbers. The
                    // range checks above have already confirmed that the text converts.
                    add["ParentMass"] = row[FIELD_PRECURSOR].ToString().Trim();
                    add["ProductMass"] = row[FIELD_PRODUCT].ToString().Trim();
                    // When conversion is on, the cv cell is parsed as a double and the helper
                    // writes the converted value into add. When it is off, the raw text is stored
                    // under CV.
                    if (this.conversionData.ConvertConeVoltages)
                    {
                        if (!cvHelper.ConvertConeVoltage(compoundName, Double.Parse(row[FIELD_CV].ToString().Trim()), add))
                        {
                            return false;
                        }
                    }
                    else
                    {
                        add["CV"] = row[FIELD_CV].ToString().Trim();
                    }

                    add["CE"] = row[FIELD_CE].ToString().Trim();
                    idd[key] = add;
                    return true;
                }
                else if (CompoundDatabase.IsSIR(this.transMode))
                {
                    if (this.DoSIRTracesAlreadyExist(compoundName, ionModeStr, key, idd, row))
                    {
                        add = null;
                        return false;
                    }

                    if (!this.CheckSIRAcquisitionDetailsAreValid(compoundName, ionModeStr, row))
                    {
                        add = null;
                        return false;
                    }

                    add = this.actionDataManager.ActionsDataFactory.CreateSIRAcquisitionDetailsActionData();
                    add["Mass"] = row[FIELD_TRACE].ToString().Trim();
                    if (this.conversionData.ConvertConeVoltages)
                    {
                        if (!cvHelper.ConvertConeVoltage(compoundName, Double.Parse(row[FIELD_CV].ToString().Trim()), add))
                        {
                            return false;
                        }
                    }
                    else
                    {
                        add["CV"] = row[FIELD_CV].ToString().Trim();
                    }

                    idd[key] = add;
                    return true;
                }
            }

            add = null;
            return false;
        }

        /// <summary>
        /// Returns true only when an existing MRM acquisition on idd has both the same precursor
        /// and the same product. If a mass cannot be parsed, the error is reported and false is
        /// returned, and the range check that follows in the caller then reports the same value.
        /// </summary>
        private bool DoMRMTracesAlreadyExist(string compoundName, string ionModeStr, string key, Actions.IonDetailsData idd, DataRow row)
        {
            string massStr = "";
            float parentMass = 0.0f;

            try
            {
                object obj = this.GetColumnDataFromRow(row, FIELD_PRECURSOR);
                massStr = obj.ToString();
                parentMass = Convert.ToSingle(massStr);
            }
            catch(Exception ex)
            {
                this.Report.Records.Add(compoundName, new RecordItem(Reporter.MODE.ERROR, ResourceClassLibrary.ResourceMgr.GetString("ErrorInvalidData"), this.Report.Format(massStr), this.Report.Format(compoundName), this.Report.Format(ionModeStr), ex.Message));
                this.Report.Records.Add(compoundName, new RecordItem(Reporter.MODE.GENERAL, this.ReportWhereData(FIELD_PRECURSOR, row)));
                return false;
            }

            massStr = "";
            float productMass = 0.0f;

            try
            {
                object obj = this.GetColumnDataFromRow(row, FIELD_PRODUCT);
                massStr = obj.ToString();
                productMass = Convert.ToSingle(massStr);
            }
            catch (Exception ex)
            {
                this.Report.Records.Add(compoundName, new RecordItem(Reporter.MODE.ERROR, ResourceClassLibrary.ResourceMgr.GetString("ErrorInvalidData"), this.Report.Format(massStr), this.Report.Format(compoundName), this.Report.Format(ionModeStr), ex.Message));
                this.Report.Records.Add(compoundName, new RecordItem(Reporter.MODE.GENERAL, this.ReportWhereData(FIELD_PRODUCT, row)));
                return false;
            }

            // Both limits have equal bounds, so IsWithinRange returns 0 only for the same value.
            // For example, a row with 300.1 and 150.2 matches a stored 300.1 and 150.2 but not a
            // stored 300.1 and 150.3.
            Limits parentMassLimits = this.GetMassLimits(parentMass);
            Limits productMassLimits = this.GetMassLimits(productMass);

            // Every acquisition slot from 1 to MAX_IONS is checked. A slot that is empty or holds
            // a non-MRM record is skipped.
            for (int i = 1; i <= MSMethod.MAX_IONS; i++)
            {
                string acqKey = BaseImporter.GetAcquisitionDetailsKey(i);
                object obj = idd.FindData(acqKey);
                if (obj != null && obj is Actions.MRMAcquisitionDetailsData)
                {
                    Actions.MRMAcquisitionDetailsData mrmData = obj as Actions.MRMAcquisitionDetailsData;
                    if (parentMassLimits.IsWithinRange(Convert.ToSingle(mrmData["ParentMass"])) == 0 &&
                        productMassLimits.IsWithinRange(Convert.ToSingle(mrmData["ProductMass"])) == 0)
                    {
                        // if we make it this far parent mass and ion mass combo exists already
                        this.Report.Records.Add(compoundName, new RecordItem(Reporter.MODE.ERROR,
                            ResourceClassLibrary.ResourceMgr.GetString("ErrorMRMAcquisitionsExists"),
                            this.Report.Format(compoundName), this.Report.Format(ionModeStr),
                            this.Report.Format(parentMass), this.Report.Format(productMass)));
                        this.Report.Records.Add(compoundName, new RecordItem(Reporter.MODE.GENERAL,
                            this.ReportWhereData(new string[] { // specify fields to report upon
                                FIELD_PRECURSOR,
                                FIELD_PRODUCT
                            }, row)));
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Like the MRM check but with the single trace mass. The row is a duplicate when any
        /// stored SIR acquisition on idd has the same mass.
        /// </summary>
        private bool DoSIRTracesAlreadyExist(string compoundName, string ionModeStr, string key, Actions.IonDetailsData idd, DataRow row)
        {
            string massStr = "";
            float traceMass = 0.0f;            
            
            try
            {
                object obj = this.GetColumnDataFromRow(row, FIELD_TRACE);
                massStr = obj.ToString();
                traceMass = Convert.ToSingle(massStr);
            }
            catch (Exception ex)
            {
                this.Report.Records.Add(compoundName, new RecordItem(Reporter.MODE.ERROR, ResourceClassLibrary.ResourceMgr.GetString("ErrorInvalidData"), this.Report.Format(massStr), this.Report.Format(compoundName), this.Report.Format(ionModeStr), ex.Message));
                this.Report.Records.Add(compoundName, new RecordItem(Reporter.MODE.GENERAL, this.ReportWhereData(FIELD_TRACE, row)));
                return false;
            }

            Limits traceMassLimits = this.GetMassLimits(traceMass);

            for(int i = 1; i <= MSMethod.MAX_IONS; i++)
            {
                string acqKey = BaseImporter.GetAcquisitionDetailsKey(i);
                object obj = idd.FindData(acqKey);
                if (obj != null && obj is Actions.SIRAcquisitionDetailsData)
                {
                    Actions.SIRAcquisitionDetailsData sirData = obj as Actions.SIRAcquisitionDetailsData;
                    if (traceMassLimits.IsWithinRange(Convert.ToSingle(sirData["Mass"])) == 0)
                    {
                        // if we make it this far the trace mass exists already
                        this.Report.Records.Add(compoundName, new RecordItem(Reporter.MODE.ERROR, 
                            ResourceClassLibrary.ResourceMgr.GetString("ErrorSIRAcquisitionsExists"),
                            this.Report.Format(compoundName), this.Report.Format(ionModeStr),
                            this.Report.Format(traceMass)));
                        this.Report.Records.Add(compoundName, new RecordItem(Reporter.MODE.GENERAL,
                            this.ReportWhereData(FIELD_TRACE, row)));
                        return true;
                    }
                }
            }

            return false;
        }
                
        /// <summary>
        /// Gives an exact-match window whose lower and upper bounds are both the given mass.
        /// </summary>
        private Limits GetMassLimits(float mass)
        {
            return new Limits(mass, mass);
        }

        /// <summary>
        /// Returns the mapped compound if there is one. Otherwise a new record is made with the
        /// prepared name and the row's formula. The CAS is checked before the record is mapped, and
        /// the remaining fields are set afterwards. compoundName is the raw trimmed name used in
        /// messages, and compoundNameP is the map key.
        /// </summary>
        private Actions.CompoundData CreateCompoundData(DataRow row, string compoundName, string compoundNameP)
        {
            Actions.CompoundData cd = this.DataMapHelp.FindCompoundData(compoundNameP);
            if (cd != null)
            {
                return cd;
            }

            cd = this.actionDataManager.ActionsDataFactory.CreateCompoundActionData();
            cd[FIELD_NAME] = compoundNameP;
            
            this.SetData(cd, FIELD_FORMULA, row, FIELD_FORMULA);

            if (!this.IsCASValid(row, compoundName))
            {
                return null;
            }
            // Mapped only once its CAS is valid, so later rows of a rejected compound are checked
            // again and not imported into it.
            this.DataMapHelp.AddToCompoundMap(compoundNameP, cd);
            this.SetData(cd, FIELD_CAS, row, FIELD_CAS);

            this.SetData(cd, FIELD_INFO, row, FIELD_INFO);
            this.SetData(cd, FIELD_STRUCTURE, row, FIELD_STRUCTURE);

            this.SetData(cd, FIELD_MASS, row, FIELD_MASS);

            return cd;
        }

        /// <summary>
        /// Finds or creates the single quantitation details record for the ion details, with
        /// MethodID set from methodData. It then checks and stores the retention time and adds one
        /// quantitation ion pointing at the new acquisition. On failure the quantitation record
        /// stays mapped.
        /// </summary>
        private bool CreateQuantitationDetails(DataRow row, Actions.IonDetailsData idd, Actions.AcquisitionDetailsData add,
            string compoundName, string ionModeStr, out Actions.QuantitationDetailsData qdd)
        {
            qdd = this.DataMapHelp.FindQuantitationDetailsData(idd);
            if (qdd == null)
            {
                qdd = this.actionDataManager.ActionsDataFactory.CreateQuantitationDetailsActionData();
                qdd["IonDetailsID"] = idd;
                qdd["MethodID"] = this.methodData;
                this.DataMapHelp.AddToIonDetailsToQuantitationDetailsMap(idd, qdd);
            }

            float currentRT = 0.0f;
            if(!this.GetStoredRetentionTimeData(compoundName, ionModeStr, row, ref currentRT))
            {
                return false;
            }

            // This lower bound of zero rejects negative times on every row.
            // GetStoredRetentionTimeData only catches negatives on the first row.
            Limits limits = new Limits(0.0f, Single.PositiveInfinity);
            if(!this.CheckDataIsWithinRange<float>(compoundName, ionModeStr, row, FIELD_RT, currentRT, limits))
            {
                return false;
            }
            
            qdd["RT"] = currentRT;

            string compoundTypeName = "";
            if(compoundTypeName.Length > 0)
            {
                this.CreateCompoundTypeData(compoundTypeName, qdd);
            }

            // These fixed defaults are written again on every row that reaches this point for the
            // same record: no relative retention time, zero references, no ppm window and a zero
            // mass window.
            qdd["UseRRT"] = false;
            qdd["RRTRefID"] = 0;
            qdd["RRT"] = 0.0f;
            qdd["CalRefID"] = 0;
            qdd["UsePPM"] = false;
            qdd["MassWindow"] = 0.0f;

            // Fails only when the main slot and all target ion slots are already taken.
            if (!this.CreateQuanIonDetailsData(idd, qdd, add))
            {
                this.Report.Records.Add(compoundName, new RecordItem(Reporter.MODE.ERROR,
                    ResourceClassLibrary.ResourceMgr.GetString("ErrorQuanIonDetailsCreateFailure"),
                    this.Report.Format(compoundName), this.Report.Format(ionModeStr)));
                this.Report.Records.Add(compoundName, new RecordItem(Reporter.MODE.GENERAL, 
                    this.ReportWhereData(row)));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Checks the trace against the instrument's mass range and the cv against its cone voltage
        /// range. Without StopOnError both checks run and report, but any failure still returns
        /// false.
        /// </summary>
        private bool CheckSIRAcquisitionDetailsAreValid(string compoundName, string ionModeStr, DataRow row)
        {
            bool result = true;

            UtilityClassLibrary.Limits<double> limits = MSGlobals.CurrentInstrument.Config.MassValue;
            if (!this.CheckDataIsWithinRange<double>(compoundName, ionModeStr, row, FIELD_TRACE, limits))
            {
                if (this.importPrefsGeneral.StopOnError)
                {
                    return false;
                }

                result = false;
            }

            UtilityClassLibrary.Limits<int> coneVoltageLimits = MSGlobals.CurrentInstrument.Config.ConeVoltage;
            if (!this.CheckDataIsWithinRange<int>(compoundName, ionModeStr, row, FIELD_CV, coneVoltageLimits))
            {
                if (this.importPrefsGeneral.StopOnError)
                {
                    return false;
                }

                result = false;
            }

            return result;
        }

        /// <summary>
        /// The same pattern as the SIR check, over precursor and product mass, cone voltage and
        /// collision energy. Each value is checked against the limits in the current instrument's
        /// config.
        /// </summary>
        private bool CheckMRMAcquisitionDetailsAreValid(string compoundName, string ionModeStr, DataRow row)
        {
            bool result = true;

            UtilityClassLibrary.Limits<double> limits = MSGlobals.CurrentInstrument.Config.MassValue;
            if (!this.CheckDataIsWithinRange<double>(compoundName, ionModeStr, row, FIELD_PRECURSOR, limits))
            {
                if (this.importPrefsGeneral.StopOnError)
                {
                    return false;
                }

                result = false;
            }

            if (!this.CheckDataIsWithinRange<double>(compoundName, ionModeStr, row, FIELD_PRODUCT, limits))
            {
                if (this.importPrefsGeneral.StopOnError)
                {
                    return false;
                }

                result = false;
            }
            
            UtilityClassLibrary.Limits<int> coneVoltageLimits = MSGlobals.CurrentInstrument.Config.ConeVoltage;
            if (!this.CheckDataIsWithinRange<int>(compoundName, ionModeStr, row, FIELD_CV, coneVoltageLimits))
            {
                if (this.importPrefsGeneral.StopOnError)
                {
                    return false;
                }

                result = false;
            }
            
            UtilityClassLibrary.Limits<int> collisionEnergyLimits = MSGlobals.CurrentInstrument.Config.CollisionEnergy;
            if (!this.CheckDataIsWithinRange<int>(compoundName, ionModeStr, row, FIELD_CE, collisionEnergyLimits))
            {
                if (this.importPrefsGeneral.StopOnError)
                {
                    return false;
                }

                result = false;
            }

            return result;
        }

        /// <summary>
        /// Reads the cell directly by column name, so the column must exist in the table. The
        /// mandatory header check guarantees this for the columns passed here.
        /// </summary>
        private bool CheckDataIsWithinRange<T>(string compoundName, string ionModeStr, DataRow row, string columnName, UtilityClassLibrary.Limits<T> limits)
        {
            if(null == row)
            {
                return false;
            }

            object obj = row[columnName];
            return this.CheckDataIsWithinRange<T>(compoundName, ionModeStr, row, columnName, obj, limits);
        }

        /// <summary>
        /// Converts the cell to T and tests it against limits, where 0 means inside. If the
        /// conversion throws, for example on DBNull or on text like "12.5" for an int, the error
        /// record shows an empty value, because valueStr is set only after the conversion succeeds.
        /// </summary>
        private bool CheckDataIsWithinRange<T>(string compoundName, string ionModeStr, DataRow row, string columnName, object colObj, UtilityClassLibrary.Limits<T> limits)
        {
            string valueStr = "";
            T value;

            try
            {
                value = (T)Convert.ChangeType(colObj, typeof(T));
                valueStr = colObj.ToString();
                if (limits.IsWithinRange(value) != 0)
                {
                    this.Report.Records.Add(compoundName, new RecordItem(Reporter.MODE.ERROR, ResourceClassLibrary.ResourceMgr.GetString("ErrorDataOutOfRange"), this.Report.Format(valueStr), this.Report.Format(columnName), this.Report.Format(compoundName), this.Report.Format(ionModeStr)));
                    this.Report.Records.Add(compoundName, new RecordItem(Reporter.MODE.GENERAL, this.ReportWhereData(columnName, row)));
                    return false;
                }
            }
            catch (Exception ex)
            {
                this.Report.Records.Add(compoundName, new RecordItem(Reporter.MODE.ERROR, ResourceClassLibrary.ResourceMgr.GetString("ErrorInvalidData"), this.Report.Format(valueStr), this.Report.Format(compoundName), this.Report.Format(ionModeStr), ex.Message));
                this.Report.Records.Add(compoundName, new RecordItem(Reporter.MODE.GENERAL, this.ReportWhereData(columnName, row)));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Parses rt, treating a missing cell, blank text or "no" as zero. The value is compared
        /// with the time already stored for this compound, ion mode and transition mode. NaN from
        /// the lookup means none is stored. For example, a first row with 2.5 stores 2.5, a later
        /// row with 2.5 passes, and a later row with 2.6 fails with a variation error.
        /// </summary>
        private bool GetStoredRetentionTimeData(string compoundName, string ionModeStr, DataRow row, ref float currentRT)
        {
            object obj = this.GetColumnDataFromRow(row, FIELD_RT);
            try
            {
                currentRT = 0.0f;
                if (obj != null)
                {
                    string rtStrValue = obj.ToString();
                    if (rtStrValue.Length == 0 || rtStrValue.ToLower().Equals("no"))
                    {
                        currentRT = 0.0f;
                    }
                    else
                    {
                        currentRT = Convert.ToSingle(obj);
                    }
                }
            }
            catch (Exception ex)
            {
                this.Report.Records.Add(compoundName, new RecordItem(Reporter.MODE.ERROR, ResourceClassLibrary.ResourceMgr.GetString("ErrorFormatException"), this.Report.Format(obj != null ? obj.ToString() : ""), this.Report.Format(ex.Message)));
                this.Report.Records.Add(compoundName, new RecordItem(Reporter.MODE.GENERAL, this.ReportWhereData(FIELD_RT, row)));
                return false;
            }

            float rt = this.dataMapHelper.FindRetentionTime(compoundName, ionModeStr, this.transMode);
            if (Single.IsNaN(rt))
            {
                // Not found, so this is the first time this compound and ion mode combo
                // has been seen so far during this import.

                if (currentRT < 0.0f)
                {
                    string valStr = obj.ToString();
                    this.Report.Records.Add(compoundName, new RecordItem(Reporter.MODE.ERROR, ResourceClassLibrary.ResourceMgr.GetString("ErrorDataOutOfRange"), this.Report.Format(valStr), this.Report.Format(FIELD_RT), this.Report.Format(compoundName), this.Report.Format(ionModeStr)));
                    this.Report.Records.Add(compoundName, new RecordItem(Reporter.MODE.GENERAL, this.ReportWhereData(FIELD_RT, row)));
                    return false;
                }

                this.DataMapHelp.AddToCompoundAndIonModeToRTMap(compoundName, ionModeStr, this.transMode, currentRT);
                return true;
            }

            // Compared exactly as floats. A blank first row stores 0, so later rows must also be
            // blank, "no" or 0.
            if (rt != currentRT)
            {
                this.Report.Records.Add(compoundName, new RecordItem(Reporter.MODE.ERROR, ResourceClassLibrary.ResourceMgr.GetString("ErrorRetentionTimeVariation"), this.Report.Format(compoundName), this.Report.Format(ionModeStr), this.Report.Format(currentRT), this.Report.Format(rt)));
                this.Report.Records.Add(compoundName, new RecordItem(Reporter.MODE.GENERAL, this.ReportWhereData(FIELD_RT, row)));
                return false;
            }

            currentRT = rt;
            return true;
        }
        
        /// <summary>
        /// Uses &amp;= so both CAS and formula are compared and both mismatches are reported, and
        /// not only the first one found.
        /// </summary>
        private bool CheckCompoundForVariations(string compoundNameP, Actions.CompoundData cd, DataRow row)
        {
            bool result = true;

            object incomingValue = this.GetColumnDataFromRow(row, FIELD_CAS);
            object existingValue = cd.FindData("CAS");
            result &= this.CheckForVariation(compoundNameP, cd, row, incomingValue, existingValue, "ErrorCASVariation", FIELD_CAS);

            incomingValue = this.GetColumnDataFromRow(row, FIELD_FORMULA);
            existingValue = cd.FindData("Formula");
            result &= this.CheckForVariation(compoundNameP, cd, row, incomingValue, existingValue, "ErrorFormulaVariation", FIELD_FORMULA);

            return result;
        }

        /// <summary>
        /// The comparison runs only when both values are present. A missing cell or a stored value
        /// that was never set never counts as a variation. Both sides are passed through Prepare
        /// first, so differences that Prepare removes do not count.
        /// </summary>
        private bool CheckForVariation(string compoundNameP, Actions.CompoundData cd, DataRow row, object objIncoming, object objExisting, string errorStr, string fieldID)
        {
            bool result = true;

            if (objIncoming != null && objExisting != null)
            {
                string inStr = UtilityClassLibrary.StringUtils.Prepare(objIncoming.ToString());
                string exStr = UtilityClassLibrary.StringUtils.Prepare(objExisting.ToString());
                if (exStr != inStr)
                {
                    this.Report.Records.Add(compoundNameP,
                        new RecordItem(Reporter.MODE.ERROR, ResourceClassLibrary.ResourceMgr.GetString(errorStr),
                        this.Report.Format(compoundNameP), this.Report.Format(inStr), this.Report.Format(exStr)));
                    this.Report.Records.Add(compoundNameP, new RecordItem(Reporter.MODE.GENERAL, 
                        this.ReportWhereData(fieldID, row)));
                    result = false;
                }
            }

            return result;
        }

        /// <summary>
        /// Leaves the key unset when the column is absent or the cell is DBNull. An empty string is
        /// still written.
        /// </summary>
        private void SetData(Actions.Data data, string dataKey, DataRow row, string columnName)
        {
            object obj = this.GetColumnDataFromRow(row, columnName);
            if (obj != null)
            {
                data[dataKey] = UtilityClassLibrary.StringUtils.Prepare(obj.ToString());
            }
        }

        /// <summary>
        /// Returns null for an absent column and for DBNull. An empty string is returned as is, so
        /// callers that care about blanks test its length themselves.
        /// </summary>
        private object GetColumnDataFromRow(DataRow row, string columnName)
        {
            if (row.Table.Columns.Contains(columnName))
            {
                if (!row.IsNull(columnName))
                {
                    return row[columnName];
                }
            }

            return null;            
        }

        /// <summary>
        /// The first ion on a quantitation record takes key 1 and is marked main. Later ones take
        /// keys 2 to MAX_TARGET_IONS+1 as non-main ions. For example, a compound's second SIR row
        /// for the same ion mode gets key 2. All of them get ratio 0 and are used in response.
        /// </summary>
        private bool CreateQuanIonDetailsData(Actions.IonDetailsData idd, Actions.QuantitationDetailsData qdd, Actions.AcquisitionDetailsData add)
        {
            string quanIonDetailsDataKey = BaseImporter.GetQuanIonDetailsKey(1);
            Actions.QuanIonDetailsData qidd = qdd.FindData(quanIonDetailsDataKey) as Actions.QuanIonDetailsData;
            if (qidd == null)
            {
                qidd = this.CreateQuanIonDetailsData(true, 0.0f, true, add);
                qdd[quanIonDetailsDataKey] = qidd;
                return true;
            }

            for (int i = 0; i < CQuanMethod.CQuanCompound.MAX_TARGET_IONS; ++i)
            {
                quanIonDetailsDataKey = BaseImporter.GetQuanIonDetailsKey(i + 2);
                qidd = qdd.FindData(quanIonDetailsDataKey) as Actions.QuanIonDetailsData;
                if (qidd == null)
                {
                    qidd = this.CreateQuanIonDetailsData(false, 0.0f, true, add);
                    qdd[quanIonDetailsDataKey] = qidd;
                    return true;
                }
            }

            return false;
        }

        private Actions.QuanIonDetailsData CreateQuanIonDetailsData(bool isMainIon, float ratio, bool useInResponse, Actions.AcquisitionDetailsData add)
        {
            Actions.QuanIonDetailsData qidd = this.actionDataManager.ActionsDataFactory.CreateQuanIonDetailsActionData();
            qidd["Main"] = isMainIon;
            qidd["Ratio"] = ratio;
            qidd["UseInResponse"] = useInResponse;
            qidd["AcquisitionDetailsID"] = add;
            return qidd;
        }

        /// <summary>
        /// Only mandatory columns are looked at. A row counts as blank, and its caller skips it
        /// silently, when none of its mandatory cells holds non-empty text; this includes a row
        /// whose mandatory cells are all DBNull. A missing column marks the row incomplete but is
        /// not named in the list of missing cells.
        /// </summary>
        private void IsDataRowValid(DataRow row, List<string> mandatoryColNames,
                                    ref bool allColumnsAreBlank, ref bool incompleteMandatoryData)
        {
            List<string> missingColumnNames = new List<string>();

            foreach (string columnName in mandatoryColNames)
            {
                StringUtils.Format(row.ItemArray, ",");
                object colObj = this.GetColumnDataFromRow(row, columnName);
                if (row.Table.Columns.Contains(columnName))
                {
                    if (row.IsNull(columnName))
                    {
                        incompleteMandatoryData = true;
                        missingColumnNames.Add(columnName);
                    }
                    else if(row[columnName].ToString().Length > 0)
                    {
                        allColumnsAreBlank = false;
                    }
                }
                else
                {
                    incompleteMandatoryData = true;
                }
            }

            // The error and the row pointer go out through Output, not the per-compound records,
            // because an incomplete row may have no usable name.
            if (!allColumnsAreBlank)
            {
                if (incompleteMandatoryData)
                {
                    this.Report.Output(Reporter.MODE.ERROR,
                            ResourceClassLibrary.ResourceMgr.GetString("ErrorMissingColumnData"),
                            this.importer.GetMandatoryColumnMessage(), this.Report.Format(StringUtils.Format<string>(missingColumnNames, ",")));
                    this.Report.Output(Reporter.MODE.GENERAL, this.ReportWhereData(row));
                }                
            }
        }

        private object[] GetSearchData(DataRow row, string[] cdSearchHeaders)
        {
            object[] searchData = new object[cdSearchHeaders.Length];
            for (int i = 0; i < cdSearchHeaders.Length; i++)
            {
                searchData[i] = row[cdSearchHeaders[i]];
            }
            return searchData;
        }

        /// <summary>
        /// Fails when the file is missing. An MRM mode needs an MRM transition mode, and a SIR mode
        /// needs a SIR one. Compounds-only accepts any transition mode.
        /// </summary>
        public bool OkToImport()
        {
            if (!System.IO.File.Exists(this.importFileName))
            {
                this.Report.Output(Reporter.MODE.ERROR, ResourceClassLibrary.ResourceMgr.GetString("ErrorFileDoesNotExist"), this.Report.Format(this.importFileName));
                return false;
            }

            switch (this.importMode)
            {
                case IMPORT_MODE.COMPOUNDS_AND_IONDETAILS_MRM:
                case IMPORT_MODE.COMPOUNDS_AND_IONDETAILS_MRM_RT:
                    if (!CompoundDatabase.IsMRM(this.transMode))
                    {
                        this.Report.Output(Reporter.MODE.ERROR, ResourceClassLibrary.ResourceMgr.GetString("ErrorSIRModeImport"));
                        return false;
                    }
                    break;
                case IMPORT_MODE.COMPOUNDS_AND_IONDETAILS_SIR:
                case IMPORT_MODE.COMPOUNDS_AND_IONDETAILS_SIR_RT:
                    if (!CompoundDatabase.IsSIR(this.transMode))
                    {
                        this.Report.Output(Reporter.MODE.ERROR, ResourceClassLibrary.ResourceMgr.GetString("ErrorMRMModeImport"));
                        return false;
                    }
                    break;
                default:
                    break;
            }
           
            return true;
        }

        /// <summary>
        /// ProgressUpdater is a static hook on Reporter. With none set, progress is simply not
        /// shown.
        /// </summary>
        private void UpdateProgress(float val)
        {
            if (Reporter.ProgressUpdater != null)
            {
                Reporter.ProgressUpdater(val);
            }
        }

        /// <summary>
        /// The report header is written first, then the run goes through OkToImport, ImportFile and
        /// CreateActionData. Progress reaches 5 before the file is read. The per-compound records
        /// are sent only after CreateActionData, while earlier failures are reported directly
        /// through Output.
        /// </summary>
        public bool StartImport()
        {
            this.Report.Output(Reporter.MODE.GENERAL, ResourceClassLibrary.ResourceMgr.GetString("ImportFile"), this.Report.Format(this.importFileName));
            this.Report.Output(Reporter.MODE.GENERAL, ResourceClassLibrary.ResourceMgr.GetString("ImportMode"), this.Report.Format(this.GetImportMode()));
            this.Report.Output(Reporter.MODE.GENERAL, ResourceClassLibrary.ResourceMgr.GetString("AcquisitionMode"), this.Report.Format(CompoundDatabase.GetAcquisitionMode(this.transMode)));
            string instrumentSource = MSGlobals.CurrentInstrument != null ? MSGlobals.CurrentInstrument.InstrumentTitle : "Unknown";
            this.Report.Output(Reporter.MODE.GENERAL, ResourceClassLibrary.ResourceMgr.GetString("SourceInstrument"), this.Report.Format(instrumentSource));
            this.Report.OutputNewLine();

            this.UpdateProgress(0);
            if (!this.OkToImport())
            {
                return false;
            }
            
            this.UpdateProgress(5);
            if (!this.ImportFile())
            {
                this.Report.Output(Reporter.MODE.ERROR, ResourceClassLibrary.ResourceMgr.GetString("ErrorInvalidDelimiterFile"), this.Report.Format(this.importFileName));
                return false;
            }

            bool result = this.CreateActionData();

            this.Report.Records.SendToReport();

            return result;
        }

        /// <summary>
        /// Runs the import routine for the mode, with COMPOUNDS_ONLY and any other value going to
        /// the compounds-only routine. The elapsed time is written to the debug output.
        /// </summary>
        public bool CreateActionData()
        {
            bool result = false;
            UtilityClassLibrary.StopWatch sw = new UtilityClassLibrary.StopWatch();
            sw.Start();

            switch (this.importMode)
            {
                case IMPORT_MODE.COMPOUNDS_AND_IONDETAILS_SIR:
                case IMPORT_MODE.COMPOUNDS_AND_IONDETAILS_SIR_RT:
                    result = this.ImportSIRCompoundsAndIonModes();
                    break;
                case IMPORT_MODE.COMPOUNDS_AND_IONDETAILS_MRM:
                case IMPORT_MODE.COMPOUNDS_AND_IONDETAILS_MRM_RT:
                    result = this.ImportMRMCompoundsAndIonModes();
                    break;
                case IMPORT_MODE.COMPOUNDS_ONLY:
                default:
                    result = this.ImportCompoundsOnly();
                    break;
            }

            QPDebug.WriteLine("Import        - Time Taken:" + sw.GetElapsedTimeMS() + " mS");

            return result;
        }

        /// <summary>
        /// A missing or null groupname cell means no groups. The cell is split on '|' if it
        /// contains one, and on commas otherwise. For example, "A, B," gives A and B and ignores
        /// the empty last piece, while "A,,B" fails on the blank middle name. Each compound is
        /// linked to each group at most once.
        /// </summary>
        private bool CreateGroupAndCompoundsInGroupsData(DataRow row, Actions.CompoundData cd, string compoundNameP)
        {
            try
            {
                object obj = GetColumnDataFromRow(row, FIELD_GROUPNAME);
                if (obj == null)
                {
                    // no group specified so ignore.
                    return true;
                }

                string tmpGroupName = UtilityClassLibrary.StringUtils.Prepare(row[FIELD_GROUPNAME].ToString());

                string[] groupNames = null;

                if (tmpGroupName.Contains("|")) // using "special" pipe delimiter
                {
                    groupNames = tmpGroupName.Split('|');
                }
                else // use default comma
                {
                    groupNames = tmpGroupName.Split(',');
                }

                for (int i = 0; i < groupNames.Length; ++i)
                {
                    string groupName = groupNames[i].Trim();
                    if (groupName.Length == 0)
                    {
                        if (i == groupNames.Length - 1)
                        {
                            continue;
                        }
                        
                        this.Report.Records.Add(compoundNameP, new RecordItem(Reporter.MODE.ERROR, ResourceClassLibrary.ResourceMgr.GetString("ErrorBlankGroupName")));
                        this.Report.Records.Add(compoundNameP, new RecordItem(Reporter.MODE.GENERAL, this.ReportWhereData(FIELD_GROUPNAME, row)));
                        return false;
                    }

                    // Groups are looked up and mapped by the prepared name, but a new group stores
                    // the trimmed name as written.
                    Actions.GroupData gd = this.DataMapHelp.FindGroupData(UtilityClassLibrary.StringUtils.Prepare(groupName));
                    if (gd == null)
                    {
                        gd = this.actionDataManager.ActionsDataFactory.CreateGroupActionData();
                        gd[FIELD_NAME] = groupName;
                        this.DataMapHelp.AddToGroupDataMap(UtilityClassLibrary.StringUtils.Prepare(groupName), gd);
                    }

                    List<Actions.CompoundData> cds = this.DataMapHelp.FindCompoundsInGroup(gd);
                    if (cds == null || !cds.Contains(cd))
                    {
                        Actions.CompoundsInGroupsData cigd = this.actionDataManager.ActionsDataFactory.CreateCompoundInGroupsActionData();
                        cigd["CompoundID"] = cd;
                        cigd["GroupID"] = gd;
                        this.DataMapHelp.AddCompoundToGroup(gd, cd);
                    }
                }                
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return true;
        }

        /// <summary>
        /// Used only in RT modes. A missing cell is accepted, but a cell that becomes empty after
        /// Prepare is an error. Otherwise the type is found or created and set on the quantitation
        /// details.
        /// </summary>
        private bool CreateCompoundTypeData(DataRow row, Actions.QuantitationDetailsData qdd, Actions.CompoundData cd, string compoundNameP)
        {
            try
            {
                object obj = GetColumnDataFromRow(row, FIELD_COMPOUND_TYPE);
                if (obj == null)
                {
                    // no compound type specified so ignore.
                    return true;
                }

                string tmpCompoundTypeName = UtilityClassLibrary.StringUtils.Prepare(row[FIELD_COMPOUND_TYPE].ToString());

                if (tmpCompoundTypeName.Length == 0)
                {
                    this.Report.Records.Add(compoundNameP, new RecordItem(Reporter.MODE.ERROR, ResourceClassLibrary.ResourceMgr.GetString("ErrorBlankCompoundTypeName")));
                    this.Report.Records.Add(compoundNameP, new RecordItem(Reporter.MODE.GENERAL, this.ReportWhereData(FIELD_COMPOUND_TYPE, row)));
                    return false;
                }
                
                this.CreateCompoundTypeData(tmpCompoundTypeName, qdd);
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return true;
        }

        /// <summary>
        /// Compound types are shared across rows by prepared name. The first spelling seen becomes
        /// the stored name, and every quantitation record that names the type points at that same
        /// record.
        /// </summary>
        private Actions.CompoundTypeData CreateCompoundTypeData(string compoundTypeName, Actions.QuantitationDetailsData qdd)
        {
            string compoundTypeNameP = UtilityClassLibrary.StringUtils.Prepare(compoundTypeName);
            Actions.CompoundTypeData ctd = this.DataMapHelp.FindCompoundTypeData(compoundTypeNameP);
            if (ctd == null)
            {
                ctd = this.actionDataManager.ActionsDataFactory.CreateCompoundTypeActionData();
                ctd[FIELD_NAME] = compoundTypeName;
                this.DataMapHelp.AddToCompoundTypeDataMap(compoundTypeNameP, ctd);
            }

            qdd["CompoundTypeID"] = ctd;

            return ctd;
        }

        /// <summary>
        /// Exposes every action record this import created, including any analysis and method
        /// passed to the constructor.
        /// </summary>
        public ActionDataManager ActionDataMgr
        {
            get { return this.actionDataManager; }
        }

        /// <summary>
        /// Collects every missing mandatory header into one comma-separated list, for example
        /// "trace, cv" for a SIR file without those columns, and reports them in one error.
        /// </summary>
        private bool CheckColumnHeaders(DataTable table, IMPORT_MODE mode)
        {
            if (table == null)
            {
                this.Report.Output(Reporter.MODE.ERROR, ResourceClassLibrary.ResourceMgr.GetString("ErrorNullDataTable"));
                return false;
            }

            DataColumnCollection dsColumns = table.Columns;
            bool foundError = false;
            string missingColumns = "";
            foreach (ColumnDef def in this.columnDefs[(int)mode])
            {
                if (def.Mandatory && !this.FindColumn(def.Name, dsColumns))
                {
                    foundError = true;
                    if (missingColumns.Length > 0)
                    {
                        missingColumns += ", ";
                    }
                    missingColumns += def.Name;
                }
            }

            if (foundError)
            {
                this.Report.Output(Reporter.MODE.ERROR, ResourceClassLibrary.ResourceMgr.GetString("ErrorMissingMandatoryColumns"),
                    this.Report.Format(this.importFileName), this.importer.GetMandatoryColumnMessage(), this.Report.Format(missingColumns));
                return false;
            }

            return true;
        }

        private ColumnDef FindColumn(string colName, ColumnDef[] colDefs)
        {
            foreach (ColumnDef def in colDefs)
            {
                if (colName.Trim().ToUpper() == def.Name.Trim().ToUpper())
                {
                    return def;
                }
            }

            return null;
        }

        /// <summary>
        /// Header match that ignores case and surrounding spaces, so " CV " in the file satisfies
        /// "cv".
        /// </summary>
        private bool FindColumn(string colName, DataColumnCollection dsColumns)
        {
            foreach (DataColumn col in dsColumns)
            {
                if (col.ColumnName.Trim().ToUpper() == colName.Trim().ToUpper())
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// With mandatoryOnly set, the import loops use this to get the cells IsDataRowValid must
        /// find filled.
        /// </summary>
        private List<string> GetColumns(ColumnDef[] colDefs, bool mandatoryOnly)
        {
            List<string> result = new List<string>();
            foreach (ColumnDef colDef in colDefs)
            {
                if (mandatoryOnly)
                {
                    if (colDef.Mandatory)
                    {
                        result.Add(colDef.Name);
                    }                    
                }
                else
                {
                    result.Add(colDef.Name);
                }
            }
            return result;
        }

        private List<string> GetColumns(DataColumnCollection dsColumns)
        {
            List<string> result = new List<string>();
            foreach (DataColumn col in dsColumns)
            {
                result.Add(col.ColumnName);
            }
            return result;
        }

        /// <summary>
        /// Maps each mode to the table name the file importer must produce. Any mode that is not
        /// listed falls back to the compounds-only table.
        /// </summary>
        private string GetDataTableName()
        {
            switch (this.importMode)
            {
                case IMPORT_MODE.COMPOUNDS_AND_IONDETAILS_SIR:
                case IMPORT_MODE.COMPOUNDS_AND_IONDETAILS_SIR_RT:
                    return TABLE_COMPOUND_AND_ION_SIR;
                case IMPORT_MODE.COMPOUNDS_AND_IONDETAILS_MRM:
                case IMPORT_MODE.COMPOUNDS_AND_IONDETAILS_MRM_RT:
                    return TABLE_COMPOUND_AND_ION_MRM;
                case IMPORT_MODE.COMPOUNDS_ONLY:
                default:
                    return TABLE_COMPOUNDS_ONLY;
            }// end switch
        }

        /// <summary>
        /// Gives the localized mode name written to the report header. Modes without their own name
        /// use the unknown-mode string.
        /// </summary>
        private string GetImportMode()
        {
            switch (this.importMode)
            {
                case IMPORT_MODE.COMPOUNDS_AND_IONDETAILS_SIR:
                    return ResourceClassLibrary.ResourceMgr.GetString("ImportModeCompoundsAndIonDetailsSir");
                case IMPORT_MODE.COMPOUNDS_AND_IONDETAILS_SIR_RT:
                    return ResourceClassLibrary.ResourceMgr.GetString("ImportModeCompoundsAndIonDetailsAndRTSIR");
                case IMPORT_MODE.COMPOUNDS_AND_IONDETAILS_MRM:
                    return ResourceClassLibrary.ResourceMgr.GetString("ImportModeCompoundsAndIonDetailsMRM");
                case IMPORT_MODE.COMPOUNDS_AND_IONDETAILS_MRM_RT:
                    return ResourceClassLibrary.ResourceMgr.GetString("ImportModeCompoundsAndIonDetailsAndRTMRM");
                case IMPORT_MODE.COMPOUNDS_ONLY:
                    return ResourceClassLibrary.ResourceMgr.GetString("ImportModeCompoundsOnly");
                default:
                    return ResourceClassLibrary.ResourceMgr.GetString("ImportModeUnknown");
            }
        }

        /// <summary>
        /// Formats the current row number and all cells joined by commas into the line pointer that
        /// follows each row error.
        /// </summary>
        private string ReportWhereData(DataRow row)
        {
            return StringUtils.GetFormatted(ResourceClassLibrary.ResourceMgr.GetString("WhereLineData"),
                this.Report.Format(this.rowIndex), this.Report.Format(StringUtils.Format(row.ItemArray, ",")));
        }
        
        private SummaryBuilder.SummaryItem ReportWhereData(string columnName, DataRow row)
        {
            return ReportWhereData(new string[] { columnName }, row);
        }
        
        /// <summary>
        /// If any named column is missing or null, the plain row text is returned. Otherwise the
        /// offending values are wrapped in error tags, the row is formatted, and each tagged value
        /// in the content is found, given a red italic region and stripped of its tags. For
        /// example, trace "abc" becomes "&lt;error&gt;abc&lt;/error&gt;", then a red region over
        /// "abc" once the tags are removed.
        /// </summary>
        private SummaryBuilder.SummaryItem ReportWhereData(string[] columnNames, DataRow row)
        {
            // highlights the errorneous cells and appends info to the 'name' cell on what column(s) were incorrect
            SummaryBuilder.SummaryItem si = new SummaryBuilder.SummaryItem();
            string errorValue = "error";  // value to be corrected

            object[] erroneousColumns = GetErroneousColumns(columnNames, row);

            if (null == erroneousColumns)
            {
                si.Content = StringUtils.GetFormatted(ResourceClassLibrary.ResourceMgr.GetString("WhereLineData"),
                this.Report.Format(this.rowIndex), this.Report.Format(StringUtils.Format(row.ItemArray, ",")), FIELD_NAME);
                return si;
            }

            object[] rowData = FormattedColumns(erroneousColumns, row, errorValue);

            si.Content = StringUtils.GetFormatted(ResourceClassLibrary.ResourceMgr.GetString("WhereLineData"),
                this.Report.Format(this.rowIndex), this.Report.Format(StringUtils.Format(rowData, ",")), FIELD_NAME);

            string startTag = "<" + errorValue + ">";
            string endTag = "</" + errorValue + ">";

            foreach (object errorItem in rowData)
            {
                if (null == errorItem)
                {
                    continue;
                }
                string errorData = errorItem.ToString();
                if (errorData.Contains(startTag) && errorData.Contains(endTag))
                {
                    string trimmedErrorData = errorData.Remove(errorData.IndexOf(startTag), startTag.Length);
                    trimmedErrorData = trimmedErrorData.Remove(trimmedErrorData.IndexOf(endTag), endTag.Length);

                    int startIdx = 0;
                    int idx = 0;
                    do
                    {
                        if (startIdx > si.Content.Length - 1)
                        {
                            break;
                        }
                        // Searching continues until the tagged text is no longer found. Because
                        // each match has its tags removed, the same occurrence is not found again.
                        idx = si.Content.IndexOf(errorData, startIdx);
                        if (idx > -1)
                        {
                            startIdx = idx + 1;

                            // ignore text already in a region
                            bool isNew = true;
                            // A match that starts before the end of any earlier region is treated
                            // as already highlighted and left as is.
                            foreach (SummaryBuilder.SummaryItem.FormattedRegion fr in si.Regions)
                            {
                                if (idx < fr.toIdx)
                                {
                                    isNew = false;
                                }
                            }
                            if (isNew)
                            {
                                si.Regions.Add(new SummaryBuilder.SummaryItem.FormattedRegion(idx, idx + trimmedErrorData.Length - 1, System.Windows.Media.Colors.Red, SummaryBuilder.SummaryItem.ItemStyle.Italic));

                                // The start tag is removed first. The end tag then sits right
                                // after the value, at idx plus the value's length, which is also
                                // where the region ends.
                                si.Content = si.Content.Remove(idx, startTag.Length);
                                si.Content = si.Content.Remove(idx + trimmedErrorData.Length, endTag.Length);
                            }
                        }
                    } while (idx >= 0);
                }
            }
            return si;
        }

        /// <summary>
        /// Returns null as soon as any named column is absent or DBNull, which makes the caller
        /// fall back to unhighlighted text.
        /// </summary>
        private object[] GetErroneousColumns(string[] columnNames, DataRow row)
        {
            List<object> erroneousColumns = new List<object>();
            foreach (string colName in columnNames)
            {
                object obj = GetColumnDataFromRow(row, colName);
                if (null == obj)
                {
                    return null;
                }
                erroneousColumns.Add(obj);                
            }
            return erroneousColumns.ToArray();
        }

        /// <summary>
        /// Tags cells by value, not by column. Any cell equal to an erroneous value is wrapped, so
        /// with precursor 150 and product 150 both cells get tagged even if only one was named.
        /// </summary>
        private object[] FormattedColumns(object[] erroneousColumns, DataRow row, string errorTag)
        {
            object[] retData = new object[row.ItemArray.Length];
            for (int i = 0; i < row.ItemArray.Length; i++ )
            {
                object erroneousData = null;
                foreach (object error in erroneousColumns)
                {
                    if (error.Equals(row[i]))
                    {
                        erroneousData = error;
                        break;
                    }
                }
                if (null != erroneousData)
                {
                    string data = erroneousData.ToString();
                    retData[i] = "<" + errorTag + ">" + data + "</" + errorTag + ">";
                }
                else
                {
                    retData[i] = row[i];
                }                
            }
            return retData;
        }
    }
}
