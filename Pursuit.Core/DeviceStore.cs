/*
 * Keeps work objects ("wobs") and their relations, plan items and clips in a local SQLite
 * database, rebuilds them into AppCore.MemStore, and records the state the cloud sync needs.
 * OpenAndUpgrade must run first; it takes the connection from AppCore.Device, and on first use it
 * creates the tables, a single Config row and a root wob. SaveWob writes one wob and its child
 * rows in one transaction and advances per-row counters. A row counts as pending sync while
 * LocalVersion exceeds LocalVersionSynced and LocalVersionConflicted is 0; the Set…Sync methods
 * move those counters after an upload. Incoming changesets are tracked in the Cloud_Changeset
 * table, and cloud IDs are mapped to local IDs, with the root fixed at local 1 and cloud "1".
 */
using Pursuit.Core.LocalDBSchema;
using Pursuit.Cloud.DynamoDBSchema;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;


namespace Pursuit.Core
{
    /// <summary>
    /// Translates data between in-memory model and local SQLite 
    /// database. Used only by AppCore.
    /// </summary>
    public class DeviceStore
    {
        /// <summary>
        /// Connection shared by every method; it stays null until OpenAndUpgrade or
        /// InitializeNewDataStore assigns it, so any other call made earlier fails.
        /// </summary>
        SQLiteConnection DB;

        /// <summary>
        /// The existence checks in InitializeNewDataStore and GetSchemaVersion look tables up by
        /// these names, so the names must match the tables that sqlite-net maps for the Local*
        /// types.
        /// </summary>
        public const string TableName_Wob = "Wob";
        public const string TableName_Wob_Clip = "Wob_Clip";
        public const string TableName_Wob_Plan = "Wob_Plan";
        public const string TableName_Wob_Relation = "Wob_Relation";
        public const string TableName_Config = "Config";
        public const string TableName_Cloud_Changeset = "Cloud_Changeset";

        /// <summary>
        /// The root wob has fixed IDs on both sides, so GetCloudWobID and GetLocalWobID map it
        /// without a query. The load queries and the pending-wob queries leave out ID 1.
        /// </summary>
        const long RootWobID = 1;
        const string RootWobCloudID = "1";

        /// <summary>
        /// GetSchemaVersion returns -1 only when the Config table is missing, and that case builds
        /// a new store. An existing store at any version, including the 2 written at creation,
        /// opens as it is.
        /// </summary>
        public void OpenAndUpgrade()
        {
            DB = AppCore.Device.GetDataFileConnection();
            if (GetSchemaVersion() < 0)
                InitializeNewDataStore();
        }

        /// <summary>
        /// The connection is fetched again, so this also works when called directly. The Wob table
        /// acts as the marker: if it already exists, nothing is created or inserted.
        /// </summary>
        public void InitializeNewDataStore()
        {
            DB = AppCore.Device.GetDataFileConnection();

            if (DB.GetTableInfo(TableName_Wob).Count == 0)
            {
                // All tables are created before any insert, because the Config row and the root
                // wob need their tables to exist.
                DB.CreateTable<LocalConfig>();
                DB.CreateTable<LocalWob>();
                DB.CreateTable<LocalWobRelation>();
                DB.CreateTable<LocalWobPlanItem>();
                DB.CreateTable<LocalWobClip>();
                DB.CreateTable<LocalCloudChangeset>();

                // Config always uses row ID 1. Schema version, account ID and client ID are all
                // read and written through this row.
                DB.Insert(new LocalConfig()
                {
                    ID = 1,
                    SchemaVersion = 2
                });

                // The root is inserted with an explicit ID of 1 instead of a generated one,
                // because RootWobID, the load filters and the cloud ID mapping all assume that
                // value.
                DB.Insert(new LocalWob()
                {
                    ID = RootWobID,
                    Type = WobType.Root,
                    State = WobState.Available,
                    Created = MCalendar.UtcNow,
                    Updated = MCalendar.UtcNow,
                    StatusChangedDate = MCalendar.UtcNow,
                    Title = "UserRoot"
                });
            }
        }

        /// <summary>
        /// Seed New Data Store with a childless Area and Folder to explain the concept of a project.
        /// </summary>
        public void SeedNewDataStore()
        {
            // Needs an initialized store, because the root row must exist for Get. The root is
            // placed in MemStore so the new area has a container to move into.
            var rootWob = new WorkObject(DB.Get<LocalWob>(RootWobID));
            AppCore.MemStore.LoadWob(rootWob);

            // The area is created, saved and given its place first; the folder is then placed
            // inside it, which gives a root → area → folder chain.
            var unnamedArea = new WorkObject(WobType.Area);
            unnamedArea.SetTitle("Unnamed Area");
            unnamedArea.MoveToContainer(rootWob);
            unnamedArea.SetState(WobState.New);
            unnamedArea.SaveChanges(true);

            var unnamedFolder = new WorkObject(WobType.Pursuit);
            unnamedFolder.SetTitle("Unnamed Folder");
            unnamedFolder.MoveToContainer(unnamedArea);
            unnamedFolder.SetState(WobState.New);
            unnamedFolder.SaveChanges(true);

            // Clear model to clear event data.
            AppCore.MemStore.Wobs.Clear();

            // Clear LocalVersion, which was dirtied by InitialView property setters
            foreach (var dbWob in DB.Table<LocalWob>())
            {
                // Every wob, relation and plan item is set back to LocalVersion 1, with
                // LocalVersionSynced left as it was (0 for rows that SaveWob inserted). Each
                // seeded row then still counts as one pending version: 1 > 0. For example, an area
                // inserted at 1 and saved again at 2 goes back to 1. Clip rows are not changed
                // here.
                dbWob.LocalVersion = 1;
                DB.Update(dbWob);
            }
            foreach (var dbRel in DB.Table<LocalWobRelation>())
            {
                dbRel.LocalVersion = 1;
                DB.Update(dbRel);
            }
            foreach (var dbPI in DB.Table<LocalWobPlanItem>())
            {
                dbPI.LocalVersion = 1;
                DB.Update(dbPI);
            }
        }

