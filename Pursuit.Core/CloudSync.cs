/*
 * Keeps the device's local store and the cloud account in step by running a pull-then-push loop
 * until a pass reports no further work. SynchronizeAsync loads the account and client IDs, lists
 * changesets in the cloud, and lets the local store narrow them. It downloads their records in
 * runs of consecutive changeset IDs, merging each record locally, then fetches wobs that merged
 * records referenced but could not find. Finally it sends locally pending records under a token
 * changeset. The ToCloudDBSchema and ToLocalDBSchema overloads convert records in each direction;
 * the local-bound ones resolve cloud wob IDs through LocalStore, so they depend on
 * SynchronizeAsync having set that field first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Pursuit.Cloud;
using Pursuit.Cloud.DynamoDBSchema;
using System.Net.NetworkInformation;
using Pursuit.Core.LocalDBSchema;

namespace Pursuit.Core
{
    /// <summary>
    /// Abstract sync layer whose account, client and identity values (AccountID, ClientID,
    /// IdentityID) come from the CloudLinkAbstract base, not from fields declared here.
    /// </summary>
    public abstract class CloudSync : CloudLinkAbstract
    {
        /// <summary>
        /// Assigned at the start of each SynchronizeAsync run and null before the first one, so the
        /// ToLocalDBSchema overloads that call GetLocalWobID on it only work while a sync is under
        /// way.
        /// </summary>
        private DeviceStore LocalStore;
        /// <summary>
        /// Recreated on every SynchronizeAsync run around the app's current cloud link, so each run
        /// queries through a fresh wrapper.
        /// </summary>
        private CloudStore CloudStore;

        #region Control flows

        /// <summary>
        /// Reads the stored account and client IDs from the device store and copies them into the
        /// base class, so later checks such as the ClientID test in SynchronizeAsync see the
        /// persisted values.
        /// </summary>
        public void GetAccountClientID()
        {
            long accountID;
            int clientID;
            AppCore.DeviceStore.GetAccountClientID(out accountID, out clientID);
            base.AccountID = accountID;
            base.ClientID = clientID;
        }

        /// <summary>
        /// Persists the pair first and only then updates the base properties, so the in-memory
        /// values match what the device store holds.
        /// </summary>
        public void SetAccountClientID(long accountID, int clientID)
        {
            AppCore.DeviceStore.SetAccountClientID(accountID, clientID);
            base.AccountID = accountID;
            base.ClientID = clientID;
        }

        /// <summary>
        /// Passes straight through to the device store's record of the last changeset time; nothing
        /// here caches it.
        /// </summary>
        public DateTime GetLastChangesetTimestamp()
        {
            return AppCore.DeviceStore.GetLastChangesetTimestamp();
        }

        /// <summary>
        /// Throws before touching either store if no client ID is stored or the cloud link has no
        /// identity. Each pass pulls, resolves missing wobs and pushes, and the do-while repeats
        /// only while the pass ends with changes set to true.
        /// </summary>
        public async Task SynchronizeAsync()
        {
            // Note: synchronization is not transactional.  the sync on the device may abort, or long term suspended
            // by the OS before finishing.  this method call is idempotent insofar as its starting point is the 
            // state of any prior run, and will pick up where it left off, eventually converging with the state of the 
            // cloud.

            GetAccountClientID();
            // Zero is treated as no client; the push step further down needs a real client ID to
            // find or create the token changeset.
            if (ClientID == 0)
                throw new Exception("Client not set up with a Cloud Account");

            // this isn't supposed to happen, but if in some way we lost the identity, or aren't logged in, we can't
            // sync with the cloud until we are.
            if (this.IdentityID == null)
                throw new Exception("Cloud link not logged in");

            // Both stores are set before any conversion helper runs, because the ToLocalDBSchema
            // calls inside the retrieval callbacks read LocalStore.
            LocalStore = AppCore.DeviceStore;
            CloudStore = new CloudStore(AppCore.CloudLink);

            Logger.Trace("Beginning synchronization loop");

            List<CloudChangeset> changesets;
            // Decides whether the do-while runs another pass; each step below can set it, and the
            // push step can also clear it.
            bool changes;
            do
            {
                // Reset at the top so a pass that finds nothing to pull, resolve or push ends the
                // loop.
                changes = false;

                // Check the cloud for the changesets we want
                Logger.Trace("Checking cloud account for recent change sets");
                // Lists recent changesets recorded in the cloud account; only their descriptors
                // and per-kind counts are used here, the records themselves come later.
                changesets = await CloudStore.RetrieveRecentChangesetsAsync();
                Logger.Trace($"{changesets.Count} recent cloud changesets found");

                // The local store's result replaces the cloud list, so only the changesets it
                // returns are retrieved and later marked as retrieved.
                changesets = LocalStore.IdentifyChangesetsToRetrieve(changesets);
                Logger.Trace($"{changesets.Count} total changesets pending retieval.");

                //
                //
                // Retrieve any changesets and merge changes
                //
                //
                int retrievedWobs;
                int retrievedRelations;
                int retrievedPlanItems;
                int retrievedClips;
                // Skipped when nothing is pending; changes then stays false unless the missing-wob
                // or push steps set it.
                if (changesets.Count > 0)
                {
                    // sort changesets by ID, so that we can process them in order.
                    changesets.Sort(
                        delegate (CloudChangeset cs1, CloudChangeset cs2)
                        {
                            // Ascending ID order is required by the run detection below, which
                            // only joins a changeset to the previous one when its ID is exactly
                            // one higher.
                            return cs1.ID.CompareTo(cs2.ID);
                        });

                    // iterate over them, aggregating the ones in ascending order and we retrieve those in batches 'by range'
                    int i = 0;
                    // Each outer iteration handles one run of consecutive IDs. Example: IDs 5, 6,
                    // 7, 10 give a run from 5 to 7 and then a run of just 10.
                    while (i < changesets.Count)
                    {
                        // rangeMinCsN is the run's first ID; rangeMaxCsN stays 0 for a
                        // one-changeset run and is only set once a successor joins.
                        long rangeMinCsN = changesets[i].ID;
                        long rangeMaxCsN = 0;

                        // Per-run totals of wob (Nd), relation (Re), plan item (Ep) and clip (Cl)
                        // counts, used only to skip cloud queries for record kinds the run does
                        // not contain.
                        int csWobs = changesets[i].Nd;
                        int csRelations = changesets[i].Re;
                        int csPlanItems = changesets[i].Ep;
                        int csClips = changesets[i].Cl;

                        // loop to aggregate changesets only if this range is sequential.
                        while (i + 1 < changesets.Count && changesets[i + 1].ID == changesets[i].ID + 1)
                        {
                            // Advancing i here leaves it on the last changeset of the run; the
                            // increment after marking then moves it to the next run's start.
                            i++;
                            // Tracing 5, 6, 7: the minimum is 5, the maximum becomes 6 and then 7,
                            // and each count ends as the sum over the three changesets.
                            rangeMaxCsN = changesets[i].ID;

                            csWobs += changesets[i].Nd;
                            csRelations += changesets[i].Re;
                            csPlanItems += changesets[i].Ep;
                            csClips += changesets[i].Cl;
                        }

                        // Wobs are fetched before relations, plan items and clips, so those later
                        // records can resolve wobs delivered in the same run when they are
                        // converted.
                        if (csWobs > 0)
                        {
                            // Records in the ID range arrive through the callback and are
                            // converted and merged one at a time; the awaited value is the number
                            // retrieved. For a one-changeset run the maximum passed is 0.
                            retrievedWobs = await CloudStore.RetrieveWobsAsync(
                                rangeMinCsN, rangeMaxCsN,
                                delegate (CloudWob retrievedWob)
                                {
                                    LocalStore.UpdateFromCloudSync(ToLocalDBSchema(retrievedWob));
                                }
                            );
                            Logger.Info($"Retrieved changed Wobs - {retrievedWobs}");
                        }

                        if (csRelations > 0)
                        {
                            retrievedRelations = await CloudStore.RetrieveRelationsAsync(
                                rangeMinCsN, rangeMaxCsN,
                                delegate (CloudWobRelation retrievedRelation)
                                {
                                    // Relation conversion looks up local wob IDs, so a relation
                                    // whose wobs are not yet local is stored carrying the
                                    // unresolved cloud ID instead.
                                    LocalStore.UpdateFromCloudSync(ToLocalDBSchema(retrievedRelation));
                                }
                            );
                            Logger.Info("Retrieved changed Relations - " + retrievedRelations);
                        }

                        if (csPlanItems > 0)
                        {
                            retrievedPlanItems = await CloudStore.RetrievePlanItemsAsync(
                                rangeMinCsN, rangeMaxCsN,
                                delegate (CloudWobPlan retrievedPlanItem)
                                {
                                    LocalStore.UpdateFromCloudSync(ToLocalDBSchema(retrievedPlanItem));
                                }
                            );
                            Logger.Info("Retrieved changed PlanItems - " + retrievedPlanItems);
                        }

                        if (csClips > 0)
                        {
                            retrievedClips = await CloudStore.RetrieveClipsAsync(
                                rangeMinCsN, rangeMaxCsN,
                                delegate (CloudWobClip retrievedClip)
                                {
                                    LocalStore.UpdateFromCloudSync(ToLocalDBSchema(retrievedClip));
                                }
                            );
                            Logger.Info("Retrieved changed Clips - " + retrievedClips);
                        }

                        // Mark the set of changesets in this range as having been retrieved
                        LocalStore.SetRetrievedChangesets(
                            (rangeMaxCsN > 0) ? 
                                changesets.FindAll(
                                    delegate (CloudChangeset cs) 
                                    { 
                                        // For a multi-changeset run, every changeset whose ID lies
                                        // between the minimum and maximum inclusive is marked
                                        // retrieved with the corrected current UTC time.
                                        return cs.ID >= rangeMinCsN && cs.ID <= rangeMaxCsN; 
                                    })
                                : changesets.FindAll(
                                    delegate (CloudChangeset cs)
                                    {
                                        // For a one-changeset run the maximum is still 0, so the
                                        // range test would match nothing; only the changeset equal
                                        // to the minimum is marked.
                                        return cs.ID == rangeMinCsN;
                                    }),
                            CorrectedUtcNow);

                        // Moves past the run's last changeset to the start of the next run, ending
                        // the outer loop after the final run.
                        i++;

                        csWobs = 0;
                        csRelations = 0;
                        csPlanItems = 0;
                    }
                    changes = true; // signal done with change processing loop to begin a new one
                }
                else
                {
                    Logger.Trace("No changes pending sync");
                }

                //
                // Process incomplete retrievals, these are refs that did not exist to map at the time of a merge.
                // This usually manifests as relation records targeting a wob by its cloud ID that wasn't previously
                // synced.  Happens sometimes due to sync order.
                //
                Logger.Trace("Processing MissingWobCloudIDs");
                // An empty list skips the fetch below and leaves changes as it was.
                List<string> wobCloudIDs = LocalStore.ProcessMissingWobCloudIDs();
                int retrievedMissingWobs = 0;
                if (wobCloudIDs.Count > 0)
                {
                    Logger.Trace("Attempting to retrieve " + wobCloudIDs.Count + " MissingWobCloudIDs");
                    // This overload fetches by explicit cloud IDs rather than by changeset range,
                    // merging each wob through the same conversion as range retrieval.
                    retrievedMissingWobs = await CloudStore.RetrieveWobsAsync(
                        wobCloudIDs,
                        delegate (CloudWob retrievedWob)
                        {
                            LocalStore.UpdateFromCloudSync(ToLocalDBSchema(retrievedWob));
                        }
                    );
                    Logger.Trace("Retrieved " + retrievedMissingWobs + " missing Wobs");

                    // For testing, check re-run ProcessMissingWobCloudIDs that all those missing were indeed resolved.
                    wobCloudIDs = LocalStore.ProcessMissingWobCloudIDs();
                    Logger.Trace("Still missing " + wobCloudIDs.Count + " MissingWobCloudIDs.");

                    // Only a fetch that returned wobs forces another pass; IDs that stay missing
                    // afterwards do not by themselves keep the loop running.
                    if (retrievedMissingWobs > 0)
                        changes = true;
                }

                //
                // Check for and merge local changes into the cloud independent of changeset retrieval.
                //
                Logger.Trace("Checking for local changes");
                // Runs on every pass whether or not anything was pulled, so local edits are sent
                // even when the cloud had nothing new.
                if (LocalStore.CheckForDataPendingSync())
                {
                    // We have changes to send to the cloud
                    List<CloudWob> changedWobs = ToCloudDBSchema(LocalStore.GetWobsPendingSync());
                    List<CloudWobRelation> changedRelations = ToCloudDBSchema(LocalStore.GetRelationsPendingSync());
                    List<CloudWobPlan> changedPlanItems = ToCloudDBSchema(LocalStore.GetPlanItemsPendingSync());
                    List<CloudWobClip> changedClips = ToCloudDBSchema(LocalStore.GetClipsPendingSync());

                    Logger.Info("Sending " + changedWobs.Count + " Wobs, " + changedRelations.Count + " Relations, " + changedPlanItems.Count + " PlanItems, and " + changedClips.Count + " Clips changes");

                    //
                    // Changeset tokens are returned both save records to sent to the cloud and records retrieved from it.
                    // As such we decouple the process of generation of local 'pending' tokens from the cloud portion of
                    // the sync, and merge them in at the end.  We'll do our best to only have one pending, but it isnt
                    // guaranteed due to async flows.
                    //
                    CloudChangeset changeset = LocalStore.GetPendingTokenChangeset(ClientID);
                    // The cloud is asked for a new changeset ID only when no pending token exists;
                    // that ID seeds a token changeset created locally, otherwise the pending one
                    // is reused.
                    if (changeset == null)
                    {
                        long tokenChangesetID = await CloudStore.RetrieveTokenChangesetIDAsync();
                        changeset = LocalStore.CreateTokenChangeset(ClientID, tokenChangesetID);
                    }
                    // The finally saves the token changeset with whatever state SendChangesAsync
                    // left on it, even if sending throws; the exception still leaves
                    // SynchronizeAsync afterwards.
                    try
                    {
                        // Send the changes, queuing callbacks that update the local objects and their sync state correspondingly.
                        await CloudStore.SendChangesAsync(
                            changeset, changedWobs, changedRelations, changedPlanItems, changedClips,
                            delegate (object o)
                            {
                                // First callback stores the cloud-assigned ID against the local
                                // row named by LocalID, chosen by the object's concrete type;
                                // objects of other types are ignored.
                                if (o is CloudWob)
                                {
                                    CloudWob cw = (CloudWob)o;
                                    LocalStore.SetWobSyncCreated(cw.LocalID, cw.ID);
                                }
                                else if (o is CloudWobRelation)
                                {
                                    CloudWobRelation cwr = (CloudWobRelation)o;
                                    LocalStore.SetRelationSyncCreated(cwr.LocalID, cwr.ID);
                                }
                                else if (o is CloudWobPlan)
                                {
                                    CloudWobPlan cwp = (CloudWobPlan)o;
                                    LocalStore.SetPlanItemSyncCreated(cwp.LocalID, cwp.ID);
                                }
                                else if (o is CloudWobClip)
                                {
                                    CloudWobClip cwc = (CloudWobClip)o;
                                    LocalStore.SetClipSyncCreated(cwc.LocalID, cwc.ID);
                                }
                            },
                            delegate (object o)  // onUpdated
                            {
                                if (o is CloudWob)
                                {
                                    CloudWob cw = (CloudWob)o;
                                    // Second callback stores the returned cloud version; Ver must
                                    // hold a value here, since Value on an empty nullable throws.
                                    LocalStore.SetWobSyncUpdated(cw.LocalID, (int)cw.Ver.Value);
                                }
                                else if (o is CloudWobRelation)
                                {
                                    CloudWobRelation cwr = (CloudWobRelation)o;
                                    LocalStore.SetRelationSyncUpdated(cwr.LocalID, (int)cwr.Ver.Value);
                                }
                                else if (o is CloudWobPlan)
                                {
                                    CloudWobPlan cwp = (CloudWobPlan)o;
                                    LocalStore.SetPlanItemSyncUpdated(cwp.LocalID, (int)cwp.Ver.Value);
                                }
                                else if (o is CloudWobClip)
                                {
                                    CloudWobClip cwc = (CloudWobClip)o;
                                    LocalStore.SetClipSyncUpdated(cwc.LocalID, (int)cwc.Ver.Value);
                                }
                            },
                            delegate (object o)
                            {
                                // Third callback only flags the local row as conflicted by
                                // LocalID; no cloud ID or version is written.
                                if (o is CloudWob)
                                {
                                    CloudWob cw = (CloudWob)o;
                                    LocalStore.SetWobSyncConflicted(cw.LocalID);
                                }
                                else if (o is CloudWobRelation)
                                {
                                    CloudWobRelation cwr = (CloudWobRelation)o;
                                    LocalStore.SetRelationSyncConflicted(cwr.LocalID);
                                }
                                else if (o is CloudWobPlan)
                                {
                                    CloudWobPlan cwp = (CloudWobPlan)o;
                                    LocalStore.SetPlanItemSyncConflicted(cwp.LocalID);
                                }
                                else if (o is CloudWobClip)
                                {
                                    CloudWobClip cwc = (CloudWobClip)o;
                                    LocalStore.SetClipSyncConflicted(cwc.LocalID);
                                }
                            }
                        );
                    }
                    finally
                    {
                        // note this isn't transactional, so we let this finish to mark our changes as sent then just pick up
                        // from the same state the next time we're called, if we arent's already done that.
                        LocalStore.UpdateTokenChangeset(changeset);
                    }
                    
                    Logger.Trace("Local changes synced");
                    // This assignment replaces any true set earlier in the pass, so after a push
                    // the loop continues only if the token changeset still counts records of some
                    // kind.
                    changes = changeset.Nd > 0 || changeset.Re > 0 || changeset.Ep > 0 || changeset.Cl > 0; // records that can't be sent yet wait for the next sync
                }
                else
                {
                    Logger.Trace("No local changes pending sync");
                }
            } while (changes);

            Logger.Trace("Ending synchronization loop");
        }

        /// <summary>
        /// Maps a local wob ID to its cloud ID through the device store.
        /// </summary>
        public string GetCloudWobID(long localWobID)
        {
            return AppCore.DeviceStore.GetCloudWobID(localWobID);
        }

        #endregion

        #region Convert

        /// <summary>
        /// Copies each local wob field by field into the cloud's short-named schema, keeping the
        /// local row ID in LocalID for the send callbacks; an empty input gives an empty list.
        /// </summary>
        private List<CloudWob> ToCloudDBSchema(List<LocalWob> localWobs)
        {
            List<CloudWob> cloudWobs = new List<CloudWob>();
            foreach (LocalWob localWob in localWobs)
            {
                cloudWobs.Add(new CloudWob
                {
                    LocalID = localWob.ID,
                    ID = localWob.CloudID,
                    Ty = localWob.TypeID,
                    St = localWob.StickerID,
                    SUp = localWob.StatusChangedDate,
                    Ac = localWob.IsActionable,
                    Df = localWob.IsDeferred,
                    Dn = localWob.IsDone,
                    Im = localWob.IsImportant,
                    Hi = localWob.IsHighlighted,
                    CTi = localWob.Title,
                    CHi = localWob.CanvasHighlights,
                    Cr = localWob.Created,
                    Up = localWob.Updated,
                    Sta = localWob.StateID,
                    Ver = localWob.CloudVersion
                });
            }
            return cloudWobs;
        }

        /// <summary>
        /// Source and target wobs go out as local IDs in LocalSourceNodeID and LocalTargetNodeID;
        /// the cloud-keyed SNd and TNd read on retrieval are not set here.
        /// </summary>
        private List<CloudWobRelation> ToCloudDBSchema(List<LocalWobRelation> localRelations)
        {
            List<CloudWobRelation> cloudRelations = new List<CloudWobRelation>();
            foreach (LocalWobRelation localRelation in localRelations)
            {
                cloudRelations.Add(new CloudWobRelation
                {
                    LocalID = localRelation.ID,
                    ID = localRelation.CloudID,
                    Ty = localRelation.TypeID,
                    LocalSourceNodeID = localRelation.SourceWobID,
                    LocalTargetNodeID = localRelation.TargetWobID,
                    Pos = localRelation.PositionInTarget,
                    Cr = localRelation.Created,
                    Up = localRelation.Updated,
                    Sta = localRelation.StateID,
                    Ver = localRelation.CloudVersion,
                });
            }
            return cloudRelations;
        }

        /// <summary>
        /// The owning wob goes out as a local ID in LocalNodeID; the Nd field read on retrieval is
        /// not set here.
        /// </summary>
        private List<CloudWobPlan> ToCloudDBSchema(List<LocalWobPlanItem> localPlanItems)
        {
            List<CloudWobPlan> cloudPlanItems = new List<CloudWobPlan>();
            foreach (LocalWobPlanItem localPlanItem in localPlanItems)
            {
                cloudPlanItems.Add(new CloudWobPlan
                {
                    LocalID = localPlanItem.ID,
                    ID = localPlanItem.CloudID,
                    Ty = localPlanItem.TypeID,
                    LocalNodeID = localPlanItem.WobID,
                    Dn = localPlanItem.IsDone,
                    WD = localPlanItem.Date,
                    Tm = localPlanItem.TimeHHMM,
                    Mn = localPlanItem.Duration,
                    Cr = localPlanItem.Created,
                    Up = localPlanItem.Updated,
                    Sta = localPlanItem.StateID,
                    Ver = localPlanItem.CloudVersion,
                });
            }
            return cloudPlanItems;
        }

        /// <summary>
        /// Same pattern for clips: the owning wob is sent as a local ID in LocalNodeID alongside
        /// content, timestamps, state and version.
        /// </summary>
        private List<CloudWobClip> ToCloudDBSchema(List<LocalWobClip> localClips)
        {
            List<CloudWobClip> cloudClips = new List<CloudWobClip>();
            foreach (LocalWobClip localClip in localClips)
            {
                cloudClips.Add(new CloudWobClip
                {
                    LocalID = localClip.ID,
                    ID = localClip.CloudID,
                    LocalNodeID = localClip.WobID,
                    Con = localClip.Content,
                    Cr = localClip.Created,
                    Up = localClip.Updated,
                    Sta = localClip.StateID,
                    Ver = localClip.CloudVersion
                });
            }
            return cloudClips;
        }

        /// <summary>
        /// Builds a local wob keyed only by CloudID with no local ID set; a missing cloud version
        /// becomes 0.
        /// </summary>
        private LocalWob ToLocalDBSchema(CloudWob cloudWob)
        {
            return new LocalWob()
            {
                CloudID = cloudWob.ID,
                TypeID = cloudWob.Ty,
                StickerID = cloudWob.St,
                StatusChangedDate = cloudWob.SUp,
                IsActionable = cloudWob.Ac,
                IsDeferred = cloudWob.Df,
                IsDone = cloudWob.Dn,
                IsImportant = cloudWob.Im,
                IsHighlighted = cloudWob.Hi,
                Title = cloudWob.CTi,
                CanvasHighlights = cloudWob.CHi,
                Created = cloudWob.Cr,
                Updated = cloudWob.Up,
                StateID = cloudWob.Sta,
                CloudVersion = cloudWob.Ver ?? 0
            };
        }

        /// <summary>
        /// Reads LocalStore for wob lookups, so it is only usable while SynchronizeAsync has
        /// assigned that field.
        /// </summary>
        private LocalWobRelation ToLocalDBSchema(CloudWobRelation cloudRel)
        {
            LocalWobRelation result = new LocalWobRelation
            {
                CloudID = cloudRel.ID,
                TypeID = cloudRel.Ty,
                PositionInTarget = cloudRel.Pos,
                Created = cloudRel.Cr,
                Updated = cloudRel.Up,
                StateID = cloudRel.Sta,
                CloudVersion = cloudRel.Ver ?? 0,
            };

            // An unknown source wob leaves SourceWobID at its default and keeps the cloud ID in
            // MissingSourceWobCloudID, so the link can be resolved once that wob is local.
            long? localWobID = LocalStore.GetLocalWobID(cloudRel.SNd);
            if (localWobID != null)
                result.SourceWobID = localWobID.Value;
            else
                result.MissingSourceWobCloudID = cloudRel.SNd;

            // null means do not update, 0 means clear (but we dont clear it)
            if (cloudRel.TNd == null)
                result.TargetWobID = null;
            else if (cloudRel.TNd == "0")
                result.TargetWobID = 0;
            else
            {
                // Any other value is a cloud wob ID: a known one becomes its local ID, an unknown
                // one leaves TargetWobID unset and is kept in MissingTargetWobCloudID.
                localWobID = LocalStore.GetLocalWobID(cloudRel.TNd);
                if (localWobID != null)
                {
                    result.TargetWobID = localWobID;
                }
                else
                {
                    result.MissingTargetWobCloudID = cloudRel.TNd;
                }
            }

            return result;
        }

        private LocalWobPlanItem ToLocalDBSchema(CloudWobPlan cloudPlanItem)
        { 
            LocalWobPlanItem result = new LocalWobPlanItem
            {
                CloudID = cloudPlanItem.ID,
                TypeID = cloudPlanItem.Ty,
                IsDone = cloudPlanItem.Dn,
                Date = cloudPlanItem.WD,
                TimeHHMM = cloudPlanItem.Tm,
                Duration = cloudPlanItem.Mn,
                Created = cloudPlanItem.Cr,
                Updated = cloudPlanItem.Up,
                StateID = cloudPlanItem.Sta,
                CloudVersion = cloudPlanItem.Ver ?? 0,
            };

            // As with relations, an owning wob not yet present locally is recorded by cloud ID in
            // MissingWobCloudID instead of WobID.
            long? localWobID = LocalStore.GetLocalWobID(cloudPlanItem.Nd);
            if (localWobID != null)
                result.WobID = localWobID.Value;
            else
                result.MissingWobCloudID = cloudPlanItem.Nd;
            return result;
        }

        private LocalWobClip ToLocalDBSchema(CloudWobClip cloudClip)
        {
            LocalWobClip result = new LocalWobClip
            {
                CloudID = cloudClip.ID,
                Content = cloudClip.Con,
                Created = cloudClip.Cr,
                Updated = cloudClip.Up,
                StateID = cloudClip.Sta,
                CloudVersion = cloudClip.Ver ?? 0,
            };

            // Same lookup as for plan items; a clip arriving before its wob keeps the wob's cloud
            // ID until it can be resolved.
            long? localWobID = LocalStore.GetLocalWobID(cloudClip.Nd);
            if (localWobID != null)
                result.WobID = localWobID.Value;
            else
                result.MissingWobCloudID = cloudClip.Nd;

            return result;
        }

        #endregion
    }
}
