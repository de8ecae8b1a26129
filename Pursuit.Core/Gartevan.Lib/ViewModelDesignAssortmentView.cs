/*
 * Supplies fixed sample rows for an assortment list view. ViewModelLocator creates a single
 * ViewModelDesignAssortmentView on the first read of its property and returns that same instance
 * afterwards. The view model's constructor fills seven AssortmentItem rows that vary style,
 * indent, icon, highlight and episode flags.
 */
using System.Collections.Generic;

namespace Gartevan.Lib
{
	public static class ViewModelLocator
	{		
        /// <summary>
        /// Null until the getter first runs; the ?? assignment then creates and caches the
        /// instance.
        /// </summary>
        static ViewModelDesignAssortmentView AssortmentVM;
        public static ViewModelDesignAssortmentView ViewModelDesignAssortmentView
		{
            get { return AssortmentVM ?? (AssortmentVM = new ViewModelDesignAssortmentView()); }
		}
	}

    /// <summary>
    /// A plain property bag with no logic. IndentWidth, IsEpisodeDone and IsEpisodeMissed are given
    /// the same values their defaults would have.
    /// </summary>
    public class AssortmentItem
    {
        public int Style { get; set; }
        public bool IsGhost { get; set; }
        public int IndentWidth { get; set; } = 0;
        public bool HasIcon { get; set; }
        public string Icon { get; set; }
        public string Title { get; set; }
        public string CanvasHighlightsText { get; set; }
        public bool HighlightFlag { get; set; }
        public string DisplayTags { get; set; }
        public bool IsEpisodeDone { get; set; } = false;
        public bool IsEpisodeMissed { get; set; } = false;
        public string EpisodeDurationText { get; set; }
        public string EpisodeDoneSymbol { get; set; }
    }

    public class ViewModelDesignAssortmentView 
	{
		public List<AssortmentItem> AssortmentItems { get; set; }

        public ViewModelDesignAssortmentView()
		{
            // Covers Style values 1, 0, 5 and 6. The three Style 0 rows step IndentWidth by 8 (0,
            // 8, 16). The last three rows leave HasIcon and Icon unset, so they are false and
            // null. Only the last two rows have HighlightFlag and IsEpisodeDone set to true.
            AssortmentItems = new List<AssortmentItem>() {
                new AssortmentItem(){Style=1, IsGhost=false, IndentWidth=0, HasIcon=true, Icon="@", Title="Notebook cover", CanvasHighlightsText=null, HighlightFlag=false, DisplayTags=null, IsEpisodeDone=false, IsEpisodeMissed=false, EpisodeDurationText="15m", EpisodeDoneSymbol="X"},
                new AssortmentItem(){Style=0, IsGhost=false, IndentWidth=0, HasIcon=true, Icon="@", Title="Section 1", CanvasHighlightsText="blah blah blah", HighlightFlag=false, DisplayTags=null, IsEpisodeDone=false, IsEpisodeMissed=false, EpisodeDurationText=null, EpisodeDoneSymbol="X"},
                new AssortmentItem(){Style=0, IsGhost=false, IndentWidth=8, HasIcon=true, Icon="@", Title="Stack 1", CanvasHighlightsText="blah blah blah", HighlightFlag=false, DisplayTags=null, IsEpisodeDone=false, IsEpisodeMissed=false, EpisodeDurationText=null, EpisodeDoneSymbol="X"},
                new AssortmentItem(){Style=0, IsGhost=false, IndentWidth=16, HasIcon=false, Icon="@", Title="Card 1", CanvasHighlightsText="blah blah blah", HighlightFlag=false, DisplayTags="Display tags", IsEpisodeDone=false, IsEpisodeMissed=false, EpisodeDurationText=null, EpisodeDoneSymbol="X"},
                new AssortmentItem(){Style=5, IsGhost=false, IndentWidth=0, Title="Agenda item 1", CanvasHighlightsText="blah blah blah\nblah blah blah", HighlightFlag=false, DisplayTags="Display tags", IsEpisodeDone=false, IsEpisodeMissed=false, EpisodeDurationText="15m", EpisodeDoneSymbol="X"},
                new AssortmentItem(){Style=5, IsGhost=false, IndentWidth=0, Title="Agenda item 2", CanvasHighlightsText="blah blah blah\nblah blah blah\nblah blah blah", HighlightFlag=true, DisplayTags="Display tags", IsEpisodeDone=true, IsEpisodeMissed=false, EpisodeDurationText="15m", EpisodeDoneSymbol="X"},
                new AssortmentItem(){Style=6, IsGhost=false, IndentWidth=0, Title="Calendar item", CanvasHighlightsText="blah blah blah\nblah blah blah\nblah blah blah", HighlightFlag=true, DisplayTags="Display tags", IsEpisodeDone=true, IsEpisodeMissed=false, EpisodeDurationText="15m", EpisodeDoneSymbol="X"},
            };
        }
    }
}
