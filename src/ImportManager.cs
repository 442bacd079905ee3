/*
 * Turns the action data that importers load from a source database into insert, update and delete
 * actions against a target compound database, has a DBUpdater run them, and reports tallies and
 * errors. StartImport lets the importer load one or several data sets, and
 * ProcessActionDataObjects handles each set in a fixed order: map the target's names to IDs, check
 * quantitation references for cycles, queue actions table by table, run them, remove orphans, then
 * patch the cyclic quantitation references that need IDs from the first run. For each item, a name
 * lookup in the target map chooses between insert (not found, -1) and update, and the import
 * preferences choose between add, ignore, overwrite and update. The current action data, map
 * helper and tallies are shared through fields, and so are the main analysis and method actions,
 * which outlive a single data set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Data;
using CompoundDatabaseClassLibrary;
using CompoundDatabaseClassLibrary.Actions;
using ImporterClassLibrary.Preferences;
using MSMethodClassLibrary;
using ResourceClassLibrary;
using UtilityClassLibrary;

namespace ImporterClassLibrary
{
    /// <summary>
    /// Class:      ImportManager
    /// Description: Class representing the database import manager.  This class will transfer
    ///              data from the Database Importable classes (i.e. MRMOptimization, MSMethodAndData) to the
    ///              target datbase.
    ///              The ActionDataManager will contain all data that will need to be transferred from
    ///              the import database to the target.    
    ///    
    /// Start Date: June 4, 2008
    /// 
    /// Update Info: 
    /// 
    /// </summary>
    public class ImportManager : IDisposable
    {

        /// <summary>
        /// Convenience constructor that builds its own DBUpdater over the target database with the
        /// same update handler. Dispose later disposes that updater along with the other helpers.
        /// </summary>
        public ImportManager(CompoundDatabase targetDB, CompoundDatabase.TransMode transMode, CompoundDatabase.DatabaseUpdateEventHandler updateHandler)
            : this(targetDB, transMode, updateHandler, new DBUpdater(targetDB, updateHandler))
        {
        }

        //Class instance variables
        private CompoundDatabase targetDB = null;                           //Target (new) database 
        /// <summary>
        /// Handed to ImportMap at construction. No other code in this class reads it.
        /// </summary>
        private CompoundDatabase.TransMode transMode = CompoundDatabase.TransMode.UNKNOWN;          //Flag indicating which ions to import (MRM or SIR)
        /// <summary>
        /// Created afresh by each StartImport call once the importer has loaded, and null before
        /// that, which keeps Summary returning an empty string. Every Skipped, Added and Updated
        /// adjustment made while actions are queued goes through this object.
        /// </summary>
        private ImportTallyManager tallyManager = null;                     //Counts imported, updated, and skipped tallies
        /// <summary>
        /// Built per data set from the current action data and the ion-mode helper. Its QddDataMap
        /// drives CreateCyclicDependencyQuantitationDetails after the main run.
        /// </summary>
        private CyclicDependencyHelper cyclicDependencyHelper = null;       //Helps in making sure that no cyclic dependencies exist during import
        /// <summary>
        /// The data set being processed now. ProcessActionDataObjects sets it first, and every
        /// CreateActionData helper reads it instead of taking it as a parameter, so those helpers
        /// are only valid after that assignment.
        /// </summary>
        private ActionDataManager actionDataMgr = null;                     //Contains data to be transferred
        /// <summary>
        /// Per-data-set helper supplied by the importer. FindQuantitationDetailsData uses it as a
        /// cache from ion details to their quantitation details.
        /// </summary>
        private DataMapHelper dataMapHelper = null;                         //Maps table information 
        /// <summary>
        /// Collects every action built here through its ActionsFactory and executes them in
        /// RunActions. All data sets of one import share it, and Dispose disposes it.
        /// </summary>
        private DBUpdater dbUpdater=null;                                   //Transfers data contained in the actionDataMgr
        /// <summary>
        /// Lookup tables for the target database: name-to-ID maps, ID relationship maps and a
        /// DataSet holder with the target rows. Its FindIDFromName returns -1 when a name is
        /// absent, and that value is the insert-or-update switch used throughout.
        /// </summary>
        private ImportMap importTargetDatabaseMap=null;                     //Maps compounds, etc. in the target database by name to their IDs
        /// <summary>
        /// The five preference objects are read from the ImportPreferencesManager singleton when
        /// the manager is constructed. Chromatography preferences govern columns and methods,
        /// compound preferences govern compounds, groups and their links, acquisition preferences
        /// govern ion details, traces and spectra, and quantitation preferences govern quantitation
        /// details, quan-ion details and compound-type updates.
        /// </summary>
        private AnalysisImportPreferences importPrefsAnalysis =  ImportPreferencesManager.Instance.AnalysisImportPrefs;
        private ChromatographyImportPreferences importPrefsChromatography = ImportPreferencesManager.Instance.ChromatographyImportPrefs;
        private CompoundImportPreferences importPrefsCompound = ImportPreferencesManager.Instance.CompoundImportPrefs;
        private AcquisitionImportPreferences importPrefsAcquisition = ImportPreferencesManager.Instance.AcquisitionImportPrefs;
        private QuantitationImportPreferences importPrefsQuantitation = ImportPreferencesManager.Instance.QuantitationImportPrefs;

        /// <summary>
        /// The first analysis action produced, kept across data sets. Once it is set, later sets
        /// skip analysis processing, and it is the analysis that every compounds-in-analysis link
        /// points to.
        /// </summary>
        private AnalysisAction mainAnalysis = null;
        /// <summary>
        /// The first method action produced, also kept across sets. When it is non-null, matched
        /// existing quantitation details get an insert instead of an update in
        /// UpdateExistingIonAndQuantitationDetails.
        /// </summary>
        private MethodAction mainMethod = null;

        /// <summary>
        /// Gates the detailed progress reports within a single data set. The multi-set StartImport
        /// switches it off and reports once per set instead.
        /// </summary>
        private bool updateProgressDetails = true;
        /// <summary>
        /// Taken from the importer at the start of each import. All errors, warnings and the final
        /// summary are written through it.
        /// </summary>
        private SummaryViewReporter reporter = null;
        /// <summary>
        /// Cache for Summary. Once it is non-empty, it is returned without asking the tally manager
        /// again.
        /// </summary>
        private string summary = "";
        /// <summary>
        /// Built from the target's ion modes after mapping. It turns ion mode IDs into text for
        /// error messages.
        /// </summary>
        private IonModeHelper ionModeHelper = null;
       
        #region Constructor
        /// <summary>
        /// Constructer
        /// </summary>
        /// <param name="targetDB"></param>
        /// <param name="updateHandler"></param>
        public ImportManager(CompoundDatabase targetDB, CompoundDatabase.TransMode transMode,  CompoundDatabase.DatabaseUpdateEventHandler updateHandler, DBUpdater dbUpdater)
        {
            // The target map is created here with no reporter. StartImport attaches the importer's
            // report before any mapping runs.
            this.targetDB = targetDB;
            this.transMode = transMode;
            this.dbUpdater = dbUpdater;
            this.importTargetDatabaseMap = new ImportMap(targetDB, transMode, (Reporter)null);
        }
        #endregion

       
        #region Properties 
        public ImportTallyManager TallyManager
        {
            get { return tallyManager; }
        }
      
        public DBUpdater DBUpdater
        {
            get { return dbUpdater; }
            set { dbUpdater = value; }
        }

        public SummaryViewReporter Report
        {
            get { return reporter; }
            private set { reporter = value; }
        }


        public bool UpdateProgressDetails
        {
            get { return updateProgressDetails; }
            set { updateProgressDetails = value; }
        }
        #endregion 

        #region IDisposable
        /// <summary>
        /// Releases the helpers held by this manager and nulls each field, so a second call finds
        /// nothing left to dispose. The DBUpdater and the DataMapHelper are disposed here even when
        /// a caller or an importer supplied them.
        /// </summary>
        public virtual void Dispose()
        {
            if (importTargetDatabaseMap != null)
            {
                importTargetDatabaseMap.Dispose();
                importTargetDatabaseMap = null;
            }

            if (dbUpdater != null)
            {
                dbUpdater.Dispose();
                dbUpdater = null;
            }

            if (dataMapHelper != null)
            {
                dataMapHelper.Dispose();
                dataMapHelper = null;
            }

            if (ionModeHelper != null)
            {
                ionModeHelper.Dispose();
                ionModeHelper = null;
            }
        }

        #endregion 

        /// <summary>
        /// Returns the current importer summary 
        /// </summary>
        /// <returns></returns>
        public string Summary()
        {
            // The summary is computed once, on the first call after a tally manager exists. Before
            // StartImport creates one, this returns an empty string. Afterwards, later changes to
            // the tallies are not reflected in the cached text.
            if (TallyManager != null && summary.Length==0 )
            {
                summary = TallyManager.Summary();
            }

            return summary;
        }

        /// <summary>
        /// Starts an import
        /// </summary>
        public bool StartImport(IMultipleImportable importer)
        {
            bool success = true;

            try
            {
                // Report is set before the importer loads, so CloseLogFile in the finally block
                // can write to it even when loading fails.
                Report = importer.Report;
                this.importTargetDatabaseMap.Report = importer.Report;

                // The importer loads the source data here and fills ActionDataMgrs and
                // DataMapHelpers. A false return skips all processing, but the log is still
                // closed.
                if (!importer.StartImport())
                {
                    success = false;
                }
                else
                {

                    // Detail progress within each set is switched off, and the stepper below
                    // spreads the 35 to 100 percent range across the data sets by index.
                    this.UpdateProgressDetails = false;
                    // One tally manager serves all sets, so the summary covers the whole import
                    // rather than the last set.
                    tallyManager = new ImportTallyManager(this.dbUpdater);

                    int numImports = importer.ActionDataMgrs.Count;
                    BusyControlStepper stepper = new BusyControlStepper(35.0f, 100.0f, numImports);

                    // A failing set marks the import as failed, but the loop still processes the
                    // remaining sets. ActionDataMgrs and DataMapHelpers are indexed in parallel,
                    // so entry i of each belongs to the same data set.
                    for (int i = 0; i < importer.ActionDataMgrs.Count; i++)
                    {
                        // The stepper decides when index i crosses into its next step, and only
                        // then is the static progress updater called, if one is registered.
                        if (stepper.ShouldMoveToNextStep(i) && Reporter.ProgressUpdater != null)
                        {
                            Reporter.ProgressUpdater(stepper.MoveToNextStep());
                        }

                        ActionDataManager adm = importer.ActionDataMgrs[i];
                        DataMapHelper dataMapHelper = importer.DataMapHelpers[i];
                        if (!ProcessActionDataObjects(adm, dataMapHelper, importer))
                        {
                            success = false;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LOGGER.HandleException(e);
                // The finally block still runs; with success false it closes the log file without
                // the summary.
                success = false;
                return false;
            }
            finally
            {
                // Runs on every path, including the early return in the catch. Whenever a report
                // exists, the log is closed.
                CloseLogFile(success);
            }
            return success;
        }

        
        /// <summary>
        /// Starts an import
        /// </summary>
        public bool StartImport(ISingleImportable importer)
        {
            bool success = true;

            try
            {
                // Same sequence as the multi-set overload, with a single action data set and map
                // helper taken from the importer.
                Report = importer.Report;
                this.importTargetDatabaseMap.Report = importer.Report;

                if (!importer.StartImport())
                {
                    success = false;
                }
                else
                {
                    // The single-set path leaves UpdateProgressDetails as it is, so the detailed
                    // 35 to 100 percent steps inside ProcessActionDataObjects are reported when
                    // the flag is on and an updater is registered.
                    tallyManager = new ImportTallyManager(this.dbUpdater);
                    
                    if (!ProcessActionDataObjects(importer.ActionDataMgr, importer.DataMapHelp, importer))
                    {
                        success = false;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LOGGER.HandleException(e);
                success = false;
                return false;
            }
            finally
            {
                CloseLogFile(success);
            }

            return success;
        }       
        #region CloseLogFile
        /// <summary>
        /// Closes the log file
        /// </summary>
        /// <param name="success"></param>
        private void CloseLogFile(bool success)
        {
            // With no report, nothing is written or closed. The summary line is added only on
            // success, so a failed import's log ends with its error messages.
            if (Report != null)
            {
                if (success)
                {
                    Report.Output(Reporter.MODE.GENERAL, Summary());
                }
                Report.CloseLogFile();
            }
        }
        #endregion

        #region Update Progress
        /// <summary>
        /// Updates the progress control
        /// </summary>
        private void UpdateProgress(float val)
        {
            // Both the flag and a registered static Reporter.ProgressUpdater are required.
            // Otherwise progress values are dropped without notice.
            if (UpdateProgressDetails && Reporter.ProgressUpdater != null)
            {
                Reporter.ProgressUpdater(val);
            }
        }
        #endregion

        #region ProcessActionDataObjects
        /// <summary>
        /// Process all the actiona data sets 
        /// </summary>
        /// <param name="adm"></param>
        /// <param name="dataMapHelper"></param>
        /// <param name="importer"></param>
        /// <returns></returns>
        private bool ProcessActionDataObjects(ActionDataManager adm, DataMapHelper dataMapHelper, IImportable importer)
        {

            // Processes one data set end to end and returns false at the first failing stage, once
            // its error has been reported. The later stages then don't run in this call, and
            // actions already queued in the shared updater are not run by it.
            bool success = true;

            try
            {
                // The fields are switched to this set before anything else, because every
                // CreateActionData helper reads actionDataMgr and dataMapHelper rather than
                // receiving them.
                actionDataMgr = adm;
                this.dataMapHelper = dataMapHelper;
                Report = importer.Report;
                actionDataMgr.Show(false);

                // Progress milestones for one set: 35 at entry, 40 to 46 across the early table
                // steps, 50 to 75 inside the compound and ion detail loop, 80 to 90 during the
                // main run, 90 to 100 during orphan removal.
                UpdateProgress(35.0f);

                //Map target database entries to their respective IDs
                if (!importTargetDatabaseMap.MapTargetDatabase(actionDataMgr, reporter))
                {
                    //Report an error and return false
                    Report.Output(Reporter.MODE.ERROR, ResourceClassLibrary.ResourceMgr.GetString("ErrorUnableToMapTargetDatabase"), targetDB.FileName);
                    // Mapping has to succeed first, because every insert-or-update choice below
                    // looks names up in the maps it builds.
                    return false;
                }
                UpdateProgress(40.0f);

                // The ion-mode helper reads the ion modes that mapping just loaded, so it can only
                // be built after mapping.
                ionModeHelper = new IonModeHelper(importTargetDatabaseMap.DSHolder.IonModesDS);
                // The cyclic-dependency check runs before any quantitation action is created. Its
                // QddDataMap is consumed later by PostProcess, after the first RunActions.
                cyclicDependencyHelper = new CyclicDependencyHelper(actionDataMgr, this.ionModeHelper);
                cyclicDependencyHelper.CheckQuantitationTableReferencesForCyclicDependencies();
                UpdateProgress(41.0f);

                //Create action data for table
                if (!CreateActionDataForColumnTables())
                {
                    // CreateActionDataForColumnTables has already reported which column table
                    // failed.
                    return false;
                }
                UpdateProgress(42.0f);

                // Method and analysis actions are queued before the compound tables. The compound
                // steps read mainMethod, which turns existing quantitation details into inserts,
                // and mainAnalysis, which is the target of compounds-in-analysis links.
                if (!CreateActionDataForMethodDetails())
                {
                    Report.Output(Reporter.MODE.ERROR, ResourceClassLibrary.ResourceMgr.GetString("ErrorUnableToImportMethodDetails"));
                    return false;
                }
                UpdateProgress(43.0f);
              
                if (!CreateActionDataForAnalysisDetails())
                {
                    Report.Output(Reporter.MODE.ERROR, ResourceClassLibrary.ResourceMgr.GetString("ErrorUnableToImportAnalysisDetails"));
                    return false;
                }
                UpdateProgress(44.0f);

                if (!CreateActionDataForCompoundTables())
                {
                    // CreateActionDataForCompoundTables reports its own error messages, so none is
                    // added here.
                    return false;
                }

                UpdateProgress(46.0f);
              
                // Compound types are handled after compounds. Each distinct type object is
                // inserted or updated at most once, however many items refer to it.
                if (!CreateActionDataForCompoundTypes())
                {
                    Report.Output(Reporter.MODE.ERROR, ResourceClassLibrary.ResourceMgr.GetString("ErrorUnableToImportCompoundTypeDetails"));
                    return false;
                }
                
                UpdateProgress(75.0f);
                // CleanUp and CalculateTally are called once all actions for this set are queued
                // and before any of them runs.
                actionDataMgr.CleanUp();

                //Tally numbers imported
                    tallyManager.CalculateTally();
                    
                    UpdateProgress(80.0f);

                    // While it runs the main actions, the updater gets its own progress callback
                    // mapped to 80 to 90 percent. RemoveOrphanedItems later moves it to 90 to 100.
                    if (UpdateProgressDetails && Reporter.ProgressUpdater != null)
                    {
                        this.dbUpdater.ProgressUpdater = new DBUpdater.ProgressUpdate(Reporter.ProgressUpdater);
                        this.dbUpdater.SetProgressUpdateRange(80.0f, 90.0f);
                    }
                       
               
                
                //Update target database
                success = RunActions();

                //Clean up steps..
                if (success)
                {
                    // Orphan removal and cyclic-reference resolution run only after a successful
                    // main write, because both depend on IDs assigned by it. Either failing fails
                    // the import.
                    success = RemoveOrphanedItems();

                    // PostProcess runs even when orphan removal failed, and its own failure also
                    // fails the import.
                    if (!PostProcess())
                    {
                        success = false;
                    }
                }
                // Progress reaches 100 whether or not the clean-up steps succeeded.
                UpdateProgress(100.0f);
                return success;

            }
            catch (Exception e)
            {
                // Any exception is logged and the set counts as failed. No message is sent to the
                // report here.
                Logger.LOGGER.HandleException(e);
            }
            return false;
        }
        #endregion 

        /// <summary>
        /// Public second pass that relies on cyclicDependencyHelper from ProcessActionDataObjects
        /// and on the QuantitationDetailsID values assigned by the first RunActions.
        /// </summary>
        public bool PostProcess()
        {
            //Create Actions for quantitation details that are causing cyclic dependency.
            return CreateCyclicDependencyQuantitationDetails();
        }

        private bool CreateCyclicDependencyQuantitationDetails()
        {
            //Create Actions for quantitation details 

            IDictionaryEnumerator itr = this.cyclicDependencyHelper.QddDataMap.GetEnumerator();
            // Parents that already have an update action. Each parent gets one update action,
            // however many of its references are patched.
            List<QuantitationDetailsData> updatedQdds = new List<QuantitationDetailsData>();
            while (itr.MoveNext())
            {
                // Each entry maps a parent quantitation details item to the references held back
                // from it to break a cycle. Each QuantitationDetailDataMap names a child item and
                // the parent key that should point at that child.
                QuantitationDetailsData qdd = (QuantitationDetailsData) itr.Key;
                List<CyclicDependencyHelper.QuantitationDetailDataMap> qddDataMaps = (List<CyclicDependencyHelper.QuantitationDetailDataMap>)itr.Value;

                // After the main run, the parent must carry its new ID. If it doesn't, the error
                // names the parent's compound and ion mode, and the pass fails without running
                // anything.
                if (qdd.FindData("QuantitationDetailsID") != null)
                {
                    int parentQuantitationDetailID = (int)qdd["QuantitationDetailsID"];
                }
                else
                {
                    //This is an error and should not happen
                    string parentCompoundName = "Unknown";
                    string parentIonModeStr = "Unknown";

                    this.cyclicDependencyHelper.GetQuantitationDetailsInfo(qdd, ref parentCompoundName, ref parentIonModeStr);
                    Report.Output(Reporter.MODE.ERROR, ResourceClassLibrary.ResourceMgr.GetString("ErrorQuantitationDetailCyclicDependenciesParent"),
                                                           Report.Format(parentCompoundName), Report.Format(parentIonModeStr));
                    return false;
                }

                // Example: a parent with children A (ID 12 after the run) and B (ID 15) under two
                // keys gets one update action, and then its two keys are set to 12 and 15.
                foreach (CyclicDependencyHelper.QuantitationDetailDataMap qddDataMap in qddDataMaps)
                {
                    int quantitationDetailID = -1;
                    if (qddDataMap.Qdd.FindData("QuantitationDetailsID") != null)
                    {
                        quantitationDetailID = (int) qddDataMap.Qdd["QuantitationDetailsID"];
                        if (!updatedQdds.Contains(qdd))
                        {
                            updatedQdds.Add(qdd);
                            dbUpdater.ActionsFactory.CreateQuantitationDetailsUpdateAction(qdd);
                        }
                        // The key is filled after the update action is built, on the same qdd
                        // object the action was created from.
                        qdd[qddDataMap.Key] = quantitationDetailID;


                    }
                    else
                    {
                        // A child without an ID fails the whole pass. The message names the
                        // child's compound, its ion mode and the type that the helper derives from
                        // the key.
                        string errorCompoundName = "Unknown";
                        string errorIonModeStr = "Unknown";
                        this.cyclicDependencyHelper.GetQuantitationDetailsInfo(qddDataMap.Qdd, ref errorCompoundName, ref errorIonModeStr);
                        string errorType = cyclicDependencyHelper.GetErrorTypeFromKey(qddDataMap.Key);
                        Report.Output(Reporter.MODE.ERROR, ResourceClassLibrary.ResourceMgr.GetString("ErrorQuantitationDetailCyclicDependenciesChild"),
                                           Report.Format(errorCompoundName), Report.Format(errorIonModeStr), Report.Format(errorType));
                        return false;
                    }
                }

            }

            // A second run writes the patched parent references. Its failure is reported by
            // RunActions.
            return RunActions();
        }

        #region RunActions
        private bool RunActions()
        { 
            // On failure the database's LastError is added to the report, so callers only need to
            // check the return value.
            bool success = dbUpdater.RunActions();

            if (!success)
            {
                Report.Output(Reporter.MODE.ERROR, ResourceClassLibrary.ResourceMgr.GetString("ErrorUnableToImportUpdaterFailure"), Report.Format(dbUpdater.Database.LastError));
            }
            return success;
        }
        #endregion RunActions

        #region RemoveOrphanedItems

        /// <summary>
        /// Removes Orphaned Items in Target Database
        /// </summary>
        private bool RemoveOrphanedItems()
        {
            // Progress for the orphan run is mapped to 90 to 100 percent, continuing the 80 to 90
            // range of the main run.
            if (UpdateProgressDetails && Reporter.ProgressUpdater != null)
            {
                this.dbUpdater.ProgressUpdater = new DBUpdater.ProgressUpdate(Reporter.ProgressUpdater);
                this.dbUpdater.SetProgressUpdateRange(90.0f, 100.0f);
            }

            // Group orphans are queued before compound-type orphans, and one more RunActions
            // writes both.
            OrphanManager orphanManager = new OrphanManager(actionDataMgr, this.dbUpdater, this.targetDB);
            orphanManager.RemoveGroupOrphanedItems();
            orphanManager.RemoveCompoundTypeOrphanedItems();
            return RunActions();
        }

        #endregion UpdateDBAction
        #region ListAcquisitionData
        /// <summary>
        /// List all the acquisition database tables
        /// </summary>
        private bool CreateActionDataForColumnTables()
        {
            // Column sub-tables (chemistry, length, diameter, particle) are queued before the
            // columns themselves. Processing stops at the first failing table with a message
            // naming it.
            if (!CreateActionDataForColumnChemistryDetails())
            {
                Report.Output(Reporter.MODE.ERROR, ResourceClassLibrary.ResourceMgr.GetString("ErrorUnableToImportColumnChemistryDetails"));
                return false;
            }
            if (!CreateActionDataForColumnLengthDetails())
            {
                Report.Output(Reporter.MODE.ERROR, ResourceClassLibrary.ResourceMgr.GetString("ErrorUnableToImportColumnLengthDetails"));
                return false;
            }
            if (!CreateActionDataForColumnDiameterDetails())
            {
                Report.Output(Reporter.MODE.ERROR, ResourceClassLibrary.ResourceMgr.GetString("ErrorUnableToImportColumnDiameterDetails"));
                return false;
            }
            if (!CreateActionDataForColumnParticleDetails())
            {
                Report.Output(Reporter.MODE.ERROR, ResourceClassLibrary.ResourceMgr.GetString("ErrorUnableToImportColumnParticleDetails"));
                return false;
            }
            if (!CreateActionDataForColumnDetails())
            {
                Report.Output(Reporter.MODE.ERROR, ResourceClassLibrary.ResourceMgr.GetString("ErrorUnableToImportColumnDetails"));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Pattern shared by the five column helpers: each item is looked up by name in the target
        /// map. A result of -1 queues an insert straight away, and any other ID goes to the
        /// matching update helper, which consults the chromatography preference.
        /// </summary>
        private bool CreateActionDataForColumnChemistryDetails()
        {
            int id;
            foreach (ColumnChemistryData ccd in actionDataMgr.ChromatographyTablesActionData.ColumnChemistryData.DataList)
            {
                id = importTargetDatabaseMap.FindIDFromName(ccd, importTargetDatabaseMap.ColumnChemistryNameToIDMap);
                if (id == -1)
                {
                    dbUpdater.ActionsFactory.CreateColumnChemistryInsertAction(ccd);
                }
                else
                {
                    CreateColumnChemistryUpdateAction(ccd, id);
                }
            }

            return true;
        }

        /// <summary>
        /// Same insert-or-update pattern as column chemistry, over the column length list.
        /// </summary>
        private bool CreateActionDataForColumnLengthDetails()
        {
            int id;
            foreach (ColumnLengthData cld in actionDataMgr.ChromatographyTablesActionData.ColumnLengthData.DataList)
            {
                id = importTargetDatabaseMap.FindIDFromName(cld, importTargetDatabaseMap.ColumnLengthNameToIDMap);
                if (id == -1)
                {
                    dbUpdater.ActionsFactory.CreateColumnLengthInsertAction(cld);
                }
                else
                {
                    CreateColumnLengthUpdateAction(cld, id);
                }
            }

            return true;
        }

        /// <summary>
        /// Same insert-or-update pattern, over the column diameter list.
        /// </summary>
        private bool CreateActionDataForColumnDiameterDetails()
        {
            int id;
            foreach (ColumnDiameterData cdd in actionDataMgr.ChromatographyTablesActionData.ColumnDiameterData.DataList)
            {
                id = importTargetDatabaseMap.FindIDFromName(cdd, importTargetDatabaseMap.ColumnDiameterNameToIDMap);
                if (id == -1)
                {
                    dbUpdater.ActionsFactory.CreateColumnDiameterInsertAction(cdd);
                }
                else
                {
                    CreateColumnDiameterUpdateAction(cdd, id);
                }

            }

            return true;
        }

        /// <summary>
        /// Same insert-or-update pattern, over the column particle list.
        /// </summary>
        private bool CreateActionDataForColumnParticleDetails()
        {
            int id;
            foreach (ColumnParticleData cpd in actionDataMgr.ChromatographyTablesActionData.ColumnParticleData.DataList)
            {
                id = importTargetDatabaseMap.FindIDFromName(cpd, importTargetDatabaseMap.ColumnParticleNameToIDMap);
                if (id == -1)
                {
                    dbUpdater.ActionsFactory.CreateColumnParticleInsertAction(cpd);
                }
                else
                {
                    CreateColumnParticleUpdateAction(cpd, id);
                }

            }

            return true;
        }

        /// <summary>
        /// Same insert-or-update pattern, over the columns list itself, after all four sub-tables.
        /// </summary>
        private bool CreateActionDataForColumnDetails()
        {
            int id;
            foreach (ColumnData cd in actionDataMgr.ChromatographyTablesActionData.ColumnData.DataList)
            {
                id = importTargetDatabaseMap.FindIDFromName(cd, importTargetDatabaseMap.ColumnNameToIDMap);
                if (id == -1)
                {
                    dbUpdater.ActionsFactory.CreateColumnInsertAction(cd);
                }
                else
                {
                    CreateColumnUpdateAction(cd, id);
                }

            }

            return true;
        }

        /// <summary>
        /// Shared by the five column update helpers. OVERWRITE and UPDATE both stamp the target ID
        /// into the item and build an update action, differing only in whether blank fields are
        /// populated or removed first. IGNORE builds nothing, returns null and counts one skip, and
        /// a mode outside these three also returns null without a tally.
        /// </summary>
        private ColumnChemistryAction CreateColumnChemistryUpdateAction(ColumnChemistryData ccd, int ID)
        {
            ColumnChemistryAction cca = null;
            switch (this.importPrefsChromatography.ExistingItemImportMode)
            {
                case ImportPreferences.IMPORT_MODE_EXISTING_ITEM.OVERWRITE:
                    // Stamping the ID is what makes the update address the existing target row
                    // that was found by name.
                    ccd["ColumnChemistryID"] = ID;
                    ccd.PopulateBlankData();
                    cca = dbUpdater.ActionsFactory.CreateColumnChemistryUpdateAction(ccd);
                    break;
                case ImportPreferences.IMPORT_MODE_EXISTING_ITEM.UPDATE:
                    ccd["ColumnChemistryID"] = ID;
                    ccd.RemoveBlankData();
                    cca = dbUpdater.ActionsFactory.CreateColumnChemistryUpdateAction(ccd);
                    break;
                case ImportPreferences.IMPORT_MODE_EXISTING_ITEM.IGNORE:
                    this.tallyManager.ColumnChemistryTally.Skipped++;
                    break;
            }
            return cca;
        }

        /// <summary>
        /// Same three-way switch as the column chemistry update, keyed by ColumnLengthID and
        /// tallied under ColumnLengthTally.
        /// </summary>
        private ColumnLengthAction CreateColumnLengthUpdateAction(ColumnLengthData cld, int ID)
        {
            ColumnLengthAction cla = null;
            switch (this.importPrefsChromatography.ExistingItemImportMode)
            {
                case ImportPreferences.IMPORT_MODE_EXISTING_ITEM.OVERWRITE:
                    cld["ColumnLengthID"] = ID;
                    cld.PopulateBlankData();
                    cla = dbUpdater.ActionsFactory.CreateColumnLengthUpdateAction(cld);
                    break;
                case ImportPreferences.IMPORT_MODE_EXISTING_ITEM.UPDATE:
                    
                    cld["ColumnLengthID"] = ID;
                    cld.RemoveBlankData();
                    cla = dbUpdater.ActionsFactory.CreateColumnLengthUpdateAction(cld);
                    break;
                case ImportPreferences.IMPORT_MODE_EXISTING_ITEM.IGNORE:
                    this.tallyManager.ColumnLengthTally.Skipped++;
                    break;
            }
            return cla;
        }

        /// <summary>
        /// Same three-way switch, keyed by ColumnDiameterID and tallied under ColumnDiameterTally.
        /// </summary>
        private ColumnDiameterAction CreateColumnDiameterUpdateAction(ColumnDiameterData cdd, int ID)
        {
            ColumnDiameterAction cda = null;
            switch (this.importPrefsChromatography.ExistingItemImportMode)
            {
                case ImportPreferences.IMPORT_MODE_EXISTING_ITEM.OVERWRITE:
                    cdd["ColumnDiameterID"] = ID;
                    cdd.PopulateBlankData();
                    cda = dbUpdater.ActionsFactory.CreateColumnDiameterUpdateAction(cdd);
                    break;
                case ImportPreferences.IMPORT_MODE_EXISTING_ITEM.UPDATE:

                    cdd["ColumnDiameterID"] = ID;
                    cdd.RemoveBlankData();
                    cda = dbUpdater.ActionsFactory.CreateColumnDiameterUpdateAction(cdd);
                    break;
                case ImportPreferences.IMPORT_MODE_EXISTING_ITEM.IGNORE:
                    this.tallyManager.ColumnDiameterTally.Skipped++;
                    break;
            }
            return cda;
        }

        /// <summary>
        /// Same three-way switch, keyed by ColumnParticleID and tallied under ColumnParticleTally.
        /// </summary>
        private ColumnParticleAction CreateColumnParticleUpdateAction(ColumnParticleData cpd, int ID)
        {
            ColumnParticleAction cpa = null;
            switch (this.importPrefsChromatography.ExistingItemImportMode)
            {
                case ImportPreferences.IMPORT_MODE_EXISTING_ITEM.OVERWRITE:
                    cpd["ColumnParticleID"] = ID;
                    cpd.PopulateBlankData();
                    cpa = dbUpdater.ActionsFactory.CreateColumnParticleUpdateAction(cpd);
                    break;
                case ImportPreferences.IMPORT_MODE_EXISTING_ITEM.UPDATE:

                    cpd["ColumnParticleID"] = ID;
                    cpd.RemoveBlankData();
                    cpa = dbUpdater.ActionsFactory.CreateColumnParticleUpdateAction(cpd);
                    break;
                case ImportPreferences.IMPORT_MODE_EXISTING_ITEM.IGNORE:
                    this.tallyManager.ColumnParticleTally.Skipped++;
                    break;
            }
            return cpa;
        }

        /// <summary>
        /// Same three-way switch, tallied under ColumnsTally. Columns use the key ColumnsID, unlike
        /// the singular names of the other column tables.
        /// </summary>
        private ColumnAction CreateColumnUpdateAction(ColumnData cd, int ID)
        {
            ColumnAction ca = null;
            switch (this.importPrefsChromatography.ExistingItemImportMode)
            {
                case ImportPreferences.IMPORT_MODE_EXISTING_ITEM.OVERWRITE:
                    cd["ColumnsID"] = ID;
                    cd.PopulateBlankData();
                    ca = dbUpdater.ActionsFactory.CreateColumnUpdateAction(cd);
                    break;
                case ImportPreferences.IMPORT_MODE_EXISTING_ITEM.UPDATE:

                    cd["ColumnsID"] = ID;
                    cd.RemoveBlankData();
                    ca = dbUpdater.ActionsFactory.CreateColumnUpdateAction(cd);
                    break;
                case ImportPreferences.IMPORT_MODE_EXISTING_ITEM.IGNORE:
                    this.tallyManager.ColumnsTally.Skipped++;
                    break;
            }
            return ca;
        }
        #endregion 

        #region ListCompoundTypeData
        /// <summary>
        /// Walks the compound types of the quantitation tables and splits them into new and
        /// existing by name lookup. The two lists make each CompoundTypeData object, as judged by
        /// List.Contains, produce at most one insert and at most one update.
        /// </summary>
        private bool CreateActionDataForCompoundTypes()
        {
            int id;

            List<CompoundTypeData> importedTypes = new List<CompoundTypeData>();
            List<CompoundTypeData> updatedExistingTypes = new List<CompoundTypeData>();
            foreach (CompoundTypeData ctd in actionDataMgr.QuantitationTablesActionData.CompoundTypeData.DataList)
            {
                id = importTargetDatabaseMap.FindIDFromName(ctd, importTargetDatabaseMap.CompoundTypeNameToIDMap);
                if (id == -1)
                {
                    // Only types whose insert was actually queued are remembered. With the IGNORE
                    // preference, a repeated type goes to CreateCompoundTypeInsertAction again and
                    // is counted as skipped again.
                    if (!importedTypes.Contains(ctd))
                    {
                        CompoundTypeAction action = CreateCompoundTypeInsertAction(ctd);
                        if (action != null)
                        {
                            importedTypes.Add(ctd);
                        }
                    }

                }
                else
                {
                    if (!updatedExistingTypes.Contains(ctd))
                    {
                        // Existing types are updated under the quantitation preference, not the
                        // compound preference used for new types.
                        CreateCompoundTypeUpdateAction(ctd, id);
                        updatedExistingTypes.Add(ctd);
                    }

                }
            }

            return true;
        }

        private CompoundTypeAction CreateCompoundTypeInsertAction(CompoundTypeData ctd)
        {
            // New compound types follow the compound NewItemImportMode: ADD queues an insert, and
            // IGNORE counts a skip and returns null.
            switch (this.importPrefsCompound.NewItemImportMode)
            {
                case ImportPreferences.IMPORT_MODE_NEW_ITEM.ADD:
                    return dbUpdater.ActionsFactory.CreateCompoundTypeInsertAction(ctd);
                case ImportPreferences.IMPORT_MODE_NEW_ITEM.IGNORE:
                    this.tallyManager.CompoundTypeTally.Skipped++;
                  
                    break;
            }

            return null;
        }

        /// <summary>
        /// Group-style update for a compound type driven by the compound preference. Nothing calls
        /// it; CreateCompoundTypeUpdateAction is the one used.
        /// </summary>
        private CompoundTypeAction CreateGroupUpdateAction(CompoundTypeData ctd, int compoundTypeID)
        {
            CompoundTypeAction cta = null;
            switch (this.importPrefsCompound.ExistingItemImportMode)
            {
                case ImportPreferences.IMPORT_MODE_EXISTING_ITEM.OVERWRITE:
                    ctd["CompoundTypeID"] = compoundTypeID;
                    ctd.PopulateBlankData();
                    cta = dbUpdater.ActionsFactory.CreateCompoundTypeUpdateAction(ctd);
                    break;
                case ImportPreferences.IMPORT_MODE_EXISTING_ITEM.UPDATE:
                    ctd["CompoundTypeID"] = compoundTypeID;
                    ctd.RemoveBlankData();
                   
                    cta = dbUpdater.ActionsFactory.CreateCompoundTypeUpdateAction(ctd);
                    break;
                case ImportPreferences.IMPORT_MODE_EXISTING_ITEM.IGNORE:
                    this.tallyManager.CompoundTypeTally.Skipped++;
                    break;
            }
            return cta;
        }

        #endregion 

        #region ListCompoundAcquisitionData
        private bool CreateActionDataForCompoundTables()
        {
            // Compounds are processed through their ion details when both lists have entries, and
            // directly when only compounds exist. With no compounds, neither runs. Group links are
            // processed in every case, including an empty compound list.
            bool success = true;

                if (actionDataMgr.AcquisitionTablesActionData.IonDetailsData.DataList.Count > 0 &&
                    actionDataMgr.CompoundTablesActionData.CompoundData.DataList.Count > 0)
                {
                    // This path also queues actions for spectra, acquisition details, quantitation
                    // details and compounds-in-analysis links, all driven by the ion details.
                    if (!CreateActionDataForCompoundsAndIonDetails())
                    {
                        Report.Output(Reporter.MODE.ERROR, ResourceClassLibrary.ResourceMgr.GetString("ErrorUnableToImportCompoundAndIonDetails"));
                        return false;
                    }
                }
                else if (actionDataMgr.CompoundTablesActionData.CompoundData.DataList.Count > 0)
                {
                    if (!CreateActionDataForCompounds())
                    {
                        Report.Output(Reporter.MODE.ERROR, ResourceClassLibrary.ResourceMgr.GetString("ErrorUnableToImportCompoundDetails"));
                        return false;
                    }
                }

                if (!CreateActionDataForCompoundsInGroups())
                {
                    Report.Output(Reporter.MODE.ERROR, ResourceClassLibrary.ResourceMgr.GetString("ErrorUnableToImportCompoundAndGroupDetails"));
                    return false;
                }
            return success;
        }
        #endregion 

        #region ListAnalysisAndMethodData
        private bool CreateActionDataForAnalysisDetails()
        {
            // Once a main analysis exists, for instance from an earlier data set, later sets queue
            // no analysis actions at all.
            if (this.mainAnalysis != null)
            {
                return true;
            }

            int id;
            foreach (AnalysisData ad in actionDataMgr.AnalysisTablesActionData.AnalysisData.DataList)
            {
                // Every analysis in the list is inserted or updated, but only the first resulting
                // action becomes mainAnalysis. An existing analysis under IGNORE yields null, so a
                // later analysis in the list can become main instead.
                id = importTargetDatabaseMap.FindIDFromName(ad, importTargetDatabaseMap.AnalysisNameToIDMap);
                if (id == -1)
                {
                    AnalysisAction  am = dbUpdater.ActionsFactory.CreateAnalysisInsertAction(ad);
                    if (this.mainAnalysis == null)
                    {
                        this.mainAnalysis = am;
                    }
                }
                else
                {
                    AnalysisAction am = CreateAnalysisUpdateAction(ad, id);
                    if (this.mainAnalysis == null)
                    {
                        this.mainAnalysis = am;
                    }
                }
            }

            // If no analysis in this set produced an action, the first analysis insert already
            // queued in the updater, if there is one, becomes main.
            if (this.mainAnalysis == null && this.dbUpdater != null)
            {
                ArrayList actions = dbUpdater.GetActions(ActionType.INSERT, typeof(AnalysisAction));
                if (actions.Count > 0)
                {
                    this.mainAnalysis = (AnalysisAction)actions[0];
                }
            }


            return true;
        }

        /// <summary>
        /// Mirrors the analysis step for methods. Existing methods are updated under the
        /// chromatography preference, and the first method action produced becomes mainMethod.
        /// </summary>
        private bool CreateActionDataForMethodDetails()
        {
            if (this.mainMethod != null)
            {
                return true;
            }

            int id;
            foreach (MethodData md in actionDataMgr.ChromatographyTablesActionData.MethodData.DataList)
            {
                id = importTargetDatabaseMap.FindIDFromName(md, importTargetDatabaseMap.MethodNameToIDMap);
                if (id == -1)
                {
                    MethodAction method = dbUpdater.ActionsFactory.CreateMethodInsertAction(md);
                    if (this.mainMethod == null)
                    {
                        this.mainMethod = method;
                    }
                }
                else
                {
                    MethodAction method = CreateMethodUpdateAction(md, id);
                    if (this.mainMethod == null)
                    {
                        this.mainMethod = method;
                    }
                }
            }

            // Falls back to the first method insert already queued in the updater, if there is
            // one, when this set produced no method action.
            if (this.mainMethod == null && this.dbUpdater != null)
            {
                ArrayList actions = dbUpdater.GetActions(ActionType.INSERT, typeof(MethodAction));
                if (actions.Count > 0)
                {
                    this.mainMethod =(MethodAction)actions[0];
                }
            }

            return true;
        }

     
        #endregion

        #region Compounds
        #region ListGroupAndGroupCompoundData
        private bool CreateActionDataForGroups()
        {
            int id;
            foreach (GroupData gd in actionDataMgr.CompoundTablesActionData.GroupData.DataList)
            {
                id = importTargetDatabaseMap.FindIDFromName(gd, importTargetDatabaseMap.GroupNameToIDMap);
                if (id == -1)
                {
                   CreateGroupInsertAction(gd);
                }
                else
                {
                    CreateGroupUpdateAction(gd, id);
                }
            }
            
            return true;
        }

        /// <summary>
        /// Processes each compound-group link. Groups are inserted or updated once per GroupData
        /// object, and each link is then inserted unless its compound and group are already linked
        /// in the target. For existing compounds in existing groups, the group IDs are collected
        /// per compound so that OVERWRITE can afterwards delete the compound's other target links.
        /// </summary>
        private bool CreateActionDataForCompoundsInGroups()
        {
            List<GroupData> importedGroups = new List<GroupData>();
            List<GroupData> updatedExistingGroups = new List<GroupData>();
            Dictionary<CompoundData, List<int>> compoundToGroupIDsMap = new Dictionary<CompoundData,List<int>>();
            // The loop runs over a snapshot of the list, so anything added to the original list
            // while it runs is not visited and does not disturb the enumeration.
            List<CompoundsInGroupsData> compoundsInGroupsData = new List<CompoundsInGroupsData>(actionDataMgr.CompoundTablesActionData.CompoundsInGroupsData.DataList);
            foreach (CompoundsInGroupsData cigd in compoundsInGroupsData)
            {
                // The link holds its group and compound as data objects under GroupID and
                // CompoundID, not as IDs.
                GroupData gd = cigd.FindData("GroupID") as GroupData;
                int id = importTargetDatabaseMap.FindIDFromName(gd, importTargetDatabaseMap.GroupNameToIDMap);
                if (id == -1)
                {
                    // A new group is inserted once. If the preference skips it, its link is
                    // dropped too, since there is no group row for the link to point at, and a
                    // repeat of that group is tried and tallied again.
                    if (!importedGroups.Contains(gd))
                    {
                        GroupAction action = CreateGroupInsertAction(gd);
                        if (action == null)
                        {
                            continue; //Skip flagged to skip
                        }
                        importedGroups.Add(gd);
                    }

                    // A link to a new group is always new, and the compound preference decides
                    // whether it is added.
                    CreateCompoundsInGroupsInsertAction(cigd, this.importPrefsCompound.NewItemImportMode);
                }
                else
                {
                    if(!updatedExistingGroups.Contains(gd))
                    {
                        CreateGroupUpdateAction(gd, id);
                        updatedExistingGroups.Add(gd);
                    }

                    // For an existing group, the link's treatment depends on whether its compound
                    // is in the target.
                    CompoundData cd = cigd.FindData("CompoundID") as CompoundData;
                    int compoundID = importTargetDatabaseMap.FindIDFromName(cd, importTargetDatabaseMap.CompoundNameToIDMap);
                    if (compoundID == -1)
                    {
                        // A new compound in an existing group uses the acquisition preference for
                        // new items of an existing compound.
                        CreateCompoundsInGroupsInsertAction(cigd, this.importPrefsAcquisition.NewItemImportModeForExistingCompound);
                    }
                    else
                    {
                        //An insert action is created only if the combination of [compound & group] has not
                        //been found in the target database.

                        CompoundsInGroupDataRow compInGrRow = FindMatchingCompoundsInGroupRow(cigd, compoundID, id);
                        CompoundsInGroupsData cigdCopy = null;
                        if (compInGrRow == null)
                        {
                            //Need to copy cigd and replace the id with the one that was found
                            cigdCopy = actionDataMgr.ActionsDataFactory.CreateCompoundInGroupsActionData();
                            // The copy gets plain target IDs instead of data objects, because both
                            // the compound and the group already exist in the target.
                            cigdCopy["CompoundID"] = compoundID;
                            cigdCopy["groupID"] = id;
                            // Both branches record the group for the compound, so the map ends up
                            // listing every group the import links this existing compound to,
                            // whether the link is new or already present.
                            AddToMap(ref compoundToGroupIDsMap, cd, id);
                            CreateCompoundsInGroupsInsertAction(cigdCopy, this.importPrefsCompound.NewItemImportMode);
                        }
                        else
                        {
                            AddToMap(ref compoundToGroupIDsMap, cd, id);
                        }
                    }
                    
                }
             }

            // if overwriting - need to delete all not in the compoundsInGroupsData list
            if (this.importPrefsCompound.ExistingItemImportMode == ImportPreferences.IMPORT_MODE_EXISTING_ITEM.OVERWRITE)
            {
                // Example: compound C has target ID 7 and is linked in the target to groups 2 and
                // 5, while the import links it to group 2 only. The map holds C with [2], so a
                // delete is queued for the C and 5 link. Compounds that only reached the
                // new-compound or new-group branches are not in the map and lose no links.
                IDictionaryEnumerator itr = compoundToGroupIDsMap.GetEnumerator();
                while (itr.MoveNext())
                {
                    CompoundData cd = (CompoundData)itr.Key;
                    List<int> groupIDList = (List<int>)itr.Value;
                    CreateCompoundInGroupsDeleteActions(cd, groupIDList);
        
                }
            }

            return true;
        }

        /// <summary>
        /// Appends groupID to the compound's list, creating the list on first use. Duplicate IDs
        /// are kept, which only matters for the later Contains checks.
        /// </summary>
        private void AddToMap(ref Dictionary<CompoundData, List<int>> compoundToGroupIDsMap, CompoundData cd, int groupID)
        {
            List<int> groupIDList = null;
            if (compoundToGroupIDsMap.TryGetValue(cd, out groupIDList))
            {
                groupIDList.Add(groupID);
                compoundToGroupIDsMap[cd]=groupIDList;
            }
            else
            {
                groupIDList = new List<int>();
                groupIDList.Add(groupID);
                compoundToGroupIDsMap.Add(cd, groupIDList);
            }
        }

        /// <summary>
        /// ADD queues the insert and returns it, and IGNORE counts a skipped link and returns null.
        /// The preference is a parameter because callers use different ones depending on whether
        /// the compound and the group are new.
        /// </summary>
        private CompoundsInGroupsAction CreateCompoundsInGroupsInsertAction(CompoundsInGroupsData cigd, ImportPreferences.IMPORT_MODE_NEW_ITEM prefSwitch)
        {
            CompoundsInGroupsAction cigAction = null;
            switch (prefSwitch)
            {
                case ImportPreferences.IMPORT_MODE_NEW_ITEM.ADD:
                    cigAction = dbUpdater.ActionsFactory.CreateCompoundInGroupsInsertAction(cigd);
                    break;
                case ImportPreferences.IMPORT_MODE_NEW_ITEM.IGNORE:
                    this.tallyManager.CompoundsInGroupsTally.Skipped++;
                  
                    break;
            }
            return cigAction;
        }

        /// <summary>
        /// Returns null when the compound isn't in the target or has no links there. Otherwise it
        /// returns one delete for each target link whose group is missing from groupIDList.
        /// </summary>
        private List<CompoundsInGroupsAction> CreateCompoundInGroupsDeleteActions(CompoundData cd, List<int> groupIDList)
        {
            
            int compoundID = importTargetDatabaseMap.FindIDFromName(cd, importTargetDatabaseMap.CompoundNameToIDMap);
            if (compoundID == -1)
            {
                return null; //Not Found 
            }

            // An empty map means no compound in the target has links, so there is nothing to
            // delete. Nor is there for a compound missing from a non-empty map.
            if (importTargetDatabaseMap.CompoundIDToCompoundsInGroupsIDs.Count == 0)
            {
                return null; //No Compounds in the database contain Groups
            }

            List<CompoundsInGroupsAction> cigActions = new List<CompoundsInGroupsAction>();

            List<int> compoundInGroupIDs;
            if (!importTargetDatabaseMap.CompoundIDToCompoundsInGroupsIDs.TryGetValue(compoundID, out compoundInGroupIDs))
            {
                return null; //This compound has no groups
            }
            foreach (int compoundInGrpID in compoundInGroupIDs)
            {
                // Each target link row is fetched by its ID from the loaded CompoundsInGroups
                // table.
                CompoundsInGroupDataRow cigdRow = importTargetDatabaseMap.DSHolder.CompoundsInGroupsDS.Dic[compoundInGrpID] as CompoundsInGroupDataRow;
                if (!groupIDList.Contains(cigdRow.GroupID)) //Check to see if the group id was found in the list
                {
                    // A fresh data item carries the link ID, but the delete action itself is built
                    // without data and takes its ID from the row in CreateCompoundsInGroupsAction.
                    CompoundsInGroupsData cigd = actionDataMgr.ActionsDataFactory.CreateCompoundInGroupsActionData();
                    cigd["CompoundsInGroupID"] = compoundInGrpID;
                    cigActions.Add(CreateCompoundsInGroupsAction(cigd, cigdRow, ActionType.DELETE));
                }
            }
            return cigActions;
        }

        /// <summary>
        /// DELETE builds an empty delete action. UPDATE needs data and yields null without it.
        /// Either way, the action's CompoundsInGroupID comes from the target row. Any other action
        /// type returns null.
        /// </summary>
        private CompoundsInGroupsAction CreateCompoundsInGroupsAction(CompoundsInGroupsData cigd, CompoundsInGroupDataRow compsInGroupsRow, ActionType actionType)
        {
            CompoundsInGroupsAction cigAction = null;
            switch (actionType)
            {
                case ActionType.DELETE:
                    cigAction = dbUpdater.ActionsFactory.CreateCompoundInGroupsDeleteAction();
                    break;
                case ActionType.UPDATE:
                    if (cigd != null)
                    {
                        cigAction = dbUpdater.ActionsFactory.CreateCompoundInGroupsUpdateAction(cigd);
                    }
                    break;
            }

            if (cigAction != null)
            {
                cigAction.Data["CompoundsInGroupID"] = compsInGroupsRow.CompoundsInGroupID;
            }

            return cigAction;
        }

        private CompoundsInGroupsAction CreateCompoundsInGroupsUpdateAction(CompoundsInGroupsData cigd, CompoundsInGroupDataRow compsInGroupsRow)
        {
            CompoundsInGroupsAction cia = null;
            switch (this.importPrefsCompound.ExistingItemImportMode)
            {
                case ImportPreferences.IMPORT_MODE_EXISTING_ITEM.OVERWRITE:
                    cigd["CompoundsInGroupID"] = compsInGroupsRow.CompoundsInGroupID;
                    cigd.PopulateBlankData();
                    cia = dbUpdater.ActionsFactory.CreateCompoundInGroupsUpdateAction(cigd);
                    break;
                case ImportPreferences.IMPORT_MODE_EXISTING_ITEM.UPDATE:
                    cigd["CompoundsInGroupID"] = compsInGroupsRow.CompoundsInGroupID;
                    cigd.RemoveBlankData();
                    cia = dbUpdater.ActionsFactory.CreateCompoundInGroupsUpdateAction(cigd);
                    break;
                case ImportPreferences.IMPORT_MODE_EXISTING_ITEM.IGNORE:
                    this.tallyManager.CompoundsInGroupsTally.Skipped++;
                    break;
            }

            return cia;
        }
        #endregion 

        #region GroupAction
        /// <summary>
        /// New groups follow the compound NewItemImportMode. A null return tells the caller that
        /// the group, and with it its links, was skipped.
        /// </summary>
        private GroupAction CreateGroupInsertAction(GroupData gd)
        {
            switch (this.importPrefsCompound.NewItemImportMode)
            {
                case ImportPreferences.IMPORT_MODE_NEW_ITEM.ADD:
                    return dbUpdater.ActionsFactory.CreateGroupInsertAction(gd);
                case ImportPreferences.IMPORT_MODE_NEW_ITEM.IGNORE:
                    this.tallyManager.GroupTally.Skipped++;
                    break;
            }

            return null;
        }

        /// <summary>
        /// Existing groups follow the compound ExistingItemImportMode, and GroupsID is stamped
        /// before the update action is built.
        /// </summary>
        private GroupAction CreateGroupUpdateAction(GroupData gd, int groupID)
        {
            GroupAction groupAction = null;
            switch (this.importPrefsCompound.ExistingItemImportMode)
            {
                case ImportPreferences.IMPORT_MODE_EXISTING_ITEM.OVERWRITE:
                    gd["GroupsID"] = groupID;
                    gd.PopulateBlankData();
                    groupAction = dbUpdater.ActionsFactory.CreateGroupUpdateAction(gd);
                    break;
                case ImportPreferences.IMPORT_MODE_EXISTING_ITEM.UPDATE:
                    gd["GroupsID"] = groupID;
                    gd.RemoveBlankData();
                    groupAction = dbUpdater.ActionsFactory.CreateGroupUpdateAction(gd);
                    break;
                case ImportPreferences.IMPORT_MODE_EXISTING_ITEM.IGNORE:
                    this.tallyManager.GroupTally.Skipped++;
                    break;
            }

            return groupAction;
        }


        #endregion

        #region CompoundsInGroups
        /// <summary>
        /// Linear search of all loaded target link rows for the pair of compoundID and groupID. It
        /// returns the first match or null.
        /// </summary>
        private CompoundsInGroupDataRow FindMatchingCompoundsInGroupRow(CompoundsInGroupsData cigd, int compoundID, int groupID)
        {
            foreach (KeyValuePair<int, DataRow> kvp in this.importTargetDatabaseMap.DSHolder.CompoundsInGroupsDS.Dic)
            {
                CompoundsInGroupDataRow compInGrRow = kvp.Value as CompoundsInGroupDataRow;
                if (compInGrRow.CompoundID == compoundID && compInGrRow.GroupID == groupID)
                {
                    return compInGrRow;
                }
            }
            return null;
        }
        #endregion

        #region Compounds
        /// <summary>
        /// Compound-only path, used when the set has no ion details. Each list entry is inserted or
        /// updated by name lookup, with no duplicate check.
        /// </summary>
        private bool CreateActionDataForCompounds()
        {
            int id;
            foreach (CompoundData cd in actionDataMgr.CompoundTablesActionData.CompoundData.DataList)
            {
                id = importTargetDatabaseMap.FindIDFromName(cd, importTargetDatabaseMap.CompoundNameToIDMap);
                if (id == -1)
                {
                    CreateCompoundInsertAction(cd);
                }
                else
                {
                    CreateCompoundUpdateAction(cd, id);
                }
            }

            return true;
        }


       /// <summary>
        /// Determine whether to insert a new compound into the table, or to do nothing
       /// </summary>
       /// <param name="cd"></param>
       /// <returns></returns>
        private CompoundAction CreateCompoundInsertAction(CompoundData cd)
        {
            // ADD queues the insert. IGNORE counts a skip and returns null, which callers treat as
            // dropping this compound together with its ion details.
            switch (this.importPrefsCompound.NewItemImportMode)
            {
                case ImportPreferences.IMPORT_MODE_NEW_ITEM.ADD:
                    return dbUpdater.ActionsFactory.CreateCompoundInsertAction(cd);
                case ImportPreferences.IMPORT_MODE_NEW_ITEM.IGNORE:
                    this.tallyManager.CompoundTally.Skipped++;
                    break;
            }
            return null;
        }
        #endregion

        #region CompoundsAndIonDetails

        /// <summary>
        /// Creates Actiondata for Compounds, IonDetails, SpectrumInformation, AcquitionDetails, QuantitationDetails, 
        /// QuanIonDetails, CompoundsInAnalysis, SamplesInAnalysis, SampleTypes, SamplesInGroups.
        /// </summary>
        /// <returns></returns>
        private bool CreateActionDataForCompoundsAndIonDetails()
        {
            // Drives everything from the ion details, and each ion detail's compound decides the
            // path. A new compound is inserted once, and its ion detail, with traces, spectrum and
            // analysis link, is inserted along with its quantitation details. An existing compound
            // is updated once, and its ion detail is matched against the compound's target ion
            // details. The method returns false only when updating a matched existing ion detail
            // fails; skipped items don't fail it.
            bool success = true;
            // Checked once. With no quantitation details in the set, no quantitation lookups are
            // made.
            bool hasQuantitationDetails = actionDataMgr.QuantitationTablesActionData.QuantitationDetailsData.DataList.Count > 0;
            //Used to keep track of the new Compounds that have been imported so as not to import a compound more than once
            List<CompoundData> newImportedCompounds = new List<CompoundData>();

            //Used to keep track of the new existing compounds whose data needs to be overwritten or updated
            List<CompoundData> compounds2Update = new List<CompoundData>();
            //Investigate each IonData
            //50 - 75 Percent
            int total = actionDataMgr.AcquisitionTablesActionData.IonDetailsData.DataList.Count;
            // Maps the loop counter onto 50 to 75 percent. UpdateProgress drops these values
            // during multi-set imports.
            BusyControlStepper compoundCreationSteper = new BusyControlStepper(50.0f, 75.0f, total);
            int counter = 0;

            // The lists newImportedCompounds and compounds2Update ensure that each compound object
            // gets at most one insert or one update, however many ion details it has.
            foreach (IonDetailsData idd in actionDataMgr.AcquisitionTablesActionData.IonDetailsData.DataList)
            {
                if (compoundCreationSteper.ShouldMoveToNextStep(counter))
                {
                    UpdateProgress(compoundCreationSteper.MoveToNextStep());
                }
                counter++;

                //Find the compound associated with this ion detail
                CompoundData cd = idd.FindData("CompoundID") as CompoundData;
                //Check to see if the compound has already been created in the target database 
                int compoundID = importTargetDatabaseMap.FindIDFromName(cd, importTargetDatabaseMap.CompoundNameToIDMap);
                // A result of -1 means the compound isn't in the target.
                if (compoundID == -1)
                {

                    if (!newImportedCompounds.Contains(cd))
                    {
                        CompoundAction action = CreateCompoundInsertAction(cd);
                        // For a skipped new compound, its ion detail is skipped too. Because the
                        // compound isn't remembered, each of its later ion details tries the
                        // insert again and adds another skip.
                        if (action == null)
                        {
                            continue;//This compound was flagged to not be addded
                        }

                        newImportedCompounds.Add(cd);
                    }


                    //Create insert actions for [IonDetails, AcquisitionDetails, Spectrum, CompoundInAnalysis]
                    IonDetailsAction ida = CreateIonDetailsInsertAction(idd, this.importPrefsAcquisition.NewItemImportModeForNewCompound);
                    // Quantitation details are inserted only when the ion detail itself was
                    // inserted, since they hang off it.
                    if (ida != null)
                    {
                        if (hasQuantitationDetails)
                        {
                            //Create QuantitationDetail Inserts

                            QuantitationDetailsData qdd = FindQuantitationDetailsData(idd);
                            // An ion detail with no quantitation details in the set gets no
                            // quantitation insert.
                            if (qdd != null)
                            {
                                CreateQuantitationDetailsInsertAction(qdd);
                            }

                        }
                    }
                }
                else
                {
                    //This is a pre-existing compound.
                    //FIRST CHECK TO SEE IF THE DATA VALUES SHOULD BE UPDATED.
                    if (!compounds2Update.Contains(cd))
                    {
                        // The compound's own update is queued on its first ion detail only. Under
                        // IGNORE this still produces an update action carrying just CompoundID and
                        // Name.
                        CreateCompoundUpdateAction(cd, compoundID);
                        compounds2Update.Add(cd);
                    }

                    //SECOND ASSUMING THE DATA VALUES HAVE BEEN UPDATED (IF DESIRED) INVESTIGATE THE 
                    //REMAINING CHECK THE Ion and Acqusition details 
                    List<int> ionDetailIDs = null;
                    // If the target already has ion details for this compound, the imported one is
                    // matched against them. Otherwise it is new for an existing compound and uses
                    // that preference.
                    if (importTargetDatabaseMap.CompoundIDToIonDetailIDsMap.TryGetValue(compoundID, out ionDetailIDs))
                    {
                        if (!UpdateExistingIonAndQuantitationDetails(cd, idd, ionDetailIDs, hasQuantitationDetails))
                        {
                            // A failure here stops the whole data set, and the error has already
                            // been reported.
                            return false;
                        }
                    }
                    else
                    {
                        // Same insert path as for a new compound, but under the acquisition
                        // preference for new items of an existing compound.
                        IonDetailsAction ida = CreateIonDetailsInsertAction(idd, this.importPrefsAcquisition.NewItemImportModeForExistingCompound);
                        if (ida != null)
                        {
                            if (hasQuantitationDetails)
                            {
                                //Create QuantitationDetail Inserts

                                QuantitationDetailsData qdd = FindQuantitationDetailsData(idd);
                                if (qdd != null)
                                {
                                    CreateQuantitationDetailsInsertAction(qdd);
                                }

                            }
                        }
                    }
                }
            }

       
            return success;
        }

        /// <summary>
        /// UpdateExistingIonAndQuantitationDetails
        /// </summary>
        /// <param name="cd"></param>
        /// <param name="idd"></param>
        /// <param name="ionDetailsIDs"></param>
        /// <returns></returns>
        private bool UpdateExistingIonAndQuantitationDetails(CompoundData cd, IonDetailsData idd, List<int> ionDetailsIDs, bool hasQuantitationDetails)
        {
            // Finds the target ion detail with the same ion mode and type. No match means a new
            // ion detail for an existing compound, handled under the DIM new-item preference. A
            // match goes through CreateIonDetailsUpdateAction under the MIM preference.
            IonDetailsDataRow matchingIonDetailsRow = FindMatchingIonDetailsRow(idd, ionDetailsIDs);
            
            if (matchingIonDetailsRow == null)
            {
                //No match
                //In this case, we should ignore the importPrefsCompound.ExistingItemImportMode flag and just import the 
                //new ionDetails
                return AddNewIonDetailsAndNewQuantitationDetails(cd, idd, hasQuantitationDetails);
            }
            else
            {
                // The ion mode text and compound name are resolved up front for the error messages
                // below.
                string ionMode = ionModeHelper.GetIonMode(matchingIonDetailsRow.IonModeID);
                string compoundName = cd["Name"].ToString();
                // The UPDATE branch of the helper returns null when OkToUpdateIonDetails rejects
                // the traces, and that case ends in the error switch below.
                bool canCreateIonDetails = CreateIonDetailsUpdateAction(idd, matchingIonDetailsRow, cd) !=null;
                if(canCreateIonDetails)
                {
                    if (hasQuantitationDetails)
                    {
                        List<int> quantitationDetailsIDs = null;
                        // The matched ion detail already has target quantitation details. With a
                        // main method present, the imported quantitation details are inserted.
                        // Without one, the existing row is updated.
                        if (this.importTargetDatabaseMap.IonDetailIDToQuantitationDetailIDsMap.TryGetValue(matchingIonDetailsRow.IonDetailsID, out quantitationDetailsIDs))
                        {
                            if (mainMethod != null)
                            {
                                QuantitationDetailsData qdd = FindQuantitationDetailsData(idd);
                                if (qdd != null)
                                {
                                    CreateQuantitationDetailsInsertAction(qdd);
                                }
                            }
                            else
                            {
                                // Fails only when the set has no quantitation details for this ion
                                // detail. The error names the compound and the ion mode.
                                if (!UpdateExistingQuantitationDetails(cd, idd, matchingIonDetailsRow, quantitationDetailsIDs))
                                {
                                    StringBuilder builder = new StringBuilder();
                                    builder.AppendFormat(ResourceMgr.GetString("ErrorFailedToUpdateQuantitationDetails"),
                                                         Report.Format(compoundName), Report.Format(ionMode));
                                    Report.Output(Reporter.MODE.ERROR, builder);
                                    return false;
                                }
                            }
                        }
                        else //No matching quantitation details were found
                        {
                            // The matched ion detail has no target quantitation details, so the
                            // imported ones, if any, are inserted.
                            QuantitationDetailsData qdd = FindQuantitationDetailsData(idd);
                            if (qdd != null)
                            {
                                CreateQuantitationDetailsInsertAction(qdd);
                            }
                          
                        }

                        
                    }
                }
                else
                {
                    switch(this.importPrefsAcquisition.ExistingItemImportModeForExistingCompoundMIM)
                    {
                        case ImportPreferences.IMPORT_MODE_EXISTING_ITEM.OVERWRITE:
                        case ImportPreferences.IMPORT_MODE_EXISTING_ITEM.UPDATE:
                            StringBuilder builder = new StringBuilder();
                                builder.AppendFormat(ResourceMgr.GetString("ErrorFailedToUpdateIonDetails"),
                                                     Report.Format(compoundName), Report.Format(ionMode));
                            Report.Output(Reporter.MODE.ERROR, builder);
                            return false; //Should never hit this case.  Should have been handled when checking for equality.
                        case ImportPreferences.IMPORT_MODE_EXISTING_ITEM.IGNORE:
                            return true;
                    }
                }

               
            }

            return true;
        }

        private bool AddNewIonDetailsAndNewQuantitationDetails(CompoundData cd, IonDetailsData idd, bool hasQuantitationDetails)
        {
            // Uses the DIM new-item preference, distinct from the one used when the compound has
            // no target ion details at all. It returns true even when the ion detail is skipped.
            IonDetailsAction ida = CreateIonDetailsInsertAction(idd, this.importPrefsAcquisition.NewItemImportModeForExistingCompoundDIM);
            if (ida != null)
            {
                if (hasQuantitationDetails)
                {
                    //Create QuantitationDetail Inserts

                    QuantitationDetailsData qdd = FindQuantitationDetailsData(idd);
                    // An ion detail without quantitation details of its own gets no insert.
                    if (qdd != null)
                    {
                        CreateQuantitationDetailsInsertAction(qdd);
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// UpdateExistingQuantitationDetails
        /// </summary>
        /// <param name="cd"></param>
        /// <param name="idd"></param>
        /// <param name="matchingIonDetailsRow"></param>
        /// <param name="quantitationDetailsIDs"></param>
        /// <returns></returns>
        private bool UpdateExistingQuantitationDetails(CompoundData cd, IonDetailsData idd, IonDetailsDataRow matchingIonDetailsRow, List<int> quantitationDetailsIDs)
        {
            // The target quantitation row is looked up among the IDs known for the matched ion
            // detail and handed to the update helper together with the ion row.
            QuantitationDetailsData qdd = FindQuantitationDetailsData(idd);

            //There should always be quantitation details if control comes into this method
            if (qdd != null)
            {
                QuantitationDetailsDataRow quantitationDetailsRow = FindMatchingQuantitationDetailsRow(qdd, quantitationDetailsIDs);

                CreateQuantitationDetailsUpdateAction(qdd, matchingIonDetailsRow, quantitationDetailsRow);
                return true;
            }
            return false;
        }


        private QuantitationDetailsDataRow FindMatchingQuantitationDetailsRow(IonDetailsData idd, IonDetailsDataRow matchingIonDetailsRow)
        {
            List<int> quantitationDetailIDs;
            if (importTargetDatabaseMap.IonDetailIDToQuantitationDetailIDsMap.TryGetValue(matchingIonDetailsRow.IonDetailsID, out quantitationDetailIDs))
            {
                QuantitationDetailsData qdd = FindQuantitationDetailsData(idd);
                if (qdd != null)
                {
                    return FindMatchingQuantitationDetailsRow(qdd, quantitationDetailIDs);
                }
            }

            return null;
        }

        #region IonDetails
        /// <summary>
        /// Based on the desired behavior, determines what type of action should be created for
        /// </summary>
        /// <returns></returns>
        private IonDetailsAction CreateIonDetailsInsertAction(IonDetailsData idd, ImportPreferences.IMPORT_MODE_NEW_ITEM prefSwitch)
        {
            // ADD queues the ion detail insert and then, in this order, inserts for its traces, a
            // compounds-in-analysis link and, when the ion detail carries a SpectrumData, a
            // spectrum insert under the same preference. IGNORE counts one skipped ion detail and
            // queues nothing.
            switch (prefSwitch)
            {
                case ImportPreferences.IMPORT_MODE_NEW_ITEM.ADD:
                    IonDetailsAction ida = dbUpdater.ActionsFactory.CreateIonDetailsInsertAction(idd);
                    CreateAcquisitionDetailsInsertActions(idd);
                    CreateCompoundsInAnalysisInsertAction(idd);

                    // For imported spectra, SpectrumID holds the spectrum data object. Any other
                    // value, or none, means no spectrum insert.
                    object spectrumValue = idd.FindData("SpectrumID");
                    if (spectrumValue != null && spectrumValue is SpectrumData)
                    {
                        SpectrumData spd = spectrumValue as SpectrumData;
                        CreateSpectrumInsertAction(spd, prefSwitch);
                    }

                    return ida;
                case ImportPreferences.IMPORT_MODE_NEW_ITEM.IGNORE:
                    this.tallyManager.IonDetailsTally.Skipped++;
                    break;
            }

            return null;
        }

        /// <summary>
        /// CreateIonDetailsUpdateAction
        /// </summary>
        /// <returns></returns>
        private IonDetailsAction CreateIonDetailsUpdateAction(IonDetailsData idd, IonDetailsDataRow ionDetailsRow, CompoundData cd)
        {
            IonDetailsAction ida = null;


            // For a matched existing ion detail, builds the actions according to the MIM
            // preference. OVERWRITE replaces traces slot by slot and replaces the spectrum. UPDATE
            // first checks that the traces match and returns null if they don't. IGNORE keeps the
            // target row's values but can still rebuild the traces and add them.
            switch (this.importPrefsAcquisition.ExistingItemImportModeForExistingCompoundMIM)
            {
                case ImportPreferences.IMPORT_MODE_EXISTING_ITEM.OVERWRITE:
                    #region ConstructActionData

                    //Update Actions need to be created for acquisition details
                    List<AcquisitionDetailsAction> acquisitionDetailsActions = new List<AcquisitionDetailsAction>();
                    // The target row holds five trace IDs, and position i corresponds to import
                    // slot i + 1 (key AcquisitionDetails1 and so on). Example: with target IDs
                    // [21, 22, 0, 0, 0] and import traces in slots 1 and 3, slot 1 updates 21,
                    // slot 2 deletes 22, slot 3 is inserted because its target ID is 0, and slots
                    // 4 and 5 do nothing.
                    List<int> acquisitionDetailIDs = GetAcquisitionDetailIDs(ionDetailsRow);
                    for (int i = 0; i < acquisitionDetailIDs.Count; i++)
                    {
                        int acqID = i + 1;
                        string acqKey = GetAcquisitionDetailsKey(acqID);

                        AcquisitionDetailsData acqActionData = idd.FindData(acqKey) as AcquisitionDetailsData;
                        if (acqActionData == null)
                        {
                            //This could be a missing trace (MRM 1,  ... 4 traces) so 
                            //we need to make sure the we delete the corresponding ionData
                            //if it exists

                            if (acquisitionDetailIDs[i] > 0) //Make sure an ID was found for it
                            {
                                // The delete goes through CreateAcquisitionDetailsAction, which
                                // picks the MRM or SIR table from the row's Type.
                                acquisitionDetailsActions.Add(CreateAcquisitionDetailsAction(ionDetailsRow, acquisitionDetailIDs[i], null, ActionType.DELETE));
                            }
                        }
                        else
                        {
                            if (acquisitionDetailIDs[i] <= 0)
                            {
                                // Under OVERWRITE every imported trace counts as updated, whether
                                // it becomes an insert or an update.
                                idd[GetAcquisitionDetailsKey(acqID)] = acqActionData;
                                this.tallyManager.AcquisitionDetailsTally.Updated++;
                                acquisitionDetailsActions.Add(dbUpdater.ActionsFactory.CreateAcquisitionDetailsInsertAction(acqActionData));
                            }
                            else
                            {
                                acqActionData["AcquisitionDetailsID"] = acquisitionDetailIDs[i];
                                idd[GetAcquisitionDetailsKey(acqID)] = acqActionData;
                                this.tallyManager.AcquisitionDetailsTally.Updated++;
                                acquisitionDetailsActions.Add(dbUpdater.ActionsFactory.CreateAcquisitionDetailsUpdateAction(acqActionData));
                            }
                        }
                    }
                    // The key fields come from the target row so that the update addresses it, and
                    // blank fields are then filled before the update action is built.
                    idd["IonDetailsID"] = ionDetailsRow.IonDetailsID;
                    idd["CompoundID"] = ionDetailsRow.CompoundID;
                    idd["IonModeID"] = ionDetailsRow.IonModeID;
                    idd.PopulateBlankData();
                    ida = dbUpdater.ActionsFactory.CreateIonDetailsUpdateAction(idd);
                    #endregion ConstructActionData

                    //Create an Update Action for the spectrum
                    SpectrumDataRow spectrumRow = FindSpectrumDataRow(ionDetailsRow);
                    CreateSpectrumUpdateAction(spectrumRow, idd, cd);
                    //Create an Update Action for CompoundsInAnalysis
                    CreateCompoundsInAnalysisInsertAction(idd);
                    break;
                case ImportPreferences.IMPORT_MODE_EXISTING_ITEM.UPDATE:
                     #region ConstructActionData
                    //MakeSure its ok to update the idd
                    List<int> acquisitionDetailIDs2 = GetAcquisitionDetailIDs(ionDetailsRow);
                    // The trace map pairs each imported trace with a stored trace of equal masses,
                    // using -1 when there is none, and lists unmatched stored traces with null
                    // data.
                    List<ImportManager.AcquisitionDetailsDataMap> adMap = CreateAcquisitionDetailsMap(idd, ionDetailsRow, acquisitionDetailIDs2, false);
                    // A failed check returns null with its messages already reported, and nothing
                    // is queued for this ion detail in UPDATE mode.
                    if (!OkToUpdateIonDetails(adMap, ionDetailsRow, cd))
                    {
                        return null;
                    }
           
                    idd["IonDetailsID"] = ionDetailsRow.IonDetailsID;
                    idd["CompoundID"] = ionDetailsRow.CompoundID;
                    idd["IonModeID"] = ionDetailsRow.IonModeID;
                    idd.RemoveBlankData();
                    ida = dbUpdater.ActionsFactory.CreateIonDetailsUpdateAction(idd);

                    // Matched traces get updates and unmatched imported ones get inserts.
                    // Unmatched stored traces stay in place.
                    CreateAcquisitionDetailsUpdateActions(adMap, ionDetailsRow);
                    #endregion ConstructActionData

                    //Create an Update Action for the spectrum
                    SpectrumDataRow spectrumRow2 = FindSpectrumDataRow(ionDetailsRow);
                    CreateSpectrumUpdateAction(spectrumRow2, idd, cd);
                    //Create an Update Action for CompoundsInAnalysis
                    CreateCompoundsInAnalysisInsertAction(idd);
                    break;
                case ImportPreferences.IMPORT_MODE_EXISTING_ITEM.IGNORE:
                    {
                        #region ConstructActionData
                        List<int> acquisitionDetailIDs3 = GetAcquisitionDetailIDs(ionDetailsRow);
                        List<ImportManager.AcquisitionDetailsDataMap> adMap2 = CreateAcquisitionDetailsMap(idd, ionDetailsRow, acquisitionDetailIDs3, false);

                        // The failed check has already written its error and warnings, even though
                        // IGNORE carries on. The imported traces are then replaced by copies of
                        // the target's own traces, and the map is rebuilt from them.
                        if (!OkToUpdateIonDetails(adMap2, ionDetailsRow, cd))
                        {
                            ReConstructIonDetailsAndQuanIonDetails(idd, ionDetailsRow, cd, adMap2);
                            adMap2 = CreateAcquisitionDetailsMap(idd, ionDetailsRow, acquisitionDetailIDs3, false);
                        }
                        idd["IonDetailsID"] = ionDetailsRow.IonDetailsID;
                        idd["CompoundID"] = ionDetailsRow.CompoundID;
                        idd["IonModeID"] = ionDetailsRow.IonModeID;
                        // After this, only the three key fields remain in the ion detail data.
                        idd.RemoveAllData("IonDetailsID", "CompoundID", "IonModeID");
                        ida = dbUpdater.ActionsFactory.CreateIonDetailsUpdateAction(idd); //Use the IonDetail Action but all values are empty

                        //Incase matchingIonDetails was not called have to take care ofdecrementing IonDetailsTally and Incrementing AcquisitionDetailsTally
                        //InMatchingIonDetails will set the tallies
                        this.tallyManager.IonDetailsTally.Skipped++;
                        this.tallyManager.IonDetailsTally.Updated--;
                        UtilityClassLibrary.QPDebug.WriteLine("Skipping Iondetails [" + ionDetailsRow.ToString() + "] Compound[" + cd["Name"].ToString() + "] - Ignoring");

                      
                        // Under IGNORE, matched traces are stripped down to their ID and counted
                        // as skipped by CreateAcquisitionDetailsAction, and unmatched imported
                        // traces are only counted as skipped.
                        CreateAcquisitionDetailsUpdateActions(adMap2, ionDetailsRow);
                        //Create an Update Action for CompoundsInAnalysis
                        CreateCompoundsInAnalysisInsertAction(idd);
                        #endregion
                        break;
                    }
            }
            return ida;
        }

        /// <summary>
        /// Replaces the imported traces and quan-ion details of idd with copies built from the
        /// stored traces of ionDetailsRow. The old objects are also removed from the action-data
        /// lists so that they are not inserted later. The new quan-ion details all use a ratio of 0
        /// and are all used in the response; only the first non-null trace is marked Main.
        /// </summary>
        private void ReConstructIonDetailsAndQuanIonDetails(IonDetailsData idd, IonDetailsDataRow ionDetailsRow, CompoundData cd, List<AcquisitionDetailsDataMap> acquisitionDetailIDToAcquisitionDetailsDataMap)
        {
            QuantitationDetailsData qdd = FindQuantitationDetailsData(idd);

            ///Remove all of the current detail types
            for (int i = 1; i <= MSMethod.MAX_IONS; i++)
            {
                // Slots run from 1 to MSMethod.MAX_IONS. Each filled slot is taken out of idd, and
                // its trace is removed from the MRM or SIR list by the row's Type.
                AcquisitionDetailsData akd = GetAcquisitionDetailsData(idd, i);
                if (akd != null)
                {
                    string acqKey = GetAcquisitionDetailsKey(i);
                    idd.RemoveDataAt(acqKey);

                    akd.RemoveAllData("AcquistionDetailsID");
                    if (CompoundDatabase.IsMRM((CompoundDatabase.TransMode)ionDetailsRow.Type))
                    {
                        this.actionDataMgr.AcquisitionTablesActionData.MRMAcquisitionDetailsData.Remove(akd as MRMAcquisitionDetailsData);
                    }
                    else if (CompoundDatabase.IsSIR((CompoundDatabase.TransMode)ionDetailsRow.Type))
                    {
                        this.actionDataMgr.AcquisitionTablesActionData.SIRAcquisitionDetailsData.Remove(akd as SIRAcquisitionDetailsData);
                    }

                }
            }

            if (qdd != null)
            {
                //Remove of the current quanIonDetail types 
                for (int i = 1; i <= MSMethod.MAX_IONS; i++)
                {
                    QuanIonDetailsData qid = GetQuanIonDetailsData(qdd, i);
                    if (qid != null)
                    {

                        string quanIonKeyTemp = GetQuanIonDetailsKey(i);
                        qdd.RemoveDataAt(quanIonKeyTemp);

                        qid.RemoveAllData("QuanIonDetailsID");
                        this.actionDataMgr.QuantitationTablesActionData.QuanIonDetailsData.Remove(qid);
                    }
                }
            }

            // The rebuilt traces are written into idd slot by slot, with null for target positions
            // that have no trace. Example: target trace IDs [11, 0, 13, 0, 0] give idd slots 1 =
            // copy of 11, 2 = null and 3 = copy of 13, and quan-ion slots 1 (Main, from 11) and 2
            // (from 13). The quan-ion numbering closes the gap because i only advances for
            // non-null traces.
            List<AcquisitionDetailsData> newADetailsData = CreateAcquisitionDetailsDatas(idd, ionDetailsRow);
            if (qdd != null)
            {
                int i = 1;
                foreach (AcquisitionDetailsData add in newADetailsData)
                {
                    if (add != null)
                    {
                        // Only the first rebuilt quan-ion detail is Main; all are used in the
                        // response.
                        bool isMain = (i == 1) ? true : false;
                        QuanIonDetailsData qid = CreateQuanIonDetailsData(isMain, 0.0f, true, add);
                        qid["AcquisitionDetailsID"] = add;
                        string quanIonKeyTemp = GetQuanIonDetailsKey(i++);
                        qdd[quanIonKeyTemp] = qid;
                    }
                }
            }
        }

        /// <summary>
        /// Produces one entry per target trace position, in order. Positions with an ID of 0 or
        /// below give null entries, because GetAcquisitionDetails returns null for them and
        /// CreateAcquisitionDetailsData passes that on.
        /// </summary>
        private List<AcquisitionDetailsData> CreateAcquisitionDetailsDatas(IonDetailsData idd, IonDetailsDataRow ionDetailsRow)
        {
            List<AcquisitionDetailsData> acqDetails = new List<AcquisitionDetailsData>();
            List<int> acquisitionDetailIDs = GetAcquisitionDetailIDs(ionDetailsRow);
            for (int i = 0; i < acquisitionDetailIDs.Count; i++)
            {
                AcquisitionDetailsBaseDataRow acqData = GetAcquisitionDetails(ionDetailsRow, acquisitionDetailIDs[i]);
                AcquisitionDetailsData acdd = CreateAcquisitionDetailsData(ionDetailsRow, acqData);
                acqDetails.Add(acdd);
                string key = GetAcquisitionDetailsKey(i + 1);
                idd[key] = acdd;
            }

            return acqDetails;
        }

        private AcquisitionDetailsData CreateAcquisitionDetailsData(IonDetailsDataRow ionDetailsRow, AcquisitionDetailsBaseDataRow acqData)
        {
            AcquisitionDetailsData acqActionData = null;
            if (acqData != null)
            {

                // MRM copies keep the parent mass, product mass, CV and CE. SIR copies keep the
                // product mass as their Mass, plus the CV. A Type that is neither gives null.
                if (CompoundDatabase.IsMRM((CompoundDatabase.TransMode)ionDetailsRow.Type))
                {
                    acqActionData = CreateMRMAcquistionDetailsData(acqData.AcquisitionDetails_ParentMass,
                                                                         acqData.AcquisitionDetails_ProductMass,
                                                                         acqData.AcquisitionDetails_CV,
                                                                         acqData.AcquisitionDetails_CE);
                }
                else if (CompoundDatabase.IsSIR((CompoundDatabase.TransMode)ionDetailsRow.Type))
                {
                    acqActionData = CreateSIRAcquistionDetailsData(acqData.AcquisitionDetails_ProductMass,
                                                               acqData.AcquisitionDetails_CV);
                }
            }

            return acqActionData;
        }

        /// <summary>
        /// Fills a new MRM trace item from the action-data factory with the four given values.
        /// </summary>
        private MRMAcquisitionDetailsData CreateMRMAcquistionDetailsData(float parentMass, float productMass, int CV, int CE)
        {
            MRMAcquisitionDetailsData akd = actionDataMgr.ActionsDataFactory.CreateMRMAcquisitionDetailsActionData();
            akd["ParentMass"] = parentMass;
            akd["ProductMass"] = productMass;
            akd["CV"] = CV;
            akd["CE"] = CE;
            return akd;
        }

        /// <summary>
        /// Fills a new SIR trace item from the factory with its mass and CV.
        /// </summary>
        private SIRAcquisitionDetailsData CreateSIRAcquistionDetailsData(float mass, int CV)
        {
            SIRAcquisitionDetailsData akd = actionDataMgr.ActionsDataFactory.CreateSIRAcquisitionDetailsActionData();
            akd["Mass"] = mass;
            akd["CV"] = CV;
            
            return akd;
        }

        /// <summary>
        /// The new quan-ion detail refers to its trace through the data object, not through an ID.
        /// </summary>
        private QuanIonDetailsData CreateQuanIonDetailsData(bool isMainIon, float ratio, bool useInResponse, AcquisitionDetailsData add)
        {
            QuanIonDetailsData qid = actionDataMgr.ActionsDataFactory.CreateQuanIonDetailsActionData();
            qid["Main"] = isMainIon;
            qid["Ratio"] = ratio;
            qid["UseInResponse"] = useInResponse;
            qid["AcquisitionDetailsID"] = add;
            return qid;
        }

        /// <summary>
        /// Create a spectrum insert action
        /// </summary>
        /// <param name="idd"></param>
        private List<SpectrumAction> CreateSpectrumUpdateAction(SpectrumDataRow spectrumRow, IonDetailsData idd, CompoundData cd)
        {
            // Returns at most two actions: a delete of the stored spectrum if the row has one,
            // then an insert of the imported spectrum if idd carries one. The insert entry is null
            // when the preference skips it.
            List<SpectrumAction> spectrumActions = new List<SpectrumAction>();
            if (spectrumRow != null)
            {
                SpectrumData spd2 = actionDataMgr.ActionsDataFactory.CreateSpectrumActionData();
                // The delete takes its SpectrumID from the target row, and the newly created data
                // item supplies nothing to it.
                spectrumActions.Add(CreateSpectrumDeleteAction(spd2, spectrumRow));
            }

            object spectrumValue = idd.FindData("SpectrumID");
            if (spectrumValue != null && spectrumValue is SpectrumData)
            {
                SpectrumData spd = spectrumValue as SpectrumData;
                spectrumActions.Add(CreateSpectrumInsertAction(spd, this.importPrefsAcquisition.NewItemImportModeForExistingCompound));
            }

            return spectrumActions;
        }

        private SpectrumAction CreateSpectrumInsertAction(SpectrumData spd, ImportPreferences.IMPORT_MODE_NEW_ITEM prefSwitch)
        {
            // ADD queues the spectrum insert. IGNORE counts a skipped spectrum and returns null.
            switch (prefSwitch)
            {
                case ImportPreferences.IMPORT_MODE_NEW_ITEM.ADD:
                     return dbUpdater.ActionsFactory.CreateSpectrumInsertAction(spd);
                case ImportPreferences.IMPORT_MODE_NEW_ITEM.IGNORE:
                    this.tallyManager.SpectrumTally.Skipped++;
                    break;
            }
            return null;
        }

        private SpectrumAction CreateSpectrumDeleteAction(SpectrumData spd, SpectrumDataRow spectrumDataRow)
        {
            return CreateSpectrumAction(spd, spectrumDataRow, ActionType.DELETE);
        }

        /// <summary>
        /// DELETE needs no data. UPDATE needs spd and otherwise returns null. Either action takes
        /// its SpectrumID from the target row, so spectrumDataRow has to be non-null whenever an
        /// action is built.
        /// </summary>
        private SpectrumAction CreateSpectrumAction(SpectrumData spd, SpectrumDataRow spectrumDataRow, ActionType actionType)
        {
            SpectrumAction sa = null;

            switch (actionType)
            {
                case ActionType.DELETE:
                     sa = dbUpdater.ActionsFactory.CreateSpectrumDeleteAction();
                    break;

                case ActionType.UPDATE:
                    if (spd != null)
                    {
                        sa = dbUpdater.ActionsFactory.CreateSpectrumUpdateAction(spd);
                    }
                    break;
            }

            if (sa != null)
            {
                sa.Data["SpectrumID"] = spectrumDataRow.SpectrumID;
            }

            return sa;
        }




        /// <summary>
        /// Create a compounds in analysis insert action
        /// </summary>
        /// <param name="idd"></param>
        private CompoundsInAnalysisAction CreateCompoundsInAnalysisInsertAction(IonDetailsData idd)
        {
            CompoundsInAnalysisAction cia = null;
            // A link is made only when the import has a main analysis and the ion detail has
            // quantitation details. It holds the analysis action and the ion detail data object
            // rather than IDs. Both new and matched existing ion details call this, so an existing
            // ion detail gets a new link each time it is imported.
            if (this.mainAnalysis != null)
            {
                QuantitationDetailsData qdd = FindQuantitationDetailsData(idd);
                if (qdd != null)
                {
                    cia = dbUpdater.ActionsFactory.CreateCompoundsInAnalysisInsertAction();
                    cia.Data["AnalysisID"] = mainAnalysis;
                    cia.Data["IonDetailsID"] = idd;
                }
            }
            return cia;
        }

       



        /// <summary>
        /// Create an acquisition insert action
        /// </summary>
        /// <param name="idd"></param>
        private List<AcquisitionDetailsAction> CreateAcquisitionDetailsInsertActions(IonDetailsData idd)
        {
            // Scans slots 1 to MAX_IONS and queues an insert for every filled slot, whatever the
            // preference. The MIM preference only changes the tally and, for UPDATE, strips blank
            // fields first. Empty slots are skipped, not compacted.
            List<AcquisitionDetailsAction> acquisitionDetailsActions = new List<AcquisitionDetailsAction>();
            for (int i = 1; i <= MSMethod.MAX_IONS; i++)
            {
                AcquisitionDetailsData adrow = GetAcquisitionDetailsData(idd, i);
                if (adrow != null)
                {
                    switch (this.importPrefsAcquisition.ExistingItemImportModeForExistingCompoundMIM)
                    {
                        case ImportPreferences.IMPORT_MODE_EXISTING_ITEM.OVERWRITE:
                            idd[GetAcquisitionDetailsKey(i)] = adrow;
                            this.tallyManager.AcquisitionDetailsTally.Updated++;
                            break;
                        case ImportPreferences.IMPORT_MODE_EXISTING_ITEM.UPDATE:
                            idd[GetAcquisitionDetailsKey(i)] = adrow;
                            this.tallyManager.AcquisitionDetailsTally.Updated++;
                            adrow.RemoveBlankData();
                            break;
                        case ImportPreferences.IMPORT_MODE_EXISTING_ITEM.IGNORE:
                            // IGNORE counts the trace as added, since it is still inserted.
                            this.tallyManager.AcquisitionDetailsTally.Added++;
                            break;
                    }

                    acquisitionDetailsActions.Add(dbUpdater.ActionsFactory.CreateAcquisitionDetailsInsertAction(adrow));
                }
            }

            return acquisitionDetailsActions;
        }

        private List<AcquisitionDetailsAction> CreateAcquisitionDetailsDeleteActions(IonDetailsDataRow ionDetailsRow)
        {
            List<AcquisitionDetailsAction> acquisitionDetailsActions = new List<AcquisitionDetailsAction>();
            List<int> acquisitionDetailIDs = GetAcquisitionDetailIDs(ionDetailsRow);
            for (int i = 0; i < acquisitionDetailIDs.Count; i++)
            {
                acquisitionDetailsActions.Add(CreateAcquisitionDetailsAction(ionDetailsRow, acquisitionDetailIDs[i], null, ActionType.DELETE));
            }

            return acquisitionDetailsActions;
        }

        /// <summary>
        /// Works through the output of CreateAcquisitionDetailsMap. Entries with data and a target
        /// ID become updates. Entries with data and ID -1 become inserts under UPDATE, skips under
        /// IGNORE and nothing under OVERWRITE. Target-only entries, which have null data, are left
        /// alone.
        /// </summary>
        private List<AcquisitionDetailsAction> CreateAcquisitionDetailsUpdateActions(List<AcquisitionDetailsDataMap> acquisitionDetailIDToAcquisitionDetailsDataMap, IonDetailsDataRow ionDetailsRow)
        {
            List<AcquisitionDetailsAction> acquisitionDetailsActions = new List<AcquisitionDetailsAction>();
            foreach (AcquisitionDetailsDataMap acqDataMapItem in acquisitionDetailIDToAcquisitionDetailsDataMap)
            {
                if (acqDataMapItem.AquiDetailsData != null)
                {
                    if (acqDataMapItem.AcquisitionDetailsID != -1)
                    {
                        acquisitionDetailsActions.Add(CreateAcquisitionDetailsAction(ionDetailsRow, acqDataMapItem.AcquisitionDetailsID, acqDataMapItem.AquiDetailsData, ActionType.UPDATE));
                    }
                    else if (acqDataMapItem.AcquisitionDetailsID == -1)
                    {
                        switch (this.importPrefsAcquisition.ExistingItemImportModeForExistingCompoundMIM)
                        {
                            case ImportPreferences.IMPORT_MODE_EXISTING_ITEM.UPDATE:
                                acquisitionDetailsActions.Add(dbUpdater.ActionsFactory.CreateAcquisitionDetailsInsertAction(acqDataMapItem.AquiDetailsData));
                                break;
                            case ImportPreferences.IMPORT_MODE_EXISTING_ITEM.IGNORE:
                                //Most likely the matching algorithm has failed unless there are more than the max allowed number of ions - ( MSMethod.IONS)
                                this.tallyManager.AcquisitionDetailsTally.Skipped++;
                                break;
                        }
                    }
                }
            }

            return acquisitionDetailsActions;
        }

        /// <summary>
        /// IDs of 0 or below build nothing and return null. Under IGNORE, the action's data is
        /// stripped down to the ID and one count moves from Updated to Skipped. In every mode, the
        /// action's AcquisitionDetailsID is then set from the target.
        /// </summary>
        private AcquisitionDetailsAction CreateAcquisitionDetailsAction(IonDetailsDataRow ionDetailsRow, int acquisitionDetailsID, AcquisitionDetailsData add, ActionType actionType)
        {
            AcquisitionDetailsAction acqAction = null;
            if (acquisitionDetailsID > 0)
            {
                if (CompoundDatabase.IsMRM((CompoundDatabase.TransMode)ionDetailsRow.Type))
                {
                    acqAction = CreateMRMAcquisitionDetailsAction(ionDetailsRow, add, actionType);
                }
                else if (CompoundDatabase.IsSIR((CompoundDatabase.TransMode)ionDetailsRow.Type))
                {
                    acqAction = CreateSIRAcquisitionDetailsAction(ionDetailsRow, add, actionType);
                }

                if (acqAction != null)
                {

                    if (this.importPrefsAcquisition.ExistingItemImportModeForExistingCompoundMIM == ImportPreferences.IMPORT_MODE_EXISTING_ITEM.IGNORE)
                    {
                        acqAction.Data.RemoveAllData("AcquisitionDetailsID");
                        this.tallyManager.AcquisitionDetailsTally.Updated--;
                        this.tallyManager.AcquisitionDetailsTally.Skipped++;
                    }

                    acqAction.Data["AcquisitionDetailsID"] = acquisitionDetailsID;
                }
            }
            return acqAction;
        }

        /// <summary>
        /// DELETE needs no data. UPDATE needs data, casts it to MRM data and counts one updated
        /// trace. Any other case returns null.
        /// </summary>
        private MRMAcquisitionDetailsAction CreateMRMAcquisitionDetailsAction(IonDetailsDataRow ionDetailsRow, AcquisitionDetailsData add, ActionType actionType)
        {
            MRMAcquisitionDetailsAction maa = null;

            switch (actionType)
            {
               
                case ActionType.DELETE:
                    maa = dbUpdater.ActionsFactory.CreateMRMAcquisitionDetailsDeleteAction();
                    break;
                case ActionType.UPDATE:
                    if (add != null)
                    {
                        maa = dbUpdater.ActionsFactory.CreateMRMAcquisitionDetailsUpdateAction(add as MRMAcquisitionDetailsData);
                        this.tallyManager.AcquisitionDetailsTally.Updated++;
                    }
                    break;
            }
            return maa;
        }

        /// <summary>
        /// SIR counterpart of the MRM helper, following the same rules.
        /// </summary>
        private SIRAcquisitionDetailsAction CreateSIRAcquisitionDetailsAction(IonDetailsDataRow ionDetailsRow, AcquisitionDetailsData add, ActionType actionType)
        {
            SIRAcquisitionDetailsAction saa = null;

            switch (actionType)
            {

                case ActionType.DELETE:
                    saa = dbUpdater.ActionsFactory.CreateSIRAcquisitionDetailsDeleteAction();
                    break;
                case ActionType.UPDATE:
                    if (add != null)
                    {
                        saa = dbUpdater.ActionsFactory.CreateSIRAcquisitionDetailsUpdateAction(add as SIRAcquisitionDetailsData);
                        this.tallyManager.AcquisitionDetailsTally.Updated++;
                    }
                    break;
            }
            return saa;
        }

        /// <summary>
        /// Returns the trace stored under slot index of idd, or null when the slot is empty or
        /// holds something else. Indexes above MAX_IONS return null, and indexes below 1 throw from
        /// GetAcquisitionDetailsKey.
        /// </summary>
        private AcquisitionDetailsData GetAcquisitionDetailsData(IonDetailsData idd, int index)
        {
            if (index <= MSMethod.MAX_IONS)
            {
                string key = GetAcquisitionDetailsKey(index);
                return idd.FindData(key) as AcquisitionDetailsData;
            }

            return null;
        }
        #endregion 
        #region QuantitationDetails
        private QuantitationDetailsAction CreateQuantitationDetailsInsertAction(QuantitationDetailsData qdd)
        {
            // ADD queues the quantitation details insert together with inserts for its quan-ion
            // details. IGNORE counts one skip and queues neither.
            switch (importPrefsQuantitation.NewItemImportMode)
            {
                case ImportPreferences.IMPORT_MODE_NEW_ITEM.ADD:
                    QuantitationDetailsAction qda = dbUpdater.ActionsFactory.CreateQuantitationDetailsInsertAction(qdd);
                    CreateQuanIonDetailsInsertActions(qdd);
                   return qda;
                case ImportPreferences.IMPORT_MODE_NEW_ITEM.IGNORE:
                    this.tallyManager.QuantitationDetailsTally.Skipped++;
                    break;
            }

            return null;
        }

        /// <summary>
        /// For an existing quantitation row, OVERWRITE deletes every stored quan-ion detail and
        /// inserts the imported ones before updating the row. UPDATE matches imported quan-ion
        /// details to stored ones by their traces, updating the matches and inserting the rest.
        /// IGNORE counts a skip and returns null.
        /// </summary>
        private QuantitationDetailsAction CreateQuantitationDetailsUpdateAction(QuantitationDetailsData qdd, IonDetailsDataRow ionDetailsRow, QuantitationDetailsDataRow quantitationDetailsRow)
        {
            QuantitationDetailsAction qda = null;
            switch (this.importPrefsQuantitation.ExistingItemImportMode)
            {
                case ImportPreferences.IMPORT_MODE_EXISTING_ITEM.OVERWRITE:
                    // The deletes are queued before the inserts.
                    CreateQuanIonDetailsDeleteActions(quantitationDetailsRow);
                    CreateQuanIonDetailsInsertActions(qdd);
                    qdd["QuantitationDetailsID"] = quantitationDetailsRow.QuantitationDetails_ID;
                    qdd.PopulateBlankData();
                    qda = dbUpdater.ActionsFactory.CreateQuantitationDetailsUpdateAction(qdd);
                    break;
                case ImportPreferences.IMPORT_MODE_EXISTING_ITEM.UPDATE:
                    List<int> quanIonDetailIDs = GetQuanIonDetailIDs(quantitationDetailsRow);
                    List<ImportManager.QuanIonDetailsDataMap> quanIonDetailIDToQuanIonDetailsDataMap = CreateQuanIonDetailsMap(qdd, quantitationDetailsRow, ionDetailsRow, ref quanIonDetailIDs);

                    qdd["QuantitationDetailsID"] = quantitationDetailsRow.QuantitationDetails_ID;
                    qdd.RemoveBlankData();
                    qda = dbUpdater.ActionsFactory.CreateQuantitationDetailsUpdateAction(qdd);
                    CreateQuantitationDetailsUpdateActions(quanIonDetailIDToQuanIonDetailsDataMap, quantitationDetailsRow);
                    break;
                case ImportPreferences.IMPORT_MODE_EXISTING_ITEM.IGNORE:
                    this.tallyManager.QuantitationDetailsTally.Skipped++;
                    break;
            }
            return qda;
        }

        /// <summary>
        /// Every filled quan-ion slot is inserted. As with acquisition details, the existing-item
        /// preference only affects tallies and blank-field handling.
        /// </summary>
        private List<QuanIonDetailsAction> CreateQuanIonDetailsInsertActions(QuantitationDetailsData qdd)
        {
            List<QuanIonDetailsAction> quanIonDetailsActions = new List<QuanIonDetailsAction>();
            for (int i = 1; i <= MSMethod.MAX_IONS; i++)
            {
                QuanIonDetailsData qidActionData = GetQuanIonDetailsData(qdd, i);
                if (qidActionData != null)
                {
                    switch (this.importPrefsQuantitation.ExistingItemImportMode)
                    {
                        case ImportPreferences.IMPORT_MODE_EXISTING_ITEM.OVERWRITE:
                            qdd[GetQuanIonDetailsKey(i)] = qidActionData;
                            break;
                        case ImportPreferences.IMPORT_MODE_EXISTING_ITEM.UPDATE:
                            qdd[GetQuanIonDetailsKey(i)] = qidActionData;
                            qidActionData.RemoveBlankData();
                            break;
                        case ImportPreferences.IMPORT_MODE_EXISTING_ITEM.IGNORE:
                            this.tallyManager.QuanIonDetailsTally.Skipped++;
                            break;
                    }

                    quanIonDetailsActions.Add(dbUpdater.ActionsFactory.CreateQuanIonDetailsInsertAction(qidActionData));
                }

            }

            return quanIonDetailsActions;
        }

        private QuanIonDetailsData GetQuanIonDetailsData(QuantitationDetailsData qdd, int index)
        {
            if (index <= MSMethod.MAX_IONS)
            {
                string key = GetQuanIonDetailsKey(index);
                return qdd.FindData(key) as QuanIonDetailsData;
            }

            return null;
        }
       
        /// <summary>
        /// One delete is queued for each stored slot with an ID above 0. Slots at 0 or below
        /// produce null entries in the list.
        /// </summary>
        private List<QuanIonDetailsAction> CreateQuanIonDetailsDeleteActions(QuantitationDetailsDataRow quantitationDetailsRow)
        {
            List<QuanIonDetailsAction> quanIonDetailsActions = new List<QuanIonDetailsAction>();
            List<int> quanIonDetailIDs = GetQuanIonDetailIDs(quantitationDetailsRow);
            for (int i = 0; i < quanIonDetailIDs.Count; i++)
            {
                quanIonDetailsActions.Add(CreateQuanIonDetailsAction(quantitationDetailsRow, quanIonDetailIDs[i], null, ActionType.DELETE));
            }

            return quanIonDetailsActions;
        }

        /// <summary>
        /// Matched imported quan-ion details are updated and unmatched ones inserted. Target-only
        /// entries with null data are left untouched.
        /// </summary>
        private List<QuanIonDetailsAction> CreateQuantitationDetailsUpdateActions(List<ImportManager.QuanIonDetailsDataMap> quanIonDetailIDToQuanIonDetailsDataMap, QuantitationDetailsDataRow quantitationDetailsRow)
        {
            List<QuanIonDetailsAction> quanIonDetailsActions = new List<QuanIonDetailsAction>();
            foreach (QuanIonDetailsDataMap qidDataMapItem in quanIonDetailIDToQuanIonDetailsDataMap)
            {
                if (qidDataMapItem.QuanIonDetailsID != -1 && qidDataMapItem.QuanIonDetailsData != null)
                {
                    quanIonDetailsActions.Add(CreateQuanIonDetailsAction(quantitationDetailsRow, qidDataMapItem.QuanIonDetailsID, qidDataMapItem.QuanIonDetailsData, ActionType.UPDATE));
                }
                else if (qidDataMapItem.QuanIonDetailsID == -1 && qidDataMapItem.QuanIonDetailsData != null)
                {
                    quanIonDetailsActions.Add(dbUpdater.ActionsFactory.CreateQuanIonDetailsInsertAction(qidDataMapItem.QuanIonDetailsData));
                }
            }

            return quanIonDetailsActions;
        }

        /// <summary>
        /// IDs of 0 or below give null. DELETE needs no data, and UPDATE needs qid. The built
        /// action takes its QuanIonDetailsID from the stored ID.
        /// </summary>
        private QuanIonDetailsAction CreateQuanIonDetailsAction(QuantitationDetailsDataRow quantitationDetailsRow, int quanIonDetailsID, QuanIonDetailsData qid, ActionType actionType)
        {
            QuanIonDetailsAction qidAction = null;
            if (quanIonDetailsID > 0)
            {
                switch (actionType)
                {
                    case ActionType.DELETE:
                        qidAction = dbUpdater.ActionsFactory.CreateQuanIonDetailsDeleteAction();
                        break;
                    case ActionType.UPDATE:
                        if (qid != null)
                        {
                            qidAction = dbUpdater.ActionsFactory.CreateQuanIonDetailsUpdateAction(qid);
                        }
                        break;
                }

                if (qidAction != null)
                {
                    qidAction.Data["QuanIonDetailsID"] = quanIonDetailsID;
                }
            }

            return qidAction;
        }
        /// <summary>
        /// Returns the quan ion detail IDs of a quantitation details row
        /// </summary>
        /// <param name="quantitationDetailsRow"></param>
        /// <returns></returns>
        private List<int> GetQuanIonDetailIDs(QuantitationDetailsDataRow quantitationDetailsRow)
        {
            // Always five IDs, in slot order. Later code treats IDs of 0 or below as empty slots.
            List<int> quanIonDetailIDs = new List<int>();

            quanIonDetailIDs.Add(quantitationDetailsRow.QuanIonDetails_ID1);
            quanIonDetailIDs.Add(quantitationDetailsRow.QuanIonDetails_ID2);
            quanIonDetailIDs.Add(quantitationDetailsRow.QuanIonDetails_ID3);
            quanIonDetailIDs.Add(quantitationDetailsRow.QuanIonDetails_ID4);
            quanIonDetailIDs.Add(quantitationDetailsRow.QuanIonDetails_ID5);

            return quanIonDetailIDs;
        }

        /// <summary>
        /// Each imported quan-ion detail is paired with the first remaining stored one whose trace
        /// matches, and that ID is removed from quanIonDetailIDs so it can't be paired twice.
        /// Unmatched imports get -1, and leftover stored IDs above 0 are appended with null data.
        /// The caller's list is changed in place through ref. Example: stored [31, 32, 0, 0, 0],
        /// with slot 1 matching 32 and slot 2 matching nothing, gives [(32, q1), (-1, q2), (31,
        /// null)].
        /// </summary>
        private List<ImportManager.QuanIonDetailsDataMap> CreateQuanIonDetailsMap(QuantitationDetailsData qdd, QuantitationDetailsDataRow quantitationDetailsRow, IonDetailsDataRow ionDetailsRow, ref List<int> quanIonDetailIDs)
        {
            //This table holds the mapping between quantionDetails in the target db and the quantionDetails in the source db
            //This is used strictly for update
            List<ImportManager.QuanIonDetailsDataMap> quanIonDetailIDToQuanIonDetailsDataMap = new List<QuanIonDetailsDataMap>();
            for (int i = 1; i <= MSMethod.MAX_IONS; i++)
            {
                QuanIonDetailsData qid = GetQuanIonDetailsData(qdd, i);
                if (qid != null)
                {
                    int quanIonDetailsID = FindMatchingTrace(qid, quantitationDetailsRow, ionDetailsRow, quanIonDetailIDs);
                    if (quanIonDetailsID != -1)
                    {
                        quanIonDetailIDs.Remove(quanIonDetailsID);

                    }
                    quanIonDetailIDToQuanIonDetailsDataMap.Add(new QuanIonDetailsDataMap(quanIonDetailsID, qid));
                }
            }

            //Take care of any missing quanIonDetailsID - for simplicity sake making the QuanIonDetailsData NULL - wont hit the update portion
            //since its -1.
            if (quanIonDetailIDs.Count > 0)
            {
                foreach (int quanIonDetailsID in quanIonDetailIDs)
                {
                    if (quanIonDetailsID > 0)
                    {
                        quanIonDetailIDToQuanIonDetailsDataMap.Add(new QuanIonDetailsDataMap(quanIonDetailsID, null));
                    }
                }
            }

            return quanIonDetailIDToQuanIonDetailsDataMap;
        }

        private int FindMatchingTrace(QuanIonDetailsData qid, QuantitationDetailsDataRow quantitationDetailsRow,
                                      IonDetailsDataRow ionDetailsRow, List<int> quanIonDetailIDs)
        {
            // Returns the first stored quan-ion detail ID, in list order, whose trace matches, or
            // -1.
            for (int i = 0; i < quanIonDetailIDs.Count; i++)
            {
                QuanIonDetailsDataRow quanIonDetails = GetQuanIonDetails(quanIonDetailIDs[i]);
                int id = DoTracesMatch(qid, quanIonDetails, ionDetailsRow);
                if (id != -1)
                {
                    return id;
                }
            }

            return -1;
        }

        /// <summary>
        /// A stored quan-ion detail matches when the trace its row points to has the same masses as
        /// the trace that qid holds under AcquisitionDetailsID. The quan-ion detail's own values
        /// are not compared.
        /// </summary>
        private int DoTracesMatch(QuanIonDetailsData qid, QuanIonDetailsDataRow quanIonDetails, IonDetailsDataRow ionDetailsRow)
        {
            if (quanIonDetails != null)
            {
                AcquisitionDetailsBaseDataRow acqDetails = GetAcquisitionDetails(ionDetailsRow, quanIonDetails.AcquisitionDetailsID);

                AcquisitionDetailsData aData = null;
                if (qid.ContainsKey("AcquisitionDetailsID"))
                {
                    aData = qid.FindData("AcquisitionDetailsID") as AcquisitionDetailsData;
                    int id = DoTracesMatch(aData, acqDetails);
                    if (id > 0)
                    {
                        return quanIonDetails.QuanIonDetailsID;
                    }

                }
            }

            return -1;
        }

        private QuanIonDetailsDataRow GetQuanIonDetails(int quanIonDetailsID)
        {
            QuanIonDetailsDataRow quanIonDetailsRow = null;
            // IDs of 0 or below return null, which DoTracesMatch treats as no match.
            if (quanIonDetailsID > 0)
            {
                quanIonDetailsRow = this.importTargetDatabaseMap.DSHolder.QuanIonDetailsDS.GetRow(quanIonDetailsID) as QuanIonDetailsDataRow;
            }

            return quanIonDetailsRow;
        }
        #endregion
        #endregion

        #endregion
     
        #region CompoundType
        /// <summary>
        /// Create an update action for compoundtype
        /// </summary>
        /// <param name="ctd"></param>
        /// <param name="compoundTypeID"></param>
        /// <returns></returns>
        private CompoundTypeAction CreateCompoundTypeUpdateAction(CompoundTypeData ctd, int compoundTypeID)
        {
            CompoundTypeAction cta = null;
            // Compound-type updates follow the quantitation preference and stamp CompoundTypeID
            // before the action is built.
            switch (this.importPrefsQuantitation.ExistingItemImportMode)
            {
                case ImportPreferences.IMPORT_MODE_EXISTING_ITEM.OVERWRITE:
                    ctd["CompoundTypeID"] = compoundTypeID;
                    ctd.PopulateBlankData();
                    cta = dbUpdater.ActionsFactory.CreateCompoundTypeUpdateAction(ctd);
                    break;
                case ImportPreferences.IMPORT_MODE_EXISTING_ITEM.UPDATE:
                    ctd["CompoundTypeID"] = compoundTypeID;
                    ctd.RemoveBlankData();
                    cta = dbUpdater.ActionsFactory.CreateCompoundTypeUpdateAction(ctd);
                    break;
                case ImportPreferences.IMPORT_MODE_EXISTING_ITEM.IGNORE:
                    this.tallyManager.CompoundTypeTally.Skipped++;

                    break;
            }

            return cta;
        }
        #endregion Group

        #region Analysis
        private AnalysisAction CreateAnalysisUpdateAction(AnalysisData ad, int analysisID)
        {
            AnalysisAction aa = null;
            // Analysis updates follow the analysis preference. Under IGNORE the null result lets
            // another analysis become main.
            switch (this.importPrefsAnalysis.ExistingItemImportMode)
            {
                case ImportPreferences.IMPORT_MODE_EXISTING_ITEM.OVERWRITE:
                    ad["AnalysisID"] = analysisID;
                    ad.PopulateBlankData();
                    aa = dbUpdater.ActionsFactory.CreateAnalysisUpdateAction(ad);
                    break;
                case ImportPreferences.IMPORT_MODE_EXISTING_ITEM.UPDATE:
                    ad["AnalysisID"] = analysisID;
                    ad.RemoveBlankData();
                    aa = dbUpdater.ActionsFactory.CreateAnalysisUpdateAction(ad);
                    break;
                case ImportPreferences.IMPORT_MODE_EXISTING_ITEM.IGNORE:
                    this.tallyManager.AnalysisTally.Skipped++;

                    break;
            }
           return aa;
        }
        #endregion Analysis

        #region Method
        private MethodAction CreateMethodUpdateAction(MethodData md, int methodID)
        {
            MethodAction ma = null;
            // Method updates follow the chromatography preference and stamp MethodID.
            switch (this.importPrefsChromatography.ExistingItemImportMode)
            {
                case ImportPreferences.IMPORT_MODE_EXISTING_ITEM.OVERWRITE:
                    md["MethodID"] = methodID;
                    md.PopulateBlankData();
                    ma = dbUpdater.ActionsFactory.CreateMethodUpdateAction(md);
                    break;
                case ImportPreferences.IMPORT_MODE_EXISTING_ITEM.UPDATE:
                    md["MethodID"] = methodID;
                    md.RemoveBlankData();
                    ma = dbUpdater.ActionsFactory.CreateMethodUpdateAction(md);
                    break;
                case ImportPreferences.IMPORT_MODE_EXISTING_ITEM.IGNORE:
                    this.tallyManager.MethodTally.Skipped++;
                    break;
            }
            return ma;
        }
        #endregion Method

        #region Compound
        /// <summary>
        /// Create an update action for a compound
        /// </summary>
        /// <param name="cd"></param>
        /// <param name="compoundID"></param>
        /// <returns></returns>
        private CompoundAction CreateCompoundUpdateAction(CompoundData cd, int compoundID)
        {
            CompoundAction ca = null;
            // OVERWRITE and UPDATE stamp CompoundID and differ only in blank-field handling.
            // IGNORE still queues an update holding only CompoundID and Name, and moves one count
            // from Updated to Skipped.
            switch (this.importPrefsCompound.ExistingItemImportMode)
            {
                case ImportPreferences.IMPORT_MODE_EXISTING_ITEM.OVERWRITE:
                    cd["CompoundID"] = compoundID;
                    cd.PopulateBlankData();
                    ca = dbUpdater.ActionsFactory.CreateCompoundUpdateAction(cd);
                    break;
                case ImportPreferences.IMPORT_MODE_EXISTING_ITEM.UPDATE:
                    cd["CompoundID"] = compoundID;
                    cd.RemoveBlankData();
                    ca = dbUpdater.ActionsFactory.CreateCompoundUpdateAction(cd);
                    break;
                case ImportPreferences.IMPORT_MODE_EXISTING_ITEM.IGNORE:
                    //Still need to allow an udpate to take place since the idd's are still going to be imported
                    cd["CompoundID"] = compoundID;
                    cd.RemoveAllData("CompoundID", "Name");
                    ca = dbUpdater.ActionsFactory.CreateCompoundUpdateAction(cd);
                    this.tallyManager.CompoundTally.Skipped++;
                    this.tallyManager.CompoundTally.Updated--;
                    break;
            }
            return ca;
        }
        #endregion

        #region IonDetails
        /// <summary>
        /// Create an update action for IonDetails
        /// </summary>
        /// <param name="idd"></param>
        /// <param name="ionDetailsID"></param>
        /// <returns></returns>
        private IonDetailsAction CreateIonDetailsUpdateAction(IonDetailsData idd, int ionDetailsID)
        {
            IonDetailsAction ida = null;
            switch (this.importPrefsAcquisition.ExistingItemImportModeForExistingCompoundMIM)
            {
                case ImportPreferences.IMPORT_MODE_EXISTING_ITEM.UPDATE:
                    idd["IonDetailsID"] = ionDetailsID;
                    idd.PopulateBlankData();
                    ida = dbUpdater.ActionsFactory.CreateIonDetailsUpdateAction(idd);
                    break;
                case ImportPreferences.IMPORT_MODE_EXISTING_ITEM.OVERWRITE:
                    idd["IonDetailsID"] = ionDetailsID;
                    idd.RemoveBlankData();
                    ida = dbUpdater.ActionsFactory.CreateIonDetailsUpdateAction(idd);
                    break;
                case ImportPreferences.IMPORT_MODE_EXISTING_ITEM.IGNORE:
                    idd["IonDetailsID"] = ionDetailsID;
                    ida = dbUpdater.ActionsFactory.CreateIonDetailsUpdateAction(idd);
                    this.tallyManager.IonDetailsTally.Skipped++;
                    break;
            }

            return ida;


        }
        #endregion

        #region QuantitationDetails

        ///<summary>
        ///Retrieves the QuantitationDetailsData from the quantitationActionData or the dataMapHelper 
        ///(if the QuantitationDetailsData has not yet been inserted into the target database - action has yet to be run.
        ///</summary>
        /// <param name="idd">The IonDetailsData used to match the QuantitationDetails</param>
        private QuantitationDetailsData FindQuantitationDetailsData(IonDetailsData idd)
        {
            // The helper's cache is tried first. Otherwise, the set's quantitation details are
            // searched for one whose IonDetailsID holds this same idd object, and a hit is cached.
            // Returns null when the ion detail has no quantitation details.
            QuantitationDetailsData qdd = this.dataMapHelper.FindQuantitationDetailsData(idd);
            if (qdd != null)
            {
                return qdd;
            }

            qdd = actionDataMgr.QuantitationTablesActionData.QuantitationDetailsData.Find("IonDetailsID", idd);

            if (qdd != null)
            {
                this.dataMapHelper.AddToIonDetailsToQuantitationDetailsMap(idd, qdd);
            }

            return qdd;
        }
        #endregion
        #region SpectrumInformation

        #region Create Spectrum Action

        /// <summary>
        /// Retreives the SpectrumDataRow from the IonDetaislDataRow spectrumID 
        /// </summary>
        /// <param name="ionDetailsRow"></param>
        /// <returns></returns>
        private SpectrumDataRow FindSpectrumDataRow(IonDetailsDataRow ionDetailsRow)
        {
            int spectrumID = ionDetailsRow.SpectrumID;
            // A SpectrumID of 0 means the stored ion detail has no spectrum. Otherwise the result
            // is whatever the loaded spectrum table returns for that ID, as a SpectrumDataRow.
            if (spectrumID == 0)
            {
                return null;
            }
            return importTargetDatabaseMap.DSHolder.SpectrumDS.GetRow(spectrumID) as SpectrumDataRow;
        }
        #endregion


        #endregion


        #region AcquisitionDetails

        /// <summary>
        /// Always five IDs, in slot order. Position i corresponds to import slot i + 1.
        /// </summary>
        private List<int> GetAcquisitionDetailIDs(IonDetailsDataRow ionDetailsRow)
        {
            List<int> acquisitionDetailIDs = new List<int>();
            acquisitionDetailIDs.Add(ionDetailsRow.AcquisitionDetails1);
            acquisitionDetailIDs.Add(ionDetailsRow.AcquisitionDetails2);
            acquisitionDetailIDs.Add(ionDetailsRow.AcquisitionDetails3);
            acquisitionDetailIDs.Add(ionDetailsRow.AcquisitionDetails4);
            acquisitionDetailIDs.Add(ionDetailsRow.AcquisitionDetails5);

            return acquisitionDetailIDs;
        }

        private List<int> GetCompoundsInAnalysesIDs(IonDetailsDataRow ionDetailsRow)
        {
            List<int> compoundsInAnalysesIDs = new List<int>();

            foreach (KeyValuePair<int, DataRow> kvp in this.importTargetDatabaseMap.DSHolder.CompoundsInAnalysisDS.Dic)
            {
                CompoundsInAnalysesDataRow cia = kvp.Value as CompoundsInAnalysesDataRow;

                if (cia.IonDetailsID == ionDetailsRow.IonDetailsID)
                {
                    compoundsInAnalysesIDs.Add(cia.CompoundsInAnalysisID);
                }
            }

            return compoundsInAnalysesIDs;
        }

        /// <summary>
        /// Builds the pairing that UPDATE and IGNORE work from. Each filled import slot is matched
        /// against a copy of the stored IDs, and a matched ID is removed from the copy so two
        /// imported traces can't claim the same stored one, while the caller's list stays intact.
        /// Unmatched imports get -1, or are left out when onlyGetTargetData is true, and stored IDs
        /// above 0 that nothing matched are appended with null data. Example: stored [21, 22, 0, 0,
        /// 0], with slot 1 matching 22 and slot 2 matching nothing, gives [(22, t1), (-1, t2), (21,
        /// null)].
        /// </summary>
        private List<AcquisitionDetailsDataMap> CreateAcquisitionDetailsMap(IonDetailsData idd, IonDetailsDataRow ionDetailsRow, List<int> acquDetailIDs, bool onlyGetTargetData)
        {
            //Make a copy of the list 
            List<int> acquDetailIDsList = new List<int>(acquDetailIDs); //Make a copy of the list so dont remove from the original

            //This table holds the mapping between acquDetails in the target db and the acquDetails  in the source db
            //This is used strictly for update
            List<ImportManager.AcquisitionDetailsDataMap> acquiDetailIDToAcquisitionDetailsDataMap = new List<ImportManager.AcquisitionDetailsDataMap>();
            for (int i = 1; i <= MSMethod.MAX_IONS; i++)
            {
                AcquisitionDetailsData acqdd = this.GetAcquisitionDetailsData(idd, i);
                if (acqdd != null)
                {
                    int acquisitionDetailsID = FindMatchingTrace(acqdd, ionDetailsRow, acquDetailIDsList);
                    if (acquisitionDetailsID != -1)
                    {
                        acquDetailIDsList.Remove(acquisitionDetailsID);
                    }
                    else if (onlyGetTargetData)
                    {
                        continue;
                    }

                    acquiDetailIDToAcquisitionDetailsDataMap.Add(new AcquisitionDetailsDataMap(acquisitionDetailsID, acqdd));
                }
            }

            //Take care of any missing acquisitionDetails ID - for simplicity sake making the AcquisitionDetailsData NULL - wont hit the update portion
            //since its -1.
            if (acquDetailIDsList.Count > 0)
            {
                foreach (int acquisitionDetailsID in acquDetailIDsList)
                {
                    if (acquisitionDetailsID > 0)
                    {
                        acquiDetailIDToAcquisitionDetailsDataMap.Add(new AcquisitionDetailsDataMap(acquisitionDetailsID, null));
                    }
                }
            }

            return acquiDetailIDToAcquisitionDetailsDataMap;
        }
        /// <summary>
        /// Returns the first stored trace ID, in list order, whose masses equal the imported
        /// trace's, or -1.
        /// </summary>
        private int FindMatchingTrace(AcquisitionDetailsData add, IonDetailsDataRow ionDetailsRow, List<int> acquisitionDetailIDs)
        {
            for (int i = 0; i < acquisitionDetailIDs.Count; i++)
            {
                AcquisitionDetailsBaseDataRow acqDetails = GetAcquisitionDetails(ionDetailsRow, acquisitionDetailIDs[i]);
                int id = DoTracesMatch(add, acqDetails);
                if (id != -1)
                {
                    return id;
                }
            }

            return -1;
        }

        /// <summary>
        /// Both bounds of each limit are the stored mass itself, and a result of 0 from
        /// IsWithinRange is taken as a match. MRM traces must agree on both parent and product
        /// mass, and SIR traces compare their Mass with the stored parent mass. CV and CE are not
        /// compared. Null input, no match or another trace type returns -1.
        /// </summary>
        private int DoTracesMatch(AcquisitionDetailsData add, AcquisitionDetailsBaseDataRow acqDetails)
        {
            if (add != null && acqDetails != null)
            {
                float acqMassParent = acqDetails.AcquisitionDetails_ParentMass;
                float acqMassProduct = acqDetails.AcquisitionDetails_ProductMass;

                Limits<float> acqParentMassLimits = GetMassLimits(acqMassParent);
                Limits<float> acqProductMassLimits = GetMassLimits(acqMassProduct);

                if (add is MRMAcquisitionDetailsData)
                {
                    if (acqParentMassLimits.IsWithinRange(Convert.ToSingle(add["ParentMass"])) == 0 &&
                        acqProductMassLimits.IsWithinRange(Convert.ToSingle(add["ProductMass"])) == 0)
                    {
                        return acqDetails.AcquisitionDetails_ID;
                    }
                }
                else if (add is SIRAcquisitionDetailsData)
                {
                    if (acqParentMassLimits.IsWithinRange(Convert.ToSingle(add["Mass"])) == 0)
                    {
                        return acqDetails.AcquisitionDetails_ID;
                    }
                }
            }

            return -1;
        }

        /// <summary>
        /// The low and high bounds are both the given mass.
        /// </summary>
        private Limits<float> GetMassLimits(float mass)
        {
            return new Limits<float>(mass, mass);
        }

        /// <summary>
        /// The row's Type picks the MRM or SIR trace table. IDs of 0 or below, or any other Type,
        /// give null.
        /// </summary>
        private AcquisitionDetailsBaseDataRow GetAcquisitionDetails(IonDetailsDataRow ionDetailsRow, int acquisitionDetailsID)
        {
            AcquisitionDetailsBaseDataRow acqDetails = null;
            if (acquisitionDetailsID > 0)
            {
                if (CompoundDatabase.IsMRM((CompoundDatabase.TransMode)ionDetailsRow.Type))
                {
                    acqDetails = this.importTargetDatabaseMap.DSHolder.MrmAcquisitionDetailsDS.GetRow(acquisitionDetailsID) as AcquisitionDetailsBaseDataRow;
                }
                else if (CompoundDatabase.IsSIR((CompoundDatabase.TransMode)ionDetailsRow.Type))
                {
                    acqDetails = this.importTargetDatabaseMap.DSHolder.SirAcquisitionDetailsDS.GetRow(acquisitionDetailsID) as AcquisitionDetailsBaseDataRow;
                }
            }

            return acqDetails;
        }

        /// <summary>
        /// Formats a stored trace for the mismatch report, with SIR traces showing their parent
        /// mass as Mass. It reads acq directly, so it needs a non-null row.
        /// </summary>
        private string GetAcquisitionDetailsDataRowAsString(IonDetailsDataRow ionDetailsRow, AcquisitionDetailsBaseDataRow acq)
        {
            StringBuilder builder = new StringBuilder();
            if (CompoundDatabase.IsMRM((CompoundDatabase.TransMode)ionDetailsRow.Type))
            {
                builder.AppendFormat("[ParentMass, {0}],[ProductMass, {1}],[CV, {2}],[CE, {3}]", acq.AcquisitionDetails_ParentMass, acq.AcquisitionDetails_ProductMass, acq.AcquisitionDetails_CV, acq.AcquisitionDetails_CE);
            }
            else if (CompoundDatabase.IsSIR((CompoundDatabase.TransMode)ionDetailsRow.Type))
            {
                builder.AppendFormat("[Mass, {0}],[CV, {1}]", acq.AcquisitionDetails_ParentMass, acq.AcquisitionDetails_CV);
            }

            return builder.ToString();
        }
        #endregion
        /// <summary>
        /// Example: 3 gives "AcquisitionDetails3". An index below 1 or above MSMethod.MAX_IONS
        /// throws.
        /// </summary>
        protected string GetAcquisitionDetailsKey(int index)
        {
            if (index >= 1 && index <= MSMethod.MAX_IONS)
            {
                return "AcquisitionDetails" + index;
            }

            throw new Exception("Error: AcquisitionDetails Key out of range");
        }

        /// <summary>
        /// Example: 2 gives "QuanIonDetails2ID". Out-of-range indexes throw.
        /// </summary>
        protected string GetQuanIonDetailsKey(int index)
        {
            if (index >= 1 && index <= MSMethod.MAX_IONS)
            {
                return "QuanIonDetails" + index + "ID";
            }

            throw new Exception("Error: QuanIonDetails Key out of range");
        }

        #region MatchingIonDetails
        /// <summary>
        /// Returns the first of the compound's stored ion details with the same ion mode ID and
        /// type as idd, or null. Both idd fields are unboxed directly as ints.
        /// </summary>
        private IonDetailsDataRow FindMatchingIonDetailsRow(IonDetailsData idd, List<int> ionDetailsIDs)
        {
            foreach(int ionDetailsID in ionDetailsIDs)
            {
                IonDetailsDataRow ionDetailsRow = this.importTargetDatabaseMap.DSHolder.IonDetailsDS.GetRow(ionDetailsID) as IonDetailsDataRow;
                if ((int)idd["IonModeID"] == ionDetailsRow.IonModeID &&
                    (int)idd["Type"] == ionDetailsRow.Type)
                {
                    return ionDetailsRow;
                }
            }
            return null;
        }
        #endregion 

        #region QuantitationDetails

        /// <summary>
        /// Returns the first stored quantitation row whose ion detail ID equals qdd's IonDetailsID,
        /// or null.
        /// </summary>
        private QuantitationDetailsDataRow FindMatchingQuantitationDetailsRow(QuantitationDetailsData qdd, List<int> quantitationDetailsIDs)
        {
            foreach (int quantitationDetailsID in quantitationDetailsIDs)
            {
                QuantitationDetailsDataRow quantitationDetailsRow = this.importTargetDatabaseMap.DSHolder.QuantitationDetailsDS.GetRow(quantitationDetailsID) as QuantitationDetailsDataRow;
                if ((int)qdd["IonDetailsID"] == quantitationDetailsRow.QuantitationDetails_IonDetailsID)
                {
                    return quantitationDetailsRow;
                }
            }
            return null;
        }

        /// <summary>
        /// Sorts the entries into three kinds: matched (ID and data), import-only (ID -1) and
        /// target-only (null data). Any target-only trace fails the check and reports the matched
        /// and target-only traces. When everything matched, it returns true, and so does an empty
        /// map. Otherwise import-only traces are accepted when no target-only trace exists and the
        /// matched count is within MSMethod.MAX_IONS. Example: two matched and one import-only
        /// entry give 3 - 1 = 2, which passes whenever MAX_IONS is at least 2.
        /// </summary>
        private bool OkToUpdateIonDetails(List<AcquisitionDetailsDataMap> acquisitionDetailIDToAcquisitionDetailsDataMap, IonDetailsDataRow ionDetailsRow, CompoundData cd)
        {
            //Make sure there is more matching acquisition detail's then mismatched acquisition details. 
            //Return the lesser amount of matching accquisition details.
            bool success = true;

            string compoundName = cd["Name"].ToString();
            string ionMode = ionModeHelper.GetIonMode(ionDetailsRow.IonModeID);
            int matchCount = 0;
            StringBuilder builderMatch = new StringBuilder();

            int unmatchedSourceCount = 0;
            StringBuilder builderUnmatchedSource = new StringBuilder();

            int unmatchedTargetCount = 0;
            StringBuilder builderUnmatchedTarget = new StringBuilder();
            foreach (AcquisitionDetailsDataMap item in acquisitionDetailIDToAcquisitionDetailsDataMap)
            {
                if (item.AcquisitionDetailsID != -1 && item.AquiDetailsData != null)
                {
                    matchCount++;
                    builderMatch.AppendLine(item.GetASString());
                }
                else if (item.AcquisitionDetailsID == -1) //this is an error.  in the source db but not in final target db
                {
                    unmatchedSourceCount++;
                    builderUnmatchedSource.AppendLine(item.GetASString());
                }
                else if (item.AquiDetailsData == null)
                {
                    unmatchedTargetCount++;
                    AcquisitionDetailsBaseDataRow acq = GetAcquisitionDetails(ionDetailsRow, item.AcquisitionDetailsID);
                    builderUnmatchedTarget.AppendLine(GetAcquisitionDetailsDataRowAsString(ionDetailsRow, acq));
                }

            }

            // Keeps the same error heading from being written twice when both kinds of mismatch
            // occur.
            bool unmatchedTargetExist = false; //to keep from outputting the same error 
            if (unmatchedTargetCount > 0)
            {
                unmatchedTargetExist = true;

                Report.Output(Reporter.MODE.ERROR, ResourceMgr.GetString("ErrorUnableToUpdateAcquisitionDetails"),
                Report.Format(compoundName), Report.Format(ionMode));

                Report.Output(Reporter.MODE.WARNING, ResourceMgr.GetString("MatchedAcquisitionDetails"));
                Report.Output(Reporter.MODE.GENERAL, "\n" + builderMatch.ToString());

                Report.Output(Reporter.MODE.WARNING, ResourceMgr.GetString("UnmatchedTargetAcquisitionDetails"));
                Report.Output(Reporter.MODE.GENERAL, "\n" + builderUnmatchedTarget.ToString());
                success = false;
            }

            if (matchCount == acquisitionDetailIDToAcquisitionDetailsDataMap.Count)
            {
                return true;
            }
            else if (unmatchedSourceCount > 0)
            {
                if (success && ((acquisitionDetailIDToAcquisitionDetailsDataMap.Count - unmatchedSourceCount) <= MSMethod.MAX_IONS))
                {
                    return true;
                }

                //Because the success value starts off as being true but can be turned off 
                if (!unmatchedTargetExist)
                {
                    Report.Output(Reporter.MODE.ERROR, ResourceMgr.GetString("ErrorUnableToUpdateAcquisitionDetails"),
                    Report.Format(compoundName), Report.Format(ionMode));
                }

                Report.Output(Reporter.MODE.WARNING, ResourceMgr.GetString("UnmatchedSourceAcquisitionDetails"));
                Report.Output(Reporter.MODE.GENERAL, "\n" + builderUnmatchedSource.ToString());
                success = false;
            }

            return success;
        }

        #endregion

        #region Update Ion Details

        /// <summary>
        /// Pairs one imported trace with one stored trace ID. An ID of -1 means the import has no
        /// stored counterpart, and null data means a stored trace that nothing in the import
        /// matched. CreateAcquisitionDetailsMap never builds an entry that has both.
        /// </summary>
        internal class AcquisitionDetailsDataMap
        {
            private AcquisitionDetailsData add;
            private int acquisitionDetailsID;
            public AcquisitionDetailsData AquiDetailsData
            {
                get { return add; }
            }

            public int AcquisitionDetailsID
            {
               get{ return acquisitionDetailsID;}
            }

            internal AcquisitionDetailsDataMap(int acquisitionDetailsID, AcquisitionDetailsData add)
            {
                this.acquisitionDetailsID = acquisitionDetailsID;
                this.add = add;
            }

            internal AcquisitionDetailsDataMap(AcquisitionDetailsData add)
                : this(-1, add)
            { }

            /// <summary>
            /// Reads the data directly, so it is only called for entries that carry data: matched
            /// entries and import-only entries.
            /// </summary>
            public string GetASString()
            {
                return this.add.GetDataDetailsIgnore("AcquisitionDetailsID");
            }
        }

        /// <summary>
        /// Same pairing for quan-ion details, built by CreateQuanIonDetailsMap with the same
        /// conventions for -1 and null.
        /// </summary>
        internal class QuanIonDetailsDataMap
        {
            private QuanIonDetailsData qid;
            private int quanIonDetailsID;
            public QuanIonDetailsData QuanIonDetailsData
            {
                get { return qid; }
            }

            public int QuanIonDetailsID
            {
                get { return quanIonDetailsID; }
            }


            internal QuanIonDetailsDataMap(int quanIonDetailsID, QuanIonDetailsData qid)
            {
                this.quanIonDetailsID = quanIonDetailsID;
                this.qid = qid;
            }

            internal QuanIonDetailsDataMap(QuanIonDetailsData qid)
                : this(-1, qid)
            { }
        }

        
        #endregion



    }
}
