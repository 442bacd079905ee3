using MassSpectrometerClassLibrary;

namespace MSMethodClassLibrary
{
    /// <summary>
    /// The values an MS method function is described with.
    /// </summary>
    public static class MSDefinitions
    {
        public enum FunctionType { Scan, SIR, MRM }

        /// <summary>The ionisation; with the polarity it names a database ion mode, e.g. ES + Positive = "ES+".</summary>
        public enum IonMode { ES, APCI, APPI, EI, CI }

        public enum Polarity { Positive, Negative }
    }

    /// <summary>
    /// Settings shared by the whole application.
    /// </summary>
    public static class MSGlobals
    {
        /// <summary>The instrument in use, set by the application; null until then.</summary>
        public static MSInstrument CurrentInstrument { get; set; }
    }
}
