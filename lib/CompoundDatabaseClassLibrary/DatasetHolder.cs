/*
 * Collects the datasets of one import under a single owner so they can be released together: code
 * elsewhere assigns each property as it loads that table, and Dispose goes through every property
 * and disposes the ones that are set.
 */
using System;

namespace CompoundDatabaseClassLibrary
{
    /// <summary>
    /// The target tables loaded for an import; each stays null until it is loaded.
    /// </summary>
    public class DatasetHolder : IDisposable
    {
        /// <summary>
        /// A setter replaces the reference without disposing the old dataset. Dispose releases only
        /// the instance each property holds when it runs.
        /// </summary>
        public CompoundDataset CompoundDS { get; set; }
        public GroupDataset GroupsDS { get; set; }
        public CompoundsInGroupDataset CompoundsInGroupsDS { get; set; }
        public CompoundTypeDataSet CompoundTypeDS { get; set; }
        public IonDetailsDataSet IonDetailsDS { get; set; }
        public MRMAcquisitionDetailsDataSet MrmAcquisitionDetailsDS { get; set; }
        public SIRAcquisitionDetailsDataSet SirAcquisitionDetailsDS { get; set; }
        public QuantitationDetailsDataSet QuantitationDetailsDS { get; set; }
        public QuanIonDetailsDataset QuanIonDetailsDS { get; set; }
        public SpectrumDataset SpectrumDS { get; set; }
        public AnalysesDataset AnalysesDS { get; set; }
        public CompoundsInAnalysesDataSet CompoundsInAnalysisDS { get; set; }
        public MethodsDataset MethodsDS { get; set; }
        public ColumnDataset ColumnsDS { get; set; }
        public ColumnChemistryDataset ColumnChemistryDS { get; set; }
        public ColumnLengthDataset ColumnLengthDS { get; set; }
        public ColumnDiameterDataset ColumnDiameterDS { get; set; }
        public ColumnParticleDataset ColumnParticleDS { get; set; }
        public IonModeDataset IonModesDS { get; set; }

        public void Dispose()
        {
            // The array lists all nineteen properties as BaseDataset, and ?. skips any that were
            // never loaded, so a partly filled holder disposes cleanly. A dataset property added
            // above must also be added here, or this Dispose will not release it.
            foreach (BaseDataset ds in new BaseDataset[] { CompoundDS, GroupsDS, CompoundsInGroupsDS, CompoundTypeDS, IonDetailsDS,
                MrmAcquisitionDetailsDS, SirAcquisitionDetailsDS, QuantitationDetailsDS, QuanIonDetailsDS, SpectrumDS, AnalysesDS,
                CompoundsInAnalysisDS, MethodsDS, ColumnsDS, ColumnChemistryDS, ColumnLengthDS, ColumnDiameterDS, ColumnParticleDS, IonModesDS })
                ds?.Dispose();
        }
    }
}
