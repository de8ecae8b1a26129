/*
 * Maps the Node_Clip table with the same key layout as CloudWob: Own partitions, the string ID
 * sorts, and CsN keys a local secondary index. Every DateTime setter runs its value through AsUtc,
 * and Ver is an optimistic version.
 */
using Amazon.DynamoDBv2.DataModel;
using Pursuit.Common;
using System;

namespace Pursuit.Cloud.DynamoDBSchema
{
    // Table: Node_Clip
    [DynamoDBTable("Node_Clip")]
    public class CloudWobClip
    {
        private DateTime _Cr;
        private DateTime _CUp;

        [DynamoDBRangeKey]
        public string ID { get; set; }
        public string Nd { get; set; }
        public string Con { get; set; }
        public DateTime Cr
        {
            get
            {
                return _Cr;
            }
            set
            {
                _Cr = value.AsUtc();
            }
        }
        private DateTime _Up;
        public DateTime Up
        {
            get
            {
                return _Up;
            }
            set
            {
                _Up = value.AsUtc();
            }
        }
        public int Sta { get; set; }
        [DynamoDBLocalSecondaryIndexRangeKey]
        public long CsN { get; set; }
        public DateTime CUp
        {
            get
            {
                return _CUp;
            }
            set
            {
                _CUp = value.AsUtc();
            }
        }
        [DynamoDBVersion]
        public long? Ver { get; set; }
        [DynamoDBHashKey]
        public string Own { get; set; }
        /// <summary>
        /// Both Local properties are ignored by the persistence model, so they never reach the
        /// table and are unset on loaded objects. LocalNodeID can also be null.
        /// </summary>
        [DynamoDBIgnore]
        public long LocalID { get; set; }
        [DynamoDBIgnore]
        public long? LocalNodeID { get; set; }
    }
}
