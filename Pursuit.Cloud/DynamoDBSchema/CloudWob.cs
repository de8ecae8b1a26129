/*
 * Maps the Node table: items are partitioned by Own and sorted by the string ID, and a local
 * secondary index sorts them by CsN. Each DateTime property runs its value through AsUtc in the
 * setter; the getters return the stored field unchanged.
 */
using Amazon.DynamoDBv2.DataModel;
using Pursuit.Common;
using System;

namespace Pursuit.Cloud.DynamoDBSchema
{
    // Table: Node
    [DynamoDBTable("Node")]
    public class CloudWob
    {
        /// <summary>
        /// These backing fields hold default(DateTime) until their setter runs, and that value
        /// never passes through AsUtc.
        /// </summary>
        private DateTime _SUp;
        private DateTime _Cr;
        private DateTime _CUp;

        [DynamoDBRangeKey]
        public string ID { get; set; }
        public int Ty { get; set; }
        public int St { get; set; }
        public DateTime SUp
        {
            get
            {
                return _SUp;
            }
            set
            {
                _SUp = value.AsUtc();
            }
        }
        public bool Ac { get; set; }
        public bool Dn { get; set; }
        public bool Df { get; set; }
        public bool Im { get; set; }
        public bool Hi { get; set; }
        public string CTi { get; set; }
        public string CHi { get; set; }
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
        /// A null Ver marks an object with no stored version. The persistence context checks and
        /// raises Ver on each save, so saving a stale copy fails instead of overwriting newer data.
        /// </summary>
        [DynamoDBVersion]
        public long? Ver { get; set; }
        [DynamoDBHashKey]
        public string Own { get; set; }
        /// <summary>
        /// Ignored by the persistence model, so LocalID is never written, and an object loaded from
        /// the table has it at zero.
        /// </summary>
        [DynamoDBIgnore]
        public long LocalID { get; set; }
    }
}
