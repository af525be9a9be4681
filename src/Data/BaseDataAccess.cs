/*
 * Keeps one shared SQLite connection to a database file in the app data folder and brings that
 * database's schema up to date. The static BaseConn is opened by the first instance constructor,
 * by ResetConnection, or by CreateTables when it is still null. DeviceSettingsDataAccess reads and
 * writes through BaseConn while holding the shared locker. CreateTables walks the mapped tables
 * one by one. For each it adds columns that older databases lack, through checkForColumns or
 * direct ALTER statements, then probes for row 1, and creates the table when any of that throws.
 * GetDeviceSettings depends on the row 1 that CreateTables inserts into a fresh database.
 */
using System;
using System.IO;
using System.Linq;
using SQLite;
using Pelviria.Rest;
using Xamarin.Essentials;

namespace Pelviria.Data
{
    public class BaseDataAccess
    {
        /// <summary>
        /// One lock object for all code that takes it. Monitor locks are reentrant, so CreateTables
        /// can hold it while calling checkForColumns, which locks it again on the same thread.
        /// </summary>
        protected static object locker = new object();

        /// <summary>
        /// Static, so every instance and static helper shares one connection. It stays null until
        /// the first constructor call, CreateTables or ResetConnection opens it.
        /// </summary>
        protected static SQLiteConnection BaseConn;

        /// <summary>
        /// Constructing any instance is enough to open the connection. Once it is set, later
        /// instances leave it as it is.
        /// </summary>
        public BaseDataAccess()
        {
            if (BaseConn == null)
            {
                // this counts as a single connection and stays open until our app ends
                BaseConn = new SQLiteConnection(GetDatabasePath());
            }
        }

        /// <summary>
        /// Builds AppDataDirectory/offlinestorage/zen_base.sqlite and makes sure the offlinestorage
        /// folder exists first, since SQLite can create the database file but not a missing parent
        /// folder.
        /// </summary>
        public static string GetDatabasePath()
        {
            var sqliteFilename = "zen_base.sqlite";
            var documentsPath = FileSystem.AppDataDirectory;
            var path = Path.Combine(documentsPath, "offlinestorage", sqliteFilename);

            // The folder is only created on first run or after it has been deleted. Every other
            // call costs a single existence check.
            if (!Directory.Exists(Path.Combine(documentsPath, "offlinestorage")))
            {
                Directory.CreateDirectory(Path.Combine(documentsPath, "offlinestorage"));
            }

            return path;
        }

        /// <summary>
        /// Adds each name in columnsToFind that tableName lacks. A name that is also in
        /// stringColumns becomes a text column defaulting to ''; any other name becomes an integer
        /// column defaulting to 0. Names are matched exactly and case-sensitively. Example: the
        /// table has companyid only, columnsToFind is {companyid, whid} and stringColumns is empty,
        /// so only whid is added, as INT 0. Exceptions are not caught here and reach the caller,
        /// such as an ALTER on a table that does not exist yet.
        /// </summary>
        public static void checkForColumns(string tableName, string[] stringColumns, string[] columnsToFind)
        {
            lock (locker)
            {
                var columns = BaseConn.GetTableInfo(tableName);

                foreach (var column in columnsToFind)
                {
                    // Find returns null when no existing column has this name, and that is the
                    // only case that issues an ALTER.
                    if (columns.Find(col => col.Name.Equals(column)) == null)
                    {
                        if (stringColumns.Contains(column))
                        {
                            // SQLite requires a non-null DEFAULT when adding a NOT NULL column,
                            // and that default is the value rows already in the table receive.
                            BaseConn.Execute("ALTER TABLE " + tableName + " ADD COLUMN " + column + " VARCHAR NOT NULL DEFAULT ''");
                        }
                        else
                        {
                            BaseConn.Execute("ALTER TABLE " + tableName + " ADD COLUMN " + column + " INT NOT NULL DEFAULT 0");
                        }
                    }
                }
            }
        }