        /// <summary>
        /// Returns -1 when the Config table is missing, which means no store has been created yet.
        /// Otherwise it reads row 1, so a Config table without that row makes Get fail.
        /// </summary>
        private int GetSchemaVersion()
        {
            if (DB.GetTableInfo(TableName_Config).Count == 0)
            {
                return -1;
            }
            var dbConfig = DB.Get<LocalConfig>(1);
            return dbConfig.SchemaVersion;
        }

        /// <summary>
        /// Overwrites the version in the single Config row, which must already exist.
        /// </summary>
        private void SetSchemaVersion(int newSchemaVersion)
        {
            var dbConfig = DB.Get<LocalConfig>(1);
            dbConfig.SchemaVersion = newSchemaVersion;
            DB.Update(dbConfig);
        }

        /// <summary>
        /// MemStore is cleared first, so a repeat load replaces the in-memory wobs instead of
        /// adding to them. The root is loaded on its own because both queries below leave it out.
        /// </summary>
        internal void LoadData()
        {
            Logger.Trace("Begin loading Wobs from database...");
            AppCore.MemStore.Wobs.Clear();

            WorkObject rootWob = new WorkObject(DB.Get<LocalWob>(RootWobID));
            AppCore.MemStore.LoadWob(rootWob);

            // Load all child Wobs, Parent Relations and Plans in flat queries, then stitch them together in memory.
            foreach (var joinResults in
                (from dbWob in DB.Table<LocalWob>()
                 join dbPlanItem in DB.Table<LocalWobPlanItem>()
                 on dbWob.ID equals dbPlanItem.WobID
                 into dbPlanItems
                 where (dbWob.ID != RootWobID) && (dbWob.State != WobState.Deleted)
                 select new { dbWob, dbPlanItems }))
            {
                WorkObject wob = new WorkObject(joinResults.dbWob);
                AppCore.MemStore.LoadWob(wob);
                wob.LoadPlanFromDB(joinResults.dbPlanItems.ToList());
            }
            // Relations are attached in a second pass with the same filter as the first. Every wob
            // this pass visits has already been loaded, so GetById finds it. Relations are grouped
            // by SourceWobID, so each wob receives the relations that start from it.
            foreach (var joinResults in
                (from dbWob in DB.Table<LocalWob>()
                 join dbRelation in DB.Table<LocalWobRelation>()
                 on dbWob.ID equals dbRelation.SourceWobID
                 into dbRelations
                 where (dbWob.ID != RootWobID) && (dbWob.State != WobState.Deleted)
                 select new { dbWob, dbRelations }))
            {
                AppCore.MemStore.GetById(joinResults.dbWob.ID).LoadRelationsFromDB(joinResults.dbRelations.ToList());
            }
            Logger.Trace("Finished loading " +
                AppCore.MemStore.Wobs.Count.ToString() + " Wobs from database.");
        }

        /// <summary>
        /// Same two-pass shape as LoadData, but it keeps only Deleted wobs. They are added to
        /// MemStore and also collected into the returned list.
        /// </summary>
        internal List<WorkObject> LoadAssortment()
        {
            List<WorkObject> assortment = new List<WorkObject>();
            foreach (var joinResults in
                (from dbWob in DB.Table<LocalWob>()
                 join dbPlanItem in DB.Table<LocalWobPlanItem>()
                 on dbWob.ID equals dbPlanItem.WobID
                 into dbPlanItems
                 where (dbWob.ID != RootWobID) && (dbWob.State == WobState.Deleted)
                 select new { dbWob, dbPlanItems }))
            {
                WorkObject wob = new WorkObject(joinResults.dbWob);
                AppCore.MemStore.LoadWob(wob);
                assortment.Add(wob);
                wob.LoadPlanFromDB(joinResults.dbPlanItems.ToList());
            }
            // Relations are matched against the local list instead of MemStore. Both passes use
            // the same filter, so Find returns a wob for every group.
            foreach (var joinResults in
                (from dbWob in DB.Table<LocalWob>()
                 join dbRelation in DB.Table<LocalWobRelation>()
                 on dbWob.ID equals dbRelation.SourceWobID
                 into dbRelations
                 where (dbWob.ID != RootWobID) && (dbWob.State == WobState.Deleted)
                 select new { dbWob, dbRelations }))
            {
                WorkObject wob = assortment.Find(w => w.ID == joinResults.dbWob.ID);
                wob.LoadRelationsFromDB(joinResults.dbRelations.ToList());
            }
            return assortment;
        }

        /// <summary>
        /// Reads every clip whose WobID matches. When there are none, LoadCanvasFromDB is not
        /// called, so the wob's canvas keeps whatever it held.
        /// </summary>
        internal void LoadCanvas(WobCanvas wob)
        {
            List<LocalWobClip> dbCanvas = DB.Table<LocalWobClip>().Where(wobClip => wobClip.WobID == wob.ID).ToList();
            if (dbCanvas.Count > 0)
            {
                wob.LoadCanvasFromDB(dbCanvas);
            }
        }

