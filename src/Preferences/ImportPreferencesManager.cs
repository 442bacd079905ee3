/*
 * Gives every caller, through the static Instance, the same six preference objects, so a change
 * made through any getter is seen by every later reader of that property until the process ends.
 */
namespace ImporterClassLibrary.Preferences
{
    /// <summary>
    /// Holds one instance of each import preference set, each read from the registry when the
    /// manager is first used. Importers read these when they are constructed; a changed set is
    /// saved with its WriteToRegistry.
    /// </summary>
    public class ImportPreferencesManager
    {
        #region Fields

        /// <summary>
        /// Built by the static initializer when the class is first used; the runtime runs that
        /// initializer only once, so every caller shares this one manager.
        /// </summary>
        private static readonly ImportPreferencesManager instance = new ImportPreferencesManager();

        /// <summary>
        /// Each set starts from the defaults in its own class fields.
        /// </summary>
        private GeneralImportPreferences generalImportPrefs = new GeneralImportPreferences();
        private AnalysisImportPreferences analysisImportPrefs = new AnalysisImportPreferences();
        private ChromatographyImportPreferences chromatographyImportPrefs = new ChromatographyImportPreferences();
        private CompoundImportPreferences compoundImportPrefs = new CompoundImportPreferences();
        private AcquisitionImportPreferences acquisitionImportPrefs = new AcquisitionImportPreferences();
        private QuantitationImportPreferences quantitationImportPrefs = new QuantitationImportPreferences();

        #endregion ///////////////////////////////////////////////////////////////

        #region Constructor

        /// <summary>
        /// Private so that Instance is the only way to reach the shared sets.
        /// </summary>
        private ImportPreferencesManager()
        {
        }

        #endregion ///////////////////////////////////////////////////////////////

        #region Properties

        public static ImportPreferencesManager Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// Each getter returns the shared object itself, so setting a property on it changes that
        /// setting for every other caller of the getter.
        /// </summary>
        public GeneralImportPreferences GeneralImportPrefs
        {
            get { return generalImportPrefs; }
        }

        public AnalysisImportPreferences AnalysisImportPrefs
        {
            get { return analysisImportPrefs; }
        }

        public ChromatographyImportPreferences ChromatographyImportPrefs
        {
            get { return chromatographyImportPrefs; }
        }

        public CompoundImportPreferences CompoundImportPrefs
        {
            get { return compoundImportPrefs; }
        }

        public AcquisitionImportPreferences AcquisitionImportPrefs
        {
            get { return acquisitionImportPrefs; }
        }

        public QuantitationImportPreferences QuantitationImportPrefs
        {
            get { return quantitationImportPrefs; }
        }

        #endregion ///////////////////////////////////////////////////////////////
    }
}
