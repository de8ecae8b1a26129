/*
 * Links a source wob to a target wob and keeps the target's Items list in step through the
 * TargetWob setter. A lifecycle state tracks persistence: Ghost is new with no target, New is new
 * with a target, and Available and Deleted describe stored relations. SetTarget moves between
 * these states. Any change sets UnsavedChanges. FlushToDbRelation produces the record to write,
 * and ConfirmDbRelationFlushed clears the flag and takes the database ID. Order within a target is
 * held in PositionInTarget, an int placed midway between neighbours; when no gap is left, all
 * siblings are spaced out evenly again.
 */
using System;
using System.Collections.Generic;
using Pursuit.Core.LocalDBSchema;

namespace Pursuit.Core
{
	public class Relation
	{
		public long ID { get; private set; }
		public RelationType Type { get; private set; }
		public WobRelations SourceWob { get; private set; }

		WobRelations _targetWob;
		public WobRelations TargetWob
		{
			get { return this._targetWob; }
			// A non-null value moves SourceWob from the old target's Items to the new one's. Null
			// only detaches it. Adding is skipped when the target's Items is null, but removal
			// assumes Items exists.
			private set
			{
				if (value != null)
				{
					if (this._targetWob != null)
						this._targetWob.Items.Remove(this.SourceWob);
					this._targetWob = value;
					if (this._targetWob.Items != null) // Happens when target wob's relations were not loaded from db
						this._targetWob.Items.Add(this.SourceWob);
				}
				else if (this._targetWob != null)
				{
					this._targetWob.Items.Remove(this.SourceWob);
					this._targetWob = null;
				}
			}
		}

		public int PositionInTarget { get; private set; }

		public RelationState State { get; private set; }

		public bool UnsavedChanges { get; private set; }

		// Constructor to create new Relation. Must call ConfirmDbRelationFlushed() after create in DB.
		public Relation(RelationType type, WobRelations sourceWob)
		{
			// ID 0 marks a relation not yet stored; ConfirmDbRelationFlushed takes the database ID
			// only while it is still 0.
			this.ID = 0;
			this.State = RelationState.Ghost;
			this.Type = type;
      this.SourceWob = sourceWob;
			this.TargetWob = null;
			this.UnsavedChanges = false;
		}

		public Relation(LocalWobRelation dbRelation, WobRelations sourceWob)
		{
			this.ID = dbRelation.ID;
			this.SourceWob = sourceWob;
			UpdateFromDB(dbRelation);
			this.UnsavedChanges = false;
		}

		/// <summary>
		/// Refuses to overwrite unsaved in-memory edits. The target is looked up again only when it
		/// differs from the current one. If the lookup returns null, the setter's null branch
		/// detaches the relation from its old target.
		/// </summary>
		internal void UpdateFromDB(LocalWobRelation dbRel)
		{
			if (this.UnsavedChanges)
        throw new Exception("Change conflcit between in-memory and database on relationship record " + dbRel.ID + " of Wob " + dbRel.TargetWobID);

			this.State = dbRel.State;
			this.Type = dbRel.Type;
			this.PositionInTarget = dbRel.PositionInTarget;
			if (dbRel.TargetWobID == 0)
				TargetWob = null;
			else
			{
				if (TargetWob == null || TargetWob.ID != dbRel.TargetWobID)
				{
					TargetWob = AppCore.MemStore.GetById(dbRel.TargetWobID.Value);
					if (TargetWob == null)
						Logger.Error("MemStore missing TargetWobID " + dbRel.TargetWobID + " for relation " + dbRel.ID + "/" + dbRel.CloudID);
				}
			}
		}

