/*
 * Converts a cone voltage value through a ConversionProvider set up with an instrument mapping,
 * storing the result under "CV" in the acquisition details on success, or recording an error
 * against the compound name in the reporter.
 */
using System;
using System.Text;
using ConeVoltageConversionClassLibrary;
using CompoundDatabaseClassLibrary.Actions;
using ResourceClassLibrary;

namespace ImporterClassLibrary
{
    public class ConeVoltageConversionHelper
    {
        private readonly SummaryViewReporter reporter;
        private readonly ConversionProvider<ConversionItem> provider = new ConversionProvider<ConversionItem>();

        public ConeVoltageConversionHelper(InstrumentMapping mapping, SummaryViewReporter reporter)
        {
            // The mapping is set only here, so every later conversion uses it.
            provider.InstrumentMapping = mapping;
            this.reporter = reporter;
        }

        public bool ConvertConeVoltage(string compoundName, double sourceValue, AcquisitionDetailsData data)
        {
            ConversionItem item = new ConversionItem();
            item.SourceValue = sourceValue;

            bool result = this.provider.Convert(item);

            if (!result)
            {
                // On failure the data is left untouched, and the record keeps the provider's
                // analysis result, remarks and the source value.
                reporter.Records.Add(compoundName, new RecordItem(Reporter.MODE.ERROR, ResourceMgr.GetStringFormatted("ErrorConeVoltageConversion"), item.AnalysisResult, item.Remarks, item.SourceValue));
                return false;
            }

            data["CV"] = item.ConvertedValue;
            return true;
        }
    }
}
