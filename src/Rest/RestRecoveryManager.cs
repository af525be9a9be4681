/*
 * Replays work saved on the device while offline to the server. Each queue has its own Process
 * method: customer order picks, transfer order picks, cycle count location counts, stock
 * adjustments, transfer order receives, removed cycle count locations, new cycle counts, and
 * transfer order requests and their edits. Each method reads pending rows from a data-access
 * class, sends them through RestManager, and then deletes or updates the local rows. A static flag
 * per queue makes a call return at once while a run of that queue is in progress; the flag is set
 * on entry and cleared at the end. An OfflineException leaves the rows for a later run, while
 * other failures are handled differently per queue, from reporting through App.ReportException to
 * deleting local data.
 */
using Android.Content;
using Auth0.OidcClient;
using Java.IO;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Pelviria;
using Pelviria.Data;
using Pelviria.Lang;
using static Pelviria.Rest.RestManager;

namespace Pelviria.Rest
{
    public static class RestRecoveryManager
    {
        private static bool _CustomerOrdersProcessing; // Track the CustomerOrderPick rest event processing 
        private static bool _TransferOrdersProcessing; //track the transferOrderPick rest event 
        private static bool _CycleCountLocationProcessing; // track the cyclecount 
        private static bool _StockAdjustmentProcessing;
        private static bool _NewCycleCountProcessing;
        private static bool _ReceiveTransferOrderProcessing;
        private static bool _RemoveCycleCountLocation;
        private static bool _TransferOrderRequestProcessing;
        private static bool _TransferOrderRequestEditProcessing;
        /// <summary>
        /// Only four flags are reset here; the rest start false as static bool defaults.
        /// </summary>
        static RestRecoveryManager() 
        {
            _CustomerOrdersProcessing = false;
            _TransferOrdersProcessing = false;
            _CycleCountLocationProcessing = false;
            _TransferOrderRequestEditProcessing = false;
        }

