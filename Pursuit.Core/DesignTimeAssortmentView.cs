/*
 * Supplies a fixed list of sample rows for a design-time preview of an assortment view, but only
 * when AppCore.MemStore.Wobs is null; otherwise it returns null. SampleAssortmentItem is a plain
 * property bag, and GetDesignTimeAssortment fills seven of them covering folder, note, agenda and
 * calendar styles at several indent depths.
 */
using System.Collections.Generic;

using Pursuit.Cloud.DynamoDBSchema;
using System.Globalization;
using Pursuit.Core.LocalDBSchema;

namespace Pursuit.Core
{
    /// <summary>
    /// One preview row; every property is a plain settable value with no logic or validation.
    /// </summary>
    public class SampleAssortmentItem
    {
        /// <summary>
        /// The samples below use codes 0, 1, 5 and 6 only.
        /// </summary>
        public int Style { get; set; }  // 0- Note, 1 - Folder, 2 - List, 3- Card, 4- Highlights, 5- Agenda, 6- Calendar
        public bool IsGhost { get; set; }
        /// <summary>
        /// Samples use 0, 8 and 16, so nesting shows in steps of 8.
        /// </summary>
        public int IndentWidth { get; set; }
        /// <summary>
        /// The fourth sample sets Icon while HasIcon is false, so Icon alone does not say whether
        /// an icon is shown.
        /// </summary>
        public bool HasIcon { get; set; }
        public string Icon { get; set; }
        public string Title { get; set; }
        public string CanvasHighlightsText { get; set; }
        public bool HighlightFlag { get; set; }
        public string DisplayTags { get; set; }
        public bool IsEpisodeDone { get; set; }
        public bool IsEpisodeMissed { get; set; }
        public string EpisodeDurationText { get; set; }
        public string EpisodeDoneSymbol { get; set; }
    }

    public class DesignTimeAssortmentView
    {
        /// <summary>
        /// Returns null rather than an empty list when MemStore.Wobs is non-null, so callers must
        /// handle null; otherwise every call builds a new list.
        /// </summary>
        public List<SampleAssortmentItem> GetDesignTimeAssortment()
        {
            // if there's anything in the memory store, derive from it
            if (AppCore.MemStore.Wobs != null)
                // we dont have an equivalent mem store to AssortmentWobs so have xbinding do something different than this sample
                return null;

            // Indents 0, 0, 8 and 16 on the first four rows show increasing nesting; the last
            // three rows leave HasIcon and Icon at their defaults, false and null.
            return new List<SampleAssortmentItem>
            {
                new SampleAssortmentItem()
                {
                    // Folder row at the top level, the only row before the agenda items that
                    // carries an EpisodeDurationText.
                    Style = 1,
                    IsGhost = false,
                    IndentWidth = 0,
                    HasIcon = true,
                    Icon = "@",
                    Title = "Folder cover",
                    CanvasHighlightsText = null,
                    HighlightFlag = false,
                    DisplayTags = null,
                    IsEpisodeDone = false,
                    IsEpisodeMissed = false,
                    EpisodeDurationText = "15m",
                    EpisodeDoneSymbol = "X"
                },
                new SampleAssortmentItem()
                {
                    Style = 0,
                    IsGhost = false,
                    IndentWidth = 0,
                    HasIcon = true,
                    Icon = "@",
                    Title = "Section 1",
                    CanvasHighlightsText = "blah blah blah",
                    HighlightFlag = false,
                    DisplayTags = null,
                    IsEpisodeDone = false,
                    IsEpisodeMissed = false,
                    EpisodeDurationText = null,
                    EpisodeDoneSymbol = "X"
                },
                new SampleAssortmentItem()
                {
                    Style = 0,
                    IsGhost = false,
                    IndentWidth = 8,
                    HasIcon = true,
                    Icon = "@",
                    Title = "List 1",
                    CanvasHighlightsText = "blah blah blah",
                    HighlightFlag = false,
                    DisplayTags = null,
                    IsEpisodeDone = false,
                    IsEpisodeMissed = false,
                    EpisodeDurationText = null,
                    EpisodeDoneSymbol = "X"
                },
                new SampleAssortmentItem()
                {
                    Style = 0,
                    IsGhost = false,
                    IndentWidth = 16,
                    HasIcon = false,
                    Icon = "@",
                    Title = "Card 1",
                    CanvasHighlightsText = "blah blah blah",
                    HighlightFlag = false,
                    DisplayTags = "Display tags",
                    IsEpisodeDone = false,
                    IsEpisodeMissed = false,
                    EpisodeDurationText = null,
                    EpisodeDoneSymbol = "X"
                },
                new SampleAssortmentItem()
                {
                    Style = 5,
                    IsGhost = false,
                    IndentWidth = 0,
                    Title = "Agenda item 1",
                    CanvasHighlightsText = "blah blah blah\nblah blah blah",
                    HighlightFlag = false,
                    DisplayTags = "Display tags",
                    IsEpisodeDone = false,
                    IsEpisodeMissed = false,
                    EpisodeDurationText = "15m",
                    EpisodeDoneSymbol = "X"
                },
                new SampleAssortmentItem()
                {
                    Style = 5,
                    IsGhost = false,
                    IndentWidth = 0,
                    Title = "Agenda item 2",
                    CanvasHighlightsText = "blah blah blah\nblah blah blah\nblah blah blah",
                    HighlightFlag = true,
                    DisplayTags = "Display tags",
                    IsEpisodeDone = true,
                    IsEpisodeMissed = false,
                    EpisodeDurationText = "15m",
                    EpisodeDoneSymbol = "X"
                },
                new SampleAssortmentItem()
                {
                    Style = 6,
                    IsGhost = false,
                    IndentWidth = 0,
                    Title = "Calendar item",
                    CanvasHighlightsText = "blah blah blah\nblah blah blah\nblah blah blah",
                    HighlightFlag = true,
                    DisplayTags = "Display tags",
                    IsEpisodeDone = true,
                    IsEpisodeMissed = false,
                    EpisodeDurationText = "15m",
                    EpisodeDoneSymbol = "X"
                },
            };
        }
    }

}
