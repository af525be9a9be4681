/*
 * Keeps the device's offline copies of cycle counts, their locations and item masters, completed
 * location counts, stock adjustments and removed locations in a local SQLite database through
 * BaseConn. It also converts rows between those tables and the Rest models. Every database access
 * runs inside lock(locker), and most queries are limited to App.Settings.lastcompanyid;
 * completed-count queries are also limited to App.LoggedInUser.userid. Records are found by their
 * server id, or by their local offline id when the server id is 0, so items created on the device
 * can still be addressed. Saving a claimed count or location inserts a row and then reads back the
 * newest row by rowid to learn its generated offline id. Deleting a location also deletes its item
 * masters and, once no locations remain, decides whether the parent count is deleted or marked
 * completed.
 */
using System;
using System.Linq;
using SQLite;
using System.Collections.Generic;
using Android.OS;
using Environment = System.Environment;
using File = Java.IO.File;
using JavaList = Java.Util.IList;
using Exception = System.Exception;
using Pelviria.Data;

namespace Pelviria.Data
{
	/// <summary>
	/// Holds only static members apart from an empty constructor, and shares locker and BaseConn
	/// from BaseDataAccess with the other data access classes.
	/// </summary>
	public class CycleCountLocationCountDataAccess:BaseDataAccess
	{
		public CycleCountLocationCountDataAccess ()
		{
		}

        /// <summary>
        /// Reads the completed rows for the logged-in user and current company, ordered by cycle
        /// count id, and groups them into lists keyed by the four ids. Each row becomes one
        /// Rest.CycleCountItemCount. For example, three rows with key (5,12,0,0) and one with
        /// (0,0,3,7) give two entries holding 3 and 1 items. An empty table gives an empty
        /// dictionary.
        /// </summary>
        public static Dictionary<Tuple<int, int, int, int>, List<Rest.CycleCountItemCount>> GetCycleCountLocationCountsForRest()
        {
            var cycleCountLocations = new List<CycleCountLocationCount>();
            // Only the query holds the lock; the grouping below works on the returned list after
            // the lock is released.
            lock (locker)
            {
                cycleCountLocations = BaseConn.Query<CycleCountLocationCount>("select * from cyclecountlocationcomplete where userid = ? and companyid = ? order by cyclecountid", App.LoggedInUser.userid, App.Settings.lastcompanyid);
            }
            var dict = new Dictionary<Tuple<int, int, int, int>, List<Rest.CycleCountItemCount>>();
            foreach(var cycle in cycleCountLocations)
            {
                // Tuple compares by value, so rows with the same four ids share one list. Rows for
                // the same location that differ in any one id land under separate keys.
                var key = new Tuple<int, int, int, int>(cycle.cyclecountid, cycle.cyclecountlocationid, cycle.offlinecyclecountid, cycle.offlinecyclecountlocationid);
                if(!dict.ContainsKey(key))
                {
                    dict.Add(key, new List<Rest.CycleCountItemCount>());
                }

                dict[key].Add(new Rest.CycleCountItemCount(cycle));
            }
            return dict;
        }

        /// <summary>
        /// Returns the completed rows saved under one offline cycle count id for the current user
        /// and company. Passing 0 matches the rows whose offline count id was stored as 0.
        /// </summary>
        public static List<CycleCountLocationCount> GetCompletedLocationsByOfflineCycleCountId(int offlineCycleCountId)
        {
            var completedCycleCountLocations = new List<CycleCountLocationCount>();
            lock (locker)
            {
                completedCycleCountLocations = BaseConn.Query<CycleCountLocationCount>("select * from cyclecountlocationcomplete where offlinecyclecountid = ? and userid = ? and companyid = ?", offlineCycleCountId, App.LoggedInUser.userid, App.Settings.lastcompanyid);
            }
            return completedCycleCountLocations;
        }
        /// <summary>
        /// Writes each row back with Update, which matches on the row's primary key, so the rows
        /// should come from a query such as GetCompletedLocationsByOfflineCycleCountId. All updates
        /// run under one lock; an empty list does nothing.
        /// </summary>
        public static void updateCompletedCycleCountLocations (List<CycleCountLocationCount> completedCycleCountLocations)
        {
            lock (locker)
            {
                foreach (var ccl in completedCycleCountLocations)
                {
                    BaseConn.Update(ccl);
                }
            }
        }
        /// <summary>
        /// Inserts one completed-count row per item, taking the location's server and offline ids
        /// and the item's counted values. The user and company come from the current session, not
        /// from the location. Rows are inserted, never merged, so saving the same location twice
        /// stores its items twice; RemoveCycleCountLocationCountsByIds deletes them by id.
        /// </summary>
        public static void SaveCycleCountLocationCountFromRest(Rest.CycleCountLocation cycleCountLocation, List<Rest.CycleCountItemCount> items)
        {
            lock (locker)
            {
                foreach (var item in items)
                {
                    var cccl = new CycleCountLocationCount();

                    cccl.userid = App.LoggedInUser.userid;
                    cccl.cyclecountid = cycleCountLocation.CycleCountId;
                    cccl.cyclecountlocationid = cycleCountLocation.CycleCountLocationId;

                    cccl.imasterid = item.IMasterId;
                    cccl.lotnumber = item.LotNumber;
                    cccl.expirationdate = item.ExpirationDate;
                    cccl.serial = item.Serial;
                    cccl.expected = item.Expected;
                    cccl.found = item.Found;
                    cccl.damaged = item.Damaged;
                    cccl.companyid = App.Settings.lastcompanyid;
                    cccl.offlinecyclecountid = cycleCountLocation.OfflineCycleCountId;
                    cccl.offlinecyclecountlocationid = cycleCountLocation.OfflineCycleCountLocationId;
                    // Location is read once per item, so a null Location throws as soon as items
                    // is non-empty.
                    cccl.locationid = cycleCountLocation.Location.Id;

                    BaseConn.Insert(cccl);
                }
            }
        }

        #region OfflineCycleCounts

        /// <summary>
        /// Converts the count, inserts it, then reads back the newest row so the caller gets the
        /// locally generated offlinecyclecountid. The company id comes from the count's own
        /// Company, set in ConvertCycleCountToOffline, not from the current settings.
        /// </summary>
        public static OfflineCycleCount SaveClaimedCycleCountOffline(Rest.CycleCount cycleCount)
        {
            var offlineCycleCount = ConvertCycleCountToOffline(cycleCount);

            OfflineCycleCount newCycleCount;
            lock (locker)
            {
                BaseConn.Insert(offlineCycleCount);
                // The insert and this read-back share one lock, so no other locked insert into the
                // table can land between them. The newest row by rowid is therefore the one just
                // inserted.
                newCycleCount = BaseConn.Query<OfflineCycleCount>("select * from offlinecyclecount order by rowid desc limit 1 ").First();
            }
            return newCycleCount;
        }

