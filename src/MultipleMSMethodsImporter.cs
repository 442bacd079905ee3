/*
 * Imports a set of MS method files into one target compound database by wrapping one
 * MSMethodImporter per file. StartImport writes a header to the summary report, runs every
 * importer's own import with action-data creation switched off, checks the set as a whole, then
 * has each importer that succeeded so far create its action data. successMap is filled during the
 * import pass and updated during action-data creation, and ShowResults uses it to list the files
 * that failed. Progress is pushed through Reporter.ProgressUpdater at 0, at 5, and then in steps
 * driven by two BusyControlStepper instances.
 */
using System.Collections.Generic;
using System.Text;
using CompoundDatabaseClassLibrary;
using MassSpectrometerClassLibrary;
using ResourceClassLibrary;
using UtilityClassLibrary;
using FileUtilitiesClassLibrary;
using ImporterClassLibrary.Preferences;
 
namespace ImporterClassLibrary
{
    public class MultipleMSMethodsImporter : IMultipleImportable
    {
        /// <summary>
        /// Collects the summary output for the whole batch; each importer keeps its own separate
        /// report, which is shown only for failed files.
        /// </summary>
        protected SummaryViewReporter reporter;
        /// <summary>
        /// Passed to every importer and shown in the header as the acquisition mode.
        /// </summary>
        protected CompoundDatabase.TransMode transMode;

        public SummaryViewReporter Report
        {
            get { return reporter; }
        }

        /// <summary>
        /// Creates one importer per listed name, in list order; that order is kept by the indexer,
        /// ActionDataMgrs and DataMapHelpers.
        /// </summary>
        public MultipleMSMethodsImporter(CompoundDatabase targetDB, CompoundDatabase.TransMode transMode, IonModeDataset ionModeDS, 
            List<string> msMethodFileNames, MSInstrument sourceInstrument, MSInstrument targetInstrument)
            : this(transMode)
        {
            // The chained constructor has already set transMode and the field initializers have
            // already run, so msImporters exists and CreateImporters can pass the mode on.
            CreateImporters(targetDB, ionModeDS, msMethodFileNames, sourceInstrument, targetInstrument);
        }

        protected MultipleMSMethodsImporter(CompoundDatabase targetDB, CompoundDatabase.TransMode transMode, IonModeDataset ionModeDS,
           string msMethodFilesDirectory, System.Text.RegularExpressions.Regex fileFilter, MSInstrument sourceInstrument, MSInstrument targetInstrument)
            : this(transMode)
        {
            // Only names that match fileFilter become importers; an empty result leaves
            // msImporters empty, so IsDataValid returns false.
            List<string> fileNames = FileUtils.GetFileNamesFromDirectory(msMethodFilesDirectory, fileFilter, true);
            CreateImporters(targetDB, ionModeDS, fileNames, sourceInstrument, targetInstrument);
        }

        protected MultipleMSMethodsImporter(CompoundDatabase.TransMode transMode)
        {
            this.transMode = transMode;
            reporter = new SummaryViewReporter();
        }

        protected List<MSMethodImporter> msImporters = new List<MSMethodImporter>();
        protected Dictionary<MSMethodImporter, bool> successMap = new Dictionary<MSMethodImporter, bool>();
        /// <summary>
        /// Read once, when the object is created; AreCompoundNamesUnique uses its StopOnError flag
        /// to decide whether to stop at the first duplicate.
        /// </summary>
        protected GeneralImportPreferences importPrefsGeneral = ImportPreferencesManager.Instance.GeneralImportPrefs;

        protected void CreateImporters(CompoundDatabase targetDB, IonModeDataset ionModeDS,
            List<string> msMethodFileNames, MSInstrument sourceInstrument, MSInstrument targetInstrument)
        {
            foreach (string fileName in msMethodFileNames)
            {
                msImporters.Add(new MSMethodImporter(targetDB, transMode, ionModeDS, fileName, false, sourceInstrument, targetInstrument));
            }
        }
       

        /// <summary>
        /// Runs Dispose on finalization too, unless Dispose was already called.
        /// </summary>
        ~MultipleMSMethodsImporter()
        {
            Dispose();
        }
        
        /// <summary>
        /// ID is a position in msImporters, not a database key; an index outside 0..Count-1 throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public ActionDataManager this[int ID]
        {
            get { return msImporters[ID].ActionDataMgr; }
        }

