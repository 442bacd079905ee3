/*
 * Turns records read from a compound library into action data for a compound database. StartImport
 * writes header lines to the report, then calls the subclass's OkToImport and ImportFile, which
 * must fill recordList, and then CreateActionData walks the records. In COMPOUNDS_ONLY mode each
 * record creates or reuses a compound keyed by its prepared name. In the other two modes the
 * record also gets ion details for the fixed "ES+" ion mode and one acquisition under the next
 * free key. Errors are queued per compound on the SummaryViewReporter and flushed with
 * Report.Records.SendToReport, and the StopOnError preference decides whether the first failed
 * record ends the run.
 */
using System;
using System.Collections.Generic;
using System.Text;

using MassLynxClassLibrary;
using NistClassLibrary;
using MassSpectrometerClassLibrary;

using ResourceClassLibrary;
using UtilityClassLibrary;
using CompoundDatabaseClassLibrary;
using CompoundDatabaseClassLibrary.Actions;
using MSMethodClassLibrary;

namespace ImporterClassLibrary
{
	/// <summary>
	/// Currently supports MassLynx and Nist library import.
	/// </summary>
	public abstract class LibraryImporter : BaseImporter, ISingleImportable
	{
		/// <summary>
		/// CreateData uses this value to pick each record's path, and GetImportMode uses it to pick
		/// the report label. SIR and TOF both take the compounds-and-ion-details path and differ
		/// only in the flag passed to it.
		/// </summary>
		public enum IMPORT_MODE
		{
			COMPOUNDS_ONLY = 0,
			COMPOUNDS_AND_IONDETAILS_SIR = 1,
			COMPOUNDS_AND_IONDETAILS_TOF = 2
		}

		/// <summary>
		/// Stays null until ImportFile fills it. CreateData reads its Count without a null check,
		/// so ImportFile must succeed first, which StartImport enforces.
		/// </summary>
		protected List<ILibraryRecord> recordList = null;
		protected IMPORT_MODE importMode;
		protected ActionDataManager actionDataManager;
		/// <summary>
		/// Every imported record is filed under this one ion mode; this class never reassigns it.
		/// </summary>
		private string ionModeStr = "ES+";
		/// <summary>
		/// When true, a compound name already in the data map is renamed with a " Duplicate" suffix
		/// instead of merging into the existing compound.
		/// </summary>
		protected bool onlyAllowUniqueCompoundNames = false;
		// Output reporter.
		private SummaryViewReporter reporter;

		public abstract String GetLibraryName();
		/// <summary>
		/// Must fill recordList and return false on failure. StartImport reports any false result
		/// as an invalid delimiter file.
		/// </summary>
		public abstract bool ImportFile();

		public ActionDataManager ActionDataMgr
		{
			get { return actionDataManager; }
		}

		#region Constructors and destructors

		/// <summary>
		///  Constructor.
		/// </summary>
		protected LibraryImporter(CompoundDatabase targetDB, CompoundDatabase.TransMode transMode, IonModeDataset ionModeDS, IMPORT_MODE importMode, String importFileName)
			: base(targetDB, transMode, ionModeDS, importFileName)
		{
			this.importMode = importMode;
			// Its ActionsDataFactory creates every compound, ion-details and acquisition action
			// data item built here.
			this.actionDataManager = new ActionDataManager(targetDB);
			reporter = new SummaryViewReporter();
		}

		// Used for finalization.
		~LibraryImporter()
		{
			Dispose();
		}

		/// <summary>
		/// Need to dispose off records.
		/// </summary>
		public virtual void Dispose()
		{
			Report.Dispose();
		}

		#endregion

		/// <summary>
		/// Checks if the Library can be Imported.
		/// </summary>
		public virtual bool OkToImport()
		{
			// The base refuses, so StartImport stops unless a subclass overrides this check.
			return false;
		}

		/// <summary>
		/// The records are valid once ImportFile has filled recordList.
		/// </summary>
		public virtual bool IsDataValid()
		{
			return recordList != null;
		}