        /// <summary>
        /// Inserts the location, reads it back to learn its offline id, replaces its item masters
        /// when Items is set, and returns that offline location id. The return happens inside the
        /// lock, which is released on exit.
        /// </summary>
        public static int SaveClaimedCycleCountLocation(Rest.CycleCountLocation cycleCountLocation)
        {
            var offlineCycleCountLocation = ConvertCycleCountLocationToOffline(cycleCountLocation);
            // ConvertCycleCountLocationToOffline sets no company, so the current company is
            // stamped here before the insert.
            offlineCycleCountLocation.CompanyId = App.Settings.lastcompanyid;

            lock (locker)
            {
                BaseConn.Insert(offlineCycleCountLocation);

                var savedLocation = BaseConn.Query<OfflineCycleCountLocation>("select * from offlinecyclecountlocation order by rowid desc limit 1 ").First();

                // With a null Items list, no item masters are deleted or inserted, and
                // ItemMasterIds is stored as an empty string.
                if (cycleCountLocation.Items != null)
                {
                    // Clears earlier item masters before inserting new ones. A server location
                    // passes 0 as the offline location id, so the delete matches on
                    // CycleCountLocationId; a device-made location matches on its new offline id.
                    // For example, location 12 of count 5 with offline count 0 deletes rows where
                    // CycleCountLocationId = 12 and CycleCountId = 5.
                    DeleteOfflineItemsForCycleCountLocation(
                        cycleCountLocation.CycleCountLocationId, 
                        cycleCountLocation.CycleCountId,
                        savedLocation.OfflineCycleCountId,
                        cycleCountLocation.CycleCountLocationId != 0 ? 0 : savedLocation.offlinecyclecountlocationid);

                    foreach (var itemMaster in cycleCountLocation.Items)
                    {
                        // Each item master stores both the server ids and the offline ids, so
                        // later lookups and deletes by either form find it.
                        OfflineItemMaster offlineItemMaster = ConvertItemMasterToOffline(itemMaster, cycleCountLocation.CycleCountId, cycleCountLocation.CycleCountLocationId, savedLocation.offlinecyclecountlocationid, savedLocation.OfflineCycleCountId);

                        BaseConn.Insert(offlineItemMaster);
                    }
                }

                return savedLocation.offlinecyclecountlocationid;
            }
        }

        /// <summary>
        /// Copies only the counted fields. OfflineStockAdjustementId and CompanyId keep their
        /// defaults here and are set by SaveOfflineInventoryItem.
        /// </summary>
        private static OfflineCycleCountItemCount ConvertInventoryItemToOfflineCycleItemCount(Rest.InventoryItemNewRest invItem)
        {
            return new OfflineCycleCountItemCount()
            {
                LotNumber = invItem.lotNumber,
                ExpirationDate = invItem.expirationDate,
                Serial = invItem.serialNumber,
                LocationId = invItem.locationId,
                LocationName = invItem.locationName,
                Found = invItem.found,
                Damaged = invItem.damaged
            };
        }

        /// <summary>
        /// Reverse of the conversion above; the company and stock adjustment ids are not carried
        /// over into the Rest item.
        /// </summary>
        private static Rest.InventoryItemNewRest ConvertOfflineInventoryItemToRest(OfflineCycleCountItemCount offlineCCItem)
        {
            return new Rest.InventoryItemNewRest()
            {
                locationId = offlineCCItem.LocationId,
                locationName = offlineCCItem.LocationName,
                found = offlineCCItem.Found,
                damaged = offlineCCItem.Damaged,
                serialNumber = offlineCCItem.Serial,
                lotNumber = offlineCCItem.LotNumber,
                expirationDate = offlineCCItem.ExpirationDate
            };
        }

        /// <summary>
        /// Stores one inventory line in the offlinecyclecountitemcount table, linked to its stock
        /// adjustment through OfflineStockAdjustementId and stamped with the current company. When
        /// SaveStockAdjustmentOffline calls this, it already holds locker; C# lock is reentrant on
        /// the same thread, so the nested lock does not block.
        /// </summary>
        public static void SaveOfflineInventoryItem(Rest.InventoryItemNewRest inventoryItem, int offlineStockAdjustmentId)
        {
            lock (locker)
            {
                var offlineInvItem = ConvertInventoryItemToOfflineCycleItemCount(inventoryItem);

                offlineInvItem.OfflineStockAdjustementId = offlineStockAdjustmentId;

                offlineInvItem.CompanyId = App.Settings.lastcompanyid;

                BaseConn.Insert(offlineInvItem);
            }
        }

        /// <summary>
        /// Copies the header fields only. The inventory, local id and company are handled by
        /// SaveStockAdjustmentOffline.
        /// </summary>
        private static OfflineStockAdjustment ConvertStockAdjustmentOffline(Rest.StockAdjustment stockAdjustment)
        {
            return new OfflineStockAdjustment()
            {
                IMasterId = stockAdjustment.itemId,
                IMasterSku = stockAdjustment.itemSku,
                WarehouseId = stockAdjustment.warehouseId,
                WarehouseName = stockAdjustment.warehouseName,
                ClientId = stockAdjustment.clientId,
                ClientName = stockAdjustment.clientName,
                Note = stockAdjustment.note
            };
        }

        /// <summary>
        /// Leaves offlinestockadjustmentid and inventory unset; GetStockAdjustments fills both
        /// after calling this.
        /// </summary>
        private static Rest.StockAdjustment ConvertOfflineStockAdjustmentToRest(OfflineStockAdjustment offlineStockAdjustment)
        {
            return new Rest.StockAdjustment()
            {
                itemId = offlineStockAdjustment.IMasterId,
                itemSku = offlineStockAdjustment.IMasterSku,
                warehouseId = offlineStockAdjustment.WarehouseId,
                warehouseName = offlineStockAdjustment.WarehouseName,
                clientId = offlineStockAdjustment.ClientId,
                clientName = offlineStockAdjustment.ClientName,
                note = offlineStockAdjustment.Note             
            };
        }

