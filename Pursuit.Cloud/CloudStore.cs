using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Amazon.DynamoDBv2.DataModel;
using Amazon.DynamoDBv2;
using Pursuit.Cloud.DynamoDBSchema;
using Amazon.DynamoDBv2.Model;
using Amazon.CognitoIdentity.Model;
using Amazon.Runtime;
using Pursuit.Common;
using Amazon;

namespace Pursuit.Cloud
{
    /// <summary>
    /// Reads and writes the account, client, changeset and node tables. Every query and key uses
    /// the Cognito identity ID (Own), so a caller only reaches rows under its own identity.
    /// </summary>
    public class CloudStore
    {
        private readonly ICloudLinkAdapter CloudLink;
        private readonly AmazonDynamoDBClient DbClient;
        private readonly DynamoDBContext DB;
        /// <summary>
        /// The meter fields are shared by RetrieveWobsAsync(List) and SendChangesAsync. Each resets
        /// them at its start, so overlapping calls on one instance share one meter.
        /// </summary>
        private long MeterStartTick;
        private double MeteredRequests;
        /// <summary>
        /// This counts consumed capacity units within a one-second window, not a number of calls.
        /// </summary>
        private const int RequestsLimitPerSecond = 5;
        private int JitterThrottle;

        public CloudStore(ICloudLinkAdapter cloudLink)
        {
            CloudLink = cloudLink;

            // Both settings are process-wide statics. They affect every DynamoDBContext and every
            // table name built below from the prefix. InitializeCollections makes the SDK return
            // empty collections instead of null, which the Count checks on Items and
            // LastEvaluatedKey rely on.
            Amazon.AWSConfigsDynamoDB.Context.TableNamePrefix = "Gartevan_Dev.";
            Amazon.AWSConfigs.InitializeCollections = true;

            // The client captures whatever CognitoAWSCredentials holds at construction.
            // Credentials replaced on the link later do not reach this client.
            DbClient = new AmazonDynamoDBClient(CloudLink.CognitoAWSCredentials, CloudLink.AWSRegionEndpoint);
            DB = new DynamoDBContext(DbClient);
        }

        private long GetLocalChangesetNumber()
        {
            return 0L;
        }

        private void SetLocalChangesetNumber(long newLocalChangesetNumber)
        {
        }

        // ********************************
        public async Task RegisterClientAsync()
        {
            var accountInfo = await RetrieveAccountAsync(CloudLink.IdentityID);

            if (accountInfo == null)
            {
                // The account ID is local-clock ticks since a fixed epoch, in 100 ns units. For
                // example, one second past the epoch gives 10,000,000. It uses local time, not
                // CorrectedUtcNow.
                long accountID = DateTime.Now.Ticks - (new DateTime(2018, 1, 1)).Ticks;

                await DB.SaveAsync(new CloudAccount { ID = accountID,
                                                                NextCsN = 0,
                                                                Cr = CloudLink.CorrectedUtcNow,
                                                                Up = CloudLink.CorrectedUtcNow,
                                                                Sta = 1,
                                                                Own = CloudLink.IdentityID
                                                              });
            }

            // The account is read again so that accountInfo reflects the stored row, whether it
            // already existed or was just saved.
            accountInfo = await RetrieveAccountAsync(CloudLink.IdentityID);

            if (accountInfo == null)
                throw new Exception("Unable to register Cloud Account");

            // Create client
            int retrievedClientID = 0;
            CloudClient curClient;

            // Client numbers are probed from 1 upward under the identity until a load returns
            // null. For example, with clients 1 and 2 stored, 3 is used.
            do
            {
                retrievedClientID ++;
                curClient = await DB.LoadAsync<CloudClient>(CloudLink.IdentityID, retrievedClientID);
            } while (curClient != null);

            await DB.SaveAsync(new CloudClient { ID = retrievedClientID,
                                                 InstallID = CloudLink.InstallID,
                                                 InstallDescription = CloudLink.InstallDescription,
                                                 DeviceID = CloudLink.DeviceID,
                                                 DeviceDescription = CloudLink.DeviceDescription,
                                                 AID = accountInfo.ID,
                                                 Cr = CloudLink.CorrectedUtcNow,
                                                 Up = CloudLink.CorrectedUtcNow,
                                                 Sta = 1,
                                                 Own = CloudLink.IdentityID});

            curClient = await DB.LoadAsync<CloudClient>(CloudLink.IdentityID, retrievedClientID);

            if (curClient == null)
                throw new Exception("Unable to register Cloud Client");

            CloudLink.SetAccountClientID(accountInfo.ID, curClient.ID);
        }

        /// <summary>
        /// Returns null unless exactly one row matches, so zero rows and several rows both give
        /// null. Every listed attribute must be present, or the indexer throws
        /// KeyNotFoundException.
        /// </summary>
        public async Task<CloudAccount> RetrieveAccountAsync(string identityID)
        {
            QueryRequest request = new QueryRequest
            {
                TableName = Amazon.AWSConfigsDynamoDB.Context.TableNamePrefix + AccountTableName,
                KeyConditionExpression = "Own=:Own",
                ExpressionAttributeValues = new Dictionary<string, AttributeValue>
                    {
                        {":Own", new AttributeValue { S = identityID }}
                    },
                Select = Select.ALL_ATTRIBUTES
            };
            var response = await DbClient.QueryAsync(request);

            CloudAccount latestAccount = null;
            if (response.Items.Count == 1)
            {
                var item = response.Items[0];
                latestAccount = new CloudAccount { Own = item["Own"].S,
                                       ID = long.Parse(item["ID"].N),
                                       Cr = item["Cr"].S.ToUtcDateTime(),
                                       Up = item["Up"].S.ToUtcDateTime(),
                                       NextCsN = long.Parse(item["NextCsN"].N),
                                       Sta = int.Parse(item["Sta"].N )};
            }
            return latestAccount;
        }

