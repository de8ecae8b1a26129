/*
 * Maps a plan item to the Wob_Plan table. WorkPlanItem, Type and State carry Ignore. Type and
 * State are persisted as the integer codes TypeID and StateID: the getters encode them and the
 * setters decode them on load. Date, Created and Updated pass through AsUtc when set, and Duration
 * and TimeHHMM are plain integers.
 */
using System;
using SQLite;
using Pursuit.Common;
namespace Pursuit.Core.LocalDBSchema
{
    [Table("Wob_Plan")]
    public class LocalWobPlanItem
    {
        [PrimaryKey, AutoIncrement]
        public long ID { get; set; }

        [Indexed]
        public long? WobID { get; set; }

        /// <summary>
        /// Not a column; the WobPlanItem object itself is not persisted by this row.
        /// </summary>
        [Ignore]
        public WobPlanItem WorkPlanItem { get; set; }

        [Ignore]
        public WorkPlanItemType Type { get; set; }

        // TypeID - this should be a foreign key, referencing an int
        public int TypeID
        {
            // Encodes Type in steps of 10: DueDate 10, TaskTime 20, PlanPeriod 30 and JournalEntry
            // 40. Any other type throws, so a new WorkPlanItemType member needs cases here and in
            // the setter.
            get
            {
                switch (this.Type)
                {
                    case WorkPlanItemType.DueDate:         return 10;
                    case WorkPlanItemType.TaskTime:         return 20;
                    case WorkPlanItemType.PlanPeriod:   return 30;
                    case WorkPlanItemType.JournalEntry:         return 40;
                    default: throw new Exception("No ID specified for CalendarMarkType '" + this.Type.ToString() + "'");
                }
            }
            // Decodes only 10, 20, 30 or 40. Unlike StateID, it has no 0 fallback, so a row with
            // TypeID 0 throws when loaded.
            set
            {
                switch (value)
                {
                    case 10:  this.Type = WorkPlanItemType.DueDate; break;
                    case 20:  this.Type = WorkPlanItemType.TaskTime; break;
                    case 30:  this.Type = WorkPlanItemType.PlanPeriod; break;
                    case 40:  this.Type = WorkPlanItemType.JournalEntry; break;
                    default: throw new Exception("No CalendarMarkType specified for ID '" + value.ToString() + "'");
                }
            }
        }

        /// <summary>
        /// Like Created and Updated, the date passes through AsUtc when set.
        /// </summary>
        private DateTime _Date;
        public DateTime Date { get { return _Date; } set { _Date = value.AsUtc(); } }

        public int Duration { get; set; }

        public int TimeHHMM { get; set; }

        public bool IsDone { get; set; }

        [Ignore]
        public WorkPlanItemState State { get; set; }

        // StateID - this should be a foreign key, referencing an int
        public int StateID
        {
            // New and Available both store 100, so a New item reads back as Available. Deleted and
            // Purged store 300 and 400, and any other state throws.
            get
            {
                switch (this.State)
                {
                    case WorkPlanItemState.New:      return 100;
                    case WorkPlanItemState.Available:   return 100;
                    case WorkPlanItemState.Deleted:    return 300;
                    case WorkPlanItemState.Purged:     return 400;
                    default: throw new Exception("No ID specified for CalendarMarkState '" + this.State.ToString() + "'");
                }
            }
            // Reads 0 or 100 as Available, 300 as Deleted and 400 as Purged; 200 has no case and
            // throws.
            set
            {
                switch (value)
                {
                    case 0:                              this.State = WorkPlanItemState.Available; break;    // Index = 0
                    case 100:                            this.State = WorkPlanItemState.Available; break;
                    case 300:                            this.State = WorkPlanItemState.Deleted; break;
                    case 400:                            this.State = WorkPlanItemState.Purged; break;
                    default: throw new Exception("No CalendarMarkState specified for ID '" + value.ToString() + "'");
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
