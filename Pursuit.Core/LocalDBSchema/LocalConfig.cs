/*
 * sqlite-net row for the Config table, keyed by ID, holding account ID, client ID and schema
 * version.
 */
using SQLite;

namespace Pursuit.Core.LocalDBSchema
{
    [Table("Config")]
    public class LocalConfig
    {
        [PrimaryKey]
        public int ID { get; set; }

        public long AccountID { get; set; }

        public int ClientID { get; set; }

        public int SchemaVersion { get; set; }
    }
}
