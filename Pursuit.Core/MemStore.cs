/*
 * Keeps every loaded work object in memory, with the root held in RootWob and all other nodes in
 * the flat Wobs list, and builds cached views over that tree: container nodes, projects, and
 * shared assortments, one of which is the reminders assortment exposed as Alerts. Nodes arrive
 * through LoadWob, and OnFinishedLoadingNodes must run after them to build the caches. SaveWob
 * persists through the device store and flags the node. ProcessPostChangesOrCloudSyncUpdates then
 * recomputes stats, rebuilds the container caches when needed, refreshes the assortments and
 * raises session events. The BatchSaveInProgress flag lets many saves share a single run of that
 * processing.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Runtime.CompilerServices;
using Pursuit;
using Pursuit.Core;

namespace Pursuit.Core
{
	public class MemStore
	{
    public const string RootWobUILabel = "Workspace";

		/// <summary>
		/// Holds every node except the root, so GetById checks RootWob before searching this list.
		/// </summary>
		internal readonly List<WorkObject> Wobs = new List<WorkObject>();
		public WorkObject RootWob { get; private set; }

		/// <summary>
		/// Cache of container-type nodes, rebuilt only after loading and when a flagged node is a
		/// container; GetContainerByDisplayLabel and GetContainerSelectionList read it and see
		/// stale data until that rebuild.
		/// </summary>
		private readonly List<WorkObject> ContainerNodes = new List<WorkObject>();
    internal readonly List<WorkObject> Projects = new List<WorkObject>();
		private readonly List<Assortment> Assortments = new List<Assortment>();
    public Assortment Alerts { get; private set; }
		/// <summary>
		/// Nodes changed since the last post-change pass; FlagWobForViewUpdate keeps it free of
		/// duplicates and ProcessPostChangesOrCloudSyncUpdates empties it.
		/// </summary>
		internal readonly List<WorkObject> NodesNeedingViewUpdate = new List<WorkObject>();

		internal DateTime LastSavedTimeUtc;
		/// <summary>
		/// Last Alerts.ChangeVersion that was announced; AlertsChanged is raised only when the
		/// current version differs from it.
		/// </summary>
		int AlertsLastChangeVersion;

		/// <summary>
		/// Needs RootWob set, so it must follow all LoadWob calls; stats and folder lists come
		/// first, then the alerts assortment is created or reused.
		/// </summary>
		internal void OnFinishedLoadingNodes()
		{
			RootWob.ComputeStats();
			UpdateFoldersList();
			ContainerNodes.Clear();
			RootWob.SelectWobsInTree(ContainerNodes,
				c => c.IsContainerType(), false);

			// Registers Alerts in Assortments, so post-change processing also refreshes it.
			Alerts = LoadAssortment(AssortmentType.Reminders, null, false);
		}

		internal void OnCurrentDateChange()
		{
			if (RootWob == null)
				return;
			foreach(WorkObject w in Wobs)
				w.OnCurrentDateChanged();
			foreach(var assortment in this.Assortments)
				assortment.OnCurrentDateChanged();
		}

		public void OnTimeChanged()
		{
			if (RootWob == null)
				return;

      // Attention need is re-evaluated only for unfinished, Available nodes that opt in; the
      // callback returns false for done or unavailable nodes.
      RootWob.ProcessWobsInTree(node => {
          if (node.IsDone || node.State != WobState.Available)
              return false;
          if (node.TrackAttentionNeedOnTimeChange)
              node.EvaluateAttentionNeedOnTimeChanged();
        return true;
      }, true);
      this.Alerts.UpdateAfterTimeChanged();

			// For example, if Alerts moved from version 4 to 5, one AlertsChanged event is raised
			// and 5 is stored, so a repeat call with no change stays quiet.
			if (Alerts.ChangeVersion != this.AlertsLastChangeVersion)
			{
				AppCore.RaiseEvent(SessionEvent.AlertsChanged);
				AlertsLastChangeVersion = Alerts.ChangeVersion;
			}
		}

		/// <summary>
		/// Has no RootWob guard, so Alerts must already exist; it is set in OnFinishedLoadingNodes.
		/// </summary>
		public void OnAlertsChanged()
		{
			this.Alerts.UpdateAfterTimeChanged();

			if (Alerts.ChangeVersion != this.AlertsLastChangeVersion)
			{
				AppCore.RaiseEvent(SessionEvent.AlertsChanged);
				AlertsLastChangeVersion = Alerts.ChangeVersion;
			}
		}

    /// <summary>
    /// A root node replaces RootWob; any other node is added only once.
    /// </summary>
    internal void LoadWob(WorkObject dbNode)
		{
			if (dbNode.Type == WobType.Root)
				this.RootWob = dbNode;
			else
			{
				if (!this.Wobs.Contains(dbNode))
					this.Wobs.Add(dbNode);
			}
		}

		public void LoadCanvas(WobCanvas node)
		{
			AppCore.DeviceStore.LoadCanvas(node);
		}

		/// <summary>
		/// New nodes are registered; existing ones become Archived, Purged or Deleted are removed.
		/// Remove skips nodes that still have items. Either way the node is flagged for the next
		/// view update.
		/// </summary>
		public void UpdateFromCloudSync(WorkObject nodeAfterSync, bool isNewNode)
		{
			if (isNewNode)
				this.LoadWob(nodeAfterSync);
			else
			{
				switch (nodeAfterSync.State)
				{
				case WobState.Archived:
				case WobState.Purged:
				case WobState.Deleted:
					Remove(nodeAfterSync);
					break;
				}
			}
			FlagWobForViewUpdate(nodeAfterSync);
		}

    /// <summary>
    /// While set, SaveWob skips post-change processing, and a nested SaveNodesBatchChanges returns
    /// at once without saving.
    /// </summary>
    bool BatchSaveInProgress;

    /// <summary>
    /// With a null list, every node in Wobs is saved, but not the root; with a list, only those
    /// items' wobs are saved. Post-change processing runs once at the end.
    /// </summary>
    public void SaveNodesBatchChanges(List<AssortmentItem> nodeItems = null)
    {
      if (this.BatchSaveInProgress)
				return;
      BatchSaveInProgress = true;
			if (nodeItems == null)
			{
				foreach (WorkObject node in this.Wobs)
					node.SaveChanges(true);
			}
			else
			{
				foreach (var nodeItem in nodeItems)
					nodeItem.Wob.SaveChanges(true);
			}
			BatchSaveInProgress = false;
      ProcessPostChangesOrCloudSyncUpdates();
		}

		public void SaveWob(WorkObject node)
		{
			// Recorded in UTC before the device store write.
			LastSavedTimeUtc = DateTime.UtcNow;
			AppCore.DeviceStore.SaveWob(node);
			FlagWobForViewUpdate(node);
      if (!BatchSaveInProgress)
				ProcessPostChangesOrCloudSyncUpdates();
		}

		internal void FlagWobForViewUpdate(WorkObject nodeForNextViewUpdate)
    {
			if (!this.NodesNeedingViewUpdate.Contains(nodeForNextViewUpdate))
				this.NodesNeedingViewUpdate.Add(nodeForNextViewUpdate);
		}

		internal void ProcessPostChangesOrCloudSyncUpdates()
		{
			// With nothing flagged, no stats are recomputed and no events are raised.
			if (this.NodesNeedingViewUpdate.Count <= 0)
				return;

			RootWob.ComputeStats();

      // Container caches are rebuilt only when at least one flagged node is a container type.
      if (NodesNeedingViewUpdate.Find(n => n.IsContainerType()) != null)
      {
        UpdateFoldersList();
        ContainerNodes.Clear();
        RootWob.SelectWobsInTree(ContainerNodes,
          c => c.IsContainerType(), false);
      }

      // During launch, stats and caches are updated, but assortment refresh and events are
      // skipped; the list is still cleared so these nodes do not fire later.
      if (AppCore.State == SessionState.Launching)
			{
				NodesNeedingViewUpdate.Clear();
				return;
			}

      bool assortmentChanged = false;
			foreach (Assortment assortment in this.Assortments)
			{
				assortment.UpdateAfterNodesChanged();
				if (assortment.IsViewUpdateEventNeeded())
				{
          assortmentChanged = true;
					assortment.SetViewUpdateEventQueued();
				}
			}

      // WobsChanged is raised on every pass that gets here; AssortmentsChanged is raised at most
      // once, however many assortments changed.
      AppCore.RaiseEvent(SessionEvent.WobsChanged);

      if (assortmentChanged)
        AppCore.RaiseEvent(SessionEvent.AssortmentsChanged);

      NodesNeedingViewUpdate.Clear();
    }

		public WorkObject CreateNewNodeCopy(WorkObject nodeToCopy)
		{
			return new WorkObject(nodeToCopy);
		}

		/// <summary>
		/// isNotActionable defaults to true, so new nodes end up non-actionable unless the caller
		/// passes false. The given container is walked up until one accepts nodeType; if none does,
		/// Add picks a default container. Cards are returned unregistered and unsaved.
		/// </summary>
		public WorkObject CreateNewWob(WorkObject container, WobType nodeType, string title = null, bool isNotActionable = true)
		{
			WorkObject newNode = new WorkObject(nodeType);
			if (title != null)
				newNode.SetTitle(title);
			if (newNode.IsActionable && isNotActionable)
				newNode.ToggleActionable();

			while (container != null)
			{
				if (container.CanContainType(nodeType))
					break;
				container = (WorkObject)container.Container;
			}

			if (container != null)
				newNode.MoveToContainer(container);

			if (nodeType != WobType.Card)
			{
        this.Add(newNode);
        newNode.SaveChanges(true);
      }

			return newNode;
		}

		public void Add(WorkObject wob)
		{
			// A null or empty title throws, so callers must set the title first, as CreateNewWob
			// does.
			if (wob.Title == null || wob.Title.Length < 1)
				throw new Exception("Must specify title before adding a new Node to memory.");

			if (wob.Container == null)
				wob.MoveToContainer(AppCore.MemStore.GetDefaultContainer(wob.Type));

			// Added without a duplicate check, unlike LoadWob.
			this.Wobs.Add(wob);

			wob.SetState(WobState.New);
		}

		/// <summary>
		/// A node that still has items is silently kept. A node missing from Wobs throws, and the
		/// root is never in Wobs.
		/// </summary>
		public void Remove(WorkObject node)
		{
			if (node.HasItems)
				return;
			if (!this.Wobs.Contains(node))
				throw new Exception("That node no longer exists?!");
			this.Wobs.Remove(node);
			node.RemoveFromContainer();
		}

		public WorkObject GetById(long wobID)
		{
			if (wobID == this.RootWob.ID)
				return this.RootWob;
			else
				return this.Wobs.Find(n => n.ID == wobID);
		}

		/// <summary>
		/// Areas and Contexts always go under the root. Other types take the last node in Wobs that
		/// can hold them, then the root if it can, and otherwise null.
		/// </summary>
		public WorkObject GetDefaultContainer(WobType nodeType)
		{
			if (nodeType == WobType.Area || nodeType == WobType.Context)
				return this.RootWob;

			return this.Wobs.FindLast(n => n.CanContainType(nodeType)) ?? (this.RootWob.CanContainType(nodeType) ? this.RootWob : null);
		}

		public WorkObject GetContainerByDisplayLabel(string nodeLabel)
		{
			// Both sides are trimmed and compared case-insensitively under the current culture;
			// the first match in ContainerNodes wins. A null nodeLabel throws
			// NullReferenceException.
			return this.ContainerNodes.Find(node => node.Title.Trim().Equals(nodeLabel.Trim(), StringComparison.CurrentCultureIgnoreCase));
		}

		/// <summary>
		/// Collects Pursuit nodes placed directly under an Area, or one level deeper under an
		/// Ambition or Desire inside an Area. For example, Root→Area→Desire→Pursuit is listed,
		/// while a Pursuit under another Pursuit is not.
		/// </summary>
		void UpdateFoldersList()
		{
			Projects.Clear();
			foreach (var area in RootWob.Items)
				if (area.Type == WobType.Area)
					foreach (var project in area.Items)
						if (project.Type == WobType.Pursuit)
							Projects.Add((WorkObject)project);
						else if (project.Type == WobType.Ambition || project.Type == WobType.Desire)
              foreach (var pursuit in project.Items)
								if (pursuit.Type == WobType.Pursuit)
									Projects.Add((WorkObject)pursuit);
		}

    public List<string> GetContainerSelectionList(WobType childNodeType)
		{
			List<string> nodeNames = new List<string>();

			// Returns null rather than an empty list for these types, so callers must check for
			// null.
			if (childNodeType == WobType.Area || childNodeType == WobType.Unset)
				return null;

			// Create selection list from container nodes
			foreach (WorkObject cnode in this.ContainerNodes)
			{
				// Done containers are never offered as choices.
				if (cnode.IsDone)
					continue;
				if (cnode.CanContainType(childNodeType))
					nodeNames.Add(cnode.Title);
			}
			return nodeNames;
		}

		public void ApplyWobItemAction(AssortmentItem nodeItem, Action<AssortmentItem> nodeAction)
		{
			// The item is saved at once, with full post-change processing; the list overload
			// defers that to one batch.
			nodeAction.Invoke(nodeItem);
			nodeItem.Wob.SaveChanges(true);
		}

		public void ApplyNodeItemAction(List<AssortmentItem> nodeItems, Action<AssortmentItem> nodeAction)
		{
			// An empty list returns without a batch save or any events.
			if (nodeItems.Count < 1)
				return;
			foreach (AssortmentItem nodeItem in nodeItems)
			{
				// Apply action to all selected items
				nodeAction.Invoke(nodeItem);
			}
			SaveNodesBatchChanges(nodeItems);
		}

		#region Assortments

		public Assortment LoadAssortment(AssortmentType assortmentType, string assortmentKey, bool includeArchived)
		{
			// A null key matches only a null key. includeArchived matters only when a new
			// assortment is created; an existing one is returned as it is.
			Assortment assortment = this.Assortments.Find(a => a.AssortmentType == assortmentType && a.AssortmentKey == assortmentKey);

			if (assortment == null)
			{
				assortment = new Assortment(assortmentType, assortmentKey, includeArchived);
				this.Assortments.Add(assortment);
			}
			return assortment;
		}

		public void UnloadAssortment(Assortment assortment)
		{
			// Closed before it leaves the list, so it gets no further post-change updates.
			assortment.Close();
			this.Assortments.Remove(assortment);
		}

		#endregion Assortments

	}
}
