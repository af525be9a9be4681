using System;
using SQLite;

namespace Pelviria.Data
{
    /// <summary>
    /// A transfer order pick saved on the device until it reaches the server, one row per picked
    /// lot and location.
    /// </summary>
    [Table("transferorderpick")]
    public class TransferOrderPick
    {
        [PrimaryKey, AutoIncrement]
        public int transferorderpickid { get; set; }

        public int userid { get; set; }
        public int transferorderid { get; set; }
        public int transferorderitemid { get; set; }
        public int locationid { get; set; }
        public string lotnumber { get; set; }
        public DateTime? expirationdate { get; set; }
        public double quantity { get; set; }
        public int companyid { get; set; }
        public int whid { get; set; }
    }

    /// <summary>
    /// One row per serial scanned for a saved transfer order pick.
    /// </summary>
    [Table("transferorderpickserial")]
    public class TransferOrderPickSerial
    {
        [PrimaryKey, AutoIncrement]
        public int transferorderpickserialid { get; set; }

        public int transferorderid { get; set; }
        public int transferorderitemid { get; set; }
        public int locationid { get; set; }
        public string serial { get; set; }
        public int companyid { get; set; }
        public int whid { get; set; }
    }
}