		/// <summary>
		/// Does not clear UnsavedChanges; the Relation back-reference lets the flushed record be
		/// matched to this object when the write is confirmed.
		/// </summary>
		internal LocalWobRelation FlushToDbRelation()
		{
			return new LocalWobRelation
			{
				Relation = this,
				ID = this.ID,
				State = this.State,
				Type = this.Type,
				SourceWobID = this.SourceWob.ID,
				TargetWobID = (TargetWob == null ? 0 : TargetWob.ID),
				PositionInTarget = this.PositionInTarget
			};
		}

		/// <summary>
		/// Only a new relation that received a non-zero database ID adopts it and becomes
		/// Available; other relations keep their state.
		/// </summary>
		internal void ConfirmDbRelationFlushed(LocalWobRelation dbRelation)
		{
			if (this.ID == 0 && dbRelation.ID != 0)
			{
				this.ID = dbRelation.ID;
				this.State = RelationState.Available;
			}
			this.UnsavedChanges = false;
		}

		public bool IsTagType()
		{
			return (this.Type == RelationType.Tag);
		}

		/// <summary>
		/// With a target, Ghost becomes New and Deleted becomes Available, and the relation is
		/// repositioned, at the bottom by default. Without one, New goes back to Ghost and
		/// Available becomes Deleted. The relation is always marked unsaved.
		/// </summary>
		internal void SetTarget(WobRelations target, RelativePosition requestedPositioningInTarget = RelativePosition.AtBottom, WobRelations positionReferenceWob = null)
		{
			TargetWob = target;
      if (this.TargetWob != null)
			{
				RepositionInTarget(requestedPositioningInTarget, positionReferenceWob);
				if (this.State == RelationState.Ghost)
					this.State = RelationState.New;
				else if (this.State == RelationState.Deleted)
					this.State = RelationState.Available;
			}
			else if (this.State == RelationState.New)
				this.State = RelationState.Ghost;
			else if (this.State == RelationState.Available)
				this.State = RelationState.Deleted;

			SetUnsavedChangesFlag();
		}

