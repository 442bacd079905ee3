using System;
using Microsoft.Win32;

namespace ImporterClassLibrary.Preferences
{
    /// <summary>
    /// Preferences for importing ion (acquisition) details; new items default to being added and
    /// existing ones to being updated.
    /// </summary>
    public class AcquisitionImportPreferences : ImportPreferences
    {

        #region Keybase

        protected override String Keybase
        {
            get { return "AcquisitionImportPreferences"; }
        }

        #endregion ///////////////////////////////////////////////////////////////

        #region Fields

        protected IMPORT_MODE_NEW_ITEM newItemImportModeForNewCompound = IMPORT_MODE_NEW_ITEM.ADD;

        protected IMPORT_MODE_NEW_ITEM newItemImportModeForExistingCompound = IMPORT_MODE_NEW_ITEM.ADD;

        protected IMPORT_MODE_NEW_ITEM newItemImportModeForExistingCompoundDIM = IMPORT_MODE_NEW_ITEM.ADD;

        protected IMPORT_MODE_EXISTING_ITEM existingItemImportModeForExistingCompoundMIM = IMPORT_MODE_EXISTING_ITEM.UPDATE;

        #endregion ///////////////////////////////////////////////////////////////

        #region Constructor

        /// <summary>
        /// Constructor.
        /// </summary>
        public AcquisitionImportPreferences()
        {
        }

        #endregion ///////////////////////////////////////////////////////////////

        #region Properties

        /// <summary>
        /// What action to take with an ion detail of a compound that is new to the target compound database
        /// </summary>
        public IMPORT_MODE_NEW_ITEM NewItemImportModeForNewCompound
        {
            get { return newItemImportModeForNewCompound; }
            set { newItemImportModeForNewCompound = value; }
        }

        /// <summary>
        /// What action to take with a new ion detail of a compound that exists in the target compound database
        /// </summary>
        public IMPORT_MODE_NEW_ITEM NewItemImportModeForExistingCompound
        {
            get { return newItemImportModeForExistingCompound; }
            set { newItemImportModeForExistingCompound = value; }
        }

        /// <summary>
        /// What action to take with an ion detail of an existing compound when no stored ion detail has the same ion mode and type
        /// </summary>
        public IMPORT_MODE_NEW_ITEM NewItemImportModeForExistingCompoundDIM
        {
            get { return newItemImportModeForExistingCompoundDIM; }
            set { newItemImportModeForExistingCompoundDIM = value; }
        }

        /// <summary>
        /// What action to take with an ion detail of an existing compound when a stored ion detail has the same ion mode and type
        /// </summary>
        public IMPORT_MODE_EXISTING_ITEM ExistingItemImportModeForExistingCompoundMIM
        {
            get { return existingItemImportModeForExistingCompoundMIM; }
            set { existingItemImportModeForExistingCompoundMIM = value; }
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
                newItemImportModeForNewCompound = (IMPORT_MODE_NEW_ITEM)(int)key.GetValue("NewItemImportModeForNewCompound", (int)newItemImportModeForNewCompound);
                newItemImportModeForExistingCompound = (IMPORT_MODE_NEW_ITEM)(int)key.GetValue("NewItemImportModeForExistingCompound", (int)newItemImportModeForExistingCompound);
                newItemImportModeForExistingCompoundDIM = (IMPORT_MODE_NEW_ITEM)(int)key.GetValue("NewItemImportModeForExistingCompoundDIM", (int)newItemImportModeForExistingCompoundDIM);
                existingItemImportModeForExistingCompoundMIM = (IMPORT_MODE_EXISTING_ITEM)(int)key.GetValue("ExistingItemImportModeForExistingCompoundMIM", (int)existingItemImportModeForExistingCompoundMIM);
            }
        }

        /// <summary>
        /// Write the current configuration settings to the registry.
        /// </summary>
        public override void WriteToRegistry()
        {
            using (RegistryKey key = GetRegKey())
            {
                key.SetValue("NewItemImportModeForNewCompound", (int)newItemImportModeForNewCompound);
                key.SetValue("NewItemImportModeForExistingCompound", (int)newItemImportModeForExistingCompound);
                key.SetValue("NewItemImportModeForExistingCompoundDIM", (int)newItemImportModeForExistingCompoundDIM);
                key.SetValue("ExistingItemImportModeForExistingCompoundMIM", (int)existingItemImportModeForExistingCompoundMIM);
            }
        }

        #endregion ///////////////////////////////////////////////////////////////
    }
}
