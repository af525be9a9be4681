/*
 * Declares the sqlite-net table mappings for categories, inventory locations, roles, units of
 * measurement, users, warehouses, customer orders and their items and statuses, cycle counts,
 * inventory items, item movements and item serials. Each class maps to the table named in its
 * Table attribute, with an auto-incremented primary key. Many yes/no fields are stored as int or
 * byte rather than bool.
 */
using System;
using SQLite;

namespace Pelviria.Data
{
    [Table("category")]
    public class Category
    {
        [PrimaryKey, AutoIncrement]
        public int id { get; set; }

        /// <summary>
        /// MaxLength only sets the declared column size when sqlite-net creates the table; SQLite
        /// itself does not reject longer strings.
        /// </summary>
        [MaxLength(30)]
        public string name { get; set; }

        [MaxLength(500)]
        public string description { get; set; }

        [MaxLength(10)]
        public string shortcode { get; set; }

        public int imageid { get; set; }

        /// <summary>
        /// The deleted flag is an int rather than a bool, so queries compare it with numbers.
        /// </summary>
        public int deleted { get; set; }

        public int clientid { get; set; }
    }

    /// <summary>
    /// Besides the mapped columns, this class keeps two bool values in private fields that start as
    /// false.
    /// </summary>
    [Table("invlocations")]
    public class InvLocation
    {
        bool addedToCycleCount = false;
        bool alreadyInCycleCount = false;
        [PrimaryKey, AutoIncrement]
        public int ilid { get; set; }

        public int warehouseid { get; set; }

        [MaxLength(30)]
        public string ilname { get; set; }

        [MaxLength(50)]
        public string ildescription { get; set; }

        public int ildefault { get; set; }

        public int ilgoodsin { get; set; }

        public int ilgoodsout { get; set; }

        public int lft { get; set; }

        public int rgt { get; set; }

        [MaxLength(32)]
        public string  importcode { get; set; }

        /// <summary>
        /// This property only wraps the private field; it adds no logic when the value is read or
        /// written.
        /// </summary>
        public bool AddedToCycleCount
        {
            get { return addedToCycleCount; }
            set { addedToCycleCount = value; }
        }
        public bool AlreadyInCycleCount
        {
            get { return alreadyInCycleCount; }
            set { alreadyInCycleCount = value; }
        }
    }

    [Table("roles")]
    public class Roles
    {
        [PrimaryKey, AutoIncrement]
        public int roleid { get; set; }

        [MaxLength(32)]
        public string rolename { get; set; }

        [MaxLength(10)]
        public string rolecode { get; set; }

        public int lft { get; set; }

        public int rgt { get; set; }
    }

    [Table("unitofmeasurement")]
    public class UnitOfMeasurement
    {
        [PrimaryKey, AutoIncrement]
        public int uomid { get; set; }

        /// <summary>
        /// The Column attribute stores isdefault in a column named default, so hand-written SQL
        /// must use that column name, not the property name.
        /// </summary>
        [Column("default")]
        public int isdefault { get; set; }

        [MaxLength(24)]
        public string uomname { get; set; }

        public int defaultqty { get; set; }
    }

    /// <summary>
    /// Each row pairs one userid with one roleid under its own generated key.
    /// </summary>
    [Table("userrole")]
    public class UserRole
    {
        [PrimaryKey, AutoIncrement]
        public int userroleid { get; set; }

        public int userid { get; set; }

        public int roleid { get; set; }

    }

    [Table("users")]
    public class User
    {
        [PrimaryKey, AutoIncrement]
        public int userid { get; set; }
        /// <summary>
        /// Holds the warehouse id under the same name as the Warehouse key, whid.
        /// </summary>
        public int whid { get; set; }

        [MaxLength(30)]
        public string userloginname { get; set; }

        [MaxLength(64)]
        public string userpassword { get; set; }

        [MaxLength(15)]
        public string usertype { get; set; }

        [MaxLength(64)]
        public string securekey { get; set; }

        /// <summary>
        /// Stored as a byte, so code compares it with numbers, not with true or false.
        /// </summary>
        public byte specifyputaway { get; set; }

        public string mobiletoken { get; set; }
    }

    [Table("warehouse")]
    public class Warehouse
    {
        [PrimaryKey, AutoIncrement]
        public int whid { get; set; }

        [MaxLength(50)]
        public string whname { get; set; }

