/*
 * Maps a clip's content to the Wob_Clip table. Clip and State carry Ignore; State reaches the
 * database only through the StateID code, which the getter encodes and the setter decodes. WobID
 * is nullable and indexed, and the dates pass through AsUtc when set.
 */
using System;
using SQLite;
using Pursuit.Common;
namespace Pursuit.Core.LocalDBSchema
{
    [Table("Wob_Clip")]
    public class LocalWobClip
    {
        /// <summary>
        /// Not a column; only the properties without Ignore are stored.
        /// </summary>
        [Ignore]
        public Clip Clip { get; set; }

        [PrimaryKey, AutoIncrement]
        public long ID { get; set; }

        [Indexed]
        public long? WobID { get; set; }

        public string Content { get; set; }

        [Ignore]
        public ClipState State { get; set; }

        // StateID - this should be a foreign key, referencing an int
        public int StateID
        {
            // New and Available both store 100, and Deleted and Purged store 300 and 400. Ghost
            // and AddToNode have no case and throw, so a clip in either state cannot be written.
            get
            {
                switch (this.State)
                {
                    case ClipState.New:                         return 100;
                    case ClipState.Available:                   return 100;
                    case ClipState.Deleted:                     return 300;
                    case ClipState.Purged:                      return 400;
                    default: throw new Exception("No ID specified for ClipState '" + this.State.ToString() + "'");
                }
            }
            // Reads 0 or 100 as Available, 300 as Deleted and 400 as Purged; any other code,
            // including 200, throws.
            set
            {
                switch (value)
                {
                    case 0:                                     this.State = ClipState.Available; break;    // Index = 0
                    case 100:                                   this.State = ClipState.Available; break;
                    case 300:                                   this.State = ClipState.Deleted; break;
                    case 400:                                   this.State = ClipState.Purged; break;
                    default: throw new Exception("No ClipState specified for ID '" + value.ToString() + "'");
                }
            }
        }

        private DateTime _Created;
        public DateTime Created { get { return _Created; } set { _Created = value.AsUtc(); } }

        private DateTime _Updated { get; set; }
        public DateTime Updated { get { return _Updated; } set { _Updated = value.AsUtc(); } }

        public long LocalVersion { get; set; }
        public long LocalVersionSynced { get; set; }
        public long LocalVersionConflicted { get; set; }

        public long CloudVersion { get; set; }
        public string CloudID { get; set; }
        public string MissingWobCloudID { get; set; }
    }
}