        // ********************************
        public async Task<List<CloudChangeset>> RetrieveRecentChangesetsAsync()
        {
            DateTime minTime = CloudLink.GetLastChangesetTimestamp();
            DateTime maxTime = CloudLink.CorrectedUtcNow;

            QueryRequest request = new QueryRequest
            {
                TableName = Amazon.AWSConfigsDynamoDB.Context.TableNamePrefix + ChangesetTableName,
                IndexName = "Own-Cr-index",
                KeyConditionExpression = "Own=:Own AND Cr BETWEEN :MinCr AND :MaxCr",

                ExpressionAttributeValues = new Dictionary<string, AttributeValue>
                {
                    {":Own", new AttributeValue { S = CloudLink.IdentityID }},
                    {":MinCr", new AttributeValue { S =  minTime.ToString("yyyy-MM-dd\\THH:mm:ss.fff\\Z")}},
                    {":MaxCr", new AttributeValue { S =  maxTime.ToString("yyyy-MM-dd\\THH:mm:ss.fff\\Z")}}
                },
                Select = Select.ALL_ATTRIBUTES
            };

            List<CloudChangeset> changeLog = new List<CloudChangeset>();

            QueryResponse response;

            do
            {
                response = await DbClient.QueryAsync(request);

                if (response.Items.Count > 0)
                {
                    foreach (Dictionary<string, AttributeValue> item in response.Items)
                    {
                        changeLog.Add(new CloudChangeset
                        {
                            ID = long.Parse(item["ID"].N),
                            Cr = item["Cr"].S.ToUtcDateTime(),
                            Nd = int.Parse(item["Nd"].N),
                            Re = int.Parse(item["Re"].N),
                            Ep = int.Parse(item["Ep"].N),
                            Cl = int.Parse(item["Cl"].N),
                            CID = long.Parse(item["CID"].N),
                            AID = long.Parse(item["AID"].N),
                        });
                    }
                }

                // Sending LastEvaluatedKey back resumes the query after the last item; an empty
                // key ends the loop.
                request.ExclusiveStartKey = response.LastEvaluatedKey;
            }
            while (response.LastEvaluatedKey.Count > 0);

            return changeLog;
        }

        private const string AccountTableName = "Account";
        private const string ClientTableName = "Client";
        private const string ChangesetTableName = "Changeset";

        private const string WobTableName = "Node";
        private const string RelationTableName = "Node_Relation";
        private const string PlanItemTableName = "Node_Episode";
        private const string ClipTableName = "Node_Clip";

        // *****************************
        public async Task<int> RetrieveWobsAsync(long minCsN, long maxCsN, Action<CloudWob> OnSyncRetrieved)
        {
            int retrievedRecordCount = 0;

            QueryRequest request = new QueryRequest
            {
                TableName = Amazon.AWSConfigsDynamoDB.Context.TableNamePrefix + WobTableName,
                IndexName = "Own-CsN-index",
                KeyConditionExpression = "Own=:Own AND " +
                                        (maxCsN == 0 ? "CsN=:MinCsN" :
                                                        "CsN BETWEEN :MinCsN AND :MaxCsN"),

                ExpressionAttributeValues = new Dictionary<string, AttributeValue>
                {
                    {":Own", new AttributeValue { S = CloudLink.IdentityID }},
                    {":MinCsN", new AttributeValue { N =  minCsN.ToString()}}
                },
                Select = Select.ALL_ATTRIBUTES
            };

            // :MaxCsN is added only when the expression uses it, because DynamoDB rejects
            // expression attribute values that go unused.
            if (maxCsN != 0)
                request.ExpressionAttributeValues.Add(":MaxCsN", new AttributeValue { N = maxCsN.ToString() });

            QueryResponse response;

            do
            {
                response = await DbClient.QueryAsync(request);

                if (response.Items.Count > 0)
                    foreach (Dictionary<string, AttributeValue> item in response.Items)
                    {
                        OnSyncRetrieved(CloudWobFromAttributeMap(item));
                        retrievedRecordCount++;
                    }

                request.ExclusiveStartKey = response.LastEvaluatedKey;
            }
            while (response.LastEvaluatedKey.Count > 0);

            return retrievedRecordCount;
        }

        /// <summary>
        /// Fetches the nodes by ID in chunks of at most 100 keys, the BatchGetItem limit. For
        /// example, 250 IDs give chunks 0-99, 100-199 and 200-249. An empty list returns 0 without
        /// a request. Callbacks do not follow the order of the IDs, and a repeated ID within one
        /// chunk makes DynamoDB reject that batch.
        /// </summary>
        public async Task<int> RetrieveWobsAsync(List<string> wobCloudIDs, Action<CloudWob> OnSyncRetrieved)
        {
            int retrievedRecordCount = 0;
            if (wobCloudIDs.Count < 1)
                return retrievedRecordCount;

            string wobTableName = Amazon.AWSConfigsDynamoDB.Context.TableNamePrefix + WobTableName;

            List <Dictionary<string, AttributeValue>> requestedWobs = new List<Dictionary<string, AttributeValue>>();
            var request = new Dictionary<string, KeysAndAttributes>
            {
                { wobTableName, new KeysAndAttributes { Keys = requestedWobs } }
            };

            int batchGetEndIndex = 0;
            int batchGetStartIndex;

            do
            {
                requestedWobs.Clear();
                // The request is rebuilt for every chunk, because a retry may have replaced it
                // with UnprocessedKeys.
                request = new Dictionary<string, KeysAndAttributes>
                {
                    { wobTableName, new KeysAndAttributes { Keys = requestedWobs } }
                };
                batchGetStartIndex = batchGetEndIndex;
                do
                {
                    // The do-while always adds at least one key, which is valid here because the
                    // list is non-empty and the outer loop stops at Count.
                    requestedWobs.Add(new Dictionary<string, AttributeValue>
                                        {
                                            { "ID", new AttributeValue { S =  wobCloudIDs[batchGetEndIndex]}},
                                            { "Own", new AttributeValue { S = CloudLink.IdentityID}}
                                        });                    
                } while (++batchGetEndIndex < wobCloudIDs.Count && batchGetEndIndex < batchGetStartIndex + 100);

                // Each chunk starts a fresh throttle window with no pending jitter.
                ResetRequestMeter();

                bool fetchMore;
                do
                {
                    fetchMore = false;
                    try
                    {
                        var batchResponse = await DbClient.BatchGetItemAsync(request);

                        if (batchResponse.Responses[wobTableName].Count > 0)
                        {
                            foreach (Dictionary<string, AttributeValue> item in batchResponse.Responses[wobTableName])
                            {
                                OnSyncRetrieved(CloudWobFromAttributeMap(item));
                                retrievedRecordCount++;
                            }
                        }

                        if (batchResponse.UnprocessedKeys.Count > 0)
                        {
                            // The next pass resends only the keys DynamoDB left unprocessed. Items
                            // already returned are not fetched again.
                            request = batchResponse.UnprocessedKeys;
                            JitterRequestThrottle();
                            fetchMore = true;
                        }
                    }
                    catch (Amazon.DynamoDBv2.Model.ProvisionedThroughputExceededException ex)
                    {
                        // retry or throttle
                        JitterRequestThrottle();
                        fetchMore = true;
                    }

                    // There is no retry limit. The inner loop ends only after a pass with no
                    // unprocessed keys and no throughput error.
                    if (fetchMore)
                        await RequestThrottle();
                } while (fetchMore);
            } while (batchGetEndIndex < wobCloudIDs.Count);

            return retrievedRecordCount;
        }

