/*
 * Manages a work object's outgoing relations, which are its single container link and any tag
 * links, together with the type rules for which wob types may contain, be contained by or tag
 * which others. Relations live in Rels. Adding or retargeting one first passes ValidRelationship,
 * then changes the Relation through SetTarget or RepositionInTarget, then calls
 * SetRelsChangedFlag, which also marks the wob itself changed. Persistence runs in two steps:
 * FlushRelations hands out LocalWobRelation records for changed relations, and
 * ConfirmDbRelationsFlushed takes them back to clear the flags. ConvertType checks that existing
 * items fit the new type and moves the wob to the nearest ancestor able to hold it.
 */
using System;
using System.Collections.Generic;
using Pursuit.Core.LocalDBSchema;


namespace Pursuit.Core
{
    public class WobRelations : WobCanvas
    {
        /// <summary>
        /// All relations of this wob, including cleared ones whose target is null; RelateToTarget
        /// reuses such a cleared entry of the same type instead of adding another.
        /// </summary>
        private List<Relation> Rels;


        #region Public Interface

        /// <summary>
        /// Restoring is allowed only while the container is Available, so an item cannot come back
        /// into an archived or deleted container.
        /// </summary>
        public bool IsUnarchivable
        {
            get
            {
                return
                State == WobState.Archived
                && Container.State == WobState.Available;
            }
        }
        public bool IsUndeletable
        {
            get
            {
                return
                State == WobState.Deleted
                && Container.State == WobState.Available;
            }
        }

        /// <summary>
        /// Non-null only for container or mention types, as set by InitializeRelatable and
        /// ConvertType; HasItems treats null and empty alike.
        /// </summary>
        public List<WobRelations> Items { get; private set; }
        public bool HasItems
        {
            get
            {
                if (Items != null && Items.Count > 0)
                    return true;
                else return false;
            }
        }
        public Relation ContainerRel { get; private set; }
        public WobRelations Container
        {
            get
            {
                return ContainerRel?.TargetWob;
            }
        }
        /// <summary>
        /// Without a container relation this returns int.MaxValue, a value larger than any real
        /// position.
        /// </summary>
        public int PositionInContainer
        {
            get
            {
                if (ContainerRel == null)
                    return System.Int32.MaxValue;
                return ContainerRel.PositionInTarget;
            }
        }
        /// <summary>
        /// Gates FlushRelations: while false it returns null without inspecting any relation.
        /// </summary>
        public bool UnsavedRelationsChanges { get; private set; }

        public bool IsSuperCard { get { return this.Type == WobType.List; } }
        public bool IsSubCard { get { return this.Type == WobType.Card && Container?.Type == WobType.List; } }
        /// <summary>
        /// True for a List or for a Card sitting directly in a List, i.e. either side of a super
        /// card and its sub cards.
        /// </summary>
        public bool IsCardGroup { get { return this.Type == WobType.List || (this.Type == WobType.Card && Container?.Type == WobType.List); } }
        #endregion


        #region Constructors & Loaders

        /// <summary>
        /// New wobs get a Container relation with a null target, but RelateToTarget only creates it
        /// when ValidRelationship accepts a null container, which needs state Deleted or Ghost;
        /// otherwise ContainerRel stays null.
        /// </summary>
        internal  WobRelations(WobType wobType) : base(wobType)
        {
            InitializeRelatable();
            this.ContainerRel = RelateToTarget(RelationType.Container, null);
        }
        internal WobRelations(WobRelations thatRelatable) : base(thatRelatable)
        {
            InitializeRelatable();
            this.ContainerRel = RelateToTarget(RelationType.Container, null);
        }
        /// <summary>
        /// Wobs loaded from the database get no fresh container relation; ContainerRel is set by
        /// LoadRelationsFromDB if a Container-type row exists.
        /// </summary>
        internal WobRelations(LocalWob dbWob) : base(dbWob)
        {
            InitializeRelatable();
        }

        private void InitializeRelatable()
        {
            this.Rels = new List<Relation>();
            if (this.IsContainerType() || this.IsMentionType())
                this.Items = new List<WobRelations>();
            this.UnsavedRelationsChanges = false;
        }
        #endregion