		protected void UpdateProgress(float val)
		{
			// The progress callback is optional. The overall scale runs 0 before the checks and 5
			// after them, then steppers over 10–20 while loading (MassLynx subclass) and 20–30
			// here while creating data.
			if (Reporter.ProgressUpdater != null)
				Reporter.ProgressUpdater(val);
		}

		/*++
			Function Name	:	StartImport
			Description		:	Imports Library into CompoundDatabase
			Return Type		:	Success/Failure
			Argument        :	None
		--*/
		public virtual bool StartImport()
		{
			// The header goes out before any check, so even a refused import shows the file, mode,
			// acquisition mode and instrument.
			Report.Output(Reporter.MODE.GENERAL, ResourceMgr.GetString("ImportFile"), Report.Format(importFileName));
			Report.Output(Reporter.MODE.GENERAL, ResourceMgr.GetString("ImportMode"), Report.Format(GetImportMode()));
			Report.Output(Reporter.MODE.GENERAL, ResourceMgr.GetString("AcquisitionMode"), Report.Format(CompoundDatabase.GetAcquisitionMode(transMode)));
			String instrumentName = MSGlobals.CurrentInstrument != null ? MSGlobals.CurrentInstrument.InstrumentTitle : "Unknown";
			Report.Output(Reporter.MODE.GENERAL, ResourceMgr.GetString("SourceInstrument"), Report.Format(instrumentName));
			Report.OutputNewLine();

			UpdateProgress(0);

			if (OkToImport() == false)
				return false;

			UpdateProgress(5);

			// Every false return from ImportFile, whatever its cause, is reported with the same
			// delimiter-file message.
			if (ImportFile() == false)
			{
				Report.Output(Reporter.MODE.ERROR, ResourceMgr.GetString("ErrorInvalidDelimiterFile"), Report.Format(importFileName));
				return false;
			}

			bool ok = CreateActionData();

			// Flush pending records.
			Report.Records.SendToReport();


			return ok;
		}

		/*++
			Function Name	:	CreateActionData
			Description		:	Saves DataMap into CompoundDatabase
								i.e. creates data actions for insertion
			Return Type		:	Success/Failure
			Argument        :	None
		--*/
		public bool CreateActionData()
		{
			bool result = false;

			StopWatch timer = new StopWatch();
			timer.Start();
			try
			{
				result = CreateData();
			}
			catch (Exception e)
			{
				throw e;
			}
			// An exception skips this timing line, because the catch rethrows.
			QPDebug.WriteLine("Import        - Time Taken:" + timer.GetElapsedTimeMS().ToString() + " mS");

			return result;
		}

		protected virtual bool CreateData()
		{
			bool resultOverall = true;

			BusyControlStepper bcs;
			// Progress moves from 20 to 30 across the records.
			bcs = new BusyControlStepper(20, 30, recordList.Count);

			UInt32 count = (UInt32)recordList.Count;
			for (int i = 0; i < count; ++i)
			{
				// Update progress
				if (bcs.ShouldMoveToNextStep(i))
					UpdateProgress(bcs.MoveToNextStep());

				ILibraryRecord libraryRec = recordList[i];
				bool resultThis = false;
				// This switch has no default, so an importMode outside the enum leaves resultThis
				// false and the record counts as failed.
				switch (importMode)
				{
					case IMPORT_MODE.COMPOUNDS_AND_IONDETAILS_SIR:
						resultThis = ImportCompoundsAndIonModes(libraryRec, i, false);
						break;
					case IMPORT_MODE.COMPOUNDS_AND_IONDETAILS_TOF:
						resultThis = ImportCompoundsAndIonModes(libraryRec, i, true);
						break;
					case IMPORT_MODE.COMPOUNDS_ONLY:
						resultThis = ImportCompoundsOnly(libraryRec, i);
						break;
				}
				// On fail, early exit
				if (resultThis == false)
				{
					// With StopOnError set, queued messages are flushed and the run ends at the
					// first failed record. Otherwise the loop goes on and only the overall result
					// turns false. For example, with three records where the second fails, all
					// three are processed and the method returns false.
					if (importPrefsGeneral.StopOnError)
					{
						Report.Records.SendToReport();
						return false;
					}
					resultOverall = false;
				}
			}

			// Flush pending records.
			Report.Records.SendToReport();

			return resultOverall;
		}