		internal void RepositionInTarget(RelativePosition requestedPosition, WobRelations positionReferenceWob=null)
		{
			if (TargetWob == null)
				throw new Exception("TargetWob is null for Relationship ID " + this.ID);

      // Gathers the relation of each item in the target, sorted by position. SourceWob must
      // already be in Items, which the setter ensures; otherwise IndexOf below throws.
      List<Relation> targetItemsRelations = new List<Relation>();
      foreach (var itemWob in TargetWob.Items)
        targetItemsRelations.Add(itemWob.GetRelation(TargetWob));

      targetItemsRelations.Sort((relx, rely) => relx.PositionInTarget.CompareTo(rely.PositionInTarget));

			int topIndex = 0;
			int bottomIndex = targetItemsRelations.Count - 1;

			int currentIndex = targetItemsRelations.IndexOf(this);
			if (currentIndex < 0)
				throw new Exception("Relationship ID " + this.ID + " does not exist in TargetWob relationship items");

			// Stays 0 unless the Before/After branch sets it.
			int requestedIndex = 0;
			// Resolves to an index. For example, with items at indices 0–3, AfterWob with the
			// reference at index 1 gives index 2. AfterWob on the last item keeps that item's
			// index.
			if (requestedPosition == RelativePosition.BeforeWob || requestedPosition == RelativePosition.AfterWob)
			{
				if (positionReferenceWob == null)
					throw new Exception("Parameter positionReferenceWob can't be null for relative positioning" + this.ID);

				if (positionReferenceWob == this.SourceWob)
					throw new Exception("Parameter positionReferenceWob can't be the SourceWob for relative positioning" + this.ID);

				requestedIndex = targetItemsRelations.IndexOf(positionReferenceWob.ContainerRel);
				if (requestedIndex < 0)
					throw new Exception("positionReferenceWob " + positionReferenceWob.ID + " does not exist in TargetWob relationship items");

				if (requestedPosition == RelativePosition.AfterWob && requestedIndex < bottomIndex)
					requestedIndex++;

				requestedPosition = RelativePosition.AtIndex;
      }

			if (requestedIndex < 0)
				throw new Exception("requestedIndex can't be less than the topIndex value " + topIndex);
			if (requestedIndex > bottomIndex)
				throw new Exception("requestedIndex can't be more than the bottomIndex value " + bottomIndex);

			// At most two passes: a midpoint is tried first, and if there is no room, all
			// positions are respaced and the midpoint is tried once more.
			for (int recalcTries = 1; recalcTries <= 2; recalcTries++)
			{
				// These sentinels stand for open ends when there is no neighbour on one side.
				int prevPos = Int32.MinValue;
				int nextPos = Int32.MaxValue;

				switch (requestedPosition)
				{
					case RelativePosition.OnTop: // Option not available
					{
						// Already in place; returns without marking the relation unsaved.
						if (currentIndex == 0)
							return;
						nextPos = targetItemsRelations[0].PositionInTarget;
						break;
					}
					case RelativePosition.BeforePrevious:// Option not available
					{
						if (currentIndex == 0)
							return;
						if (currentIndex == 1)
							nextPos = targetItemsRelations[0].PositionInTarget;
						else
						{
							prevPos = targetItemsRelations[currentIndex - 2].PositionInTarget;
							nextPos = targetItemsRelations[currentIndex - 1].PositionInTarget;
						}
						break;
					}
					case RelativePosition.AfterNext:// Option not available
					{
						if (currentIndex == bottomIndex)
							return;
						if (currentIndex == (bottomIndex - 1))
							prevPos = targetItemsRelations[bottomIndex].PositionInTarget;
						else
						{
							prevPos = targetItemsRelations[currentIndex + 1].PositionInTarget;
							nextPos = targetItemsRelations[currentIndex + 2].PositionInTarget;
						}
						break;
					}
					case RelativePosition.AtBottom:
					{
						if (currentIndex == bottomIndex)
							return;
						prevPos = targetItemsRelations[bottomIndex].PositionInTarget;
						break;
					}
					case RelativePosition.AtIndex:
					{
						if (requestedIndex == 0)
							nextPos = targetItemsRelations[0].PositionInTarget;
						else if (requestedIndex == bottomIndex)
							prevPos = targetItemsRelations[bottomIndex].PositionInTarget;
						else
						{
							prevPos = targetItemsRelations[requestedIndex - 1].PositionInTarget;
							nextPos = targetItemsRelations[requestedIndex + 1].PositionInTarget;
						}
						break;
					}
				}

				// Computed in long to avoid overflow. For example, at the bottom after a last item
				// at 10: 10 + (2147483647 − 10) / 2 = 1073741828. With both ends open, the result
				// is −2147483648 + 4294967295 / 2 = −1.
				this.PositionInTarget = (int)(prevPos + (((long)nextPos - prevPos) / 2));

				// Fails when neighbours are adjacent, e.g. prev 5 and next 6 give 5, or when the
				// result lands on a sentinel.
				if (this.PositionInTarget != Int32.MinValue && this.PositionInTarget != prevPos &&
						this.PositionInTarget != nextPos && this.PositionInTarget != Int32.MaxValue)
					break;

				// Spaces all relations evenly. For 3 relations the slice is 4294967295 / 4 =
				// 1073741823, giving positions −1073741825, −2 and 1073741821. Every respaced
				// relation and its source wob are flagged for saving.
				int sliceWeightage = (int)(UInt32.MaxValue / (targetItemsRelations.Count + 1));
				int runningprevPos = Int32.MinValue;
				foreach(var rel in targetItemsRelations)
        {
					runningprevPos += sliceWeightage;
					rel.PositionInTarget = runningprevPos;
					rel.SetUnsavedChangesFlag();
					rel.SourceWob.SetRelsChangedFlag();
				}
			}

			SetUnsavedChangesFlag();
		}

		void SetUnsavedChangesFlag()
		{
			this.UnsavedChanges = true;
		}


  }
}
