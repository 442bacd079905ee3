/*
 * Counts how many add and update actions a DBUpdater holds for each action type, and turns the
 * counts for three of those types into a text summary. CalculateTally walks a fixed list of action
 * types. For each type it asks the updater for the ADD and UPDATE actions and adds their counts to
 * the matching ImportTally field. Summary then reads those same fields, so it shows counts only
 * after CalculateTally has run against an updater that already holds the actions. The counts are
 * only ever increased here, so a second CalculateTally adds them again.
 */
using System;
using System.Collections;
using System.Text;

using CompoundDatabaseClassLibrary;
using CompoundDatabaseClassLibrary.Actions;

using ResourceClassLibrary;

namespace ImporterClassLibrary
{
    /// <summary>
    /// Class that keeps track of import actions and ccalculates the number of compounds/methods/quan files etc that were imported.
    /// </summary>
    public class ImportTallyManager
    {
        #region Fields

        /// <summary>
        /// Set by the constructor and the only source of counts: every tally is filled from the
        /// results of its GetActions calls.
        /// </summary>
        private DBUpdater dbUpdater;

        #endregion ////////////////////////////////////////////////////////////////////

        #region Properties

        public ImportTally ColumnChemistryTally
        {
            get { return columnChemistryTally; }
        }

        public ImportTally ColumnLengthTally
        {
            get { return columnLengthTally; }
        }

        public ImportTally ColumnDiameterTally
        {
            get { return columnDiameterTally; }
        }

        public ImportTally ColumnParticleTally
        {
            get { return columnParticleTally; }
        }

        public ImportTally ColumnsTally
        {
            get { return columnsTally; }
        }

        public ImportTally MethodTally
        {
            get { return methodTally; }
        }

        public ImportTally CompoundTally
        {
            get { return compoundTally; }
        }

        public ImportTally GroupTally
        {
            get { return groupTally; }
        }

        public ImportTally CompoundsInGroupsTally
        {
            get { return compoundsInGroupsTally; }
        }

        public ImportTally QuantitationDetailsTally
        {
            get { return quantitationDetailsTally; }
        }

        public ImportTally CompoundTypeTally { get { return compoundTypeTally; } }

        public ImportTally QuanIonDetailsTally { get { return quanIonDetailsTally; } }

        public ImportTally AnalysisTally { get { return analysisTally; } }

        public ImportTally AcquisitionDetailsTally { get { return acquisitionDetailsTally; } }

        public ImportTally IonDetailsTally
        {
            get { return ionDetailsTally; }
        }

        public ImportTally SpectrumTally
        {
            get { return spectrumTally; }
        }

        #endregion ////////////////////////////////////////////////////////////////////

        #region Fields

        /// <summary>
        /// Each tally starts as a new ImportTally. groupTally, compoundsInGroupsTally and
        /// acquisitionDetailsTally are public fields, so callers can reach them both directly and
        /// through their properties.
        /// </summary>
        private ImportTally columnChemistryTally = new ImportTally();
        private ImportTally columnLengthTally = new ImportTally();
        private ImportTally columnDiameterTally = new ImportTally();
        private ImportTally columnParticleTally = new ImportTally();
        private ImportTally columnsTally = new ImportTally();
        private ImportTally methodTally = new ImportTally();
        private ImportTally compoundTally = new ImportTally();
        public ImportTally groupTally = new ImportTally();
        public ImportTally compoundsInGroupsTally = new ImportTally();
        private ImportTally quantitationDetailsTally = new ImportTally();
        private ImportTally compoundTypeTally = new ImportTally();
        private ImportTally quanIonDetailsTally = new ImportTally();
        private ImportTally analysisTally = new ImportTally();
        public ImportTally acquisitionDetailsTally = new ImportTally();
        private ImportTally ionDetailsTally = new ImportTally();
        private ImportTally spectrumTally = new ImportTally();

        #endregion ////////////////////////////////////////////////////////////////////

        #region Constructors

        /// <summary>
        /// The updater must not be null by the time CalculateTally runs, because that method
        /// dereferences it for every action type.
        /// </summary>
        public ImportTallyManager(DBUpdater updater)
        {
            dbUpdater = updater;
        }

        #endregion ////////////////////////////////////////////////////////////////////

