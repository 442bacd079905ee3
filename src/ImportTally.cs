using System;

namespace ImporterClassLibrary
{
    /// <summary>
    /// Counts of the rows of one kind that an import added, updated and skipped.
    /// </summary>
    public class ImportTally
    {
        public enum DisplayMode
        {
            SHOW_ALL,
            SHOW_ADDED
        }

        public int Added;
        public int Updated;
        public int Skipped;

        public int TotalTallies
        {
            get { return Added + Updated + Skipped; }
        }

        /// <summary>
        /// One line per count: all three, or only the added count.
        /// </summary>
        public string SummariseTally(DisplayMode mode)
        {
            if (mode == DisplayMode.SHOW_ADDED)
            {
                return "  Added: " + Added;
            }
            return "  Added: " + Added + Environment.NewLine + "  Updated: " + Updated + Environment.NewLine + "  Skipped: " + Skipped;
        }
    }
}
