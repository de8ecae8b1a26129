/*
 * Holds a work object's database ID, timestamps and lifecycle state, plus UnsavedChanges, which
 * marks it for saving, and NeedsViewUpdate, which marks it for redisplay. A new object starts as a
 * Ghost with ID 0. The first ConfirmWobFlushedToDB that brings back a non-zero ID adopts that ID
 * and makes the object Available. Stored timestamps are converted to local time whenever they are
 * read back.
 */
using System;
using Pursuit.Core.LocalDBSchema;

namespace Pursuit.Core
{
    public class WorkObjectState
    {
        #region Public Interface

        public long ID { get; private set; }
        public DateTime Created { get; private set; }
        public DateTime Updated { get; private set; }
        public DateTime StateChanged { get; private set; }
        public WobState State { get; private set; }
        public bool IsAvailable { get { return State == WobState.Available; } }
        public bool IsArchived { get { return State == WobState.Archived; } }
        public bool IsArchivable { get { return State == WobState.Available || State == WobState.Archived; } }
        public bool IsDeleted { get { return State == WobState.Deleted; } }
        public bool IsDeletable { get { return State == WobState.Available || State == WobState.Archived; } }
        public bool UnsavedChanges { get; private set; }
        public bool NeedsViewUpdate { get; set; }
        #endregion

        #region Constructors & Loaders
        /// <summary>
        /// ID 0 marks an object never saved; Created and Updated stay at their default until the
        /// first confirmed flush.
        /// </summary>
        internal WorkObjectState()
        {
            this.ID = 0;
            this.StateChanged = DateTime.Now;
            this.State = WobState.Ghost;
        }
        internal WorkObjectState(LocalWob dbWob)
        {
            this.ID = dbWob.ID;
            this.Created = dbWob.Created.ToLocalTime();
            this.Updated = dbWob.Updated.ToLocalTime();
            this.State = dbWob.State;
        }
        #endregion

        #region Flush & Load

        internal virtual void UpdateWobFromDB(LocalWob dbWob)
        {

            this.Created = dbWob.Created.ToLocalTime();
            this.Updated = dbWob.Updated.ToLocalTime();
            this.State = dbWob.State;
            this.NeedsViewUpdate = true;
        }
        /// <summary>
        /// Only ID and State are written; Created and Updated are taken back from the database in
        /// ConfirmWobFlushedToDB.
        /// </summary>
        internal virtual LocalWob FlushToDbWob()
        {
            return new LocalWob
            {
                ID = this.ID,
                State = this.State,
            };
        }
        internal virtual void ConfirmWobFlushedToDB(LocalWob dbWob)
        {
            // First save: the database has just assigned the ID, so the Ghost becomes Available.
            if (ID == 0 && dbWob.ID != 0)
            {
                ID = dbWob.ID;
                this.State = WobState.Available;
            }
            this.Created = dbWob.Created.ToLocalTime();
            this.Updated = dbWob.Updated.ToLocalTime();
            this.ResetWobChangedFlag();
            this.NeedsViewUpdate = true;
        }
        public void SetWobChangedFlag()
        {
            this.UnsavedChanges = true;
            // Local time as a working value until the database's timestamps replace it on
            // confirmation.
            this.Updated = DateTime.Now;
        }
        public void ResetWobChangedFlag()
        {
            this.UnsavedChanges = false;
        }

        #endregion

        #region Object Create/Update/Archive


        public virtual void SetState(WobState newState)
        {
            // Setting the current state again leaves StateChanged and the changed flag untouched.
            if (State == newState) return;

            State = newState;
            StateChanged = DateTime.Now;
            SetWobChangedFlag();
        }

        #endregion

    }
}
