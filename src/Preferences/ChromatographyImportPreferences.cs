using System;
using Microsoft.Win32;

namespace ImporterClassLibrary.Preferences
{
    /// <summary>
    /// Preferences for importing chromatography data (columns and methods); existing items default to
    /// being updated.
    /// </summary>
    public class ChromatographyImportPreferences : ImportPreferences
    {

        #region Keybase

        protected override String Keybase
        {
            get { return "ChromatographyImportPreferences"; }
        }

        #endregion ///////////////////////////////////////////////////////////////

        #region Fields

        protected IMPORT_MODE_EXISTING_ITEM existingItemimportMode = IMPORT_MODE_EXISTING_ITEM.UPDATE;

        #endregion ///////////////////////////////////////////////////////////////

        #region Constructor

        /// <summary>
        /// Constructor.
        /// </summary>
        public ChromatographyImportPreferences()
        {
        }

        #endregion ///////////////////////////////////////////////////////////////

        #region Properties

        /// <summary>
        /// What action to take when the item being imported does exist in the target compound database
        /// </summary>
        public IMPORT_MODE_EXISTING_ITEM ExistingItemImportMode
        {
            get { return existingItemimportMode; }
            set { existingItemimportMode = value; }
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
                existingItemimportMode = (IMPORT_MODE_EXISTING_ITEM)(int)key.GetValue("ExistingItemImportMode", (int)existingItemimportMode);
            }
        }

        /// <summary>
        /// Write the current configuration settings to the registry.
        /// </summary>
        public override void WriteToRegistry()
        {
            using (RegistryKey key = GetRegKey())
            {
                key.SetValue("ExistingItemImportMode", (int)existingItemimportMode);
            }
        }

        #endregion ///////////////////////////////////////////////////////////////
    }
}