        /// <summary>
        /// Starts eight queues on the thread pool without awaiting them, so they run concurrently
        /// and this method returns at once. New cycle counts are not started here and need their
        /// own call to ProcessNewCycleCountsRequestAsync.
        /// </summary>
        public static void ProcessSavedRequests()
        {
            // run CustomerOrderPick events
            Task.Run(() => ProcessCustomerOrderPickRequestsAsync());
            // Run TransferOrderPickRequest events
            Task.Run(() => ProcessTransferOrderPickRequestsAsync());
            // Run CycleCountLocationCountDataAccess events
            Task.Run(() => ProcessCycleCountLocationCompleteRequestsAsync());
            // Run Stock Adjustment Requests
            Task.Run(() => ProcessStockAdjustmentsRequestAsync());
            Task.Run(() => ProcessReceiveTransferOrders());
            Task.Run(() => ProcessRemovedCycleCountLocations());
            Task.Run(() => ProcessTransferOrderRequestsRequestAsync());
            Task.Run(() => ProcessTransferOrderEditRequestsRequestAsync());
        }
        public static async Task ProcessNewCycleCountsRequestAsync()
        {
            if (_NewCycleCountProcessing) { return; }
            _NewCycleCountProcessing = true;
            try
            {

                List<CycleCount> offCycleCountsHeader = CycleCountLocationCountDataAccess.GetOfflineCycleCounts(true);
                foreach (CycleCount header in offCycleCountsHeader)
                {
                    // The count's locations, looked up by both its server id and its offline id.
                    List<CycleCountLocation> cycleCountLocations = CycleCountLocationCountDataAccess.GetOfflineCycleCountLocations(header.CycleCountId, header.OfflineCycleCountId, false, false);
                    List<CycleCountLocationCount> completedCycleCountLocations = CycleCountLocationCountDataAccess.GetCompletedLocationsByOfflineCycleCountId(header.OfflineCycleCountId);
                    // Sends the ids of both the open locations and the completed ones, so a
                    // location found in both lists is added twice.
                    List<int> locations = new List<int>();
                    foreach (CycleCountLocation cycleCountLoc in cycleCountLocations)
                    {
                        locations.Add(cycleCountLoc.Location.Id);
                    }
                    foreach (CycleCountLocationCount locCount in completedCycleCountLocations)
                    {
                        locations.Add(locCount.locationid);
                    }

                    try
                    {
                        OfflineCycleCount offlineCC = CycleCountLocationCountDataAccess.GetOfflineCycleCount(header.CycleCountId, header.OfflineCycleCountId);
                        // The server creates the count for these locations under the original
                        // claimer. Its new id then replaces the offline id on the header, which is
                        // saved as no longer made offline before the locations are remapped.
                        CycleCount cycCountNew = await RestManager.CreateCycleCount(locations, header.Claimer.UserId);
                        offlineCC.MadeOffline = false;
                        offlineCC.CycleCountId = cycCountNew.CycleCountId;
                        OfflineManager.UpdateCycleCount(offlineCC);
                        foreach (CycleCountLocation cycleCounLoctItem in cycleCountLocations)
                        {
                            // Looks up the offline location by its offline ids alone, passing 0
                            // for the server ids it does not have yet.
                            OfflineCycleCountLocation offLocation = CycleCountLocationCountDataAccess.GetOfflineCycleCountLocation(0, 0, cycleCounLoctItem.OfflineCycleCountLocationId, cycleCounLoctItem.OfflineCycleCountId);
                            offLocation.CycleCountId = offlineCC.CycleCountId;
                            // Matches against the server count by location id. A match receives
                            // the server location id and is saved with its items; a location the
                            // server count lacks is deleted locally together with its counts.
                            CycleCountLocation updCycCtLoctItem = cycCountNew.CycleCountLocations.Find(l => l.Location.Id == offLocation.LocationId);
                            if (updCycCtLoctItem != null)
                            {
                                offLocation.CycleCountLocationId = updCycCtLoctItem.CycleCountLocationId;
                                CycleCountLocationCountDataAccess.UpdateOfflineCycleCountLocation(offLocation, cycleCounLoctItem.Items);
                            }
                            else
                            {
                                // Each delete ignores its own failure, so a failed location delete
                                // does not stop the count delete or the remaining locations.
                                try
                                {
                                    CycleCountLocationCountDataAccess.DeleteClaimedCycleCountLocationOfflineById(0, 0, offlineCC.offlinecyclecountid, cycleCounLoctItem.OfflineCycleCountLocationId);
                                }
                                catch (Exception e)
                                {
                                }
                                try
                                {
                                    CycleCountLocationCountDataAccess.RemoveCycleCountLocationCountsByIds(0, 0, offlineCC.offlinecyclecountid, cycleCounLoctItem.OfflineCycleCountLocationId);
                                }
                                catch (Exception e)
                                {
                                }
                            }
                        }

                        // Read again after the location updates, so that every completed row gets
                        // the new server count id.
                        completedCycleCountLocations = CycleCountLocationCountDataAccess.GetCompletedLocationsByOfflineCycleCountId(header.OfflineCycleCountId);
                        foreach (CycleCountLocationCount completedLocation in completedCycleCountLocations)
                        {
                            completedLocation.cyclecountid = cycCountNew.CycleCountId;
                            // A location the server count lacks gets no server location id.
                            completedLocation.cyclecountlocationid = cycCountNew.CycleCountLocations.Find(l => l.Location.Id == completedLocation.locationid)?.CycleCountLocationId ?? 0;
                        }
                        // Saves all rewritten completed rows in one call after every id has been
                        // set.
                        CycleCountLocationCountDataAccess.updateCompletedCycleCountLocations(completedCycleCountLocations);
                    }
                    catch (OfflineException oe)
                    {
                        //continue
                    }
                    catch (Exception e)
                    {
                        // Any failure other than being offline deletes the claimed offline cycle
                        // count, so it is dropped rather than retried. An OfflineException leaves
                        // it for the next run.
                        CycleCountLocationCountDataAccess.DeleteClaimedCycleCountOfflineById(header.CycleCountId, header.OfflineCycleCountId);
                    }

                }
            }
            catch (Exception e)
            {
                App.ReportException(e);
            }
            // Cleared after the outer catch, so a failure on any header still lets a later call
            // run this queue.
            _NewCycleCountProcessing = false;
        }

