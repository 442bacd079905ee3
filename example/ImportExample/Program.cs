/*
 * Runs one import into a compound database from the command line. Main splits the arguments into
 * inputs and "--" options, stores the preference options, sets up the instrument and the progress
 * output, then builds one ImportClassFactory importer chosen by the kind word. Main owns every
 * disposable object: the target database and its ion modes stay open while the importer is built
 * and ImportManager runs it, and the report is written before the manager is disposed. The method
 * kind may first insert a column row straight into the target through DBUpdater, so the method it
 * builds can refer to a row that has an ID. The exit code is 0 for success, 1 for a failed import
 * and 2 for a usage error.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Media;
using CompoundDatabaseClassLibrary;
using CompoundDatabaseClassLibrary.Actions;
using ConeVoltageConversionClassLibrary;
using ImporterClassLibrary;
using ImporterClassLibrary.Preferences;
using MassSpectrometerClassLibrary;
using MSMethodClassLibrary;
using UtilityClassLibrary;

namespace ImportExample
{
    /// <summary>
    /// The application's part of an import: opens (or creates) the target database, describes the
    /// instrument, makes one importer through ImportClassFactory, runs it through ImportManager,
    /// prints the importer's summary view and writes it as the HTML report beside the target database.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Printed to the error stream, with exit code 2, when there are fewer than three inputs or
        /// when the kind word matches no case in Main.
        /// </summary>
        private const string Usage =
@"ImportExample <target.db> <kind> <inputs...> [options]
kinds:
  compounds <COMPOUNDS_ONLY|COMPOUNDS_AND_IONDETAILS_SIR[_RT]|COMPOUNDS_AND_IONDETAILS_MRM[_RT]> <file>
            (.csv .txt .tab delimited, .xls .xlsx Excel, .xml XML)
  nist <COMPOUNDS_ONLY|COMPOUNDS_AND_IONDETAILS_SIR|COMPOUNDS_AND_IONDETAILS_TOF> <folder>
  masslynx <COMPOUNDS_ONLY|COMPOUNDS_AND_IONDETAILS_SIR|COMPOUNDS_AND_IONDETAILS_TOF> <file>
  method <ms method file> <quan method file> [analysis name] [method name] [column name]
  methods <ms method file>...
  quanoptimise <ms method file>...
  quanoptimise-folder <folder> <file-name pattern>
  database <source.db>
options:
  --acq MRM|SIR                          acquisition mode of the target (default: from the kind, else MRM)
  --new IGNORE|ADD                       new items (stored in the registry for later runs)
  --existing IGNORE|OVERWRITE|UPDATE     existing items (stored in the registry for later runs)
  --stop-on-error yes|no                 (stored in the registry for later runs)
  --convert <slope> <offset>             convert cone voltages: target = slope * source + offset";

        /// <summary>
        /// Returns 0 when StartImport reports success, 1 when it reports failure and 2 for a usage
        /// error; exceptions from Enum.Parse, double.Parse or the libraries are not caught here.
        /// </summary>
        public static int Main(string[] args)
        {
            List<string> inputs = new List<string>();
            Dictionary<string, string> options = new Dictionary<string, string>();
            // An argument starting with "--" takes the next argument as its value, whatever it
            // looks like, and "--convert" takes the next two. An option with too few arguments
            // after it falls through and is kept as an input, so "a.db compounds COMPOUNDS_ONLY
            // x.csv --acq" gives five inputs.
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--convert" && i + 2 < args.Length)
                {
                    // Both numbers are kept as one space-separated value and are split again when
                    // the conversion is set up; for "--convert 1.1 -5" the value is "1.1 -5", and
                    // i steps past both numbers.
                    options[args[i]] = args[i + 1] + " " + args[i + 2];
                    i += 2;
                }
                else if (args[i].StartsWith("--") && i + 1 < args.Length)
                {
                    // A repeated option keeps its last value, because the dictionary entry is
                    // overwritten.
                    options[args[i]] = args[++i];
                }
                else
                {
                    inputs.Add(args[i]);
                }
            }
            // Three inputs are the fewest any kind needs: the target, the kind and the first
            // kind-specific word, which GetTransMode reads as rest[0].
            if (inputs.Count < 3)
            {
                Console.Error.WriteLine(Usage);
                return 2;
            }

            // Runs before any database is opened, so the registry holds the new preferences even
            // if the import later fails.
            SetPreferences(options);

            // The instrument this application drives: its ion modes and limits bound every import.
            MSInstrument instrument = new MSInstrument("Example triple quadrupole", "TQ-1",
                new[] { "ES+", "ES-", "APCI+", "APCI-" }, new Limits<double>(2.0, 2048.0),
                new Limits<int>(2, 150), new Limits<int>(1, 80), 5);
            // The same instrument object is also passed to the method importers and used as both
            // sides of the cone-voltage mapping.
            MSGlobals.CurrentInstrument = instrument;
            // The "\r" returns to the start of the line, so each percentage overwrites the last
            // one on the error stream; the empty WriteLine after the import ends that line.
            Reporter.ProgressUpdater = percent => Console.Error.Write("\rProgress: {0,3:0}%", percent);

            // Made absolute because the same name is passed to Report to derive the HTML report's
            // file name.
            string targetFileName = Path.GetFullPath(inputs[0]);
            string kind = inputs[1];
            List<string> rest = inputs.Skip(2).ToList();

            // Both objects are disposed on every return from inside this block, including the
            // usage return for an unknown kind.
            using (CompoundDatabase targetDB = new CompoundDatabase(targetFileName))
            using (IonModeDataset ionModes = new IonModeDataset())
            {
                // Loads the target's ion modes, which every importer below except the database one
                // is given.
                ionModes.FillFromDB(targetDB);
                // rest[0] is the import-mode word for the compounds, nist and masslynx kinds and a
                // file or folder name for the others; GetTransMode only looks at it for the first
                // three.
                CompoundDatabase.TransMode transMode = GetTransMode(options, kind, rest[0]);
                ConversionData conversionData = new ConversionData();
                // Without --convert, the ConversionData is left as constructed and is still passed
                // to the compounds and method importers.
                if (options.ContainsKey("--convert"))
                {
                    // rule[0] is the slope and rule[1] the offset, each parsed by double.Parse in
                    // the current culture; text that is not a number throws and ends the program.
                    string[] rule = options["--convert"].Split(' ');
                    conversionData.ConvertConeVoltages = true;
                    conversionData.InstrumentMapping = new InstrumentMapping("Example mapping", instrument, instrument,
                        double.Parse(rule[0]), double.Parse(rule[1]));
                }

                // Only the database kind sets this, and it is disposed after the import, apart
                // from the target.
                CompoundDatabase sourceDB = null;
                IImportable importer;
                switch (kind)
                {
                    case "compounds":
                        // The mode word must match an IMPORT_MODE name exactly, because Enum.Parse
                        // is case-sensitive here; the file's extension picks the reader through
                        // CreateFileImporter.
                        importer = ImportClassFactory.CreateCompoundAndIonFileImporter(targetDB, transMode, ionModes,
                            (CompoundAndIonImporter.IMPORT_MODE)Enum.Parse(typeof(CompoundAndIonImporter.IMPORT_MODE), rest[0]),
                            CreateFileImporter(rest[1]), Path.GetFullPath(rest[1]), null, null, conversionData);
                        break;
                    case "nist":
                        importer = ImportClassFactory.CreateNistLibraryImporter(targetDB, transMode, ionModes,
                            (LibraryImporter.IMPORT_MODE)Enum.Parse(typeof(LibraryImporter.IMPORT_MODE), rest[0]), Path.GetFullPath(rest[1]));
                        break;
                    case "masslynx":
                        importer = ImportClassFactory.CreateMassLynxLibraryImporter(targetDB, transMode, ionModes,
                            (LibraryImporter.IMPORT_MODE)Enum.Parse(typeof(LibraryImporter.IMPORT_MODE), rest[0]), Path.GetFullPath(rest[1]));
                        break;
                    case "method":
                        // This manager only makes the analysis, method and column rows: the
                        // analysis and method are passed to the importer without being written,
                        // while the column is written at once below.
                        ActionsDataFactory factory = new ActionDataManager(targetDB).ActionsDataFactory;
                        AnalysisData analysis = null;
                        MethodData method = null;
                        // rest[2] is the analysis name; without it, analysis stays null and the
                        // importer is given none.
                        if (rest.Count > 2)
                        {
                            analysis = factory.CreateAnalysisActionData();
                            analysis["Name"] = rest[2];
                        }
                        if (rest.Count > 3)
                        {
                            method = factory.CreateMethodActionData();
                            method["Name"] = rest[3];
                            // The method is linked as a Data object rather than an ID, and
                            // DBUpdater writes the referenced row's ID when the row is stored.
                            if (analysis != null)
                            {
                                analysis["MethodID"] = method;
                            }
                        }
                        // A column name can only follow a method name: with five words rest[3]
                        // always exists, so method is already set here.
                        if (rest.Count > 4)
                        {
                            // The application keeps the columns: the named one is added to the target first.
                            ColumnData column = factory.CreateColumnActionData();
                            column["Name"] = rest[4];
                            // RunActions performs the insert at once and writes the new ID into
                            // column, so the method's reference to it can later be stored as that
                            // ID; if the run fails, column has no ID and the reference is stored
                            // as 0.
                            using (DBUpdater updater = new DBUpdater(targetDB, null))
                            {
                                updater.ActionsFactory.CreateColumnInsertAction(column);
                                updater.RunActions();
                            }
                            method["ColumnID"] = column;
                        }
                        importer = ImportClassFactory.CreateMSandQuanMethodImporter(targetDB, transMode, ionModes,
                            Path.GetFullPath(rest[0]), Path.GetFullPath(rest[1]), analysis, method, instrument, conversionData);
                        break;
                    case "methods":
                        // Every remaining input is an MS method file, and each one is made
                        // absolute.
                        importer = ImportClassFactory.CreateMultipleMSMethodsImporter(targetDB, transMode, ionModes,
                            rest.Select(Path.GetFullPath).ToList(), instrument);
                        break;
                    case "quanoptimise":
                        importer = ImportClassFactory.CreateQuanOptimiseMultipleMSMethodsImporter(targetDB, transMode, ionModes,
                            rest.Select(Path.GetFullPath).ToList(), instrument);
                        break;
                    case "quanoptimise-folder":
                        importer = ImportClassFactory.CreateQuanOptimiseMultipleMSMethodsImporter(targetDB, transMode, ionModes,
                            Path.GetFullPath(rest[0]), new Regex(rest[1]), instrument);
                        break;
                    case "database":
                        // A missing source is handed on as none, so that the importer reports it.
                        sourceDB = File.Exists(rest[0]) ? new CompoundDatabase(Path.GetFullPath(rest[0])) : null;
                        importer = ImportClassFactory.CreateDatabaseImporter(targetDB, transMode, sourceDB);
                        break;
                    default:
                        Console.Error.WriteLine(Usage);
                        return 2;
                }

                bool success;
                using (ImportManager manager = new ImportManager(targetDB, transMode, null))
                {
                    // The importer's runtime type decides which StartImport overload runs; an
                    // importer implementing neither interface would fail at the cast.
                    success = importer is ISingleImportable
                        ? manager.StartImport((ISingleImportable)importer)
                        : manager.StartImport((IMultipleImportable)importer);
                    Console.Error.WriteLine();
                    // Called inside the manager's using block, so the report is read before the
                    // manager is disposed.
                    Report(importer.Report, targetFileName);
                }
                if (sourceDB != null)
                {
                    sourceDB.Dispose();
                }
                // A failed import still has its report printed and written before the program
                // exits with 1.
                return success ? 0 : 1;
            }
        }

        /// <summary>
        /// Applies the preference options and writes them to the registry; prints the preferences in force.
        /// </summary>
        private static void SetPreferences(Dictionary<string, string> options)
        {
            // The shared preferences instance; settings not given on the command line are left as
            // they are.
            ImportPreferencesManager prefs = ImportPreferencesManager.Instance;
            if (options.ContainsKey("--new"))
            {
                // One --new value sets every new-item mode in three groups, so a single run cannot
                // give compounds and acquisitions different modes.
                ImportPreferences.IMPORT_MODE_NEW_ITEM mode = (ImportPreferences.IMPORT_MODE_NEW_ITEM)Enum.Parse(typeof(ImportPreferences.IMPORT_MODE_NEW_ITEM), options["--new"]);
                prefs.CompoundImportPrefs.NewItemImportMode = mode;
                prefs.AcquisitionImportPrefs.NewItemImportModeForNewCompound = mode;
                prefs.AcquisitionImportPrefs.NewItemImportModeForExistingCompound = mode;
                prefs.AcquisitionImportPrefs.NewItemImportModeForExistingCompoundDIM = mode;
                prefs.QuantitationImportPrefs.NewItemImportMode = mode;
            }
            if (options.ContainsKey("--existing"))
            {
                // The same existing-item mode goes to five groups; the general group takes no mode
                // here.
                ImportPreferences.IMPORT_MODE_EXISTING_ITEM mode = (ImportPreferences.IMPORT_MODE_EXISTING_ITEM)Enum.Parse(typeof(ImportPreferences.IMPORT_MODE_EXISTING_ITEM), options["--existing"]);
                prefs.CompoundImportPrefs.ExistingItemImportMode = mode;
                prefs.AnalysisImportPrefs.ExistingItemImportMode = mode;
                prefs.ChromatographyImportPrefs.ExistingItemImportMode = mode;
                prefs.AcquisitionImportPrefs.ExistingItemImportModeForExistingCompoundMIM = mode;
                prefs.QuantitationImportPrefs.ExistingItemImportMode = mode;
            }
            if (options.ContainsKey("--stop-on-error"))
            {
                // Any value other than exactly "yes", including "Yes", turns stopping off.
                prefs.GeneralImportPrefs.StopOnError = options["--stop-on-error"] == "yes";
            }
            foreach (ImportPreferences p in new ImportPreferences[] { prefs.GeneralImportPrefs, prefs.AnalysisImportPrefs,
                prefs.ChromatographyImportPrefs, prefs.CompoundImportPrefs, prefs.AcquisitionImportPrefs, prefs.QuantitationImportPrefs })
            {
                // All six groups are written on every run, including groups this call did not
                // change.
                p.WriteToRegistry();
            }
            // Only the compound modes are printed, standing for all the groups the options set.
            Console.WriteLine("Preferences: new compounds {0}, existing compounds {1}, stop on error {2}",
                prefs.CompoundImportPrefs.NewItemImportMode, prefs.CompoundImportPrefs.ExistingItemImportMode, prefs.GeneralImportPrefs.StopOnError);
        }

        /// <summary>
        /// --acq wins when it is given. Otherwise compounds, nist and masslynx give SIR unless
        /// their mode word contains MRM, so COMPOUNDS_AND_IONDETAILS_MRM_RT gives MRM and
        /// COMPOUNDS_ONLY gives SIR; every other kind gives MRM.
        /// </summary>
        private static CompoundDatabase.TransMode GetTransMode(Dictionary<string, string> options, string kind, string mode)
        {
            if (options.ContainsKey("--acq"))
            {
                return (CompoundDatabase.TransMode)Enum.Parse(typeof(CompoundDatabase.TransMode), options["--acq"]);
            }
            return (kind == "compounds" || kind == "nist" || kind == "masslynx") && !mode.Contains("MRM")
                ? CompoundDatabase.TransMode.SIR : CompoundDatabase.TransMode.MRM;
        }

        /// <summary>
        /// The reader is picked by extension only, case-insensitively; any other extension, or
        /// none, gets the delimited reader, so .csv, .txt and .tab all end up there.
        /// </summary>
        private static FileImporter CreateFileImporter(string fileName)
        {
            switch (Path.GetExtension(fileName).ToLowerInvariant())
            {
                case ".xls":
                case ".xlsx":
                    return new ExcelFileImporter();
                case ".xml":
                    return new XMLFileImporter();
                default:
                    return new DelimitedFileImporter();
            }
        }

        /// <summary>
        /// Prints the importer's summary view (with the tally summary that ImportManager adds on success) and
        /// the counts, and writes the same view as HTML beside the target.
        /// </summary>
        private static void Report(SummaryViewReporter report, string targetFileName)
        {
            string htmlFileName = HTMLReporter.CreateUniqueLogFileName(targetFileName);
            HTMLReporter html = new HTMLReporter(htmlFileName, true);
            // Numbers the expandable sections 1, 2, 3 in the order they appear; plain items take
            // no number.
            int section = 0;
            foreach (SummaryBuilder.SummaryItem item in report.SummaryBuilder.Items)
            {
                Reporter.MODE mode = GetMode(item);
                // An expandable item becomes a numbered HTML section headed by the item's header,
                // with the content's \n breaks turned into HTML line tags; any other item goes out
                // as plain output in its mode.
                if (item.IsExpandable)
                {
                    Console.WriteLine(item.Header);
                    html.Output(html.HTMLFormatDivisionSection(++section, item.Header,
                        html.HTMLFormat(mode, item.Content.Replace("\n", HTMLReporter.NEWLINE_TAG))));
                }
                else
                {
                    html.Output(mode, item.Content);
                }
                // The console gets every item's content, printed after the header for expandable
                // items.
                Console.WriteLine(item.Content);
            }
            Console.WriteLine("Warnings: {0}, errors: {1}", report.NumberOfWarnings, report.NumberOfErrors);
            // The HTML file is disposed only after every item is written, and its name is printed
            // after that.
            html.Dispose();
            Console.WriteLine("HTML report: " + htmlFileName);
        }

        /// <summary>
        /// SummaryViewReporter colours an item black for general, blue for warning and green for error.
        /// </summary>
        private static Reporter.MODE GetMode(SummaryBuilder.SummaryItem item)
        {
            // Only the first region's colour counts; an item with no regions is treated as black,
            // which means general text.
            Color colour = item.Regions.Count > 0 ? item.Regions[0].Colour : Colors.Black;
            // Colours must match exactly, and any colour other than green or blue, not only black,
            // gives GENERAL.
            return colour.Equals(Colors.Green) ? Reporter.MODE.ERROR
                : colour.Equals(Colors.Blue) ? Reporter.MODE.WARNING : Reporter.MODE.GENERAL;
        }
    }
}