        /// <summary>
        /// Same CsN rule and paging as RetrieveWobsAsync(minCsN, maxCsN). Every listed attribute
        /// must be present on each relation row.
        /// </summary>
        public async Task<int> RetrieveRelationsAsync(long minCsN, long maxCsN, Action<CloudWobRelation> OnSyncRetrieved)
        {
            int retrievedRecordCount = 0;

            QueryRequest request = new QueryRequest
            {
                TableName = Amazon.AWSConfigsDynamoDB.Context.TableNamePrefix + RelationTableName,
                IndexName = "Own-CsN-index",
                KeyConditionExpression = "Own=:Own AND " +
                                         (maxCsN == 0 ? "CsN=:MinCsN" :
                                                         "CsN BETWEEN :MinCsN AND :MaxCsN"),

                ExpressionAttributeValues = new Dictionary<string, AttributeValue>
                {
                    {":Own", new AttributeValue { S = CloudLink.IdentityID }},
                    {":MinCsN", new AttributeValue { N =  minCsN.ToString()}}
                },
                Select = Select.ALL_ATTRIBUTES
            };

            if (maxCsN != 0)
                request.ExpressionAttributeValues.Add(":MaxCsN", new AttributeValue { N = maxCsN.ToString() });

            QueryResponse response;

            do
            {
                response = await DbClient.QueryAsync(request);

                if (response.Items.Count > 0)
                    foreach (Dictionary<string, AttributeValue> item in response.Items)
                    {
                        OnSyncRetrieved(new CloudWobRelation
                        {
                            ID = item["ID"].S,
                            Ty = int.Parse(item["Ty"].N),
                            SNd = item["SNd"].S,
                            TNd = item["TNd"].S,
                            Pos = int.Parse(item["Pos"].N),							
                            Cr = item["Cr"].S.ToUtcDateTime(),
                            Up = item["Up"].S.ToUtcDateTime(),
                            Sta = int.Parse(item["Sta"].N),
                            Ver = long.Parse(item["Ver"].N)
                        });

                        retrievedRecordCount++;
                    }

                request.ExclusiveStartKey = response.LastEvaluatedKey;
            }
            while (response.LastEvaluatedKey.Count > 0);

            return retrievedRecordCount;
        }

        /// <summary>
        /// Same CsN rule and paging as RetrieveWobsAsync(minCsN, maxCsN). A Dn that is not stored
        /// as a BOOL reads as false.
        /// </summary>
        public async Task<int> RetrievePlanItemsAsync(long minCsN, long maxCsN, Action<CloudWobPlan> OnSyncRetrieved)
        {
            int retrievedRecordCount = 0;

            QueryRequest request = new QueryRequest
            {
                TableName = Amazon.AWSConfigsDynamoDB.Context.TableNamePrefix + PlanItemTableName,
                IndexName = "Own-CsN-index",
                KeyConditionExpression = "Own=:Own AND " +
                                        (maxCsN == 0 ? "CsN=:MinCsN" :
                                                        "CsN BETWEEN :MinCsN AND :MaxCsN"),

                ExpressionAttributeValues = new Dictionary<string, AttributeValue>
                {
                    {":Own", new AttributeValue { S = CloudLink.IdentityID }},
                    {":MinCsN", new AttributeValue { N =  minCsN.ToString()}}
                },
                Select = Select.ALL_ATTRIBUTES
            };

            if (maxCsN != 0)
                request.ExpressionAttributeValues.Add(":MaxCsN", new AttributeValue { N = maxCsN.ToString() });

            QueryResponse response;

            do
            {
                response = await DbClient.QueryAsync(request);

                if (response.Items.Count > 0)
                    foreach (Dictionary<string, AttributeValue> item in response.Items)
                    {
                        OnSyncRetrieved(new CloudWobPlan
                        {
                            ID = item["ID"].S,
                            Ty = int.Parse(item["Ty"].N),
                            Nd = item["Nd"].S,
                            Dn = item["Dn"].BOOL ?? false,
                            WD = item["WD"].S.ToUtcDateTime(),
                            Mn = int.Parse(item["Mn"].N),
                            Tm = int.Parse(item["Tm"].N),
                            Cr = item["Cr"].S.ToUtcDateTime(),
                            Up = item["Up"].S.ToUtcDateTime(),
                            Sta = int.Parse(item["Sta"].N),
                            Ver = long.Parse(item["Ver"].N)
                        });

                        retrievedRecordCount++;
                    }

                request.ExclusiveStartKey = response.LastEvaluatedKey;
            }
            while (response.LastEvaluatedKey.Count > 0);

            return retrievedRecordCount;
        }

