using System;
using Microsoft.Win32;

namespace ImporterClassLibrary.Preferences
{
    /// <summary>
    /// General import preferences; by default an import carries on after an error so that every
    /// error is reported.
    /// </summary>
    public class GeneralImportPreferences : ImportPreferences
    {

        #region Keybase

        protected override String Keybase
        {
            get { return "GeneralImportPreferences"; }
        }

        #endregion ///////////////////////////////////////////////////////////////

        #region Fields

        protected bool stopOnError = false;

        #endregion ///////////////////////////////////////////////////////////////

        #region Constructor

        /// <summary>
        /// Constructor.
        /// </summary>
        public GeneralImportPreferences()
        {
        }

        #endregion ///////////////////////////////////////////////////////////////

        #region Properties

        /// <summary>
        /// Whether an import stops at the first error instead of reporting every error
        /// </summary>
        public bool StopOnError
        {
            get { return stopOnError; }
            set { stopOnError = value; }
        }

        #endregion ///////////////////////////////////////////////////////////////

        #region Public Methods

        /// <summary>
        /// Read the configuration settings from the registry; a value not stored yet keeps its
        /// current setting.
        /// </summary>
        public override void ReadFromRegistry()
        {
            using (RegistryKey key = GetRegKey())
            {
                stopOnError = (int)key.GetValue("StopOnError", stopOnError ? 1 : 0) != 0;
            }
        }

        /// <summary>
        /// Write the current configuration settings to the registry.
        /// </summary>
        public override void WriteToRegistry()
        {
            using (RegistryKey key = GetRegKey())
            {
                key.SetValue("StopOnError", stopOnError ? 1 : 0);
            }
        }

        #endregion ///////////////////////////////////////////////////////////////
    }
}