        /// <summary>
        /// Disposes each importer and then suppresses the finalizer, so finalization does not run
        /// this a second time.
        /// </summary>
        public virtual void Dispose()
        {
            foreach (MSMethodImporter importer in msImporters)
            {
                importer.Dispose();
            }
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// With no files there is nothing to import; a single file skips the compound-name check
        /// entirely.
        /// </summary>
        public virtual bool IsDataValid()
        {
            if (msImporters.Count == 0)
            {
                return false;
            }
            if (msImporters.Count == 1)
            {
                // 1 file is always ok
                return true;
            }

            return AreMSMethodFilesOK();
        }

        /// <summary>
        /// Subclasses can override this to add their own checks for a multi-file set.
        /// </summary>
        protected virtual bool AreMSMethodFilesOK()
        {
            return AreCompoundNamesUnique();
        }

        /// <summary>
        /// One map spans all files, so a name repeated within one file is caught too. Example: file
        /// A holds X and Y and file B holds Y and Z; B's Y finds A's entry, the warning names Y, B
        /// and then A, and the result is false. With StopOnError set, the method returns at the
        /// first duplicate; otherwise it reports every duplicate.
        /// </summary>
        protected bool AreCompoundNamesUnique()
        {
            bool bRetVal = true;
            // Remember the first occurrence of each compound name, we may need
            // to show it later.
            Dictionary<string, MSMethodImporter> nameMap = new Dictionary<string, MSMethodImporter>();
            foreach (MSMethodImporter im in msImporters)
            {
                List<string> names = im.MSMethodExperiment.GetCompoundNames(true);
                foreach (string name in names)
                {
                    // If it is blank, skip it b/c we will fix blank names at 
                    // Import later
                    if (name.Length == 0)
                    {
                        continue;
                    }
                    if (nameMap.ContainsKey(name))
                    {
                        MSMethodImporter importer = nameMap[name];
                        Report.Output(Reporter.MODE.WARNING, ResourceMgr.GetString("ErrorDuplicateCompound"),
                    Report.Format(name), Report.Format(im.MSMethodFileName), Report.Format(importer.MSMethodFileName));
                        if (importPrefsGeneral.StopOnError)
                        {
                            return false; // no point in continuing checking.
                        }
                        bRetVal = false;
                    }
                    else
                    {
                        nameMap.Add(name, im);
                    }
                }
            }

            return bRetVal;
        }

        protected bool ImportMSMethodFiles()
        {
            int count = msImporters.Count;
            // The stepper is built with 10 and 20, after the 5 that StartImport reports and before
            // the 20 and 30 that CreateActionData uses.
            BusyControlStepper msmsBCS = new BusyControlStepper(10f, 20f, count);
            int i = 0;
            foreach (MSMethodImporter importer in msImporters)
            {
                // The index is tested before it is incremented, so the first test uses 0.
                if (msmsBCS.ShouldMoveToNextStep(i))
                {
                    UpdateProgress(msmsBCS.MoveToNextStep());
                }
                i++;
                importer.UpdateProgressDetails = false;
                // CreateActionData switches this back on for each importer in a later pass.
                importer.EnableCreateActionData = false; // needs 1 CW to create

                bool success = importer.StartImport();
                // Add throws if the importer already has an entry, so this pass can run only once
                // per instance.
                successMap.Add(importer, success);
            }
            // Success depends only on IsDataValid and not on each file's result; files that failed
            // are handled later through successMap.
            return IsDataValid();
        }


        /// <summary>
        /// Always allows the import here; StartImport still stops if this returns false.
        /// </summary>
        public bool OkToImport()
        {
            return true;
        }

        static void UpdateProgress(float val)
        {
            // The null check lets an import run with no progress listener attached.
            if (Reporter.ProgressUpdater != null)
            {
                Reporter.ProgressUpdater(val);
            }
        }
        
        /// <summary>
        /// Steps: header, progress 0, OkToImport, progress 5, the import pass with validation, then
        /// action data. A failed validation shows the results and skips action data.
        /// </summary>
        public virtual bool StartImport()
        {
            Report.Output(Reporter.MODE.GENERAL, ResourceMgr.GetString("ImportFiles"), "");
            Report.Output(Reporter.MODE.GENERAL, GetFormattedFileNames());
            Report.Output(Reporter.MODE.GENERAL, ResourceMgr.GetString("ImportMode"), Report.Format(GetImportMode()));
            Report.Output(Reporter.MODE.GENERAL, ResourceMgr.GetString("AcquisitionMode"), Report.Format(CompoundDatabase.GetAcquisitionMode(transMode)));
            Report.OutputNewLine();

            UpdateProgress(0f);

            if (!OkToImport())
            {
                return false;
            }

            UpdateProgress(5f);

            if (!ImportMSMethodFiles())
            {
                ShowResults();
                return false;
            }

            bool success = CreateActionData();

            // Reached only after CreateActionData; the earlier returns do not send the records.
            Report.Records.SendToReport();
            if (!success)
            {
                ShowResults();
            }
            return success;
        }

        private void ShowResults()
        {
            // Only files marked as failed are listed, so nothing is shown when every file
            // succeeded.
            List<MSMethodImporter> importers = GetImporters(false);
            if (importers.Count > 0)
            {
                Report.OutputNewLine();
                string msgMS = ResourceMgr.GetString("MSMethodImportResults");
                List<SummaryBuilder.SummaryItem.FormattedRegion> ranges = new List<SummaryBuilder.SummaryItem.FormattedRegion>();
                // The bold region spans the whole heading, from index 0 to Length - 1.
                ranges.Add(new SummaryBuilder.SummaryItem.FormattedRegion(
                    0,
                    msgMS.Length - 1,
                    System.Windows.Media.Colors.Black,
                    SummaryBuilder.SummaryItem.ItemStyle.BOLD));

                SummaryBuilder.SummaryItem item = new SummaryBuilder.SummaryItem(
                    msgMS,
                    ranges);
                Report.Output(item);
                ShowResults(importers);
            }

        }

        private List<MSMethodImporter> GetImporters(bool successfulOnly)
        {
            List<MSMethodImporter> outImporters = new List<MSMethodImporter>();
            foreach (MSMethodImporter importer in msImporters)
            {
                bool success = false;
                // An importer with no entry in successMap keeps the default false and so counts as
                // failed.
                successMap.TryGetValue(importer, out success);
                if (successfulOnly && success == true)
                {
                    outImporters.Add(importer);
                }
                if (!successfulOnly && success == false)
                {
                    outImporters.Add(importer);
                }
            }
            return outImporters;
        }

        private void ShowResults(IEnumerable<MSMethodImporter> importers)
        {
            foreach (MSMethodImporter importer in importers)
            {
                bool success = false;
                successMap.TryGetValue(importer, out success);
                if (success)
                {
                    Report.Output(Reporter.MODE.GENERAL, ResourceMgr.GetString("ImportedFile"), Report.Format(importer.MSMethodFileName));
                }
                else
                {
                    Report.Output(Reporter.MODE.ERROR, ResourceMgr.GetString("FailedToImportFile"), Report.Format(importer.MSMethodFileName));
                    // The details come from that importer's own status report.
                    Report.OutputRegion("Details...", importer.Report.StatusReport.ToString());
                }
                Report.OutputNewLine();
                Report.OutputNewLine();
            }
        }


        /// <summary>
        /// Subclass must decide what to do with ActionData
        /// </summary>
        /// <returns></returns>
        public virtual bool CreateActionData()
        {
            bool bSuccess = true;
            int count = msImporters.Count;

            // Example with three files where file 2 failed to import: files 1 and 3 create action
            // data, file 2 is skipped, and the method returns false even if 1 and 3 succeed.
            BusyControlStepper msmsBCS = new BusyControlStepper(20f, 30f, count);
            int i = 0;
            foreach (MSMethodImporter importer in msImporters)
            {
                if (msmsBCS.ShouldMoveToNextStep(i))
                {
                    UpdateProgress(msmsBCS.MoveToNextStep());
                }
                i++;

                importer.EnableCreateActionData = true;
                bool priorSuccess = false;
                successMap.TryGetValue(importer, out priorSuccess);

                // CreateActionData is called only for files whose import succeeded; a file that
                // failed makes the overall result false.
                if (priorSuccess)
                {
                    bool success =importer.CreateActionData();
                    // Overwriting the entry lets ShowResults list files that fail at this stage as
                    // well.
                    successMap[importer] = success;
                    if (!success)
                    {
                        bSuccess = false;
                    }
                }
                else
                {
                    // Prior operation failed
                    bSuccess = false;
                }
            }
            return bSuccess;
        }

        /// <summary>
        /// Builds a new list on each get, in importer order; entries come from the importers as
        /// they are.
        /// </summary>
        public List<ActionDataManager> ActionDataMgrs
        {
            get
            {
                List<ActionDataManager> mgrs = new List<ActionDataManager>();
                foreach (MSMethodImporter importer in msImporters)
                {
                    mgrs.Add(importer.ActionDataMgr);
                }
                return mgrs;
            }
        }

        /// <summary>
        /// Builds a new list on each get, with one helper per importer, in importer order.
        /// </summary>
        public List<DataMapHelper> DataMapHelpers
        {
            get
            {
                List<DataMapHelper> helpers = new List<DataMapHelper>();
                foreach (MSMethodImporter importer in msImporters)
                {
                    helpers.Add(importer.DataMapHelp);
                }
                return helpers;
            }
        }

        protected static void Show(string txt)
        {
        }

        /// <summary>
        /// Separators are inserted only between names, so two files give the first name, a line
        /// break and the second name, with no trailing break.
        /// </summary>
        public string GetFormattedFileNames()
        {
            // One name a line.
            StringBuilder sb = new StringBuilder();
            foreach (MSMethodImporter importer in msImporters)
            {
                if (sb.Length > 0)
                {
                    sb.AppendLine();
                }
                sb.Append(importer.MSMethodFileName);
            }
            return sb.ToString();
        }
        /// <summary>
        /// Subclasses can override this to change the import-mode text shown in the StartImport
        /// header.
        /// </summary>
        protected virtual string GetImportMode()
        {
            return ResourceMgr.GetString("ImportModeMSMethodFiles");
        }
    }
}