        /// <summary>
        /// Same CsN rule and paging as RetrieveWobsAsync(minCsN, maxCsN).
        /// </summary>
        public async Task<int> RetrieveClipsAsync(long minCsN, long maxCsN, Action<CloudWobClip> OnSyncRetrieved)
        {
            int retrievedRecordCount = 0;

            QueryRequest request = new QueryRequest
            {
                TableName = Amazon.AWSConfigsDynamoDB.Context.TableNamePrefix + ClipTableName,
                IndexName = "Own-CsN-index",
                KeyConditionExpression = "Own=:Own AND " +
                                         (maxCsN == 0 ? "CsN=:MinCsN" :
                                                           "CsN BETWEEN :MinCsN AND :MaxCsN"),

                ExpressionAttributeValues = new Dictionary<string, AttributeValue>
                {
                    {":Own", new AttributeValue { S = CloudLink.IdentityID }},
                    {":MinCsN", new AttributeValue { N =  minCsN.ToString()}}
                },
                Select = Select.ALL_ATTRIBUTES
            };

            if (maxCsN != 0)
                request.ExpressionAttributeValues.Add(":MaxCsN", new AttributeValue { N = maxCsN.ToString() });

            QueryResponse response;

            do
            {
                response = await DbClient.QueryAsync(request);

                if (response.Items.Count > 0)
                    foreach (Dictionary<string, AttributeValue> item in response.Items)
                    {
                        OnSyncRetrieved(new CloudWobClip
                        {
                            ID = item["ID"].S,
                            Nd = item["Nd"].S,
                            Con = item["Con"].S,
                            Cr = item["Cr"].S.ToUtcDateTime(),
                            Up = item["Up"].S.ToUtcDateTime(),
                            Sta = int.Parse(item["Sta"].N),
                            Ver = long.Parse(item["Ver"].N)
                        });

                        retrievedRecordCount++;
                    }

                request.ExclusiveStartKey = response.LastEvaluatedKey;
            }
            while (response.LastEvaluatedKey.Count > 0);

            return retrievedRecordCount;
        }

        /// <summary>
        /// Adds 1 to the account's NextCsN in one atomic update and returns the new value, so
        /// concurrent clients get distinct numbers. For example, a stored 41 returns 42. If no row
        /// exists for Own, UpdateItem creates one with NextCsN 1.
        /// </summary>
        public async Task<long> RetrieveTokenChangesetIDAsync()
        {
            var updateResponse = await DbClient.UpdateItemAsync(
                new UpdateItemRequest
                {
                    TableName = Amazon.AWSConfigsDynamoDB.Context.TableNamePrefix + AccountTableName,
                    Key = new Dictionary<string, AttributeValue>
                    {
                        { "Own", new AttributeValue { S = CloudLink.IdentityID }}
                    },
                    AttributeUpdates = new Dictionary<string, AttributeValueUpdate>
                    {
                        { "NextCsN", new AttributeValueUpdate(new AttributeValue { N = "1" }, AttributeAction.ADD) },
                        { "Up", new AttributeValueUpdate(new AttributeValue { S = CloudLink.CorrectedUtcNow.ToIsoUTCString() }, AttributeAction.PUT) }
                    },
                    ReturnValues = "UPDATED_NEW"
                });

            return long.Parse(updateResponse.Attributes["NextCsN"].N);
        }

        // ********************
        private void ResetRequestMeter()
        {
            // Starts a new one-second window, clearing both the used capacity and any pending
            // jitter.
            MeterStartTick = DateTime.Now.Ticks;
            MeteredRequests = 0;
            JitterThrottle = 0;
        }

        private void IncrementRequestMeter(double consumedCapacity)
        {
            MeteredRequests += consumedCapacity;
        }

        /// <summary>
        /// Each call adds 0 to 499 ms, and calls add up until RequestThrottle spends them. For
        /// example, two failures in a row could queue 730 ms.
        /// </summary>
        private void JitterRequestThrottle()
        {
            Random random = new Random();
            JitterThrottle += random.Next(500);
        }

        /// <summary>
        /// The cases are checked in order. Pending jitter is slept off and then a new window
        /// starts. A window older than one second simply restarts. Otherwise, reaching 5 capacity
        /// units sleeps out the rest of the window; for example, 5.5 units after 600 ms waits 400
        /// ms.
        /// </summary>
        private async Task RequestThrottle()
        {
            long newRequestMeterTick = DateTime.Now.Ticks - MeterStartTick;
            if (JitterThrottle > 0)
            {
                await Task.Delay(JitterThrottle);
                ResetRequestMeter();
            }
            else if (newRequestMeterTick >= TimeSpan.TicksPerSecond)
            {
                ResetRequestMeter();
            }
            else if (MeteredRequests >= RequestsLimitPerSecond)
            {
                // This branch does not reset the meter. The next call finds the window past one
                // second and resets it then.
                await Task.Delay((int)((TimeSpan.TicksPerSecond - newRequestMeterTick) / TimeSpan.TicksPerMillisecond));
            }
        }