        #region Flush & Load

        internal override void UpdateWobFromDB(LocalWob dbWob)
        {
            base.UpdateWobFromDB(dbWob);
        }
        internal override void ConfirmWobFlushedToDB(LocalWob dbWob)
        {
            base.ConfirmWobFlushedToDB(dbWob);
        }
        internal void LoadRelationsFromDB(List<LocalWobRelation> dbRelations)
        {
            foreach (var dbRel in dbRelations)
                LoadRelationFromDB(dbRel);
        }
        /// <summary>
        /// Rows without a target are dropped. If several Container rows exist, the last one loaded
        /// becomes ContainerRel.
        /// </summary>
        protected void LoadRelationFromDB(LocalWobRelation dbRelation)
        {
            if (dbRelation.TargetWobID == null)
                return;

            var rel = new Relation(dbRelation, this);
            this.Rels.Add(rel);
            if (rel.Type == RelationType.Container)
                this.ContainerRel = rel;
        }

        /// <summary>
        /// Matches by relation ID; a row whose ID is not in Rels is ignored.
        /// </summary>
        protected void UpdateRelationFromDB(LocalWobRelation dbRelation)
        {
            Relation existingRel = this.Rels.Find(r => r.ID == dbRelation.ID);
            existingRel?.UpdateFromDB(dbRelation);
        }

        /// <summary>
        /// Returns null, not an empty list, when nothing is flagged; if the flag is set but no
        /// single relation has UnsavedChanges, the result is an empty list.
        /// </summary>
        internal List<LocalWobRelation> FlushRelations()
        {
            if (!this.UnsavedRelationsChanges)
                return null;

            List<LocalWobRelation> dbRelations = new List<LocalWobRelation>();
            foreach (Relation rel in this.Rels)
                if (rel.UnsavedChanges) dbRelations.Add(rel.FlushToDbRelation());
            return dbRelations;
        }
        /// <summary>
        /// Each flushed record carries its owning Relation, which confirms itself from it. The list
        /// must not be the null FlushRelations returns when nothing changed, since foreach over
        /// null throws.
        /// </summary>
        internal void ConfirmDbRelationsFlushed(List<LocalWobRelation> flushedDbRelations)
        {
            foreach (LocalWobRelation dbRelation in flushedDbRelations)
                dbRelation.Relation.ConfirmDbRelationFlushed(dbRelation);
            this.ResetRelsChangedFlag();
        }

        /// <summary>
        /// Also raises the wob's own changed flag, which stamps Updated, so relation edits mark the
        /// whole wob as needing a save.
        /// </summary>
        public void SetRelsChangedFlag()
        {
            this.UnsavedRelationsChanges = true;
            this.SetWobChangedFlag();
        }
        public void ResetRelsChangedFlag()
        {
            this.UnsavedRelationsChanges = false;
        }
        #endregion


        #region Object Creation

