using System;
using System.Collections.Generic;
using System.Text;

using NistClassLibrary;
using MassLynxClassLibrary;
using System.IO;

using ResourceClassLibrary;
using UtilityClassLibrary;

namespace ImporterClassLibrary
{
	public class NistLibraryImporter : LibraryImporter
	{
		public NistLibraryImporter(CompoundDatabaseClassLibrary.CompoundDatabase targetDB, CompoundDatabaseClassLibrary.CompoundDatabase.TransMode transMode, CompoundDatabaseClassLibrary.IonModeDataset ionModeDS, IMPORT_MODE importMode, String importFileName)
			: base(targetDB, transMode, ionModeDS, importMode, importFileName)
		{
		}

		// The import location must be an existing folder.
		public override bool OkToImport()
		{
			// The NIST source is a folder, so a file path is rejected here.
			if (Directory.Exists(importFileName) == false)
			{
				Report.Output(Reporter.MODE.ERROR, ResourceMgr.GetString("ErrorDirectoryDoesNotExist"), Report.Format(importFileName));
				return false;
			}
			return true;
		}

		// Read from Library File.
		public override bool ImportFile()
		{
			NistLibraryFile nll = new NistLibraryFile();

			try
			{
				// A library that fails to open returns false, so the import is reported as failed.
				if (nll.OpenLibrary(importFileName, 0) == true)
				{
					// Get total no. of records in library.
					int totalRecords = nll.NumberOfRecords;

					// At most the first 1000 NIST records are read. With the cap, this is two
					// blocks of 500 at 50% each.
					if (totalRecords > 1000)
						totalRecords = 1000;

					int noOfRecordsCreated = nll.CreateRecords(totalRecords);

					// A short creation count throws, and the caller's StartImport does not catch
					// it.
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

					for (int i = 0; i < totalRecords; i += 500)
					{
						// Update progress
						if (bcs.ShouldMoveToNextStep(i))
							UpdateProgress(bcs.MoveToNextStep());

						percentdone += increment;

						List<ILibraryRecord> recordBlock = nll.GetRecordsBlockByBlock(i, 500);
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
				// The library is closed whether reading succeeds or throws.
				nll.CloseLibrary();
			}

			return true;
		}
	
		public override String GetLibraryName() { return "Nist"; }
	}
}