        /// <summary>
        /// Sends nodes, then relations, plan items and clips, stamping each with the token
        /// changeset ID and counting successes in Nd, Re, Ep and Cl. Version conflicts go to
        /// OnSyncConflicted. Items hit by throughput errors are neither reported nor retried. Items
        /// whose node cloud ID resolves to null are skipped with no callback.
        /// </summary>
        public async Task SendChangesAsync(CloudChangeset tokenChangeset,
                                           List<CloudWob> changedWobs, 
                                           List<CloudWobRelation> changedRelations, 
                                           List<CloudWobPlan> changedPlanItems, 
                                           List<CloudWobClip> changedClips,
                                           Action<object> OnSyncCreated,
                                           Action<object> OnSyncUpdated,
                                           Action<object> OnSyncConflicted)
        {
            try
            {
                ResetRequestMeter();

                if (changedWobs.Count > 0)
                {
                    foreach (CloudWob wob in changedWobs)
                    {
                        wob.CsN = tokenChangeset.ID;

                        try
                        {
                            var changedWob = await SendAsync(wob);
                            // Ver is 0 here only after a fresh put. After an update it holds the
                            // incremented stored version.
                            if (wob.Ver == 0)
                                OnSyncCreated(changedWob);
                            else
                                OnSyncUpdated(changedWob);

                            tokenChangeset.Nd++;
                        }
                        catch (ConditionalCheckFailedException ex)
                        {
                            OnSyncConflicted(wob);
                        }
                        catch (Amazon.DynamoDBv2.Model.ProvisionedThroughputExceededException ex)
                        {
                            // retry or throttle
                            JitterRequestThrottle();
                        }

                        await RequestThrottle();
                    }
                }

                if (changedRelations.Count > 0)
                {
                    foreach (CloudWobRelation relation in changedRelations)
                    {
                        relation.CsN = tokenChangeset.ID;

                        relation.SNd = CloudLink.GetCloudWobID(relation.LocalSourceNodeID);
                        // A target of 0 is stored as the literal "0" without a lookup. A null
                        // target is looked up as 0.
                        relation.TNd = relation.LocalTargetNodeID == 0 ? "0" : CloudLink.GetCloudWobID(relation.LocalTargetNodeID ?? 0);
                        // An unresolved node ID means the relation is not sent, not counted and
                        // not throttled.
                        if (relation.SNd != null && relation.TNd != null)
                        {
                            try
                            {
                                await SendAsync(relation);
                                if (relation.Ver == 0)
                                    OnSyncCreated(relation);
                                else
                                    OnSyncUpdated(relation);

                                tokenChangeset.Re++;
                            }
                            catch (ConditionalCheckFailedException ex)
                            {
                                OnSyncConflicted(relation);
                            }
                            catch (Amazon.DynamoDBv2.Model.ProvisionedThroughputExceededException ex)
                            {
                                // retry or throttle
                                JitterRequestThrottle();
                            }

                            await RequestThrottle();
                        }
                    }
                }

                if (changedPlanItems.Count > 0)
                {
                    foreach (CloudWobPlan planItem in changedPlanItems)
                    {
                        planItem.CsN = tokenChangeset.ID;

                        planItem.Nd = CloudLink.GetCloudWobID(planItem.LocalNodeID ?? 0);

                        if (planItem.Nd != null)
                        {
                            try
                            {
                                await SendAsync(planItem);
                                if (planItem.Ver == 0)
                                    OnSyncCreated(planItem);
                                else
                                    OnSyncUpdated(planItem);

                                tokenChangeset.Ep++;
                            }
                            catch (ConditionalCheckFailedException ex)
                            {
                                OnSyncConflicted(planItem);
                            }
                            catch (Amazon.DynamoDBv2.Model.ProvisionedThroughputExceededException ex)
                            {
                                // retry or throttle
                                JitterRequestThrottle();
                            }

                            await RequestThrottle();
                        }
                    }
                }

                if (changedClips.Count > 0)
                {
                    foreach (CloudWobClip clip in changedClips)
                    {
                        clip.CsN = tokenChangeset.ID;

                        clip.Nd = CloudLink.GetCloudWobID(clip.LocalNodeID ?? 0);

                        if (clip.Nd != null)
                        {
                            try
                            {
                                await SendAsync(clip);
                                if (clip.Ver == 0)
                                    OnSyncCreated(clip);
                                else
                                    OnSyncUpdated(clip);

                                tokenChangeset.Cl++;
                            }
                            catch (ConditionalCheckFailedException ex)
                            {
                                OnSyncConflicted(clip);
                            }
                            catch (Amazon.DynamoDBv2.Model.ProvisionedThroughputExceededException ex)
                            {
                                // retry or throttle
                                JitterRequestThrottle();
                            }

                            await RequestThrottle();
                        }
                    }
                }

                // The changeset row is saved only when at least one item was stored. Its AID, Own
                // and Cr are set at that point.
                if (tokenChangeset.Nd > 0 || tokenChangeset.Re > 0 || tokenChangeset.Ep > 0 || tokenChangeset.Cl > 0)
                {
                    tokenChangeset.AID = CloudLink.AccountID;
                    tokenChangeset.Own = CloudLink.IdentityID;
                    tokenChangeset.Cr = CloudLink.CorrectedUtcNow;
                    await DB.SaveAsync(tokenChangeset);
                }
            }
            catch (Amazon.CognitoIdentity.Model.NotAuthorizedException ex)
            {
                // Token expiry is recognised only by message text and is wrapped as "TokenExpired"
                // so callers can tell it apart.
                if (ex.Message.Contains("Token expired"))
                    throw new Exception("TokenExpired", ex);
                else
                    throw ex;
            }
            catch (Amazon.Runtime.AmazonServiceException ex)
            {
                throw new Exception("ServiceException", ex);
            }
        }

        /// <summary>
        /// The cloud ID is ClientID, a dash, then the local ID; for example, client 3 and local 42
        /// give "3-42". IDs differ across devices only while client numbers differ per identity.
        /// </summary>
        private string ComputeCloudID(CloudWob wob)
        {
            return CloudLink.ClientID.ToString() + "-" + wob.LocalID.ToString();
        }

        private string ComputeCloudID(CloudWobRelation relation)
        {
            return CloudLink.ClientID.ToString() + "-" + relation.LocalID.ToString();
        }

        private string ComputeCloudID(CloudWobPlan planItem)
        {
            return CloudLink.ClientID.ToString() + "-" + planItem.LocalID.ToString();
        }

        private string ComputeCloudID(CloudWobClip clip)
        {
            return CloudLink.ClientID.ToString() + "-" + clip.LocalID.ToString();
        }