		private bool ImportCompoundsOnly(ILibraryRecord libraryRec, int indexRec)
		{
			CompoundData cd = null;
			String compoundName = "";
			String compoundNameP = "";

			// CreateCompoundData overwrites both name strings from the record, so these empty
			// values are only placeholders.
			return CreateCompoundData(libraryRec, indexRec, ref cd, ref compoundName, ref compoundNameP);
		}

		private bool ImportCompoundsAndIonModes(ILibraryRecord libraryRec, int indexRec, bool tofMode)
		{
			bool complete = true;

			if (libraryRec == null)
			{
				Report.Output(Reporter.MODE.ERROR, "Error: Could not import from empty {0} Library Record", GetLibraryName());
				return false;
			}

			CompoundData cd = null;
			String compoundName = libraryRec.Name;
			String compoundNameP = StringUtils.Prepare(compoundName);
			// The compound must exist first, because the new ion details reference it through
			// CompoundID.
			if (CreateCompoundData(libraryRec, indexRec, ref cd, ref compoundName, ref compoundNameP) == false)
			{
				return false;
			}

			if (IsIonModeValid(libraryRec, indexRec, compoundNameP, ionModeStr) == false)
			{
				return false;
			}

			// IsIonModeValid has already rejected -1, so this ID is a known ion mode.
			int ionModeID = ionModeHelper.GetIonModeID(ionModeStr);
			StoreIonModeID(ionModeID);

			// Get the Ion Details. 
			IonDetailsData idd = DataMapHelp.FindIonDetailsData(compoundNameP, ionModeStr, transMode);
			// Ion details are found by prepared name, ion mode and transMode. A second record with
			// the same name therefore adds another acquisition to the same ion details instead of
			// creating new ones.
			if (idd == null)
			{
				// Create a new IonDetails
				idd = actionDataManager.ActionsDataFactory.CreateIonDetailsActionData();
				// CompoundID holds the CompoundData object itself.
				idd["CompoundID"] = cd;
				idd["IonModeID"] = ionModeID;
				idd["Type"] = (int)transMode;

				DataMapHelp.AddCompoundToIonDetailsData(compoundNameP, ionModeStr, transMode, idd);
			}

			// Find next available acquisition details
			AcquisitionDetailsData acquisitionDetailsData = null;
			String keyString = GetNextAcquisitionDetailsDataKey(idd);
			// A null key means no free acquisition slot is left for this compound and ion mode.
			if (keyString == null)
			{
				Report.Records.Add(compoundNameP, new RecordItem(Reporter.MODE.ERROR, ResourceMgr.GetString("ErrorMaximumAcquisitions"), Report.Format(compoundName), Report.Format(ionModeStr)));
				Report.Records.Add(compoundNameP, new RecordItem(Reporter.MODE.GENERAL, ReportWhereData(libraryRec, indexRec)));
				return false;
			}


			if (CreateAcquisitionDetailsData(compoundNameP, ionModeStr, keyString, ref idd, libraryRec, indexRec, ref acquisitionDetailsData) == false)
			{
				return false;
			}

			return complete;
		}

		private bool CreateAcquisitionDetailsData(String compoundName, String ionModeStr, String key, ref IonDetailsData idd, ILibraryRecord libraryRec, int recIndex, ref AcquisitionDetailsData add)
		{
			// Add Acquisitions.

			// No duplicates allowed
			if (!idd.ContainsKey(key))
			{
				if (CompoundDatabase.IsSIR(transMode))
				{
					// The duplicate-mass check runs before the instrument range check, so a
					// repeated mass is reported as existing even if it is also out of range.
					if (DoSIRTracesAlreadyExist(compoundName, ionModeStr, key, idd, libraryRec, recIndex))
					{
						return false;
					}

					if (!CheckSIRAcquisitionDetailsAreValid(compoundName, ionModeStr, libraryRec, recIndex))
					{
						return false;
					}

					// Acquisition information
					add = actionDataManager.ActionsDataFactory.CreateSIRAcquisitionDetailsActionData();
					add["Mass"] = libraryRec.Mass;
					add["CV"] = libraryRec.CV;

					// Store Acquuisition
					idd[key] = add;
					return true;
				}
				// A record holds a SIR trace only, which an MRM target cannot take.
				Report.Records.Add(compoundName, new RecordItem(Reporter.MODE.ERROR, ResourceMgr.GetString("ErrorMRMModeImport")));
			}
			return false;
		}

