/*
 * Maps the Node_Canvas table to CloudWobPlan. Items are partitioned by Own and sorted by the
 * string ID, and a local secondary index orders them by CsN. WD, Cr, Up and CUp each pass their
 * value through AsUtc in the setter, while the getters return the stored field as is.
 */
using Amazon.DynamoDBv2.DataModel;
using Pursuit.Common;
using System;

namespace Pursuit.Cloud.DynamoDBSchema
{
    // Table: Node_Canvas
    [DynamoDBTable("Node_Canvas")]
    public class CloudWobPlan
    {
        private DateTime _WD;
        private DateTime _Cr;
        private DateTime _CUp;

        [DynamoDBRangeKey]
        public string ID { get; set; }
        public int Ty { get; set; }
        public string Nd { get; set; }
        public bool Dn { get; set; }
        /// <summary>
        /// WD follows the same rule as the other dates: assigning any DateTime stores the AsUtc
        /// result, and reading it before any assignment gives default(DateTime).
        /// </summary>
        public DateTime WD
        {
            get
            {
                return _WD;
            }

            set
            {
                _WD = value.AsUtc();
            }
        }
        public int Tm { get; set; }
        public int Mn { get; set; }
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
        /// Used for optimistic locking: null means no version has been stored yet, and each save
        /// checks that Ver still matches the stored item before raising it.
        /// </summary>
        [DynamoDBVersion]
        public long? Ver { get; set; }
        [DynamoDBHashKey]
        public string Own { get; set; }
        /// <summary>
        /// LocalID and LocalNodeID are kept out of the table, so loads leave LocalID at zero and
        /// LocalNodeID null.
        /// </summary>
        [DynamoDBIgnore]
        public long LocalID { get; set; }
        [DynamoDBIgnore]
        public long? LocalNodeID { get; set; }
    }
}