        /// <summary>
        /// With no ID, the item gets a computed ID and Ver 0 and is written by an unconditional
        /// put, which overwrites any row with that ID. Otherwise the update succeeds only if the
        /// stored Ver equals the local one. For example, local 4 against stored 4 becomes 5;
        /// against stored 5 it throws ConditionalCheckFailedException.
        /// </summary>
        private async Task<CloudWob> SendAsync(CloudWob sendWob)
        {
            if (sendWob.ID == null)
            {
                sendWob.ID = ComputeCloudID(sendWob);
                sendWob.Ver = 0;

                var putItemRequest = new PutItemRequest
                {
                    TableName = Amazon.AWSConfigsDynamoDB.Context.TableNamePrefix + WobTableName,
                    Item = new Dictionary<string, AttributeValue>
                    {
                        { "Own", new AttributeValue { S = CloudLink.IdentityID }},
                        { "ID", new AttributeValue { S = sendWob.ID }},
                        { "Ty", new AttributeValue { N = sendWob.Ty.ToString()}},
                        { "St", new AttributeValue { N = sendWob.St.ToString()}},
                        { "SUp", new AttributeValue { S = sendWob.SUp.ToIsoUTCString() }},
                        { "Ac", new AttributeValue { BOOL = sendWob.Ac }},
                        { "Dn", new AttributeValue { BOOL = sendWob.Dn }},
                        { "Df", new AttributeValue { BOOL = sendWob.Df }},
                        { "Im", new AttributeValue { BOOL = sendWob.Im }},
                        { "Hi", new AttributeValue { BOOL = sendWob.Hi }},
                        { "CTi", new AttributeValue { S = sendWob.CTi }},
                        { "Cr", new AttributeValue { S = sendWob.Cr.ToIsoUTCString() }},
                        { "Up", new AttributeValue { S = sendWob.Up.ToIsoUTCString() }},
                        { "Sta", new AttributeValue { N = sendWob.Sta.ToString()}},
                        { "CsN", new AttributeValue { N = sendWob.CsN.ToString()}},
                        { "CUp", new AttributeValue { S = CloudLink.CorrectedUtcNow.ToIsoUTCString() }},
                        { "Ver", new AttributeValue { N = sendWob.Ver.ToString()}}
                    },
                    ReturnValues = "NONE", // Returns nothing
                    ReturnConsumedCapacity = "TOTAL"
                };

                if (!sendWob.CHi.IsNullOrEmpty())
                    putItemRequest.Item.Add("CHi", new AttributeValue { S = sendWob.CHi });

                // A null or empty CTi is stored as "EMPTY", so an attribute with no value is never
                // sent. Reading it back yields "EMPTY", not null.
                if (sendWob.CTi.IsNullOrEmpty())
                    putItemRequest.Item["CTi"].S = "EMPTY";

                var response = await DbClient.PutItemAsync(putItemRequest);
                IncrementRequestMeter(response.ConsumedCapacity.CapacityUnits ?? 0);
            }
            else
            {
                var request = new UpdateItemRequest
                {
                    TableName = Amazon.AWSConfigsDynamoDB.Context.TableNamePrefix + WobTableName,

                    Key = new Dictionary<string, AttributeValue>
                    {
                        { "Own", new AttributeValue { S = CloudLink.IdentityID }},
                        { "ID", new AttributeValue { S = sendWob.ID }}
                    },
                    ExpressionAttributeValues = new Dictionary<string, AttributeValue>
                    {
                        { ":Ty", new AttributeValue { N = sendWob.Ty.ToString()}},
                        { ":St", new AttributeValue { N = sendWob.St.ToString()}},
                        { ":SUp", new AttributeValue { S = sendWob.SUp.ToIsoUTCString() }},
                        { ":Ac", new AttributeValue { BOOL = sendWob.Ac }},
                        { ":Dn", new AttributeValue { BOOL = sendWob.Dn }},
                        { ":Df", new AttributeValue { BOOL = sendWob.Df }},
                        { ":Im", new AttributeValue { BOOL = sendWob.Im }},
                        { ":Hi", new AttributeValue { BOOL = sendWob.Hi }},
                        { ":CTi", new AttributeValue { S = sendWob.CTi.IsNullOrEmpty() ? "EMPTY" : sendWob.CTi }},
                        { ":Cr", new AttributeValue { S = sendWob.Cr.ToIsoUTCString() }},
                        { ":Up", new AttributeValue { S = sendWob.Up.ToIsoUTCString() }},
                        { ":Sta", new AttributeValue { N = sendWob.Sta.ToString()}},
                        { ":CsN", new AttributeValue { N = sendWob.CsN.ToString()}},
                        { ":CUp", new AttributeValue { S = CloudLink.CorrectedUtcNow.ToIsoUTCString() }},
                        { ":Ver", new AttributeValue { N = sendWob.Ver.ToString()}},
                        { ":One", new AttributeValue { N = "1" }}
                    },
                    UpdateExpression = "SET Ty=:Ty, St=:St, SUp=:SUp, Ac=:Ac, Dn=:Dn, Df=:Df, Im=:Im, Hi=:Hi, CTi=:CTi, Cr=:Cr, Up=:Up, Sta=:Sta, CsN=:CsN, CUp=:CUp, Ver=Ver+:One",
                    ReturnConsumedCapacity = "TOTAL"
                };

                // CHi is written only when non-empty, so clearing it locally leaves the stored
                // value in place.
                if (sendWob.CHi != null && sendWob.CHi.Length > 0)
                {
                    request.ExpressionAttributeValues.Add(":CHi", new AttributeValue { S = sendWob.CHi });
                    request.UpdateExpression += ", CHi =:CHi";
                }

                request.ConditionExpression = "Ver=:Ver";
                request.ReturnValues = "UPDATED_NEW"; // Give me the new Ver

                var response = await DbClient.UpdateItemAsync(request);
                IncrementRequestMeter(response.ConsumedCapacity.CapacityUnits ?? 0);
                // UPDATED_NEW returns the incremented Ver, which becomes the expected version for
                // the next update.
                sendWob.Ver = long.Parse(response.Attributes["Ver"].N);
            }

            return sendWob;
        }