        internal void SaveWob(WorkObject wob)
        {
            Logger.Trace("Writing wob {0} to database.", wob.ID);
            // The wob row and all its relation, plan and clip rows are written in one SQLite
            // transaction; an exception in any step rolls back the database writes made here.
            DB.RunInTransaction(() =>
            {
                LocalWob dbWob = wob.FlushToDbWob();
                dbWob.Updated = MCalendar.UtcNow;

                // A new wob starts with LocalVersion 1 and LocalVersionSynced 0, so it is pending
                // sync at once and has no cloud identity. An existing wob reads its stored row
                // back, so that Created, the sync counters and the cloud fields are kept instead
                // of taking whatever the flush produced.
                if (wob.State == WobState.New)
                {
                    dbWob.Created = MCalendar.UtcNow;
                    dbWob.LocalVersion = 1;
                    dbWob.LocalVersionSynced = 0;
                    dbWob.LocalVersionConflicted = 0;
                    dbWob.CloudVersion = 0;
                    dbWob.CloudID = null;
                }
                else
                {
                    LocalWob dbCopy = DB.Get<LocalWob>(wob.ID);
                    dbWob.Created = dbCopy.Created;
                    // Each save advances the local version by one. Example: stored LocalVersion 3
                    // and LocalVersionSynced 3 become 4 and 3, and the wob is pending again. A
                    // nonzero LocalVersionConflicted is copied across, so a conflicted wob stays
                    // out of the pending queries.
                    dbWob.LocalVersion = dbCopy.LocalVersion + 1;
                    dbWob.LocalVersionSynced = dbCopy.LocalVersionSynced;
                    dbWob.LocalVersionConflicted = dbCopy.LocalVersionConflicted;
                    dbWob.CloudVersion = dbCopy.CloudVersion;
                    dbWob.CloudID = dbCopy.CloudID;
                }

                // New wobs are inserted; every other state updates the existing row. A Purged
                // wob's row is kept, updated, and removed from MemStore without confirmation. Its
                // relations, plan items and clips below are still flushed.
                switch (wob.State)
                {
                    case WobState.New:
                        DB.Insert(dbWob);
                        wob.ConfirmWobFlushedToDB(dbWob);
                        break;
                    case WobState.Purged:
                        DB.Update(dbWob);
                        AppCore.MemStore.Remove(wob);
                        break;
                    default:
                        DB.Update(dbWob);
                        wob.ConfirmWobFlushedToDB(dbWob);
                        break;
                }

                // Each Flush method returns null when there is nothing to write. Each child row
                // follows the same counter rules as the wob: new rows start at version 1 with
                // cloud fields cleared, and existing rows keep their stored Created, counters and
                // cloud fields and advance LocalVersion by one.
                List<LocalWobRelation> dbRelations = wob.FlushRelations();
                if (dbRelations != null)
                {
                    foreach (LocalWobRelation dbRel in dbRelations)
                    {
                        dbRel.Updated = MCalendar.UtcNow;
                        if (dbRel.State == RelationState.New)
                        {
                            dbRel.Created = MCalendar.UtcNow;
                            dbRel.LocalVersion = 1;
                            dbRel.LocalVersionSynced = 0;
                            dbRel.LocalVersionConflicted = 0;
                            dbRel.CloudVersion = 0;
                            dbRel.CloudID = null;
                            DB.Insert(dbRel);
                        }
                        else
                        {
                            LocalWobRelation dbCopy = DB.Get<LocalWobRelation>(dbRel.ID);
                            dbRel.Created = dbCopy.Created;
                            dbRel.LocalVersion = dbCopy.LocalVersion + 1;
                            dbRel.LocalVersionSynced = dbCopy.LocalVersionSynced;
                            dbRel.LocalVersionConflicted = dbCopy.LocalVersionConflicted;
                            dbRel.CloudVersion = dbCopy.CloudVersion;
                            dbRel.CloudID = dbCopy.CloudID;
                            DB.Update(dbRel);
                        }
                    }
                    wob.ConfirmDbRelationsFlushed(dbRelations);
                }

                List<LocalWobPlanItem> dbPlanItems = wob.FlushWorkPlan();
                if (dbPlanItems != null)
                {
                    foreach (LocalWobPlanItem dbPlanItem in dbPlanItems)
                    {
                        dbPlanItem.Updated = MCalendar.UtcNow;
                        // A plan item with ID 0 has never been inserted, so it is inserted even
                        // when its state is not New.
                        if (dbPlanItem.State == WorkPlanItemState.New || dbPlanItem.ID == 0)
                        {
                            dbPlanItem.Created = MCalendar.UtcNow;
                            dbPlanItem.LocalVersion = 1;
                            dbPlanItem.LocalVersionSynced = 0;
                            dbPlanItem.LocalVersionConflicted = 0;
                            dbPlanItem.CloudVersion = 0;
                            dbPlanItem.CloudID = null;
                            DB.Insert(dbPlanItem);
                        }
                        else
                        {
                            LocalWobPlanItem dbCopy = DB.Get<LocalWobPlanItem>(dbPlanItem.ID);
                            dbPlanItem.Created = dbCopy.Created;
                            dbPlanItem.LocalVersion = dbCopy.LocalVersion + 1;
                            dbPlanItem.LocalVersionSynced = dbCopy.LocalVersionSynced;
                            dbPlanItem.LocalVersionConflicted = dbCopy.LocalVersionConflicted;
                            dbPlanItem.CloudVersion = dbCopy.CloudVersion;
                            dbPlanItem.CloudID = dbCopy.CloudID;
                            DB.Update(dbPlanItem);
                        }
                    }
                    wob.ConfirmPlanFlushedToDB(dbPlanItems);
                }

                List<LocalWobClip> dbCanvas = wob.FlushCanvas();
                if (dbCanvas != null)
                {
                    foreach (LocalWobClip dbClip in dbCanvas)
                    {
                        dbClip.Updated = MCalendar.UtcNow;
                        if (dbClip.State == ClipState.New)
                        {
                            dbClip.Created = MCalendar.UtcNow;
                            dbClip.LocalVersion = 1;
                            dbClip.LocalVersionSynced = 0;
                            dbClip.LocalVersionConflicted = 0;
                            dbClip.CloudVersion = 0;
                            dbClip.CloudID = null;
                            DB.Insert(dbClip);
                        }
                        else
                        {
                            // The stored clip is looked up with Find by ID, where relations and
                            // plan items use Get.
                            LocalWobClip dbCopy = DB.Find<LocalWobClip>(findClip => findClip.ID == dbClip.ID);
                            dbClip.Created = dbCopy.Created;
                            dbClip.LocalVersion = dbCopy.LocalVersion + 1;
                            dbClip.LocalVersionSynced = dbCopy.LocalVersionSynced;
                            dbClip.LocalVersionConflicted = dbCopy.LocalVersionConflicted;
                            dbClip.CloudVersion = dbCopy.CloudVersion;
                            dbClip.CloudID = dbCopy.CloudID;
                            DB.Update(dbClip);
                        }
                    }
                    wob.ConfirmCanvasFlushedToDB(dbCanvas);
                }
            });
        }

