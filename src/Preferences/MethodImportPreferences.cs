using System;
using Microsoft.Win32;

namespace ImporterClassLibrary.Preferences
{
    /// <summary>
    /// Preferences for importing MS method data; both modes default to adding new items and
    /// updating existing ones.
    /// </summary>
    public class MethodImportPreferences : ImportPreferences
    {

        #region Keybase

        /// <summary>
        /// Registry key base for this preference set; the trailing space is part of the returned
        /// string, so any key built from it includes that space.
        /// </summary>
        protected override String Keybase
        {
            get { return "MethodImportPreferences "; }
        }

        #endregion ///////////////////////////////////////////////////////////////

        #region Fields

        /// <summary>
        /// Default for items missing from the target database: add them.
        /// </summary>
        protected IMPORT_MODE_NEW_ITEM newItemimportMode = IMPORT_MODE_NEW_ITEM.ADD;

        /// <summary>
        /// Default for items already in the target database: update them.
        /// </summary>
        protected IMPORT_MODE_EXISTING_ITEM existingItemimportMode = IMPORT_MODE_EXISTING_ITEM.UPDATE;

        #endregion ///////////////////////////////////////////////////////////////

        #region Constructor

        /// <summary>
        /// Constructor.
        /// </summary>
        public MethodImportPreferences()
        {
        }

        #endregion ///////////////////////////////////////////////////////////////

        #region Properties

        /// <summary>
        /// What action to take when the item being imported doesn't exist in the target compound database
        /// </summary>
        public IMPORT_MODE_NEW_ITEM NewItemImportMode
        {
            get { return newItemimportMode; }
            set { newItemimportMode = value; }
        }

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
        /// Read the configuration settings from the registry (dependent on the settings this object currently has). 
        /// </summary>
        public override void ReadFromRegistry()
        {
            using (RegistryKey key = GetRegKey())
            {
                newItemimportMode = (IMPORT_MODE_NEW_ITEM)(int)key.GetValue("NewItemImportMode", (int)newItemimportMode);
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
                key.SetValue("NewItemImportMode", (int)newItemimportMode);
                key.SetValue("ExistingItemImportMode", (int)existingItemimportMode);
            }
        }

        #endregion ///////////////////////////////////////////////////////////////
    }
}