        /// <summary>
        /// Same put-or-conditional-update rule as SendAsync(CloudWob). The caller has already
        /// resolved SNd and TNd to non-null values.
        /// </summary>
        private async Task SendAsync(CloudWobRelation sendRelation)
        {
            if (sendRelation.ID == null)
            {
                sendRelation.ID = ComputeCloudID(sendRelation);
                sendRelation.Ver = 0;

                var putItemRequest = new PutItemRequest
                {
                    TableName = Amazon.AWSConfigsDynamoDB.Context.TableNamePrefix + RelationTableName,
                    Item = new Dictionary<string, AttributeValue>
                    {
                        { "Own", new AttributeValue { S = CloudLink.IdentityID }},
                        { "ID", new AttributeValue { S = sendRelation.ID }},
                        { "Ty", new AttributeValue { N = sendRelation.Ty.ToString()}},
                        { "SNd", new AttributeValue { S = sendRelation.SNd }},
                        { "TNd", new AttributeValue { S = sendRelation.TNd }},
                        { "Pos", new AttributeValue { N = sendRelation.Pos.ToString()}},
                        { "Cr", new AttributeValue { S = sendRelation.Cr.ToIsoUTCString() }},
                        { "Up", new AttributeValue { S = sendRelation.Up.ToIsoUTCString() }},
                        { "Sta", new AttributeValue { N = sendRelation.Sta.ToString()}},
                        { "CsN", new AttributeValue { N = sendRelation.CsN.ToString()}},
                        { "CUp", new AttributeValue { S = CloudLink.CorrectedUtcNow.ToIsoUTCString() }},
                        { "Ver", new AttributeValue { N = sendRelation.Ver.ToString()}}
                    },
                    ReturnValues = "NONE", // Returns nothing
                    ReturnConsumedCapacity = "TOTAL"
                };
                var response = await DbClient.PutItemAsync(putItemRequest);

                IncrementRequestMeter(response.ConsumedCapacity.CapacityUnits ?? 0);
            }
            else
            {
                var request = new UpdateItemRequest
                {
                    TableName = Amazon.AWSConfigsDynamoDB.Context.TableNamePrefix + RelationTableName,

                    Key = new Dictionary<string, AttributeValue>
                    {
                        { "Own", new AttributeValue { S = CloudLink.IdentityID }},
                        { "ID", new AttributeValue { S = sendRelation.ID }}
                    },
                    ExpressionAttributeValues = new Dictionary<string, AttributeValue>
                    {
                        { ":Ty", new AttributeValue { N = sendRelation.Ty.ToString()}},
                        { ":SNd", new AttributeValue { S = sendRelation.SNd }},
                        { ":TNd", new AttributeValue { S = sendRelation.TNd }},
                        { ":Pos", new AttributeValue { N = sendRelation.Pos.ToString()}},
                        { ":Cr", new AttributeValue { S = sendRelation.Cr.ToIsoUTCString() }},
                        { ":Up", new AttributeValue { S = sendRelation.Up.ToIsoUTCString() }},
                        { ":Sta", new AttributeValue { N = sendRelation.Sta.ToString()}},
                        { ":CsN", new AttributeValue { N = sendRelation.CsN.ToString()}},
                        { ":CUp", new AttributeValue { S = CloudLink.CorrectedUtcNow.ToIsoUTCString() }},
                        { ":Ver", new AttributeValue { N = sendRelation.Ver.ToString()}},
                        { ":One", new AttributeValue { N = "1" }}
                    },
                    UpdateExpression = "SET Ty=:Ty, SNd=:SNd, TNd=:TNd, Pos=:Pos, Cr=:Cr, Up=:Up, Sta=:Sta, CsN=:CsN, CUp=:CUp, Ver=Ver+:One",
                    ReturnConsumedCapacity = "TOTAL"
                };
                request.ConditionExpression = "Ver=:Ver";

                request.ReturnValues = "UPDATED_NEW"; // Give me the new Ver

                var response = await DbClient.UpdateItemAsync(request);
                IncrementRequestMeter(response.ConsumedCapacity.CapacityUnits ?? 0);
                sendRelation.Ver = long.Parse(response.Attributes["Ver"].N);
            }
        }

        /// <summary>
        /// Same put-or-conditional-update rule as SendAsync(CloudWob). The caller has already
        /// resolved Nd to a non-null value.
        /// </summary>
        private async Task SendAsync(CloudWobPlan sendPlanItem)
        {
            if (sendPlanItem.ID == null)
            {
                sendPlanItem.ID = ComputeCloudID(sendPlanItem);
                sendPlanItem.Ver = 0;

                var putItemRequest = new PutItemRequest
                {
                    TableName = Amazon.AWSConfigsDynamoDB.Context.TableNamePrefix + PlanItemTableName,
                    Item = new Dictionary<string, AttributeValue>
                    {
                        { "Own", new AttributeValue { S = CloudLink.IdentityID }},
                        { "ID", new AttributeValue { S = sendPlanItem.ID }},
                        { "Ty", new AttributeValue { N = sendPlanItem.Ty.ToString()}},
                        { "Nd", new AttributeValue { S = sendPlanItem.Nd }},
                        { "Dn", new AttributeValue { BOOL = sendPlanItem.Dn }},
                        { "WD", new AttributeValue { S = sendPlanItem.WD.ToIsoUTCString() }},
                        { "Mn", new AttributeValue { N = sendPlanItem.Mn.ToString()}},
                        { "Tm", new AttributeValue { N = sendPlanItem.Tm.ToString()}},
                        { "Cr", new AttributeValue { S = sendPlanItem.Cr.ToIsoUTCString() }},
                        { "Up", new AttributeValue { S = sendPlanItem.Up.ToIsoUTCString() }},
                        { "Sta", new AttributeValue { N = sendPlanItem.Sta.ToString()}},
                        { "CsN", new AttributeValue { N = sendPlanItem.CsN.ToString()}},
                        { "CUp", new AttributeValue { S = CloudLink.CorrectedUtcNow.ToIsoUTCString() }},
                        { "Ver", new AttributeValue { N = sendPlanItem.Ver.ToString()}}
                    },
                    ReturnValues = "NONE", // Returns nothing
                    ReturnConsumedCapacity = "TOTAL"
                };
                var response = await DbClient.PutItemAsync(putItemRequest);

                IncrementRequestMeter(response.ConsumedCapacity.CapacityUnits ?? 0);
            }
            else
            {
                var request = new UpdateItemRequest
                {
                    TableName = Amazon.AWSConfigsDynamoDB.Context.TableNamePrefix + PlanItemTableName,

                    Key = new Dictionary<string, AttributeValue>
                    {
                        { "Own", new AttributeValue { S = CloudLink.IdentityID }},
                        { "ID", new AttributeValue { S = sendPlanItem.ID }}
                    },
                    ExpressionAttributeValues = new Dictionary<string, AttributeValue>
                    {
                        { ":Ty", new AttributeValue { N = sendPlanItem.Ty.ToString()}},
                        { ":Nd", new AttributeValue { S = sendPlanItem.Nd }},
                        { ":Dn", new AttributeValue { BOOL = sendPlanItem.Dn }},
                        { ":WD", new AttributeValue { S = sendPlanItem.WD.ToIsoUTCString() }},
                        { ":Mn", new AttributeValue { N = sendPlanItem.Mn.ToString()}},
                        { ":Tm", new AttributeValue { N = sendPlanItem.Tm.ToString()}},
                        { ":Cr", new AttributeValue { S = sendPlanItem.Cr.ToIsoUTCString() }},
                        { ":Up", new AttributeValue { S = sendPlanItem.Up.ToIsoUTCString() }},
                        { ":Sta", new AttributeValue { N = sendPlanItem.Sta.ToString()}},
                        { ":CsN", new AttributeValue { N = sendPlanItem.CsN.ToString()}},
                        { ":CUp", new AttributeValue { S = CloudLink.CorrectedUtcNow.ToIsoUTCString() }},
                        { ":Ver", new AttributeValue { N = sendPlanItem.Ver.ToString()}},
                        { ":One", new AttributeValue { N = "1" }}
                    },
                    UpdateExpression = "SET Ty=:Ty, Nd=:Nd, Dn=:Dn, WD=:WD, Mn=:Mn, Tm=:Tm, Cr=:Cr, Up=:Up, Sta=:Sta, CsN=:CsN, CUp=:CUp, Ver=Ver+:One",
                    ReturnConsumedCapacity = "TOTAL"
                };
                request.ConditionExpression = "Ver=:Ver";

                request.ReturnValues = "UPDATED_NEW"; // Give me the new Ver

                var response = await DbClient.UpdateItemAsync(request);
                IncrementRequestMeter(response.ConsumedCapacity.CapacityUnits ?? 0);
                sendPlanItem.Ver = long.Parse(response.Attributes["Ver"].N);
            }
        }

