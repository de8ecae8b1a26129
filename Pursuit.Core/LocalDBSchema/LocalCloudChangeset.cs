/*
 * sqlite-net row for the Cloud_Changeset table, holding a changeset ID, an indexed client ID,
 * counts of nodes, relations, clips and episodes, and when the changeset was created and finished
 * syncing.
 */
using System;
using SQLite;
using Pursuit.Common;
using Pursuit.Core;

namespace Pursuit.Core.LocalDBSchema
{
    [Table("Cloud_Changeset")]
    public class LocalCloudChangeset
    {
        [PrimaryKey]
        public long ID { get; set; }

        [Indexed]
        public long ClientID { get; set; }

        public int Nodes { get; set; }
        public int Relations { get; set; }
        public int Clips { get; set; }
        public int Episodes { get; set; }

        private DateTime _Created;
        /// <summary>
        /// The setter passes the value through AsUtc before keeping it, as SyncCompletionTime does.
        /// </summary>
        public DateTime Created { get { return _Created; } set { _Created = value.AsUtc(); } }

        public bool SyncCompleted { get; set; }
        public DateTime _SyncCompletion;
        public DateTime SyncCompletionTime { get { return _SyncCompletion; } set { _SyncCompletion = value.AsUtc(); } }
    }
}
