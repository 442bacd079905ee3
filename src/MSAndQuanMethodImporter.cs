using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Data;

using MassSpectrometerClassLibrary;
using MSMethodClassLibrary;
using QuantifyClassLibrary;
using CompoundDatabaseClassLibrary;
using CompoundDatabaseClassLibrary.Actions;
using ConeVoltageConversionClassLibrary;

using UtilityClassLibrary;
using ResourceClassLibrary;

namespace ImporterClassLibrary
{
    public class MSAndQuanMethodImporter : MSMethodImporter
    {
        //Quantification method file. May contain one or more compounds
        protected string quanMethodFileName;
        public string QuanMethodFileName
        {
            get { return quanMethodFileName; }
            set { quanMethodFileName = value; }
        }

        private Dictionary<int, int> mapIonDetailsIDToFunctionNumber = new Dictionary<int, int>();
        public Dictionary<int, int> MapIonDetailsIDToFunctionNumber
        {
            get { return mapIonDetailsIDToFunctionNumber; }
        }

        private Dictionary<int, QuantitationDetailsData> quantitationDetailsIDMap = new Dictionary<int, QuantitationDetailsData>();
        private Dictionary<string, QuantitationDetailsData> quanCompoundToQuantitationDetailsMap = new Dictionary<string, QuantitationDetailsData>();

        private CQuanMethod quanMethod;
        public CQuanMethod QuanMethodExperiment
        {
            get { return quanMethod; }
        }
        
        private AnalysisData analysisData;
        public AnalysisData Analysis
        {
            get { return analysisData; }
        }

        private MethodData methodData;

        public MSAndQuanMethodImporter(CompoundDatabase targetDB, CompoundDatabase.TransMode transMode, IonModeDataset ionModes, string msMethodFileName, string quanMethodFileName, AnalysisData analysis, MethodData method, MSInstrument sourceInstrument, MSInstrument targetInstrument, ConversionData conversionData)
            : base(targetDB, transMode, ionModes, msMethodFileName, true, sourceInstrument, targetInstrument, conversionData)
        {
            this.quanMethodFileName = quanMethodFileName;
            quanMethod = new CQuanMethod();
            analysisData = analysis;
            methodData = method;
            // ImportManager writes the analysis and method that this importer's action data holds.
            if (analysis != null) actionDataManager.AnalysisTablesActionData.AnalysisData.DataList.Add(analysis);
            if (method != null) actionDataManager.ChromatographyTablesActionData.MethodData.DataList.Add(method);
        }

        /// <summary>
        /// The finalizer and Dispose release the base resources and the quan method.
        /// </summary>
        ~MSAndQuanMethodImporter()
        {
            Dispose();
        }

        public override void Dispose()
        {
            base.Dispose();

            if (quanMethod != null)
            {
                quanMethod.Dispose();
                quanMethod = null;
            }
        }

        public override bool IsDataValid()
        {
            //We first ensure each compound that uses the same database has the same ion mode.
            Dictionary<string, int> compoundNameToIonModeIDDic = new Dictionary<string, int>();
            uint functionCount = msMethod.GetFunctionCount();

            // Start at 1 not zero
            for (uint functionNum = 1; functionNum < functionCount + 1; functionNum++)
            {
                 AcquisitionFunction function = msMethod.GetFunction(functionNum);

                 uint channelCount = function.GetNumChannels();
                 for (uint channelNum = 0; channelNum < channelCount; channelNum++)
                 {
                     string compoundName = function.GetCompoundName(channelNum);
                     string compoundNamePrepared = StringUtils.Prepare(compoundName);

                     int ionModeID = ionModeHelper.GetIonModeID(function.FunctionIonMode, function.FunctionPolarity);

                     // Names are compared after StringUtils.Prepare, so two spellings that prepare
                     // to the same name count as one compound and must share an ion mode.
                     if (compoundNameToIonModeIDDic.ContainsKey(compoundNamePrepared))
                     {
                         int ionModeIDInDic = compoundNameToIonModeIDDic[compoundNamePrepared];
                         if (ionModeIDInDic != ionModeID)
                         {
                             Report.Output(Reporter.MODE.ERROR, ResourceMgr.GetString("ErrorCompoundExistsWithMultipleIonModes"), Report.Format(compoundName), Report.Format(ionModeHelper.GetIonMode(ionModeID)), Report.Format(ionModeHelper.GetIonMode(ionModeIDInDic)));
                             return false;
                         }
                     }
                     else
                         compoundNameToIonModeIDDic[compoundNamePrepared] = ionModeID;
                 }
            }

            // Each quan compound must link to a numbered acquisition function.
            for (int index = 0; index < quanMethod.NumberOfRecords; index++)
            {
                CQuanMethod.CQuanCompound quanCompoundData = quanMethod[index];

                uint functionNumber = (uint)quanCompoundData.RawAcquisitionFunction;

                // If the raw number we use is not zero (legacy/default value). We need to check that it exists.
                if (functionNumber != 0)
                {
                    AcquisitionFunction acqFunc = msMethod.GetFunction(functionNumber);

                    // Error if null.
                    if (acqFunc == null)
                    {
                        Report.Output(Reporter.MODE.ERROR, ResourceMgr.GetString("ErrorCannotFindFunctionNumber"), functionNumber, quanCompoundData.Name);
                     
                        return false;
                    }
                }
            }

            return true;
        }