        /// <summary>
        /// Order matters: a Target first hands its items up to its own container, each placed after
        /// this wob; that loop ends only once every MoveToContainer call takes the item out of
        /// Items. The type checks then throw before anything else changes. The new container is
        /// applied only after base.ConvertType, because ValidRelationship tests the target against
        /// this wob's new type.
        /// </summary>
        public override void ConvertType(WobType newWobType)
        {
            if (this.Type == WobType.Target)
            {
                while (Items.Count > 0)
                {
                    Items[0].MoveToContainer((WorkObject)Container, RelativePosition.AfterWob, this);
                }
            }


            if (this.IsContainerType() && this.HasItems)
            {
                bool validConversion = true;
                if (!WobRelations.IsContainerType(newWobType))
                    validConversion = false;
                else
                {
                    // Every existing item must fit the new type. Example: a Pursuit holding a
                    // Target cannot become a Target, because CanContainType(Target, Target) is
                    // false.
                    int nonContainableCard = Items.FindIndex(n => !WobRelations.CanContainType(newWobType, n.Type));
                    if (nonContainableCard >= 0)
                        validConversion = false;
                }

                if (!validConversion)
                    throw new NotImplementedException("Containers with child items can only be converted to other container types which support those child items.");
            }
            if (this.IsMentionType() && this.HasItems)
            {
                if (!WobRelations.IsMentionType(newWobType))
                    throw new NotImplementedException("Tags with items tagged to them can only be converted to other tag types.");
            }


            if (WobRelations.IsContainerType(newWobType) ||
                WobRelations.IsMentionType(newWobType))
            {
                if (this.Items == null)
                    this.Items = new List<WobRelations>();
            }
            else
                this.Items = null;


            // Walks up the ancestors to the first one able to hold the new type. Example: a Card
            // in a List converted to Target skips the List, which cannot hold a Target, and stops
            // at the List's Pursuit; with no such ancestor the store's default container for that
            // type is used.
            WobRelations validContainer = this.Container;
            while(validContainer!=null && !validContainer.CanContainType(newWobType))
                validContainer = validContainer.Container;
            if (validContainer == null)
                validContainer = AppCore.MemStore.GetDefaultContainer(newWobType);

            base.ConvertType(newWobType);

            if (validContainer != this.Container)
                MoveToContainer((WorkObject)validContainer);
        }


        #region legal container checks

        public bool IsContainerType()
        {
            return IsContainerType(this.Type);
        }
        /// <summary>
        /// Wob types that can hold items through Container relations.
        /// </summary>
        public static bool IsContainerType(WobType type)
        {
            switch (type)
            {
                case WobType.Root:
                case WobType.Area:
                case WobType.Desire:
                case WobType.Ambition:
                case WobType.Pursuit:
                case WobType.Target:
                case WobType.List:
                    return true;
                default:
                    return false;
            }
        }

        public bool IsMentionType()
        {
            return IsMentionType(this.Type);
        }
        /// <summary>
        /// Wob types that other wobs point to through Tag relations; their Items hold tagged wobs
        /// instead of contained ones.
        /// </summary>
        public static bool IsMentionType(WobType type)
        {
            switch (type)
            {
                case WobType.Tag:
                case WobType.Person:
                case WobType.Context:
                    return true;
                default:
                    return false;
            }
        }

        public bool IsLabelType()
        {
            return this.Type == WobType.Tag;
        }
        public bool IsPersonType()
        {
            return this.Type == WobType.Person;
        }
        public bool IsContextType()
        {
            return this.Type == WobType.Context;
        }

        public bool CanContainType(WobType childType)
        {
            return CanContainType(this.Type, childType);
        }

        /// <summary>
        /// Rules are keyed by child type. Root holds Area, Person, Tag and Context; Area holds
        /// Desire, Ambition and Pursuit; Desire and Ambition hold Pursuit; Pursuit holds Target,
        /// List and Card; Target holds List and Card; List holds only Card. Root and any other type
        /// are never accepted as children.
        /// </summary>
        public static bool CanContainType(WobType containerWobType, WobType childWobType)
        {
            switch (childWobType)
            {
                case WobType.Area:
                    if (containerWobType == WobType.Root)
                        return true;
                    break;
                case WobType.Desire:
                    if (containerWobType == WobType.Area)
                        return true;
                    break;
                case WobType.Ambition:
                    if (containerWobType == WobType.Area)
                        return true;
                    break;
                case WobType.Person:
                    if (containerWobType == WobType.Root)
                        return true;
                    break;
                case WobType.Tag:
                    if (containerWobType == WobType.Root)
                        return true;
                    break;
                case WobType.Context:
                    if (containerWobType == WobType.Root)
                        return true;
                    break;
                case WobType.Pursuit:
                    if (containerWobType == WobType.Area ||
                        containerWobType == WobType.Desire ||
                        containerWobType == WobType.Ambition)
                        return true;
                    break;
                case WobType.Target:
                    if (containerWobType == WobType.Pursuit)
                        return true;
                    break;
                case WobType.List:
                    if (containerWobType == WobType.Pursuit ||
                        containerWobType == WobType.Target)
                        return true;
                    break;
                case WobType.Card:
                    if (containerWobType == WobType.Pursuit ||
                        containerWobType == WobType.Target ||
                        containerWobType == WobType.List)
                        return true;
                    break;
                default:
                    break;
            }
            return false;
        }

