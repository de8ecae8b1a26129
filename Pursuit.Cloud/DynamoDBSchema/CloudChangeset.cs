/*
 * Maps the Changeset table: items are partitioned by Own and sorted by the long ID, and a local
 * secondary index on Own lets them be queried in Cr order.
 */
using Amazon.DynamoDBv2.DataModel;
using System;

namespace Pursuit.Cloud.DynamoDBSchema
{
    [DynamoDBTable("Changeset")]
    public class CloudChangeset
    {
        [DynamoDBRangeKey]
        public long ID { get; set; }
        public int Nd { get; set; }
        public int Re { get; set; }
        public int Cl { get; set; }
        public int Ep { get; set; }
        public long CID { get; set; }
        public long AID { get; set; }
        [DynamoDBLocalSecondaryIndexRangeKey]
        public DateTime Cr { get; set; }
        [DynamoDBHashKey]
        public string Own { get; set; }
    }
}
