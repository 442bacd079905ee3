using System;
using System.Collections.Generic;
using System.Data;
using CompoundDatabaseClassLibrary;
using CompoundDatabaseClassLibrary.Actions;
using MassSpectrometerClassLibrary;
using MSMethodClassLibrary;
using ResourceClassLibrary;

using ImporterClassLibrary.Preferences;

namespace ImporterClassLibrary
{
    /// <summary>
    /// Base Importer
    /// </summary>
    public abstract class BaseImporter
    {
        /// <summary>
        /// Set once in the constructor and shared by derived importers.
        /// </summary>
        protected CompoundDatabase targetDB;
        protected CompoundDatabase.TransMode transMode;
        protected string importFileName;
        protected DataSet dataSet;
        protected IonModeHelper ionModeHelper;
        protected AnalysisData analysisData;
        protected MethodData methodData;
        private readonly SummaryViewReporter reporter;

        /// <summary>
        /// TransMode property
        /// </summary>
        public CompoundDatabase.TransMode TransMode
        {
            get { return transMode; }
        }

        /// <summary>
        /// Analysis property.
        /// </summary>
        public AnalysisData Analysis
        {
            get { return analysisData; }
        }

        /// <summary>
        /// Method property.
        /// </summary>
        public MethodData Method
        {
            get { return methodData; }
        }

        /// <summary>
        /// DataMapHelp property
        /// </summary>
        public DataMapHelper DataMapHelp
        {
            get { return dataMapHelper; }
        }

