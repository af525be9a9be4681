/*
 * Maps the serials table, one row per serial number with its item, warehouse, location and flags.
 * The pick save methods write order or transfer item ids into the two reserve columns.
 */
using SQLite;

namespace Pelviria.Data
{
    [Table("serials")]
    public class Serial
    {
        [PrimaryKey, AutoIncrement]
        public int serialid { get; set; }
        public int imasterid { get; set; }
        public int whid { get; set; }
        public int invlocationid { get; set; }
        public int putaway { get; set; }
        public int limbo { get; set; }
        public int damaged { get; set; }
        [MaxLength(200)]
        public string serialno { get; set; }
        public int clientid { get; set; }
        public int reservefororderid { get; set; }
        public int reservefortransferid { get; set; }
    }
}
