/*
 * Maps the poline table for sqlite-net: one purchase order line, keyed by an auto-incremented
 * polid and tied to its header by pohid.
 */
using SQLite;

namespace Pelviria.Data
{
    [Table("poline")]
    public class PurchaseOrderLine
    {
        [PrimaryKey, AutoIncrement]
        public int polid { get; set; }
        public int pohid { get; set; }
        [MaxLength(30)]
        public string polvitemno { get; set; }
        [MaxLength(512)]
        public string poldesc { get; set; }
        [MaxLength(10)]
        public string poluom { get; set; }
        public decimal polunitcost { get; set; }
        public double polqty { get; set; }
        /// <summary>
        /// GetPurchaseOrder matches this against imasterid when it copies the item master user
        /// fields into userfield1 to userfield5.
        /// </summary>
        public int polimasterid { get; set; }
        public double delivered { get; set; }
        public int colorIndex { get; set; }
        public string location { get; set; }
        public int locationid { get; set; }
        public string userfield1 { get; set; }
        public string userfield2 { get; set; }
        public string userfield3 { get; set; }
        public string userfield4 { get; set; }
        public string userfield5 { get; set; }
    }
}
