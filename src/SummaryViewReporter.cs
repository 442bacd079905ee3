/*
 * A Reporter that, besides the normal base output, keeps messages as colour-coded items in a
 * SummaryBuilder for display. Text sent through the overridden Output goes to the base reporter
 * and also into the builder as one item. That item has a single region that covers the whole
 * string in a colour chosen by mode. The region methods and the item overload write only to the
 * builder, not to the base output.
 */
using System.Collections.Generic;
using System.Windows.Media;

using UtilityClassLibrary;

namespace ImporterClassLibrary
{
    /// <summary>
    /// Class that reports status/processing infomation and creates a summary view for viewing in the import task window.
    /// </summary>
    public class SummaryViewReporter : Reporter
    {
        #region Public Properties

        public SummaryBuilder SummaryBuilder
        {
            get { return summaryBuilder;  }
        }

        #endregion /////////////////////////////////////////////////////////////////////////

        #region Fields

        private SummaryBuilder summaryBuilder = new SummaryBuilder();

        #endregion /////////////////////////////////////////////////////////////////////////

        #region Constructors

        public SummaryViewReporter() : base("", false)
        { }

        #endregion /////////////////////////////////////////////////////////////////////////

        #region Public Method

        /// <summary>
        /// Calls the base first and then records the same text. The string-only Output and
        /// OutputNewLine route through here, so they reach both outputs.
        /// </summary>
        public override void Output(Reporter.MODE mode, string value)
        {
            base.Output(mode, value);
            AddSummaryItem(mode, value);
        }

        public void Output(string value)
        {
            Output(Reporter.MODE.GENERAL, value);
        }

        public void OutputNewLine()
        {
            Output(Reporter.MODE.GENERAL, "\n");
        }

        /// <summary>
        /// A prebuilt item is added as it is, with no colour regions computed and no base output.
        /// </summary>
        public void Output(SummaryBuilder.SummaryItem item)
        {
            summaryBuilder.AddItem(item);
        }

        public void OutputRegion(string title, string value)
        {
            OutputRegion(MODE.GENERAL, title, value);
        }

        /// <summary>
        /// Sets Header and IsExpandable on the item that AddSummaryItem returned. This text is not
        /// sent to the base reporter.
        /// </summary>
        public void OutputRegion(Reporter.MODE mode, string title, string value)
        {
            SummaryBuilder.SummaryItem item = AddSummaryItem(mode, value);
            item.Header = title;
            item.IsExpandable = true;
        }

        #endregion ///////////////////////////////////////////////////////////////////////

        #region Private Methods

        private SummaryBuilder.SummaryItem AddSummaryItem(Reporter.MODE mode, string value)
        {
            List<SummaryBuilder.SummaryItem.FormattedRegion> colorRegions = GetColourRegions(mode, value.Length);
            return summaryBuilder.AddItem(value, colorRegions);
        }

        private List<SummaryBuilder.SummaryItem.FormattedRegion> GetColourRegions(Reporter.MODE mode, int length)
        {
            // Black is the fallback for any mode not listed. WARNING maps to blue and ERROR to
            // green.
            Color colour = Colors.Black;
            switch (mode)
            {
                case MODE.GENERAL:
                    colour = Colors.Black;
                    break;
                case MODE.WARNING:
                    colour = Colors.Blue;
                    break;
                case MODE.ERROR:
                    colour = Colors.Green;
                    break;
                default:
                    break;
            }
            // One region spans the whole text; for an 11-character message, the constructor gets 0
            // and 10.
            SummaryBuilder.SummaryItem.FormattedRegion region = new SummaryBuilder.SummaryItem.FormattedRegion(0, length - 1, colour);
            List<SummaryBuilder.SummaryItem.FormattedRegion> regions = new List<SummaryBuilder.SummaryItem.FormattedRegion>();
            regions.Add(region);
            return regions;
        }

        #endregion /////////////////////////////////////////////////////////////////////////
    }
}
