/*
 * Maps the Node_Relation table, which links the string SNd to the string TNd with an int Ty and
 * Pos. Own partitions the items, the string ID sorts them, and CsN keys a local secondary index.
 * Every DateTime setter stores the AsUtc result.
 */
using Amazon.DynamoDBv2.DataModel;
using Pursuit.Common;
using System;

namespace Pursuit.Cloud.DynamoDBSchema
{
    //Table: Node_Relation
    [DynamoDBTable("Node_Relation")]
    public class CloudWobRelation
    {
        private DateTime _Cr;
        private DateTime _CUp;

        [DynamoDBRangeKey]
        public string ID { get; set; }
        public int Ty { get; set; }
        public string SNd { get; set; }
        public string TNd { get; set; }
        public int Pos { get; set; }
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
        /// <summary>
        /// A null Ver means the object carries no stored version. Saves through the persistence
        /// context check it and raise it.
        /// </summary>
        [DynamoDBVersion]
        public long? Ver { get; set; }
        [DynamoDBHashKey]
        public string Own { get; set; }
        [DynamoDBIgnore]
        public long LocalID { get; set; }
        /// <summary>
        /// Ignored by the persistence model. LocalSourceNodeID is a plain long, so it defaults to
        /// zero, while LocalTargetNodeID is nullable and can be left null.
        /// </summary>
        [DynamoDBIgnore]
        public long LocalSourceNodeID { get; set; }
        [DynamoDBIgnore]
        public long? LocalTargetNodeID { get; set; }
    }
}
