/*
 * Reads an MS method file and turns its MRM or SIR acquisition channels into compound, ion-details
 * and acquisition-details action data for the target compound database. StartImport writes header
 * lines to the report, then calls OkToImport, which checks that the file exists and is writable.
 * ImportMSMethodFile then loads the file and checks that at least one function matches the
 * transfer mode. CreateData walks every function and then every channel in it. dataMapHelper holds
 * the records made so far, so channels that name the same compound or ion mode extend the existing
 * records. The StopOnError preference decides whether the first failure ends the import or
 * failures are only collected, and queued report records are flushed when the import finishes or
 * stops.
 */
using System;
using System.IO;
using System.Windows;

using CompoundDatabaseClassLibrary;
using CompoundDatabaseClassLibrary.Actions;

using ConeVoltageConversionClassLibrary;
using MassSpectrometerClassLibrary;
using MSMethodClassLibrary;
using QuantifyClassLibrary;

using ImporterClassLibrary.Preferences;

using ResourceClassLibrary;
using UtilityClassLibrary;

namespace ImporterClassLibrary
{
	public class MSMethodImporter : ISingleImportable
	{
		protected CompoundDatabase								targetDB;
		/// <summary>
		/// Selects MRM or SIR handling: it decides which function types are imported, which kind of
		/// acquisition details is created, and the value stored as the ion details "Type".
		/// </summary>
		protected CompoundDatabase.TransMode					transMode;
		protected string										msMethodFileName;
		protected MSMethod										msMethod;
		protected IonModeHelper									ionModeHelper;
		/// <summary>
		/// When set, it supplies names for channels that carry no compound name and turns on the
		/// ion mode compatibility check at the end of CreateData; while null, neither happens.
		/// </summary>
		protected QuanCompoundToAcquisitionFunctionMapper		mapperQuanCompoundToAquFunc;


		/// <summary>
		/// The ConversionData constructor replaces this default; its ConvertConeVoltages flag
		/// decides whether cone voltages go through ConeVoltageConversionHelper or are copied as
		/// read.
		/// </summary>
		private readonly	ConversionData		conversionData = new ConversionData();
		/// <summary>
		/// When false, CreateData returns true without creating any data, so an import only loads
		/// and validates the file.
		/// </summary>
		private				bool				enableCreateActionData = true;
		private MSInstrument					sourceInstrument;
		private SummaryViewReporter				reporter;
		/// <summary>
		/// Holds the compounds and ion details created so far, keyed by prepared compound name
		/// (plus ion mode string and transfer mode for ion details), so a compound seen on several
		/// channels becomes one record.
		/// </summary>
		private DataMapHelper					dataMapHelper = new DataMapHelper();
		/// <summary>
		/// When false, IsDataValid still writes its warning for a file with no matching functions
		/// but returns true.
		/// </summary>
		private	bool							errorOnInvalidData = true;
		private bool							updateProgressDetails = true;

		protected ActionDataManager				actionDataManager = null;
		protected GeneralImportPreferences importPrefsGeneral = ImportPreferencesManager.Instance.GeneralImportPrefs; 

		public string MSMethodFileName
		{
			set { msMethodFileName = value; }
			get { return msMethodFileName; }
		}

		public MSMethod MSMethodExperiment
		{
			get { return msMethod; }
		}

		/// <summary>
		/// Distinct ion mode IDs, excluding 0, taken from channels that passed the ion mode check;
		/// CreateData passes this list to the compatibility check.
		/// </summary>
		private System.Collections.Generic.List <int> ionModeIDsAlreadyProcessed = new System.Collections.Generic.List <int> (); 

		public bool		EnableCreateActionData
		{
			get { return enableCreateActionData; }
			set { enableCreateActionData = value; }
		}

		public DataMapHelper	DataMapHelp
		{
			get { return dataMapHelper; }
		}

		public bool		ErrorOnInvalidData
		{
			get { return errorOnInvalidData; }
			set { errorOnInvalidData = value; }
		}

		public bool		UpdateProgressDetails
		{
			get { return updateProgressDetails; }
			set { updateProgressDetails = value; }
		}

		public MSInstrument	SourceInstrument
		{
			get { return sourceInstrument; }
		}

