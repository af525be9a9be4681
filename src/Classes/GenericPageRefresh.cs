/*
 * Refreshes pages already in the app after data changes. RefreshPage takes the top page of the
 * navigation stack and queues UI-thread work that reloads inventory, picking, cycle count and
 * receiving lists, each in its own try block so one failure does not stop the rest. When the
 * device lacks internet access on a page that needs it, NavigateToHomePageFromCurrentPage shows an
 * alert and then unwinds modal and pushed pages back to the root. Home page labels are updated
 * after that work is queued, so they can change before it runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;
using Pelviria.Elements;
using Pelviria.Rest;
using Pelviria.Data;
using Xamarin.Essentials;

namespace Pelviria.Classes
{
    /// <summary>
    /// This class is used to reload pages that are already loaded in the navigation stack.  This is typically new data available when accept has been pressed.
    /// </summary>
    public static class GenericPageRefresh
    {
        /// <summary>
        /// Waits for the alert to be dismissed before navigating, but does not read which button
        /// was pressed, so both choices lead home. The cancel button appears only when alertCancel
        /// is non-empty. Being async void, it cannot be awaited, and callers carry on at once.
        /// </summary>
        public static async void NavigateToHomePageFromCurrentPage(Page currentPage,string alertTitle, string alertMessage, string alertAccept, string alertCancel = "")
        {
            if( string.IsNullOrEmpty(alertCancel) )
            {
                await currentPage.DisplayAlert(alertTitle, alertMessage, alertAccept);
            }
            else{
                await currentPage.DisplayAlert(alertTitle, alertMessage, alertAccept,alertCancel);
            }
            // Pops modal pages one by one until PopModalAsync throws, which ends the loop; modals
            // are cleared first because PopToRootAsync only unwinds the main navigation stack.
            bool modalsOpen = true;
            while (modalsOpen)
            {
                try
                {
                    await Application.Current.MainPage.Navigation.PopModalAsync();
                }
                catch (Exception)
                {
                    modalsOpen = false;
                }
            }
            await Application.Current.MainPage.Navigation.PopToRootAsync();
        }

        /// <summary>
        /// Reloads the ListViews of already loaded data. Typically in the Navigation Stack
        /// </summary>
        public static void RefreshPage()
        {
            // Last() throws on an empty navigation stack, and this line is outside every try
            // block, so at least one page must be on the stack.
            var currentPage = Application.Current.MainPage.Navigation.NavigationStack.Last();
            // The alert texts are resolved once here and shared by every offline branch below.
            string offlineToRootTitle = App.GetString("OfflineCurrentPageToRootHeader");
            string offlineToRootMessage = App.GetString("OfflineCurrentPageToRootBody");
            string offlineToRootAccept = App.GetString("Ok");

            //Inventory Page
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    // Compares exact runtime types, so subclasses of these pages are not matched.
                    // Without internet the user is sent home instead of the list being reloaded.
                    if (currentPage != null && (typeof(InventoryList) == currentPage.GetType() || typeof(InventoryLocationPage) == currentPage.GetType() || typeof(StockAdjustPage) == currentPage.GetType()))
                    {
                        if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                        {
                            NavigateToHomePageFromCurrentPage(currentPage, offlineToRootTitle, offlineToRootMessage, offlineToRootAccept);
                        }         
                        else {
                            InventoryList.InventoryListView.ReloadDataList();
                        }
                    }
                }
                catch (Exception)
                {
                    // Keep going

                }

                // Cycle Count
                try
                {
                    // Runs whatever page is on top, and any failure is swallowed.
                    CycleCountPage.CycleCountList.LoadDataList();
                }
                catch (Exception)
                {
                    // Keep going
                }

                // Pick
                try
                {
                    if( currentPage != null && typeof(PickingPage) == currentPage.GetType() )
                    {
                        PickingPage page = (PickingPage)currentPage;
                        {
                            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                            {
                                NavigateToHomePageFromCurrentPage(currentPage, offlineToRootTitle, offlineToRootMessage, offlineToRootAccept);
                            }
                            else {
                                page.ReloadList();
                            }     
                        }
        
                    }
                }
                catch (Exception)
                {
                    // Keep going
                }

                //Pick Customer Order Page
                try {
                    // Unlike the checks above, these scan the whole navigation stack, so an order
                    // page below other pages still triggers the offline redirect; when online
                    // nothing is reloaded here.
                    var customerOrderPages = Application.Current.MainPage.Navigation.NavigationStack.OfType<PickCOPage>().ToList();
                    var transferOrderPages = Application.Current.MainPage.Navigation.NavigationStack.OfType<PickTOPage>().ToList();
                    if( customerOrderPages.Count > 0 || transferOrderPages.Count > 0 ) { 
                        if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                        {
                            NavigateToHomePageFromCurrentPage(currentPage, offlineToRootTitle, offlineToRootMessage, offlineToRootAccept);
                        }     
                    }
                }
                catch (Exception)
                {
                    // Keep going
                }

                //Receive Page 
                

                #region Receive Page Reload
                try
                { 

                    if (currentPage != null && typeof(ReceivePage) == currentPage.GetType())
                    {
                        currentPage = currentPage as ReceivePage;
                        
                        ReceivePage receivePage = currentPage as ReceivePage;
                        ListView oldList = ReceivePage.PurchaseOrdersList.Table;
                        // Turns on the refresh indicator of the list that is about to be replaced;
                        // the 200 ms await yields the UI thread, giving it a chance to draw the
                        // indicator before the synchronous loads below.
                        oldList.IsRefreshing = true;
                        await Task.Delay(200);

                        // Purchase order headers for the logged-in user's warehouse come first,
                        // followed by the transfer-order receives held by OfflineManager.
                        List<Receivable> receivables = new List<Receivable>();
                        List<PurchaseOrderHeader> poHeaders = PurchaseOrderDataAccess.GetPurchaseOrderHeadersForWarehouse(App.LoggedInUser.whid);
                        for (int x = 0; x < poHeaders.Count; x++)
                        {
                            receivables.Add(new Receivable(poHeaders[x]));
                        }

                        var transferOrderReceives = OfflineManager.GetTransferOrderReceives();

                        foreach (var transfer in transferOrderReceives)
                        {
                            receivables.Add(new Receivable(transfer));
                        }

                        // A new list replaces the static one, so the selection handler has to be
                        // attached again; it captures receivePage so item taps go to this page
                        // instance.
                        ReceivePage.PurchaseOrdersList = new ReceiveDataList(receivables);
                        ReceivePage.PurchaseOrdersList.Table.ItemSelected += (sender3, e3) => ReceivePage.ItemClickEvent(sender3, e3, receivePage);

                        // The layout is rebuilt around the new list: with the barcode application
                        // setting at 1 the search stack is shown, otherwise the plain search bar.
                        if (App.Settings.enablebarcodeapplication == 1)
                        {
                            receivePage.Content = new StackLayout
                            {
                                Padding = new Thickness(20, 20, 20, 20),
                                Children =
                                {                                  
                                    ReceivePage.searchStack,
                                    ReceivePage.PurchaseOrdersList,
                                    ReceivePage.receiveWithoutPOButton
                                }
                            };
                        }
                        else
                        {
                            receivePage.Content = new StackLayout
                            {
                                Padding = new Thickness(20, 20, 20, 20),
                                Children =
                                {
                                    ReceivePage.purchaseOrderSearchBar,
                                    ReceivePage.PurchaseOrdersList,
                                    ReceivePage.receiveWithoutPOButton
                                }
                            };
                        }
                        // Clears the indicator on the old list, which is no longer part of the
                        // layout once Content has been replaced.
                        if (oldList.IsRefreshing)
                        {
                            oldList.IsRefreshing = false;
                        }
                    }
                }
                catch (Exception)
                {
                    // Keep going
                }
                #endregion

                #region Receive without PO Reload
                try
                {                   
                    // Refills the location picker for the logged-in user's warehouse and selects
                    // the default location, whatever page is on top.
                    List<InvLocation> locations = LocationDataAccess.GetLocationsForWarehouse(App.LoggedInUser.whid);
                    ReceiveWithoutPOGeneralPage.LocationRow.RowPicker.Items.Clear();
                    int locationid = LocationDataAccess.GetDefaultLocation(App.LoggedInUser.whid).ilid;

                    int defaultIndexLocation = 0;
                    bool foundLocation = false;
                    // defaultIndexLocation counts the locations listed before the default one: for
                    // ids 4, 7, 9 with default 7 it stops at 1. If no id matches, it ends equal to
                    // the list's count.
                    foreach (InvLocation l in locations)
                    {
                        ReceiveWithoutPOGeneralPage.LocationRow.RowPicker.Items.Add(l.ilname);
                        if (l.ilid == locationid)
                        {
                            foundLocation = true;
                        }
                        if (!foundLocation)
                        {
                            defaultIndexLocation++;
                        }
                    }
                    // The picker is set directly, as this block already runs on the UI thread.
                    ReceiveWithoutPOGeneralPage.LocationRow.RowPicker.SelectedIndex = defaultIndexLocation;
                    // Name and id are read from the list at the picker's selected index; an index
                    // outside the list throws here and is swallowed by the catch.
                    ReceiveWithoutPOGeneralPage.locationName = locations[ReceiveWithoutPOGeneralPage.LocationRow.RowPicker.SelectedIndex].ilname;
                    ReceiveWithoutPOGeneralPage.ReceiveLocationId = locations[ReceiveWithoutPOGeneralPage.LocationRow.RowPicker.SelectedIndex].ilid;
                }
                catch (Exception)
                {
                    // Keep going
                }
                #endregion
            });

            //Home Page
            if (App.LoggedInUser != null)
            {
                // The deliveries count is refreshed only while a user is logged in; the cycle
                // count and order requests below run either way.
                HomePage.deliveriesValue.Text = PurchaseOrderDataAccess.GetReceivableCounts();
            }

            // The tasks are passed to the labels without being awaited, so the labels receive
            // counts that may still be pending.
            Task<int> cycle = RestManager.GetCycleCountsCountAsync();
            HomePage.cycleCountLabel.ReLoadLabel(cycle);
            // With partial orders enabled, the label shows the allocated-order count from
            // PartialOrderManagement, and the REST request made for status open is not used;
            // otherwise it shows the REST count for status pick.
            Task<int> orders = RestManager.GetOrdersCountAsync(App.Settings.enablepartialorders != 1 ? "pick" : "open");
            HomePage.ordersReadyLabel.ReLoadLabel(App.Settings.enablepartialorders == 1 ? PartialOrderManagement.GetNumberOfAllocatedOrders() : orders);
            Warehouse w = null;
            // The warehouse is looked up only for a logged-in user with a positive warehouse id;
            // otherwise w stays null and the warehouse labels keep their current text.
            if (App.LoggedInUser != null && App.LoggedInUser.whid > 0)
            {
                w = WarehouseDataAccess.GetWarehouse(App.LoggedInUser.whid);
            }
            if (w != null && w.whname != null)
            {
                HomePage.warehouseSubHeader.Text = w.whname;
                HomePage.warehouseName.Text = w.whname;
                string whInitials = "";
                // Initials are the first character of each space-separated word, with the empty
                // pieces left by repeated spaces dropped: "North  Main Depot" gives NMD.
                foreach (string s in w.whname.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).ToList())
                {
                    whInitials = whInitials + s[0];
                }
                HomePage.warehouseInitials.Text = whInitials;
            }

        }
    }
}