        protected bool ImportMethodFiles()
        {
            // The first importer checks if the file exists and can be loaded.
            if (ImportMSMethodFile() && ImportQuanMethodFile() && IsDataValid())
            {
                // The mapper must exist before CreateActionData, since
                // FindIonDetailsForQuanCompound and the trace mass extraction use it.
                mapperQuanCompoundToAquFunc = new QuanCompoundToAcquisitionFunctionMapper(msMethod, quanMethod, msMethodFileName, quanMethodFileName, Report, transMode);
                if (!mapperQuanCompoundToAquFunc.CreateMap())
                {
                    Report.Output(Reporter.MODE.ERROR, ResourceMgr.GetString("ErrorMSAndQuanMappingFailure"), Report.FormatFileName(msMethodFileName));
                    return false;
                }

                return true;
            }

            return false;
        }

        // Import the acquisition parameters from the MS method file.
        // Assumes that the file name has been checked by the caller.
        protected bool ImportMSMethodFile()
        {
            bool isMSLoaded = msMethod.LoadMethodFile(msMethodFileName);
            if (isMSLoaded == false)
            {
                Report.Output(msMethod.StatusReport);
                return false;
            }

            // The base check validates the MS method alone; the quan cross-checks run later in
            // IsDataValid.
            return base.IsDataValid();
        }