        #region Cloud Sync

        /// <summary>
        /// Account and client IDs are read from the single Config row (ID 1).
        /// </summary>
        internal void GetAccountClientID(out long accountID, out int clientID)
        {
            LocalConfig dbConfig = DB.Get<LocalConfig>(1);
            accountID = dbConfig.AccountID;
            clientID = dbConfig.ClientID;
        }

        /// <summary>
        /// Overwrites both IDs in Config row 1, which must already exist.
        /// </summary>
        internal void SetAccountClientID(long accountID, int clientID)
        {
            LocalConfig dbConfig = DB.Get<LocalConfig>(1);
            dbConfig.AccountID = accountID;
            dbConfig.ClientID = clientID;
            DB.Update(dbConfig);
        }


        /// <summary>
        /// Gives the newest Created value over all stored changesets, whether completed or not,
        /// token rows included.
        /// </summary>
        internal DateTime GetLastChangesetTimestamp()
        {
            try
            {
                return DB.Table<LocalCloudChangeset>()
                    .Max(cs => cs.Created);
            }
            catch (InvalidOperationException) // When table is empty
            {
                // With no stored changesets, MCalendar.Unset in UTC is returned in place of a
                // timestamp.
                return MCalendar.Unset.ToUniversalTime();
            }
            
        }

        /// <summary>
        /// Builds the list of changesets from other clients that still need fetching. It first
        /// re-queues stored rows that were never completed, then adds new ones from
        /// recentCloudChangesets. Changesets from this client are left out of both sources.
        /// </summary>
        internal List<CloudChangeset> IdentifyChangesetsToRetrieve(List<CloudChangeset> recentCloudChangesets)
        {
            List<CloudChangeset> changesetsToGet = new List<CloudChangeset>();

            // Retrieve all outstanding Changesets from previous attempts to talk to cloud node.
            try
            {
                foreach (LocalCloudChangeset dbChangeset in DB.Table<LocalCloudChangeset>()
                    .Where(cs => cs.SyncCompleted == false && cs.ClientID != AppCore.CloudLink.ClientID)
                    .ToList())
                {
                    changesetsToGet.Add(new CloudChangeset()
                    {
                        ID = dbChangeset.ID,
                        CID = dbChangeset.ClientID,
                        Nd = dbChangeset.Nodes,
                        Re = dbChangeset.Relations,
                        Cl = dbChangeset.Clips,
                        Ep = dbChangeset.Episodes
                    });
                }
            }
            catch (InvalidOperationException) { }

            foreach(CloudChangeset cloudChangeset in recentCloudChangesets)
            {
                if(cloudChangeset.CID != AppCore.CloudLink.ClientID)
                {
                    try
                    {
                        // Each new changeset is stored as not completed before it is fetched, so
                        // if the fetch does not finish, the first loop picks it up again on the
                        // next call.
                        DB.Insert(new LocalCloudChangeset()
                        {
                            ID = cloudChangeset.ID,
                            ClientID = cloudChangeset.CID,
                            Nodes = cloudChangeset.Nd,
                            Relations = cloudChangeset.Re,
                            Clips = cloudChangeset.Cl,
                            Episodes = cloudChangeset.Ep,
                            Created = cloudChangeset.Cr,
                            SyncCompleted = false,
                        });
                    }
                    catch (SQLiteException) { 
                        // The insert fails when a row with that ID is already stored. The
                        // changeset is then skipped if it is already completed or already queued
                        // by the first loop. Example: stored unfinished 42 is queued in the first
                        // loop, then appears again in the recent list; the insert fails and Exists
                        // skips it, so 42 is listed once. A stored but unqueued row falls through
                        // and is added.
                        if (DB.Get<LocalCloudChangeset>(cloudChangeset.ID).SyncCompleted == true || changesetsToGet.Exists(cs => cs.ID == cloudChangeset.ID))
                        {
                            continue;
                        }
                    }
                    changesetsToGet.Add(cloudChangeset);
                }
            }
            return changesetsToGet;
        }