        [MaxLength(50)]
        public string whaddress1 { get; set; }

        [MaxLength(50)]
        public string whaddress2 { get; set; }

        [MaxLength(50)]
        public string whaddress3 { get; set; }

        [MaxLength(30)]
        public string whcity { get; set; }

        /// <summary>
        /// Sized for a two-character value.
        /// </summary>
        [MaxLength(2)]
        public string whstate { get; set; }

        [MaxLength(10)]
        public string whzip { get; set; }

        [MaxLength(12)]
        public string whtel { get; set; }

        [MaxLength(12)]
        public string whfax { get; set; }

        [MaxLength(32)]
        public string timezone { get; set; }
    }

    /// <summary>
    /// The completed, cancelled and deleted flags are ints. The date columns are non-nullable
    /// DateTime, so on a new object a date that was never set holds DateTime.MinValue.
    /// </summary>
    [Table("customerorder")]
    public class CustomerOrder
    {
        [PrimaryKey, AutoIncrement]
        public int customerorderid { get; set; }

        [MaxLength(10)]
        public string ordersourceref { get; set; }

        [MaxLength(10)]
        public string status { get; set; }

        public DateTime ordereddate { get; set; }

        public DateTime completeddate { get; set; }

        public int completed { get; set; }

        [MaxLength(50)]
        public string extordernumber { get; set; }

        public int orderplacedbyuserid { get; set; }

        public int orderplaced { get; set; }

        [MaxLength(50)]
        public string ordernumber { get; set; }

        public int cancelled { get; set; }

        public int cancelledby { get; set; }

        public DateTime cancelleddate { get; set; }

        public int deleted { get; set; }

        public DateTime deleteddate { get; set; }

        public int qbstatus { get; set; }

        /// <summary>
        /// Declared as decimal, unlike the double quantities used elsewhere in these mappings.
        /// </summary>
        public decimal ordertotal { get; set; }

        [MaxLength(20)]
        public string projectno { get; set; }

	}

    /// <summary>
    /// Each row holds the customerorderid of its order, an imasterid, a double quantity and an int
    /// missing flag.
    /// </summary>
    [Table("customerorderitems")]
    public class CustomerOrderItems
    {
        [PrimaryKey, AutoIncrement]
        public int customerorderitemid { get; set; }

        public int customerorderid { get; set; }

        public int imasterid { get; set; }

        public double quantity { get; set; }

        public int missing { get; set; }
    }

    /// <summary>
    /// Holds status codes per company and client; code is sized for ten characters, the same as
    /// CustomerOrder.status.
    /// </summary>
    [Table("customerorderstatus")]
    public class CustomerOrderStatus
    {
        [PrimaryKey, AutoIncrement]
        public int customerorderstatusid { get; set; }

        [MaxLength(10)]
        public string code { get; set; }

        [MaxLength(50)]
        public string description { get; set; }

        public int companyid { get; set; }

        public int clientid { get; set; }
    }

    /// <summary>
    /// The inprogress and completed states are int flags. Its key, ccid, is the value that
    /// CycleCountItem and CycleCountLocation rows carry.
    /// </summary>
    [Table("cyclecount")]
    public class CycleCount
    {
        [PrimaryKey, AutoIncrement]
        public int ccid { get; set; }

        public DateTime datestarted { get; set; }

        public DateTime datecompleted { get; set; }

        public int whid { get; set; }

        public int userid { get; set; }

        public int claimerid { get; set; }

        public int inprogress { get; set; }

        public int completed { get; set; }

        public int completedby { get; set; }

        public DateTime completeddate { get; set; }

        /// <summary>
        /// Kept as a double; nothing in this class computes it.
        /// </summary>
        public double accuracy { get; set; }

        public int adjustment { get; set; }
    }

    /// <summary>
    /// Each row names its cycle count by ccid and its count location by cclocid, the keys of
    /// CycleCount and CycleCountLocation.
    /// </summary>
    [Table("cyclecountitem")]
    public class CycleCountItem
    {
        [PrimaryKey, AutoIncrement]
        public int ccitemid { get; set; }

        public int whid { get; set; }

        public int ccid { get; set; }

        public int cclocid { get; set; }

        public int imasterwhid { get; set; }

        [MaxLength(25)]
        public string lotnumber { get; set; }

        public DateTime expirydate { get; set; }

        /// <summary>
        /// The expected, found and damaged amounts are separate doubles; this class does not derive
        /// any of them from the others.
        /// </summary>
        public double amountexpected { get; set; }

