/*
 * Maps a relation between wobs to the Wob_Relation table. Relation, Type and State carry Ignore.
 * Type and State are stored as the integer codes TypeID and StateID, which the getters encode and
 * the setters decode on load. SourceWobID is non-nullable and indexed, TargetWobID may be null,
 * and PositionInTarget is stored as a plain integer.
 */
using System;
using Pursuit.Common;
using SQLite;

namespace Pursuit.Core.LocalDBSchema
{
    [Table("Wob_Relation")]
    public class LocalWobRelation
    {
        [PrimaryKey, AutoIncrement]
        public long ID { get; set; }

        /// <summary>
        /// Not a column; the Relation object itself is not persisted by this row.
        /// </summary>
        [Ignore]
        public Relation Relation { get; set; }

        [Ignore]
        public RelationType Type { get; set; }

        // TypeID - this should be a foreign key, referencing an int
        public int TypeID
        {
            // Groups the codes by hundreds: Container 0, Tag 100, Owner through Looped 210 to 250,
            // and CreatedIn through RemindIn 310 to 330. The codes follow the member, not the enum
            // order: Creator comes before Owner in RelationType, yet Owner stores 210 and Creator
            // 220.
            get
            {
                switch (this.Type)
                {
                    case RelationType.Container:         return 0;       // Index = 0
                    case RelationType.Tag:                       return 100;
                    case RelationType.Owner:                     return 210;
                    case RelationType.Creator:                   return 220;
                    case RelationType.Mentioned:                 return 230;
                    case RelationType.Assigned:                  return 240;
                    case RelationType.Looped:                    return 250;
                    case RelationType.CreatedIn:                 return 310;
                    case RelationType.UpdatedIn:                 return 320;
                    case RelationType.RemindIn:                  return 330;
                    default: throw new Exception("No ID specified for LinkType '" + this.Type.ToString() + "'");
                }
            }
            // 0 is a real code here (Container), so a zero TypeID loads as a container relation
            // rather than falling back. Any unlisted code throws.
            set
            {
                switch (value)
                {
                    case 0: this.Type = RelationType.Container; break;          // Index = 0
                    case 100: this.Type = RelationType.Tag; break;
                    case 210: this.Type = RelationType.Owner; break;
                    case 220: this.Type = RelationType.Creator; break;
                    case 230: this.Type = RelationType.Mentioned; break;
                    case 240: this.Type = RelationType.Assigned; break;
                    case 250: this.Type = RelationType.Looped; break;
                    case 310: this.Type = RelationType.CreatedIn; break;
                    case 320: this.Type = RelationType.UpdatedIn; break;
                    case 330: this.Type = RelationType.RemindIn; break;
                    default: throw new Exception("No LinkType specified for ID '" + value.ToString() + "'");
                }
            }
        }

        /// <summary>
        /// Indexed for lookups by SourceWobID; TargetWobID has no index.
        /// </summary>
        [Indexed]
        public long SourceWobID { get; set; }

        public long? TargetWobID { get; set; }

        public int PositionInTarget { get; set; }

        [Ignore]
        public RelationState State { get; set; }

        // StateID - this should be a foreign key, referencing an int
        public int StateID
        {
            // Available, Deleted and Purged use 100, 200 and 300, one step lower than the wob,
            // clip and plan item tables, which put Deleted at 300 and Purged at 400. New also
            // stores 100, and Ghost throws.
            get
            {
                switch (this.State)
                {
                    case RelationState.New:         return 100;
                    case RelationState.Available:      return 100;
                    case RelationState.Deleted:       return 200;
                    case RelationState.Purged:        return 300;
                    default: throw new Exception("No ID specified for RelState '" + this.State.ToString() + "'");
                }
            }
            // 0 and 100 load as Available. A stored 300 loads as Purged here, while the same code
            // means Deleted in the other tables.
            set
            {
                switch (value)
                {
                    case 0:                         this.State = RelationState.Available; break;     // Index = 0
                    case 100:                       this.State = RelationState.Available; break;
                    case 200:                       this.State = RelationState.Deleted; break;
                    case 300:                       this.State = RelationState.Purged; break;
                    default: throw new Exception("No RelState specified for ID '" + value.ToString() + "'");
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
        public string MissingSourceWobCloudID { get; set; }
        public string MissingTargetWobCloudID { get; set; }
    }
}
