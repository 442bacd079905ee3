/*
 * Collects report records under string keys and writes them to a Reporter in groups: Add buffers
 * each record under its key, and SendToReport outputs each key in GENERAL mode followed by that
 * key's records.
 */
using System.Collections.Generic;
using UtilityClassLibrary;

namespace ImporterClassLibrary
{
    public class ItemRecorder
    {
        private KeyedList<string, List<RecordItem>> ReportDetails
        {
            get { return reportDetails; }
        }
        private KeyedList<string, List<RecordItem>> reportDetails = new KeyedList<string, List<RecordItem>>();

        private Reporter report;

        public ItemRecorder(Reporter report)
        {
            this.report = report;
        }

        /// <summary>
        /// Appends to the key's existing list, or creates the list on first use, so one key's
        /// records keep the order they were added in.
        /// </summary>
        public void Add(string key, RecordItem recItem)
        {
            List<RecordItem> recordItemList;

            if (reportDetails.TryGetValue(key, out recordItemList))
            {
                recordItemList.Add(recItem);
            }
            else
            {
                recordItemList = new List<RecordItem>();
                recordItemList.Add(recItem);
                reportDetails.Add(key, recordItemList);
            }
        }

        public void SendToReport()
        {
            List<RecordItem> recordItemList;

            foreach (KeyValuePair<string, List<RecordItem>> pair in reportDetails)
            {
                // The key is output as a heading line before its records.
                report.Output(Reporter.MODE.GENERAL, pair.Key);

                recordItemList = pair.Value;

                foreach (RecordItem recItem in recordItemList)
                {
                    // A summary item goes through the SummaryViewReporter overload; otherwise the
                    // record's mode and data are output.
                    if ((report as SummaryViewReporter) != null && recItem.SummaryItem != null)
                    {
                        (report as SummaryViewReporter).Output(recItem.SummaryItem);
                    }
                    else
                    {
                        report.Output(recItem.Mode, recItem.Data);
                    }
                }
            }
            // Flushes: records sent once are not sent again by a later call.
            reportDetails = new KeyedList<string, List<RecordItem>>();
        }
    }
}
