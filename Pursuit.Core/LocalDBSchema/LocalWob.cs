/*
 * Maps a wob to the Wob table through sqlite-net attributes. Type and State carry Ignore, so they
 * reach the database only through the integer TypeID and StateID properties. Each of those getters
 * encodes the enum as a stored code, and each setter decodes the code back when a row is loaded.
 * Every DateTime setter passes its value through AsUtc before keeping it. CloudID is indexed and
 * is stored next to the local and cloud version counters.
 */
using System;
using SQLite;
using Pursuit.Common;
namespace Pursuit.Core.LocalDBSchema
{
    [Table("Wob")]
    internal class LocalWob
    {
        /// <summary>
        /// AutoIncrement lets SQLite assign the key when the row is inserted.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public long ID { get; set; }

        /// <summary>
        /// sqlite-net declares the column as varchar(255); SQLite itself does not enforce the
        /// length.
        /// </summary>
        [MaxLength(255)]
        public string Title { get; set; }

        [MaxLength(255)]
        public string CanvasHighlights { get; set; }

        // TypeID - this should be a foreign key, referencing an int
        public int TypeID
        {
            // Encodes Type as a sparse code, mostly in steps of 100 with Desire at 150; for
            // example Pursuit gives 300. Any WobType without a case throws, so a new WobType
            // member needs a case here and a matching one in the setter, or writing that row
            // fails.
            get
            {
                switch (this.Type)
                {
                    case WobType.Root:                      return 0;       // Index = 0
                    case WobType.Area:                              return 100;
                    case WobType.Desire:                            return 150;
                    case WobType.Ambition:                          return 200;
                    case WobType.Pursuit:                           return 300;
                    case WobType.Target:                            return 400;
                    case WobType.List:                              return 500;
                    case WobType.Card:                                  return 600;
                    case WobType.Tag:                               return 700;
                    case WobType.Context:                           return 800;
                    case WobType.Person:                            return 900;
                    default: throw new Exception("No ID specified for WobType '" + this.Type.ToString() + "'");
                }
            }
            // Decodes the stored code into Type when sqlite-net loads a row. The codes must mirror
            // the getter exactly: 600 yields Card, and an unlisted number such as 650 throws.
            set
            {
                switch (value)
                {
                    case 0: this.Type = WobType.Root; break;                    // Index = 0
                    case 100: this.Type = WobType.Area; break;
                    case 150: this.Type = WobType.Desire; break;
                    case 200: this.Type = WobType.Ambition; break;
                    case 300: this.Type = WobType.Pursuit; break;
                    case 400: this.Type = WobType.Target; break;
                    case 500: this.Type = WobType.List; break;
                    case 600: this.Type = WobType.Card; break;
                    case 700: this.Type = WobType.Tag; break;
                    case 800: this.Type = WobType.Context; break;
                    case 900: this.Type = WobType.Person; break;
                    default: throw new Exception("No WobType specified for ID '" + value.ToString() + "'");
                }
            }
        }

        /// <summary>
        /// Not a column; its value is persisted only as TypeID.
        /// </summary>
        [Ignore]
        public WobType Type { get; set; }

        public bool IsActionable { get; set; }
        public bool IsDone { get; set; }
        public bool IsDeferred { get; set; }

        /// <summary>
        /// Like Created and Updated, this date passes through AsUtc on every assignment, including
        /// assignments made while a row is loaded.
        /// </summary>
        private DateTime _StatusChangedDate;
        public DateTime StatusChangedDate { get { return _StatusChangedDate; } set { _StatusChangedDate = value.AsUtc(); } }

        public bool IsImportant { get; set; }

        public bool IsHighlighted { get; set; }

        public int StickerID { get; set; }

        // StateID - this should be a foreign key, referencing an int
        public int StateID
        {
            // New and Available both store 100, so a wob saved as New reads back as Available.
            // Archived, Deleted and Purged get 200, 300 and 400, and any other state throws.
            get
            {
                switch (this.State)
                {
                    case WobState.New:                              return 100;
                    case WobState.Available:                        return 100;
                    case WobState.Archived:                         return 200;
                    case WobState.Deleted:                          return 300;
                    case WobState.Purged:                           return 400;
                    default: throw new Exception("No ID specified for WobState '" + this.State.ToString() + "'");
                }
            }
            // Accepts 0 as well as 100 for Available, so a row with a zero StateID loads as
            // Available. For example 300 yields Deleted, and 250 throws.
            set
            {
                switch (value)
                {
                    case 0:                                         this.State = WobState.Available; break;    // Index = 0
                    case 100:                                       this.State = WobState.Available; break;
                    case 200:                                       this.State = WobState.Archived; break;
                    case 300:                                       this.State = WobState.Deleted; break;
                    case 400:                                       this.State = WobState.Purged; break;
                    default: throw new Exception("No WobState specified for ID '" + value.ToString() + "'");
                }
            }
        }

        /// <summary>
        /// Not a column; it is stored only through StateID, which does not keep New apart from
        /// Available.
        /// </summary>
        [Ignore]
        public WobState State { get; set; }

        private DateTime _Created;
        public DateTime Created { get { return _Created; } set { _Created = value.AsUtc(); } }

        private DateTime _Updated { get; set; }
        public DateTime Updated { get { return _Updated; } set { _Updated = value.AsUtc(); } }

        /// <summary>
        /// These counters are plain stored values; nothing in this class changes them.
        /// </summary>
        public long LocalVersion { get; set; }
        public long LocalVersionSynced { get; set; }
        public long LocalVersionConflicted { get; set; }

        public long CloudVersion { get; set; }
        /// <summary>
        /// The index lets sqlite-net find a wob by CloudID without scanning the table.
        /// </summary>
        [Indexed]
        public string CloudID { get; set; }
    }
}