        public bool CanBeContained()
        {
            return CanTypeBeContained(this.Type);
        }
        /// <summary>
        /// Independent of CanContainType: Area returns false even though Root may contain an Area,
        /// and mention types return false as well.
        /// </summary>
        public static bool CanTypeBeContained(WobType wobType)
        {
            switch (wobType)
            {
                case WobType.Desire:
                    return true;
                case WobType.Ambition:
                    return true;
                case WobType.Pursuit:
                    return true;
                case WobType.Target:
                    return true;
                case WobType.List:
                    return true;
                case WobType.Card:
                    return true;
                case WobType.Area:
                    return false;
                default:
                    return false;
            }
        }


        #endregion


        #region relations management - Tags

        /// <summary>
        /// Rejected without effect when tagWob is not a mention type or the same tag is already
        /// attached.
        /// </summary>
        public void AddTag(WorkObject tagWob)
        {
            RelateToTarget(RelationType.Tag, tagWob);
        }
        public void RemoveTag(WorkObject tagWob)
        {
            this.UnrelateFromTarget(RelationType.Tag, tagWob);
        }
        /// <summary>
        /// Cleared tag relations left behind by RemoveTag have a null target and are skipped.
        /// </summary>
        public List<WobRelations> GetTags()
        {
            List<WobRelations> tags = new List<WobRelations>();
            foreach (Relation rel in Rels)
            {
                if (rel.IsTagType() && rel.TargetWob != null)
                    tags.Add(rel.TargetWob);
            }
            return tags;
        }
        public bool CanHaveMentions()
        {
            return CanTypeHaveMentions(this.Type);
        }
        /// <summary>
        /// Wob types that may carry tags.
        /// </summary>
        public static bool CanTypeHaveMentions(WobType wobType)
        {
            switch (wobType)
            {
                case WobType.Pursuit:
                    return true;
                case WobType.Target:
                    return true;
                case WobType.List:
                    return true;
                case WobType.Card:
                    return true;
                default:
                    return false;
            }
        }
        #endregion


        #region relations management - Items

        /// <summary>
        /// Positions at the bottom unless told otherwise, and does nothing if ValidRelationship
        /// rejects the new container, including when it equals the current one.
        /// </summary>
        public void MoveToContainer(WorkObject newContainer, RelativePosition? positionInTarget = null, WobRelations positionReferenceWob = null)
        {
            this.ChangeRelationTarget(ContainerRel, newContainer, positionInTarget ?? RelativePosition.AtBottom, positionReferenceWob);
        }
        public void MoveUpInContainer()
        {
            this.MoveUpInTarget(ContainerRel);
        }
        public void MoveDownInContainer()
        {
            this.MoveDownInTarget(ContainerRel);
        }
        /// <summary>
        /// Reordering is ignored for items directly under the root wob.
        /// </summary>
        public void MoveInContainerBeforeItem(WorkObject beforeWob)
        {
            if (this.Container != AppCore.MemStore.RootWob)
                this.MoveInTargetBeforeWob(ContainerRel, beforeWob);
        }
        /// <summary>
        /// Clears the container without ValidRelationship, so it works in any state, unlike setting
        /// a null container through MoveToContainer.
        /// </summary>
        public void RemoveFromContainer()
        {
            this.ContainerRel.SetTarget(null);
            this.SetRelsChangedFlag();
        }
        #endregion


       
        /// <summary>
        /// Starts at this wob and climbs while the type value exceeds wobType, so it assumes
        /// ancestors have smaller WobType values. The first wob that stops the climb is returned
        /// only if its type is exactly wobType, otherwise null; a wob of that type returns itself.
        /// </summary>
        public WorkObject GetContainerOfType(WobType wobType)
        {
            WobRelations current = this;
            while (current != null && current.Type > wobType)
            {
                current = current.Container;
            }
            if (current == null || current.Type != wobType)
                return null;
            return (WorkObject)current;
        }