        /// <summary>
        /// Stores a row with only ID and ClientID set, leaving SyncCompleted at its default of
        /// false. GetPendingTokenChangeset can then find it, and IdentifyChangesetsToRetrieve
        /// ignores it because it belongs to this client. The ID is the primary key, so reusing one
        /// makes Insert fail.
        /// </summary>
        internal CloudChangeset CreateTokenChangeset(long clientID, long tokenChangesetID)
        {
            LocalCloudChangeset dbTokenChangeset = new LocalCloudChangeset()
            {
                ID = tokenChangesetID,
                ClientID = clientID,
            };
            DB.Insert(dbTokenChangeset);
            return new CloudChangeset()
            {
                ID = dbTokenChangeset.ID,
                CID = dbTokenChangeset.ClientID,
            };
        }

        internal CloudChangeset GetPendingTokenChangeset(long clientID)
        {
            try
            {
                // Takes the first uncompleted row for the client. First throws when there is none,
                // and that case becomes a null result.
                var dbChangeset = DB.Table<LocalCloudChangeset>()
                    .First(cs => cs.SyncCompleted == false && cs.ClientID == clientID);
                return new CloudChangeset()
                {
                    ID = dbChangeset.ID,
                    CID = dbChangeset.ClientID,
                    Nd = dbChangeset.Nodes,
                    Re = dbChangeset.Relations,
                    Cl = dbChangeset.Clips,
                    Ep = dbChangeset.Episodes
                };
            }
            catch (InvalidOperationException) // Lacking token
            {
                return null;
            }
        }

        /// <summary>
        /// Copies the cloud content onto the stored token row and marks it completed, using the
        /// cloud Cr time as the completion time. Get requires the row to exist.
        /// </summary>
        internal void UpdateTokenChangeset(CloudChangeset cloudTokenChangeset)
        {
            LocalCloudChangeset dbResult = DB.Get<LocalCloudChangeset>(cloudTokenChangeset.ID);
            dbResult.Nodes = cloudTokenChangeset.Nd;
            dbResult.Relations = cloudTokenChangeset.Re;
            dbResult.Clips = cloudTokenChangeset.Cl;
            dbResult.Episodes = cloudTokenChangeset.Ep;
            dbResult.Created = cloudTokenChangeset.Cr;
            dbResult.SyncCompleted = true;
            dbResult.SyncCompletionTime = cloudTokenChangeset.Cr;
            DB.Update(dbResult);
        }

        /// <summary>
        /// Root ID 1 maps to "1" without a query. Otherwise the result is null when no row has that
        /// local ID or when the row has no CloudID yet.
        /// </summary>
        internal string GetCloudWobID(long localID)
        {
            return localID == RootWobID
                ? RootWobCloudID
                : DB.Find<LocalWob>(wob => wob.ID == localID)?.CloudID;
        }

        /// <summary>
        /// The reverse of GetCloudWobID: "1" gives root ID 1; an unknown cloud ID gives null.
        /// ProcessMissingWobCloudIDs relies on that null.
        /// </summary>
        internal long? GetLocalWobID(string cloudID)
        {
            return cloudID == RootWobCloudID
                ? RootWobID
                : DB.Find<LocalWob>(wob => wob.CloudID == cloudID)?.ID;
        }

        /// <summary>
        /// The incoming wob is matched to a local row by CloudID, not by local ID. A row seen for
        /// the first time gets zeroed counters (0 &gt; 0 is false), so it is not sent back as
        /// pending. An existing row keeps its local ID and counters, so a pending local edit stays
        /// pending after the cloud values are written. All other columns come from syncWob.
        /// </summary>
        internal void UpdateFromCloudSync(LocalWob syncWob)
        {
            LocalWob dbResult = DB.Find<LocalWob>(findWob => findWob.CloudID == syncWob.CloudID);
            if (dbResult == null)
            {
                syncWob.LocalVersion = 0;
                syncWob.LocalVersionSynced = 0;
                syncWob.LocalVersionConflicted = 0;
                DB.Insert(syncWob);
            }
            else
            {
                syncWob.ID = dbResult.ID;
                syncWob.LocalVersion = dbResult.LocalVersion;
                syncWob.LocalVersionSynced = dbResult.LocalVersionSynced;
                syncWob.LocalVersionConflicted = dbResult.LocalVersionConflicted;
                DB.Update(syncWob);
            }

            // syncWob.ID must hold the local row ID by now. A wob not yet in MemStore is added as
            // new (true); a loaded one is updated in place and then reported with false.
            WorkObject memWob = AppCore.MemStore.GetById(syncWob.ID);
            if (memWob == null)
            {
                AppCore.MemStore.UpdateFromCloudSync(new WorkObject(syncWob), true);
            }
            else
            {
                memWob.UpdateWobFromDB(syncWob);
                AppCore.MemStore.UpdateFromCloudSync(memWob, false);
            }
        }