        /// <summary>
        /// Returns the inventory lines of one stock adjustment in the current company, converted to
        /// Rest items. Passing 0 matches lines stored with no stock adjustment id.
        /// </summary>
        public static List<Rest.InventoryItemNewRest> GetInventoryItemsRest(int offlineStockAdjustmentId)
        {
            var inventoryItems = new List<Rest.InventoryItemNewRest>();
            lock (locker)
            {
                foreach (var offlineRestItem in BaseConn.Query<OfflineCycleCountItemCount>(
                    "select * from offlinecyclecountitemcount where OfflineStockAdjustementId = ? and CompanyId = ?", offlineStockAdjustmentId, App.Settings.lastcompanyid))
                {
                    inventoryItems.Add(ConvertOfflineInventoryItemToRest(offlineRestItem));
                }
            }

            return inventoryItems;
        }

        /// <summary>
        /// Builds every stored stock adjustment of the current company, each with its inventory
        /// lines. That runs one extra query per adjustment; the nested lock in
        /// GetInventoryItemsRest re-enters on the same thread.
        /// </summary>
        public static List<Rest.StockAdjustment> GetStockAdjustments()
        {
            var stockAdjustments = new List<Rest.StockAdjustment>();
            lock (locker)
            {
                foreach (var offlineStockAdjustment in BaseConn.Query<OfflineStockAdjustment>(
                    "select * from offlinestockadjustment where CompanyId = ?", App.Settings.lastcompanyid))
                {
                    var restStockAdjustment = ConvertOfflineStockAdjustmentToRest(offlineStockAdjustment);

                    // Carries the local id so the caller can later remove the adjustment with
                    // DeleteStockAdjustmentById.
                    restStockAdjustment.offlinestockadjustmentid = offlineStockAdjustment.offlinestockadjustmentid;
                    
                    restStockAdjustment.inventory = GetInventoryItemsRest(offlineStockAdjustment.offlinestockadjustmentid);

                    stockAdjustments.Add(restStockAdjustment);
                }
            }

            return stockAdjustments;
        }

        /// <summary>
        /// Inserts the adjustment header, reads back its generated id, then saves each inventory
        /// line under that id, all under one lock. The inventory list must be non-null, because the
        /// loop iterates it directly.
        /// </summary>
        public static void SaveStockAdjustmentOffline(Rest.StockAdjustment stockAdjustment)
        {
            var offSA = ConvertStockAdjustmentOffline(stockAdjustment);

            offSA.CompanyId = App.Settings.lastcompanyid;

            lock (locker)
            {
                BaseConn.Insert(offSA);

                // Only the id column is selected, so every other field of the returned object
                // keeps its default value.
                var offSAId = BaseConn.Query<OfflineStockAdjustment>(
                    "select offlinestockadjustmentid from offlinestockadjustment order by rowid desc limit 1 ").First();

                foreach (var invItem in stockAdjustment.inventory)
                {
                    SaveOfflineInventoryItem(invItem, offSAId.offlinestockadjustmentid);
                }
            }
        }

        public static void DeleteClaimedCycleCountOfflineById(int cycleCountId, int offlineCycleCountId = 0)
        {
            // The server id is used when it is nonzero; otherwise the offline id is used. For
            // example, (0, 3) filters on offlinecyclecountid = 3. The two strings differ only in
            // the letter case of the offline column name.
            var ccIdSql = cycleCountId != 0 ? string.Format("CycleCountId = {0}", cycleCountId) : string.Format("offlinecyclecountid = {0}", offlineCycleCountId);
            var whereSql = cycleCountId != 0 ? string.Format("CycleCountId = {0}", cycleCountId) : string.Format("OfflineCycleCountId = {0}", offlineCycleCountId);
            lock (locker)
            {
                //Delete OfflineCycleCount
                BaseConn.Query<OfflineCycleCount>(
                    string.Format("delete from offlinecyclecount where {0} and CompanyId = {1}", ccIdSql, App.Settings.lastcompanyid));
                //Delete OfflineCycleCountLocation
                BaseConn.Query<OfflineCycleCountLocation>(
                    string.Format("delete from offlinecyclecountlocation where {0} and CompanyId = {1}", whereSql, App.Settings.lastcompanyid));
                //Delete OfflineItemMaster
                BaseConn.Query<OfflineItemMaster>(
                    string.Format("delete from offlineitemmaster where {0} and CompanyId = {1}", whereSql, App.Settings.lastcompanyid));
            }
        }

        /// <summary>
        /// Deletes one location and its item masters in the current company, then checks whether
        /// the count has any locations left. If none remain, it loads the count and looks for its
        /// completed rows. With no completed rows, the count is deleted. With completed rows and a
        /// count not made offline, the count is marked Completed. With completed rows and a count
        /// made offline, the count is left unchanged. In all three cases, every remaining item
        /// master of the count is then deleted.
        /// </summary>
        public static void DeleteClaimedCycleCountLocationOfflineById(int cycleCountId, int cycleCountLocationId, int offlineCycleCountId = 0, int offlineCycleCountLocationId = 0)
        {
            // cclIdSql filters locations and cclWhere filters item masters; both pick the server
            // location id when it is nonzero and the offline id otherwise.
            var cclIdSql = cycleCountLocationId != 0 ? string.Format("CycleCountLocationId = {0}", cycleCountLocationId) : string.Format("offlinecyclecountlocationid = {0}", offlineCycleCountLocationId);

            var ccIdSql = cycleCountId != 0 ? string.Format("CycleCountId = {0}", cycleCountId) : string.Format("offlinecyclecountid = {0}", offlineCycleCountId);

            var whereSql = cycleCountId != 0 ? string.Format("CycleCountId = {0}", cycleCountId) : string.Format("OfflineCycleCountId = {0}", offlineCycleCountId);

            var cclWhere = cycleCountLocationId != 0 ? string.Format("CycleCountLocationId = {0}", cycleCountLocationId) : string.Format("OfflineCycleCountLocationId = {0}", offlineCycleCountLocationId);

            lock (locker)
            {
                //Delete OfflineCycleCountLocation                
                BaseConn.Query<OfflineCycleCountLocation>(
                    string.Format("delete from offlinecyclecountlocation where {0} and {1} and CompanyId = {2}", whereSql, cclIdSql, App.Settings.lastcompanyid));
                //Delete OfflineItemMaster                
                BaseConn.Query<OfflineItemMaster>(
                    string.Format("delete from offlineitemmaster where {0} and {1} and CompanyId = {2}", whereSql, cclWhere, App.Settings.lastcompanyid));

                //When no locations remain, delete the cycle count or mark it completed
                if (!AreCycleCountLocationsSavedOffline(cycleCountId, offlineCycleCountId))
                {
                    // GetOfflineCycleCount uses First, so the count row must still exist at this
                    // point or an InvalidOperationException is thrown.
                    var cycleCount = GetOfflineCycleCount(cycleCountId, offlineCycleCountId);

                    // Completed rows carry the offline id the location was saved with; when none
                    // match it, the stored count's own offline id is tried, so a server count
                    // addressed by cycleCountId alone still finds its completed rows.
                    var offlineCountLocs = GetCompletedLocationsByOfflineCycleCountId(offlineCycleCountId);
                    if (offlineCountLocs.Count == 0)
                    {
                        offlineCountLocs = GetCompletedLocationsByOfflineCycleCountId(cycleCount.offlinecyclecountid);
                    }
                    // Both halves of this condition require zero completed rows, so the count is
                    // deleted whenever none are found, whatever MadeOffline is. A count with
                    // MadeOffline true and, say, two completed rows matches neither branch and
                    // stays as it is.
                    if ((cycleCount.MadeOffline && offlineCountLocs.Count == 0) || (!cycleCount.MadeOffline && offlineCountLocs.Count == 0))
                    {
                        BaseConn.Query<OfflineCycleCount>(
                            string.Format("delete from offlinecyclecount where {0} and CompanyId = {1}", ccIdSql, App.Settings.lastcompanyid));
                    }else if(!cycleCount.MadeOffline && offlineCountLocs.Count > 0)
                    {
                        // A server count with completed rows is kept and flagged Completed rather
                        // than deleted, so it stays stored next to its completed location rows.
                        BaseConn.Query<OfflineCycleCount>(
                            string.Format("update offlinecyclecount set Completed = true where {0} and CompanyId = {1}", ccIdSql, App.Settings.lastcompanyid));
                    }

                    // Runs after either branch, so the count's item masters are always cleared
                    // once its last location is gone.
                    BaseConn.Query<OfflineItemMaster>(
                        string.Format("delete from offlineitemmaster where {0} and CompanyId = {1}", whereSql, App.Settings.lastcompanyid));
                }
            }
        }

