/*
 * Keeps a local offline copy of pick orders, cycle counts, stock adjustments and transfer order
 * receives, and replays queued claims once the server can be reached. The sync methods fetch
 * current server data through RestManager and upsert it into the local data-access stores by
 * matching ids. They then delete local records the server no longer returns, except records
 * created offline. Claims made offline are written to ClaimDataAccess, and ProcessClaims sends
 * them later. AttemptRestServices orders the replay: warehouse check, new cycle count requests,
 * claims, then other saved requests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Pelviria.Data;
using Pelviria.Rest;
using Serial = Pelviria.Rest.Serial;
using CycleCount = Pelviria.Rest.CycleCount;
using CycleCountLocation = Pelviria.Rest.CycleCountLocation;

namespace Pelviria
{
    public static class OfflineManager
    {
        //Pick Orders //
        public static List<Order> GetOfflineOrders(bool fullyAllocated = true)
        {
            // Reads locally stored orders only, with no server call; fullyAllocated is passed
            // straight to the data layer.
            return CustomerOrderPickDataAccess.GetOfflineOrders(fullyAllocated);
        }

        /// <summary>
        /// Upserts one customer order into the local store. If the order is already stored, the
        /// header is updated, then each incoming item and serial is added or updated by matching
        /// id. If it is not stored, the whole order is saved in one call. The upsert only adds or
        /// updates; stored items or serials absent from the incoming lists are not removed here.
        /// </summary>
        private static void CheckCustomerOrderOrderAndItemsExist(Order order, List<CustomerOrderItemAllocation> items, List<Serial> serials)
        {
            if (CustomerOrderPickDataAccess.IsCustomerOrderSavedOffline(order.CustomerOrderId))
            {
                CustomerOrderPickDataAccess.UpdateOfflineOrder(order);
                // Loaded once before the loop, so each incoming item is checked against the list
                // as it stood before this call.
                var offlineItems = CustomerOrderPickDataAccess.GetOfflineCustomerOrderItems(order.CustomerOrderId);
                foreach (var item in items)
                {
                    if (offlineItems.Find(offlineItem => offlineItem.CustomerOrderItemId == item.CustomerOrderItemId) == null)
                    {
                        CustomerOrderPickDataAccess.AddOfflineCustomerOrderItem(item);
                    }
                    else
                    {
                        CustomerOrderPickDataAccess.UpdateOfflineCustomerOrderItem(item);
                    }
                }

                //Compare Serials
                var offlineSerials = CustomerOrderPickDataAccess.GetAvailableOfflineCustomerOrderSerials(order.CustomerOrderId).SelectMany(x => x.Value).ToList();
                foreach (var serial in serials)
                {
                    var offlineSerial = offlineSerials.Find(offlineSerial => offlineSerial.SerialId == serial.SerialId);
                    if (offlineSerial == null)
                    {
                        CustomerOrderPickDataAccess.AddOfflineCustomerOrderSerial(serial, order.CustomerOrderId);
                    }
                    else
                    {
                        // The serial already stored locally is what gets passed here, with 0 as
                        // the transfer order id because this is a customer order.
                        CustomerOrderPickDataAccess.UpdateOfflineOrderSerial(offlineSerial, order.CustomerOrderId, 0);
                    }
                }
            }
            else
            {
                CustomerOrderPickDataAccess.SaveClaimedCustomerOrderOffline(order, items, serials);
            }
        }

        /// <summary>
        /// Same upsert as the customer order version, but keyed on TransferOrderId and
        /// TransferOrderItemId, with the transfer order serial tables.
        /// </summary>
        private static void CheckTansferOrderOrderAndItemsExist(Order order, List<TransferOrderItemAllocation> items, List<Serial> serials)
        {
            if (CustomerOrderPickDataAccess.IsTransferOrderSavedOffline(order.TransferOrderId))
            {
                CustomerOrderPickDataAccess.UpdateOfflineOrder(order);
                var offlineItems = CustomerOrderPickDataAccess.GetOfflineTransferOrderItems(order.TransferOrderId);
                foreach (var item in items)
                {
                    if (offlineItems.Find(offlineItem => offlineItem.TransferOrderItemId == item.TransferOrderItemId) == null)
                    {
                        CustomerOrderPickDataAccess.AddOfflineTransferOrderItem(item);
                    }
                    else
                    {
                        CustomerOrderPickDataAccess.UpdateOfflineTransferOrderItem(item);
                    }
                }

                //Compare Serials
                var offlineSerials = CustomerOrderPickDataAccess.GetAvailableOfflineTransferOrderSerials(order.TransferOrderId).SelectMany(x => x.Value).ToList();
                foreach (var serial in serials)
                {
                    var offlineSerial = offlineSerials.Find(offlineSerial => offlineSerial.SerialId == serial.SerialId);
                    if (offlineSerial == null)
                    {
                        CustomerOrderPickDataAccess.AddOfflineTransferOrderSerial(serial, order.TransferOrderId);
                    }
                    else
                    {
                        // Customer order id is passed as 0 because this serial belongs to a
                        // transfer order.
                        CustomerOrderPickDataAccess.UpdateOfflineOrderSerial(offlineSerial, 0, order.TransferOrderId);
                    }
                }
            }
            else
            {
                CustomerOrderPickDataAccess.SaveClaimedTransferOrderOffline(order, items, serials);
            }
        }

        /// <summary>
        /// Downloads the user's pick orders and mirrors them locally. It returns false without
        /// touching the local store if the download fails. Otherwise it upserts each order and then
        /// deletes local orders the server no longer lists.
        /// </summary>
        private static async Task<bool> SaveOrdersOffline()
        {
            // With partial orders enabled (setting 1) the list comes from PartialOrderManagement;
            // any other value fetches "pick" orders directly from the server.
            var ordersTask = App.Settings.enablepartialorders == 1
                ? PartialOrderManagement.RemoveUnallocatedOrders(true, true)
                : RestManager.GetOrdersAysnc("pick", false, true, true);
            List<Order> orders = null;
            try
            {
                orders = await ordersTask;
            }
            catch(OfflineException)
            {
                // Being offline is an expected case, so it is not reported; the caller just sees
                // false and the local data stays as it was.
                return false;
            }
            catch(Exception ex)
            {
                App.ReportException(ex);
                return false;
            }
            for (int i = 0; i < orders.Count; i++)
            {
                var order = orders[i];
                // A positive CustomerOrderId marks a customer order; anything else is handled as a
                // transfer order.
                if (order.CustomerOrderId > 0)
                {
                    var dict = new Dictionary<Tuple<int, int>, List<Serial>>();
                    try
                    {
                        // Item masters are read from the local store again for every order, and
                        // each item takes its five user fields from the master with the same id.
                        // Items with no local master keep whatever values they arrived with.
                        var itemMasters = ItemMasterDataAccess.GetItemMasters();
                        foreach (var item in order.COItems)
                        {
                            var itemMaster = itemMasters.Find(iMaster => iMaster.imasterid == item.ItemMaster.IMasterId);
                            if (itemMaster != null)
                            {
                                item.Userfield1 = itemMaster.userfield1;
                                item.Userfield2 = itemMaster.userfield2;
                                item.Userfield3 = itemMaster.userfield3;
                                item.Userfield4 = itemMaster.userfield4;
                                item.Userfield5 = itemMaster.userfield5;
                            }
                        }
                        //Build Available Gets From Order
                        foreach (var avGet in order.AvailableSerials)
                        {
                            var key = new Tuple<int, int>(avGet.ItemMasterId, avGet.LocationId);

                            // Groups serials by (item master, location). The first group's own
                            // Serials list is stored for a key, so a later group with the same key
                            // is appended into that list object. Example: groups (5,2)[a],
                            // (5,2)[b] and (5,3)[c] give key (5,2) to [a,b] and (5,3) to [c], and
                            // flattening yields a, b, c.
                            if (dict.ContainsKey(key))
                            {
                                dict[key].AddRange(avGet.Serials);
                            }
                            else
                            {
                                dict.Add(key, avGet.Serials);
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // Any failure while enriching an order skips it, so it is neither saved
                        // nor updated. It is still in the orders list, so the delete pass below
                        // keeps any copy already stored.
                        continue;
                    }
                    var serials = dict.SelectMany(x => x.Value).ToList();
                    //Build Offline DB Objects From Order
                    CheckCustomerOrderOrderAndItemsExist(order, order.COItems, serials);
                }
                else 
                {
                    var dict = new Dictionary<Tuple<int, int>, List<Serial>>();
                    try
                    {
                        var itemMasters = ItemMasterDataAccess.GetItemMasters();
                        foreach (var item in order.TOItems)
                        {
                            var itemMaster = itemMasters.Find(iMaster => iMaster.imasterid == item.ItemMaster.IMasterId);
                            if(itemMaster != null)
                            {
                                item.Userfield1 = itemMaster.userfield1;
                                item.Userfield2 = itemMaster.userfield2;
                                item.Userfield3 = itemMaster.userfield3;
                                item.Userfield4 = itemMaster.userfield4;
                                item.Userfield5 = itemMaster.userfield5;
                            }
                        }
                        //Build Available Gets From Order
                        foreach (var avGet in order.AvailableSerials)
                        {
                            var key = new Tuple<int, int>(avGet.ItemMasterId, avGet.LocationId);

                            if (dict.ContainsKey(key))
                            {
                                dict[key].AddRange(avGet.Serials);
                            }
                            else 
                            {
                                dict.Add(key, avGet.Serials);
                            }
                        }
                    }
                    catch (Exception)
                    {
                        continue;
                    }
                    var serials = dict.SelectMany(x => x.Value).ToList();
                    //Build Offline DB Objects From Order
                    CheckTansferOrderOrderAndItemsExist(order, order.TOItems, serials);
                }
            }

            //Check for delete
            foreach (var offlineOrder in GetOfflineOrders())
            {
                // Each local order is matched to the downloaded list by the id that fits its type,
                // decided by the same CustomerOrderId > 0 test as above. Only orders returned by
                // GetOfflineOrders with its default argument are examined.
                var result = offlineOrder.CustomerOrderId > 0 ? orders.Find(o => o.CustomerOrderId == offlineOrder.CustomerOrderId) : orders.Find(o => o.TransferOrderId == offlineOrder.TransferOrderId);
                if (result == null)
                {
                    if (offlineOrder.CustomerOrderId > 0)
                    {
                        CustomerOrderPickDataAccess.DeleteClaimedCustomerOrderOfflineById(offlineOrder.CustomerOrderId);
                    }
                    else
                    {
                        CustomerOrderPickDataAccess.DeleteClaimedTransferOrderOfflineById(offlineOrder.TransferOrderId);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Writes the claim onto the local order and queues a claim record for ProcessClaims, with
        /// the cycle count ids set to 0. A claimerId of 0, the default, is replayed as an unclaim
        /// because ProcessClaims only claims when userid is above 0. Returns the claimer as read
        /// back from the local order.
        /// </summary>
        public static UserMini UpdateClaimOnOfflineOrder(Order order, int claimerId = 0)
        {
            //Update Order
            CustomerOrderPickDataAccess.UpdateClaimOnOrder(order, claimerId);
            //Mark Claim As Needing To Pass To Server,
            ClaimDataAccess.SaveClaimOffline(claimerId, order.CustomerOrderId, order.TransferOrderId, 0, 0);
            //Set Claim
            return GetClaimer(order);
        }

        public static bool CheckOfflineOrderExists(Order order)
        {
            // Uses the same type rule as the sync: positive CustomerOrderId means a customer
            // order, otherwise the TransferOrderId is checked.
            if (order.CustomerOrderId > 0)
            {
                return CustomerOrderPickDataAccess.IsCustomerOrderSavedOffline(order.CustomerOrderId);
            }
            return CustomerOrderPickDataAccess.IsTransferOrderSavedOffline(order.TransferOrderId);
        }

        public static List<CustomerOrderItemAllocation> GetCustomerOrderItemsAllocationById(int customerOrderId)
        {
            return CustomerOrderPickDataAccess.GetOfflineCustomerOrderItems(customerOrderId);
        }

        public static List<TransferOrderItemAllocation> GetTransferOrderItemsAllocationById(int transferOrderId)
        {
            return CustomerOrderPickDataAccess.GetOfflineTransferOrderItems(transferOrderId);
        }

        //Get Claim 
        public static UserMini GetClaimer(Order order)
        {
            // Returns null when the order is not stored locally, a UserMini with UserId 0 when it
            // is stored but unclaimed, and otherwise the stored PickClaimerId.
            if (CheckOfflineOrderExists(order))
            {
                var offlineOrder = CustomerOrderPickDataAccess.GetOfflineOrder(order);
                if (offlineOrder.PickClaimerId != 0)
                {
                    return new UserMini { UserId = offlineOrder.PickClaimerId };
                }
                return new UserMini { UserId = 0 };
            }
            return null;
        }

        public static int GetOrdersCount()
        {
            // The fully-allocated filter is on only when partial orders are disabled. Setting 0
            // counts fully allocated orders only, and setting 1 passes false.
            return GetOfflineOrders(App.Settings.enablepartialorders == 0).Count;
        }
        //Cycle Counts
        public static int GetCycleCountsCount()
        {
            return GetCycleCounts().Count;
        }

        public static List<CycleCount> GetCycleCounts()
        {
            // Counts and lists come from the local store only; the false flag is passed through
            // unchanged.
            return CycleCountLocationCountDataAccess.GetOfflineCycleCounts(false);
        }

        public static List<CycleCountLocation> GetCycleCountLocationsById(int cycleCountId, int offlineCycleCountId = 0)
        {
            return CycleCountLocationCountDataAccess.GetOfflineCycleCountLocations(cycleCountId, offlineCycleCountId, false, false);
        }

        public static List<CycleCountLocation> GetAllCycleCountLocations()
        {
            // Zero for both ids is passed as the call for every stored location, as opposed to the
            // filtered lookup above.
            return CycleCountLocationCountDataAccess.GetOfflineCycleCountLocations(0, 0, false, false);
        }

        /// <summary>
        /// Queues the cycle count claim for later replay, then marks the local copy claimed by
        /// claimerId and saves it. The stored record must already exist, since its fields are set
        /// directly on what GetOfflineCycleCount returns. Claimed is set to true even when
        /// claimerId is 0, while ProcessClaims will replay a 0 claimer as an unclaim.
        /// </summary>
        public static UserMini UpdateCycleCountClaim(int ccId, int claimerId, int offCcId = 0)
        {

            var offlineCycleCount = CycleCountLocationCountDataAccess.GetOfflineCycleCount(ccId, offCcId);
            ClaimDataAccess.SaveClaimOffline(claimerId, 0, 0, ccId, offCcId);
            //Update Local Claim
            offlineCycleCount.ClaimerUserId = claimerId;
            offlineCycleCount.Claimed = true;
            UpdateCycleCount(offlineCycleCount);

            return new UserMini { UserId = claimerId };
        }

        public static void UpdateCycleCount(OfflineCycleCount cc)
        {
            CycleCountLocationCountDataAccess.UpdateOfflineCycleCount(cc);
        }

        /// <summary>
        /// Upserts a cycle count and its locations, matching on the server id together with the
        /// offline id, so counts created offline (offline id only) can be found too. An existing
        /// record is merged with the incoming data and updated; a new one is saved and its local
        /// record returned. The result is rebuilt from the local record, not from the cc that was
        /// passed in.
        /// </summary>
        public static CycleCount SaveCycleCountOffline(CycleCount cc)
        {
            OfflineCycleCount offlineCycleCount;
            if (CycleCountLocationCountDataAccess.IsCycleCountSavedOffline(cc.CycleCountId, cc.OfflineCycleCountId))
            {
                offlineCycleCount = CycleCountLocationCountDataAccess.GetOfflineCycleCount(cc.CycleCountId, cc.OfflineCycleCountId);
                offlineCycleCount = CycleCountLocationCountDataAccess.ConvertCycleCountToOffline(cc, offlineCycleCount);
                UpdateCycleCount(offlineCycleCount);
            }
            else
            {
                offlineCycleCount = CycleCountLocationCountDataAccess.SaveClaimedCycleCountOffline(cc);
            }

            foreach (var ccl in cc.CycleCountLocations)
            {
                if (CycleCountLocationCountDataAccess.IsCycleCountLocationSavedOffline(ccl.CycleCountLocationId, ccl.OfflineCycleCountLocationId))
                {
                    // The lookup uses the local parent id from offlineCycleCount, which is set in
                    // both branches above, so a location saved under a newly created parent is
                    // still found.
                    var offlineCycleCountLocation = CycleCountLocationCountDataAccess.GetOfflineCycleCountLocation(ccl.CycleCountLocationId, cc.CycleCountId, ccl.OfflineCycleCountLocationId, offlineCycleCount.offlinecyclecountid);
                    offlineCycleCountLocation = CycleCountLocationCountDataAccess.ConvertCycleCountLocationToOffline(ccl, offlineCycleCountLocation);
                    // The location's Items are passed along so they are updated together with the
                    // location row.
                    CycleCountLocationCountDataAccess.UpdateOfflineCycleCountLocation(offlineCycleCountLocation, ccl.Items);
                }
                else
                {
                    //Save new Cycle Count Location
                    ccl.OfflineCycleCountId = offlineCycleCount.offlinecyclecountid;
                    CycleCountLocationCountDataAccess.SaveClaimedCycleCountLocation(ccl);
                }
            }

            //Convert Offline cc to cc
            return CycleCountLocationCountDataAccess.ConvertOfflineToCycleCount(offlineCycleCount);
        }

        /// <summary>
        /// Downloads the user's claimed cycle counts, upserts each into the local store, then
        /// prunes local ones the server no longer lists. It returns false on any download failure,
        /// reporting it unless the failure is an OfflineException.
        /// </summary>
        public static async Task<bool> SaveCycleCountsOffline()
        {
            //Get Claimed Cycle Counts From Server
            List<CycleCount> claimedCCs;
            try
            {

                claimedCCs = await RestManager.GetCycleCountsAsync(false, true);
            }
            catch(OfflineException)
            {
                return false;
            }
            catch (Exception ex)
            {
                App.ReportException(ex);
                return false;
            }


            foreach (var cc in claimedCCs)
            {
                SaveCycleCountOffline(cc);
            }
            // Check for Cycle Counts To Delete
            var offlineCCs = OfflineManager.GetCycleCounts();
            foreach (var offlineCycleCount in offlineCCs)
            {
                // Counts created offline are never pruned, because they have no server record yet
                // and could not appear in the downloaded list.
                if (!offlineCycleCount.MadeOffline && claimedCCs.Find(c => c.CycleCountId == offlineCycleCount.CycleCountId) == null)
                {
                    //Offline Cycle Count Not In Crrent CCs (Delete Locally - Local only)
                    CycleCountLocationCountDataAccess.DeleteClaimedCycleCountOfflineById(offlineCycleCount.CycleCountId, 0);
                }
            }
            return true;
        }

        public static void SaveStockAdjustmentOffline(StockAdjustment sa)
        {
            // Stored locally only; sending it to the server is not done here.
            CycleCountLocationCountDataAccess.SaveStockAdjustmentOffline(sa);
        }

        public static List<InventoryItemLocation> GetInvetoryItemLocations(int imasterid)
        {
            return InventoryDataAccess.GetInventoryItemLocations(imasterid);
        }

        public static List<InventoryItem> GetInvetoryItems()
        {
            return InventoryDataAccess.GetInventoryItems();
        }

        public static List<InventoryStockAdjustItem> GetSplitInventoryStockAdjustItems(int imasterid)
        {
            return InventoryDataAccess.GetSplitLocationInvItems(imasterid);
        }

        public static List<StockAdjustment> GetStockAdjustments()
        {
            return CycleCountLocationCountDataAccess.GetStockAdjustments();
        }

        public static void DeleteStockAdjustmentById(int stockAdjustmentId)
        {
            CycleCountLocationCountDataAccess.DeleteStockAdjustmentById(stockAdjustmentId);
        }

        /// <summary>
        /// Authenticates against the local user table, for logins without the server.
        /// </summary>
        public static Data.User GetUserByLoginCredentials(string username, string password)
        {
            //If issue with new user not being found after login runReset connections to refresh data.
            CoreDataAccess.ResetConnection();
            // Connections are reset before the lookup so a user added to the local database after
            // the connection was opened can be found.
            InventoryDataAccess.ResetConnection();
            ReferenceDataAccess.ResetConnection();
            BaseDataAccess.ResetConnection();

            // The password is hashed as SHA-1 over its UTF-8 bytes and written as lowercase hex,
            // two characters per byte ("x2"), so the 20-byte digest becomes a 40-character string.
            // This must match the format of the stored hash.
            var hashString = string.Concat(new System.Security.Cryptography.SHA1Managed().ComputeHash(Encoding.UTF8.GetBytes(password)).Select(h => h.ToString("x2")));
            try
            {
                return UserDataAccess.GetUserByLoginCredentials(username, hashString);
            }
            catch (Exception)
            {
                // Any lookup failure is turned into null, the same result as a failed login.
                return null;
            }
        }

        /// <summary>
        /// Builds the REST-shaped receive from the local record, then attaches its tags and item
        /// receives. Both are looked up by the local OfflineTransferOrderReceiveId, not by the
        /// transfer order id.
        /// </summary>
        public static TransferOrderReceive GetTransferOrderReceive(int transferOrderId, int companyId, int offlineId = 0)
        {
            var toReceiveOffline = TransferOrderReceiveDataAccess.GetOfflineTransferOrderReceive(transferOrderId, companyId, offlineId);
            var toReceive = TransferOrderReceiveDataAccess.ConvertOfflineTransferOrderReceiveToRest(toReceiveOffline);
            toReceive.Tags = TransferOrderReceiveDataAccess.GetTagsForTransferOrderReceive(companyId, toReceiveOffline.OfflineTransferOrderReceiveId);
            toReceive.Items = TransferOrderReceiveDataAccess.GetTransferOrderItemReceives(companyId, toReceiveOffline.OfflineTransferOrderReceiveId);
            return toReceive;
        }

        public static List<TransferOrderReceive> GetTransferOrderReceives()
        {
            var companyId = App.Settings.lastcompanyid;
            // Receives are filtered by the last used company and the logged-in user's warehouse.
            var toReceives = TransferOrderReceiveDataAccess.GetTransferOrderReceives(companyId, App.LoggedInUser.whid);
            foreach (var toReceive in toReceives)
            {
                // The local record is fetched with offline id 0 only to obtain its local id, which
                // keys the tags and items.
                var toReceiveOffline = TransferOrderReceiveDataAccess.GetOfflineTransferOrderReceive(toReceive.TransferOrderId, companyId, 0);
                toReceive.Tags = TransferOrderReceiveDataAccess.GetTagsForTransferOrderReceive(companyId, toReceiveOffline.OfflineTransferOrderReceiveId);
                toReceive.Items = TransferOrderReceiveDataAccess.GetTransferOrderItemReceives(companyId, toReceiveOffline.OfflineTransferOrderReceiveId);
            }
            // Cancelled and completed receives are removed only after their tags and items are
            // loaded, so the caller sees open receives only.
            toReceives.RemoveAll(tor => tor.Cancelled || tor.Completed);
            return toReceives;
        }

        public static Tag GetTag(int tagId, int companyId, int offlineTransferOrderReceiveId)
        {
            return TransferOrderReceiveDataAccess.ConvertOfflineTagToRest(TransferOrderReceiveDataAccess.GetOfflineTag(tagId, companyId, offlineTransferOrderReceiveId, 0));
        }

        public static TransferOrderItemReceiveExtra GetTransferOrderItemReceive(int transferOrderId, int companyId, int offlineTransferOrderReceiveId, int offlineTransferOrderItemId = 0)
        {
            return TransferOrderReceiveDataAccess.ConvertOfflineTransferOrderItemReceiveToRest(TransferOrderReceiveDataAccess.GetTransferOrderItemReceive(transferOrderId, companyId, offlineTransferOrderReceiveId, offlineTransferOrderItemId));
        }

        /// <summary>
        /// Mirrors the server's receivable transfer orders into the local store, along with their
        /// tags and item lines. It then removes local data the server no longer lists. Unlike the
        /// other sync methods, any download failure returns false without reporting.
        /// </summary>
        public static async Task<bool> SaveTransferOrderReceivesOffline()
        {
            List<TransferOrderReceive> transferOrdersForReceiving = new List<TransferOrderReceive>();

            try
            {
                transferOrdersForReceiving = await RestManager.GetReceivableTransferOrders(0);
            }
            catch (Exception)
            {
                return false;
            }

            var companyId = App.Settings.lastcompanyid;
            foreach (var order in transferOrdersForReceiving)
            {
                TransferOrderReceiveOffline offlineOrder = null;
                try
                {
                    // Lookup failures are swallowed, so an order whose local record cannot be read
                    // is treated as new and saved again.
                    offlineOrder = TransferOrderReceiveDataAccess.GetOfflineTransferOrderReceive(order.TransferOrderId, companyId, 0);
                }
                catch (Exception)
                {
                }
                int offlineTransferOrderReceiveId = 0;
                if (offlineOrder != null)
                {
                    // A completed order that is stored locally has all its local receive data
                    // deleted and is skipped. A completed order that is not stored is simply
                    // skipped, so completed receives are never stored.
                    if (order.Completed)
                    {
                        TransferOrderReceiveDataAccess.DeleteTransferOrderReceiveData(App.Settings.lastcompanyid, offlineOrder.OfflineTransferOrderReceiveId);
                        continue;
                    }
                    else
                        offlineOrder = TransferOrderReceiveDataAccess.ConvertTransferOrderReceiveToOffline(order, offlineOrder);
                    // Runs for every stored order that was not completed; the else above covers
                    // only the conversion line.
                    TransferOrderReceiveDataAccess.UpdateTransferOrderReceive(offlineOrder);
                    offlineTransferOrderReceiveId = offlineOrder.OfflineTransferOrderReceiveId;
                }
                else
                {
                    if (order.Completed)
                        continue;
                    // The save returns the new local id, which links the tags and items saved
                    // below to this receive.
                    offlineTransferOrderReceiveId = TransferOrderReceiveDataAccess.SaveTransferOrderReceive(order);
                }

                foreach (var tag in order.Tags)
                {
                    TagOffline offlineTag = null;
                    try
                    {
                        // Tags are matched by TagId within this local receive; a failed lookup
                        // falls through to saving the tag as new.
                        offlineTag = TransferOrderReceiveDataAccess.GetOfflineTag(tag.TagId, companyId, offlineTransferOrderReceiveId, 0);
                    }
                    catch (Exception)
                    {

                    }
                    if (offlineTag != null)
                    {
                        offlineTag = TransferOrderReceiveDataAccess.ConvertTagToOffline(tag, offlineTransferOrderReceiveId, offlineTag);
                        TransferOrderReceiveDataAccess.UpdateTag(offlineTag);
                    }
                    else
                        TransferOrderReceiveDataAccess.SaveTagOffline(tag, offlineTransferOrderReceiveId);
                }

                foreach (var item in order.Items)
                {
                    TransferOrderItemReceiveOffline offlineItem = null;
                    // The server item is wrapped once and used for both update and insert.
                    var toReceiveExtra = new TransferOrderItemReceiveExtra(item);
                    try
                    {
                        offlineItem = TransferOrderReceiveDataAccess.GetTransferOrderItemReceive(item.TransferOrderItemId, companyId, offlineTransferOrderReceiveId, 0);
                    }
                    catch (Exception)
                    {

                    }
                    if (offlineItem != null)
                    {
                        offlineItem = TransferOrderReceiveDataAccess.ConvertTransferOrderItemReceiveToOffline(toReceiveExtra, offlineTransferOrderReceiveId, offlineItem);
                        TransferOrderReceiveDataAccess.UpdateTransferOrderItemReceive(offlineItem);
                    }
                    else
                        TransferOrderReceiveDataAccess.SaveTransferOrderItemReceive(toReceiveExtra, offlineTransferOrderReceiveId);
                }

                // Local item lines whose TransferOrderItemId no longer appears in the server's
                // item list are deleted, so the local lines follow the server's list for this
                // order.
                foreach (var item in TransferOrderReceiveDataAccess.GetOfflineTransferOrderItemReceives(companyId, offlineTransferOrderReceiveId))
                {
                    if (order.Items.Find(toi => item.TransferOrderItemId == toi.TransferOrderItemId) == null)
                    {
                        TransferOrderReceiveDataAccess.DeleteTransferOrderItemReceiveData(companyId, offlineTransferOrderReceiveId, item.OfflineTransferOrderItemId);
                    }
                }
            }

            List<TransferOrderReceiveOffline> offlineOrders = new List<TransferOrderReceiveOffline>();
            try
            {
                // If reading local receives fails, the list stays empty and the prune below does
                // nothing.
                offlineOrders = TransferOrderReceiveDataAccess.GetOfflineTransferOrderReceives(companyId);
            }
            catch (Exception)
            {
            }

            foreach (var offlineOrder in offlineOrders)
            {
                // Pruning needs both a server id and live internet access. Records with
                // TransferOrderId 0 have no server counterpart and are kept, and nothing is
                // deleted while connectivity does not report Internet.
                if (offlineOrder.TransferOrderId != 0 && Xamarin.Essentials.Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.Internet)
                {
                    var to = transferOrdersForReceiving.Find(o => o.TransferOrderId == offlineOrder.TransferOrderId);
                    if (to == null)
                    {
                        TransferOrderReceiveDataAccess.DeleteTransferOrderReceiveData(App.Settings.lastcompanyid, offlineOrder.OfflineTransferOrderReceiveId);
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Replays claims queued while offline, first customer orders, then transfer orders, then
        /// cycle counts. A userid above 0 claims and anything else unclaims. Each record is deleted
        /// only after its server call returns.
        /// </summary>
        public static async Task ProcessClaims()
        {
            //Get all claims and loop through
            //Any that has the offline flag do the api call
            try
            {
                //Claim Co
                var coClaims = ClaimDataAccess.GetOfflineCustomerOrderClaims();
                foreach(var claim in coClaims)
                {
                    if(claim.userid > 0)
                        await RestManager.ClaimCustomerOrderByIdAsync(claim.customerorderid);
                    else
                        await RestManager.UnClaimCustomerOrderByIdAysnc(claim.customerorderid);
                    // Deleting after the await means a failed call leaves its record queued. The
                    // catch below ends the whole run, so every remaining claim also waits for the
                    // next call.
                    ClaimDataAccess.DeleteOfflineClaim(claim);
                }
                //Claim to
                var toClaims = ClaimDataAccess.GetOfflineTansferOrderClaims();
                foreach(var claim in toClaims)
                {
                    if (claim.userid > 0)
                        await RestManager.ClaimTransferOrderByIdAsync(claim.transferorderid);
                    else
                        await RestManager.UnClaimTransferorderByIdAsync(claim.transferorderid);
                    ClaimDataAccess.DeleteOfflineClaim(claim);
                }
                //Claim Cc
                var ccClaims = ClaimDataAccess.GetOfflineCycleCountClaims();
                foreach(var claim in ccClaims)
                {
                    if (claim.userid > 0)
                        await RestManager.ClaimCycleCountAsync(claim.cyclecountid);
                    else
                        await RestManager.UnClaimCycleCountAsync(claim.cyclecountid);
                    ClaimDataAccess.DeleteOfflineClaim(claim);
                }
            }
            catch(Exception)
            {
            }
        }

        /// <summary>
        /// Refreshes the local store in a fixed order: pick orders, then cycle counts, then
        /// transfer order receives. With ordersOnly the result of the order sync is returned at
        /// once. Otherwise the return value comes from the receive step alone.
        /// </summary>
        public static async Task<bool> SaveOfflineTableData(bool ordersOnly = false)
        {
            var ordersSuccess = await SaveOrdersOffline();
            if(ordersOnly)
                return ordersSuccess;

            var ccSucess = await SaveCycleCountsOffline();
            var toSuccess = await SaveTransferOrderReceivesOffline();
            return toSuccess;
        }

        /// <summary>
        /// Sends pending offline work to the server in order. A failed warehouse change is reported
        /// but does not stop the later steps.
        /// </summary>
        public static async Task AttemptRestServices()
        {
            try
            {
                // check warehouse is correct
                await Task.Run(() => RestManager.ChangeWarehouse(App.LoggedInUser.userid, App.LoggedInUser.whid));
            }
            catch (Exception ex)
            {
                App.ReportException(ex);
            }
            // Check for Offline Cycle Count Requests
            await Task.Run(() => RestRecoveryManager.ProcessNewCycleCountsRequestAsync());
            //Check for Offline Claims
            await Task.Run(() => ProcessClaims());
            // Check for Offline Requests
            await Task.Run(() => RestRecoveryManager.ProcessSavedRequests());
        }
    }
}