		private bool DoSIRTracesAlreadyExist(String compoundName, String ionModeStr, String key, IonDetailsData idd, ILibraryRecord libraryRec, int recIndex)
		{
			// Find next available acquisition details
			float mass = (float)libraryRec.Mass;
			// The range is zero-width, so only a trace with exactly equal mass counts as existing.
			// For example, an existing trace at 200.5 blocks a new 200.5 but not 200.6.
			Limits<float> massLimits = GetMassLimits(mass);

			// Check if there is a trace that already contains the same value (only SIR mode).
			for (int i = 1; i <= MSMethod.MAX_IONS; ++i)
			{
				string col = GetAcquisitionDetailsKey(i);
				// Is the column available?
				Object objAddCol = idd.FindData(col);
				if (objAddCol != null && objAddCol is SIRAcquisitionDetailsData)
				{
					// Ok to use this column.
					SIRAcquisitionDetailsData sirad = objAddCol as SIRAcquisitionDetailsData;
					float sirMass = Convert.ToSingle(sirad["Mass"]);
					int where = massLimits.IsWithinRange(sirMass);

					// It already exists.
					if (where == 0)
					{
						Report.Records.Add(compoundName, new RecordItem(Reporter.MODE.ERROR, ResourceMgr.GetString("ErrorSIRAcquisitionsExists"), Report.Format(compoundName), Report.Format(ionModeStr), Report.Format(mass)));
						Report.Records.Add(compoundName, new RecordItem(Reporter.MODE.GENERAL, ReportWhereData(libraryRec, recIndex)));
						return true;
					}
				}
			}
			return false;
		}

		private Limits<float> GetMassLimits(float mass)
		{
			return new Limits<float>(mass, mass);
		}

		private bool CreateCompoundData(ILibraryRecord libraryRec, int indexRec, ref CompoundData cd, ref String compoundName, ref String compoundNameP)
		{
			if (libraryRec == null)
			{
				Report.Output(Reporter.MODE.ERROR, "Error: Could not import from empty {0} Library Record", GetLibraryName());
				return false;
			}

			compoundName = libraryRec.Name;
			compoundNameP = StringUtils.Prepare(compoundName);
			if (onlyAllowUniqueCompoundNames && DataMapHelp.FindCompoundData(compoundNameP) != null)
			{
				// With unique names on, a name already imported gets a suffix. For example, a
				// second "Foo" becomes "Foo Duplicate001".
				compoundNameP = EnsureCompoundNameIsUnique(compoundName, " Duplicate");
			}

			// A name that prepares to empty is filed as "Unknown" plus "_" and a three-digit
			// counter.
			if (compoundNameP.Length == 0)
			{
				compoundName = "Unknown";
				compoundNameP = EnsureCompoundNameIsUnique(compoundName, "_");
			}

			// Find Compound
			cd = DataMapHelp.FindCompoundData(compoundNameP);
			if (cd == null)
			{
				cd = CreateCompoundData(libraryRec, indexRec, compoundName, compoundNameP);
				if (cd == null)
					return false;
			}
			else // If already exist then check if same Compound name has all same details.
			{
				UpdateCompound(cd, libraryRec, indexRec, false);
			}

			return true;
		}

		private bool CheckSIRAcquisitionDetailsAreValid(String compoundName, String ionModeStr, ILibraryRecord libraryRec, int recIndex)
		{
			// Check mass is valid
			bool valid = true;
			Limits<double> limMass = MSGlobals.CurrentInstrument.Config.MassValue;
			if (!CheckDataIsWithinRange<double>(compoundName, ionModeStr, libraryRec, recIndex, libraryRec.Mass, "Mass", limMass))
			{
				// With StopOnError the first failed check returns at once. Otherwise both mass and
				// cone voltage are checked, so both errors can be reported.
				if (importPrefsGeneral.StopOnError)
				{
					return false;
				}
				valid = false;
			}
			// Check cone voltage is valid.
			Limits<int> limCone = MSGlobals.CurrentInstrument.Config.ConeVoltage;
			if (!CheckDataIsWithinRange<int>(compoundName, ionModeStr, libraryRec, recIndex, (int)libraryRec.CV, "CV", limCone))
			{
				if (importPrefsGeneral.StopOnError)
				{
					return false;
				}
				valid = false;
			}
			return valid;
		}

