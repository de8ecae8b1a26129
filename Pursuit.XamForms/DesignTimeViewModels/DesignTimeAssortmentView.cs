/*
 * Builds a fixed list of sample assortment items in the constructor, covering a folder cover,
 * nested entries at growing indent, a card with display tags, and entries with multi-line
 * highlight text that are flagged and marked done. After construction, the list changes only if a
 * caller replaces it or edits it through the public property.
 */
using System.Collections.Generic;

using Pursuit.Core;
using AssortmentItem = Pursuit.Core.SampleAssortmentItem;

namespace Pursuit.XamForms.DesignTimeViewModels
{
    public class DesignTimeAssortmentView
    {
        /// <summary>
        /// AssortmentItem is an alias for Pursuit.Core.SampleAssortmentItem, so this list holds
        /// SampleAssortmentItem instances. Because the setter is public, a caller can swap in a
        /// different list.
        /// </summary>
        public List<AssortmentItem> AssortmentItems { get; set; }

        public DesignTimeAssortmentView()
        {
            // Style takes the values 1, 0, 5 and 6. IndentWidth steps by 8: 0 for the folder cover
            // and subfolder, 8 for the list, 16 for the card. The Style 5 and 6 entries leave
            // HasIcon and Icon at their defaults. CanvasHighlightsText holds one, two or three
            // lines split by \n. Some entries set CanvasHighlightsText, DisplayTags or
            // EpisodeDurationText to null, so the list includes entries both with and without
            // these values.
            AssortmentItems = new List<AssortmentItem>()
            {
                new AssortmentItem() { Style = 1, IsGhost = false, IndentWidth = 0, HasIcon = true, Icon = "@",
                    Title = "Folder cover", CanvasHighlightsText = null, HighlightFlag = false, 
                    DisplayTags = null, IsEpisodeDone = false, IsEpisodeMissed = false, 
                    EpisodeDurationText = "15m", EpisodeDoneSymbol = "X"
                },
                new AssortmentItem() { Style = 0, IsGhost = false, IndentWidth = 0, HasIcon = true, Icon = "@",
                    Title = "Subfolder 1", CanvasHighlightsText = "blah blah blah", HighlightFlag = false,
                    DisplayTags = null, IsEpisodeDone = false, IsEpisodeMissed = false,
                    EpisodeDurationText = null, EpisodeDoneSymbol = "X"
                },
                new AssortmentItem() { Style = 0, IsGhost = false, IndentWidth = 8, HasIcon = true, Icon = "@",
                    Title = "List 1", CanvasHighlightsText = "blah blah blah", HighlightFlag = false,
                    DisplayTags = null, IsEpisodeDone = false, IsEpisodeMissed = false,
                    EpisodeDurationText = null, EpisodeDoneSymbol = "X"
                },
                new AssortmentItem() { Style = 0, IsGhost = false, IndentWidth = 16, HasIcon = false, Icon = "@",
                    Title = "Card 1", CanvasHighlightsText = "blah blah blah", HighlightFlag = false,
                    DisplayTags = "Display tags", IsEpisodeDone = false, IsEpisodeMissed = false,
                    EpisodeDurationText = null, EpisodeDoneSymbol = "X"
                },
                new AssortmentItem() { Style = 5, IsGhost = false, IndentWidth = 0,
                    Title = "Agenda item 1", CanvasHighlightsText = "blah blah blah\nblah blah blah", 
                    HighlightFlag = false, DisplayTags = "Display tags", IsEpisodeDone = false, 
                    IsEpisodeMissed = false, EpisodeDurationText = "15m", EpisodeDoneSymbol = "X"
                },
                new AssortmentItem() { Style = 5, IsGhost = false, IndentWidth = 0,
                    Title = "Agenda item 2", CanvasHighlightsText = "blah blah blah\nblah blah blah\nblah blah blah",
                    HighlightFlag = true, DisplayTags = "Display tags", IsEpisodeDone = true,
                    IsEpisodeMissed = false, EpisodeDurationText = "15m", EpisodeDoneSymbol = "X"
                },
                new AssortmentItem() { Style = 6, IsGhost = false, IndentWidth = 0,
                    Title = "Calendar item", CanvasHighlightsText = "blah blah blah\nblah blah blah\nblah blah blah",
                    HighlightFlag = true, DisplayTags = "Display tags",  IsEpisodeDone = true,
                    IsEpisodeMissed = false, EpisodeDurationText = "15m", EpisodeDoneSymbol = "X"
                }
            };
        }
    }
}
