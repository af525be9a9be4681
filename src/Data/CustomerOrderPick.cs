/*
 * Defines the SQLite-net row types for picks recorded against customer orders: one for lot and
 * quantity picks, and one for picked serial numbers. Each row gets an auto-increment key when
 * inserted. CreateTables adds companyid and whid to older copies of both tables as integer columns
 * defaulting to 0.
 */
using System;
using SQLite;

namespace Pelviria.Data
{
    [Table("customerorderpick")]
    public class CustomerOrderPick
    {
        public CustomerOrderPick()
        {
        }

        [PrimaryKey, AutoIncrement]
        public int customerorderpickid { get; set; }

        public int userid { get; set; }
        public int customerorderid { get; set; }
        public int customerorderitemid { get; set; }
        public int locationid { get; set; }
        public string lotnumber { get; set; }
        public DateTime? expirationdate { get; set; }
        public double quantity { get; set; }
        public int companyid { get; set; }
        public int whid { get; set; }
    }

    [Table("customerorderpickserial")]
    public class CustomerOrderPickSerial
    {
        public CustomerOrderPickSerial()
        {
        }

        [PrimaryKey, AutoIncrement]
        public int customerorderpickserialid { get; set; }

        public int customerorderid { get; set; }
        public int customerorderitemid { get; set; }
        public int locationid { get; set; }
        public string serial { get; set; }
        public int companyid { get; set; }
        public int whid { get; set; }
    }
}