		/// <summary>
		/// Returns false, adding an error and a where line, when the value is out of range or when
		/// the range check throws.
		/// </summary>
		private bool CheckDataIsWithinRange<T>(String compoundName, String ionModeStr, ILibraryRecord libraryRec, int recIndex, T dataValue, String item, Limits<T> limits) where T : IComparable
		{
			try
			{
				if (limits.IsWithinRange(dataValue) != 0)
				{
					Report.Records.Add(compoundName, new RecordItem(Reporter.MODE.ERROR, ResourceMgr.GetString("ErrorDataOutOfRange"), Report.Format(dataValue.ToString()), Report.Format(item), Report.Format(compoundName), Report.Format(ionModeStr)));
					Report.Records.Add(compoundName, new RecordItem(Reporter.MODE.GENERAL, ReportWhereData(libraryRec, recIndex)));
					return false;
				}
			}
			catch (Exception e)
			{
				Report.Records.Add(compoundName, new RecordItem(Reporter.MODE.ERROR, ResourceMgr.GetString("ErrorInvalidData"), Report.Format(dataValue.ToString()), Report.Format(compoundName), Report.Format(ionModeStr), e.Message));
				Report.Records.Add(compoundName, new RecordItem(Reporter.MODE.GENERAL, ReportWhereData(libraryRec, recIndex)));
				return false;
			}
			return true;
		}

		private void UpdateCompound(CompoundData cd, ILibraryRecord libraryRec, int index, bool isNew)
		{
			/*Checks if the Compound Name is used for different compound */

			String cf = libraryRec.Formula;
			double cm = libraryRec.CompoundMass;

			if (isNew)
			{
				cd["Formula"] = cf;
				cd["Mass"] = cm;
				cd["Info"] = libraryRec.Info;

				return;
			}

			//check  if info/mass and formula is same.
			if (!cd["Mass"].Equals(cm))
			{
				cd["Mass"] = "";
			}
			if (!cd["Formula"].Equals(cf))
			{
				cd["Formula"] = "";
			}
			if (!cd["Info"].Equals(libraryRec.Info))
			{
				cd["Info"] = "";
			}
		}

		private CompoundData CreateCompoundData(ILibraryRecord libraryRec, int index, String compoundName, String compoundNameP)
		{
			// Does it already exist?
			CompoundData cd = DataMapHelp.FindCompoundData(compoundNameP);
			// An existing compound is returned unchanged.
			if (cd != null)
				return cd;

			// Create new compound
			cd = this.actionDataManager.ActionsDataFactory.CreateCompoundActionData();                    // new compound entry
			// The compound is mapped before its fields are set, so later lookups by this prepared
			// name find it.
			DataMapHelp.AddToCompoundMap(compoundNameP, cd);
			cd["name"] = compoundNameP;

			// An invalid CAS code is reported, but the compound is still created without it.
			if (IsCASValid(libraryRec, index, compoundName))
			{
				cd["cas"] = libraryRec.CAS;
			}
			cd["Formula"] = libraryRec.Formula;
			cd["info"] = libraryRec.Info;
			String comments = libraryRec.Comments;
			String synonyms = libraryRec.Synonyms;

			// Mass is taken from CompoundMass, as UpdateCompound compares it.
			cd["Mass"] = libraryRec.CompoundMass;
			cd["Info"] = libraryRec.Info;
			return cd;
		}

