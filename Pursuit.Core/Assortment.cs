/*
 * Builds and maintains one list view over the in-memory work object store (AppCore.MemStore). The
 * view is chosen by AssortmentType and, for some types, by a node id or text held in
 * AssortmentKey. A load runs a fixed pipeline: SetAssortmentParameters picks per-type defaults,
 * FetchItems gathers AssortmentItem entries and diffs them against the previous list, GroupItems
 * writes grouping keys, SortItems orders by those keys plus a sort-type tie-break, FilterItems
 * applies the user's search text, and ApplyIndentLevel sets nesting depth. The Apply* methods
 * change one setting and rerun the stages that depend on it, or do a full reload. ChangeVersion
 * and the ViewNeeds* flags tell the view what changed; drag-and-drop, card creation and deletion
 * write to work objects and wait for a later update call.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Pursuit.Core
{
	/// <summary>
	/// Instances keep state between calls: UnfilteredItems from one fetch is the baseline the next
	/// non-fresh fetch diffs against, so after Close the next fetch treats every item as added.
	/// </summary>
	public class Assortment
	{
		/// <summary>
		/// Used as a sort key for a missing ancestor or an unused key slot, so an item lacking that
		/// level sorts before any item that has it at the same higher levels.
		/// </summary>
		public const int LowestPosition = int.MinValue;
		public const int HighestPosition = int.MaxValue;
		
		public IconID IconID
		{
			get; private set;
		}

		public String? Symbol
		{
			get; private set;
		}

		/// <summary>
		/// Set from the icon label by default, then replaced by the key node's title for node-based
		/// types, by the key text for SavedSearch, and by "(None)" for None.
		/// </summary>
		public String? Title
		{
			get; private set;
		}

        public AssortmentType AssortmentType
		{
			get; private set;
		}

		/// <summary>
		/// Meaning depends on the type: a node id parsed as long for Project, CompassPlan, Tag,
		/// Person, Context and TagSelector, a WobType number for ContainerSelector, and the search
		/// text for SavedSearch.
		/// </summary>
		public String AssortmentKey
		{
			get; private set;
		}

		/// <summary>
		/// Per-type grouping set in SetAssortmentParameters; UserGroupType overrides it unless the
		/// user value is GroupType.Default, as resolved by EffectiveGroupType.
		/// </summary>
		internal GroupType DefaultGroupType;
		public GroupType UserGroupType;
        /// <summary>
        /// Per-type tie-break order; UserSortType overrides it unless the user value is
        /// SortType.Default, as resolved by EffectiveSortType.
        /// </summary>
        internal SortType DefaultSortType;
        public SortType UserSortType;

        /// <summary>
        /// When true, every matched item in a fetch diff counts as repositioned, since its group
        /// heading may have changed. Set per type and overwritten by GroupItems for Stages,
        /// ContainerHierarchy and Tags.
        /// </summary>
        public bool HasTitleGrouping
		{
			get; private set;
		}

        /// <summary>
        /// When false, ApplyIndentLevel returns at once and IndentLevel values are left as they
        /// were.
        /// </summary>
        private bool ApplyIndentation;
        /// <summary>
        /// When true, an item whose node is deleted is carried into the next list once, marked
        /// IsRemovedFromView, so the view can still show it going away.
        /// </summary>
        private bool GhostLastRemovedItems;


        /// <summary>
        /// A user value of GroupType.Default means no override; e.g. the Tag type defaults to
        /// Stages, and a user choice of Tags makes this return Tags until Open resets the user
        /// setting.
        /// </summary>
        public GroupType EffectiveGroupType
		{ 
			get 
			{
				return this.UserGroupType != GroupType.Default ? this.UserGroupType : this.DefaultGroupType;
			}
		}

		public SortType EffectiveSortType
		{ 
			get 
			{
				return this.UserSortType != SortType.Default ? this.UserSortType : this.DefaultSortType;
			}
		}

		/// <summary>
		/// Number of days in the period for date-based types; SetPeriodLength keeps it at 1 or
		/// more.
		/// </summary>
		public int PeriodLength { get; private set; } = 1;


		/// <summary>
		/// Start and end are both inclusive whole days with end = start + PeriodLength - 1, so a
		/// length of 1 gives the same start and end.
		/// </summary>
		public DateTime UserPeriodStartDate
		{
			get; private set;
		}

		public DateTime UserPeriodEndDate
		{
			get; private set;
		}

		/// <summary>
		/// Null means no filter. Any other value makes FilterItems build a filtered list; text made
		/// only of spaces gives no terms and so an empty list.
		/// </summary>
		public String? UserFilterText;

		/// <summary>
		/// Read by FetchItems for drawer and node-based types; changing them through
		/// ApplyInclusionFilters reloads, while setting the properties directly does not.
		/// </summary>
		public bool  IncludeActive { get; set; }
		public bool  IncludeDeferred { get; set; }
		public bool  IncludeArchived { get; set; }
		public bool GroupByQuests { get; set; }

		/// <summary>
		/// The node the assortment is about for node-based types; FetchItems adds it first as the
		/// title card, and ApplyIndentLevel puts its direct children at level 0.
		/// </summary>
		public WorkObject? KeyWob
		{
			get;
			private set;
		}

		/// <summary>
		/// Result of the last accepted fetch, replaced by a newly ordered list in SortItems; null
		/// before the first load and after Close. Ghost items marked IsRemovedFromView stay in it.
		/// </summary>
		private List<AssortmentItem>? UnfilteredItems;

		/// <summary>
		/// What the view shows: the same list object as UnfilteredItems when no filter applies and
		/// the type is not Search, otherwise FilteredItems. Because SortItems assigns a new list to
		/// UnfilteredItems, Items keeps the old order until FilterItems runs again.
		/// </summary>
		public List<AssortmentItem>? Items
		{
			get; private set;
		}

		/// <summary>
		/// Created only for the Calendar type and reused across Open calls; refreshed at the end of
		/// each load or update.
		/// </summary>
		public CalendarLayout? CalendarLayout
		{
			get; private set;
		}

        /// <summary>
        /// Rebuilt by FilterItems whenever a filter applies or the type is Search; with filter text
        /// set, Items is switched to it only when its node sequence differs from the current Items.
        /// </summary>
        private List<AssortmentItem> FilteredItems;

        /// <summary>
        /// Size of the unfiltered list. Before any load, or after Close, it is 0, except for
        /// Search, which then reports the number of nodes in the whole store.
        /// </summary>
        public int Count 
		{ 
			get 
			{
				if (this.UnfilteredItems == null)
				{
                    if (AssortmentType != AssortmentType.Search)
                        return 0;
                    return AppCore.MemStore.Wobs.Count;
				}

				return this.UnfilteredItems.Count;
			}
		}

		/// <summary>
		/// Reads FilteredItems, which FilterItems builds only when a filter applies or for Search;
		/// GetItemCountStatusMessage reads it only when UserFilterText is set.
		/// </summary>
		public int FilteredCount
        {
            get
            {
                return this.FilteredItems.Count;
            }

        }

		/// <summary>
		/// Recomputed in FetchItems each time a fetched list is accepted, and zeroed by Close.
		/// </summary>
		public int TotalTaskTimeMinutes
		{
			get;
			private set;
		}

		/// <summary>
		/// Raised by one whenever the visible list may differ: an accepted fetch, a changed
		/// filtered list, a new group or sort type, or clearing the filter. The update methods
		/// compare it before and after a fetch to decide whether to regroup and resort.
		/// </summary>
		public int ChangeVersion
		{
			get;
			private set;
		}

		/// <summary>
		/// The four ViewNeeds flags are cleared at the start of every fetch and set by its diff; a
		/// fresh load sets only Added. FilterItems and ApplyFilter can also set Refreshed.
		/// </summary>
		public bool ViewNeedsItemsAdded
		{
			get;
			private set;
		}

		public bool ViewNeedsItemsRemoved
		{
			get;
			private set;
		}

		public bool ViewNeedsItemsRepositioned
		{
			get;
			private set;
		}

		public bool ViewNeedsItemsRefreshed
		{
			get;
			private set;
		}

		/// <summary>
		/// FetchItems keeps its new list only when this is true, so a fetch that sets no flag
		/// leaves UnfilteredItems and ChangeVersion unchanged.
		/// </summary>
		public bool ViewNeedsUpdate
		{
			get { return this.ViewNeedsItemsRefreshed || this.ViewNeedsItemsRepositioned || this.ViewNeedsItemsAdded || this.ViewNeedsItemsRemoved; }
		}

		/// <summary>
		/// The ChangeVersion recorded when a view update event was last queued; it starts at 0 like
		/// ChangeVersion, so no event is needed until the first change.
		/// </summary>
		private int LastViewUpdateEventChangeVersion
		{
			get;
			set;
		}

		/// <summary>
		/// Active and deferred items are shown by default. SetAssortmentParameters runs here so
		/// title, icon and defaults are ready before any load; for node-based types it looks the
		/// key node up in AppCore.MemStore at this point.
		/// </summary>
		public Assortment(AssortmentType assortmentType, String assortmentKey, bool includeArchived)
		{
			this.AssortmentType = assortmentType;
			this.AssortmentKey = assortmentKey;

			this.IncludeActive 	= true;
			this.IncludeDeferred = true;
			this.IncludeArchived = includeArchived;

			SetAssortmentParameters();
		}

		/// <summary>
		/// With SetViewUpdateEventQueued this lets a caller raise one event per change: once
		/// queued, the two versions match until ChangeVersion moves again.
		/// </summary>
		internal bool IsViewUpdateEventNeeded()
		{
			return this.ChangeVersion != this.LastViewUpdateEventChangeVersion;
		}

		internal void SetViewUpdateEventQueued()
		{
			this.LastViewUpdateEventChangeVersion = this.ChangeVersion;
		}

		/// <summary>
		/// Reapplying parameters resets the key node, the user group and sort choices and, for
		/// Calendar, Timeline and Journal, the period back to one day at today before reloading.
		/// </summary>
		public void Open()
		{
			SetAssortmentParameters();
			LoadFresh();
		}

		/// <summary>
		/// Order matters: grouping writes the keys sorting reads, filtering takes the sorted list,
		/// and indentation compares each item with the one above it, so it must see the final Items
		/// order. freshLoad makes the fetch accept its list without diffing.
		/// </summary>
		public void LoadFresh()
		{
			FetchItems(freshLoad: true);
			GroupItems();
			SortItems();
			FilterItems();
			ApplyIndentLevel();

			this.CalendarLayout?.Refresh();
		}

		/// <summary>
		/// Regroups and resorts only when the fetch accepted a new list, shown by ChangeVersion
		/// rising; filter and indent always run so Items follows any new UnfilteredItems.
		/// </summary>
		public void UpdateAfterNodesChanged()
		{
			int beforefetchChangeVersion = this.ChangeVersion;

			FetchItems(freshLoad: false);

			if (this.ChangeVersion > beforefetchChangeVersion)
			{
				GroupItems();
				SortItems();
			}

            FilterItems();
            ApplyIndentLevel();

            this.CalendarLayout?.Refresh();
        }


        // Use when llightweight changes like edit text or done checkbox, were processed
        public void UpdateAfterTimeChanged()
		{
			// Unlike UpdateAfterNodesChanged this skips GroupItems and ApplyIndentLevel, so keys
			// written by the last grouping stay and indent levels are not recomputed; keys set
			// inside the fetch still arrive fresh with the new items.
			int beforefetchChangeVersion = this.ChangeVersion;

			FetchItems(freshLoad: false);

			if (this.ChangeVersion > beforefetchChangeVersion)
            {
				SortItems();
			}

            FilterItems();
            this.CalendarLayout?.Refresh();
        }

		/// <summary>
		/// Reloads without touching the period, so an earlier chosen period stays; only Open and
		/// SetPeriodLength move it back to today.
		/// </summary>
		public void OnCurrentDateChanged()
		{
			LoadFresh();
		}

		public void ApplyDate(DateTime date)
		{
			SetUserDate(date);	
			LoadFresh();
		}

		/// <summary>
		/// Moves by whole periods: with PeriodLength 7, an increment of -1 moves the start seven
		/// days back.
		/// </summary>
		public void ApplyPeriodShift(int periodIncrement)
		{
			SetUserPeriod(periodIncrement);
			LoadFresh();
		}

		/// <summary>
		/// Shifts by single days whatever the PeriodLength and keeps the length; e.g. a 7-day
		/// period starting on day 10 moved by 1 covers days 11 to 17.
		/// </summary>
		public void ApplyDayShift(int dayIncrement)
		{
			SetUserDate(this.UserPeriodStartDate.AddDays(dayIncrement));
			LoadFresh();
		}

		/// <summary>
		/// Returns early when nothing changed; otherwise a full LoadFresh runs because the flags
		/// are read during the fetch.
		/// </summary>
		public void ApplyInclusionFilters(bool includeActive, bool includeDeferred, bool includeArchived)
		{
			if (this.IncludeActive == includeActive && this.IncludeDeferred == includeDeferred && this.IncludeArchived == includeArchived)
				return;

			this.IncludeActive =  includeActive;
			this.IncludeDeferred = includeDeferred;
			this.IncludeArchived = includeArchived;

			LoadFresh();
		}

		/// <summary>
		/// Compared with the effective type, so choosing the type already in effect returns early.
		/// Nothing is refetched: regrouping rewrites keys on the current UnfilteredItems, then
		/// sort, filter and indent follow in pipeline order.
		/// </summary>
		public void ApplyGroupType(GroupType userGroupType)
		{
			if (this.EffectiveGroupType == userGroupType)
				return;
			
			this.UserGroupType = userGroupType;

			GroupItems();
			SortItems();
            FilterItems();
            ApplyIndentLevel();

            this.ChangeVersion += 1;
		}

		/// <summary>
		/// Grouping keys stay as they are; only the tie-break order applied after them changes.
		/// </summary>
		public void ApplySortType(SortType userSortType)
		{
			if (this.EffectiveSortType == userSortType)
				return;
			
			this.UserSortType = userSortType;

			SortItems();
            FilterItems();
            ApplyIndentLevel();

            this.ChangeVersion += 1;
        }

        /// <summary>
        /// Clearing the filter bumps ChangeVersion here because FilterItems, for non-Search types
        /// with no filter, just points Items at UnfilteredItems and raises no flag itself.
        /// Filtering waits until data has been loaded.
        /// </summary>
        public void ApplyFilter(string? newFilterText)
        {
			if (this.UserFilterText == newFilterText)
				return;
            this.UserFilterText = newFilterText;
			if (this.UserFilterText == null)
			{
				this.ChangeVersion += 1;
				this.ViewNeedsItemsRefreshed = true;
			}
			if (this.UnfilteredItems != null)
			{
				FilterItems();
				ApplyIndentLevel();
			} 
        }

        /// <summary>
        /// Drops all lists so the next fetch has no baseline and counts every item as added;
        /// CalendarLayout and the user settings are kept.
        /// </summary>
        public void Close()
        {
            this.Items = null;
            this.FilteredItems = null;
            this.UnfilteredItems = null;
            this.TotalTaskTimeMinutes = 0;
        }

        /// <summary>
        /// Passes the visible list, so only items currently in Items are handed to the store's
        /// batch save.
        /// </summary>
        public void SaveBatchChanges()
		{
			AppCore.MemStore.SaveNodesBatchChanges(this.Items!);
		}

		/// <summary>
		/// Returns the first visible item for the node; a node shown several times, as in Calendar
		/// with several plan items, matches only its first entry.
		/// </summary>
		public AssortmentItem? FindEquivalentItem(WorkObject node)
        {
            return this.Items!.Find(i => i.Wob == node);
        }

        /// <summary>
        /// Matches on both node and plan item, the same identity FetchItems uses when pairing old
        /// and new items.
        /// </summary>
        public AssortmentItem? FindEquivalentItem(AssortmentItem nodeItem)
        {
            return this.Items!.Find(i => i.Wob == nodeItem.Wob && i.WobPlanItem == nodeItem.WobPlanItem);
        }

        /// <summary>
        /// The new card is tied to the current context: in Calendar it gets a task time on the
        /// period start date, in Project it is moved into the key node. It reaches the list only on
        /// a later update or load.
        /// </summary>
        public void NewCardFromString(String cardText)
		{
			var card = new WorkObject();
            WorkObject? cardContainer=null;
            card.SetValuesFromTodoString(cardText);
            switch (AssortmentType)
			{
                case AssortmentType.Calendar:
					card.AddTaskTime(this.UserPeriodStartDate);
                    break;
                case AssortmentType.Project:
					cardContainer = this.KeyWob;
                    break;
			}

            if (cardContainer!=null) card.MoveToContainer(cardContainer);

			AppCore.MemStore.Add(card);
		}

        /// <summary>
        /// Changes the model only; the list reflects the removal after the next update.
        /// </summary>
        public void DeleteWorkPlanItem(AssortmentItem nodeItem)
        {
			nodeItem.WobPlanItem.OnRemoved();
        }

        /// <summary>
        /// Sets the node's state to Deleted instead of removing it from the store; the list
        /// reflects this after the next update.
        /// </summary>
        public void DeleteNode(AssortmentItem nodeItem)
        {
			nodeItem.Wob.SetState(WobState.Deleted);
        }

		/// <summary>
		/// Preview of a drop: runs TryDragDrop with doDrop false, so nothing is changed or saved.
		/// </summary>
		public DragDropOutcome GetDragDropOutcome(AssortmentItem draggedNodeItem)
		{
			return this.TryDragDrop(draggedNodeItem, null, false);
		}

		public DragDropOutcome GetDragDropOutcome(AssortmentItem draggedNodeItem,  object? targetObject)
		{
			return this.TryDragDrop(draggedNodeItem, targetObject, false);
		}

		/// <summary>
		/// Performs the drop through the same branches as the preview, so it applies the outcome
		/// GetDragDropOutcome reported for the same target.
		/// </summary>
		public DragDropOutcome DoDragDrop(AssortmentItem draggedNodeItem)
		{
			return this.TryDragDrop(draggedNodeItem, null, true);
		}

		public DragDropOutcome DoDragDrop(AssortmentItem draggedNodeItem, object? targetObject)
		{
			return this.TryDragDrop(draggedNodeItem, targetObject, true);
		}

		/// <summary>
		/// Each branch both decides the outcome and, when doDrop is set, applies it; changes are
		/// saved only when a drop happens and has an outcome other than NoOutcome.
		/// </summary>
		private DragDropOutcome TryDragDrop(AssortmentItem draggedNodeItem, object? targetObject, bool doDrop)
		{
			DragDropOutcome outcome = DragDropOutcome.NoOutcome;

			var draggedNode = draggedNodeItem.Wob;
		
			if (this.AssortmentType == AssortmentType.Calendar)
			{
				// In Calendar the target must be a PlaceholderTimeSlot; the cast fails on any
				// other object.
				PlaceholderTimeSlot placeholderTimeSlot = (PlaceholderTimeSlot)targetObject!;

				// On the due date row a due date is set when the node has none and changed when
				// the date differs; dropping on the same date gives NoOutcome.
				if (placeholderTimeSlot.Row == CalendarLayout.DueDateRowIndex)
				{
                    if (draggedNode.DueDateItem == WobPlanItem.Null)
					{
                        outcome = DragDropOutcome.SetDueDate;
						if (doDrop)
                            draggedNode.SetDueDate(placeholderTimeSlot.Date);
                    }
                    else if (draggedNode.DueDateItem.Date != placeholderTimeSlot.Date)
					{
						outcome = DragDropOutcome.ChangeDueDate;
						if (doDrop)
							draggedNode.SetDueDate(placeholderTimeSlot.Date);
					}
				}
				//  Not in all day row so the assortment row is the time slot row.
				else if (draggedNodeItem.HasWorkPlanItem)
				{
                    // Only a change of date, start minute or duration counts; dropping an item
                    // back on its own slot gives NoOutcome.
                    if (draggedNodeItem.WobPlanItem.Date != placeholderTimeSlot.Date ||
						draggedNodeItem.WobPlanItem.TaskStartMinute != placeholderTimeSlot.StartMinute ||
						draggedNodeItem.WobPlanItem.TaskDurationMinutes != placeholderTimeSlot.DurationMinutes)
					{
						outcome = DragDropOutcome.ChangeActTime;

						if (doDrop)
						{
							// A slot with a duration passes it on, e.g. a 30-minute slot sets 30;
							// a zero-duration slot gives 0 on the unspecified-time row and 60 on
							// any other row.
							draggedNodeItem.WobPlanItem.SetTaskDateTimeDuration(
								placeholderTimeSlot.Date,
								placeholderTimeSlot.StartMinute,
								placeholderTimeSlot.DurationMinutes != 0 ? placeholderTimeSlot.DurationMinutes : (placeholderTimeSlot.Row == CalendarLayout.TaskTimeUnspecifiedRowIndex ? 0 : 60)); // If drops into basic item add task duration, if drops into big option, preserve it.
						}
                    }
				}
				else
				{
					// An item without a plan item gets a new 60-minute task at the slot's date and
					// start minute.
					outcome = DragDropOutcome.SetActTime;

					if (doDrop)
					{
                        draggedNode.AddTaskTime(placeholderTimeSlot.Date, placeholderTimeSlot.StartMinute, 60);
					}
                }
            }
			else if (targetObject != null)
			{
				// Outside Calendar a null target gives NoOutcome. InsertInto comes first: the
				// target must accept the dragged type and must not already be the dragged node's
				// container of that type.
				WorkObject targetNode = ((AssortmentItem)targetObject).Wob;

				if (targetNode.CanContainType(draggedNode.Type)  && draggedNode.GetContainerOfType(targetNode.Type) != targetNode)
				{
					outcome = DragDropOutcome.InsertInto;

					if (doDrop)
					{
						draggedNode.MoveToContainer(targetNode);
					}
                }
				else if (targetNode.Container!.CanContainType(draggedNode.Type)  && draggedNode.GetContainerOfType(targetNode.Container.Type) != targetNode.Container)
				{
					// Otherwise the node goes into the target's container just before the target,
					// under the same not-already-there rule applied to that container.
					outcome = DragDropOutcome.InsertBefore;

					if (doDrop)
					{
						draggedNode.MoveToContainer((WorkObject)targetNode.Container);
						draggedNode.MoveInContainerBeforeItem(targetNode);
					}
				}
			}

			if (outcome != DragDropOutcome.NoOutcome && doDrop)
			{
				draggedNode.SaveChanges(true);
			}

			return outcome;
		}

        /// <summary>
        /// Integer division splits minutes into hours and remainder: 135 minutes gives "2h 15m".
        /// </summary>
        public String GetTotalTaskTimeStatusMessage()
        {
            var sb = new StringBuilder();

            sb.Append(this.TotalTaskTimeMinutes / 60);
            sb.Append("h ");
            sb.Append(this.TotalTaskTimeMinutes % 60);
            sb.Append("m");

            return sb.ToString();
        }


		/// <summary>
		/// With a filter set the message reads like "3 of 20 item(s)", where 3 is FilteredCount and
		/// 20 the unfiltered Count.
		/// </summary>
		public String GetItemCountStatusMessage()
		{
			var sb = new StringBuilder();

			if (this.UserFilterText != null)
			{
				sb.Append(this.FilteredCount.ToString());
				sb.Append(" of ");
			}
			sb.Append(this.Count.ToString());
			sb.Append(" item(s)");

			return sb.ToString();
		}

		/// <summary>
		/// KeyWob, icon, title and the user group and sort choices are reset on every call before
		/// the per-type settings; settings a case does not assign, such as HasTitleGrouping for
		/// most types, keep the value they had.
		/// </summary>
		private void SetAssortmentParameters()
		{	
			this.KeyWob = null;

			this.IconID = GetAssortmentDefaultIcon(); 

			this.Title = Icon.GetLabel(this.IconID);

			this.UserGroupType = GroupType.Default;
			this.UserSortType = SortType.Default;

            switch (this.AssortmentType)
            {
                default:
                    break;
                case AssortmentType.None:
                    this.Title = "(None)";
                    break;

                case AssortmentType.Calendar:
                    SetPeriodLength(1);

                    this.GhostLastRemovedItems = true;
                    this.DefaultGroupType = GroupType.FetchSpecifies;
                    this.HasTitleGrouping = false;
                    this.DefaultSortType = SortType.Default;
                    this.ApplyIndentation = false;
                    // Created once per instance, so repeated Open calls reuse the same layout.
                    if (this.CalendarLayout == null)
                        this.CalendarLayout = new CalendarLayout(this);
                    break;

                case AssortmentType.Timeline:
                    this.GhostLastRemovedItems = true;

                    SetPeriodLength(1);

                    this.DefaultGroupType = GroupType.FetchSpecifies;
                    this.HasTitleGrouping = true;
                    this.DefaultSortType = SortType.Timeline;
                    this.ApplyIndentation = true;
                    break;

                case AssortmentType.ToDoList:
                    this.GhostLastRemovedItems = true;

                    this.DefaultGroupType = GroupType.FetchSpecifies;
                    this.HasTitleGrouping = true;
                    this.DefaultSortType = SortType.Default;
                    this.ApplyIndentation = true;
                    break;

                case AssortmentType.QuestsGoalsDash:
                    this.GhostLastRemovedItems = true;

                    this.DefaultGroupType = GroupType.ContainerHierarchy;
                    this.DefaultSortType = SortType.Manual;
                    this.ApplyIndentation = false;
                    break;

                case AssortmentType.CompassPlan:
                    // AssortmentKey must parse as a long node id here, since long.Parse throws on
                    // other text; icon and title then come from that node.
                    KeyWob = AppCore.MemStore.GetById(long.Parse(AssortmentKey));
                    this.IconID = KeyWob.IconID;
                    this.Title = KeyWob.Title;

                    GhostLastRemovedItems = true;

                    DefaultGroupType = GroupType.ContainerHierarchy;
                    DefaultSortType = SortType.Manual;
                    ApplyIndentation = true;
                    break;

                case AssortmentType.CompassDrawer:
                    GhostLastRemovedItems = true;

                    DefaultGroupType = GroupType.FetchSpecifies;
                    HasTitleGrouping = true;
                    DefaultSortType = SortType.FetchSpecifies;
                    ApplyIndentation = true;
                    break;

                case AssortmentType.Journal:
                    SetPeriodLength(1);
                    GhostLastRemovedItems = true;

                    DefaultGroupType = GroupType.FetchSpecifies;
                    HasTitleGrouping = true;
                    DefaultSortType = SortType.FetchSpecifies;
                    ApplyIndentation = true;
                    break;


                case AssortmentType.ProjectsDrawer:
                    GhostLastRemovedItems = true;

                    DefaultGroupType = GroupType.ContainerHierarchy;
                    DefaultSortType = SortType.Manual;
                    ApplyIndentation = true;
                    break;

                case AssortmentType.Project:
                    // Same key lookup as CompassPlan; the key node also becomes the container for
                    // cards made by NewCardFromString.
                    KeyWob = AppCore.MemStore.GetById(long.Parse(AssortmentKey));
                    this.IconID = KeyWob.IconID;
                    this.Title = KeyWob.Title;

                    this.GhostLastRemovedItems = true;

                    this.DefaultGroupType = GroupType.ContainerHierarchy;
                    this.DefaultSortType = SortType.Manual;
                    this.ApplyIndentation = true;
                    break;

                case AssortmentType.Search:
                    this.GhostLastRemovedItems = true;

                    this.DefaultGroupType = GroupType.ContainerHierarchy;
                    this.DefaultSortType = SortType.Default;
                    this.ApplyIndentation = true;
                    break;

                case AssortmentType.SavedSearch:
                    // The saved search text itself is the title and, in FetchItems, the text
                    // searched for.
                    this.Title = AssortmentKey;
                    this.GhostLastRemovedItems = true;

                    this.DefaultGroupType = GroupType.Stages;
                    this.DefaultSortType = SortType.Manual;
                    this.ApplyIndentation = true;
                    break;

                case AssortmentType.TagsDrawer:
                    this.GhostLastRemovedItems = true;

                    this.DefaultGroupType = GroupType.ContainerHierarchy;
                    this.DefaultSortType = SortType.Manual;
                    this.ApplyIndentation = false;
                    break;

                case AssortmentType.Tag:
                    KeyWob = AppCore.MemStore.GetById(long.Parse(AssortmentKey));
                    this.IconID = KeyWob.IconID;
                    this.Title = KeyWob.Title;

                    this.GhostLastRemovedItems = true;

                    this.DefaultGroupType = GroupType.Stages;
                    this.DefaultSortType = SortType.Stage;
                    this.ApplyIndentation = true;
                    break;

                case AssortmentType.PeopleDrawer:
                    GhostLastRemovedItems = true;

                    DefaultGroupType = GroupType.ContainerHierarchy;
                    DefaultSortType = SortType.Manual;
                    ApplyIndentation = false;
                    break;

                case AssortmentType.Person:
                    KeyWob = AppCore.MemStore.GetById(long.Parse(AssortmentKey));
                    IconID = KeyWob.IconID;
                    Title = KeyWob.Title;

                    GhostLastRemovedItems = true;

                    DefaultGroupType = GroupType.Stages;
                    DefaultSortType = SortType.Stage;
                    ApplyIndentation = true;
                    break;

                case AssortmentType.ContextsDrawer:
                    GhostLastRemovedItems = true;

                    DefaultGroupType = GroupType.FetchSpecifies;
                    DefaultSortType = SortType.Default;
                    ApplyIndentation = true;
                    break;

                case AssortmentType.Context:
                    KeyWob = AppCore.MemStore.GetById(long.Parse(AssortmentKey));
                    IconID = KeyWob.IconID;
                    Title = KeyWob.Title;

                    GhostLastRemovedItems = true;

                    DefaultGroupType = GroupType.ContainerHierarchy;
                    DefaultSortType = SortType.Stage;
                    ApplyIndentation = true;
                    break;

                case AssortmentType.ContainerSelector:
                    this.GhostLastRemovedItems = false;

                    this.DefaultGroupType = GroupType.ContainerHierarchy;
                    this.DefaultSortType = SortType.Default;
                    this.ApplyIndentation = true;
                    break;

                case AssortmentType.TagSelector:
					// A null key leaves KeyWob null, so FetchItems lists only the mention-type
					// nodes found outside Pursuits.
					KeyWob = this.AssortmentKey == null ? null : AppCore.MemStore.GetById(long.Parse(AssortmentKey));

                    this.GhostLastRemovedItems = false;

                    this.DefaultGroupType = GroupType.FetchSpecifies;
                    this.DefaultSortType = SortType.Default;
                    this.ApplyIndentation = false;
                    break;

                case AssortmentType.Reminders:
                    this.GhostLastRemovedItems = false;

                    this.DefaultGroupType = GroupType.None;
                    this.DefaultSortType = SortType.Reminders;
                    this.ApplyIndentation = false;
                    break;

                // Nothing is assigned, so the reset values from the top of this method and any
                // earlier settings stay.
                case AssortmentType.SearchesDrawer:
                    break;

                case AssortmentType.DeletedItems:
                    this.GhostLastRemovedItems = true;

                    this.DefaultGroupType = GroupType.ContainerHierarchy;
                    this.DefaultSortType = SortType.Default;
                    this.ApplyIndentation = true;
                    break;
            }
		}

		/// <summary>
		/// Only five types have a type icon here; node-based types replace it with their key node's
		/// icon afterwards.
		/// </summary>
		private IconID GetAssortmentDefaultIcon()
		{
            return this.AssortmentType switch
            {
                AssortmentType.Project => IconID.Folder,
                AssortmentType.Tag => IconID.Tag,
                AssortmentType.Person => IconID.Person,
                AssortmentType.Context => IconID.Context,
                AssortmentType.Search => IconID.SearchModule,
                _ => IconID.Unknown,
            };
        }

        /// <summary>
        /// Values of 0 or below become 1, and the period is re-anchored on today through
        /// SetUserPeriod(0).
        /// </summary>
        public void SetPeriodLength(int periodLength)
        {
            this.PeriodLength = periodLength <= 1 ? 1 : periodLength;
            SetUserPeriod(0);
        }

		/// <summary>
		/// With 0 the period is re-anchored: Timeline ends today, e.g. length 7 starts six days
		/// back, other types start today. Otherwise the start moves by PeriodLength times the
		/// count. The end is always start plus length minus one day.
		/// </summary>
		private void SetUserPeriod(int periodsToAdd)
		{
			if (periodsToAdd == 0)
				UserPeriodStartDate = MCalendar.Today.AddDays(this.AssortmentType == AssortmentType.Timeline ? -this.PeriodLength + 1 : 0);
			else
				UserPeriodStartDate = UserPeriodStartDate.AddDays(this.PeriodLength * periodsToAdd);

			this.UserPeriodEndDate = UserPeriodStartDate.AddDays(this.PeriodLength - 1d);
		}

		/// <summary>
		/// Drops any time of day so period comparisons work on whole days; the length is kept.
		/// </summary>
		public void SetUserDate(DateTime date)
		{
			UserPeriodStartDate = date.Date;
			this.UserPeriodEndDate = UserPeriodStartDate.AddDays(this.PeriodLength-1d);
		}

		/// <summary>
		/// Builds a new list for the current type, then, unless this is a fresh load, diffs it
		/// against UnfilteredItems only for nodes in AppCore.MemStore.NodesNeedingViewUpdate. The
		/// new list replaces the old only when a ViewNeeds flag got set. Search has no case below,
		/// so its fetch yields an empty list; its results come from FilterItems.
		/// </summary>
		private void FetchItems(bool freshLoad = false)
		{
			var fetchedItems = new List<AssortmentItem>();

            // Group headings built from type labels: the Area label plus "s", and the Ambition
            // label plus "s - " followed by a year or "Someday".
            String areaTitle = WobTypes.GetLabelForType(WobType.Area, false) + "s";
            String ambitionTitle = WobTypes.GetLabelForType(WobType.Ambition, false) + "s - ";

            switch (this.AssortmentType)
			{
				// One item per plan item rather than per node, so a card whose due date and two
				// task times fall in the period appears three times. Plan-period items and deleted
				// ones are skipped.
				case AssortmentType.Calendar:
					foreach (var node in AppCore.MemStore.Wobs)
					{
                        if (node.Type == WobType.Target || node.Type == WobType.List || node.Type == WobType.Card)
                        {
							foreach(WobPlanItem workPlanItem in node.WorkPlan)
							{
							    if (workPlanItem.Type == WorkPlanItemType.PlanPeriod) continue;
                                if (workPlanItem.State == WorkPlanItemState.Deleted)
                                    continue;
                                if (workPlanItem.Date < this.UserPeriodStartDate || workPlanItem.Date > this.UserPeriodEndDate)
                                    continue;

                                AssortmentItem nodeItem;
                                
                                if (workPlanItem.Type == WorkPlanItemType.DueDate)
                                {
                                    nodeItem = new AssortmentItem(node, workPlanItem);
                                    // Due entries share the "Due" heading with first key 0,
                                    // ordered by status and then highlighted nodes first (1 before
                                    // 2).
                                    nodeItem.SetGroupingTitleOrder("Due", 0L, (int)workPlanItem.Status, node.IsHighlighted ? 1 : 2);
                                }
                                else
                                {
                                    nodeItem = new AssortmentItem(node, workPlanItem);
                                    // Task entries go under "Tasks" with first key 1, after Due.
                                    // They order by start time, then by the node's due date, where
                                    // long.MaxValue pushes tasks whose due item is done to the
                                    // end, then highlighted first.
                                    nodeItem.SetGroupingTitleOrder("Tasks", 1L, workPlanItem.TaskStartHHMM, node.DueDateItem.Status >= WorkPlanItemStatus.DoneMin ? long.MaxValue : node.DueDateItem.Date.Ticks, node.IsHighlighted ? 1 : 2);
                                }
                                nodeItem.Style = AssortmentItemStyle.CalendarItem;
                                fetchedItems.Add(nodeItem);
                            }
                        }
                    }
					break;

                // Cards and lists created in the period go under "Created"; those only edited in
                // it go under "Edited". A node both created and edited in the period appears once,
                // as Created.
                case AssortmentType.Timeline:
					foreach (var node in AppCore.MemStore.Wobs)
					{
						if (node.Type == WobType.Card || node.Type == WobType.List)
						{
						    if (this.UserPeriodStartDate <= node.Created.Date && node.Created.Date <= this.UserPeriodEndDate)
						    {
                                AssortmentItem nodeItem = new AssortmentItem(node, AssortmentItemStyle.Card);
                                nodeItem.SetGroupingTitleOrder("Created", 1L);
						        nodeItem.Style = AssortmentItemStyle.Card;
						        fetchedItems.Add(nodeItem);
						    }
						    else if (this.UserPeriodStartDate <= node.Updated.Date && node.Updated.Date <= this.UserPeriodEndDate)
						    {
                                AssortmentItem nodeItem = new AssortmentItem(node, AssortmentItemStyle.Card);
                                nodeItem.SetGroupingTitleOrder("Edited", 2L);
						        nodeItem.Style = AssortmentItemStyle.Card;
						        fetchedItems.Add(nodeItem);
						    }
						}
					}
				break;

            // Only available, unfinished projects are searched, and only nodes that are not
            // targets, are available, actionable, not deferred, not done and have no next task
            // time are kept.
            case AssortmentType.ToDoList:
                {
                var actionableNodes = new List<WorkObject>();

                //  Get sorted list of actionables in the projects they are in.
                foreach (WorkObject project in AppCore.MemStore.Projects)
                {
                    if (project.State == WobState.Available && !project.IsDone)
                        project.SelectWobsInTree(actionableNodes, (WorkObject wob) => (wob.Type != WobType.Target && wob.State == WobState.Available && wob.IsActionable && !wob.IsDeferred && !wob.IsDone && wob.NextTaskItem == WobPlanItem.Null));
                }

                foreach (WorkObject node in actionableNodes)
                {
                    AssortmentItem nodeItem = new AssortmentItem(node, node.DueDateItem);
                    nodeItem.Style = node.Type == WobType.Target ? AssortmentItemStyle.DrawerItem : AssortmentItemStyle.ProjectDrawerItem;

                    WorkObject areaNode = node.GetContainerOfType(WobType.Area);
                    WorkObject ambitionNode = node.GetContainerOfType(WobType.Ambition);
                    WorkObject pursuitNode = node.GetContainerOfType(WobType.Pursuit);
                    WorkObject targetNode = node.GetContainerOfType(WobType.Target);
                    WorkObject listNode = node.GetContainerOfType(WobType.List);

                    // Cards with WorkPlanStatus at or below Done are headed by their status label
                    // and ordered by status and then due date ticks.
                    if (node.Type == WobType.Card && node.WorkPlanStatus <= WorkPlanItemStatus.Done) 
                    { 
                        nodeItem.SetGroupingTitleOrder(WobPlanItem.GetStatusLabel(node.WorkPlanStatus), 0L, (long)node.WorkPlanStatus, node.DueDateItem.Date.Ticks); 
                    }
                    else
                    {
                        // Everything else goes under "To Do", ordered by the positions of the
                        // area, ambition, pursuit, target and list above it, then the card itself.
                        // Status is multiplied by 10000000000 before adding position so status
                        // outranks position: status 2 at position 5 gives 20000000005, ahead of
                        // status 3 at position 0. A missing ambition, target or list gets
                        // LowestPosition.
                        nodeItem.SetGroupingTitleOrder("To Do", areaNode.PositionInContainer, ambitionNode == null ? LowestPosition : ambitionNode.PositionInContainer,
                            (int)(pursuitNode.WorkPlanStatus) * 10000000000L + pursuitNode.PositionInContainer,
                            targetNode == null ? LowestPosition : (int)(targetNode.WorkPlanStatus) * 10000000000L + targetNode.PositionInContainer,
                            listNode == null ? LowestPosition : (int)(listNode.WorkPlanStatus) * 10000000000L + listNode.PositionInContainer,
                            node.Type == WobType.Card ? (int)(node.WorkPlanStatus) * 10000000000L + node.PositionInContainer : LowestPosition);
                    }
                    fetchedItems.Add(nodeItem);
                }
                }
                break;

            case AssortmentType.ProjectsDrawer:
                    foreach (WorkObject project in AppCore.MemStore.Projects)
					{
                        // With IncludeActive off only projects whose status is at or above
                        // ActiveMin pass; with IncludeDeferred off only those at or below
                        // PausedMax. Projects that are not actionable skip both status tests but
                        // still face the archived test below.
                        if ((this.IncludeActive || project.WorkPlanStatus >= WorkPlanItemStatus.ActiveMin) &&
                            (this.IncludeDeferred || project.WorkPlanStatus <= WorkPlanItemStatus.PausedMax) ||
                            !project.IsActionable)
                        {
							if (this.IncludeArchived || project.State == WobState.Available)
							{
                                AssortmentItem nodeItem = new AssortmentItem(project, AssortmentItemStyle.Card);
                                nodeItem.Style = AssortmentItemStyle.DrawerItem;
                                fetchedItems.Add(nodeItem);
                            }
                        }
					}
					break;

				case AssortmentType.QuestsGoalsDash:
					foreach (WorkObject node in AppCore.MemStore.Wobs)
					{
                        // Every area is listed; ambitions pass the same status tests as projects
                        // and must be available unless IncludeArchived is on.
                        if (node.Type == WobType.Area ||  (node.Type == WobType.Ambition && 
                            (this.IncludeActive || node.WorkPlanStatus >= WorkPlanItemStatus.ActiveMin) &&
                            (this.IncludeDeferred || node.WorkPlanStatus <= WorkPlanItemStatus.PausedMax) &&
                            (this.IncludeArchived || node.State == WobState.Available)))
							fetchedItems.Add(new AssortmentItem(node, node.Type == WobType.Area ?
                                                 AssortmentItemStyle.ProjectDrawerQuest : AssortmentItemStyle.ProjectDrawerGoal));
					}
					break;

				case AssortmentType.CompassDrawer:
					foreach (WorkObject node in AppCore.MemStore.Wobs)
					{
                        // Areas and desires are always listed, ambitions only under the status and
                        // archived tests.
                        if (node.Type == WobType.Area || node.Type == WobType.Desire ||  (node.Type == WobType.Ambition && 
                            (this.IncludeActive || node.WorkPlanStatus >= WorkPlanItemStatus.ActiveMin) &&
                            (this.IncludeDeferred || node.WorkPlanStatus <= WorkPlanItemStatus.PausedMax) &&
                            (this.IncludeArchived || node.State == WobState.Available)))
						{
						    var newItem = new AssortmentItem(node, AssortmentItemStyle.DrawerItem);

                            switch (node.Type)
                            {
                                case WobType.Area:
                                    // Areas and desires share one heading with first key 0; an
                                    // area sorts by its own position with 0 after it, a desire by
                                    // its container's position and then its own, so desires gather
                                    // at the position of the node that contains them.
                                    newItem.SetGroupingTitleOrder(areaTitle, 0, node.PositionInContainer, 0);
                                    break;
                                case WobType.Desire:
                                    newItem.SetGroupingTitleOrder(areaTitle, 0, node.Container!.PositionInContainer, node.PositionInContainer);
                                    break;
                                case WobType.Ambition:
                                    // Ambitions with a plan end date are headed by that year and
                                    // ordered by start year, using MCalendar.BeginingOfTime when
                                    // no start is set, then creation time. Without an end date
                                    // they go under "Someday" with first key 9990 plus status, so
                                    // they sort after any year below 9990 and apart by status.
                                    if (node.PlanPeriodItem.PlanEndDate.HasValue)
                                        newItem.SetGroupingTitleOrder(ambitionTitle + node.PlanPeriodItem.PlanEndDate.Value.Year.ToString(), node.PlanPeriodItem.PlanEndDate.Value.Year, (node.PlanPeriodItem.PlanStartDate ?? MCalendar.BeginingOfTime).Year, node.Created.Ticks);
                                    else
                                        newItem.SetGroupingTitleOrder(ambitionTitle + "Someday", 9990 + (int)node.Status, 0, node.Created.Ticks);
                                    break;
                                default:
                                    newItem.SetGroupingTitleOrder("WTF?", 9999, 0, node.Created.Ticks);
                                    break;
                            }

                            fetchedItems.Add(newItem);
						}
					}
					break;

				// Produces one item per node per day of the period, with GridColumn as the day
				// offset: for a period starting on day 10, an entry for day 12 gets column 2.
				case AssortmentType.Journal:
					foreach (WorkObject node in AppCore.MemStore.Wobs)
					{
                        if (node.Type == WobType.Area || node.Type == WobType.Desire ||  node.Type == WobType.Ambition)
						{
                            for (DateTime date = UserPeriodStartDate; date <= UserPeriodEndDate; date = date.AddDays(1))
                            {
                                WobPlanItem journalEntryItem = node.GetJournalEntryItem(date)!;

                                // Areas and desires get an entry every day. An ambition gets one
                                // on days when it has a journal entry, or when it has no plan
                                // period and is Pursuing or Paused, or when its plan period covers
                                // that day.
                                if (node.Type == WobType.Area || node.Type == WobType.Desire || 
                                    (node.Type == WobType.Ambition && 
                                        (journalEntryItem != null || 
                                            (!node.HasPlanPeriod && 
                                                (node.Status == Status.Pursuing || 
                                                 node.Status == Status.Paused) || 
                                            node.PlanPeriodItem.IsPlanDuring(date, date)))))
                                {
                                    // Days without a journal entry use
                                    // WobPlanItem.NullJournalEntry, so each item still pairs the
                                    // node with a plan item.
                                    var newItem = new AssortmentItem(node, journalEntryItem ?? WobPlanItem.NullJournalEntry);
                                    newItem.GridColumn = (date - UserPeriodStartDate).Days;

                                    fetchedItems.Add(newItem);

                                    if (node.Type == WobType.Area)
                                    {
                                        newItem.SetGroupingTitleOrder(areaTitle, 0, node.PositionInContainer, 0);
                                    }
                                    else if (node.Type == WobType.Desire)
                                    {
                                        newItem.SetGroupingTitleOrder(areaTitle, 0, node.Container!.PositionInContainer, node.PositionInContainer);
                                    }
                                    else 
                                    {
                                        if (node.PlanPeriodItem.PlanEndDate.HasValue)
                                            newItem.SetGroupingTitleOrder(ambitionTitle + node.PlanPeriodItem.PlanEndDate.Value.Year.ToString(), node.PlanPeriodItem.PlanEndDate.Value.Year, (node.PlanPeriodItem.PlanStartDate ?? MCalendar.BeginingOfTime).Year, node.Created.Ticks);
                                        else
                                            newItem.SetGroupingTitleOrder(ambitionTitle + "Someday", 9990 + (int)node.Status, 0, node.Created.Ticks);
                                    }
                                }
                            }
						}
					}
					break;

                // Tags and, below, people are filtered only by the archived rule; ContextsDrawer
                // lists every context without a filter.
                case AssortmentType.TagsDrawer:
                    foreach (WorkObject node in AppCore.MemStore.Wobs)
                    {
                        if (node.Type == WobType.Tag)
                        {
                            if (this.IncludeArchived || node.State == WobState.Available)
                            {
                                AssortmentItem nodeItem = new AssortmentItem(node, AssortmentItemStyle.Card);
                                nodeItem.Style = AssortmentItemStyle.DrawerItem;
                                fetchedItems.Add(nodeItem);
                            }
                        }
                    }
                    break;

                case AssortmentType.PeopleDrawer:
                    foreach (WorkObject node in AppCore.MemStore.Wobs)
                    {
                        if (node.Type == WobType.Person)
                        {
                            if (this.IncludeArchived || node.State == WobState.Available)
                            {
                                AssortmentItem nodeItem = new AssortmentItem(node, AssortmentItemStyle.Card);
                                nodeItem.Style = AssortmentItemStyle.DrawerItem;
                                fetchedItems.Add(nodeItem);
                            }
                        }
                    }
                    break;

                case AssortmentType.ContextsDrawer:
                    foreach (WorkObject node in AppCore.MemStore.Wobs)
                    {
                        if (node.Type == WobType.Context)
                        {
                            AssortmentItem nodeItem = new AssortmentItem(node, AssortmentItemStyle.Card);
                            nodeItem.Style = AssortmentItemStyle.DrawerItem;
                            fetchedItems.Add(nodeItem);
                        }
                    }
                    break;

                // The key node comes first as the title card. Its tree is then searched with a
                // test that passes a node when it is available and not deferred with IncludeActive
                // on, available and deferred with IncludeDeferred on, or archived when archived
                // items are allowed.
                case AssortmentType.Project:
					{
                        // Archived items are allowed when IncludeArchived is on or the project
                        // itself is archived, so an archived project still shows its archived
                        // content.
                        bool includeArchivedCircumstantially = this.IncludeArchived || this.KeyWob!.State == WobState.Archived;
                        var actionableNodes = new List<WorkObject>();

                        fetchedItems.Add(new AssortmentItem(this.KeyWob!, AssortmentItemStyle.TitleCard));

                        var test = new WobSelectionTest((node) =>
                        {
                            if (!this.IncludeActive || node.IsDeferred || node.State!= WobState.Available) 
                                if (!this.IncludeDeferred || !node.IsDeferred || node.State != WobState.Available)
                                    if (!(this.IncludeArchived || includeArchivedCircumstantially) || node.State != WobState.Archived)
                                        return false;
                            return true;
                        });

                        this.KeyWob!.SelectWobsInTree(actionableNodes, test);

                        foreach (WorkObject node in actionableNodes)
                        {
                            fetchedItems.Add(new AssortmentItem(node, node.Type == WobType.Target ? AssortmentItemStyle.Card : AssortmentItemStyle.ProjectDrawerItem));
                        }
                    }
                    break;

                // Walks only the key node's direct items: desires and ambitions are skipped, each
                // allowed Pursuit adds a Section item followed by its selected subtree, and other
                // allowed items are added as cards.
                case AssortmentType.CompassPlan:
					{
                        fetchedItems.Add(new AssortmentItem(this.KeyWob!, AssortmentItemStyle.TitleCard));

                        bool includeArchivedCircumstantially = this.IncludeArchived || this.KeyWob!.State == WobState.Archived;

                        foreach (WorkObject node in this.KeyWob.Items)
                        {
                            if (node.Type == WobType.Desire || node.Type == WobType.Ambition)
                                continue;

                            if (node.Type == WobType.Pursuit)
                            {
                                if (includeArchivedCircumstantially || node.State == WobState.Available)
                                {
                                    var section = node;
                                    var actionableNodes = new List<WorkObject>();

                                    fetchedItems.Add(new AssortmentItem(section, AssortmentItemStyle.Section));

                                    var test = new WobSelectionTest((sectionWob) =>
                                    {
                                        if (!this.IncludeActive || sectionWob.IsDeferred || sectionWob.State != WobState.Available)
                                            if (!this.IncludeDeferred || !sectionWob.IsDeferred || sectionWob.State != WobState.Available)
                                                if (!(this.IncludeArchived || includeArchivedCircumstantially) || sectionWob.State != WobState.Archived)
                                                    return false;
                                        return true;
                                    });

                                    section.SelectWobsInTree(actionableNodes, test);

                                    foreach (WorkObject subNode in actionableNodes)
                                    {
                                        fetchedItems.Add(new AssortmentItem(subNode, subNode.Type == WobType.Target ? AssortmentItemStyle.Card : AssortmentItemStyle.ProjectDrawerItem));
                                    }
                                }
                            }
                            else
                            {
                                if (includeArchivedCircumstantially || node.State == WobState.Available)
                                    fetchedItems.Add(new AssortmentItem(node, AssortmentItemStyle.Card));
                            }
                        }

                    }
					break;
					
				// Tag and Person list the title card, then the key node's direct items that are
				// available, or archived when allowed.
				case AssortmentType.Tag:
					{
                        fetchedItems.Add(new AssortmentItem(this.KeyWob!, AssortmentItemStyle.TitleCard));

                        bool includeArchivedCircumstantially = this.IncludeArchived || this.KeyWob!.State == WobState.Archived;

                        foreach (WorkObject node in this.KeyWob.Items)
						{
                            if (includeArchivedCircumstantially || node.State == WobState.Available)
                                fetchedItems.Add(new AssortmentItem(node, AssortmentItemStyle.Card));
                        }
                    }
                    break;

                case AssortmentType.Person:
                    {
                        fetchedItems.Add(new AssortmentItem(this.KeyWob!, AssortmentItemStyle.TitleCard));

                        bool includeArchivedCircumstantially = this.IncludeArchived || this.KeyWob!.State == WobState.Archived;

                        foreach (WorkObject node in this.KeyWob.Items)
                        {
                            if (includeArchivedCircumstantially || node.State == WobState.Available)
                                fetchedItems.Add(new AssortmentItem(node, AssortmentItemStyle.Card));
                        }
                    }
                    break;

                // Same layout as CompassPlan, except that desires and ambitions among the direct
                // items are not skipped.
                case AssortmentType.Context:
                    {
                        fetchedItems.Add(new AssortmentItem(this.KeyWob!, AssortmentItemStyle.TitleCard));

                        bool includeArchivedCircumstantially = this.IncludeArchived || this.KeyWob!.State == WobState.Archived;

                        foreach (WorkObject node in this.KeyWob.Items)
                        {
                            if (node.Type == WobType.Pursuit)
                            {
                                if (includeArchivedCircumstantially || node.State == WobState.Available)
                                {
                                    var section = node;
                                    var actionableNodes = new List<WorkObject>();

                                    fetchedItems.Add(new AssortmentItem(section, AssortmentItemStyle.Section));

                                    var test = new WobSelectionTest((sectionWob) =>
                                    {
                                        if (!this.IncludeActive || sectionWob.IsDeferred || sectionWob.State != WobState.Available)
                                            if (!this.IncludeDeferred || !sectionWob.IsDeferred || sectionWob.State != WobState.Available)
                                                if (!(this.IncludeArchived || includeArchivedCircumstantially) || sectionWob.State != WobState.Archived)
                                                    return false;
                                        return true;
                                    });

                                    section.SelectWobsInTree(actionableNodes, test);

                                    foreach (WorkObject subNode in actionableNodes)
                                    {
                                        fetchedItems.Add(new AssortmentItem(subNode, subNode.Type == WobType.Target ? AssortmentItemStyle.Card : AssortmentItemStyle.ProjectDrawerItem));
                                    }
                                }
                            }
                            else
                            {
                                if (includeArchivedCircumstantially || node.State == WobState.Available)
                                    fetchedItems.Add(new AssortmentItem(node, AssortmentItemStyle.Card));
                            }
                        }
                    }
                    break;

				// AssortmentKey is the search text, matched case-insensitively within each node's
				// search string. Unless IncludeArchived is on, done nodes are kept only if their
				// status changed today.
				case AssortmentType.SavedSearch:
                    foreach (var node in AppCore.MemStore.Wobs)
					{
                        if (this.IncludeArchived || !node.IsDone || node.StatusChanged == MCalendar.Today)
							if (node.ToSearchString().IndexOf(this.AssortmentKey, StringComparison.CurrentCultureIgnoreCase) >= 0)
								fetchedItems.Add(new AssortmentItem(node, AssortmentItemStyle.Card));
					}
					break;
					
				// Loaded from the device store instead of the in-memory store.
				case AssortmentType.DeletedItems:
					{
                        foreach (var node in AppCore.DeviceStore.LoadAssortment())
						{
					        fetchedItems.Add(new AssortmentItem(node, AssortmentItemStyle.Card));
						}
					}
					break;

				// AssortmentKey is the numeric WobType of the item being placed; Area and Unset
				// get no candidates.
				case AssortmentType.ContainerSelector:
                    WobType childNodeType = (WobType)int.Parse(this.AssortmentKey);

                    if (childNodeType != WobType.Area && childNodeType != WobType.Unset)
					{
                        switch (childNodeType)
                        {
                            case WobType.Target:
                            case WobType.List:
                            case WobType.Card:
                                // For targets, lists and cards each available project is offered,
                                // followed by its available descendants that can hold that type;
                                // the project itself is added without the CanContainType test.
                                var candidates = new List<WorkObject>();
                                var test = new WobSelectionTest((node) => { return node.State == WobState.Available && node.CanContainType(childNodeType); });
                                foreach (var project in AppCore.MemStore.Projects)
                                {
                                    if (project.State == WobState.Available)
                                    {
                                        candidates.Add(project);
                                        project.SelectWobsInTree(candidates, test);
                                    }
                                }
                                foreach (var node in candidates)
                                {
                                    fetchedItems.Add(new AssortmentItem(node, AssortmentItemStyle.Card));
                                }
                                break;
                        
                            default:
				                // Any other type gets every available node in the store that can
				                // contain it.
				                foreach (var node in AppCore.MemStore.Wobs)
                                {
						            if (node.State == WobState.Available && node.CanContainType(childNodeType))
						            {
						               fetchedItems.Add(new AssortmentItem(node, AssortmentItemStyle.DrawerItem));
						            }
                                }
                                break;
                        }
					}
					break;

				case AssortmentType.TagSelector:
				{
                    // Mention-type items directly inside the key node's Pursuit come first with no
                    // explicit group order; available mention-type nodes anywhere in the tree
                    // whose container is not a Pursuit follow with groupOrder1 set to 1.
                    if (this.KeyWob != null)
                    {
                        foreach (var node in this.KeyWob.GetContainerOfType(WobType.Pursuit)!.Items.FindAll(n => n.IsMentionType()))
                        {
                            AssortmentItem nodeItem = new AssortmentItem((WorkObject)node, AssortmentItemStyle.DrawerItem);
                            nodeItem.SetGroupingTitleOrder(null);
                            fetchedItems.Add(nodeItem);
                        }
                    }

                    var candidates = new List<WorkObject>();
                    var test = new WobSelectionTest((n) => { return n.IsMentionType() && n.Container!.Type != WobType.Pursuit && n.State == WobState.Available; });
                    AppCore.MemStore.RootWob.SelectWobsInTree(candidates, test);


                    foreach (var node in candidates)
                    {
                        AssortmentItem nodeItem = new AssortmentItem(node, AssortmentItemStyle.DrawerItem);
                        nodeItem.SetGroupingTitleOrder(null, groupOrder1: 1);
                        fetchedItems.Add(nodeItem);
                    }
				}
				break;

                // Walks the tree from the root; for each node that is not done and is available,
                // every plan item whose reminder time is set and not later than MCalendar.Now
                // becomes its own item, so a node can appear more than once.
                case AssortmentType.Reminders:
					    AppCore.MemStore.RootWob.ProcessWobsInTree(n => 
                        { 
							if (n.IsDone || n.State != WobState.Available)
								return false;

							foreach (var planItem in n.WorkPlan)
							{
                                if (planItem.IsReminderTimeSet && planItem.ReminderTime <= MCalendar.Now)
							    {
                                    fetchedItems.Add(new AssortmentItem(n, planItem));
							    }
                        
                            }
							return true; 
                        }, true);
                    break;
			} //  switch (this.AssortmentType)

            // The flags describe only this fetch, so they are cleared before the diff sets them.
            this.ViewNeedsItemsAdded = false;
            this.ViewNeedsItemsRemoved = false;
            this.ViewNeedsItemsRepositioned = false;
            this.ViewNeedsItemsRefreshed = false;

            // With no baseline or on a fresh load the whole new list counts as added and no diff
            // is done.
            if (this.UnfilteredItems == null || freshLoad)
            {
                this.ViewNeedsItemsAdded = true;
            }
            else
            {
                // Search fetches no items, so there is nothing to compare for it.
                if (this.AssortmentType != AssortmentType.Search)
                {
                    // Only nodes the store flagged as changed are compared; differences in other
                    // nodes' items raise no flags.
                    foreach (var nodeThatGotUpdated in AppCore.MemStore.NodesNeedingViewUpdate)
                    {
                        var matchingOldItems = this.UnfilteredItems.FindAll(ni => ni.Wob == nodeThatGotUpdated);
                        if (matchingOldItems.Count > 0)
                        {
                            var matchingNewItems = fetchedItems.FindAll(ni => ni.Wob == nodeThatGotUpdated);
                            foreach (var oldItem in matchingOldItems)
                            {
                                // An old item is paired with a new one that has the same node and
                                // the same plan item.
                                var newItem = matchingNewItems.Find(ni => ni.Wob == oldItem.Wob && ni.WobPlanItem == oldItem.WobPlanItem);
                                if (newItem == null)
                                {
                                    // An item is marked removed once; if ghosting is on and its
                                    // node is deleted, the old item is carried into the new list
                                    // so the view can still show it. A ghost already marked is not
                                    // carried again, so it drops out on the next diff of that
                                    // node.
                                    if (!oldItem.IsRemovedFromView)
                                    {
                                        oldItem.IsRemovedFromView = true;
                                        if (this.GhostLastRemovedItems && oldItem.Wob.IsDeleted)
                                        {
                                            fetchedItems.Add(oldItem);
                                        }
                                    }
                                    this.ViewNeedsItemsRemoved = true;
                                }
                                else
                                {
                                    // With title grouping any match counts as repositioned because
                                    // its heading may have changed; otherwise a different index
                                    // between the new, unsorted list and the old sorted list does,
                                    // and only an unmoved item whose node needs a view update
                                    // counts as refreshed.
                                    if (this.HasTitleGrouping || fetchedItems.IndexOf(newItem) != this.UnfilteredItems.IndexOf(oldItem))
                                        this.ViewNeedsItemsRepositioned = true;
                                    else if (newItem.Wob.NeedsViewUpdate)
                                        this.ViewNeedsItemsRefreshed = true;
                                    // Removing paired new items leaves only the new ones for this
                                    // node, which are then flagged as added.
                                    matchingNewItems.Remove(newItem);
                                }
                            }
                            if (matchingNewItems.Count > 0)
                            {
                                this.ViewNeedsItemsAdded = true;
                                foreach (var item in matchingNewItems)
                                    item.IsAddedToView = true;
                            }
                        }
                        else
                        {
                            // A changed node with no old items can only add items.
                            var addedItems = fetchedItems.FindAll(ni => ni.Wob == nodeThatGotUpdated);
                            if (addedItems.Count > 0)
                            {
                                this.ViewNeedsItemsAdded = true;
                                foreach (var item in addedItems)
                                    item.IsAddedToView = true;
                            }
                        }
                    }

                }
            }

            // The fetched list is kept only when something changed, so an untouched view keeps its
            // existing item objects and their flags.
            if (this.ViewNeedsUpdate)
            {
                ++this.ChangeVersion; // n.b. May be fake change because the change was not because of done, so it is irrelevant, but so rare matters not.
                this.UnfilteredItems = fetchedItems;


                //  Since the tasks can be added anywhere, sum them here. 
                this.TotalTaskTimeMinutes = 0;

                // Task time is summed over the whole unfiltered list, ghosts included: each item
                // uses its own plan item, or the node's next task when it has none, and only
                // undone TaskTime entries count, e.g. 90 and 45 minutes give 135.
                foreach (var item in this.UnfilteredItems)
                {
                    WobPlanItem theWorkPlanItem = item.HasWorkPlanItem ? item.WobPlanItem : item.Wob.NextTaskItem;

                    if (theWorkPlanItem.Type == WorkPlanItemType.TaskTime && !theWorkPlanItem.IsDone)
                        this.TotalTaskTimeMinutes += theWorkPlanItem.TaskDurationMinutes;
                }
            }
        }

		/// <summary>
		/// Writes the heading and up to seven group sort keys that SortItems orders by. Items
		/// marked removed from view are skipped, so ghosts keep their earlier keys.
		/// </summary>
		public void GroupItems()
		{
			switch (this.EffectiveGroupType)
			{
				// These types leave whatever keys FetchItems set.
				case GroupType.None:
				case GroupType.Default:
				case GroupType.FetchSpecifies:
				case GroupType.Dates:
					break;
					
				// Heads each item with its status label and orders groups by 1 plus the status
				// value; title cards get their own heading.
				case GroupType.Stages:
					this.HasTitleGrouping = true;
					foreach (AssortmentItem nodeItem in this.UnfilteredItems!)
					{
                        if (nodeItem.IsRemovedFromView)
                            continue;

                        if (nodeItem.Style == AssortmentItemStyle.TitleCard)
                            nodeItem.SetGroupingTitleOrder("TITLECARDGROUP");
                        else
                            nodeItem.SetGroupingTitleOrder(WobPlanItem.GetStatusLabel(nodeItem.Wob.WorkPlanStatus), 1 + (long)nodeItem.Wob.WorkPlanStatus);
                    }
					break;
					
				// Keys are the positions of the area, ambition, pursuit, target and list above the
				// node, with LowestPosition where a level is missing. A card with no target or
				// list uses its own position in those slots. The last key puts non-cards
				// (LowestPosition + 1) before cards (+ 2) on equal keys. Title cards get
				// LowestPosition as first key, so none sorts after another item on that key.
				case GroupType.ContainerHierarchy:
					this.HasTitleGrouping = false;
					foreach (AssortmentItem nodeItem in this.UnfilteredItems!)
					{
						WorkObject node = nodeItem.Wob;

                        if (nodeItem.IsRemovedFromView)
                            continue;

                        if (nodeItem.Style == AssortmentItemStyle.TitleCard)
                        {
                            nodeItem.SetGroupingTitleOrder("TITLECARDGROUP", LowestPosition);
                            continue;
                        }

						WorkObject areaNode = node.GetContainerOfType(WobType.Area);
                        WorkObject ambitionNode = node.GetContainerOfType(WobType.Ambition);
                        WorkObject pursuitNode = node.GetContainerOfType(WobType.Pursuit);
                        WorkObject targetNode = node.GetContainerOfType(WobType.Target);
						WorkObject listNode = node.GetContainerOfType(WobType.List);

                        nodeItem.SetGroupingTitleOrder(
                            null,
                            areaNode == null ? LowestPosition : areaNode.PositionInContainer,
                            ambitionNode == null ? LowestPosition : ambitionNode.PositionInContainer,
                            pursuitNode == null ? LowestPosition : pursuitNode.PositionInContainer,
							targetNode == null ? (listNode == null ? (node.Type == WobType.Card ? node.PositionInContainer : LowestPosition) : listNode.PositionInContainer) : targetNode.PositionInContainer,
							listNode == null ? (node.Type == WobType.Card ? node.PositionInContainer : LowestPosition) : listNode.PositionInContainer,
                            node.Type != WobType.Card ? LowestPosition + 1 : LowestPosition + 2);
                    }
                    break;


                // Heads each item with its tag titles joined by ", " in tag position order; tags
                // at positions 3 and 1 give the position-1 title first and keys 1, 3, then
                // LowestPosition. Only the first seven tags form keys. Untagged items go under "No
                // tag" with long.MaxValue, so they come last.
                case GroupType.Tags:
                    this.HasTitleGrouping = true;
                    foreach (AssortmentItem nodeItem in this.UnfilteredItems!)
                    {
                        if (nodeItem.IsRemovedFromView)
                            continue;

                        if (nodeItem.Style == AssortmentItemStyle.TitleCard)
                        {
                            nodeItem.SetGroupingTitleOrder("TITLECARDGROUP", LowestPosition);
                            continue;
                        }


                        var tags = nodeItem.Wob.GetTags().OrderBy(n => n.PositionInContainer).ToList();
                        if (tags.Count > 0)
                        {
                            string tagTitles = "";
                            foreach (WorkObject tagItem in tags)
                            {
                                tagTitles += (tagTitles.Length > 0 ? ", " : "") + tagItem.Title;
                            }

                            nodeItem.SetGroupingTitleOrder(
                                tagTitles,
                                tags[0].PositionInContainer,
                                tags.Count > 1 ? tags[1].PositionInContainer : LowestPosition,
                                tags.Count > 2 ? tags[2].PositionInContainer : LowestPosition,
                                tags.Count > 3 ? tags[3].PositionInContainer : LowestPosition,
                                tags.Count > 4 ? tags[4].PositionInContainer : LowestPosition,
                                tags.Count > 5 ? tags[5].PositionInContainer : LowestPosition,
                                tags.Count > 6 ? tags[6].PositionInContainer : LowestPosition);
                        }
                        else
                        {
                            nodeItem.SetGroupingTitleOrder("No tag", long.MaxValue);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Orders first by the seven group keys, or, when grouping is None, by a constant key that
        /// keeps the existing order because LINQ ordering is stable; the sort type then breaks
        /// ties. The result becomes a new UnfilteredItems list.
        /// </summary>
        private void SortItems()
		{
            IOrderedEnumerable<AssortmentItem>? sortedItems = null;

            if (this.EffectiveGroupType != GroupType.None)
            {
                sortedItems = from i in this.UnfilteredItems
                                      orderby i.GroupSortOrder1, i.GroupSortOrder2, i.GroupSortOrder3, i.GroupSortOrder4, i.GroupSortOrder5, i.GroupSortOrder6, i.GroupSortOrder7 
                                      select i;
            }
            else
                sortedItems = this.UnfilteredItems!.OrderBy(i => 0);

            switch (this.EffectiveSortType)
			{
                // Manual and Default both fall back to the node's position in its container.
                case SortType.Manual:
                case SortType.Default:
                    sortedItems = sortedItems!
                        .ThenBy(i => i.Wob.PositionInContainer);
                    break;

                case SortType.DateTime:
                    sortedItems = sortedItems!
                        .ThenBy(i => i.WobPlanItem.Date)
                        .ThenBy(i => i.WobPlanItem.TaskStartHHMM)
                        .ThenBy(i => i.Wob.DueDateItem.Date)
                        .ThenBy(i => i.Wob.NextTaskItem.Date)
                        .ThenBy(i => i.Wob.Created)
                        .ThenBy(i => i.Wob.StatusChanged);
                    break;

                // Created items sort newest created first; edited items all share BeginingOfTime
                // here and so order by latest update.
                case SortType.Timeline:
                    sortedItems = sortedItems!
                        .ThenByDescending(i => i.GroupHeading == "Created" ? i.Wob.Created : MCalendar.BeginingOfTime)
                        .ThenByDescending(i => i.Wob.Updated);
                    break;

                // Ignores the group keys and orders the whole list by plan item date, then start
                // time with later times first.
                case SortType.Reminders:
                    sortedItems = this.UnfilteredItems!
                        .OrderBy(i => i.WobPlanItem.Date)
                        .ThenByDescending(i => i.WobPlanItem.TaskStartHHMM)
                        .ThenBy(i => i.Wob.DueDateItem.Date)
                        .ThenBy(i => i.Wob.NextTaskItem.Date)
                        .ThenBy(i => i.Wob.Created)
                        .ThenBy(i => i.Wob.StatusChanged);
                    break;

                case SortType.Tag:
                    sortedItems = sortedItems!
                        .ThenBy(i => i.Wob.NextPlanItem.Status)
                        .ThenBy(i => i.Wob.Type)
                        .ThenBy(i => MCalendar.DateToRecordString(i.Wob.NextPlanItem.Date))
                        .ThenBy(i => i.Wob.Created)
                        .ThenBy(i => i.Wob.StatusChanged);
                    break;

                case SortType.Title:
                    sortedItems = sortedItems!
                        .ThenBy(i => i.Wob.Title);
                    break;

                // By status, then highlighted nodes first, then most recent status change first.
                case SortType.Stage:
					sortedItems = sortedItems!
                        .ThenBy(i => i.Wob.WorkPlanStatus)
                        .ThenBy(i => i.Wob.IsHighlighted ? 0 : 1)
                        .ThenByDescending(i => i.Wob.StatusChanged);
                    break;

                // Newest first by the item's plan date, or by the status change time when the item
                // has no plan item.
                case SortType.Completed:
                    sortedItems = sortedItems!
                        .ThenByDescending(i => i.WobPlanItem != WobPlanItem.Null ? i.WobPlanItem.Date : i.Wob.StatusChanged)
                        .ThenBy(i => i.Wob.StatusChanged)
                        .ThenBy(i => i.Wob.Type)
                        .ThenBy(i => i.Wob.IconID)
                        .ThenBy(i => i.Wob.Created)
                        .ThenBy(i => i.Wob.NextPlanItem.Date);
                    break;

                case SortType.Created:
                    sortedItems = sortedItems!
                        .ThenBy(i => i.Wob.Created);
                    break;

                case SortType.Updated:
                    sortedItems = sortedItems!
                        .ThenByDescending(i => i.Wob.Updated);
                    break;

                default:
                    break;
            }

            if (sortedItems != null)
                this.UnfilteredItems = sortedItems.ToList();
        }

        /// <summary>
        /// Sets Items. Without filter text, non-Search types show UnfilteredItems directly and
        /// Search shows an empty list.
        /// </summary>
        private void FilterItems()
        {
            if (this.AssortmentType != AssortmentType.Search && this.UserFilterText == null)
                this.Items = this.UnfilteredItems;
            else
            {
                this.FilteredItems = new List<AssortmentItem>();

                if (this.UserFilterText == null)
                {
                    this.Items = this.FilteredItems;
                    return;
                }

                String defaultSearchOperator = "+";
                // Terms are split on spaces. A term of two or more characters starting with "-"
                // excludes, with "+" or neither includes; a shorter term keeps its text and
                // includes. After that prefix a leading "!" inverts the term, so it matches when
                // the text is absent.
                var searchTerms = this.UserFilterText.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                bool[] includes = new bool[searchTerms.Count()]; //  i.e. not-exclude or include
                bool[] textOnlySearch = new bool[searchTerms.Count()];

                for (int i = 0; i < searchTerms.Count(); i++)
                {
                    searchTerms[i] = searchTerms[i].Trim();

                    if (searchTerms[i].Length < 2)
                        includes[i] = true;
                    else if (searchTerms[i][0] == '-') 
                    {
                        includes[i] = false;
                        searchTerms[i] = searchTerms[i].Substring(1);
                    }
                    else if (searchTerms[i][0] == '+')
                    {
                        includes[i] = true;
                        searchTerms[i] = searchTerms[i].Substring(1);
                    }
                    else
                        includes[i] = defaultSearchOperator == "+";

                    if (searchTerms[i] != null && searchTerms[i][0] == '!')
                    {
                        textOnlySearch[i] = true;
                        searchTerms[i] = searchTerms[i].Substring(1);
                    }
                }

				int itemCount = 0;

				if (this.AssortmentType != AssortmentType.Search)
				{
					foreach (AssortmentItem item in this.UnfilteredItems!)
					{
						// A matching exclude term rejects the item at once; otherwise it passes
						// only if some include term matched. With "bob -done", text holding both
						// is rejected, "bob" alone passes, "done" alone or neither fails, and a
						// filter of only exclude terms passes nothing.
						bool filterMatch = false;
						String comparisonItem = item.Wob.ToSearchString();

						for (int i = 0; i < searchTerms.Count(); i++)
						{
							if (searchTerms[i] != null)
							{
								bool compareMatch = (comparisonItem.IndexOf(searchTerms[i], StringComparison.CurrentCultureIgnoreCase) >= 0);

								if ((includes[i] && (( !textOnlySearch[i] && compareMatch) || (textOnlySearch[i] && !compareMatch))))
								{
                                    filterMatch = true;
								}
								else if (!includes[i] && ((!textOnlySearch[i] && compareMatch) || (textOnlySearch[i] && !compareMatch)))
                                {
                                    filterMatch = false;
                                    break;
								}
							}
						}
						// The count check runs before the increment, so at most 51 matches are
						// kept.
						if (filterMatch && itemCount <= 50)
						{
							this.FilteredItems.Add(item);
							++itemCount;
						}
					}
				}
				else
				{
					// Search matches against every node in the store rather than a fetched list,
					// wrapping each match in a new card item.
					foreach (var node in AppCore.MemStore.Wobs)
					{
						bool filterMatch = false;
						String comparisonItem = node.ToSearchString();

						for (int i = 0; i < searchTerms.Count(); i++)
						{
							if (searchTerms[i] != null)
							{
								bool compareMatch = (comparisonItem.IndexOf(searchTerms[i], StringComparison.CurrentCultureIgnoreCase) >= 0);

								if ((includes[i] && (( !textOnlySearch[i] && compareMatch) || (textOnlySearch[i] && !compareMatch))))
								{
                                    filterMatch = true;
								}
								else if (!includes[i] && ((!textOnlySearch[i] && compareMatch) || (textOnlySearch[i] && !compareMatch)))
                                {
                                    filterMatch = false;
                                    break;
								}
							}
						}
						if (filterMatch && itemCount <= 50)
						{
							this.FilteredItems.Add(new AssortmentItem(node, AssortmentItemStyle.Card));
                            ++itemCount;

                        }
					}
				}

				// Items is swapped and ChangeVersion raised only when the node sequence differs
				// from what is shown, so typing that yields the same nodes causes no refresh.
				if (this.Items == null || !this.Items.Select(i => i.Wob).SequenceEqual(this.FilteredItems.Select(i => i.Wob)))
				{
					this.Items = this.FilteredItems;
                    ++this.ChangeVersion; // n.b. May be fake change because the change was not because of done, so it is irrelevant, but so rare matters not.
                    this.ViewNeedsItemsRefreshed = true;
				}
            }
        }


        /// <summary>
        /// Derives each item's depth from the item directly above, so Items must already be in
        /// final order with children right after parents. Title cards, quest and goal items and
        /// direct children of KeyWob reset to 0; a child of the item above goes one deeper and
        /// records that parent; any other item steps back until its container matches a recorded
        /// parent or depth 0. Under key node P: A (in P) is 0, B (in A) 1, C (in B) 2, D (in A)
        /// returns to 1.
        /// </summary>
        private void ApplyIndentLevel()
        {
            if (!this.ApplyIndentation)
                return;

            int currentIndentLevel = 0;
            int listLength = this.Items!.Count;
            WorkObject aboveWob, itemWob;
            WorkObject[] indentParents = new WorkObject[6];
 
            // Starts at 1 because each step needs the item above; the first item's IndentLevel is
            // not set here.
            for (int i = 1; i < listLength; i++)
            {
                aboveWob = this.Items[i - 1].Wob;
                itemWob = this.Items[i].Wob;

                if (Items[i].Style == AssortmentItemStyle.TitleCard || Items[i].Style == AssortmentItemStyle.ProjectDrawerQuest || Items[i].Style == AssortmentItemStyle.ProjectDrawerGoal || itemWob.Container == KeyWob)
                {
                    currentIndentLevel = 0;
                }
                else if (itemWob.Container == aboveWob) //   new indent level
                {
                    ++currentIndentLevel;
                    indentParents[currentIndentLevel] = aboveWob;
                }
                else while (currentIndentLevel > 0 && itemWob.Container != indentParents[currentIndentLevel]) // downdent
                {
                    --currentIndentLevel;
                }
                if (currentIndentLevel < 0)
                    currentIndentLevel = 0;

                this.Items![i].IndentLevel = currentIndentLevel;
            }
        }
    }
}
