/*
 * Builds importer objects that bring compounds, libraries or MS and quantify methods into a target
 * compound database, each method handing its arguments unchanged to a single constructor. Callers
 * pick the method that matches their source and then drive the returned importer themselves; the
 * factory keeps no state of its own. The methods that import MS methods also read
 * MSGlobals.CurrentInstrument at the moment of the call and pass it after the caller's source
 * instrument, so reassigning that global later does not change the argument an existing importer
 * received.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

using CompoundDatabaseClassLibrary;

using MSMethodClassLibrary;
using MassSpectrometerClassLibrary;

using QuantifyClassLibrary;

using ImporterClassLibrary;

using ConeVoltageConversionClassLibrary;

using CompoundDatabaseClassLibrary.Actions;

namespace ImporterClassLibrary
{
   public static class ImportClassFactory
	{
		/// <summary>
		/// Database-to-database import: the one transMode argument is passed once, alongside both
		/// the target and the source database.
		/// </summary>
		public static DatabaseImporter CreateDatabaseImporter(CompoundDatabase targetDB, CompoundDatabase.TransMode transMode, 
			                                                   CompoundDatabase sourceDB)
		{
			return new DatabaseImporter(targetDB, transMode, sourceDB);
		}

		/// <summary>
		/// Overloads create a new CompoundAndIonImporter
		/// </summary>
		public static CompoundAndIonImporter CreateCompoundAndIonFileImporter(CompoundDatabase targetDB, CompoundDatabase.TransMode transMode,
			IonModeDataset ionModes, CompoundAndIonImporter.IMPORT_MODE importMode, FileImporter importer, string fileName)
		{
			return new CompoundAndIonImporter(targetDB, transMode, ionModes, importMode, importer, fileName);
		}

		/// <summary>
		/// Extended overload that also forwards analysis, method and conversion data; the shorter
		/// overload above calls a six-argument constructor without them.
		/// </summary>
		public static CompoundAndIonImporter CreateCompoundAndIonFileImporter(CompoundDatabase targetDB, CompoundDatabase.TransMode transMode,
			IonModeDataset ionModes, CompoundAndIonImporter.IMPORT_MODE importMode, FileImporter importer, string fileName,
			AnalysisData analysisData, MethodData methodData, ConversionData conversionData)
		{
			return new CompoundAndIonImporter(targetDB, transMode, ionModes, importMode, importer, fileName, analysisData, methodData, conversionData);
		}

		/// <summary>
		/// The NIST and MassLynx creators take identical arguments and both use
		/// LibraryImporter.IMPORT_MODE, not the CompoundAndIonImporter.IMPORT_MODE used by the file
		/// importers.
		/// </summary>
		public static NistLibraryImporter CreateNistLibraryImporter(CompoundDatabase targetDB, CompoundDatabase.TransMode transMode, 
			                                                         IonModeDataset ionModes, LibraryImporter.IMPORT_MODE importMode, string fileName)
		{
			return new NistLibraryImporter(targetDB, transMode, ionModes, importMode, fileName);
		}

		public static MassLynxLibraryImporter CreateMassLynxLibraryImporter(CompoundDatabase targetDB, CompoundDatabase.TransMode transMode, IonModeDataset ionModes,
			                                                                LibraryImporter.IMPORT_MODE importMode, string fileName)
		{
			return new MassLynxLibraryImporter(targetDB, transMode, ionModes, importMode, fileName);
		}

		public static MSAndQuanMethodImporter CreateMSandQuanMethodImporter(CompoundDatabase targetDB, CompoundDatabase.TransMode transMode, IonModeDataset ionModes, 
			                                                                 string msFileName, string quanFileName, AnalysisData analysisData, MethodData methodData, 
			                                                                 MSInstrument sourceInstrument, ConversionData conversionData)
		{
			// The MS and quantify file names go in as a pair, and MSGlobals.CurrentInstrument is
			// inserted between sourceInstrument and conversionData.
			return new MSAndQuanMethodImporter(targetDB, transMode, ionModes, msFileName, quanFileName, analysisData, 
                                            methodData, sourceInstrument, MSGlobals.CurrentInstrument, conversionData);
		}

		public static MultipleMSMethodsImporter CreateMultipleMSMethodsImporter(CompoundDatabase targetDB, CompoundDatabase.TransMode transMode, IonModeDataset ionModes,
			List<string> msFileNames, MSInstrument sourceInstrument)
		{
			// The factory neither checks nor filters msFileNames, so a null or empty list reaches
			// the constructor as given.
			return new MultipleMSMethodsImporter(targetDB, transMode, ionModes, msFileNames, sourceInstrument, MSGlobals.CurrentInstrument);
		}

		/// <summary>
		/// Create a new QuanOptimiseMultipleMSMethodsImporter
		/// </summary>
		public static QuanOptimiseMultipleMSMethodsImporter CreateQuanOptimiseMultipleMSMethodsImporter(CompoundDatabase targetDB, CompoundDatabase.TransMode transMode,
			IonModeDataset ionModes, List<string> msFileNames, MSInstrument sourceInstrument)
		{
			return new QuanOptimiseMultipleMSMethodsImporter(targetDB, transMode, ionModes, msFileNames, sourceInstrument, MSGlobals.CurrentInstrument);
		}

      /// <summary>
      /// Directory overload: it passes a folder path and a Regex instead of a file list, so the
      /// constructor, not the caller, selects which files to read.
      /// </summary>
      public static QuanOptimiseMultipleMSMethodsImporter CreateQuanOptimiseMultipleMSMethodsImporter(CompoundDatabase targetDB, CompoundDatabase.TransMode transMode, 
         IonModeDataset ionModes, string msFileDirectory, Regex fileFilter, MSInstrument sourceInstrument)
      {
         return new QuanOptimiseMultipleMSMethodsImporter(targetDB, transMode, ionModes, msFileDirectory, fileFilter, sourceInstrument, MSGlobals.CurrentInstrument);
      }


	}
}