        /// <summary>
        /// The final duplicate check also covers null targets: setting a null container fails when
        /// the container relation is already null.
        /// </summary>
        private bool ValidRelationship(RelationType relType, WobRelations relTarget)
        {
            return
            // setting self as target is not allowed
            relTarget != this
            // tags can only target mention types
            && (relType != RelationType.Tag || relTarget.IsMentionType())
            && (relType != RelationType.Container ||
                (
                // setting container to null is allowed for deleted items
                ((relTarget == null && (this.State == WobState.Deleted || this.State == WobState.Ghost)) ||
                // setting container to container itself is not allowed
                (relTarget != null &&
                 relTarget != this.Container &&
                 // setting container to a type, which can't contain us is not allowed
                 relTarget.CanContainType(this.Type) &&
                 // circular dependency check by preventing item from being added to its child items
                 (!this.IsContainerType() || !Items.Contains(relTarget)))
                ))
            )
            // the new relationship should not already exist
            && this.GetRelation(relType, relTarget) == null;

        }
        /// <summary>
        /// Returns null and changes nothing when the relation is invalid. A cleared relation of the
        /// same type is reused so Rels does not grow with every add and remove.
        /// </summary>
        private Relation RelateToTarget(RelationType relType, WobRelations relTarget, RelativePosition positioningInTarget = RelativePosition.AtBottom)
        {
            if (!this.ValidRelationship(relType, relTarget))
                return null;

            var relItem = this.GetRelation(relType, null);
            if (relItem == null)
            {
                relItem = new Relation(relType, this);
                this.Rels.Add(relItem);
            }
            relItem.SetTarget(relTarget, positioningInTarget);
            this.SetRelsChangedFlag();

            return relItem;
        }
        /// <summary>
        /// Silently does nothing on an invalid target; callers get no signal.
        /// </summary>
        private void ChangeRelationTarget (Relation relItem, WobRelations newTarget, RelativePosition positioningInTarget = RelativePosition.AtBottom, WobRelations positionReferenceWob = null)
        {
            if (!this.ValidRelationship(relItem.Type, newTarget))
                return;
            relItem.SetTarget(newTarget, positioningInTarget, positionReferenceWob);
            this.SetRelsChangedFlag();
        }
        /// <summary>
        /// Only reorders when both wobs share a container; the comparison uses this wob's container
        /// whatever relation is passed.
        /// </summary>
        public void MoveInTargetBeforeWob(Relation relationItem, WorkObject moveBeforeWob)
        {
            if (this.Container != moveBeforeWob.Container)
                return;

            relationItem.RepositionInTarget(RelativePosition.BeforeWob, moveBeforeWob);
            this.SetRelsChangedFlag();
        }
        public void MoveUpInTarget(Relation relationItem)
        {
            // No validation here; Relation handles stepping past the previous or next sibling.
            relationItem.RepositionInTarget(RelativePosition.BeforePrevious);
            this.SetRelsChangedFlag();
        }
        public void MoveDownInTarget(Relation relationItem)
        {
            relationItem.RepositionInTarget(RelativePosition.AfterNext);
            this.SetRelsChangedFlag();
        }

        /// <summary>
        /// The relation stays in Rels with a null target so the change can be flushed and the slot
        /// reused.
        /// </summary>
        private void UnrelateFromTarget(RelationType relType, WobRelations targetToUnrelate)
        {
            var relItem = GetRelation(relType, targetToUnrelate);
            if (relItem == null) return;

            relItem.SetTarget(null);
            this.SetRelsChangedFlag();
        }

        #endregion


        #region relation fetch functions

        public Relation GetRelation(RelationType relType)
        {
            // Returns the first match only, so for Tag relations this is one arbitrary tag.
            return this.Rels.Find(l => l.Type == relType);
        }
        public Relation GetRelation(WobRelations targetWob)
        {
            return this.Rels.Find(r => r.TargetWob == targetWob);
        }
        public Relation GetRelation(RelationType relType, WobRelations targetWob)
        {
            return this.Rels.Find(r => r.Type == relType && r.TargetWob == targetWob);
        }
        #endregion

    }
}
