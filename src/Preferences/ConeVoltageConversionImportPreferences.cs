/*
 * Holds the import settings for cone voltage conversion: whether to convert, the InstrumentMapping
 * to use, and a mapping name. The base constructor calls ReadFromRegistry and the base Dispose
 * calls WriteToRegistry, but both are empty here, so the values stay in memory only. CopyFrom
 * copies these fields by reflection.
 */
using System;
using ConeVoltageConversionClassLibrary;

namespace ImporterClassLibrary.Preferences
{
    public class ConeVoltageConversionImportPreferences : ImportPreferences
    {
        #region data
        private bool convertConeVoltages;
        private InstrumentMapping instrumentMapping;
        #endregion
        #region crap

        protected override String Keybase
        {
            get { return "ConeVoltageConversionImportPreferences"; }
        }

        public override void ReadFromRegistry()
        {
        }

        public override void WriteToRegistry()
        {
        }

        public bool ConvertConeVoltages
        {
            get { return convertConeVoltages; }
            set { convertConeVoltages = value; }
        }

        public InstrumentMapping InstrumentMapping
        {
            get { return instrumentMapping; }
            set { instrumentMapping = value; }
        }

        public String InstrumentMappingName
        {
            get { return instrumentMappingName; }
            set { instrumentMappingName = value; }
        }

        /// <summary>
        /// Starts as an empty string rather than null.
        /// </summary>
        private String instrumentMappingName = String.Empty;

        #endregion
    }
}
