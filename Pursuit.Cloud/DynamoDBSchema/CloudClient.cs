/*
 * Maps the Client table: items are partitioned by Own and sorted by the int ID, so several client
 * items can sit under one Own, each with install and device strings.
 */
using Amazon.DynamoDBv2.DataModel;
using System;

namespace Pursuit.Cloud.DynamoDBSchema
{
    [DynamoDBTable("Client")]
    public class CloudClient
    {
        [DynamoDBRangeKey]
        public int ID { get; set; }
        public string InstallID { get; set; }
        public string InstallDescription { get; set; }
        public string DeviceID { get; set; }
        public string DeviceDescription { get; set; }
        public long AID { get; set; }
        public DateTime Cr { get; set; }
        public DateTime Up { get; set; }
        public int Sta { get; set; }
        [DynamoDBHashKey]
        public string Own { get; set; }
    }
}
