using System;
using System.Reflection;
using Microsoft.Win32;
using UtilityClassLibrary;

namespace ImporterClassLibrary.Preferences
{
    public abstract class ImportPreferences : IDisposable
    {
        public enum IMPORT_MODE_EXISTING_ITEM
        {
            IGNORE = 0, // keep existing data
            OVERWRITE = 1,  // overwrite existing with new data
            UPDATE = 2 // update missing data in existing with new data
        };

        public enum IMPORT_MODE_NEW_ITEM
        {
            IGNORE = 0, // don't import new data
            ADD = 1  // add it in
        }

        private RegistryMgr regMgr = new RegistryMgr();

        protected abstract String Keybase { get; }

        public abstract void ReadFromRegistry();
        public abstract void WriteToRegistry();

        protected RegistryMgr RegMgr
        {
            get { return regMgr; }
        }

        /// <summary>
        /// CreateSubKey under LocalMachine opens the key and creates it if absent; writing there
        /// usually needs administrator rights, and the caller must dispose the returned key.
        /// </summary>
        protected RegistryKey GetRegKey()
        {
            String keyName = String.Format(@"Software\Velrevel\CompoundDatabase\{0}", Keybase);
            return Registry.LocalMachine.CreateSubKey(keyName);
        }

        /// <summary>
        /// Calls the abstract ReadFromRegistry before the subclass constructor has run, so subclass
        /// field initializers overwrite any values it set.
        /// </summary>
        public ImportPreferences()
        {
            ReadFromRegistry();
        }

        public ImportPreferences(ImportPreferences source)
        {
            CopyFrom(source);
        }

        /// <summary>
        /// Copies only the fields declared on the runtime type, by reflection; private fields of
        /// base classes are skipped. source must be the same type as this, or at least derive from
        /// it, or SetValue throws.
        /// </summary>
        public void CopyFrom(ImportPreferences source)
        {
            FieldInfo[] infos = GetType().GetFields(BindingFlags.NonPublic
                | BindingFlags.Instance | BindingFlags.Public);
            foreach (FieldInfo info in infos)
            {
                info.SetValue(this, info.GetValue(source));
            }
        }

        ~ImportPreferences()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Saves settings to the registry on both Dispose and finalization, so a discarded object
        /// still writes its values back; not while the runtime shuts down, when Mono's registry
        /// can no longer save.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing || !Environment.HasShutdownStarted)
            {
                WriteToRegistry();
            }

        }

    }
}