        /// <summary>
        /// Sends each saved customer order's picks. The dictionary key is the id passed to
        /// PickCustomerOrderByIdAsync and also the id used to delete the saved picks.
        /// </summary>
        private static async Task ProcessCustomerOrderPickRequestsAsync()
        {
            if (_CustomerOrdersProcessing) { return; }
            _CustomerOrdersProcessing = true;
            try
            {
                // Create status dictionary
                Dictionary<int, List<CustomerOrderItemPick>> customerOrders = CustomerOrderPickDataAccess.GetCustomerOrderPicksForRest();
                //check if there are any requests

                foreach (KeyValuePair<int, List<CustomerOrderItemPick>> order in customerOrders)
                {
                    // Both catch blocks set error before finally runs, so saved picks are removed
                    // only after a successful send. Orders that were offline stay and are retried
                    // on the next run.
                    bool error = false;
                    try
                    {
                        await RestManager.PickCustomerOrderByIdAsync(order.Key, order.Value);
                    }
                    catch (OfflineException oe)
                    {
                        //continue
                        error = true;
                    }
                    catch (Exception e)
                    {
                        error = true;
                        App.ReportException(e);
                    }
                    finally
                    {
                        if (!error)
                        {
                            CustomerOrderPickDataAccess.RemoveCustomerOrderPickById(order.Key);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Catches failures outside the per-order handling, such as loading the dictionary,
                // so the flag below is still cleared.
                App.ReportException(e);
            }

            _CustomerOrdersProcessing = false;
        }

        /// <summary>
        /// Follows the same pattern for stock adjustments: each one is sent on its own and deleted
        /// by its offline id only when the send raised nothing.
        /// </summary>
        private static async Task ProcessStockAdjustmentsRequestAsync()
        {
            if (_StockAdjustmentProcessing) { return; }
            _StockAdjustmentProcessing = true;

            try
            {
                List<StockAdjustment> stockAdjustments = OfflineManager.GetStockAdjustments();

                foreach (StockAdjustment sa in stockAdjustments)
                {
                    bool error = false;
                    try
                    {
                        await RestManager.UpdateStockLevelsAsync(sa);
                    }
                    catch (OfflineException oe)
                    {
                        //continue
                        error = true;
                    }
                    catch (Exception e)
                    {
                        error = true;
                        App.ReportException(e);
                    }
                    finally
                    {
                        if (!error)
                        {
                            OfflineManager.DeleteStockAdjustmentById(sa.offlinestockadjustmentid);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                App.ReportException(e);
            }
            _StockAdjustmentProcessing = false;
        }

        /// <summary>
        /// Transfer order picks follow the customer order pattern. They are grouped by the key sent
        /// to PickTransferOrderByIdAsync and removed by that key only after success.
        /// </summary>
        private static async Task ProcessTransferOrderPickRequestsAsync()
        {
            if (_TransferOrdersProcessing) { return; }
            _TransferOrdersProcessing = true;
            try
            {
                // Create status dictionary
                Dictionary<int, List<TransferOrderItemPick>> transferOrders = TransferOrderPickDataAccess.GetTransferOrderPicksForRest();
                //check if there are any requests

                foreach (KeyValuePair<int, List<TransferOrderItemPick>> order in transferOrders)
                {
                    bool error = false;
                    try
                    {
                        await RestManager.PickTransferOrderByIdAsync(order.Key, order.Value);
                    }
                    catch (OfflineException oe)
                    {
                        //continue
                        error = true;
                    }
                    catch (Exception e)
                    {
                       
                        error = true;
                        App.ReportException(e);
                    }
                    finally
                    {
                        if (!error)
                        {
                            TransferOrderPickDataAccess.RemoveTransferOrderPickById(order.Key);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                App.ReportException(e);
            }

            _TransferOrdersProcessing = false;
        }
        private static async Task ProcessCycleCountLocationCompleteRequestsAsync()
        {
            if (_CycleCountLocationProcessing) { return; }
            _CycleCountLocationProcessing = true;
            try
            {
                // Counts are grouped by a four-int tuple. Item1 and Item2 are passed to
                // ProcessCycleCountLocationAsync, Item1 also goes to the notify email update, and
                // all four select the rows to delete.
                Dictionary<Tuple<int, int, int, int>, List<CycleCountItemCount>> counts = CycleCountLocationCountDataAccess.GetCycleCountLocationCountsForRest();

                foreach (KeyValuePair<Tuple<int, int, int, int>, List<CycleCountItemCount>> count in counts)
                {
                    bool error = false;
                    // Loaded before the try with 0 for the offline id, so a failure here is caught
                    // by the outer handler and ends the whole run.
                    OfflineCycleCount cycleCount = CycleCountLocationCountDataAccess.GetOfflineCycleCount(count.Key.Item1, 0);
                    try
                    {

                        await RestManager.ProcessCycleCountLocationAsync(count.Key.Item1, count.Key.Item2, count.Value);
                        // The notify email is sent only after the location counts were accepted,
                        // and only when one is stored.
                        if (!string.IsNullOrEmpty(cycleCount.NotifyEmail))
                        {
                            await RestManager.UpdateNotifyEmailAsync(count.Key.Item1, cycleCount.NotifyEmail);
                        }

                    }
                    catch (OfflineException oe)
                    {
                        //continue
                        error = true;
                    }
                    catch (Exception e)
                    {
                        error = true;
                        App.ReportException(e);
                        // Unlike the other queues, a failure that is not offline also deletes the
                        // counts, so only an OfflineException keeps them for a retry.
                        CycleCountLocationCountDataAccess.RemoveCycleCountLocationCountsByIds(count.Key.Item1, count.Key.Item2, count.Key.Item3, count.Key.Item4);
                    }
                    finally
                    {
                        if (!error)
                        {
                            CycleCountLocationCountDataAccess.RemoveCycleCountLocationCountsByIds(count.Key.Item1, count.Key.Item2, count.Key.Item3, count.Key.Item4);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                App.ReportException(e);
            }
            _CycleCountLocationProcessing = false;
        }

        private static async Task ProcessReceiveTransferOrders()
        {
            if (_ReceiveTransferOrderProcessing) { return; }
            _ReceiveTransferOrderProcessing = true;

            // Reads the saved receives for the company last used in settings. Failures inside the
            // per-receive try are not reported here.
            List<Pelviria.Data.TransferOrderReceiveOffline> offlineTOs = Pelviria.Data.TransferOrderReceiveDataAccess.GetOfflineTransferOrderReceives(App.Settings.lastcompanyid);
            foreach (Pelviria.Data.TransferOrderReceiveOffline to in offlineTOs)
            {
                List<TransferOrderItemReceiveExtra> items = Pelviria.Data.TransferOrderReceiveDataAccess.GetExtendedTransferOrderItemReceives(App.Settings.lastcompanyid, to.OfflineTransferOrderReceiveId);
                bool error = false;
                //split items up by location
                List<int> locationIds = new List<int>();
                // Collects one id per run of equal consecutive LocationIds; for example, items at
                // 5, 5, 7 give [5, 7]. A leading run of LocationId 0 adds nothing because locId
                // starts at 0.
                int locId = 0;
                foreach (TransferOrderItemReceiveExtra item in items)
                {
                    if (locId != item.LocationId)
                    {
                        locationIds.Add(item.LocationId);
                        locId = item.LocationId;
                    }
                }
                try
                {
                    foreach (int locationId in locationIds)
                    {
                        // Each location's items go to the server in one ReceiveTransferOrder call
                        // for this transfer order.
                        List<TransferOrderItemReceiveExtra> itemsByLocation = items.FindAll(i => i.LocationId == locationId);
                        TransferOrder receivedtTO = await RestManager.ReceiveTransferOrder(itemsByLocation, to.TransferOrderId, locationId, false);
                        if (receivedtTO != null)
                        {
                            // Once the server reports the order complete, the local receive is
                            // marked completed and saved straight away, even if a later location
                            // fails.
                            if (receivedtTO.Completed)
                            {
                                to.Completed = receivedtTO.Completed;
                                Pelviria.Data.TransferOrderReceiveDataAccess.UpdateTransferOrderReceive(to);
                            }
                        }
                    }
                }
                catch (OfflineException oe)
                {
                    // Offline and other failures are treated alike here: the receive is kept and
                    // nothing is reported.
                    error = true;
                }
                catch (Exception e)
                {
                    error = true;
                }
                // Local receive data is deleted only when every location was sent without error
                // and the order came back completed. Otherwise it stays for the next run.
                if (!error)
                {
                    if (to.Completed)
                    {
                        Pelviria.Data.TransferOrderReceiveDataAccess.DeleteTransferOrderReceiveData(App.Settings.lastcompanyid, to.OfflineTransferOrderReceiveId);
                    }
                }
            }
            _ReceiveTransferOrderProcessing = false;
        }

        public static async Task ProcessRemovedCycleCountLocations()
        {
            if (_RemoveCycleCountLocation) { return; }
            _RemoveCycleCountLocation = true;
            // delete rows from removedLocations table from RestRecover Manager
            List<OfflineRemovedCycleCountLocation> removedLocations = CycleCountLocationCountDataAccess.GetRemoveCycleCountLocations();
            // One flag covers the whole batch, so after any failure every row is kept, including
            // rows already removed on the server, and those are sent again on the next run.
            bool error = false;
            foreach (OfflineRemovedCycleCountLocation location in removedLocations)
            {
               
                try
                {
                    OfflineCycleCount cc = CycleCountLocationCountDataAccess.GetOfflineCycleCount(location.cycleCountId, location.offlineCycleCountId);
                    // The server call needs both server ids; rows where either id is 0 or below
                    // skip it.
                    if (location.cycleCountId > 0 && location.cycleCountLocationId > 0)
                    {
                        await RestManager.RemoveCycleCountLocationAsync(location.cycleCountId, location.cycleCountLocationId);
                    }
                    // The notify email is updated for each row whose cycle count has one, even
                    // when the removal call was skipped.
                    if (!string.IsNullOrEmpty(cc.NotifyEmail))
                    {
                        await RestManager.UpdateNotifyEmailAsync(cc.CycleCountId, cc.NotifyEmail);
                    }

                }
                catch (OfflineException oe)
                {
                    error = true;
                }
                catch (Exception e)
                {
                    error = true;
                }
            }
            // The rows are kept for the next run while any removal failed or was offline.
            if (!error)
            {
                CycleCountLocationCountDataAccess.DeleteRemovedCycleCountLocations();
            }
            _RemoveCycleCountLocation = false;
        }

        static async void ProcessTransferOrderRequestsRequestAsync()
        {
            if (_TransferOrderRequestProcessing) { return; }
            _TransferOrderRequestProcessing = true;

            try
            {
                List<TransferOrderRequest> transferOrderRequests = TransferOrderRequestDataAccess.GetTransferOrderRequests();

                // Sends each saved transfer order request and deletes it by its offline request id
                // only when the send raised nothing. An offline failure keeps it for a retry.
                foreach (TransferOrderRequest toReq in transferOrderRequests)
                {
                    bool error = false;
                    try
                    {
                        await RestManager.CreateTransferOrderRequest(toReq);
                    }
                    catch (OfflineException oe)
                    {
                        error = true;
                    }
                    catch (Exception e)
                    {
                        error = true;
                        App.ReportException(e);
                    }
                    if (!error)
                    {
                        TransferOrderRequestDataAccess.DeleteTransferOrderRequestById(toReq.OfflineRequestId);
                    }
                }
            }
            catch (Exception e)
            {
                App.ReportException(e);
            }

            _TransferOrderRequestProcessing = false;
        }
        static async void ProcessTransferOrderEditRequestsRequestAsync()
        {
            if (_TransferOrderRequestEditProcessing) { return; }
            _TransferOrderRequestEditProcessing = true; //setting global variable saying there are calls being processed 

            try
            {
                // Each saved edit is handled on its own, and a failed one keeps its row for the
                // next run.
                List<EditedOfflineTransferOrderRequest> tors = TransferOrderRequestDataAccess.GetEditedTransferOrderRequests();
                bool anyError = false;
               
                foreach (EditedOfflineTransferOrderRequest etor in tors)
                {
                    bool error = false;
                    List<TransferOrderRequestItem> items = new List<TransferOrderRequestItem>();

                    // The offline receive and its items are loaded before the try, so a failure
                    // loading them is caught by the outer handler and ends the run for all
                    // remaining edits.
                    TransferOrderReceiveOffline offTF = TransferOrderReceiveDataAccess.GetOfflineTransferOrderReceive(0, etor.companyId, etor.offlineTransferOrderId);
                    List<TransferOrderItemReceiveExtra> tfitems = TransferOrderReceiveDataAccess.GetExtendedTransferOrderItemReceives(etor.companyId, etor.offlineTransferOrderId);
                    try
                    {
                        // A cancel edit sends the server transfer order id. Any other edit
                        // rebuilds the request items from the saved receive items, keeping each
                        // one's transfer order item id, and sends them with the receive.
                        if (etor.isCancelEdit)
                        {
                            await RestManager.CancelTransferOrders(offTF.TransferOrderId, etor);
                        }
                        else
                        {
                            foreach (TransferOrderItemReceiveExtra item in tfitems)
                            {
                                items.Add(new TransferOrderRequestItem
                                {
                                    itemId = item.ItemId,
                                    sku = item.Sku,
                                    quantity = item.Quantity,
                                    id = item.TransferOrderItemId
                                });
                            }
                            // The edit is sent with the whole offline receive record, not just its
                            // server id.
                            await RestManager.EditTransferOrderRequest(offTF, items);
                        }
                    }
                    catch (OfflineException oe)
                    {
                        error = true;
                    }
                    catch (Exception e)
                    {
                        error = true;
                        App.ReportException(e);
                    }
                    if (!error)
                    {
                        // delete edited TOFO...
                        TransferOrderRequestDataAccess.DeleteEditedTransferOrderRequestById(etor.editedId);
                    }
                    // Remembers whether any edit failed, which decides the bulk delete below.
                    anyError |= error;
                }
               
                // Clears all edited requests after the loop, unless one was kept for retry because
                // of an error.
                if (!anyError)
                {
                    TransferOrderRequestDataAccess.DeleteEditedTransferOrderRequests();
                }
                // Runs after the edits whether or not any failed, and stays inside the try so that
                // its failure is reported.
                await OfflineManager.SaveTransferOrderReceivesOffline();
            }
            catch (Exception e)
            {
                App.ReportException(e);
            }

            // Cleared after the outer catch, so the queue can run again even after an unexpected
            // failure.
            _TransferOrderRequestEditProcessing = false;
        }
    }
}