        /// <summary>
        /// Deletes a stock adjustment and its inventory lines in the current company. Ids of 0 or
        /// less do nothing, so this call never deletes the cycle-count item rows stored with
        /// adjustment id 0.
        /// </summary>
        public static void DeleteStockAdjustmentById(int said)
        {
            lock(locker)
            {
                if(said > 0)
                {
                    BaseConn.Query<OfflineStockAdjustment>(
                        string.Format("delete from offlinestockadjustment where offlinestockadjustmentid = {0} and CompanyId = {1}", said, App.Settings.lastcompanyid));

                    BaseConn.Query<OfflineCycleCountItemCount>(
                        string.Format("delete from offlinecyclecountitemcount where OfflineStockAdjustementId = {0} and CompanyId = {1}", said, App.Settings.lastcompanyid));
                }
            }
        }

        /// <summary>
        /// Deletes the item masters of one location. Unlike most methods here, the offline ids take
        /// precedence when they are nonzero. For example, (12, 5, 3, 0) deletes rows where
        /// CycleCountLocationId = 12 and OfflineCycleCountId = 3. The type argument only shapes any
        /// returned rows; the statement's table is offlineitemmaster.
        /// </summary>
        public static void DeleteOfflineItemsForCycleCountLocation(int cclid, int ccid, int offCcId = 0, int offCcLocation = 0)
        {
            var cclSql = offCcLocation == 0 ? string.Format("CycleCountLocationId = {0}", cclid) : string.Format("OfflineCycleCountLocationId = {0}", offCcLocation);

            var ccidSql = offCcId == 0 ? string.Format("CycleCountId = {0}", ccid) : string.Format("OfflineCycleCountId = {0}", offCcId);
            lock (locker)
            {
                BaseConn.Query<OfflineCycleCountItemCount>(
                string.Format("delete from offlineitemmaster where {0} and {1} and CompanyId = {2}", cclSql, ccidSql, App.Settings.lastcompanyid));
            }
        }
        /// <summary>
        /// Clears the offline count tables for all users and companies; completed counts and stock
        /// adjustments, including their inventory lines, are not touched.
        /// </summary>
        public static void DeleteAllOfflineCycleCounts()
        {
            // All four deletes run under one lock, so no other locked reader sees the tables half
            // cleared.
            lock (locker)
            {
                BaseConn.DeleteAll<OfflineCycleCount>();
                BaseConn.DeleteAll<OfflineCycleCountLocation>();
                BaseConn.Execute("delete from offlinecyclecountitemcount where OfflineStockAdjustementId = 0");
                BaseConn.DeleteAll<OfflineItemMaster>();
            }
        }

