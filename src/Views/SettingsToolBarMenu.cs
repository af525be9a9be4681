/*
 * Builds the toolbar items a content page shows for settings. On iOS that is a single admin icon
 * that opens AdminPage. On other platforms it is a one-to-one scanning toggle, a change-warehouse
 * item for users whose roles allow it, and a sync item. The toggles flip a byte flag in
 * App.Settings, save it, and swap the item's text between the enable and disable labels that
 * InitLexicon loads, so the current text decides which way the next tap goes. Changing the
 * warehouse and syncing both end in RefreshCurrentPage, which reloads the visible lists on the
 * main thread and updates the home page labels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Pelviria.Data;
using Pelviria.Droid.com.pelviria.app;
using Pelviria.Elements;
using Pelviria.Lang;
using Pelviria.Rest;
using Pelviria.Views;
using Pelviria.Views.Elements;

namespace Pelviria.Views
{
    public class SettingsToolBarMenu
    {
        /// <summary>
        /// Loads the localized toolbar labels into the fields below. It has to run before
        /// OneToOneItem, BarcodeItem or SyncItem, because those items take their text from these
        /// fields and the click handlers compare the item text against them.
        /// </summary>
        void InitLexicon() 
        {
            mEnableBarcodeScanner = App.GetString("EnableBarcodeScanner");
            mEnableOneToOne = App.GetString("EnableOneToOneScanning");
            mSyncDatabase = App.GetString("SyncDatabase");
            mDisableBarcodeScanner = App.GetString("DisableBarcodeScanner");
            mDisableOneToOne = App.GetString("DisableOneToOneScanning");
        }
        /// <summary>
        /// Web service client created in SyncItem and passed to SyncManager by SyncSetting_Clicked.
        /// It stays null until SyncItem has run.
        /// </summary>
        Pelviria.Droid.com.pelviria.app.pelviria zenSoap;
        bool UserHasChangeWarehouseRole = false;

        string mEnableOneToOne;
        string mEnableBarcodeScanner;
        string mSyncDatabase;
        string mDisableOneToOne;
        string mDisableBarcodeScanner;

        /// <summary>
        /// Fills the page's toolbar. On iOS it adds the admin item and returns, so InitLexicon
        /// never runs and none of the Secondary items are added there.
        /// </summary>
        public void AddSettingsToolBar(ContentPage contentPage)
        {
            ToolbarItem admin;
			if (Device.RuntimePlatform == "iOS")
            {
				admin = new ToolbarItem()
				{
                    ClassId = "admin",
                    IconImageSource = "AdminWhite.png",
				};

                admin.Clicked += async (sender, e) =>
                {
                    await contentPage.Navigation.PushAsync(new AdminPage(contentPage));
                };
                contentPage.ToolbarItems.Add(admin);
                return;
            }

            // The labels have to be loaded here, before OneToOneItem and SyncItem read them below.
            InitLexicon();

            contentPage.ToolbarItems.Add(OneToOneItem(contentPage));

            int userId = App.LoggedInUser.userid;
            string[] roleNames = UserDataAccess.GetUserRoles(userId);

            int numberRoles = UserDataAccess.GetNumberOfUserRoles(userId);

            // Counts and names both come from the local user data, and UserRoleManager decides
            // from them whether the warehouse item is added.
            UserHasChangeWarehouseRole = UserRoleManager.CheckChangeWarehouse(numberRoles, roleNames);
            if (UserHasChangeWarehouseRole)
            {
                contentPage.ToolbarItems.Add(ChangeWarehouse(contentPage));
            }

            contentPage.ToolbarItems.Add(SyncItem(contentPage));
        }
        ToolbarItem ChangeWarehouse(ContentPage page = null)
        {
            var changeWhItem = new ToolbarItem()
            {
                Order = ToolbarItemOrder.Secondary,
                Text = "Change Warehouse"
            };

            // The click handler captures the page so Warehouse_Clicked can remove or rebuild it
            // afterwards.
            changeWhItem.Clicked += (sender, e) => Warehouse_Clicked(sender, e, page);
            return changeWhItem;
        }
        /// <summary>
        /// Shows every known warehouse in an action sheet and switches the logged-in user to the
        /// one picked. It then removes or rebuilds the receive and pick pages that depend on the
        /// warehouse and finally refreshes the current page.
        /// </summary>
        async void Warehouse_Clicked(object sender, EventArgs e, ContentPage page = null)
        {
            var allWarehouses = WarehouseDataAccess.GetWarehouses();
            int count = 0;

            // The array is filled in list order, so the sheet's buttons follow the order
            // GetWarehouses returns.
            string[] whnames = new string[allWarehouses.Count];
            foreach (Warehouse wh in allWarehouses)
            {
                whnames[count++] = wh.whname;
            }

            // The sheet returns the text of the tapped button. Cancelling gives text that matches
            // no warehouse name, so the user's warehouse stays as it was.
            var result = await page.DisplayActionSheet(
                "Select Warehouse",
                "cancel",
                null,
                whnames
             );

            // Captured before any change so the checks below can tell whether the warehouse
            // actually moved.
            int existingWhid = App.LoggedInUser.whid;

            // Matching is by name. If two warehouses share a name, each of them runs the block,
            // and the last successful one sets whid.
            foreach (var item in allWarehouses)
            {
                if (result == item.whname)
                {
                    try
                    {
                        // The server is updated first, and the local whid changes only after that
                        // call succeeds. When offline the change is made locally only. Any other
                        // error keeps the old whid and shows an alert.
                        await RestManager.ChangeWarehouse(App.LoggedInUser.userid, item.whid);
                        App.LoggedInUser.whid = item.whid;
                    }
                    catch (OfflineException)
                    {
                        // While offline, change the warehouse locally only
                        App.LoggedInUser.whid = item.whid;
                    }
                    catch (Exception ex)
                    {
                        App.ReportException(ex);

                        await new ZenAlert("", "Could not change warehouse", "OK", "", true).DisplayZenAlert();
                    }
                    // Runs after every matching attempt, whether the change succeeded, fell back
                    // to offline, or failed.
                    WarehouseDataAccess.setWarehouse();
                }
            }

            // Receive and pick pages are tied to the old warehouse's documents, so they are popped
            // only when whid really changed.
            if (page.GetType() == typeof(ReceivePOPage) || page.GetType() == typeof(PickCOPage) || page.GetType() == typeof(PickTOPage))
            {
                if (App.LoggedInUser.whid != existingWhid)
                {
                    page.Navigation.RemovePage(page);
                }
            }
            else if (page.GetType() == typeof(ReceiveWithoutPOPage) || page.GetType() == typeof(ReceiveWithoutPOItemsPage)
            || page.GetType() == typeof(ReceiveWithoutPOGeneralPage) || page.GetType() == typeof(ReceiveWithoutPOConfirmPage))
            {
                // The receive-without-PO flow is rebuilt on its parent. Its pages are removed, the
                // first child is replaced with a fresh general page carrying the localized title,
                // and the two flags are cleared afterwards.
                ReceiveWithoutPOPage parentPage = (ReceiveWithoutPOPage)page.Parent;
                parentPage.RemovePages();
                //remove current general page
                parentPage.Children.RemoveAt(0);
                //add new one:
                string title = App.GetString("Receive") + " " + string.Format(App.GetString("WithoutPO"),
                              Lexicon.GetConcept("PURCHASEORDER", true, true));
                parentPage.Children.Add(new ReceiveWithoutPOGeneralPage()
                {
                    Title = title,
                    BackgroundColor = Color.White,
                    Padding = new Thickness(5, 5, 5, 5)
                });
                parentPage.ChildrenAdded = false;
                parentPage.ChildrenRemoved = false;
            }

            RefreshCurrentPage(page);
        }

        /// <summary>
        /// Queues the list reloads to the main thread, each inside its own try so that one failing
        /// reload does not stop the others. The home page counts and warehouse header after the
        /// lambda are updated straight away on the calling thread, so they can change before the
        /// queued reloads run.
        /// </summary>
        void RefreshCurrentPage(ContentPage page = null)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    InventoryList.InventoryListView.ReloadDataList();
                }
                catch (Exception)
                {
                    // Ignored
                }
                try
                {
                    CycleCountPage.CycleCountList.LoadDataList();
                }
                catch (Exception)
                {
                    // Ignored
                }

                try
                {
                    // The exact type is compared, so a subclass of PickingPage is not reloaded
                    // here.
                    if (page != null && typeof(PickingPage) == page.GetType())
                    {
                        var picking = (PickingPage)page;
                        picking.ReloadList();
                    }
                }
                catch (Exception)
                {
                    // Ignored
				}

				try
				{
					if (page != null && typeof(ReceivePage) == page.GetType())
					{
                        // A reference to the old list is kept so its refresh indicator can be
                        // cleared once the new list has replaced it.
                        var oldList = ReceivePage.PurchaseOrdersList.Table;
                        ReceivePage.PurchaseOrdersList.Table.IsRefreshing = true;
                        await Task.Delay(200);
						//Switch the list so that the old list can still be used while refreshing new one

						List<Classes.Receivable> receivableIds = new List<Classes.Receivable>();
						// The receivable list combines the purchase order headers for the current
						// warehouse with the transfer order receives held by OfflineManager.
						var data = PurchaseOrderDataAccess.GetPurchaseOrderHeadersForWarehouse(App.LoggedInUser.whid);
						for (int i = 0; i < data.Count; i++)
						{
							receivableIds.Add(new Classes.Receivable(data[i]));
						}
						List<TransferOrderReceive> dataToOffline = OfflineManager.GetTransferOrderReceives();
						foreach (var offlinePo in dataToOffline)
						{
							receivableIds.Add(new Classes.Receivable(offlinePo));
						}
		                // A new list brings a new Table, so the item-selected handler has to be
		                // attached again to route taps to ReceivePage.ItemClickEvent.
		                ReceivePage.PurchaseOrdersList = new ReceiveDataList(receivableIds);
                        ReceivePage.PurchaseOrdersList.Table.ItemSelected +=
                            (object sender, SelectedItemChangedEventArgs e) =>
                            {
                                ReceivePage.ItemClickEvent(sender, e, page);
                            };

						// With the barcode application setting on, the page uses the search stack;
						// otherwise it uses the plain purchase order search bar.
						if (App.Settings.enablebarcodeapplication == 1)
						{
							page.Content = new StackLayout()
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
							page.Content = new StackLayout()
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

						while (oldList.IsRefreshing)
						{
                            oldList.IsRefreshing = false;
						}
					}
				}
				catch (Exception)
				{
					// Ignored
				}

				try
				{
					// Refills the location picker for the new warehouse and selects the default
					// location. The counter grows until the default id is seen. For example, with
					// ids 4, 7, 9 and default 7, it goes to 1 at id 4 and stops there, so index 1
					// (id 7) is selected. If the default id is absent, the counter ends equal to
					// the number of locations.
					List<InvLocation> invLocations = LocationDataAccess.GetLocationsForWarehouse(App.LoggedInUser.whid);
					ReceiveWithoutPOGeneralPage.LocationRow.RowPicker.Items.Clear();
					var whsLocation = LocationDataAccess.GetDefaultLocation(App.LoggedInUser.whid);
					int defaultLocation = whsLocation.ilid;
					int defaultIndexLocation = 0;
					bool locationFound = false;
					foreach (var location in invLocations)
					{
						ReceiveWithoutPOGeneralPage.LocationRow.RowPicker.Items.Add(location.ilname);
						if (location.ilid == defaultLocation) locationFound = true;
						if (!locationFound) defaultIndexLocation++;
					}
					ReceiveWithoutPOGeneralPage.LocationRow.RowPicker.SelectedIndex = defaultIndexLocation;
                    // The static name and id are taken from the selected index so they match what
                    // the picker shows.
                    ReceiveWithoutPOGeneralPage.locationName = invLocations[ReceiveWithoutPOGeneralPage.LocationRow.RowPicker.SelectedIndex].ilname;
					ReceiveWithoutPOGeneralPage.ReceiveLocationId = invLocations[ReceiveWithoutPOGeneralPage.LocationRow.RowPicker.SelectedIndex].ilid;
				}
				catch (Exception)
				{
					// Ignored
				}

				try
				{
					 if (page != null && typeof(TransferOrderRequestPage) == page.GetType())
                    {
                        var editPage = (TransferOrderRequestPage)page;
                        editPage.LoadDataList();
					}
                }
                catch (Exception)
                {
					//Ignored
				}
            });

            if (App.LoggedInUser != null)
            {
                // The deliveries count is read from local purchase order data and only while a
                // user is logged in.
                HomePage.deliveriesValue.Text = PurchaseOrderDataAccess.GetReceivableCounts();
            }
            // The task is handed to the label unawaited, so the label gets a pending count.
            var cyclecounts = RestManager.GetCycleCountsCountAsync();
            HomePage.cycleCountLabel.ReLoadLabel(cyclecounts);

            // With partial orders on, the label shows the locally allocated order count instead of
            // the REST result, although the "open" count request is still made.
            var orders = RestManager.GetOrdersCountAsync(App.Settings.enablepartialorders == 1 ? "open" : "pick");
            HomePage.ordersReadyLabel.ReLoadLabel(App.Settings.enablepartialorders == 1 ? PartialOrderManagement.GetNumberOfAllocatedOrders() : orders);

            Warehouse wh = null;
            // A whid of zero or less is treated as no warehouse, and the header labels keep their
            // text.
            if (App.LoggedInUser.whid > 0)
            {
                wh = WarehouseDataAccess.GetWarehouse(App.LoggedInUser.whid);
            }

            if (wh != null && wh.whname != null)
            {
                HomePage.warehouseSubHeader.Text = wh.whname;
                HomePage.warehouseName.Text = wh.whname;
                string wordInitials = "";
                // Builds initials from the first letter of each word. For example, "North Main
                // Depot" gives "NMD". Empty pieces from repeated spaces are skipped by the length
                // check.
                foreach (var w in wh.whname.Split(' ').ToList())
                {
                    if (w.Length > 0)
                        wordInitials += w[0].ToString();
                }
                HomePage.warehouseInitials.Text = wordInitials;
            }
        }
        /// <summary>
        /// Refuses to sync without internet access, showing an alert only when a page was supplied.
        /// Otherwise it runs the full sync on the main thread and ends by refreshing the page.
        /// </summary>
        async void SyncSetting_Clicked(object sender, EventArgs e, ContentPage page = null)
        {
            // Due to a lot of waiting involved these must be done on the main thread
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                if (page != null)
                {
                    await page.DisplayAlert("No Connection", "Please sync when you have a network connection", "Ok");
                }
                return;
            }

            Device.BeginInvokeOnMainThread(async () =>
            {
                // The web service client is handed to SyncManager only when App.status is null;
                // otherwise null is passed.
                if (App.status == null)
                {
                    SyncManager.ProcessInventoryData(zenSoap);
                }
                else
                {
                    SyncManager.ProcessInventoryData(null);
                }

                // Local offline table data is saved before the databases are downloaded.
                await OfflineManager.SaveOfflineTableData(false);

                ZenDatabases zenDatabases = null;
                if (App.restfulSession != null)
                {
                    // The database list is fetched only when a REST session exists; otherwise
                    // DownloadDatabases receives null alongside the client.
                    zenDatabases = await RestManager.GetZenDatabases();
                }

                SyncManager.DownloadDatabases(zenDatabases, zenSoap);

                // The sync time is stamped in UTC after the download, and then saved together with
                // the rebuilt Lexicon by UpdateSettings.
                App.Settings.lastsync = DateTime.UtcNow;

                Lexicon.Build();

                DeviceSettingsDataAccess.UpdateSettings(App.Settings);

                RefreshCurrentPage(page);
            });
        }

        

        #region + SETTINGS +
        /// <summary>
        /// Toggles one-to-one scanning. The direction is chosen by comparing the item's current
        /// text with the disable label, then the byte flag is saved and the text swapped.
        /// </summary>
        void OneToOne_Clicked(object sender, EventArgs e, ContentPage page = null)
        {
            var sItem = (ToolbarItem)sender;

            ContentView contentView = new ContentView();


            AbsoluteLayout absoluteLayout = new AbsoluteLayout()
            {
                BackgroundColor = ZenColor.MenuBackground,
                Opacity = 0.9,
            };

            AbsoluteLayout.SetLayoutBounds(absoluteLayout, new Rectangle(50, 50, 100, 100));
            contentView.Content = absoluteLayout;

            if (sItem.Text == mDisableOneToOne)
            {
                App.Settings.enableonetoonescanning = Convert.ToByte(0);
                DeviceSettingsDataAccess.UpdateSettings(App.Settings);
                sItem.Text = mEnableOneToOne;
            }
            else
            {
                App.Settings.enableonetoonescanning = Convert.ToByte(1);
                DeviceSettingsDataAccess.UpdateSettings(App.Settings);
                sItem.Text = mDisableOneToOne;

                // making all the pages down below so that the focus could continue not matter what page
                // the user is on inside of the receive or pick section to scan items
                if (typeof(ReceivePOPage) == page.GetType())
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
						ReceivePOPage.itemSearchBar.SearchBar.Unfocus();
						await Task.Delay(150); //allow time for the thread to finish discarding the searchbar
						ReceivePOPage.itemSearchBar.SearchBar.Focus();
                    });
                }
                else if (typeof(ReceiveWithoutPOItemsPage) == page.GetType())
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
						ReceiveWithoutPOItemsPage.itemSearchBar.SearchBar.Unfocus();
						await Task.Delay(150); //allow time for the thread to finish discarding the searchbar
						ReceiveWithoutPOItemsPage.itemSearchBar.SearchBar.Focus();
                    });
                }
				else if (typeof(PickCOPage) == page.GetType())
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
						PickCOPage.orderSearchBar.SearchBar.Unfocus();
						await Task.Delay(150); //allow time for the thread to finish discarding the searchbar
						PickCOPage.orderSearchBar.SearchBar.Focus();
                    });
                }
                else if (typeof(PickTOPage) == page.GetType())
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
						PickTOPage.orderSearchBar.SearchBar.Unfocus();
						await Task.Delay(150); //allow time for the thread to finish discarding the searchbar
						PickTOPage.orderSearchBar.SearchBar.Focus();
                    });
                }
            }
        }

        /// <summary>
        /// The item shows the action the next tap will perform: the disable label while scanning is
        /// on, the enable label while it is off.
        /// </summary>
        ToolbarItem OneToOneItem(ContentPage page = null)
        {
            var oneToOne = new ToolbarItem();

            if (App.Settings.enableonetoonescanning == 1)
            {
                oneToOne.Text = mDisableOneToOne;
            }
            else
            {
                oneToOne.Text = mEnableOneToOne;
            }

            oneToOne.Order = ToolbarItemOrder.Secondary;

            oneToOne.Clicked += (sender, e) => OneToOne_Clicked(sender, e, page);

            return oneToOne;
        }

        /// <summary>
        /// Same text-driven toggle as OneToOne_Clicked, applied to the barcode application flag. It
        /// has no page refocusing.
        /// </summary>
        void BarcodeScanning_Clicked(object sender, EventArgs e)
        {
            var sItem = (ToolbarItem)sender;

            if (sItem.Text == mDisableBarcodeScanner)
            {
                App.Settings.enablebarcodeapplication = Convert.ToByte(0);
                DeviceSettingsDataAccess.UpdateSettings(App.Settings);
                sItem.Text = mEnableBarcodeScanner;
            }
            else
            {
                App.Settings.enablebarcodeapplication = Convert.ToByte(1);
                DeviceSettingsDataAccess.UpdateSettings(App.Settings);
                sItem.Text = mDisableBarcodeScanner;
            }
        }

        /// <summary>
        /// Builds the barcode toggle, whose text reflects the current flag in the same way as
        /// OneToOneItem.
        /// </summary>
        ToolbarItem BarcodeItem()
        {
            var barcodeScanning = new ToolbarItem();

            if (App.Settings.enablebarcodeapplication == 1)
            {
                barcodeScanning.Text = mDisableBarcodeScanner;
            }
            else
            {
                barcodeScanning.Text = mEnableBarcodeScanner;
            }

            barcodeScanning.Order = ToolbarItemOrder.Secondary;

            barcodeScanning.Clicked += BarcodeScanning_Clicked;

            return barcodeScanning;
        }

        /// <summary>
        /// Each call replaces the zenSoap field with a new client for App.WebServiceURL, and that
        /// is the client the sync handler later uses.
        /// </summary>
        ToolbarItem SyncItem(ContentPage page = null)
        {
            //Init zen soap
            zenSoap = new pelviria(App.WebServiceURL);
            zenSoap.Timeout = 50000;

            var syncSetting = new ToolbarItem();

            syncSetting.Text = mSyncDatabase;

            syncSetting.Order = ToolbarItemOrder.Secondary;

            // The page is captured so SyncSetting_Clicked can show its no-connection alert and
            // refresh it when the sync finishes.
            syncSetting.Clicked += (sender, e) => SyncSetting_Clicked(sender, e, page);


            return syncSetting;
        }
        #endregion
    }

}