		/// <summary>
		/// Builds everything through the private constructor, then records the method file that
		/// OkToImport and ImportMSMethodFile will read.
		/// </summary>
		public MSMethodImporter(CompoundDatabase targetDB, CompoundDatabase.TransMode transMode,
									IonModeDataset ionModeDS, string msMethodFileName, bool exportHeaderAndFooter, 
									MSInstrument sourceInstrument, MSInstrument targetInstrument) :
			this(targetDB, transMode, ionModeDS, sourceInstrument, targetInstrument)
		{
			this.msMethodFileName = msMethodFileName;
			this.sourceInstrument = sourceInstrument;
		}

		/// <summary>
		/// Same as the constructor above, then replaces the default ConversionData with the
		/// supplied one, which controls cone voltage conversion.
		/// </summary>
		public MSMethodImporter(CompoundDatabase targetDB, CompoundDatabase.TransMode transMode, 
									IonModeDataset ionModeDS, string msMethodFileName, bool exportHeaderAndFooter, 
									MSInstrument sourceInstrument, MSInstrument targetInstrument, ConversionData data) :
			this(targetDB, transMode, ionModeDS, msMethodFileName, exportHeaderAndFooter, sourceInstrument, 
					targetInstrument)
		{
			conversionData = data;
		}

		/// <summary>
		/// When MSMethod construction fails, the error is reported and logged and msMethod stays
		/// null. The reporter is created first, so that it can take the error.
		/// </summary>
		private MSMethodImporter(CompoundDatabase targetDB, CompoundDatabase.TransMode transMode, 
									IonModeDataset ionModeDS, MSInstrument sourceInstrument, 
									MSInstrument targetInstrument)
		{
			this.targetDB = targetDB;
			this.transMode = transMode;
			reporter = new SummaryViewReporter();

			actionDataManager = new ActionDataManager(targetDB);
			ionModeHelper = new IonModeHelper(ionModeDS);
			this.sourceInstrument = sourceInstrument;

			try
			{
				// If this throws, msMethod stays null and the error goes to the reporter created
				// just above.
				msMethod = new MSMethod(sourceInstrument, targetInstrument);
			}
			catch (Exception e)
			{
				Report.Output(Reporter.MODE.ERROR, ResourceMgr.GetString("ErrorUnableToCreateMSMethodFile"), e.ToString());
				UtilityClassLibrary.Logger.LOGGER.HandleException(e);
			}
		}

		/// <summary>
		/// Disposal runs from the finalizer as well; because Dispose nulls each field it releases,
		/// calling it again after an explicit Dispose does nothing.
		/// </summary>
		~MSMethodImporter()
		{
			Dispose();
		}

		public virtual void	 Dispose()
		{
			if (msMethod != null)
			{
				msMethod.Dispose();
				msMethod	= null;
			}

			if (reporter != null)
			{
				reporter.Dispose();
				reporter	= null;
			}
		}

		/// <summary>
		/// Functions are numbered from 1 to the count inclusive, and the first function whose type
		/// matches transMode makes the data valid. Example: an SIR import of a file that holds only
		/// MRM functions finds no match, so it writes the warning and returns false unless
		/// ErrorOnInvalidData is off.
		/// </summary>
		public virtual bool IsDataValid()
		{
			uint count = msMethod.GetFunctionCount();
			for (uint i = 1; i <= count; i++)
			{
				AcquisitionFunction acqFunc = msMethod.GetFunction(i);
				if (IsFunctionModeValid(acqFunc)) return true;
			}

			{
				Report.Output(Reporter.MODE.WARNING, ResourceMgr.GetString("ErrorNoMSMethodFunctionTypes"), 
								Report.Format(msMethodFileName), 
								Report.Format(CompoundDatabase.GetAcquisitionMode(transMode))
						);
			}

			if (ErrorOnInvalidData) return false;

			return true;
		}

		protected bool ImportMSMethodFile()
		{
			// A load failure returns false without the validity check; StartImport reports the
			// same generic error for either failure.
			if (!msMethod.LoadMethodFile(msMethodFileName)) return false;
			return IsDataValid();
		}

		public SummaryViewReporter Report
		{
			get { return reporter; }
		}