        /// <summary>
        /// Returns true when any count row matches the server id, or the offline id when the server
        /// id is 0. This check has no company filter, so a matching row stored for another company
        /// also gives true.
        /// </summary>
        public static bool IsCycleCountSavedOffline(int cycleCountId, int offCcId = 0)
        {
            List<OfflineCycleCount> cycleCounts = new List<OfflineCycleCount>();
            var whereSql = cycleCountId != 0 ? $"CycleCountId = {cycleCountId}" : $"offlinecyclecountid = {offCcId}";
            lock (locker)
            {
                cycleCounts = BaseConn.Query<OfflineCycleCount>("select * from offlinecyclecount where " + whereSql);
            }
            if (cycleCounts != null && cycleCounts.Count > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Returns true when a location row matches the server location id, or the offline id when
        /// that is 0, within the current company.
        /// </summary>
        public static bool IsCycleCountLocationSavedOffline(int cycleCountLocationId, int offCclId = 0)
        {
            var cycleCountLocations = new List<OfflineCycleCountLocation>();
            var whereSql = cycleCountLocationId != 0 ? $"CycleCountLocationId = {cycleCountLocationId}" : $"offlinecyclecountlocationid = {offCclId}";

            lock (locker)
            {
                cycleCountLocations = BaseConn.Query<OfflineCycleCountLocation>(
                    string.Format("select * from offlinecyclecountlocation where {0} and CompanyId = {1}", whereSql, App.Settings.lastcompanyid));
            }
            if (cycleCountLocations != null && cycleCountLocations.Count > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Returns true only when exactly one uncompleted location of the count remains in the
        /// current company. For example, three locations with two completed leave one open, giving
        /// true; zero or two open locations give false.
        /// </summary>
        public static bool LastLocationInCycleCount(int cycleCountId, int offlineCycleCountId = 0)
        {
            var cycleCountLocations = new List<OfflineCycleCountLocation>();
            var whereSql = cycleCountId != 0 ? $"CycleCountId = {cycleCountId}" : $"OfflineCycleCountId = {offlineCycleCountId}";
            lock (locker)
            {
                cycleCountLocations = BaseConn.Query<OfflineCycleCountLocation>(
                    string.Format("select * from offlinecyclecountlocation where {0} and CompanyId = {1} and Completed = 0", whereSql, App.Settings.lastcompanyid));
            }
            if (cycleCountLocations != null && cycleCountLocations.Count == 1)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Returns true when any location of the count is stored, completed or not.
        /// DeleteClaimedCycleCountLocationOfflineById uses this to detect that the count's last
        /// location is gone.
        /// </summary>
        public static bool AreCycleCountLocationsSavedOffline(int cycleCountId, int offlineCycleCountId = 0)
        {
            List<OfflineCycleCountLocation> cycleCountLocations = new List<OfflineCycleCountLocation>();
            var whereSql = cycleCountId != 0 ? $"CycleCountId = {cycleCountId}" : $"OfflineCycleCountId = {offlineCycleCountId}";
            lock (locker)
            {
                cycleCountLocations = BaseConn.Query<OfflineCycleCountLocation>(
                    string.Format("select * from offlinecyclecountlocation where {0} and CompanyId = {1}", whereSql, App.Settings.lastcompanyid));
            }
            if (cycleCountLocations != null && cycleCountLocations.Count > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the counts in the current company and the user's warehouse that are claimed by
        /// the current user or unclaimed (ClaimerUserId 0). Passing true keeps only counts with
        /// MadeOffline = 1; false accepts both stored values, 0 and 1.
        /// </summary>
        public static List<Rest.CycleCount> GetOfflineCycleCounts(bool getNewOfflineCycleCounts = false)
        {
            var offlineCycleCounts = new List<OfflineCycleCount>();
            var cycleCounts = new List<Rest.CycleCount>();
            var userSql = getNewOfflineCycleCounts ? "and MadeOffline = 1" : "and (MadeOffline = 0 or MadeOffline = 1)";
            lock (locker)
            {
                // If the query throws, the exception is caught and the method returns an empty
                // list instead of failing.
                try
                {
                    offlineCycleCounts = BaseConn.Query<OfflineCycleCount>(
                    string.Format("select * from offlinecyclecount where (ClaimerUserId = {0} or ClaimerUserId = 0) and CompanyId = {1} and WarehouseId = {2} {3}", App.LoggedInUser.userid, App.Settings.lastcompanyid, App.LoggedInUser.whid, userSql));
                }
                catch (Exception ex)
                {
                    var message = ex.Message;
                }
            }
            if (offlineCycleCounts != null)
            {
                foreach (var offlineCycleCount in offlineCycleCounts)
                {
                    var cc = ConvertOfflineToCycleCount(offlineCycleCount);

                    cycleCounts.Add(cc);
                }
            }

            return cycleCounts;
        }

        /// <summary>
        /// Returns the first count in the current company matching the server id, or the offline id
        /// when the server id is 0. It throws when no row matches, because of First.
        /// </summary>
        public static OfflineCycleCount GetOfflineCycleCount(int cycleCountId, int offlineCycleCountId = 0)
        {
            var whereSql = cycleCountId != 0 ? string.Format("CycleCountId = {0}",  cycleCountId) : string.Format("offlinecyclecountid = {0}",  offlineCycleCountId);
            lock (locker)
            {
                return BaseConn.Query<OfflineCycleCount>(
                    string.Format("select * from offlinecyclecount where {0} and CompanyId = {1}", whereSql, App.Settings.lastcompanyid)).First();
            }
        }

        /// <summary>
        /// Update matches on the primary key, so the row should come from GetOfflineCycleCount or a
        /// similar read that loads the key.
        /// </summary>
        public static void UpdateOfflineCycleCount(OfflineCycleCount cc)
        {
            lock (locker)
            {
                BaseConn.Update(cc);
            }
        }

        /// <summary>
        /// Sets the notification email by offline id only, with parameters bound by the driver. An
        /// id that matches no row updates nothing.
        /// </summary>
        public static void UpdateNotifyEmail(string email, int offlineCycleCountId)
        {
            lock (locker)
            {
                BaseConn.Query<OfflineCycleCount>(
                    "update offlinecyclecount set NotifyEmail = ? where offlinecyclecountid = ? and CompanyId = ?", email, offlineCycleCountId, App.Settings.lastcompanyid);
            }
        }
        /// <summary>
        /// Returns the stored locations, each with its item masters. The filters combine as
        /// follows: onlyCompleted forces includeCompleted. A server count id greater than 0 selects
        /// by that id; otherwise an offline id greater than 0 selects by that id; otherwise every
        /// location of the company is returned.
        /// </summary>
        public static List<Rest.CycleCountLocation> GetOfflineCycleCountLocations(int cycleCountId = 0, int offlineCycleCountId = 0, bool includeCompleted = false, bool onlyCompleted = false)
        {
            if(onlyCompleted)
            {
                includeCompleted = true;
            }
            var offlineCycleCountLocations = new List<OfflineCycleCountLocation>();
            var cycleCountLocations = new List<Rest.CycleCountLocation>();
            var whereSql = !onlyCompleted ? string.Format("(Completed = {0} or Completed = {1})", 1, 0) : string.Format("Completed = {0}", 1);
            // Worked values: by default the filter is "Completed = 0". With includeCompleted it
            // becomes "(Completed = 1 or Completed = 0)". With onlyCompleted it becomes "Completed
            // = 1".
            var completeSql = includeCompleted ? whereSql : string.Format("Completed = {0}", 0);
            lock (locker)
            {
                if (cycleCountId > 0)
                {
                    // The group by returns one row per server location id, so duplicate rows
                    // stored for the same location appear only once.
                    var sql = string.Format("select * from offlinecyclecountlocation where CycleCountId = {0} and CompanyId = {1} and {2} group by CycleCountLocationId order by CycleCountLocationId", cycleCountId, App.Settings.lastcompanyid, completeSql);
                    offlineCycleCountLocations = BaseConn.Query<OfflineCycleCountLocation>(sql);
                }
                else if (cycleCountId == 0 && offlineCycleCountId > 0)
                {
                    var sql = string.Format("select * from offlinecyclecountlocation where OfflineCycleCountId = {0} and CompanyId = {1} and {2} group by offlinecyclecountlocationid order by offlinecyclecountlocationid", offlineCycleCountId, App.Settings.lastcompanyid, completeSql);
                    offlineCycleCountLocations = BaseConn.Query<OfflineCycleCountLocation>(sql);
                }
                else
                {
                    // Reached when both ids are 0 or negative; this query returns locations from
                    // every count in the company.
                    var sql = string.Format("select * from offlinecyclecountlocation where {0} and CompanyId = {1} group by offlinecyclecountlocationid order by offlinecyclecountlocationid", completeSql, App.Settings.lastcompanyid);
                    offlineCycleCountLocations = BaseConn.Query<OfflineCycleCountLocation>(sql);
                }
                
            }
            if (offlineCycleCountLocations != null)
            {
                foreach (var offlineCCL in offlineCycleCountLocations)
                {
                    // Each conversion queries that location's item masters, one query per
                    // location, after this method has released the lock.
                    var ccl = ConvertOfflineToCycleCountLocation(offlineCCL);

                    cycleCountLocations.Add(ccl);
                }
            }

            return cycleCountLocations;
        }
        /// <summary>
        /// Returns the first matching location in the current company, preferring the server ids
        /// when they are nonzero. It throws when no row matches, because of First.
        /// </summary>
        public static OfflineCycleCountLocation GetOfflineCycleCountLocation(int cycleCountLocationId, int ccid, int offCclocationId = 0, int offCcId = 0)
        {
            var cclSql = cycleCountLocationId != 0 ? string.Format("CycleCountLocationId = {0}", cycleCountLocationId) : string.Format("offlinecyclecountlocationid = {0}", offCclocationId);
            var ccSql = ccid != 0 ? string.Format("CycleCountId = {0}", ccid) : string.Format("OfflineCycleCountId = {0}", offCcId);
            lock (locker)
            {
                return BaseConn.Query<OfflineCycleCountLocation>(
                    string.Format("select * from offlinecyclecountlocation where {0} and {1} and CompanyId = {2}", cclSql, ccSql, App.Settings.lastcompanyid)).First();
            }
        }

        /// <summary>
        /// Writes the location row, deletes its item masters (preferring offline ids), then inserts
        /// the given items. With a null items list, only the delete runs and the location is left
        /// with no item masters. ItemMasterIds is saved exactly as it is on ccl and is not rebuilt
        /// from items.
        /// </summary>
        public static void UpdateOfflineCycleCountLocation(OfflineCycleCountLocation ccl, List<Rest.ItemMaster> items)
        {
            lock(locker)
            {
                BaseConn.Update(ccl);

                DeleteOfflineItemsForCycleCountLocation(ccl.CycleCountLocationId, ccl.CycleCountId, ccl.OfflineCycleCountId, ccl.offlinecyclecountlocationid);

                if (items != null)
                {
                    foreach (var i in items)
                    {
                        // The offline count id is passed so later deletes by offline count id
                        // match these item masters.
                        var oi = ConvertItemMasterToOffline(i, ccl.CycleCountId, ccl.CycleCountLocationId, ccl.offlinecyclecountlocationid, ccl.OfflineCycleCountId);
                        BaseConn.Insert(oi);
                    }
                }
            }
        }

        /// <summary>
        /// Looks up item masters by server location id when it is greater than 0, otherwise by
        /// offline location id, within the current company. A server location is matched by its own
        /// id alone, not by its count.
        /// </summary>
        public static List<OfflineItemMaster> GetOfflineItemMastersByLocationId(int cycleCountLocationId, int offlineCycleCountLocationId = 0)
        {
            var itemMasters = new List<OfflineItemMaster>();

            var whereSql = cycleCountLocationId > 0 ? string.Format("CycleCountLocationId = {0}", cycleCountLocationId) : string.Format("OfflineCycleCountLocationId = {0}", offlineCycleCountLocationId);
            lock (locker)
            {
                itemMasters = BaseConn.Query<OfflineItemMaster>(
                    string.Format("select * from offlineitemmaster where {0} and CompanyId = {1}", whereSql, App.Settings.lastcompanyid));
            }

            return itemMasters;
        }

        //converter methods
        public static OfflineCycleCount ConvertCycleCountToOffline(Rest.CycleCount cycleCount, OfflineCycleCount offlineCycleCount = null)
        {
            // Fills the given row, or a new one when null, so an existing row with its key can be
            // refreshed and passed to UpdateOfflineCycleCount.
            if (offlineCycleCount == null)
            {
                offlineCycleCount = new OfflineCycleCount();
            }
            offlineCycleCount.CycleCountId = cycleCount.CycleCountId;

            // Company and Warehouse are read without a null check, so they must be set. Missing
            // user objects are stored as id 0 and an empty name.
            offlineCycleCount.CompanyId = cycleCount.Company.CompanyId;

            //warehouse
            offlineCycleCount.WarehouseId = cycleCount.Warehouse.WarehouseId;
            offlineCycleCount.WarehouseName = cycleCount.Warehouse.WarehouseName;

            //user
            offlineCycleCount.UserId = cycleCount.User != null ? cycleCount.User.UserId : 0;
            offlineCycleCount.UserName = cycleCount.User != null ? cycleCount.User.UserName : "";

            //counter
            offlineCycleCount.CounterUserId = cycleCount.Counter != null ? cycleCount.Counter.UserId : 0;
            offlineCycleCount.CounterUserName = cycleCount.Counter != null ? cycleCount.Counter.UserName : "";

            //Claim
            offlineCycleCount.Claimed = cycleCount.Claimed;
            offlineCycleCount.ClaimerUserId = cycleCount.Claimer != null ? cycleCount.Claimer.UserId : 0;
            offlineCycleCount.ClaimerUserName = cycleCount.Claimer != null ? cycleCount.Claimer.UserName : "";

            //Other dates
            offlineCycleCount.DateStarted = cycleCount.DateStarted;

            //Completed
            offlineCycleCount.InProgress = cycleCount.InProgress;
            offlineCycleCount.Completed = cycleCount.Completed;
            offlineCycleCount.CompletedByUserId = cycleCount.CompletedBy != null ? cycleCount.CompletedBy.UserId : 0;
            offlineCycleCount.CompletedByUserName = cycleCount.CompletedBy != null ? cycleCount.CompletedBy.UserName : "";
            offlineCycleCount.CompletedDate = cycleCount.CompletedDate;

            //Approved
            offlineCycleCount.Approved = cycleCount.Approved;
            offlineCycleCount.ApprovedByUserId = cycleCount.ApprovedBy != null ? cycleCount.ApprovedBy.UserId : 0;
            offlineCycleCount.ApprovedByUserName = cycleCount.ApprovedBy != null ? cycleCount.ApprovedBy.UserName : "";
            offlineCycleCount.ApprovedDate = cycleCount.ApprovedDate;

            offlineCycleCount.Accuracy = cycleCount.Accuracy;

            offlineCycleCount.LocationCount = cycleCount.LocationCount;
            offlineCycleCount.CompletedLocationCount = cycleCount.CompletedLocationCount;

            offlineCycleCount.ColorIndex = cycleCount.ColorIndex;

            //Offline
            offlineCycleCount.MadeOffline = cycleCount.MadeOffline;
            // offlinecyclecountid is never written here, so a row passed in keeps its own key.
            return offlineCycleCount;
        }

        /// <summary>
        /// Always creates non-null user objects, so users absent when saved come back with UserId 0
        /// and the stored name. The offline id is copied so callers can address counts made on the
        /// device.
        /// </summary>
        public static Rest.CycleCount ConvertOfflineToCycleCount(OfflineCycleCount offlineCycleCount)
        {
            var cycleCount = new Rest.CycleCount();

            var company = new Rest.CompanyMini();
            company.CompanyId = offlineCycleCount.CompanyId;

            var warehouse = new Rest.WarehouseMini();
            warehouse.WarehouseId = offlineCycleCount.WarehouseId;
            warehouse.WarehouseName = offlineCycleCount.WarehouseName;

            var user = new Rest.UserMini();
            user.UserId = offlineCycleCount.UserId;
            user.UserName = offlineCycleCount.UserName;

            var counter = new Rest.UserMini();
            counter.UserId = offlineCycleCount.CounterUserId;
            counter.UserName = offlineCycleCount.CounterUserName;

            var claimer = new Rest.UserMini();
            claimer.UserId = offlineCycleCount.ClaimerUserId;
            claimer.UserName = offlineCycleCount.ClaimerUserName;

            var completedBy = new Rest.UserMini();
            completedBy.UserId = offlineCycleCount.CompletedByUserId;
            completedBy.UserName = offlineCycleCount.CompletedByUserName;

            var approvedBy = new Rest.UserMini();
            approvedBy.UserId = offlineCycleCount.ApprovedByUserId;
            approvedBy.UserName = offlineCycleCount.ApprovedByUserName;

            cycleCount.CycleCountId = offlineCycleCount.CycleCountId;
            cycleCount.Company = company;
            cycleCount.Warehouse = warehouse;
            cycleCount.User = user;
            cycleCount.Counter = counter;
            cycleCount.Claimed = offlineCycleCount.Claimed;
            cycleCount.Claimer = claimer;
            cycleCount.DateStarted = offlineCycleCount.DateStarted;
            cycleCount.InProgress = offlineCycleCount.InProgress;
            cycleCount.Completed = offlineCycleCount.Completed;
            cycleCount.CompletedBy = completedBy;
            cycleCount.CompletedDate = offlineCycleCount.CompletedDate;
            cycleCount.Approved = offlineCycleCount.Approved;
            cycleCount.ApprovedBy = approvedBy;
            cycleCount.ApprovedDate = offlineCycleCount.ApprovedDate;
            cycleCount.Accuracy = offlineCycleCount.Accuracy;

            cycleCount.LocationCount = offlineCycleCount.LocationCount;
            cycleCount.CompletedLocationCount = offlineCycleCount.CompletedLocationCount;

            cycleCount.ColorIndex = offlineCycleCount.ColorIndex;

            cycleCount.MadeOffline = offlineCycleCount.MadeOffline;

            cycleCount.OfflineCycleCountId = offlineCycleCount.offlinecyclecountid;

            return cycleCount;
        }

        /// <summary>
        /// Location must be non-null. OfflineCycleCountLocationId and CompanyId are left for the
        /// caller, as in SaveClaimedCycleCountLocation.
        /// </summary>
        public static OfflineCycleCountLocation ConvertCycleCountLocationToOffline(Rest.CycleCountLocation cycleCountLocation, OfflineCycleCountLocation offlineCycleCountLocation = null)
        {
            if (offlineCycleCountLocation == null)
            {
                offlineCycleCountLocation = new OfflineCycleCountLocation();
            }
            offlineCycleCountLocation.CycleCountLocationId = cycleCountLocation.CycleCountLocationId;
            offlineCycleCountLocation.CycleCountId = cycleCountLocation.CycleCountId;
            offlineCycleCountLocation.Completed = cycleCountLocation.Completed;

            offlineCycleCountLocation.LocationId = cycleCountLocation.Location.Id;
            offlineCycleCountLocation.LocationName = cycleCountLocation.Location.Name;

            offlineCycleCountLocation.OfflineCycleCountId = cycleCountLocation.OfflineCycleCountId;

            var itemMasterIds = "";
            if (cycleCountLocation.Items != null)
            {
                foreach (var item in cycleCountLocation.Items)
                {
                    // Item ids 10, 22 and 7 build "10,22,7," and TrimEnd turns that into
                    // "10,22,7". An empty Items list leaves an empty string.
                    itemMasterIds += item.IMasterId.ToString() + ",";
                }

                itemMasterIds = itemMasterIds.TrimEnd(',');
            }
            offlineCycleCountLocation.ItemMasterIds = itemMasterIds;

            offlineCycleCountLocation.ColorIndex = cycleCountLocation.ColorIndex;

            return offlineCycleCountLocation;
        }

        /// <summary>
        /// Rebuilds the Rest location and loads its item masters from the database, so each call
        /// runs one query. Items is always a non-null list, and it is empty when nothing is stored.
        /// </summary>
        public static Rest.CycleCountLocation ConvertOfflineToCycleCountLocation (OfflineCycleCountLocation offlineCycleCountLocation)
        {
            var cycleCountLocation = new Rest.CycleCountLocation();
            var location = new Rest.LocationMini();

            location.Id = offlineCycleCountLocation.LocationId;
            location.Name = offlineCycleCountLocation.LocationName;
            
            cycleCountLocation.CycleCountLocationId = offlineCycleCountLocation.CycleCountLocationId;
            cycleCountLocation.CycleCountId = offlineCycleCountLocation.CycleCountId;
            cycleCountLocation.Completed = offlineCycleCountLocation.Completed;

            cycleCountLocation.Location = location;

            cycleCountLocation.OfflineCycleCountId = offlineCycleCountLocation.OfflineCycleCountId;
            cycleCountLocation.OfflineCycleCountLocationId = offlineCycleCountLocation.offlinecyclecountlocationid;

            // The server location id is used when it is greater than 0; otherwise the offline
            // location id is used.
            var offlineItemMasters = GetOfflineItemMastersByLocationId(offlineCycleCountLocation.CycleCountLocationId, offlineCycleCountLocation.offlinecyclecountlocationid);

            var itemMasters = new List<Rest.ItemMaster>();
            if (offlineItemMasters != null)
            {
                foreach (var oim in offlineItemMasters)
                {
                    itemMasters.Add(ConvertOfflineToItemMaster(oim));
                }
            }

            cycleCountLocation.Items = itemMasters;

            cycleCountLocation.ColorIndex = offlineCycleCountLocation.ColorIndex;

            return cycleCountLocation;
        }

        /// <summary>
        /// Copies only the id, SKU, description and UOM. Lot, expiration, serial and expected keep
        /// their defaults.
        /// </summary>
        public static Rest.ItemMaster ConvertDataToRestItemMaster(ItemMaster dataItemMaster)
        {
            return new Rest.ItemMaster()
            {
                IMasterId = dataItemMaster.imasterid,
                SKU = dataItemMaster.imastersku,
                Description = dataItemMaster.imasterdesc,
                UOM = dataItemMaster.imasteruom
            };
        }

        /// <summary>
        /// Stamps the current company on the row. The offline ids default to 0 when the caller has
        /// only server ids.
        /// </summary>
        public static OfflineItemMaster ConvertItemMasterToOffline(Rest.ItemMaster itemMaster, int cycleCountId, int cycleCountLocationId, int offlineCycleCountLocationId = 0, int offlineCycleCountId = 0)
        {
            return new OfflineItemMaster()
            {
                IMasterId = itemMaster.IMasterId,
                CycleCountId = cycleCountId,
                CycleCountLocationId = cycleCountLocationId,
                SKU = itemMaster.SKU,
                Description = itemMaster.Description,
                UOM = itemMaster.UOM,
                LotNumber = itemMaster.LotNumber,
                ExpirationDate = itemMaster.ExpirationDate,
                Serial = itemMaster.Serial,
                Expected = itemMaster.Expected,
                CompanyId = App.Settings.lastcompanyid,
                OfflineCycleCountLocationId = offlineCycleCountLocationId,
                OfflineCycleCountId = offlineCycleCountId
            };
        }

        /// <summary>
        /// Drops every id and the company, keeping only the item fields the Rest model carries.
        /// </summary>
        public static Rest.ItemMaster ConvertOfflineToItemMaster (OfflineItemMaster offlineItemMaster)
        {
            return new Rest.ItemMaster()
            {
                IMasterId = offlineItemMaster.IMasterId,
                SKU = offlineItemMaster.SKU,
                Description = offlineItemMaster.Description,
                UOM = offlineItemMaster.UOM,
                LotNumber = offlineItemMaster.LotNumber,
                ExpirationDate = offlineItemMaster.ExpirationDate,
                Serial = offlineItemMaster.Serial,
                Expected = offlineItemMaster.Expected
            };
        }

        /// <summary>
        /// Returns the distinct server location ids that have completed rows for this count, user
        /// and company. The set collapses the several item rows of one location into a single id.
        /// Only cyclecountlocationid is selected, so every other field of the rows is left at its
        /// default.
        /// </summary>
        public static HashSet<int> GetCycleCountLocationsById(int cycleCountId)
        {
            lock (locker)
            {
                List<CycleCountLocationCount> cycleCountLocationCounts = BaseConn.Query<CycleCountLocationCount>(
                "select cyclecountlocationid from cyclecountlocationcomplete where cyclecountid = ? and userid = ? and companyid = ?", cycleCountId, App.LoggedInUser.userid, App.Settings.lastcompanyid);

                var intSet = new HashSet<int>();
                foreach (var item in cycleCountLocationCounts)
                {
                    intSet.Add(item.cyclecountlocationid);
                }

                return intSet;
            }
        }

        /// <summary>
        /// Deletes the completed rows of one location for the current user and company, preferring
        /// the server ids when they are nonzero. For example, (0, 0, 3, 7) deletes rows with
        /// offlinecyclecountid = 3 and offlinecyclecountlocationid = 7.
        /// </summary>
        public static void RemoveCycleCountLocationCountsByIds(int cycleCountId, int cycleCountLocationId, int offlineCycleCountId = 0, int offlineCycleCountLocationId = 0)
        {
            var ccidSql = cycleCountId != 0 ? string.Format("cyclecountid = {0}", cycleCountId) : string.Format("offlinecyclecountid = {0}", offlineCycleCountId);

            var ccidLocSql = cycleCountLocationId != 0 ? string.Format("cyclecountlocationid = {0}", cycleCountLocationId) : string.Format("offlinecyclecountlocationid = {0}", offlineCycleCountLocationId);

            lock (locker)
            {
                BaseConn.Execute(string.Format("delete from cyclecountlocationcomplete where {0} and {1} and userid = {2} and companyid = {3}", ccidSql, ccidLocSql, App.LoggedInUser.userid, App.Settings.lastcompanyid));
            }
        }

        /// <summary>
        /// Records a removed location with both its server and offline ids and the current company.
        /// Calling it again for the same location adds another row.
        /// </summary>
        public static void AddRemoveCycleCountLocation(int cycleCountId, int cycleCountLocationId, int offlineCycleCountId, int offlineLocationId)
        {
            var removedLocation = new OfflineRemovedCycleCountLocation()
            {
                cycleCountId = cycleCountId,
                cycleCountLocationId =  cycleCountLocationId,
                offlineCycleCountId = offlineCycleCountId,
                offlineCycleCountLocationId = offlineLocationId,
                companyId = App.Settings.lastcompanyid
            };

            lock (locker)
            {
                BaseConn.Insert(removedLocation);
            }
        }

        /// <summary>
        /// Returns every recorded removal of the current company.
        /// </summary>
        public static List<OfflineRemovedCycleCountLocation> GetRemoveCycleCountLocations()
        {
            var removedLocations = new List<OfflineRemovedCycleCountLocation>();
            lock (locker)
            {
                removedLocations = BaseConn.Query<OfflineRemovedCycleCountLocation>(
                    string.Format("select * from offlineremovedcyclecountlocation where companyId = {0}", App.Settings.lastcompanyid));
            }

            return removedLocations;
        }
        /// <summary>
        /// Deletes every removal of the current company in one statement. That includes any added
        /// after GetRemoveCycleCountLocations was last read.
        /// </summary>
        public static void DeleteRemovedCycleCountLocations()
        {
            lock (locker)
            {
                BaseConn.Query<OfflineRemovedCycleCountLocation>(string.Format("delete from offlineremovedcyclecountlocation where companyId = {0}", App.Settings.lastcompanyid));
            }
        }
        #endregion
    }
}
