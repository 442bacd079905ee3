using System.Collections.Generic;
using System.Windows.Media;

namespace UtilityClassLibrary
{
    /// <summary>
    /// The model of a summary view: an ordered list of text items, each with coloured and styled
    /// regions and an optional expandable header.
    /// </summary>
    public class SummaryBuilder
    {
        public class SummaryItem
        {
            /// <summary>
            /// A styled span of the content; both indexes are inclusive.
            /// </summary>
            public class FormattedRegion
            {
                public int fromIdx;
                public int toIdx;

                public FormattedRegion(int fromIdx, int toIdx, Color colour)
                    : this(fromIdx, toIdx, colour, ItemStyle.Normal)
                {
                }

                public FormattedRegion(int fromIdx, int toIdx, Color colour, ItemStyle style)
                {
                    this.fromIdx = fromIdx;
                    this.toIdx = toIdx;
                    Colour = colour;
                    Style = style;
                }

                public Color Colour { get; private set; }

                public ItemStyle Style { get; private set; }
            }

            public enum ItemStyle { Normal, BOLD, Italic }

            private List<FormattedRegion> regions;

            public SummaryItem() : this("", new List<FormattedRegion>())
            {
            }

            public SummaryItem(string content, List<FormattedRegion> regions)
            {
                Content = content;
                this.regions = regions;
            }

            public string Content { get; set; }

            public List<FormattedRegion> Regions
            {
                get { return regions; }
            }

            /// <summary>
            /// The title shown for an expandable item.
            /// </summary>
            public string Header { get; set; }

            public bool IsExpandable { get; set; }
        }

        private List<SummaryItem> items = new List<SummaryItem>();

        /// <summary>
        /// The items in the order they were added.
        /// </summary>
        public List<SummaryItem> Items
        {
            get { return items; }
        }

        public SummaryItem AddItem(SummaryItem item)
        {
            items.Add(item);
            return item;
        }

        public SummaryItem AddItem(string content, List<SummaryItem.FormattedRegion> regions)
        {
            return AddItem(new SummaryItem(content, regions));
        }
    }
}
