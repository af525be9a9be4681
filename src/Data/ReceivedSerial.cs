/*
 * Maps the receivedserial table: one serial number received against a purchase order line, with
 * its item and location.
 */
using SQLite;

namespace Pelviria.Data
{
    [Table("receivedserial")]
    public class ReceivedSerial
    {
        [PrimaryKey, AutoIncrement]
        public int receivedserialid { get; set; }
        public int polid { get; set; }
        public int imasterid { get; set; }
        [MaxLength(200)]
        public string serialno { get; set; }
        public int invlocationid { get; set; }
    }
}