		/// <summary>
		/// Rejects a read-only file as well as a missing one, and reports each with the file name.
		/// </summary>
		public virtual  bool OkToImport()
		{
			if (!File.Exists(msMethodFileName))
			{
				Report.Output(Reporter.MODE.ERROR, ResourceMgr.GetString("ErrorMSMethodFileDoesNotExist"),	
						Report.FormatFileName(msMethodFileName));
				return false;
			}
			FileInfo f = new FileInfo(msMethodFileName);
			if ((f.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly) 
			{
				Report.Output(Reporter.MODE.ERROR, ResourceMgr.GetString("ErrorMSMethodFileIsReadOnly"),	
						Report.FormatFileName(msMethodFileName));
				return false;
			}
			return true;
		}

		private void UpdateProgress(float val)
		{
			if(updateProgressDetails)
				Reporter.ProgressUpdater(val);
		}

		/// <summary>
		/// The header lines are written before any check, so the report shows the file, mode and
		/// instrument even when the import stops early. Progress goes to 0, then 5 after the file
		/// checks, and CreateData moves it on with its own stepper.
		/// </summary>
		public virtual bool StartImport()
		{
			Report.Output( Reporter.MODE.GENERAL, ResourceMgr.GetString("ImportFile"), Report.Format(msMethodFileName));
			Report.Output( Reporter.MODE.GENERAL, ResourceMgr.GetString("ImportMode"), Report.Format(GetImportMode()));
			Report.Output( Reporter.MODE.GENERAL, ResourceMgr.GetString("AcquisitionMode"), 
							Report.Format(CompoundDatabase.GetAcquisitionMode(transMode)));
			// A null source instrument is shown as "Unknown" instead of failing.
			string instrName = SourceInstrument != null ? SourceInstrument.InstrumentTitle : "Unknown";
			Report.Output( Reporter.MODE.GENERAL, ResourceMgr.GetString("SourceInstrument"), 
							Report.Format(instrName));
			Report.OutputNewLine();

			UpdateProgress(0);
			if (!OkToImport()) return false;
			UpdateProgress(5);
			if (!ImportMSMethodFile()) 
			{
				Report.Output(Reporter.MODE.ERROR, ResourceMgr.GetString("ErrorUnableToImportMSMethodFile"),	
						Report.FormatFileName(msMethodFileName));
				return false;
			}

			return CreateActionData();
		}

		/// <summary>
		/// Times CreateData and writes the elapsed milliseconds to debug output; the result is
		/// returned unchanged.
		/// </summary>
		public virtual bool CreateActionData()
		{
			bool			success		= false;

			{
				StopWatch	stopWatch	= new StopWatch();

				stopWatch.Start();

				success = CreateData();

				QPDebug.WriteLine("Import        - Time Taken:" + stopWatch.GetElapsedTimeMS() + " mS");
			}

			return success;
		}

		protected virtual bool CreateData()
		{
			if (!EnableCreateActionData) return true;

			bool success = true;

			// Setup custom progress bar:
			uint count = msMethod.GetFunctionCount();
			// On each function the stepper is asked whether to advance, and the value it returns
			// is passed to UpdateProgress.
			BusyControlStepper msMethodProgress = new BusyControlStepper(10, 30, count);

			// Create data:
			for (uint funcCount = msMethod.GetFunctionCount(), n = 1; n <= funcCount; n++)
			{
				if (msMethodProgress.ShouldMoveToNextStep((int)n))
					UpdateProgress(msMethodProgress.MoveToNextStep());

				AcquisitionFunction acqFunc = msMethod.GetFunction(n);
				if (!CreateActionData(acqFunc, n))
				{
					// Queued records are sent before the early return so the warnings collected so
					// far still reach the report.
					if (importPrefsGeneral.StopOnError) {
						Report.Records.SendToReport();
						return false;
                    }
                    // Without StopOnError the loop goes on to the next function, and the whole
                    // import returns false at the end.
                    success = false;
				}
			}

			// Check for ionMode incompatibilities:
			if (mapperQuanCompoundToAquFunc != null)
			{
				System.Collections.Generic.List <int> incompatibleIonModes = new System.Collections.Generic.List <int> (); 
				// The check runs over every ion mode recorded during the loop, and the
				// incompatible IDs come back through the ref list for the error message.
				bool compatible = ionModeHelper.AreIonModesCompatible(ionModeIDsAlreadyProcessed, ref incompatibleIonModes);
				if (!compatible)
				{
					string names = ionModeHelper.Format (incompatibleIonModes, ", ");
					Report.OutputNewLine();
					Report.Output(
							Reporter.MODE.ERROR,
							ResourceMgr.GetString("ErrorIonModeIncompatibilities"),
							Report.Format(names)
						);

					if (importPrefsGeneral.StopOnError)
					{
						Report.Records.SendToReport();
						return false;
					}
					success = false;
				}
			}
			
			// Report.Records gathers per-compound items, such as ion mode, duplicate and maximum
			// acquisition warnings, and they reach the report only here or at an early stop.
			Report.Records.SendToReport();
			return success;
		}

		/// <summary>
		/// A null function is an error. A function whose type does not match transMode is skipped
		/// and counts as success, so a file that mixes MRM and SIR imports only the matching kind.
		/// Channels are numbered from 0 here, while functions are numbered from 1.
		/// </summary>
		protected bool CreateActionData(AcquisitionFunction acqFunc, uint funcNumber)
		{
			if (acqFunc == null) 
			{
				Report.Output(Reporter.MODE.ERROR, ResourceMgr.GetString("ErrorNullAcquisitionFunction"));
				return false;
			}
			if (!IsFunctionModeValid(acqFunc)) return true;

			bool success = true;

			uint			numChannels = acqFunc.GetNumChannels();
			for (uint i = 0; i < numChannels; i++)
			{
				if (!CreateActionData(acqFunc, funcNumber, i))
				{
					if (importPrefsGeneral.StopOnError) return false;
					success = false;
				}
			}
			return success;
		}

		/// <summary>
		/// A function is valid only when both the transfer mode and the function type are MRM, or
		/// both are SIR.
		/// </summary>
		private bool IsFunctionModeValid(AcquisitionFunction acqFunc)
		{
			if (acqFunc == null) return false;

			MSDefinitions.FunctionType funcType = acqFunc.FunctionType;
			if (CompoundDatabase.IsMRM(transMode) && msMethod.IsMRM(funcType)) return true;
			if (CompoundDatabase.IsSIR(transMode) && msMethod.IsSIR(funcType)) return true;
			return false;
		}

		private bool CreateActionData(AcquisitionFunction acqFunc, uint funcNumber, uint channel)
		{
			bool success = true;

			// Create CompoundData.
			string	compoundName = acqFunc.GetCompoundName(channel);
			// The prepared name is the map key and the stored Name; the raw name is used in report
			// messages.
			string	compoundNameP = StringUtils.Prepare(compoundName);
			// The quantify-compound name is used only when the channel has no name of its own and
			// a mapper is set.
			if (compoundNameP.Length == 0 && mapperQuanCompoundToAquFunc != null)
			{
				CQuanMethod.CQuanCompound qc = mapperQuanCompoundToAquFunc.FindQuanCompoundFromAcquisitionFunction(
						acqFunc, channel);
				if (qc != null)
				{
					compoundName = qc.Name;
					compoundNameP = StringUtils.Prepare(compoundName);
				}
			}
			if (compoundNameP.Length == 0)
			{
				// The channel is shown as channel+1 in this warning, while ReportWhereData and the
				// other messages pass it unchanged.
				Report.Output(Reporter.MODE.WARNING, ResourceMgr.GetString("ErrorCompoundWithNoName"),	
						Report.Format(funcNumber.ToString()),
						Report.Format((float)(channel+1)), 
						ResourceMgr.GetString("ImportModeMSMethodFile"));
				Report.Output(Reporter.MODE.GENERAL, ReportWhereData(acqFunc, funcNumber, channel));
				return false;
			}

			// The compound is created or updated before the ion mode check below, so its record
			// exists even when that check rejects the channel.
			CompoundData	compoundData = dataMapHelper.FindCompoundData(compoundNameP);
            if (compoundData == null)
            {
                compoundData = actionDataManager.ActionsDataFactory.CreateCompoundActionData();
                compoundData["Name"] = compoundNameP;
                dataMapHelper.AddToCompoundMap(compoundNameP, compoundData);         
				UpdateCompound(compoundData, acqFunc, channel, true);
            }
			else
			{
				UpdateCompound(compoundData, acqFunc, channel, false);
			}

			// Add compoundData to IonDetailsData.
			// A channel whose ion mode is not valid is skipped: it has no ion mode to store. The
			// caller goes on to the next channel unless StopOnError is set.
			if (!IsIonModeValid(compoundNameP, compoundName, acqFunc, channel)) 
			{
				return false;
			}

			// IsIonModeValid has already rejected -1, and an ID of 0 is kept out of the processed
			// list.
			int ionModeID = ionModeHelper.GetIonModeID(acqFunc.FunctionIonMode, acqFunc.FunctionPolarity);

			// Mark off added IonModeIDs
			if (!ionModeIDsAlreadyProcessed.Contains (ionModeID) && ionModeID != 0)
				ionModeIDsAlreadyProcessed.Add (ionModeID);   
			
			string ionModeStr = ionModeHelper.GetIonMode (ionModeID);
            // A new ion details record links the compound, stores transMode as an int Type and the
            // ion mode ID, and is mapped by name, ion mode and transfer mode.
            IonDetailsData ionDetailsData = dataMapHelper.FindIonDetailsData(compoundNameP, ionModeStr, transMode);
            if (ionDetailsData == null)
            {
                ionDetailsData = actionDataManager.ActionsDataFactory.CreateIonDetailsActionData();
                ionDetailsData["CompoundID"] = compoundData;
                ionDetailsData["Type"] = (int)transMode;
                ionDetailsData["IonModeID"] = ionModeID;
                dataMapHelper.AddCompoundToIonDetailsData(compoundNameP, ionModeStr, transMode, ionDetailsData);   
            }

			// Add AcquisitionDetails to IonDetailsData.
			AcquisitionDetailsData acquisitionDetailsData = null;
			// Gets the first free key from "AcquisitionDetails1" to the MAX_IONS key; null means
			// every slot for this compound and ion mode is already taken.
			string akey = GetNextAcquisitionDetailsDataKey(ionDetailsData);
			if (akey == null)
			{
				// Report only one of these per compound-ionmode.
				Report.Records.Add(compoundName, new RecordItem(Reporter.MODE.WARNING, 
						ResourceMgr.GetString("ErrorMaximumAcquisitions"),	
						Report.Format(compoundName), Report.Format(ionModeStr)));
				Report.Records.Add(compoundName, new RecordItem(Reporter.MODE.GENERAL, 
						ReportWhereData(acqFunc, funcNumber, channel)));

				if (importPrefsGeneral.StopOnError)
					return false;
				success = false;
			}
			else if (!CreateAcquisitionDetailsData(compoundName, ionModeStr, akey, ref ionDetailsData, 
													acqFunc, channel, ref acquisitionDetailsData))
			{
				if (importPrefsGeneral.StopOnError)
					return false;
				success = false;
			}

			return success;
		}

		/// <summary>
		/// An ID of -1 means the helper could not map the function's ion mode and polarity.
		/// Otherwise the ion mode string must exist on MSGlobals.CurrentInstrument, not on
		/// SourceInstrument. Each rejection is queued as a record under the prepared name, and the
		/// function number is looked up for the message.
		/// </summary>
		private bool IsIonModeValid(string compoundNameP, string compoundName, AcquisitionFunction acqFunc, uint channel)
		{
			int ionModeID = ionModeHelper.GetIonModeID(acqFunc.FunctionIonMode, acqFunc.FunctionPolarity);
			string ionMode = ionModeHelper.GetIonMode(ionModeID);
			if (ionModeID == -1)
			{
				int funcNumber = msMethod.GetFunctionNumber(acqFunc);
				Report.Records.Add(compoundNameP, new RecordItem(Reporter.MODE.WARNING, ResourceMgr.GetString("ErrorInvalidIonModeForMS"),	
						Report.Format(compoundName), Report.Format(funcNumber.ToString()), 
						Report.Format((float)channel), Report.Format(ionMode)));
				return false;
			}
			else 
			{
				IonModeData iod = MSGlobals.CurrentInstrument.IonModes.FindIonModeData(ionMode, false);
				if (iod == null)
				{
					int funcNumber = msMethod.GetFunctionNumber(acqFunc);
					Report.Records.Add(compoundNameP, new RecordItem(Reporter.MODE.WARNING, ResourceMgr.GetString("ErrorUnsupportedIonModeForInstrumentForMS"),	
							Report.Format(compoundName),Report.Format(funcNumber.ToString()),  Report.Format((float)channel), 
							Report.Format(MSGlobals.CurrentInstrument.InstrumentName), Report.Format(ionMode)));
					return false;
				}
			}
			return true;
		}


		/// <summary>
		/// Returns the first gap, not the slot after the last used one. Example: if keys 1 and 3
		/// are present, it returns "AcquisitionDetails2".
		/// </summary>
		protected string GetNextAcquisitionDetailsDataKey(IonDetailsData idd)
		{
			for (int i = 1; i <= MSMethod.MAX_IONS; i++)
			{
				string key = GetAcquisitionDetailsKey(i);
				if (!idd.ContainsKey(key))
					return key;
			}
			return null;
		}

		/// <summary>
		/// Throws for an index outside 1 to MAX_IONS; every caller here loops only within that
		/// range.
		/// </summary>
		protected string GetAcquisitionDetailsKey(int index)
		{
			if (index >= 1 && index <= MSMethod.MAX_IONS)
				return "AcquisitionDetails" + index;
			throw new Exception("Error: AcquisitionDetails Key out of range");
		}

		/// <summary>
		/// Returns false when the key is already present, when the mode is neither MRM nor SIR,
		/// when a matching trace exists, or when cone voltage conversion fails. On success the new
		/// details are stored under the key and returned through add. When converting, add is
		/// handed to the helper instead of CV being assigned here.
		/// </summary>
		private bool CreateAcquisitionDetailsData(string compoundName, string ionModeStr, string key, 
													ref IonDetailsData idd, AcquisitionFunction acqFunc, 
													uint channel, ref AcquisitionDetailsData add)
		{
			if (!idd.ContainsKey(key))
			{
				ConeVoltageConversionHelper conversionHelper = new ConeVoltageConversionHelper(conversionData.InstrumentMapping, Report);
				if (CompoundDatabase.IsMRM(transMode))
				{
					if (DoMRMTracesAlreadyExist(compoundName, ionModeStr, key, idd, acqFunc, channel)) return false;

					add = actionDataManager.ActionsDataFactory.CreateMRMAcquisitionDetailsActionData();
					add["ParentMass"] = (float)acqFunc.GetSirMass(channel);
					add["ProductMass"] = (float)acqFunc.GetSirMass2(channel);

					if (conversionData.ConvertConeVoltages)
					{
                        if (!conversionHelper.ConvertConeVoltage(compoundName, acqFunc.GetConeVoltage(channel), add))
                            return false;
                    }
                    else
                    {
						add["CV"] = acqFunc.GetConeVoltage(channel);
					}
					add["CE"] = acqFunc.GetCollisionEnergy(channel);
					idd[key] = add;
					return true;
				}
				else if (CompoundDatabase.IsSIR(transMode))
				{
					if (DoSIRTracesAlreadyExist(compoundName, ionModeStr, key, idd, acqFunc, channel)) return false;

					add = actionDataManager.ActionsDataFactory.CreateSIRAcquisitionDetailsActionData();
					add["Mass"] = (float)acqFunc.GetSirMass(channel);

					if (conversionData.ConvertConeVoltages)
					{
                        if (!conversionHelper.ConvertConeVoltage(compoundName, acqFunc.GetConeVoltage(channel), add))
                            return false;
                    }
                    else
                    {
						add["CV"] = acqFunc.GetConeVoltage(channel);
					}
					idd[key] = add;
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// An existing MRM entry counts as a duplicate only when both its parent and its product
		/// mass fall in range; IsWithinRange returning 0 is read as within range. Example: with
		/// 300.1/150.2 stored, another 300.1/150.2 is reported and skipped, but 300.1/151.0 becomes
		/// a new entry.
		/// </summary>
		private bool DoMRMTracesAlreadyExist(string compoundName, string ionModeStr, string key, 
												IonDetailsData idd, AcquisitionFunction acqFunc, uint channel)
		{
			float parentMass = (float)acqFunc.GetSirMass(channel);
			float productMass = (float)acqFunc.GetSirMass2(channel);
			Limits <float> parentRange = GetMassLimits(parentMass);
			Limits <float> productRange = GetMassLimits(productMass);

			for (int i = 1; i <= MSMethod.MAX_IONS ; i++)
			{
				string aKey = GetAcquisitionDetailsKey(i);
				AcquisitionDetailsData add = idd.FindData(aKey) as AcquisitionDetailsData;
				if (add != null && add is MRMAcquisitionDetailsData)
				{
					MRMAcquisitionDetailsData mad = add as MRMAcquisitionDetailsData;
					if ((parentRange.IsWithinRange(Convert.ToSingle(mad["ParentMass"]))==0) &&
						(productRange.IsWithinRange(Convert.ToSingle(mad["ProductMass"]))==0))
					{
						int funcNumber = msMethod.GetFunctionNumber(acqFunc);
						Report.Records.Add(compoundName, new RecordItem(Reporter.MODE.WARNING, ResourceMgr.GetString("ErrorMRMAcquisitionsExistsMS"), 
							Report.Format(compoundName), Report.Format(ionModeStr), Report.Format(funcNumber.ToString()), Report.Format((float)channel),
							Report.Format(parentMass), Report.Format(productMass)));
						
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Minimum and maximum are both the mass itself, so the duplicate checks match only equal
		/// float values.
		/// </summary>
		private Limits<float>	GetMassLimits(float mass)
		{
			return new Limits<float>(mass, mass);
		}

		/// <summary>
		/// Like the MRM check, but only the single Mass is compared, against existing SIR entries.
		/// </summary>
		private bool DoSIRTracesAlreadyExist(string compoundName, string ionModeStr, string key, 
												IonDetailsData idd, AcquisitionFunction acqFunc, uint channel)
		{
			float parentMass = (float)acqFunc.GetSirMass(channel);
			Limits <float> parentRange = GetMassLimits(parentMass);

			for (int i = 1; i <= MSMethod.MAX_IONS ; i++)
			{
				string aKey = GetAcquisitionDetailsKey(i);
				AcquisitionDetailsData add = idd.FindData(aKey) as AcquisitionDetailsData;
				if (add != null && add is SIRAcquisitionDetailsData)
				{
					SIRAcquisitionDetailsData sad = add as SIRAcquisitionDetailsData;
					if ((parentRange.IsWithinRange(Convert.ToSingle(sad["Mass"]))==0) )
					{
						int funcNumber = msMethod.GetFunctionNumber(acqFunc);
						Report.Records.Add(compoundName, new RecordItem(Reporter.MODE.WARNING, ResourceMgr.GetString("ErrorSIRAcquisitionsExistsMS"), 
							Report.Format(compoundName), Report.Format(ionModeStr), Report.Format(funcNumber.ToString()), Report.Format((float)channel),
							Report.Format(parentMass)));
						
						return true;
					}
				}
			}
			return false;
		}

		public ActionDataManager ActionDataMgr
		{
			get { return actionDataManager; }
		}

		/// <summary>
		/// Formula text that parses as a float is treated as a mass. A new compound stores it in
		/// Mass and blanks Formula, or the reverse, and takes its Info from the channel comment.
		/// For an existing compound, a field whose stored value differs from this channel's value
		/// is blanked, so values that conflict across channels leave it empty. Example: "C6H6"
		/// followed by "C7H8" leaves Formula "".
		/// </summary>
		private void UpdateCompound(CompoundData cd, AcquisitionFunction acqFunc, uint channel, bool isNew)
		{
			bool isMass = false;
			float mass;
			string formula = acqFunc.GetCompoundFormula(channel); 
			if (Single.TryParse(formula, out mass))
			{
				isMass = true;
			}
			if (isNew)
			{
				if (isMass)
				{	
					cd["Formula"] = ""; 
					cd["Mass"] = formula;
				}
				else
				{
					cd["Formula"] = formula;
					cd["Mass"] = "";
				} 
				cd["Info"] = acqFunc.GetCompoundComment(channel); 
			}
			else
			{
				// Once we've determine if this is a formula or a mass, do not change this.
				if (isMass)
				{
					if (!cd["Mass"].Equals(formula)) cd["Mass"] = "";
				}
				else
				{
					if (!cd["Formula"].Equals(formula)) cd["Formula"] = "";
				}

				if (!cd["Info"].Equals(acqFunc.GetCompoundComment(channel))) cd["Info"] = "";
			}
		}

		/// <summary>
		/// Gives the import mode label that StartImport writes in the report header; subclasses can
		/// override it.
		/// </summary>
		protected virtual string GetImportMode()
		{
			return ResourceMgr.GetString("ImportModeMSMethodFile");
		}

		/// <summary>
		/// Builds the location text from the function number and the channel as passed, with the
		/// third format argument left empty.
		/// </summary>
		private string ReportWhereData(AcquisitionFunction acqFunc, uint funcNumber, uint channel)
		{
			string 	format	= ResourceMgr.GetString("WhereFunctionData");
			object[]	args	= new object[3]{ Report.Format((float)funcNumber),
				Report.Format((float)channel), ""};
			return StringUtils.GetFormatted(format, args);
		}
	}
}