        /// <summary>
        /// Calculate how many times each action type was performed.
        /// </summary>
        public void CalculateTally()
        {
            // Fifteen action types are tallied, each into its own field. The order does not
            // matter, because each call touches only the tally passed to it.
            CalculateTally(ref compoundTally, typeof(CompoundAction));
            CalculateTally(ref analysisTally, typeof(AnalysisAction));
            CalculateTally(ref methodTally, typeof(MethodAction));
            CalculateTally(ref acquisitionDetailsTally, typeof(AcquisitionDetailsAction));
            CalculateTally(ref quantitationDetailsTally, typeof(QuantitationDetailsAction));
            CalculateTally(ref compoundTypeTally, typeof(CompoundTypeAction));
            CalculateTally(ref quanIonDetailsTally, typeof(QuanIonDetailsAction));
            CalculateTally(ref columnChemistryTally, typeof(ColumnChemistryAction));
            CalculateTally(ref columnLengthTally, typeof(ColumnLengthAction));
            CalculateTally(ref columnDiameterTally, typeof(ColumnDiameterAction));
            CalculateTally(ref columnParticleTally, typeof(ColumnParticleAction));
            CalculateTally(ref columnsTally, typeof(ColumnAction));
            CalculateTally(ref ionDetailsTally, typeof(IonDetailsAction));
            CalculateTally(ref groupTally, typeof(GroupAction));
            CalculateTally(ref compoundsInGroupsTally, typeof(CompoundsInGroupsAction));
            
        }
        
        /// <summary>
        /// Does the work of calculating the tally of action types by iterating over all the actions.
        /// </summary>
        /// <param name="tally">Used to record the result.</param>
        /// <param name="action">Type of the action.</param>
        private void CalculateTally(ref ImportTally tally, System.Type action)
        {
            // Only ADD and UPDATE actions are counted, so actions of any other ActionType for this
            // class leave the tally unchanged.
            ArrayList addActions = dbUpdater.GetActions(ActionType.ADD, action);
            ArrayList updateActions = dbUpdater.GetActions(ActionType.UPDATE, action);
            // Counts are added to what the tally already holds. With 3 add and 2 update actions,
            // Added rises by 3 and Updated by 2, and calling CalculateTally again raises them by
            // the same amounts once more.
            tally.Added += addActions.Count;
            tally.Updated += updateActions.Count;
        }

        /// <summary>
        /// Summarises imported data.
        /// </summary>
        /// <returns></returns>
        public string Summary()
        {
            StringBuilder summary = new StringBuilder();

            // AppendLine with a newline string writes that newline plus Environment.NewLine, which
            // leaves a blank gap before the first section.
            summary.AppendLine("\n");
            // A section is written only when its tally has a nonzero total, so an import with no
            // compound actions omits the compound block. If all three totals are zero, the result
            // is just the leading blank lines.
            if ( compoundTally.TotalTallies > 0 )
                summary.AppendLine(SummariseTally(ResourceMgr.GetString("ImportResultsCompound"), compoundTally, ImportTally.DisplayMode.SHOW_ALL));
            if (ionDetailsTally.TotalTallies > 0)
                summary.AppendLine(SummariseTally(ResourceMgr.GetString("ImportResultsIonDetails"), ionDetailsTally, ImportTally.DisplayMode.SHOW_ALL));
            // Quantitation details use SHOW_ADDED, while compound and ion details use SHOW_ALL.
            // Each heading text is looked up from resources by its key.
            if (quantitationDetailsTally.TotalTallies > 0)
                summary.AppendLine(SummariseTally(ResourceMgr.GetString("ImportResultsQuantitationDetails"), quantitationDetailsTally, ImportTally.DisplayMode.SHOW_ADDED));

            return summary.ToString();
        }

        /// <summary>
        /// Creates a summary of the supplied tally.
        /// </summary>
        /// <param name="title">Title of tally.</param>
        /// <param name="tally">Tally being summarised.</param>
        /// <param name="dispMode">Display mode for values.</param>
        /// <returns></returns>
        private string SummariseTally(string title, ImportTally tally, ImportTally.DisplayMode dispMode)
        {
            StringBuilder buf = new StringBuilder();

            // The title goes on its own line and the tally text follows with no newline of its
            // own; the AppendLine in Summary closes each block.
            buf.AppendLine(title);
            buf.Append(tally.SummariseTally(dispMode));

            return buf.ToString();
        }
    }
}
