using UtilityClassLibrary;

namespace ImporterClassLibrary
{
    /// <summary>
    /// Class that represents the result of something that was importing or reporting on the import. Used to colour code output.
    /// </summary>
    public class RecordItem
    {
        public Reporter.MODE Mode
        {
            get { return mode; }
        }

        public string Data
        {
            get { return data; }
        }

        public SummaryBuilder.SummaryItem SummaryItem
        {
            get { return summaryItem; }
        }

        // default mode is error
        private Reporter.MODE mode = Reporter.MODE.ERROR;
        private string data = "";
        private SummaryBuilder.SummaryItem summaryItem;

        public RecordItem(string format, params object [] args)
        {
            data = StringUtils.GetFormatted(format, args);
        }

        public RecordItem(string format, object arg0)
        {
            data = StringUtils.GetFormatted(format, arg0);
        }

        public RecordItem(Reporter.MODE mode, string format, params object[] args) : this(format, args)
        {
            this.mode = mode;
        }

        public RecordItem(Reporter.MODE mode, string format, object arg0)
            : this(format, arg0)
        {
            this.mode = mode;
        }

        /// <summary>
        /// Built from a pre-constructed summary item
        /// </summary>
        /// <param name="mode"></param>
        /// <param name="item"></param>
        public RecordItem(Reporter.MODE mode, SummaryBuilder.SummaryItem item)
        {
            // Data stays empty for this constructor; the content comes from the summary item.
            this.mode = mode;
            this.summaryItem = item;
        }
    }
}
