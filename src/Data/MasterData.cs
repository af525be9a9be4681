/*
 * Maps item, lexicon and purchase order records to SQLite tables through sqlite-net attributes,
 * and holds the data access classes for three per-company database files: reference, core and
 * inventory. Each access class keeps one static connection and one lock object, shared by every
 * instance and subclass. The constructor or ResetConnection opens the connection at a path built
 * from App.Settings.lastcompanyid, CreateTables then builds the schema, and CloseConnection drops
 * it. WarehouseDataAccess and LexiconDataAccess reuse the core connection and lock.
 * InventoryDataAccess reads stock for the logged-in user's warehouse, joins it in code to item
 * master and location rows, counts and purges pending change tables, and can write a trimmed copy
 * of its database file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using SQLite;
using Pelviria.Rest;

namespace Pelviria.Data
{
    #region "ItemMaster"
    /// <summary>
    /// Each property is a column of itemmaster. MaxLength only sets a varchar size in the generated
    /// schema, which SQLite does not enforce. The int flags perishable, tracklot and serialized
    /// count as on only when equal to 1, which is how InventoryDataAccess.GetSplitLocationInvItems
    /// reads them.
    /// </summary>
    [Table("itemmaster")]
    public class ItemMaster
    {
        [PrimaryKey, AutoIncrement]
        public int imasterid { get; set; }
        [MaxLength(30)]
        public string imastersku { get; set; }
        public string imasterupc { get; set; }
        [MaxLength(150)]
        public string imasterdesc { get; set; }
        [MaxLength(50)]
        public string imastercategory { get; set; }
        [MaxLength(15)]
        public string imasteruom { get; set; }
        public decimal imasterprice { get; set; }
        public decimal imasterweight { get; set; }
        public double imastereconorder { get; set; }
        public int imasterleadtime { get; set; }
        public int imasterkit { get; set; }
        [MaxLength(50)]
        public string imasterimage { get; set; }
        public int perishable { get; set; }
        public int tracklot { get; set; }
        public int active { get; set; }
        public int leakageriskid { get; set; }
        public int minccfrequencyid { get; set; }
        public int clientid { get; set; }
        public int serialized { get; set; }
        [MaxLength(100)]
        public string userfield1 { get; set; }
        [MaxLength(100)]
        public string userfield2 { get; set; }
        [MaxLength(100)]
        public string userfield3 { get; set; }
        [MaxLength(100)]
        public string userfield4 { get; set; }
        [MaxLength(100)]
        public string userfield5 { get; set; }
    }
    #endregion

    #region "ItemMasterUom"
    /// <summary>
    /// Each row pairs an imasterid with a uomid and a quantity, keyed by its own auto-incremented
    /// imuomid.
    /// </summary>
    [Table("itemmasteruom")]
    public class ItemMasterUom
    {
        [PrimaryKey, AutoIncrement]
        public int imuomid { get; set; }
        public int imasterid { get; set; }
        public int uomid { get; set; }
        public int quantity { get; set; }
        public int splituomid { get; set; }
    }
    #endregion

    #region Reference data access
    /// <summary>
    /// Owns the reference database connection. Because the connection and locker are static, all
    /// instances share one connection, and the constructor opens it only when none is open yet.
    /// </summary>
    public class ReferenceDataAccess
    {
        /// <summary>
        /// provides a lock for thread safety
        /// </summary>
        protected static SQLiteConnection ReferenceConn;
        /// <summary>
        /// Guards ReferenceConn. It is a different object from the core and inventory lockers, so
        /// work on one database does not block the other two.
        /// </summary>
        protected static object locker = new object();

        public ReferenceDataAccess()
        {
            if (ReferenceConn == null)
            {
                ReferenceConn = new SQLiteConnection(GetDatabasePath());
            }
        }

        /// <summary>
        /// uses for debugging and distributing.  Exposes the database location
        /// </summary>
        /// <returns></returns>
        public static string GetDatabasePath()
        {
            string dbName = "zen_reference.sqlite";
            string appData = Xamarin.Essentials.FileSystem.AppDataDirectory;
            string dbCompanyFolder = App.Settings.lastcompanyid.ToString();

            // For lastcompanyid 42 the result is AppDataDirectory/42/zen_reference.sqlite. Unlike
            // the core and inventory path helpers, this one does not create the company folder.
            return System.IO.Path.Combine(appData, dbCompanyFolder, dbName);
        }

        /// <summary>
        /// run once at login, create all tables
        /// </summary>
        /// <returns></returns>
        public static void CreateTables()
        {
            // sqlite-net's CreateTable creates each table only when it is absent, so running this
            // again on an existing file keeps its rows. It takes no lock and needs ReferenceConn
            // to be open already.
            ReferenceConn.CreateTable<ItemMaster>();
            ReferenceConn.CreateTable<ItemMasterUom>();
            ReferenceConn.CreateTable<ItemMasterWh>();
        }

        /// <summary>
        /// gets the version of the database.  
        /// </summary>
        /// <returns></returns>
        public static int GetVersion()
        {
            try
            {
                // Reopens the connection when it has been closed, so the version can still be read
                // after CloseConnection.
                if (ReferenceConn == null)
                    ResetConnection();

                lock (locker)
                {
                    // user_version is an integer SQLite keeps in the file header, and a newly
                    // created database reports 0.
                    return ReferenceConn.ExecuteScalar<int>("PRAGMA user_version");
                }
            }
            catch (Exception ex)
            {
                // Any failure also returns 0, so callers get the same value for an error and for
                // an unversioned file.
                return 0;
            }
        }

        /// <summary>
        /// whenever we need to switch database, we have can call this
        /// </summary>
        public static void ResetConnection()
        {
            lock (locker)
            {
                // The path is rebuilt from lastcompanyid, so calling this after that setting
                // changes points the shared connection at the other company's file.
                ReferenceConn = new SQLiteConnection(GetDatabasePath());
            }
        }

        /// <summary>
        /// closing is important, especially when uninstalling and reinstalling
        /// logging in
        /// </summary>
        public static void CloseConnection()
        {
            if (ReferenceConn != null)
            {
                lock (locker)
                {
                    ReferenceConn.Close();
                    // Clearing the field lets the constructor and GetVersion open a fresh
                    // connection later.
                    ReferenceConn = null;
                }
            }
        }
    }
    #endregion

    #region Core data access
    /// <summary>
    /// Owns the core database connection. WarehouseDataAccess and LexiconDataAccess inherit
    /// CoreConn and locker, so their queries run on this same connection under this same lock.
    /// </summary>
    public class CoreDataAccess
    {
        /// <summary>
        /// provides a lock for thread safety
        /// </summary>
        protected static SQLiteConnection CoreConn;
        protected static object locker = new object();
        public CoreDataAccess()
        {
            if (CoreConn == null)
            {
                CoreConn = new SQLiteConnection(GetDatabasePath());
            }
        }

        /// <summary>
        /// uses for debugging and distributing.  Exposes the database location
        /// </summary>
        /// <returns></returns>
        public static string GetDatabasePath()
        {
            string dbName = "zen_core.sqlite";
            string appData = Xamarin.Essentials.FileSystem.AppDataDirectory;
            string dbCompanyFolder = App.Settings.lastcompanyid.ToString();
            // SQLite cannot create a file inside a missing directory, so the company folder is
            // created first. CreateDirectory does nothing when the folder already exists.
            System.IO.Directory.CreateDirectory(System.IO.Path.Combine(appData, dbCompanyFolder));

            return System.IO.Path.Combine(appData, dbCompanyFolder, dbName);
        }

        /// <summary>
        /// run once at login, create all tables
        /// </summary>
        /// <returns></returns>
        public static void CreateTables()
        {
            // Runs without the lock and needs CoreConn to be open. Tables that already exist are
            // left as they are.
            CoreConn.CreateTable<Category>();
            CoreConn.CreateTable<InvLocation>();
            CoreConn.CreateTable<Roles>();
            CoreConn.CreateTable<UnitOfMeasurement>();
            CoreConn.CreateTable<UserRole>();
            CoreConn.CreateTable<User>();
            CoreConn.CreateTable<Warehouse>();
        }

        /// <summary>
        /// gets the version of the database.  
        /// </summary>
        /// <returns></returns>
        public static int GetVersion()
        {
            try
            {
                if (CoreConn == null)
                    ResetConnection();

                lock (locker)
                {
                    return CoreConn.ExecuteScalar<int>("PRAGMA user_version");
                }
            }
            catch (Exception ex) 
            { 
                // Errors and a new database both give 0.
                return 0; 
            }
        }

        /// <summary>
        /// whenever we need to switch database, we have can call this
        /// </summary>
        public static void ResetConnection()
        {
            lock(locker)
            {
                // Uses the path of the current lastcompanyid, which is how setWarehouse and
                // company switches reach the right file.
                CoreConn = new SQLiteConnection(GetDatabasePath());
            }
        }

        /// <summary>
        /// closing is important, especially when uninstalling and reinstalling
        /// logging in
        /// </summary>
        public static void CloseConnection()
        {
            if (CoreConn != null)
            {
                lock (locker)
                {
                    CoreConn.Close();
                    // After this the inherited query methods in WarehouseDataAccess and
                    // LexiconDataAccess use CoreConn directly, so the constructor or
                    // ResetConnection has to run again before they are called.
                    CoreConn = null;
                }
            }
        }

    }
    #endregion

    #region "Inventory Data Access"
    /// <summary>
    /// Owns the inventory database connection and its queries. Most readers hold locker for their
    /// whole body, including nested calls into ItemMasterDataAccess and LocationDataAccess, and
    /// several read App.LoggedInUser.whid to limit rows to the user's warehouse.
    /// </summary>
    public class InventoryDataAccess
    {
        /// <summary>
        /// provides a lock for thread safety
        /// </summary>
        protected static SQLiteConnection InventoryConn;
        protected static object locker = new object();
        public InventoryDataAccess()
        {
            if (InventoryConn == null)
            {
                // The false argument turns off sqlite-net's storing of DateTime values as ticks,
                // so dates in this file are kept as text; InsertNewInvItem also passes its dates
                // as strings.
                InventoryConn = new SQLiteConnection(GetDatabasePath(), false);
            }
        }

          /// <summary>
        /// uses for debugging and distributing.  Exposes the database location
        /// </summary>
        /// <returns></returns>
        public static string GetDatabasePath(bool isSlim = false)
        {
            string dbName;
            // The slim file name is requested only by CreateSlimDatabase; every connection in this
            // class uses the full file.
            if (isSlim)
                dbName = "zen_inventory_slim.sqlite";
            else
                dbName = "zen_inventory.sqlite";

            string dbCompanyFolder = App.Settings.lastcompanyid.ToString();
            string appData = Xamarin.Essentials.FileSystem.AppDataDirectory;
            System.IO.Directory.CreateDirectory(System.IO.Path.Combine(appData, dbCompanyFolder));

            return System.IO.Path.Combine(appData, dbCompanyFolder, dbName);
        }

        /// <summary>
        /// run once at login, create all tables
        /// </summary>
        /// <returns></returns>
        public static void CreateTables()
        {
            // Creates each missing table and leaves existing ones with their rows. It runs without
            // the lock and needs InventoryConn to be open.
            InventoryConn.CreateTable<CustomerOrder>();
            InventoryConn.CreateTable<CustomerOrderItems>();
            InventoryConn.CreateTable<CustomerOrderStatus>();
            InventoryConn.CreateTable<CycleCount>();
            InventoryConn.CreateTable<CycleCountItem>();
            InventoryConn.CreateTable<CycleCountLocation>();
            InventoryConn.CreateTable<InvItem>();
            InventoryConn.CreateTable<ItemMovement>();
            InventoryConn.CreateTable<ItemSerial>();
            InventoryConn.CreateTable<ItemStockChange>();
            InventoryConn.CreateTable<PickedItem>();
            InventoryConn.CreateTable<PurchaseOrderHeader>();
            InventoryConn.CreateTable<PurchaseOrderLine>();
            InventoryConn.CreateTable<ReceivedItem>();
            InventoryConn.CreateTable<ReceivedSerial>();
            InventoryConn.CreateTable<Serial>();
            InventoryConn.CreateTable<ReceivedNoPoItem>();
            InventoryConn.CreateTable<ReceivedNoPoSerial>();
            InventoryConn.CreateTable<Receipt>();
            InventoryConn.CreateTable<SyncItem>();
        }

        /// <summary>
        /// run checkdatabasestatus to see what tables where added
        /// </summary>
        /// <returns></returns>
        public static void CreateTablesNew()
        {
            // These are the last three tables of CreateTables. Running only them adds the no-PO
            // receipt tables to a database created without them, without touching the other
            // tables.
            InventoryConn.CreateTable<ReceivedNoPoItem>();
            InventoryConn.CreateTable<ReceivedNoPoSerial>();
            InventoryConn.CreateTable<Receipt>();
        }

        /// <summary>
        /// gets the version of the database.  
        /// </summary>
        /// <returns></returns>
        public static int GetVersion()
        {
            try
            {
                // Reopens a closed connection first, so this works after CloseConnection.
                if (InventoryConn == null)
                    ResetConnection();

                lock (locker)
                {
                    return InventoryConn.ExecuteScalar<int>("PRAGMA user_version");
                }
            }
            catch (Exception ex) 
            { 
                return 0; 
            }
        }

        /// <summary>
        /// whenever we need to switch database, we have can call this
        /// </summary>
        public static void ResetConnection()
        {
            lock(locker)
            {
                // Keeps the false ticks setting, so a reopened connection reads dates the same way
                // as the first.
                InventoryConn = new SQLiteConnection(GetDatabasePath(), false);
            }
        }

        /// <summary>
        /// closing is important, especially when uninstalling and reinstalling
        /// logging in
        /// </summary>
        public static void CloseConnection()
        {
            if (InventoryConn != null)
            {
                lock (locker)
                {
                    InventoryConn.Close();
                    // Query methods here use InventoryConn directly, so they need the constructor
                    // or ResetConnection to run again after this.
                    InventoryConn = null;
                }
            }
        }

        /// <summary>
        /// Builds a restock list from par levels: one query per warehouse item, plus a count when
        /// that query returns nothing. Items at or above par are left out, and items never stocked
        /// get a placeholder row. An empty input list gives an empty result.
        /// </summary>
        public static List<InvItem> GetInventoryBelowParLevelForWarhouse(List<ItemMasterWh> itemMasterWhs)
        {
            List<InvItem> invItems = new List<InvItem>();
            lock (locker)
            {
                foreach (ItemMasterWh itm in itemMasterWhs)
                {
                    // The HAVING clause filters on the summed stock, so the row comes back only
                    // when total stock is below par; the non-grouped columns come from one
                    // arbitrary row of the group.
                    string sql = "select *, sum(stockquantity) as instock from invitems " +
                        "where whid = ? and imasterid = ? group by imasterid having sum(stockquantity) < ?";
                    // The three arguments fill the placeholders in order: warehouse, item, then
                    // par level for the HAVING test.
                    var res = InventoryConn.Query<InvItem>(sql, itm.warehouseid, itm.imasterid, itm.parlevel);
                    if (res.Count > 0)
                    {
                        res[0].parlevel = itm.parlevel;
                        // Example: par 10 with stock rows summing to 4 gives instock 4 and
                        // requestCount 6.
                        res[0].requestCount = res[0].parlevel - res[0].instock;
                        invItems.Add(res[0]);
                    } else if(res.Count == 0 && itm.parlevel > 0 && InventoryConn.Table<InvItem>().Count(i => i.whid == itm.warehouseid && i.imasterid == itm.imasterid) == 0)
                    {
                        // Example: par 10 with no invitems rows gives instock 0 and requestCount
                        // 10. An item with par 0 and no rows is skipped.
                        InvItem iv = new InvItem
                        {
                            whid = itm.warehouseid,
                            imasterid = itm.imasterid,
                            parlevel = itm.parlevel,
                            requestCount = itm.parlevel,
                            instock = 0,
                        };
                        invItems.Add(iv);
                    }
                }
                return invItems;
            }
        }

        /// <summary>
        /// Returns the total stockquantity of an item in one warehouse.
        /// </summary>
        public static double GetInventoryFromWarehouse(int whid, int imasterid)
        {
            lock (locker)
            {
                try
                {
                    string sql = "select *, sum(stockquantity) as instock from invitems " +
                        "where whid = ? and imasterid = ? group by imasterid";
                    var res = InventoryConn.Query<InvItem>(sql, whid, imasterid);
                    // With no matching rows res is empty, so indexing it throws and the catch
                    // returns 0; a failed query also returns 0.
                    return res[0].instock;
                }
                catch(Exception ex)
                {
                    return 0;
                }
            }
        }
        
        /// <summary>
        /// Lists every invitems row of the item in the user's warehouse, one entry per row, not
        /// summed.
        /// </summary>
        public static List<InventoryItemLocation> GetInventoryItemLocations(int imasterid)
        {
            List<InventoryItemLocation> invItemsLocationList = new List<InventoryItemLocation>();

            lock (locker)
            {
                string sql = "select * from invitems where imasterid = ? and whid = ?";

                var res = InventoryConn.Query<InvItem>(sql, imasterid, App.LoggedInUser.whid);
                foreach (InvItem invItem in res)
                {
                    InventoryItemLocation invItemLocation = new InventoryItemLocation();

                    invItemLocation.LocationId = invItem.invlocationid.ToString();
                    // The cast drops any fractional part, so a quantity of 2.7 is shown as 2.
                    invItemLocation.Quantity =(int) invItem.stockquantity;
                    // The location name lookup runs while the inventory lock is held.
                    invItemLocation.Location = LocationDataAccess.GetInvLocation(invItem.invlocationid).ilname;
                    // Example: an expiry of 5 March 2025 at 14:30 becomes "2025-03-05 14:30:00".
                    invItemLocation.ExpiryDate = invItem.expirydate.ToString("yyyy-MM-dd HH:mm:ss");

                    invItemsLocationList.Add(invItemLocation);

                }
            }

            // LocationId is a string, so the sort is textual: "10" comes before "9". The sort runs
            // after the lock is released.
            invItemsLocationList =
                invItemsLocationList
                .OrderBy(items => items.LocationId)
                .ToList();


            return invItemsLocationList;
        }
        
        /// <summary>
        /// Returns one entry per item in the user's warehouse with its total stock, filled out with
        /// item master fields, sorted by SKU.
        /// </summary>
        public static List<InventoryItem> GetInventoryItems()
        {
            List<InventoryItem> invItems = new List<InventoryItem>();

            lock (locker)
            {
                // One row per item, with its stock summed over the warehouse; the other columns
                // come from one arbitrary row of the item.
                string sql = "select ii.*, sum(ii.stockquantity) as stockquantity from invitems ii " +
                    "where ii.whid = ? group by ii.imasterid";

                // The summed column is aliased back to stockquantity, so InStock below gets the
                // warehouse total, while location, lot, expiry and UOM come from whichever row
                // SQLite picks for the group.
                var res = InventoryConn.Query<InvItem>(sql, App.LoggedInUser.whid);
                foreach (InvItem invItem in res)
                {
                    InventoryItem inventoryItem = new InventoryItem();
                    // One item master lookup per row, made while the inventory lock is held.
                    ItemMaster itemMaster = ItemMasterDataAccess.GetItemMasterById(invItem.imasterid);

                    inventoryItem.IMasterId = invItem.imasterid;
                    inventoryItem.SKU = itemMaster.imastersku;
                    inventoryItem.Description = itemMaster.imasterdesc;
                    inventoryItem.Category = itemMaster.imastercategory;
                    inventoryItem.UOM = invItem.deliveryuom;
                    inventoryItem.Userfield1 = itemMaster.userfield1;
                    inventoryItem.Userfield2 = itemMaster.userfield2;
                    inventoryItem.Userfield3 = itemMaster.userfield3;
                    inventoryItem.Userfield4 = itemMaster.userfield4;
                    inventoryItem.Userfield5 = itemMaster.userfield5;

                    inventoryItem.LocationId = invItem.invlocationid;
                    inventoryItem.TargetLocationId = invItem.targetlocationid;
                    inventoryItem.InStock = invItem.stockquantity;
                    inventoryItem.ExpirationDate = invItem.expirydate;
                    inventoryItem.LotNumber = invItem.lotnumber;
                    inventoryItem.UPC = itemMaster.imasterupc;

                    invItems.Add(inventoryItem);

                }

            }

            invItems = invItems
                .OrderBy(items => items.SKU)
                .ToList();

            return invItems;
        }

        /// <summary>
        /// Looks up by invitemid, not by the local offlineinvitemid. First throws on an empty
        /// result, the catch swallows it, and the method returns null for a missing id or any query
        /// failure.
        /// </summary>
        public static InvItem GetInvItemByInvItemId(int invItemId)
        {
            InvItem invItem = null;

            lock (locker)
            {
                try
                {
                    string sql = "select * from invitems where invitemid = ?";
                    invItem = InventoryConn.Query<InvItem>(sql, invItemId).First();
                }
                catch(Exception ex)
                {

                }
            }

            return invItem;
        }

        /// <summary>
        /// Builds stock adjustment rows split by item, lot, expiry, location and serial for the
        /// user's warehouse. Rows that are picked, shipped, in limbo or leaked are left out. An
        /// imasterid of 0 or less means all items.
        /// </summary>
        public static List<InventoryStockAdjustItem> GetSplitLocationInvItems(int imasterid = 0)
        {
            List<InventoryStockAdjustItem> invItems = new List<InventoryStockAdjustItem>();

            lock (locker)
            {
                List<object> args = new List<object>();
                string whereimasterid = "";
                // The optional filter comes first in the WHERE clause, so its argument is added
                // before whid to keep the placeholders in order. Example: imasterid 7 gives
                // "ii.imasterid = ? and ii.whid = ?" with args [7, whid]; 0 gives args [whid]
                // only.
                if (imasterid > 0)
                {
                    whereimasterid = "ii.imasterid = ? and";
                    args.Add(imasterid);
                }
                args.Add(App.LoggedInUser.whid);

                // The left join adds only serials that are not reserved, in limbo or damaged, and
                // are in the same location. Grouping on serialno gives each such serial its own
                // row, and ifnull turns no serial into an empty string.
                string sql = "select distinct ii.* , sum(ii.stockquantity) as instock, ifnull(s.serialno,'') as serialno, ii.expirydate as expirydate from invitems ii " +
                            "left join serials s on ii.imasterid = s.imasterid and s.reserved = 0 and s.limbo = 0 and s.damaged = 0  and ii.invlocationid = s.invlocationid " +
                            $"where {whereimasterid} ii.whid = ? and ii.picked = 0 and ii.shipped = 0 and ii.limbo = 0 and ii.leaked = 0 " +
                            "group by ii.imasterid, ii.lotnumber, expirydate, ii.invlocationid, s.serialno";

                var res = InventoryConn.Query<InvItem>(sql, args.ToArray());
                foreach (InvItem invItem in res)
                {
                    InventoryStockAdjustItem inventoryStockChangeItem = new InventoryStockAdjustItem();
                    ItemMaster itemMaster = ItemMasterDataAccess.GetItemMasterById(invItem.imasterid);

                    inventoryStockChangeItem.IMasterId = invItem.imasterid;
                    inventoryStockChangeItem.LocationId = invItem.invlocationid.ToString();
                    inventoryStockChangeItem.Location = LocationDataAccess.GetInvLocation(invItem.invlocationid).ilname;
                    // A serialized item always expects 1 per row, whatever the summed stock; other
                    // items expect the group total.
                    inventoryStockChangeItem.Expected = itemMaster.serialized == 1 ? 1 : invItem.instock;
                    inventoryStockChangeItem.LotNumber = itemMaster.tracklot == 1 ? invItem.lotnumber : "";
                    // Values the item does not track are blanked: an empty lot when tracklot is
                    // not 1, and DateTime.MinValue when perishable is not 1.
                    inventoryStockChangeItem.ExpiryDate = itemMaster.perishable == 1 ? invItem.expirydate : DateTime.MinValue;
                    // The flag comes from whether the join found a serial number, not from the
                    // item master's serialized field.
                    inventoryStockChangeItem.Serialized = !string.IsNullOrEmpty(invItem.serialno);
                    inventoryStockChangeItem.SerialNo = invItem.serialno;
                    inventoryStockChangeItem.ClientId = itemMaster.clientid.ToString();
                    inventoryStockChangeItem.ClientName = "";
                    inventoryStockChangeItem.OfflineInvItemId = invItem.offlineinvitemid;

                    invItems.Add(inventoryStockChangeItem);

                }
            }

            return invItems;
        }

        /// <summary>
        /// Overwrites stockquantity of the row keyed by offlineinvitemid, the local id
        /// InsertNewInvItem returns. The statement runs through Query and its result is unused.
        /// </summary>
        public static void UpdateInvItem(int offlineinvitemid, int stockquantity)
        {
            lock (locker)
            {
                var res = InventoryConn.Query<InvItem>("update invitems set stockquantity = ? where offlineinvitemid = ?", stockquantity, offlineinvitemid);
            }
        }

        /// <summary>
        /// Inserts one invitems row and returns its offlineinvitemid, or 0 when any step throws.
        /// </summary>
        public static int InsertNewInvItem(InvItem item)
        {
            lock (locker)
            {
                try
                {
                    // Sixteen columns match sixteen placeholders and arguments; adding a column
                    // means changing all three together.
                    string sql = "insert into invitems (whid, imasterid, deliveredquantity, datedelivered, expirydate, putaway, accepted, stockquantity, invlocationid, targetlocationid, purchasedprice, lotnumber, picked, pickedbyuserid, datelost, invitemid) values(" +
                            "?, ?, ?, ?, ?, ?, " +
                            "?, ?, ?, ?, ?, ?, ?, ?, ?, ?" +
                            ")";

                    // Both dates go in as DateTime.ToString text, a null lot number becomes an
                    // empty string, and datelost is always DateTime.MinValue.
                    InventoryConn.Query<InvItem>(sql,
                        item.whid, item.imasterid, item.deliveredquantity, item.datedelivered.ToString(), item.expirydate.ToString(), item.putaway,
                        item.accepted, item.stockquantity, item.invlocationid, item.targetlocationid, item.purchasedprice, item.lotnumber ?? "", item.picked, item.pickedbyuserid, DateTime.MinValue.ToString(), item.invitemid);
                    // offlineinvitemid is not in the column list; it is read back from the row
                    // with the highest rowid, which is taken as the one just inserted.
                    return InventoryConn.Query<InvItem>("select offlineinvitemid from invitems order by rowid desc limit 1").First().offlineinvitemid;
                } catch(Exception ex)
                {
                    string msg = ex.Message;
                }

                return 0;
            }
        }

        /// <summary>
        /// Totals the rows in the nine pending change tables. The same nine tables are cleared by
        /// PurgeChanges, so the two lists must stay in step.
        /// </summary>
        public static int GetChangesCount()
        {
            lock(locker)
            {
                int count = 0;
                try
                {
                    count += InventoryConn.ExecuteScalar<int>("select count(*) from syncitem");
                    count += InventoryConn.ExecuteScalar<int>("select count(*) from itemmovement");
                    count += InventoryConn.ExecuteScalar<int>("select count(*) from pickeditem");
                    count += InventoryConn.ExecuteScalar<int>("select count(*) from itemstockchanges");
                    count += InventoryConn.ExecuteScalar<int>("select count(*) from receiveditem");
                    count += InventoryConn.ExecuteScalar<int>("select count(*) from receivedserial");
                    count += InventoryConn.ExecuteScalar<int>("select count(*) from receipt");
                    count += InventoryConn.ExecuteScalar<int>("select count(*) from receivednopoitem");
                    count += InventoryConn.ExecuteScalar<int>("select count(*) from receivednoposerial");
                }
                catch (Exception ex)
                {
                    // When one count fails, the tables counted before it still add up: 3 syncitem
                    // rows and 2 itemmovement rows, then a failing pickeditem count, returns 5.
                    App.ReportException(ex);
                }

                return count;

            }
        }
        /// <summary>
        /// Empties the same nine tables as GetChangesCount. There is no catch, so a failing delete
        /// stops the ones after it and leaves the earlier tables already empty.
        /// </summary>
        public static void PurgeChanges()
        {
            lock(locker)
            {
                InventoryConn.Execute("delete from syncitem");
                InventoryConn.Execute("delete from itemmovement");
                InventoryConn.Execute("delete from pickeditem");
                InventoryConn.Execute("delete from itemstockchanges");
                InventoryConn.Execute("delete from receiveditem");
                InventoryConn.Execute("delete from receivedserial");
                InventoryConn.Execute("delete from receipt");
                InventoryConn.Execute("delete from receivednopoitem");
                InventoryConn.Execute("delete from receivednoposerial");
            }
        }

        /// <summary>
        /// Writes a copy of the inventory database with the order, stock, serial and purchase order
        /// tables removed, then vacuums it.
        /// </summary>
        public static void CreateSlimDatabase()
        {
            string targetPath = GetDatabasePath(true);

            // The full database file is copied byte for byte before the copy is opened as a
            // database.
            System.IO.FileStream sourceDb = new System.IO.FileStream(GetDatabasePath(), System.IO.FileMode.Open, System.IO.FileAccess.Read);
            System.IO.FileStream targetDb = new System.IO.FileStream(targetPath, System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.Write);
            ReadWriteStream(sourceDb, targetDb);
            // This connection is separate from InventoryConn and is opened only on the copy.
            SQLiteConnection conn = new SQLiteConnection(targetPath, false);

            SQLiteException error = null;
            // Each drop has its own try, so a table missing from the copy does not stop the
            // others. Only the last error is kept.
            try { conn.Execute("drop table customerorder"); } catch (SQLiteException ex) { error = ex;  }
            try { conn.Execute("drop table customerorderitems"); } catch (SQLiteException ex) { error = ex; }
            try { conn.Execute("drop table customerorderstatus"); } catch (SQLiteException ex) { error = ex; }
            try { conn.Execute("drop table invitems"); } catch (SQLiteException ex) { error = ex; }
            try { conn.Execute("drop table itemserial"); } catch (SQLiteException ex) { error = ex; }
            try { conn.Execute("drop table poheader"); } catch (SQLiteException ex) { error = ex; }
            try { conn.Execute("drop table poline"); } catch (SQLiteException ex) { error = ex; }

            // Vacuum rebuilds the file so the space freed by the dropped tables is released.
            try { conn.Execute("vacuum"); } catch (SQLiteException ex) { error = ex; }

            // At most one exception is reported, the latest one caught.
            if (error != null)
                App.ReportException(error);

            conn.Close();
        }

        /// <summary>
        /// Copies read into write in 1024-byte chunks until Read returns 0. Example: a 2500-byte
        /// file is read as 1024, 1024 and 452 bytes, then 0.
        /// </summary>
        private static void ReadWriteStream(System.IO.Stream read, System.IO.Stream write)
        {
            const int BUFSIZE = 1024;
            byte[] buf = new byte[BUFSIZE];

            int nRead = read.Read(buf, 0, BUFSIZE);
            while (nRead > 0)
            {
                write.Write(buf, 0, nRead);
                nRead = read.Read(buf, 0, BUFSIZE);
            }
            // Both streams are closed here, so callers must not use them afterwards.
            read.Close();
            write.Close();
        }

    }
    #endregion

    #region "Warehouse Data Access"
    /// <summary>
    /// Uses the inherited CoreConn and locker, so its queries share the core connection and lock.
    /// </summary>
    public class WarehouseDataAccess : CoreDataAccess
    {
        public static List<Warehouse> GetWarehouses()
        {
            lock (locker)
            {
                return CoreConn.Query<Warehouse>("select * from warehouse");
            }
        }

        public static Warehouse GetWarehouse(int id)
        {
            lock (locker)
            {
                // Returns the first match, or null when no warehouse has that whid.
                var warehouses = CoreConn.Query<Warehouse>("select * from warehouse where whid = ?", id);
                if (warehouses != null && warehouses.Count > 0)
                {
                    return warehouses.First();
                }
                return null;
            }
        }

        public static Warehouse GetWarehouse(string name)
        {
            lock (locker)
            {
                // Compares the name with SQLite's default text equality, which is case-sensitive.
                var warehouses = CoreConn.Query<Warehouse>("select * from warehouse where whname = ?", name);
                if (warehouses != null && warehouses.Count > 0)
                {
                    return warehouses.First();
                }
                return null;
            }
        }

        /// <summary>
        /// Saves the logged-in user's warehouse to the users table, reopens the core connection,
        /// then refreshes the current page.
        /// </summary>
        public static void setWarehouse()
        {
            lock (locker)
            {
                CoreConn.Query<User>("update users set whid = ? where userid = ?", App.LoggedInUser.whid, App.LoggedInUser.userid);
                // ResetConnection takes the same locker again, which works because C# locks are
                // re-entrant on the same thread.
                ResetConnection();

                //show relevant info based on selected warehouse
                Pelviria.Classes.GenericPageRefresh.RefreshPage();
            }
        }

    }
    #endregion

    #region "Lexicon Classes"
    /// <summary>
    /// Maps cfconcept rows. A concept has a code, singular and plural names and abbreviations, a
    /// use flag and a role.
    /// </summary>
    [Table("cfconcept")]
    public class LexiconConcept
    {

        [PrimaryKey, AutoIncrement]
        public int cfconceptid { get; set; }
        [MaxLength(30)]
        public string conceptcode { get; set; }
        [MaxLength(30)]
        public string conceptname { get; set; }
        [MaxLength(30)]
        public string conceptnameplural { get; set; }
        [MaxLength(10)]
        public string conceptnameabbv { get; set; }
        [MaxLength(11)]
        public string conceptnameabbvplural { get; set; }
        public int use { get; set; }

        [MaxLength(10)]
        public string role { get; set; }

        /// <summary>
        /// Not a column, so GetConcepts leaves it null.
        /// </summary>
        [Ignore]
        public Dictionary<string, LexiconField> fields { get; set; }
    }
    /// <summary>
    /// Maps cfvalues rows, each a named field with use and mustuse flags.
    /// </summary>
    [Table("cfvalues")]
    public class LexiconField
    {
        [PrimaryKey, AutoIncrement]
        public int cfid { get; set; }
        /// <summary>
        /// GetFields selects fields by this column.
        /// </summary>
        public int conceptid { get; set; }
        [MaxLength(30)]
        public string fieldcode { get; set; }
        [MaxLength(30)]
        public string fieldname { get; set; }
        [MaxLength(30)]
        public string fieldnameabbv { get; set; }
        public int use { get; set; }
        public int mustuse { get; set; }

    }

    /// <summary>
    /// Reads lexicon concepts, fields and sections from the core database, each call holding the
    /// shared core lock.
    /// </summary>
    public class LexiconDataAccess : CoreDataAccess
    { 
        public static List<LexiconConcept> GetConcepts()
        {
            lock (locker)
            {
                return CoreConn.Query<LexiconConcept>("select * from cfconcept");
            }
        }

        public static List<LexiconField> GetFields(int conceptId)
        {
            lock (locker)
            {
                return CoreConn.Query<LexiconField>("select * from cfvalues "
                                                  + "where conceptid = ?", conceptId);
            }
        }

        public static List<LexiconSection> GetSections()
        {
            lock (locker)
            {
                return CoreConn.Query<LexiconSection>("select * from cfsection");
            }
        }
    }

    #region "Lexicon Sections"
    /// <summary>
    /// Maps cfsection rows, each with a code, name, use flag and role.
    /// </summary>
    [Table("cfsection")]
    public class LexiconSection
    {

        [PrimaryKey, AutoIncrement]
        public int cfsectionid { get; set; }
        [MaxLength(30)]
        public string sectioncode { get; set; }
        [MaxLength(30)]
        public string sectionname { get; set; }
        public int use { get; set; }

        [MaxLength(10)]
        public string role { get; set; }
    }
    #endregion
    #endregion

    #region "Purchase Order Classes"
    /// <summary>
    /// Maps poheader rows. The table is one of those CreateSlimDatabase drops from the copy.
    /// </summary>
    [Table("poheader")]
    public class PurchaseOrderHeader
    {
        [PrimaryKey, AutoIncrement]
        public int pohid { get; set; }

        [MaxLength(30)]
        public String pohaltid { get; set; }

        public int whid { get; set; }

        public DateTime pohrequiredby { get; set; }

        [MaxLength(30)]
        public string pohshipmethod { get; set; }

        [MaxLength(30)]
        public string pohterms { get; set; }

        public int pohpreparedby { get; set; }

        public DateTime pohprepareddate { get; set; }

        public int pohsupplierid { get; set; }

        public int clientid { get; set; }

        public DateTime pohcreateddate { get; set; }

        public int purchasedforclient { get; set; }

        [MaxLength(512)]
        public string notes { get; set; }

        [MaxLength(50)]
        public string suppliername { get; set; }

        /// <summary>
        /// Unlike LexiconConcept.fields, this has no Ignore attribute, so it is stored as a column.
        /// </summary>
        public int colorIndex { get; set; }
    }
    #endregion
}