        public bool ImportQuanMethodFile()
        {
            bool isQuanLoaded = quanMethod.LoadMethodFile(quanMethodFileName);
            if (isQuanLoaded == false)
            {
                Report.Output(quanMethod.LastError);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Both files are checked again at import time because they may have been removed after
        /// selection.
        /// </summary>
        public override bool OkToImport()
        {
            /*First, on the outside chance that a method 
             * file was deleted while the program was running.
             * Second, this catches the case where the wizard 
             * favorite import method is used.
             */
            if (!File.Exists(msMethodFileName))
            {
                Report.Output(Reporter.MODE.ERROR, ResourceMgr.GetString("ErrorMSMethodFileDoesNotExist"), Report.FormatFileName(msMethodFileName));
                return false;
            }

            if (!File.Exists(QuanMethodFileName))
            {
                Report.Output(Reporter.MODE.ERROR, ResourceMgr.GetString("ErrorQuanMethodFileDoesNotExist"), Report.FormatFileName(quanMethodFileName));
                return false;
            }

            return true;

        }

        public override bool StartImport()
        {
            Report.Output(Reporter.MODE.GENERAL, ResourceMgr.GetString("ImportFiles"), GetFormattedFileNames());
            Report.Output(Reporter.MODE.GENERAL, ResourceMgr.GetString("ImportMode"), Report.Format(GetImportMode()));
            Report.Output(Reporter.MODE.GENERAL, ResourceMgr.GetString("AcquisitionMode"), Report.Format(CompoundDatabase.GetAcquisitionMode(transMode)));
            Report.OutputNewLine();

            if (!OkToImport())
                return false;

            if (!ImportMethodFiles())
            {
                Report.Output(Reporter.MODE.ERROR, ResourceMgr.GetString("ErrorUnableToImportMSAndQuanMethodFiles"), GetFormattedFileNames());
                return false;
            }

            // Report records are sent to the summary report even when creating the action data
            // fails, so the user sees the errors collected so far.
            bool createData = CreateActionData();

            // Send all output to the summary report ie report window.
            Report.Records.SendToReport();

            return createData;
        }

        /// <summary>
        /// Builds quantitation details for each quan compound, links them to ion details, then
        /// resolves cross-references; with StopOnError set the first failure returns false,
        /// otherwise failures are recorded and the remaining compounds still run.
        /// </summary>
        public override bool CreateActionData()
        {
            List<IonDetailsData> validIonDetailsData = new List<IonDetailsData>();
            Boolean ok = true;

            // Do the base importers actions.
            if (!base.CreateActionData())
                return false;

            // For each compound in the quan method file.
            for (int index = 0; index < quanMethod.NumberOfRecords; index++)
            {
                // This is the 'class' holding the compounds info.
                CQuanMethod.CQuanCompound quanCompoundData = quanMethod[index];

                string quanCompoundName = quanCompoundData.Name;
                string prepQuanCompoundName = StringUtils.Prepare(quanCompoundName);

                CompoundData compoundData = DataMapHelp.FindCompoundData(prepQuanCompoundName);

                // Error if we cannot find the compound in the internal data structures.
                if (compoundData != null)
                {
                    // Add the CAS number to the compound Data.
                    compoundData["CAS"] = quanCompoundData.CAS;
                }
                else
                {
                    Report.Output(Reporter.MODE.ERROR, ResourceMgr.GetString("ErrorNoMatchingCompound"), Report.Format(quanCompoundName));

                    if (importPrefsGeneral.StopOnError)
                        return false;
                    else
                    {
                        ok = false;
                        continue;
                    }
                }

                IonDetailsData idd = FindIonDetailsForQuanCompound(quanCompoundData, compoundData);
                if (idd == null)
                {
                    Report.Output(Reporter.MODE.ERROR, ResourceMgr.GetString("ErrorNoMatchingIonDetails"), Report.Format(quanCompoundName));

                    if (importPrefsGeneral.StopOnError)
                        return false;
                    else
                    {
                        ok = false;
                        continue;
                    }
                }
                else
                {
                    // Store the matching IonDetailsData so can create list of ones to remove.
                    if(!validIonDetailsData.Contains(idd))
                        validIonDetailsData.Add(idd);
                }

                // If there is a Mass Int data so add it. File has extra formatting (MassList is just mass,int pairs)
                string massIntData = quanCompoundData.MassIntData;
                // Strings of length 0 or 1 are ignored as holding no spectrum.
                if (massIntData != null && massIntData.Length > 1)
                {
                    SpectrumData spectrumActionData = actionDataManager.ActionsDataFactory.CreateSpectrumActionData();
                    spectrumActionData["Spectrum"] = MZArray.GetDBFormatSpectrumString(massIntData);
                    idd["SpectrumID"] = spectrumActionData;
                }

                QuantitationDetailsData quantitationDetailsActionData = DataMapHelp.FindQuantitationDetailsData(idd);

                // We do not know the id of this quantitation detail only what IDD?
                if (quantitationDetailsActionData == null)
                {
                    quantitationDetailsActionData = actionDataManager.ActionsDataFactory.CreateQuantitationDetailsActionData();

                    quantitationDetailsActionData["IonDetailsID"] = idd;
                    
                    quantitationDetailsActionData["MethodID"] = methodData;

                    DataMapHelp.AddToIonDetailsToQuantitationDetailsMap(idd, quantitationDetailsActionData);
                }
                
                // Is there anything that says what type of compound it is? If so add it.
                string compoundTypeName = quanCompoundData.Type;
                if (compoundTypeName.Length != 0)
                    CreateCompoundTypeData(compoundTypeName, quantitationDetailsActionData);

                // Add the general values.
                quantitationDetailsActionData["UseRRT"] = quanCompoundData.UseRRT;
                // The quan method holds a one-based reference while quantitationDetailsIDMap is
                // keyed by zero-based record index, so subtracting 1 lines them up; a stored 0
                // becomes -1, which SwapForReference treats as intentionally unlinked and writes
                // 0.
                quantitationDetailsActionData["RRTRefID"] = quanCompoundData.RelativeRetentionTimeRef - 1;
                quantitationDetailsActionData["RT"] = quanCompoundData.RetentionTime;
                quantitationDetailsActionData["RRT"] = quanCompoundData.RelativeRetentionTime;

                quantitationDetailsActionData["IS1ID"] = quanCompoundData.GetInternalStandard(0);
                quantitationDetailsActionData["IS2ID"] = quanCompoundData.GetInternalStandard(1);
                quantitationDetailsActionData["IS3ID"] = quanCompoundData.GetInternalStandard(2);
                quantitationDetailsActionData["IS4ID"] = quanCompoundData.GetInternalStandard(3);
                quantitationDetailsActionData["IS5ID"] = quanCompoundData.GetInternalStandard(4);
                quantitationDetailsActionData["IS6ID"] = quanCompoundData.GetInternalStandard(5);

                quantitationDetailsActionData["CalRefID"] = quanCompoundData.GetCalCompound();
                quantitationDetailsActionData["UsePPM"] = false;
                quantitationDetailsActionData["MassWindow"] = quanCompoundData.MassWindow;

                if (!CreateQuanIonDetailsData(idd, quantitationDetailsActionData, quanCompoundData))
                {
                    string ionModeStr = "Unknown";
                    // Add some info on the compound the failed so is more informative
                    if (idd.FindData("IonModeID") != null)
                    {
                        int ionModeID = Convert.ToInt32(idd.FindData("IonModeID"));
                        ionModeStr = ionModeHelper.GetIonMode(ionModeID);
                    }

                    Report.Output(Reporter.MODE.ERROR, ResourceMgr.GetString("ErrorQuanIonDetailsCreateFailure"), Report.Format(quanCompoundName), Report.Format(ionModeStr));

                    if (importPrefsGeneral.StopOnError)
                        return false;
                    else
                    {
                        ok = false;
                        continue;
                    }
                }

                // Add the QuantitationDetailID data.
                quantitationDetailsIDMap.Add(index, quantitationDetailsActionData);
                // A compound listed twice reuses its quantitation details, so its entry is set again.
                quanCompoundToQuantitationDetailsMap[prepQuanCompoundName] = quantitationDetailsActionData;
            }

            // Link up the quantitation details table references.
            if (ok)
                ok = CompleteQuantitationTableReferences();

            int quantitationDetailsCount = actionDataManager.QuantitationTablesActionData.QuantitationDetailsData.DataList.Count;
            if (quantitationDetailsCount == 0)
            {
                Report.Output(Reporter.MODE.ERROR, ResourceMgr.GetString("ErrorNoQuantitationDetails"));

                if (importPrefsGeneral.StopOnError)
                    return false;
                else
                    ok = false;
            }

            // Remove the (target)ion detail data we don't use. 
            RemoveUnwantedIonDetails(validIonDetailsData);

            if (ok)
                ReorderTheAquisitionDetails();

            return ok;
        }

        private CompoundTypeData CreateCompoundTypeData(string compoundTypeName, QuantitationDetailsData qdd)
        {
            string compoundTypeNamePrep = StringUtils.Prepare(compoundTypeName);

            // Check if we have already created one of this type, else create it.
            CompoundTypeData ctd = DataMapHelp.FindCompoundTypeData(compoundTypeNamePrep);

            if (ctd == null)
            {
                ctd = actionDataManager.ActionsDataFactory.CreateCompoundTypeActionData();

                ctd["Name"] = compoundTypeName;

                // And add it to the map data.
                DataMapHelp.AddToCompoundTypeDataMap(compoundTypeNamePrep, ctd);
            }

            qdd["CompoundTypeID"] = ctd;

            return ctd;
        }

        private void RemoveUnwantedIonDetails(List<IonDetailsData> validIonDetailsData)
        {
            List<IonDetailsData> invalidIonDetailsDataList = new List<IonDetailsData>();
            foreach (IonDetailsData idd in actionDataManager.AcquisitionTablesActionData.IonDetailsData.DataList)
            {
                if (!validIonDetailsData.Contains(idd))
                    invalidIonDetailsDataList.Add(idd);
            }

            // Removal happens in a second loop because removing from DataList while enumerating it
            // would throw.
            foreach (IonDetailsData idd in invalidIonDetailsDataList)
            {
                actionDataManager.AcquisitionTablesActionData.IonDetailsData.DataList.Remove(idd);
            }
        }

        // Currently we create the details in the same order they appear in our one file but Clarius expects them in a particular order. If order is not correct when importing will get non sense in database.
        private void ReorderTheAquisitionDetails()
        {
            // This runs only when the whole import succeeded, so every quan compound is expected
            // to resolve to its compound and ion details again here.
            for (int index = 0; index < quanMethod.NumberOfRecords; index++)
            {
                // Slot 0 holds the quan trace and slots 1 onward hold target traces in file order;
                // unused slots stay null and are written back as null, clearing any later keys.
                AcquisitionDetailsData[] acquisitionDetails = new AcquisitionDetailsData[QuantifyClassLibrary.CQuanMethod.CQuanCompound.MAX_TARGET_IONS];

                CQuanMethod.CQuanCompound quanCompoundData = quanMethod[index];

                string quanCompoundName = quanCompoundData.Name;
                string prepQuanCompoundName = StringUtils.Prepare(quanCompoundName);

                CompoundData compoundData = DataMapHelp.FindCompoundData(prepQuanCompoundName);

                // Find it
                IonDetailsData iddForQuanCompound = FindIonDetailsForQuanCompound(quanCompoundData, compoundData);

                // Get the acq details for the quan. trace
                string quanTrace = quanCompoundData.QuanTrace;
                acquisitionDetails[0] = GetAcquisitionDetailsData(iddForQuanCompound, quanCompoundData, quanTrace);

                // Get the acq details for all target traces.
                for (int targetIndex = 0; targetIndex < QuantifyClassLibrary.CQuanMethod.CQuanCompound.MAX_TARGET_IONS - 1; targetIndex++)
                {
                    string targetTrace = quanCompoundData.GetTargetTrace(targetIndex);

                    // As trace list is list of quan plus ordered targets if one is empty nothing can follow.
                    if (targetTrace == null || targetTrace.Length == 0)
                        break;

                    acquisitionDetails[targetIndex + 1] = GetAcquisitionDetailsData(iddForQuanCompound, quanCompoundData, targetTrace);
                }

                // Re-add them. so now in correct order.
                for (int detailsIndex = 0; detailsIndex < QuantifyClassLibrary.CQuanMethod.CQuanCompound.MAX_TARGET_IONS; detailsIndex++)
                {
                    // Acquisition detail keys are one-based, so array slot 0 goes to key 1, slot 1
                    // to key 2, and so on.
                    iddForQuanCompound[GetAcquisitionDetailsKey(1 + detailsIndex)] = acquisitionDetails[detailsIndex];
                }
            }
        }

        private IonDetailsData FindIonDetailsForQuanCompound(CQuanMethod.CQuanCompound quanCompound, CompoundData cd)
        {
            if (quanCompound == null)
                return null;

            AcquisitionFunction aFnc = mapperQuanCompoundToAquFunc.FindAcquisitionFunctionFromQuanCompound(quanCompound);

            return FindIonDetailsForAcquisitionFunction(aFnc, cd);
        }

        // If acqFncs ion mode is correct will return the right IonDetailsID data.
        private IonDetailsData FindIonDetailsForAcquisitionFunction(AcquisitionFunction acqFunc, CompoundData cd)
        {
            IonDetailsData idd = null;
            if (acqFunc != null)
            {
                int ionModeID = ionModeHelper.GetIonModeID(acqFunc.FunctionIonMode, acqFunc.FunctionPolarity);
                string ionModeStr = ionModeHelper.GetIonMode(ionModeID);

                // Ion details are looked up by prepared compound name plus the ion mode of the
                // mapped acquisition function, so a function with a different ion mode finds
                // nothing.
                string compoundNamePrep = StringUtils.Prepare((string)cd["Name"]);

                idd = DataMapHelp.FindIonDetailsData(compoundNamePrep, ionModeStr, transMode);
            }

            return idd;
        }

        private bool CompleteQuantitationTableReferences()
        {
            bool ok = true;

            // For each quantitation details row find the id's and it's value.
            for (int qddIndex = 0; qddIndex < actionDataManager.QuantitationTablesActionData.QuantitationDetailsData.DataList.Count; qddIndex++)
            {
                QuantitationDetailsData qdd = actionDataManager.QuantitationTablesActionData.QuantitationDetailsData.DataList[qddIndex];

                // Before this pass RRTRefID, CalRefID and the ISnID keys hold raw ints or compound
                // names from the quan file; this pass replaces each with the
                // QuantitationDetailsData it names, so it must run only after every quan compound
                // has been added to both maps.
                if (!SwapForReference(ref qdd, "RRTRefID"))
                {
                    if (importPrefsGeneral.StopOnError)
                        return false;
                    else
                        ok = false;
                }

                if (!SwapForReference(ref qdd, "CalRefID"))
                {
                    if (importPrefsGeneral.StopOnError)
                        return false;
                    else
                        ok = false;
                }

                // The bound is inclusive, so keys IS1ID up to IS(MAX_IONS+1)ID are tried; keys
                // never set are skipped by SwapForReference because FindData returns null and it
                // returns true.
                for (int index = 0; index <= MSMethod.MAX_IONS; index++)
                {
                    // e.g. key = "IS1ID";
                   string key = "IS" + (1 + index) + "ID";

                   if (!SwapForReference(ref qdd, key))
                   {
                       if (importPrefsGeneral.StopOnError)
                           return false;
                       else
                           ok = false;
                   }
                }
            }

            return ok;
        }

        private bool SwapForReference(ref QuantitationDetailsData qdd, string key)
        {
            if (qdd == null)
            {
                Report.Output(Reporter.MODE.ERROR, ResourceMgr.GetString("ErrorNullQuantitationDetails"));
                return false;
            }

            // Only Int32 and String values are resolved; any other type, including a value already
            // swapped to a QuantitationDetailsData, is reported as having no matching key.
            if (qdd.FindData(key) != null)
            {
                Type refType = qdd[key].GetType();

                if (refType == typeof(Int32))
                {
                    int quanDetailsID = (int)qdd[key];
                    return SwapForReference(ref qdd, key, quanDetailsID);
                }
                else if (refType == typeof(String))
                {
                    // The key is the quan compound name may be that is all we can use though this name should be prepared.
                    string quanDetailsKeyName = (string)qdd[key];
                    string prepQuanDetailsKeyName = StringUtils.Prepare(quanDetailsKeyName);
                    return SwapForReference(ref qdd, key, prepQuanDetailsKeyName);
                }

                Report.Output(Reporter.MODE.ERROR, ResourceMgr.GetString("ErrorQuantitationDetailsNoMatchingKeyFound"), Report.Format(key));
                return false;
            }

            // Value not set hence there's no Quantitation details for this id, so nothing to change.
            return true;
        }

        private bool SwapForReference(ref QuantitationDetailsData qdd, string key, string quanCompoundNameP)
        {
            if (quanCompoundNameP == null || quanCompoundNameP.Length == 0)
            {
                // An empty name means no reference; 0 is written rather than removing the key so
                // the entry still exists for code that tests for it.
                qdd[key] = 0; // also could remove this entry then is no longer there. however some code may want to test for entry/not null to esnure all data present
                return true;
            }

            QuantitationDetailsData refQDD = null;

            // If we did not find a entry for this quantitation details quan compound. Its an error, user needs to know, will fix.
            if (!quanCompoundToQuantitationDetailsMap.TryGetValue(quanCompoundNameP, out refQDD))
            {
                Report.Output(Reporter.MODE.ERROR, ResourceMgr.GetString("ErrorQuantitationDetailsNoMatchingKeyFound"), Report.Format(key));
                return false;
            }

            // replace the value to be the correct reference /dependancy.
            qdd[key] = refQDD;

            return true;
        }

        private bool SwapForReference(ref QuantitationDetailsData qdd, string key, int quantitationDetailsID)
        {
            // A negative ID means we looking for compound(s) not in the method. Hence no quantitation details ie intentionally not linked
            if (quantitationDetailsID < 0)
            {
                qdd[key] = 0;  // also could remove this entry then is no longer there. however some code may want to test for entry/not null to esnure all data present
                return true;
            }

            QuantitationDetailsData refQDD = null;

            // If we did not find a entry for this quantitation details ID. Its an error, user needs to know, will fix.
            if (!quantitationDetailsIDMap.TryGetValue(quantitationDetailsID, out refQDD))
            {
                string cmpdNameStr = "Unknown";
                string ionModeStr = "Unknown";
                // Compound name and ion mode are added to the message only when both can be read
                // back from the row; otherwise only the key is reported.
                if (GetQuantitationDetailsInfo(qdd, ref cmpdNameStr, ref ionModeStr))
                {
                    Report.Output(Reporter.MODE.ERROR, ResourceMgr.GetString("ErrorQuantitationDetailsNoMatchingDataFound"), Report.Format(key), Report.Format(cmpdNameStr), Report.Format(ionModeStr));
                }
                else
                {
                    Report.Output(Reporter.MODE.ERROR, ResourceMgr.GetString("ErrorQuantitationDetailsNoMatchingKeyFound"), Report.Format(key));
                }

                return false;
            }

            // replace the value to be the correct reference /dependancy.
            qdd[key] = refQDD;

            return true;
        }

        private bool GetQuantitationDetailsInfo(QuantitationDetailsData qdd, ref string compoundName, ref string ionModeStr)
        {
            if (qdd == null)
                return false;

            object iDDIDObj = qdd.FindData("IonDetailsID");
            if (iDDIDObj is IonDetailsData)
            {
                IonDetailsData idd = iDDIDObj as IonDetailsData;

                if (idd.FindData("IonModeID") != null)
                {
                    int ionModeID = Convert.ToInt32(idd.FindData("IonModeID"));
                    ionModeStr = ionModeHelper.GetIonMode(ionModeID);
                }

                iDDIDObj = idd.FindData("CompoundID");
                if (iDDIDObj is CompoundData)
                {
                    CompoundData cmpData = iDDIDObj as CompoundData;

                    if ((cmpData.FindData("Name") != null))
                    {
                        compoundName = (string)cmpData.FindData("Name");

                        return true;
                    }
                }
            }

            return false;
        }

        private AcquisitionDetailsData GetAcquisitionDetailsData(IonDetailsData idd, CQuanMethod.CQuanCompound quanCompound, string targetTrace)
        {
            // Returns null for a missing input or for a transition mode that is neither MRM nor
            // SIR; callers treat null as no match.
            if (idd == null || quanCompound == null)
                return null;

            if (CompoundDatabase.IsMRM(transMode))
                return GetMRMAcquisitionDetailsData(idd, quanCompound, targetTrace);
            else if (CompoundDatabase.IsSIR(transMode))
                return GetSIRAcquisitionDetailsData(idd, quanCompound, targetTrace);

            return null;
        }

        private MRMAcquisitionDetailsData GetMRMAcquisitionDetailsData(IonDetailsData idd, CQuanMethod.CQuanCompound quanCompound, string targetTrace)
        {
            // The -1 values are placeholders that the extractor fills; a failed extraction returns
            // null before they are compared.
            MassPair mPair = new MassPair(-1, -1);

            // extract mz pair from the Quan trace
            if (!mapperQuanCompoundToAquFunc.ExtractTraceMassesForMRM(quanCompound, targetTrace, ref mPair))
                return null;

            // mass key / value pair to find a matching entry in the acquisition / ionFuncandChannelDetails
            string[] columns = new string[] { "ParentMass", "ProductMass" };

            for (int index = 1; index <= MSMethod.MAX_IONS; index++)
            {
                string key = GetAcquisitionDetailsKey(index);
              
                //Try the channel. Not found; try the next, etc..
                object acqDetailsObj = idd.FindData(key);

                if (acqDetailsObj != null && acqDetailsObj is AcquisitionDetailsData)
                {
                    // here we want the actual assigned data not the as a particular class type.
                    AcquisitionDetailsData data = idd.FindData(key) as AcquisitionDetailsData;

                    // look for parent and product (MRM requirement) in IonDetailsData
                    if (data.Compare(columns, new object[] { mPair.ParentMass, mPair.ProductMass }))
                        return data as MRMAcquisitionDetailsData;
                }
            }

            return null;
        }

        private SIRAcquisitionDetailsData GetSIRAcquisitionDetailsData(IonDetailsData idd, CQuanMethod.CQuanCompound quanCompound, string targetTrace)
        {
            MassPair mPair = new MassPair(-1, -1);

            // extract mz from the Quan trace
            if (!mapperQuanCompoundToAquFunc.ExtractTraceMassesForSIR(quanCompound, targetTrace, ref mPair))
                return null;

            // mass key / value pair to find a matching entry in the acquisition / ionFuncandChannelDetails
            string[] columns = new string[] { "Mass" };

            for (int index = 1; index <= MSMethod.MAX_IONS; index++)
            {
                string key = GetAcquisitionDetailsKey(index);

                //Try the channel. Not found; try the next, etc..
                object acqDetailsObj = idd.FindData(key);

                if (acqDetailsObj != null && acqDetailsObj is AcquisitionDetailsData)
                {
                    // here we want the actual assigned data not the as a particular class type.
                    AcquisitionDetailsData data = idd.FindData(key) as AcquisitionDetailsData;

                    // look for the mass (SIR requirement) in IonDetailsData
                    if (data.Compare(columns, new object[] { mPair.ParentMass }))
                        return data as SIRAcquisitionDetailsData;
                }
            }

            return null;
        }

        private bool CreateQuanIonDetailsData(IonDetailsData idd, QuantitationDetailsData qdd, CQuanMethod.CQuanCompound quanCompound)
        {
            string[] columns = new string[] { "AcquisitionDetailsID", "Ratio", "UseInResponse"};
                        
            double quanRatio = quanCompound.QuanRatio;
            bool useQuanTrace = quanCompound.UseQuanTrace;
            string quanTrace = quanCompound.QuanTrace;
            string quanCompoundName = quanCompound.Name;
            
            AcquisitionDetailsData acqDetailsData = GetAcquisitionDetailsData(idd, quanCompound, quanTrace);
            if (acqDetailsData == null)
            {
                Report.Output(Reporter.MODE.ERROR, ResourceMgr.GetString("ErrorQuanIonDetailsNoMatchingDataFound"), Report.Format(quanCompoundName), Report.Format(quanTrace), GetFormattedFileNames());
                return false;
            }
            
            // An existing row with the same acquisition details, ratio and use flag is shared
            // instead of creating a duplicate.
            QuanIonDetailsData qidData = actionDataManager.QuantitationTablesActionData.QuanIonDetailsData.Find(columns, new object[] { acqDetailsData, quanRatio, useQuanTrace });
            if (qidData == null)
            {
                qidData = actionDataManager.ActionsDataFactory.CreateQuanIonDetailsActionData();

                qidData["Main"] = true;
                qidData["Ratio"] = quanRatio; 
                qidData["UseInResponse"] = useQuanTrace;
                qidData["AcquisitionDetailsID"] = acqDetailsData;
            }
            
            qdd["QuanIonDetails1ID"] = qidData;


            // Unlike ReorderTheAquisitionDetails this loop allows MAX_TARGET_IONS targets, so the
            // last target key is MAX_TARGET_IONS + 1, which GetQuanIonDetailsKey rejects if it
            // exceeds MSMethod.MAX_IONS.
            for (int targetIndex = 0; targetIndex < QuantifyClassLibrary.CQuanMethod.CQuanCompound.MAX_TARGET_IONS; targetIndex++)
            {
                quanTrace = quanCompound.GetTargetTrace(targetIndex);
                
                // Target traces can have empty entries, if one is empty no more target traces follow so exit the loop, its done.
                if (quanTrace == null || quanTrace.Length == 0)
                    break;

                quanRatio = quanCompound.GetTargetRatio(targetIndex);
                useQuanTrace = quanCompound.GetUseTargetTrace(targetIndex);

                acqDetailsData = GetAcquisitionDetailsData(idd, quanCompound, quanTrace);
                if (acqDetailsData == null)
                {
                    Report.Output(Reporter.MODE.ERROR, ResourceMgr.GetString("ErrorQuanIonDetailsNoMatchingDataFound"), Report.Format(quanCompoundName), Report.Format(quanTrace), GetFormattedFileNames());
                    return false;
                }

                qidData = actionDataManager.QuantitationTablesActionData.QuanIonDetailsData.Find(columns, new object[] { acqDetailsData, quanRatio, useQuanTrace });
                if (qidData == null)
                {
                    qidData = actionDataManager.ActionsDataFactory.CreateQuanIonDetailsActionData();

                    qidData["Main"] = false;
                    qidData["Ratio"] = quanRatio;
                    qidData["UseInResponse"] = useQuanTrace;
                    qidData["AcquisitionDetailsID"] = acqDetailsData;
                }

                // As targetIndex is zero based and key 1 holds the quan trace, the target keys start at 2
                qdd[GetQuanIonDetailsKey(targetIndex+2)] = qidData;
            }

            return true;
        }

        public string GetFormattedFileNames()
        {
            return "\n[" + msMethodFileName + "] and \n[" + quanMethodFileName + "]";
        }

        protected override string GetImportMode()
        {
            return ResourceMgr.GetString("ImportModeMSAndQuanMethodFiles");
        }

        protected string GetQuanIonDetailsKey(int index)
        {
            // Keys run from 1 to MAX_IONS; any other index throws instead of producing a key that
            // the tables do not have.
            if (index >= 1 && index <= MSMethod.MAX_IONS)
                return "QuanIonDetails" + index + "ID"; 

           throw new Exception("Error: QuanIonDetails Key out of range");
        }

        public static string TRACE_SEPERATOR = " > ";
    }
}