		private bool IsIonModeValid(ILibraryRecord libraryRec, int index, String compoundNameP, String ionModeStr)
		{
			int ionModeID = ionModeHelper.GetIonModeID(ionModeStr);
			// -1 means the ion mode string is not known to the helper.
			if (ionModeID == -1)
			{
				Report.Records.Add(compoundNameP, new RecordItem(Reporter.MODE.ERROR, ResourceMgr.GetString("ErrorInvalidIonMode"), Report.Format(ionModeStr)));
				Report.Records.Add(compoundNameP, new RecordItem(Reporter.MODE.GENERAL, ReportWhereData(libraryRec, index)));
				return false;
			}
			// If this Ionmode is not supported by the instrument then reject everything
			IonModeData ionModeData = MSGlobals.CurrentInstrument.IonModes.FindIonModeData(ionModeStr, false);
			if (ionModeData == null)
			{
				Report.Records.Add(compoundNameP, new RecordItem(Reporter.MODE.ERROR, ResourceMgr.GetString("ErrorUnsupportedIonModeForInstrument"), Report.Format(ionModeStr), Report.Format(MSGlobals.CurrentInstrument.InstrumentName)));
				Report.Records.Add(compoundNameP, new RecordItem(Reporter.MODE.GENERAL, ReportWhereData(libraryRec, index)));
				return false;
			}

			return true;
		}


		/// <summary>
		/// Checks the record holds a valid CAS code.
		/// </summary>
		protected virtual bool IsCASValid(ILibraryRecord libraryRec, int index, String compoundName)
		{
			String cas = StringUtils.Prepare(libraryRec.CAS);
			// A missing CAS code is reported with the same message as a malformed one.
			if (String.IsNullOrEmpty(cas))
			{
				Report.Records.Add(compoundName, new RecordItem(Reporter.MODE.ERROR, ResourceMgr.GetString("ErrorInvalidCASCode"), Report.Format(cas), Report.Format(compoundName)));
				Report.Records.Add(compoundName, new RecordItem(Reporter.MODE.GENERAL, ReportWhereData(libraryRec, index)));
				return false;
			}

			try
			{
				// Check it is a valid CAS code.
				new CAS(cas);
			}
			catch (InvalidCASException)
			{
				Report.Records.Add(compoundName, new RecordItem(Reporter.MODE.ERROR, ResourceMgr.GetString("ErrorInvalidCASCode"), Report.Format(cas), Report.Format(compoundName)));
				Report.Records.Add(compoundName, new RecordItem(Reporter.MODE.GENERAL, ReportWhereData(libraryRec, index)));
				return false;
			}
			return true;
		}


		public SummaryViewReporter Report
		{
			get { return reporter; }
		}

		private String ReportWhereData(ILibraryRecord libraryRec, int index)
		{
			// Names the library and record index and appends the record text, so a message can be
			// traced back to its source record.
			return StringUtils.GetFormatted("- {0} Library Record{1}. Where Data:{2}", GetLibraryName(), index, Report.Format(libraryRec.ToString()));
		}

		protected String GetImportMode()
		{
			switch (importMode)
			{
				case IMPORT_MODE.COMPOUNDS_AND_IONDETAILS_SIR:
					return ResourceMgr.GetString("ImportModeCompoundsAndIonDetailsSir");

				case IMPORT_MODE.COMPOUNDS_AND_IONDETAILS_TOF:
					return ResourceMgr.GetString("ImportModeCompoundsAndIonDetailsAndRTMRM");

				case IMPORT_MODE.COMPOUNDS_ONLY:
					return ResourceMgr.GetString("ImportModeCompoundsOnly");
			}

			// Reached only for a value outside the enum.
			return ResourceMgr.GetString("ImportModeUnknown");
		}

		/// <summary>
		/// Given a compoundname that is duplicated
		/// create a unique compound name
		/// </summary>
		private String EnsureCompoundNameIsUnique(String compoundName, string postFix)
		{
			int length = compoundName.Length;
			String compNewName = StringUtils.Prepare(compoundName);
			String baseName = compNewName;
			CompoundData dummyCD = null;
			// Candidates are tried in order, base + postFix + 001, then 002 and so on, until the
			// map has no compound of that name. Past 999 the counter simply prints more digits.
			int i = 1;

			// Find unique name
			do
			{
				compNewName = baseName + postFix + String.Format("{0:000}", i++);
				dummyCD = DataMapHelp.FindCompoundData(compNewName);
			} while (dummyCD != null);

			return compNewName;
		}
	}
}