        internal void UpdateFromCloudSync(LocalWobRelation syncRel)
        {
            // The in-memory source wob is looked up only when the relation has a target; otherwise
            // MemStore is not touched. The DB row is matched by CloudID and uses the same counter
            // rules as the wob overload.
            WorkObject memWob = syncRel.TargetWobID.HasValue
                ? AppCore.MemStore.GetById(syncRel.SourceWobID)
                : null;

            LocalWobRelation dbResult = DB.Find<LocalWobRelation>(findRel => findRel.CloudID == syncRel.CloudID);
            if (dbResult == null)
            {
                syncRel.LocalVersion = 0;
                syncRel.LocalVersionSynced = 0;
                syncRel.LocalVersionConflicted = 0;
                DB.Insert(syncRel);
                if (memWob != null)
                {
                    memWob.UpdateRelationFromCloudSync(syncRel, true);
                }
            }
            else
            {
                syncRel.ID = dbResult.ID;
                syncRel.LocalVersion = dbResult.LocalVersion;
                syncRel.LocalVersionSynced = dbResult.LocalVersionSynced;
                syncRel.LocalVersionConflicted = dbResult.LocalVersionConflicted;
                DB.Update(syncRel);
                memWob?.UpdateRelationFromCloudSync(syncRel, false);
            }
        }

        internal void UpdateFromCloudSync(LocalWobPlanItem syncPlanItem)
        {
            // Without a WobID there is no owning wob to update in memory, and only the database
            // row is written. An owner that MemStore does not hold is also skipped.
            WorkObject memWob = syncPlanItem.WobID.HasValue
                ? AppCore.MemStore.GetById(syncPlanItem.WobID.Value)
                : null;

            LocalWobPlanItem dbResult = DB.Find<LocalWobPlanItem>(findPlanItem => findPlanItem.CloudID == syncPlanItem.CloudID);
            if (dbResult == null)
            {
                syncPlanItem.LocalVersion = 0;
                syncPlanItem.LocalVersionSynced = 0;
                syncPlanItem.LocalVersionConflicted = 0;
                DB.Insert(syncPlanItem);
                if (memWob != null)
                {
                    memWob.UpdatePlanItemFromCloudSync(syncPlanItem, true);
                }
            }
            else
            {
                syncPlanItem.ID = dbResult.ID;
                syncPlanItem.LocalVersion = dbResult.LocalVersion;
                syncPlanItem.LocalVersionSynced = dbResult.LocalVersionSynced;
                syncPlanItem.LocalVersionConflicted = dbResult.LocalVersionConflicted;
                DB.Update(syncPlanItem);
                memWob?.UpdatePlanItemFromCloudSync(syncPlanItem, false);
            }
        }

        internal void UpdateFromCloudSync(LocalWobClip syncClip)
        {
            // Same pattern as the plan item overload: the row is matched by CloudID, counters are
            // zeroed on insert and kept on update, and the owning wob in memory is refreshed only
            // if MemStore holds it.
            WorkObject memWob = syncClip.WobID.HasValue
                ? AppCore.MemStore.GetById(syncClip.WobID.Value)
                : null;

            LocalWobClip dbResult = DB.Find<LocalWobClip>(findClip => findClip.CloudID == syncClip.CloudID);
            if (dbResult == null)
            {
                syncClip.LocalVersion = 0;
                syncClip.LocalVersionSynced = 0;
                syncClip.LocalVersionConflicted = 0;
                DB.Insert(syncClip);
                if (memWob != null)
                {
                    memWob.UpdateClipFromCloudSync(syncClip, true);
                }
            }
            else
            {
                syncClip.ID = dbResult.ID;
                syncClip.LocalVersion = dbResult.LocalVersion;
                syncClip.LocalVersionSynced = dbResult.LocalVersionSynced;
                syncClip.LocalVersionConflicted = dbResult.LocalVersionConflicted;
                DB.Update(syncClip);
                memWob?.UpdateClipFromCloudSync(syncClip, false);
            }
        }

