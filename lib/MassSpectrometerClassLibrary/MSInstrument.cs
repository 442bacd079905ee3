using System;
using System.Collections.Generic;
using CompoundDatabaseClassLibrary;
using UtilityClassLibrary;

namespace MassSpectrometerClassLibrary
{
    /// <summary>
    /// A mass spectrometer as the application describes it: names, supported ion modes and the
    /// limits its methods must keep to.
    /// </summary>
    public class MSInstrument
    {
        public MSInstrument(string title, string name, IEnumerable<string> ionModes, Limits<double> massValue,
                            Limits<int> coneVoltage, Limits<int> collisionEnergy, int maximumAllowedFunctions)
        {
            InstrumentTitle = title;
            InstrumentName = name;
            IonModes = new InstrumentIonModes(ionModes);
            Config = new InstrumentConfig(massValue, coneVoltage, collisionEnergy, maximumAllowedFunctions);
        }

        /// <summary>The name shown to the user, e.g. "Triple quadrupole TQ-1".</summary>
        public string InstrumentTitle { get; }

        /// <summary>The short instrument name, e.g. "TQ-1".</summary>
        public string InstrumentName { get; }

        public InstrumentIonModes IonModes { get; }

        public InstrumentConfig Config { get; }
    }

    /// <summary>
    /// The ion modes an instrument supports, one IonModeData each (with "Name" set).
    /// </summary>
    public class InstrumentIonModes
    {
        private readonly List<IonModeData> ionModes = new List<IonModeData>();

        internal InstrumentIonModes(IEnumerable<string> names)
        {
            foreach (string name in names)
            {
                IonModeData data = new IonModeData();
                data["Name"] = name;
                ionModes.Add(data);
            }
        }

        /// <summary>
        /// Returns the ion mode with this name (e.g. "ES+"), or null when the instrument does not
        /// support it. Names are compared exactly unless ignoreCase is set.
        /// </summary>
        public IonModeData FindIonModeData(string name, bool ignoreCase)
        {
            return ionModes.Find(d => string.Compare(d["Name"] as string, name, ignoreCase) == 0);
        }
    }

    /// <summary>
    /// The limits of an instrument: mass range, cone voltage and collision energy ranges, and the
    /// most functions one method (or one compound's ion details) may use.
    /// </summary>
    public class InstrumentConfig
    {
        internal InstrumentConfig(Limits<double> massValue, Limits<int> coneVoltage, Limits<int> collisionEnergy,
                                  int maximumAllowedFunctions)
        {
            MassValue = massValue;
            ConeVoltage = coneVoltage;
            CollisionEnergy = collisionEnergy;
            MaximumAllowedFunctions = maximumAllowedFunctions;
        }

        public Limits<double> MassValue { get; }

        public Limits<int> ConeVoltage { get; }

        public Limits<int> CollisionEnergy { get; }

        public int MaximumAllowedFunctions { get; }
    }
}
