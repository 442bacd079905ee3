/*
 * Reads a MassLynx library file into recordList for the shared import in LibraryImporter.
 * OkToImport requires the file to exist. ImportFile opens the library, asks it to create all its
 * records, and copies them in blocks of 500 while reporting progress from 10 to 20. It closes the
 * library in a finally block on every exit path.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using MassLynxClassLibrary;
using MassSpectrometerClassLibrary;
using ResourceClassLibrary;
using NistClassLibrary;
using UtilityClassLibrary;
using CompoundDatabaseClassLibrary;
using CompoundDatabaseClassLibrary.Actions;

namespace ImporterClassLibrary
{
	public class MassLynxLibraryImporter : LibraryImporter
	{
		#region Constructor

		public MassLynxLibraryImporter(CompoundDatabase targetDB, CompoundDatabase.TransMode transMode, IonModeDataset ionModeDS, IMPORT_MODE importMode, String importFileName)
			: base(targetDB, transMode, ionModeDS, importMode, importFileName)
		{
		}
		
		#endregion

		public override String GetLibraryName() { return "MassLynx"; }

		public override bool OkToImport()
		{
			if (File.Exists(importFileName) == false)
			{
				Report.Output(Reporter.MODE.ERROR, ResourceMgr.GetString("ErrorFileDoesNotExist"), Report.Format(importFileName));
				return false;
			}
			return true;
		}

		// Read from Library File.
		public override bool ImportFile()
		{
			MassLynxLibraryFile mll = new MassLynxLibraryFile();

			try
			{
				// A library that fails to open returns false, so the import is reported as failed.
				if (mll.OpenLibrary(importFileName, 0) == true)
				{
					// Get total no. of records in library.
					int totalRecords = mll.NumberOfRecords;

					// A shortfall throws rather than returning false, so the error propagates out
					// of StartImport.
					int noOfRecordsCreated = mll.CreateRecords(totalRecords);

					if (noOfRecordsCreated != totalRecords)
					{
						// Handle error
						String str = String.Format("Error : Request for Maximum number of {0} Library records exceeded in library {1}", GetLibraryName(), importFileName);
						throw new Exception(str);
					}

					recordList = new List<ILibraryRecord>(totalRecords);

					StopWatch timer = new StopWatch();
					timer.Start();

					// Use Block by Block method
					float increment = 100f / (totalRecords / 500f);
					float percentdone = 0;

					BusyControlStepper bcs;
					bcs = new BusyControlStepper(10, 20, totalRecords);

					// Each pass fetches the block of 500 starting at record i.
					for (int i = 0; i < totalRecords; i += 500)
					{
						// Update progress
						if (bcs.ShouldMoveToNextStep(i))
							UpdateProgress(bcs.MoveToNextStep());

						percentdone += increment;

						List<ILibraryRecord> recordBlock = mll.GetRecordsBlockByBlock(i, 500);
						// A missing block fails the read rather than import only part of the library.
						if (recordBlock == null)
							return false;
						recordList.AddRange(recordBlock);
						QPDebug.WriteLine("{0} Library Load - Time Taken:{1} mS {2}% complete [{3}/{4}]", GetLibraryName(), timer.GetElapsedTimeMS(), percentdone, i, totalRecords);
					}

				}
				else
				{
					return false;
				}
			}
			catch (Exception e)
			{
				throw e;
			}
			finally
			{
				// Runs even when OpenLibrary returned false or a block was missing.
				mll.CloseLibrary();
			}

			return true;
		}

	}
}