        public double amountfound { get; set; }

        public double amountdamaged { get; set; }

        [MaxLength(255)]
        public string reason { get; set; }

        public int unexpected { get; set; }

        public int inspectedby { get; set; }

        public DateTime datetime { get; set; }

        public int completed { get; set; }
    }

    /// <summary>
    /// Each row ties an invlocid and a warehouse to a cycle count by ccid, with its own completion
    /// fields and accuracy.
    /// </summary>
    [Table("cyclecountlocations")]
    public class CycleCountLocation
    {
        [PrimaryKey, AutoIncrement]
        public int cclocid { get; set; }

        public int whid { get; set; }

        public int invlocid { get; set; }

        public int ccid { get; set; }

        public int completed { get; set; }

        public int completedby { get; set; }

        public DateTime completeddate { get; set; }

        public double locationaccuracy { get; set; }
    }

    /// <summary>
    /// The local key offlineinvitemid is generated by SQLite, while invitemid is an ordinary
    /// column, so the two values can differ.
    /// </summary>
    [Table("invitems")]
    public class InvItem
    {
        [PrimaryKey, AutoIncrement]
        public int offlineinvitemid { get; set; }

        public int invitemid { get; set; }

        public int whid { get; set; }
        public int imasterid { get; set; }

        public int receiptid { get; set; }

        public double deliveredquantity { get; set; }

        [MaxLength(15)]
        public string deliveryuom { get; set; }

        public DateTime datedelivered { get; set; }

        public DateTime expirydate { get; set; }

        /// <summary>
        /// Status fields such as putaway, accepted, reserved, locked, picked and shipped are int
        /// flags.
        /// </summary>
        public int putaway { get; set; }

        public int accepted { get; set; }

        public double stockquantity { get; set; }

        public int invlocationid { get; set; }

        public int targetlocationid { get; set; }

        public int reserveitemid { get; set; }

        public int reserved { get; set; }

        public int locked { get; set; }

        public int lockedbyuserid { get; set; }

        /// <summary>
        /// Unlike datedelivered and expirydate, this date is nullable, so it can be stored empty;
        /// the same holds for pickeddate and datelost.
        /// </summary>
        public DateTime? lockedtimestamp { get; set; }

        public int picked { get; set; }

        public int pickedbyuserid { get; set; }

        public DateTime? pickeddate { get; set; }

        public int reclaimable { get; set; }

        public int shipped { get; set; }

        public decimal purchasedprice { get; set; }

        [MaxLength(25)]
        public string lotnumber { get; set; }

        public int limbo { get; set; }

        public int temp { get; set; }

        public int leaked { get; set; }

        public DateTime? datelost { get; set; }

        [MaxLength(10)]
        public string packageno { get; set; }

        [MaxLength(10)]
        public string itemno { get; set; }

        [MaxLength(20)]
        public string palletno { get; set; }

        public string serialno { get; set; }

        public int instock { get; set; }

        public double parlevel { get; set; }

        /// <summary>
        /// Stored as a double, the same type as requestCount on OfflineTransferOrderRequestItems.
        /// </summary>
        public double requestCount { get; set; }
    }

    /// <summary>
    /// Each row keeps both locationid and originallocationid, so the location before and after the
    /// move are stored together.
    /// </summary>
    [Table("itemmovement")]
    public class ItemMovement
    {
        [PrimaryKey, AutoIncrement]
        public int movementid { get; set; }

        public int imasterid { get; set; }

        public int receiptid { get; set; }

        public double quantity { get; set; }

        public int userid { get; set; }

        public int locationid { get; set; }

        public int originallocationid { get; set; }

        public string palletno { get; set; }

        public string lotnumber { get; set; }

        public DateTime expirydate { get; set; }

        public int isputaway { get; set; }

        public double deliveredquantity { get; set; }

        [MaxLength(15)]
        public string deliveryuom { get; set; }

        public int whid { get; set; }
    }

    /// <summary>
    /// Stores one serial string per row, carrying the customerorderitemid key of its
    /// CustomerOrderItems row; an order item can have several rows.
    /// </summary>
    [Table("itemserial")]
    public class ItemSerial
    {
        [PrimaryKey, AutoIncrement]
        public int itemserialid { get; set; }

        public int customerorderitemid { get; set; }

        public string serial { get; set; }
    }
}
