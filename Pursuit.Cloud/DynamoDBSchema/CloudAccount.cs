/*
 * Maps the Account table to a class keyed only by Own, so each Own value holds at most one item.
 */
using Amazon.DynamoDBv2.DataModel;
using System;

namespace Pursuit.Cloud.DynamoDBSchema
{
    [DynamoDBTable("Account")]
    public class CloudAccount
    {
        public long ID { get; set; }
        public long NextCsN { get; set; }
        public DateTime Cr { get; set; }
        public DateTime Up { get; set; }
        public int Sta { get; set; }
        [DynamoDBHashKey]
        public string Own { get; set; }
    }
}
