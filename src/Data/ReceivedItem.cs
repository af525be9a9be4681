/*
 * Maps the receiveditem table, one row per delivery recorded against a purchase order line, plus a
 * row shape for reading received items together with their serials.
 */
using SQLite;
using System;

namespace Pelviria.Data
{
    [Table("receiveditem")]
    public class ReceivedItem
    {
        [PrimaryKey, AutoIncrement]
        public int receiveditemid { get; set; }
        public int pohid { get; set; }
        public int polid { get; set; }
        public int invlocationid { get; set; }
        public double deliveredquantity { get; set; }
        [MaxLength(15)]
        public string delivereduom { get; set; }
        public Decimal purchasedprice { get; set; }
        /// <summary>
        /// Holds the UTC delivery time as text in yyyy-MM-dd HH:mm:ss form, as written by
        /// SaveReceivedItem.
        /// </summary>
        public string datedelivered { get; set; }
        [MaxLength(25)]
        public string lotnumber { get; set; }
        public string expirydate { get; set; }
    }

    /// <summary>
    /// Has no Table attribute. It is filled by the joined query in GetReceivedItems, which adds
    /// serialno and serialinvlocationid.
    /// </summary>
    public class ReceivedItemForRest
    {
        public int receiveditemid { get; set; }
        public int pohid { get; set; }
        public int polid { get; set; }
        public int invlocationid { get; set; }
        public double deliveredquantity { get; set; }
        [MaxLength(15)]
        public string delivereduom { get; set; }
        public Decimal purchasedprice { get; set; }
        public string datedelivered { get; set; }
        [MaxLength(25)]
        public string lotnumber { get; set; }
        public string expirydate { get; set; }
        public string serialno { get; set; }
        public int serialinvlocationid { get; set; }
    }
}