        /// <summary>
        /// Child rows may hold a wob's cloud ID in a Missing… column instead of its local ID. Each
        /// call resolves the ones whose wob now exists locally and clears the column. Unresolved
        /// cloud IDs are returned once each, but logged once per reference.
        /// </summary>
        internal List<string> ProcessMissingWobCloudIDs()
        {
            List<string> missingWobCloudIDs = new List<string>();

            foreach (LocalWobRelation dbRelation in DB.Table<LocalWobRelation>().Where(
                findRel => findRel.MissingSourceWobCloudID != null ||
                findRel.MissingTargetWobCloudID != null))
            {
                // Source and target are resolved separately, so a relation can save a resolved
                // source while its target stays missing. Example: source "a" known and target "b"
                // unknown writes the source ID, clears MissingSourceWobCloudID and returns ["b"].
                if (dbRelation.MissingSourceWobCloudID != null)
                {
                    if (GetLocalWobID(dbRelation.MissingSourceWobCloudID) is long val)
                    {
                        dbRelation.SourceWobID = val;
                        dbRelation.MissingSourceWobCloudID = null;
                        DB.Update(dbRelation);
                    }
                    else
                    {
                        if (!missingWobCloudIDs.Contains(dbRelation.MissingSourceWobCloudID))
                        {
                            missingWobCloudIDs.Add(dbRelation.MissingSourceWobCloudID);
                        }
                        Logger.Error("Local database missing SourceWobCloudID " + dbRelation.MissingSourceWobCloudID +
                            " for relation " + dbRelation.ID + "/" + dbRelation.CloudID);
                    }
                }

                if (dbRelation.MissingTargetWobCloudID != null)
                {
                    if (GetLocalWobID(dbRelation.MissingTargetWobCloudID) is long val)
                    {
                        dbRelation.TargetWobID = val;
                        dbRelation.MissingTargetWobCloudID = null;
                        DB.Update(dbRelation);
                    }
                    else
                    {
                        if (!missingWobCloudIDs.Contains(dbRelation.MissingTargetWobCloudID))
                        {
                            missingWobCloudIDs.Add(dbRelation.MissingTargetWobCloudID);
                        }
                        Logger.Error("Local database missing TargetWobCloudID " + dbRelation.MissingTargetWobCloudID +
                            " for relation " + dbRelation.ID + "/" + dbRelation.CloudID);
                    }
                }
            }

            // Plan items and clips have a single owner, so one check each; the Contains test keeps
            // a cloud ID listed once even when several rows reference it.
            foreach (LocalWobPlanItem dbPlanItem in DB.Table<LocalWobPlanItem>().Where(
                findPlanItem => findPlanItem.MissingWobCloudID != null))
            {
                if (GetLocalWobID(dbPlanItem.MissingWobCloudID) is long val)
                {
                    dbPlanItem.WobID = val;
                    dbPlanItem.MissingWobCloudID = null;
                    DB.Update(dbPlanItem);
                }
                else
                {
                    if (!missingWobCloudIDs.Contains(dbPlanItem.MissingWobCloudID))
                    {
                        missingWobCloudIDs.Add(dbPlanItem.MissingWobCloudID);
                    }
                    Logger.Error("Local database missing WobCloudID " + dbPlanItem.MissingWobCloudID +
                        " for WobPlanItem " + dbPlanItem.ID + "/" + dbPlanItem.CloudID);
                }
            }
            foreach (LocalWobClip dbClip in DB.Table<LocalWobClip>().Where(
                findClip => findClip.MissingWobCloudID != null))
            {
                if (GetLocalWobID(dbClip.MissingWobCloudID) is long val)
                {
                    dbClip.WobID = val;
                    dbClip.MissingWobCloudID = null;
                    DB.Update(dbClip);
                }
                else
                {
                    if (!missingWobCloudIDs.Contains(dbClip.MissingWobCloudID))
                    {
                        missingWobCloudIDs.Add(dbClip.MissingWobCloudID);
                    }
                    Logger.Error("Local database missing WobCloudID " + dbClip.MissingWobCloudID +
                        " for WobClip " + dbClip.ID + "/" + dbClip.CloudID);
                }
            }
            return missingWobCloudIDs;
        }

        /// <summary>
        /// Each row is rewritten from a new object that sets only ID, Created, ClientID and the
        /// completion fields. Update writes every mapped column, so the stored Nodes, Relations,
        /// Clips and Episodes take the new object's default values. An ID with no stored row
        /// matches nothing and is not inserted.
        /// </summary>
        internal void SetRetrievedChangesets(List<CloudChangeset> retrievedCloudChangesets, DateTime retrievedTime)
        {
            foreach (CloudChangeset cloudChangeset in retrievedCloudChangesets)
            {
                DB.Update(new LocalCloudChangeset()
                {
                    ID = cloudChangeset.ID,
                    Created = cloudChangeset.Cr,
                    ClientID = cloudChangeset.CID,
                    SyncCompleted = true,
                    SyncCompletionTime = retrievedTime,
                });
            }
        }

        /// <summary>
        /// Uses the same predicates as the four Get…PendingSync methods and stops at the first
        /// table with a match. Example: LocalVersion 2, Synced 1, Conflicted 0 is pending; the same
        /// row with Conflicted 2 is not. Only the wob check leaves out the root.
        /// </summary>
        internal bool CheckForDataPendingSync()
        {
            if (DB.Table<LocalWob>().Count(
                n => n.LocalVersion > n.LocalVersionSynced &&
                n.LocalVersionConflicted == 0 &&
                n.ID != RootWobID) > 0)
            {
                return true;
            }
            if (DB.Table<LocalWobRelation>().Count(
                r => r.LocalVersion > r.LocalVersionSynced &&
                r.LocalVersionConflicted == 0) > 0)
            {
                return true;
            }
            if (DB.Table<LocalWobPlanItem>().Count(
                e => e.LocalVersion > e.LocalVersionSynced &&
                e.LocalVersionConflicted == 0) > 0)
            {
                return true;
            }
            if (DB.Table<LocalWobClip>().Count(
                c => c.LocalVersion > c.LocalVersionSynced &&
                c.LocalVersionConflicted == 0) > 0)
            {
                return true;
            }
            return false;
        }

        // Avoid sending Nodes to cloud which reference other Nodes which need to be created.
        internal List<LocalWob> GetWobsPendingSync()
        {
            // Sorted by Updated, oldest first. The root wob is never returned.
            return DB.Table<LocalWob>()
                .Where(n => n.LocalVersion > n.LocalVersionSynced &&
                    n.LocalVersionConflicted == 0 &&
                    n.ID != RootWobID)
                .OrderBy(n => n.Updated)
                .ToList();
        }

        internal List<LocalWobRelation> GetRelationsPendingSync()
        {
            return DB.Table<LocalWobRelation>()
                .Where(r => r.LocalVersion > r.LocalVersionSynced &&
                    r.LocalVersionConflicted == 0)
                .ToList();
        }

