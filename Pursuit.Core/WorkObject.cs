/*
 * Defines the concrete work object and the exception its state checks throw. It saves through
 * AppCore.MemStore, with separate handling for not-yet-stored ghost objects, and applies
 * cloud-sync changes to relations, plan items and clips. It walks contained items recursively for
 * selection, processing and done, overdue and to-do counts, guards state changes against the state
 * of child items, and parses a to-do text line with due: tokens into a due date and a title.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Globalization;

using Pursuit.Cloud;
using Pursuit.Common;
using Pursuit.Core;

namespace Pursuit.Core {
	/// <summary>
	/// Thrown without a message by SetState when a requested state change is not allowed.
	/// </summary>
	public class WorkflowObjectOperationException : Exception
	{
		public WorkflowObjectOperationException() { }
	}

	public class WorkObject : WobPlan
	{
		/// <summary>
		/// These counters are set only by ComputeStats on container objects; other objects keep
		/// their default of zero.
		/// </summary>
		public int ItemsDone { get; private set; }
		public int ItemsOverdue { get; private set; }
		public int ItemsToDo { get; private set; }

		/* CONSTRUCTORS */

		public WorkObject() : base(WobType.Card) {
		}

		public WorkObject(WobType wobType) : base(wobType) {
		}

		public WorkObject(WorkObject anotherWob) : base(anotherWob) {
		}


		/* STANDARD FUNCTIONS AND OVERRIDES */

		internal WorkObject(Pursuit.Core.LocalDBSchema.LocalWob dbWob)
			: base(dbWob) {
		}

		internal override void UpdateWobFromDB(Pursuit.Core.LocalDBSchema.LocalWob dbWob) {
			base.UpdateWobFromDB(dbWob);
		}

		public void SaveChangesDiscardingGhost() { SaveChanges(false); }
		public void SaveChangesRetainingGhost() { SaveChanges(); }
		/// <summary>
		/// A ghost with a non-empty title is first added to the memory store and then saved. An
		/// untitled ghost is removed from its container only when retainGhost is false; otherwise
		/// it is left as it is. Non-ghost objects are saved only when they carry unsaved changes.
		/// </summary>
		public void SaveChanges( bool retainGhost = true )
		{
			if (State == WobState.Ghost) {
				if (Title.Length > 0) {
					AppCore.MemStore.Add(this);
					AppCore.MemStore.SaveWob(this);
				} else if (!retainGhost) {
					RemoveFromContainer();
				}
			} else if (UnsavedChanges) {
				AppCore.MemStore.SaveWob(this); 
			}
		}

		internal override Pursuit.Core.LocalDBSchema.LocalWob FlushToDbWob()
		{
			return base.FlushToDbWob();
		}

		internal override void ConfirmWobFlushedToDB(Pursuit.Core.LocalDBSchema.LocalWob dbWob)
		{
			base.ConfirmWobFlushedToDB(dbWob);
		}

		internal void UpdateRelationFromCloudSync(Pursuit.Core.LocalDBSchema.LocalWobRelation dbRelation,
												  bool isNewRelationship)
		{
			// New relations are loaded and existing ones updated; either way the object is then
			// flagged so its views refresh.
			if (isNewRelationship) {
				LoadRelationFromDB(dbRelation);
			} else {
				UpdateRelationFromDB(dbRelation);
			}
			AppCore.MemStore.FlagWobForViewUpdate(this);
		}

		internal void UpdatePlanItemFromCloudSync(
			LocalDBSchema.LocalWobPlanItem dbEpisode,
			bool isNewEpisode)
		{
			if (isNewEpisode) {
				LoadEpisodeFromDB(dbEpisode);
			} else {
				UpdateEpisodeFromDB(dbEpisode);
			}
			AppCore.MemStore.FlagWobForViewUpdate(this);
		}

		internal void UpdateClipFromCloudSync(
			LocalDBSchema.LocalWobClip dbClip,
			bool isNewClip)
		{
			// Clip changes are ignored while the canvas is not loaded, and nothing is flagged for
			// refresh in that case.
			if ( ! IsCanvasLoaded)
				return;

			if (isNewClip) {
				LoadClipFromDB(dbClip);
			} else {
				UpdateClipFromDB(dbClip);
			}
			AppCore.MemStore.FlagWobForViewUpdate(this);
		}


		/* STANDARD METHODS */

		public void ToggleHighlighted()
		{
			this.SetHighlighted(!this.IsHighlighted);
		}

		/// <summary>
		/// Walks Items depth-first, adding every child that passes the test to pickList. With
		/// disqualifySubContainers true, a container's contents are searched only when the
		/// container itself passed; with false, every non-empty container is searched. The loop
		/// casts each item to WorkObject.
		/// </summary>
		public void SelectWobsInTree(List<WorkObject> pickList, WobSelectionTest selectionTest,
									 bool disqualifySubContainers = true) {

			if (!this.HasItems)
				return;

			foreach (WorkObject wob in this.Items) {
				bool isWobSelected = selectionTest.Invoke(wob);
				if (isWobSelected)
					pickList.Add(wob);
				if (wob.IsContainerType()
					&& wob.HasItems
					&& (isWobSelected || ! disqualifySubContainers) ) {
					wob.SelectWobsInTree(pickList, selectionTest, disqualifySubContainers);
				}
			}
		}

		public void ProcessWobsInTree(WobAction wobAction,
									  bool disqualifySubContainers = true) {

			if ( ! this.HasItems)
				return;

			foreach (WorkObject wob in this.Items) {
				// The action's return value acts as the selection test and decides whether a
				// container child is descended into.
				bool isWobSelected = wobAction.Invoke(wob);
				if (wob.IsContainerType()
					&& wob.HasItems
					&& (isWobSelected || !disqualifySubContainers)) {
					wob.ProcessWobsInTree(wobAction, disqualifySubContainers);
				}
			}
		}

		/// <summary>
		/// Card, Root and any other unlisted type return None.
		/// </summary>
		public AssortmentType GetDefaultAssortmentType()
		{
			switch (this.Type) {
				case WobType.Area:
					return AssortmentType.CompassPlan;
				case WobType.Desire:
					return AssortmentType.CompassPlan;
				case WobType.Ambition:
					return AssortmentType.CompassPlan;
				case WobType.Pursuit:
				case WobType.Target:
				case WobType.List:
					return AssortmentType.Project;
				case WobType.Context:
					return AssortmentType.Context;
				case WobType.Tag:
					return AssortmentType.Tag;
				case WobType.Person:
					return AssortmentType.Person;
				default:
					return AssortmentType.None;
			}
		}

		public void ToggleArchived( )
		{
			this.SetState(
				(this.State == WobState.Archived)
				? WobState.Available
				: WobState.Archived);
		}

		public void ToggleDeleted()
		{
			this.SetState(
				(this.State == WobState.Deleted)
				? WobState.Available
				: WobState.Deleted );
		}

		public override void SetState(WobState newState)
		{
			if (this.State == newState)
				return;  // no change in state

			switch (newState) {
				case WobState.New:  // return to new/ghost copy allowed only if wob belong to a container
					if (this.Container == null)
						throw new WorkflowObjectOperationException();
					break;
				case WobState.Archived:
					// Archival allowed if all Ambitions and Pursuits have been either archived or deleted beforehand
					if (this.Type == WobType.Root || this.Type == WobType.Ambition) {
						if (this.HasItems) {
							foreach (WobRelations wr in this.Items) {
								if (wr.State != WobState.Archived && wr.State != WobState.Deleted)
									throw new WorkflowObjectOperationException();
							}
						}
					}
					break;
				case WobState.Deleted:
					// Deletion of a wob allowed only if items in contents are already deleted
					if (this.HasItems) {
						foreach (WobRelations wr in this.Items) {
							if (wr.State != WobState.Deleted)
								throw new WorkflowObjectOperationException();
						}
					}
					break;
			}
			base.SetState(newState);
		}

		public void ComputeStats()
		{
			if (!this.IsContainerType())
				return;

			this.ItemsDone = 0;
			this.ItemsOverdue = 0;
			this.ItemsToDo = 0;
			if (this.HasItems) {
				foreach (WorkObject wob in this.Items) {
					if (wob.IsContainerType()) {
						wob.ComputeStats();
						this.ItemsDone += wob.ItemsDone;
						this.ItemsOverdue += wob.ItemsOverdue;
						this.ItemsToDo += wob.ItemsToDo;
					} else if (wob.IsActionable) {
						if (wob.IsDone)
							this.ItemsDone++;
						else if (wob.DueDateItem.IsPast)
							this.ItemsOverdue++;
						else
							this.ItemsToDo++;
					}
				}
			}
		}

		public override string ToString()
		{
			return this.ToUserFriendlyString();
		}

		/// <summary>
		/// Joins ID, title, plan period, due date, next task and the done flag with ' | '; ToString
		/// returns this string.
		/// </summary>
		public string ToUserFriendlyString()
		{
			return this.ID.ToString() + " | " + this.Title + " | "
				+ this.PlanPeriodItem.DisplayValueString + " | "
				+ this.DueDateItem.DisplayValueString + " | "
				+ this.NextTaskItem.DisplayValueString + " | "
				+ "IsDone = " + this.IsDone.ToString();
		}

		public string ToSearchString()
		{
			// only get the parts of the string for search to work with
			return this.Title;
		}


		/// <summary>
		/// Works in two passes. First, a relative 'due:' keyword (today, tomorrow or a weekday, in
		/// any case) is rewritten as 'due:' plus a yyyy-MM-dd date. Then the first such date is
		/// parsed into the due date, every such token is cut from the text, and the trimmed rest
		/// becomes the title. Example: 'Call back due:Tomorrow' sets the due date to tomorrow and
		/// the title to 'Call back'.
		/// </summary>
		public void SetValuesFromTodoString(string raw)
		{
			var regEx = new Regex(@"due:(?<dateRelative>today|tomorrow|monday|tuesday|wednesday|thursday|friday|saturday|sunday)", RegexOptions.IgnoreCase);

			var dateRelative = (regEx.Match(raw).Groups["dateRelative"].Value).Trim();
			if ( ! dateRelative.IsNullOrEmpty()) {
				bool isDateComputed = false;
				DateTime dateComputed = default(DateTime);
				dateRelative = dateRelative.ToLower();
				if (dateRelative == "today") {
					dateComputed = DateTime.Now;
					isDateComputed = true;
				} else if (dateRelative == "tomorrow") {
					dateComputed = DateTime.Now.AddDays(1);
					isDateComputed = true;
				} else if (dateRelative == "monday" || dateRelative == "tuesday" || dateRelative == "wednesday"
						   || dateRelative == "thursday" || dateRelative == "friday" || dateRelative == "saturday"
						   || dateRelative == "sunday") {
					dateComputed = DateTime.Now;
					int maxIterationCounter = 0;
					// The search starts at tomorrow, so naming today's weekday gives the same
					// weekday next week; the counter caps the search at seven steps, and day names
					// are compared in English.
					do {
						maxIterationCounter++;
						dateComputed = dateComputed.AddDays(1);
						isDateComputed = (string.Equals(
							dateComputed.ToString("dddd", new CultureInfo("en-US")),
							dateRelative, StringComparison.CurrentCultureIgnoreCase));
					} while (isDateComputed == false && maxIterationCounter < 7);
				}
				if (isDateComputed) {
					// Replace rewrites every relative token with the date computed from the first
					// match.
					raw = regEx.Replace(raw, "due:"+dateComputed.ToString("yyyy-MM-dd"));
				}
			}

			regEx = new Regex(@"due:(?<date>(\d{4})-(\d{2})-(\d{2}))");
			var dateString = regEx.Match(raw).Groups["date"].Value.Trim();
			// Date tokens are removed even when parsing then fails, for example with a month of
			// 13, and in that case the due date is left unchanged.
			raw = regEx.Replace(raw, "");
			if (!dateString.IsNullOrEmpty() && DateTime.TryParseExact(dateString, "yyyy-MM-dd", null, DateTimeStyles.None, out DateTime dueDate)) {
				SetDueDate(dueDate);
			}

			this.SetTitle(raw.Trim());
		}

	} // class WorkObject

} // namespace