        // This function creates tables in our database if they do not exist
        public static void CreateTables()
        {
            // Opening the connection here lets CreateTables run before any instance has been
            // constructed.
            if (BaseConn == null)
            {
                ResetConnection();
            }

            // Each block below follows one pattern: bring the columns up to date, then Get the row
            // with key 1. SQLite-net's Get throws when the table or that row is missing. The catch
            // then calls CreateTable<T>, which creates an absent table or adds mapped columns an
            // existing one lacks, so an existing but empty table also ends up there with its rows
            // kept.
            lock (locker)
            {
                // Row 1 is read, written back and read again. A failure at any step means there is
                // no usable settings row.
                try
                {
                    // Test to see if the table exists, there are ways to do this through the SQLite objects but I was not getting it to 
                    // work properly so I used a try catch block
                    var settings = BaseConn.Get<DeviceSettings>(1);
                    BaseConn.Update(settings);
                    BaseConn.Get<DeviceSettings>(1);
                }
                catch (Exception)
                {
                    BaseConn.CreateTable<DeviceSettings>();
                    Console.WriteLine("Created Table Device Settings");

                    DeviceSettings settings = new DeviceSettings();
                    settings.devicesettinsid = 1;
                    //default to ON
                    settings.enablebarcodeapplication = 1;
                    //default to off
                    settings.enableonetoonescanning = 0;
                    //default to off
                    settings.enablepartialorders = 0;
                    //default to off
                    settings.enabledarkmode = 0;

                    // This insert supplies the row 1 that GetDeviceSettings always asks for. An
                    // existing table that has rows but no row 1 also reaches this path.
                    BaseConn.Insert(settings);
                }

                // If offlineclaims does not exist, the ALTER in checkForColumns throws and the
                // catch creates the table with all of its mapped columns.
                try
                {
                    // this is for backwards compatability
                    checkForColumns("offlineclaims", new string[] { }, new string[] { "offlinecyclecountid" });

                    var offlineclaims = BaseConn.Get<OfflineClaims>(1);
                }
                catch (Exception)
                {
                    BaseConn.CreateTable<OfflineClaims>();
                }

                try
                {
                    // companyid and whid are added as INT default 0, so older pick rows read back
                    // with 0 for both.
                    checkForColumns("customerorderpick", new string[] { }, new string[] { "companyid", "whid" });

                    var offlinepicks = BaseConn.Get<CustomerOrderPick>(1);
                }
                catch (Exception)
                {
                    BaseConn.CreateTable<CustomerOrderPick>();
                }

                try
                {
                    checkForColumns("customerorderpickserial", new string[] { }, new string[] { "companyid", "whid" });

                    var offlinepicks = BaseConn.Get<CustomerOrderPickSerial>(1);
                }
                catch (Exception)
                {
                    BaseConn.CreateTable<CustomerOrderPickSerial>();
                }

                try
                {
                    // The transfer order pick tables get the same two integer columns as the
                    // customer order pick tables above.
                    checkForColumns("transferorderpick", new string[] { }, new string[] { "companyid", "whid" });

                    var offlinepicks = BaseConn.Get<TransferOrderPick>(1);
                }
                catch (Exception)
                {
                    BaseConn.CreateTable<TransferOrderPick>();
                }

                try
                {
                    checkForColumns("transferorderpickserial", new string[] { }, new string[] { "companyid", "whid" });

                    var offlinepicks = BaseConn.Get<TransferOrderPickSerial>(1);
                }
                catch (Exception)
                {
                    BaseConn.CreateTable<TransferOrderPickSerial>();
                }

                try
                {
                    // stringColumns is empty, so all four missing ids are added as integer columns
                    // defaulting to 0.
                    checkForColumns("cyclecountlocationcomplete", new string[] { }, new string[] { "companyid", "offlinecyclecountid", "offlinecyclecountlocationid", "locationid" });

                    var cyclecountlocation = BaseConn.Get<CycleCountLocationCount>(1);
                }
                catch (Exception)
                {
                    BaseConn.CreateTable<CycleCountLocationCount>();
                }

                try
                {
                    // The five integer columns go through checkForColumns. PartiallyAllocated is
                    // added separately as a nullable BOOL with no default, which leaves NULL in
                    // existing rows.
                    checkForColumns("offlineorder", new string[] { }, new string[] { "CompanyId", "PickedCount", "DropShipCount", "OrderedCount", "WhId" });

                    var temp = BaseConn.Get<CycleCountLocationCount>(1);


                    var offlinecolumns = BaseConn.GetTableInfo("offlineorder");

                    if (offlinecolumns.Find(o => o.Name.Equals("PartiallyAllocated")) == null)
                    {
                        BaseConn.Execute("ALTER TABLE offlineorder ADD COLUMN PartiallyAllocated BOOL NULL");

                    }

                    var offlineorder = BaseConn.Get<OfflineOrder>(1);
                }
                catch (Exception)
                {
                    BaseConn.CreateTable<OfflineOrder>();
                }

                // These tables have no columns to migrate, so each block only probes for row 1.
                try
                {
                    var offlineCustomerOrderItem = BaseConn.Get<OfflineCustomerOrderItem>(1);
                }
                catch (Exception)
                {
                    BaseConn.CreateTable<OfflineCustomerOrderItem>();
                }

                try
                {
                    var offlineTransferOrderItem = BaseConn.Get<OfflineTransferOrderItem>(1);
                }
                catch (Exception)
                {
                    BaseConn.CreateTable<OfflineTransferOrderItem>();
                }

                try
                {
                    var offlineserial = BaseConn.Get<OfflineSerial>(1);

                }
                catch (Exception)
                {
                    BaseConn.CreateTable<OfflineSerial>();
                }

                try
                {
                    // Both checks use the single column list read here. MadeOffline is NOT NULL
                    // with default 0 and NotifyEmail is nullable with no default, so older cycle
                    // counts read back with 0 and null.
                    var columns = BaseConn.GetTableInfo("offlinecyclecount");
                    if (columns.Find(cc => cc.Name.Equals("MadeOffline")) == null)
                    {
                        BaseConn.Execute("ALTER TABLE offlinecyclecount ADD COLUMN MadeOffline BOOLEAN NOT NULL DEFAULT 0");
                    }
                    if (columns.Find(cc => cc.Name.Equals("NotifyEmail")) == null)
                    {
                        BaseConn.Execute("ALTER TABLE offlinecyclecount ADD COLUMN NotifyEmail VARCHAR(80)");
                    };
                    var offlinecyclecounts = BaseConn.Get<OfflineCycleCount>(1);
                }
                catch (Exception)
                {
                    BaseConn.CreateTable<OfflineCycleCount>();
                }

                try
                {
                    // Both columns are looked up before either ALTER runs, and each missing one is
                    // added as INT default 0.
                    var columns = BaseConn.GetTableInfo("offlinecyclecountlocation");
                    var idColumn = columns.Find(cc => cc.Name.Equals("CompanyId"));
                    var offlineCycleCountIdColumn = columns.Find(cc => cc.Name.Equals("OfflineCycleCountId"));
                    if (idColumn == null)
                    {
                        BaseConn.Execute("ALTER TABLE offlinecyclecountlocation ADD COLUMN CompanyId INT NOT NULL DEFAULT 0");
                    }

                    if (offlineCycleCountIdColumn == null)
                    {
                        BaseConn.Execute("ALTER TABLE offlinecyclecountlocation ADD COLUMN OfflineCycleCountId INT NOT NULL DEFAULT 0");
                    }

                    var offlinecyclecountlocations = BaseConn.Get<OfflineCycleCountLocation>(1);
                }
                catch (Exception)
                {
                    BaseConn.CreateTable<OfflineCycleCountLocation>();
                }

                try
                {
                    checkForColumns("offlinestockadjustment", new string[] { }, new string[] { "CompanyId", "OfflineInvItemId" });

                    var offlinestockadjustment = BaseConn.Get<OfflineStockAdjustment>(1);
                }
                catch (Exception)
                {
                    BaseConn.CreateTable<OfflineStockAdjustment>();
                }

                // Only LocationName is in stringColumns, so it is added as VARCHAR default ''.
                // OfflineStockAdjustementId, LocationId and CompanyId become INT default 0.
                // Example: a table holding only LocationId gains the other three, and its existing
                // rows get '' for the name and 0 for the two ids.
                try
                {
                    // this is for backwards compatability 
                    checkForColumns("offlinecyclecountitemcount", new string[] { "LocationName" }, new string[] { "OfflineStockAdjustementId", "LocationId", "LocationName", "CompanyId" });

                    var temp = BaseConn.Get<OfflineCycleCountItemCount>(1);
                }
                catch (Exception)
                {
                    BaseConn.CreateTable<OfflineCycleCountItemCount>();
                }

                try
                {
                    // offlineitemmaster gains up to three integer id columns, each defaulting to
                    // 0.
                    checkForColumns("offlineitemmaster", new string[] { }, new string[] { "CompanyId", "OfflineCycleCountLocationId", "OfflineCycleCountId" });

                    var offlineitemmaster = BaseConn.Get<OfflineItemMaster>(1);
                }
                catch (Exception)
                {
                    BaseConn.CreateTable<OfflineItemMaster>();
                }


                // The remaining transfer order, tag and request tables have no migrations and are
                // created only when their probe throws.
                try
                {
                    var temp = BaseConn.Get<TransferOrderReceiveOffline>(1);
                }
                catch (Exception)
                {
                    BaseConn.CreateTable<TransferOrderReceiveOffline>();
                }

                try
                {
                    var temp = BaseConn.Get<TagOffline>(1);
                }
                catch (Exception)
                {
                    BaseConn.CreateTable<TagOffline>();
                }

                try
                {
                    var temp = BaseConn.Get<TransferOrderItemReceiveOffline>(1);
                }
                catch (Exception)
                {
                    BaseConn.CreateTable<TransferOrderItemReceiveOffline>();
                }

                try
                {
                    var temp = BaseConn.Get<OfflineTransferOrderRequest>(1);
                }
                catch (Exception)
                {
                    BaseConn.CreateTable<OfflineTransferOrderRequest>();
                }

                try
                {
                    var temp = BaseConn.Get<OfflineTransferOrderRequestItems>(1);
                }
                catch (Exception)
                {
                    BaseConn.CreateTable<OfflineTransferOrderRequestItems>();
                }

                try
                {
                    var temp = BaseConn.Get<EditedOfflineTransferOrderRequest>(1);
                }
                catch (Exception)
                {
                    BaseConn.CreateTable<EditedOfflineTransferOrderRequest>();
                }
            }

            try
            {
                var temp = BaseConn.Get<OfflineRemovedCycleCountLocation>(1);
            }
            catch (Exception)
            {
                BaseConn.CreateTable<OfflineRemovedCycleCountLocation>();
            }

        }

        /// <summary>
        /// Replaces the shared connection with a new one on the same path while holding the lock.
        /// Callers that also take the lock see either the old connection or the new one, never a
        /// half-done swap.
        /// </summary>
        public static void ResetConnection()
        {
            lock (locker)
            {
                BaseConn = new SQLiteConnection(GetDatabasePath());
            }
        }
    }
}