        /// <summary>
        /// IonModeIDsAlreadyProcessed property
        /// </summary>
        public List<int> IonModeIDsAlreadyProcessed
        {
            get { return ionModeIDsAlreadyProcessed; }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="targetDB">Target Database</param>
        /// <param name="transMode">transition mode</param>
        /// <param name="ionModeDS">Database ionmode dataset</param>
        /// <param name="importFileName">Import filename</param>
        protected BaseImporter(CompoundDatabase targetDB, CompoundDatabase.TransMode transMode, IonModeDataset ionModeDS, string importFileName)
            : this(targetDB, transMode, ionModeDS, importFileName, null, null)
        {
        }

        /// <summary>
        /// Initialized at declaration, so it exists before either constructor body runs and derived
        /// classes can use it straight away.
        /// </summary>
        protected DataMapHelper dataMapHelper = new DataMapHelper();

        /// <summary>
        /// Read from the preferences singleton when each importer is constructed, so a change to
        /// the preferences after construction does not affect this importer.
        /// </summary>
        protected GeneralImportPreferences importPrefsGeneral = ImportPreferencesManager.Instance.GeneralImportPrefs;

        /// <summary>
        /// Ion mode IDs seen during this import, without duplicates or zero; AreIonModesCompatible
        /// checks this list.
        /// </summary>
        protected List<int> ionModeIDsAlreadyProcessed = new List<int>();

        /// <summary>
        ///  Constructor
        /// </summary>
        /// <param name="targetDB">Target Database</param>
        /// <param name="transMode">transition mode</param>
        /// <param name="ionModeDS">Database ionmode dataset</param>
        /// <param name="importFileName">Import filename</param>
        /// <param name="analysis">Analysis</param>
        /// <param name="method">Method</param>
        protected BaseImporter(CompoundDatabase targetDB, CompoundDatabase.TransMode transMode, IonModeDataset ionModeDS, string importFileName, AnalysisData analysis, MethodData method)
        {
            this.targetDB = targetDB;
            this.transMode = transMode;
            this.importFileName = importFileName;
            // Every importer gets its own IonModeHelper built from the ion mode dataset it was
            // given.
            ionModeHelper = new IonModeHelper(ionModeDS);

            analysisData = analysis;
            methodData = method;

            reporter = new SummaryViewReporter();
        }

        /// <summary>
        /// Report Property.
        /// </summary>
        public SummaryViewReporter Report
        {
            get { return reporter; }
        }

        /// <summary>
        /// checks for maximum allowed functions raised exception
        /// </summary>
        /// <param name="actionDataManager"></param>
        /// <returns></returns>
        protected bool HaveMaximumIonDetailsBeenExceeded(ActionDataManager actionDataManager)
        {
            // The count is compared with the instrument's limit using strict greater-than, so
            // exactly MaximumAllowedFunctions ion details are accepted; one more reports an error
            // and returns true.
            int ionDetailsCount = actionDataManager.AcquisitionTablesActionData.IonDetailsData.DataList.Count;
            if (ionDetailsCount > MSGlobals.CurrentInstrument.Config.MaximumAllowedFunctions)
            {
                // The error is tallied in the reporter's error count as well as written to the
                // status report.
                Report.Output(Reporter.MODE.ERROR, ResourceMgr.GetString("ErrorMaxIonDetails"), MSGlobals.CurrentInstrument.Config.MaximumAllowedFunctions);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Stores the ionmode id.
        /// </summary>
        /// <param name="ionModeID"></param>
        protected void StoreIonModeID(int ionModeID)
        {
            // Only record the IonMode if it is not already recorded (duplicate)
            if (!ionModeIDsAlreadyProcessed.Contains(ionModeID) && (ionModeID != 0))
            {
                // Zero is never recorded and a repeated ID is added only once, so a list built
                // from 3, 0, 3, 5 holds 3 and 5.
                ionModeIDsAlreadyProcessed.Add(ionModeID);
            }
        }

        /// <summary>
        /// Determines if the ionmodes in the database are compatible
        /// </summary>
        /// <returns>true if so, false otherwise</returns>
        protected bool AreIonModesCompatible()
        {
            List<int> unmatchedIonModeIDs = new List<int>();
            // The helper fills the list with the IDs that do not match; it is only formatted and
            // reported when the check fails.
            if (!ionModeHelper.AreIonModesCompatible(ionModeIDsAlreadyProcessed, ref unmatchedIonModeIDs))
            {
                string unMatchedList = ionModeHelper.Format(unmatchedIonModeIDs, ", ");
                Report.OutputNewLine();
                Report.Output(Reporter.MODE.ERROR, ResourceMgr.GetString("ErrorIonModeIncompatibilities"), Report.Format(unMatchedList));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Gets the next AcquisitionDetails key
        /// </summary>
        /// <param name="idd"> IonDetailsData</param>
        /// <returns>the next key</returns>
        protected static string GetNextAcquisitionDetailsDataKey(IonDetailsData idd)
        {
            // Keys are tried from 1 upward, so the first free slot is reused. If keys 1, 2 and 4
            // are taken, key 3 is returned. Null is returned when all MAX_IONS keys are in use, so
            // callers must check for null.
            for (int j = 1; j <= MSMethod.MAX_IONS; j++)
            {
                string key = GetAcquisitionDetailsKey(j);
                if (!idd.ContainsKey(key))
                {
                    return key;
                }
            }
            return null;
        }

        /// <summary>
        /// Gets the formatted AcquisitionDetails key.
        /// </summary>
        /// <param name="index">1 based index</param>
        /// <returns>Acquistion details key</returns>
        protected static string GetAcquisitionDetailsKey(int index)
        {
            // Indexes are 1-based and run up to MSMethod.MAX_IONS inclusive. Zero, negative or
            // larger values throw.
            if (index >= 1 && index <= MSMethod.MAX_IONS)
            {
                return "AcquisitionDetails" + index;
            }
            throw new Exception("Error: AcquisitionDetails Key out of range");
        }

        /// <summary>
        /// Gets the next QuanIonDetails key.
        /// </summary>
        /// <param name="index">1 based index</param>
        /// <returns>Acquistion details key</returns>
        protected static string GetQuanIonDetailsKey(int index)
        {
            // Same 1-based range as GetAcquisitionDetailsKey. Index 2 gives "QuanIonDetails2ID".
            if (index >= 1 && index <= MSMethod.MAX_IONS)
            {
                return "QuanIonDetails" + index + "ID";
            }
            throw new Exception("Error: QuanIonDetails Key out of range");
        }
    }
}