        /// <summary>
        /// Same put-or-conditional-update rule as SendAsync(CloudWob). The caller has already
        /// resolved Nd to a non-null value.
        /// </summary>
        private async Task SendAsync(CloudWobClip sendClip)
        {
            if (sendClip.ID == null)
            {
                sendClip.ID = ComputeCloudID(sendClip);
                sendClip.Ver = 0;

                var putItemRequest = new PutItemRequest
                {
                    TableName = Amazon.AWSConfigsDynamoDB.Context.TableNamePrefix + ClipTableName,
                    Item = new Dictionary<string, AttributeValue>
                    {
                        { "Own", new AttributeValue { S = CloudLink.IdentityID }},
                        { "ID", new AttributeValue { S = sendClip.ID }},
                        { "Nd", new AttributeValue { S = sendClip.Nd }},
                        { "Con", new AttributeValue { S = sendClip.Con }},
                        { "Cr", new AttributeValue { S = sendClip.Cr.ToIsoUTCString() }},
                        { "Up", new AttributeValue { S = sendClip.Up.ToIsoUTCString() }},
                        { "Sta", new AttributeValue { N = sendClip.Sta.ToString()}},
                        { "CsN", new AttributeValue { N = sendClip.CsN.ToString()}},
                        { "CUp", new AttributeValue { S = CloudLink.CorrectedUtcNow.ToIsoUTCString() }},
                        { "Ver", new AttributeValue { N = sendClip.Ver.ToString()}}
                    },
                    ReturnValues = "NONE", // Returns nothing
                    ReturnConsumedCapacity = "TOTAL"
                };
                var response = await DbClient.PutItemAsync(putItemRequest);

                IncrementRequestMeter(response.ConsumedCapacity.CapacityUnits ?? 0);
            }
            else
            {
                var request = new UpdateItemRequest
                {
                    TableName = Amazon.AWSConfigsDynamoDB.Context.TableNamePrefix + ClipTableName,

                    Key = new Dictionary<string, AttributeValue>
                    {
                        { "Own", new AttributeValue { S = CloudLink.IdentityID }},
                        { "ID", new AttributeValue { S = sendClip.ID }}
                    },
                    ExpressionAttributeValues = new Dictionary<string, AttributeValue>
                    {
                        { ":Nd", new AttributeValue { S = sendClip.Nd }},
                        { ":Con", new AttributeValue { S = sendClip.Con }},
                        { ":Cr", new AttributeValue { S = sendClip.Cr.ToIsoUTCString() }},
                        { ":Up", new AttributeValue { S = sendClip.Up.ToIsoUTCString() }},
                        { ":Sta", new AttributeValue { N = sendClip.Sta.ToString()}},
                        { ":CsN", new AttributeValue { N = sendClip.CsN.ToString()}},
                        { ":CUp", new AttributeValue { S = CloudLink.CorrectedUtcNow.ToIsoUTCString() }},
                        { ":Ver", new AttributeValue { N = sendClip.Ver.ToString()}},
                        { ":One", new AttributeValue { N = "1" }}
                    },
                    UpdateExpression = "SET Nd=:Nd, Con=:Con, Cr=:Cr, Up=:Up, Sta=:Sta, CsN=:CsN, CUp=:CUp, Ver=Ver+:One",
                    ReturnConsumedCapacity = "TOTAL"
                };
                request.ConditionExpression = "Ver=:Ver";

                request.ReturnValues = "UPDATED_NEW"; // Give me the new Ver

                var response = await DbClient.UpdateItemAsync(request);
                IncrementRequestMeter(response.ConsumedCapacity.CapacityUnits ?? 0);
                sendClip.Ver = long.Parse(response.Attributes["Ver"].N);
            }
        }

        /// <summary>
        /// CHi is optional and becomes null when absent. Every other attribute is required and
        /// throws KeyNotFoundException when missing. A flag that is not stored as a BOOL reads as
        /// false.
        /// </summary>
        private CloudWob CloudWobFromAttributeMap(Dictionary<string, AttributeValue> item)
        {
            return new CloudWob {
                                    ID  = item["ID"].S,
                                    Ty = int.Parse(item["Ty"].N),
                                    St = int.Parse(item["St"].N),
                                    SUp = item["SUp"].S.ToUtcDateTime(),
                                    Ac = item["Ac"].BOOL ?? false,
                                    Dn = item["Dn"].BOOL ?? false,
                                    Df = item["Df"].BOOL ?? false,
                                    Im = item["Im"].BOOL ?? false,
                                    Hi = item["Hi"].BOOL ?? false,
                                    CTi = item["CTi"].S,
                                    CHi = item.ContainsKey("CHi") ? item["CHi"].S : null,
                                    Cr = item["Cr"].S.ToUtcDateTime(),
                                    Up = item["Up"].S.ToUtcDateTime(),
                                    Sta = int.Parse(item["Sta"].N),
                                    Ver = long.Parse(item["Ver"].N)
                                };
        }
    }
}
