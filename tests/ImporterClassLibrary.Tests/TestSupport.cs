using System;
using System.IO;
using CompoundDatabaseClassLibrary;
using ImporterClassLibrary;
using ImporterClassLibrary.Preferences;
using MassSpectrometerClassLibrary;
using MSMethodClassLibrary;
using UtilityClassLibrary;
using Xunit;

// The importers share static state (instrument, preferences, progress), so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ImporterClassLibrary.Tests
{
    /// <summary>
    /// What the application does before an import: a new target database in a folder of its own,
    /// the instrument, the default preferences and a progress handler.
    /// </summary>
    public abstract class ImportTest : IDisposable
    {
        protected readonly string Dir = Path.Combine(Path.GetTempPath(), "importer-tests", Guid.NewGuid().ToString("N"));
        protected readonly CompoundDatabase Target;
        protected readonly IonModeDataset IonModes = new IonModeDataset();
        protected static readonly ImportPreferencesManager Prefs = ImportPreferencesManager.Instance;

        protected ImportTest()
        {
            Directory.CreateDirectory(Dir);
            MSGlobals.CurrentInstrument = Instrument();
            Reporter.ProgressUpdater = percent => { };
            SetPreferences(ImportPreferences.IMPORT_MODE_NEW_ITEM.ADD, ImportPreferences.IMPORT_MODE_EXISTING_ITEM.UPDATE, false);
            Target = new CompoundDatabase(Path.Combine(Dir, "target.db"));
            IonModes.FillFromDB(Target);
        }

        public static MSInstrument Instrument()
        {
            return new MSInstrument("Test quadrupole", "TQ-T", new[] { "ES+", "ES-" }, new Limits<double>(2.0, 1000.0),
                new Limits<int>(2, 100), new Limits<int>(1, 60), 5);
        }

        /// <summary>
        /// Sets the preferences in memory only, as the importers read them.
        /// </summary>
        protected static void SetPreferences(ImportPreferences.IMPORT_MODE_NEW_ITEM newItem, ImportPreferences.IMPORT_MODE_EXISTING_ITEM existing, bool stopOnError)
        {
            Prefs.GeneralImportPrefs.StopOnError = stopOnError;
            Prefs.CompoundImportPrefs.NewItemImportMode = newItem;
            Prefs.CompoundImportPrefs.ExistingItemImportMode = existing;
            Prefs.AnalysisImportPrefs.ExistingItemImportMode = existing;
            Prefs.ChromatographyImportPrefs.ExistingItemImportMode = existing;
            Prefs.AcquisitionImportPrefs.NewItemImportModeForNewCompound = newItem;
            Prefs.AcquisitionImportPrefs.NewItemImportModeForExistingCompound = newItem;
            Prefs.AcquisitionImportPrefs.NewItemImportModeForExistingCompoundDIM = newItem;
            Prefs.AcquisitionImportPrefs.ExistingItemImportModeForExistingCompoundMIM = existing;
            Prefs.QuantitationImportPrefs.NewItemImportMode = newItem;
            Prefs.QuantitationImportPrefs.ExistingItemImportMode = existing;
        }

        /// <summary>
        /// Writes a data file of the test's own into its folder and returns its full path.
        /// </summary>
        protected string Write(string name, string text)
        {
            string path = Path.Combine(Dir, name);
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>
        /// The full path of a file shipped in Data/.
        /// </summary>
        protected static string Data(string name)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", name);
        }

        /// <summary>
        /// Runs one import as the application does and returns whether it succeeded.
        /// </summary>
        protected bool Run(IImportable importer, out ImportManager manager)
        {
            manager = new ImportManager(Target, Mode, null);
            return importer is ISingleImportable
                ? manager.StartImport((ISingleImportable)importer)
                : manager.StartImport((IMultipleImportable)importer);
        }

        /// <summary>
        /// The acquisition mode of the target, which the importers are made with.
        /// </summary>
        protected CompoundDatabase.TransMode Mode = CompoundDatabase.TransMode.MRM;

        /// <summary>
        /// One value read from the target with plain SQL.
        /// </summary>
        protected object Scalar(string sql)
        {
            using (var command = Target.Connection.CreateCommand())
            {
                command.CommandText = sql;
                return command.ExecuteScalar();
            }
        }

        protected long Count(string table)
        {
            return Convert.ToInt64(Scalar("SELECT COUNT(*) FROM " + table));
        }

        public virtual void Dispose()
        {
            IonModes.Dispose();
            Target.Dispose();
        }
    }
}
