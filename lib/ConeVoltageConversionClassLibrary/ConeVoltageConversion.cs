using System;
using MassSpectrometerClassLibrary;

namespace ConeVoltageConversionClassLibrary
{
    /// <summary>
    /// Whether imported cone voltages are converted, and with which mapping. The default converts
    /// nothing.
    /// </summary>
    public class ConversionData
    {
        public bool ConvertConeVoltages { get; set; }

        public InstrumentMapping InstrumentMapping { get; set; }
    }

    /// <summary>
    /// A named cone-voltage rule from a source to a target instrument: target = Slope * source + Offset,
    /// rounded to whole volts.
    /// </summary>
    public class InstrumentMapping
    {
        public InstrumentMapping(string name, MSInstrument source, MSInstrument target, double slope, double offset)
        {
            Name = name;
            SourceInstrument = source;
            TargetInstrument = target;
            Slope = slope;
            Offset = offset;
        }

        public string Name { get; }

        public MSInstrument SourceInstrument { get; }

        public MSInstrument TargetInstrument { get; }

        public double Slope { get; }

        public double Offset { get; }
    }

    /// <summary>The outcome of one conversion.</summary>
    public enum ConversionResult { Converted, NoMapping, SourceOutOfRange, TargetOutOfRange }

    /// <summary>One value to convert; the provider fills in ConvertedValue, AnalysisResult and Remarks.</summary>
    public class ConversionItem
    {
        public double SourceValue { get; set; }

        public double ConvertedValue { get; internal set; }

        public ConversionResult AnalysisResult { get; internal set; }

        public string Remarks { get; internal set; } = "";
    }

    /// <summary>
    /// Converts cone voltages with an instrument mapping. The source value must lie within the
    /// source instrument's cone-voltage range and the result within the target's.
    /// </summary>
    public class ConversionProvider<T> where T : ConversionItem
    {
        public InstrumentMapping InstrumentMapping { get; set; }

        public bool Convert(T item)
        {
            InstrumentMapping map = InstrumentMapping;
            if (map == null)
                return Result(item, ConversionResult.NoMapping, "No instrument mapping is set");

            if (!IsInRange(map.SourceInstrument, item.SourceValue))
                return Result(item, ConversionResult.SourceOutOfRange, "Outside the cone voltage range of " + map.SourceInstrument.InstrumentTitle);

            item.ConvertedValue = Math.Round(map.Slope * item.SourceValue + map.Offset);
            if (!IsInRange(map.TargetInstrument, item.ConvertedValue))
                return Result(item, ConversionResult.TargetOutOfRange, "Converted value " + item.ConvertedValue + " is outside the cone voltage range of " + map.TargetInstrument.InstrumentTitle);

            return Result(item, ConversionResult.Converted, "Converted with " + map.Name);
        }

        private static bool IsInRange(MSInstrument instrument, double value)
        {
            return instrument == null || instrument.Config.ConeVoltage.IsWithinRange((int)Math.Round(value)) == 0;
        }

        private static bool Result(T item, ConversionResult result, string remarks)
        {
            item.AnalysisResult = result;
            item.Remarks = remarks;
            return result == ConversionResult.Converted;
        }
    }
}