        internal List<LocalWobPlanItem> GetPlanItemsPendingSync()
        {
            return DB.Table<LocalWobPlanItem>()
                .Where(e => e.LocalVersion > e.LocalVersionSynced &&
                    e.LocalVersionConflicted == 0)
                .ToList();
        }

        internal List<LocalWobClip> GetClipsPendingSync()
        {
            return DB.Table<LocalWobClip>()
                .Where(c => c.LocalVersion > c.LocalVersionSynced &&
                    c.LocalVersionConflicted == 0)
                .ToList();
        }


        /// <summary>
        /// Records the cloud ID given on first upload and marks the current LocalVersion as synced,
        /// so the row leaves the pending queries until the next save raises LocalVersion again.
        /// </summary>
        internal void SetWobSyncCreated(long localID, string cloudID)
        {
            LocalWob dbCopy = DB.Get<LocalWob>(localID);
            dbCopy.CloudID = cloudID;
            dbCopy.LocalVersionSynced = dbCopy.LocalVersion;
            DB.Update(dbCopy);
        }
        /// <summary>
        /// Stores the cloud record version and marks the current LocalVersion as synced.
        /// </summary>
        internal void SetWobSyncUpdated(long localID, int recordVersion)
        {
            LocalWob dbCopy = DB.Get<LocalWob>(localID);
            dbCopy.CloudVersion = recordVersion;
            dbCopy.LocalVersionSynced = dbCopy.LocalVersion;
            DB.Update(dbCopy);
        }
        /// <summary>
        /// Setting LocalVersionConflicted to the current version makes it nonzero for any row that
        /// has been saved at least once, which removes the row from every pending query. SaveWob
        /// and UpdateFromCloudSync carry it forward unchanged.
        /// </summary>
        internal void SetWobSyncConflicted(long localID)
        {
            LocalWob dbCopy = DB.Get<LocalWob>(localID);
            dbCopy.LocalVersionConflicted = dbCopy.LocalVersion;
            DB.Update(dbCopy);
        }


        /// <summary>
        /// Relation counterpart of the wob methods above, with the same counter updates on
        /// LocalWobRelation rows.
        /// </summary>
        internal void SetRelationSyncCreated(long localID, string cloudID)
        {
            LocalWobRelation dbCopy = DB.Get<LocalWobRelation>(localID);
            dbCopy.CloudID = cloudID;
            dbCopy.LocalVersionSynced = dbCopy.LocalVersion;
            DB.Update(dbCopy);
        }
        internal void SetRelationSyncUpdated(long localID, int recordVersion)
        {
            LocalWobRelation dbCopy = DB.Get<LocalWobRelation>(localID);
            dbCopy.CloudVersion = recordVersion;
            dbCopy.LocalVersionSynced = dbCopy.LocalVersion;
            DB.Update(dbCopy);
        }
        internal void SetRelationSyncConflicted(long localID)
        {
            LocalWobRelation dbCopy = DB.Get<LocalWobRelation>(localID);
            dbCopy.LocalVersionConflicted = dbCopy.LocalVersion;
            DB.Update(dbCopy);
        }


        /// <summary>
        /// Plan item counterpart of the wob methods: created, updated and conflicted move the same
        /// counters on LocalWobPlanItem rows.
        /// </summary>
        internal void SetPlanItemSyncCreated(long localID, string cloudID)
        {
            LocalWobPlanItem dbCopy = DB.Get<LocalWobPlanItem>(localID);
            dbCopy.CloudID = cloudID;
            dbCopy.LocalVersionSynced = dbCopy.LocalVersion;
            DB.Update(dbCopy);
        }
        internal void SetPlanItemSyncUpdated(long localID, int recordVersion)
        {
            LocalWobPlanItem dbCopy = DB.Get<LocalWobPlanItem>(localID);
            dbCopy.CloudVersion = recordVersion;
            dbCopy.LocalVersionSynced = dbCopy.LocalVersion;
            DB.Update(dbCopy);
        }
        internal void SetPlanItemSyncConflicted(long localID)
        {
            LocalWobPlanItem dbCopy = DB.Get<LocalWobPlanItem>(localID);
            dbCopy.LocalVersionConflicted = dbCopy.LocalVersion;
            DB.Update(dbCopy);
        }


        /// <summary>
        /// Clip counterpart of the wob methods; Get requires the clip row with this local ID to
        /// exist, as in the other Set…Sync methods.
        /// </summary>
        internal void SetClipSyncCreated(long localID, string cloudID)
        {
            LocalWobClip dbCopy = DB.Get<LocalWobClip>(localID);
            dbCopy.CloudID = cloudID;
            dbCopy.LocalVersionSynced = dbCopy.LocalVersion;
            DB.Update(dbCopy);
        }
        internal void SetClipSyncUpdated(long localID, int recordVersion)
        {
            LocalWobClip dbCopy = DB.Get<LocalWobClip>(localID);
            dbCopy.CloudVersion = recordVersion;
            dbCopy.LocalVersionSynced = dbCopy.LocalVersion;
            DB.Update(dbCopy);
        }
        internal void SetClipSyncConflicted(long localID)
        {
            LocalWobClip dbCopy = DB.Get<LocalWobClip>(localID);
            dbCopy.LocalVersionConflicted = dbCopy.LocalVersion;
            DB.Update(dbCopy);
        }


        #endregion
    }
}
