/*
 * Builds a settings page where the user toggles barcode scanning, one-to-one scanning and, for
 * pickers only, partial orders. Each toggle writes a byte flag to App.Settings and saves it
 * through DeviceSettingsDataAccess. The page also starts a database sync: StartSync resets the
 * status labels and hands the upload to SyncManager, and progress comes back as MessagingCenter
 * messages. Those messages are subscribed in OnAppearing and removed in OnDisappearing, and a
 * successful upload message starts Download. Warehouse_Clicked changes the user's warehouse, then
 * removes or rebuilds the page that opened this one. Leaving the page reloads the HomePage
 * counters.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.SimpleAudioPlayer;
using Xamarin.Essentials;
using Xamarin.Forms;
using Pelviria.Classes;
using Pelviria.Data;
using Pelviria.Droid.com.pelviria.app;
using Pelviria.Elements;
using Pelviria.Lang;
using Pelviria.Views;
using Pelviria.Views.Elements;
using static Pelviria.Data.WarehouseDataAccess;

namespace Pelviria
{
	public class AdminPage : ContentPage
    {
        private EnhancedButton SyncButton, changeWarehouseBtn;
        private Label Process, Ref, Core, Inv, All, VersionNumber;

        /// <summary>
        /// Client built in the constructor from App.WebServiceURL with a Timeout of 50000. It is
        /// passed to both the upload (ProcessInv) and the download (Download) steps of a sync.
        /// </summary>
        private pelviria zenSoap;
        private Label enableBarcodeLabel, enableOneToOneLabel, enablePartialOrdersLabel, enableDarkModeLabel;
        private Switch enableBarcode, enableOneToOne, enablePartialOrders, enableDarkMode;
        /// <summary>
        /// Localized strings are read once in the constructor through App.GetString; mError and mOk
        /// are later used by the alert shown when the reference download fails.
        /// </summary>
        private string mEnableBarcodeScanner, mAdmin, mOk, mError, mSettings, mEnableOneToOneScanning, mEnablePartialOrders, mEnableDarkMode, mThemeModeMessage, mDarkModeEnabled, mLightModeEnabled;

        /// <summary>
        /// page is the page that opened the settings, and it is captured for Warehouse_Clicked.
        /// With the default null, the type checks there throw inside its try block and are
        /// swallowed, so no page is removed or rebuilt.
        /// </summary>
        public AdminPage(ContentPage page = null)
        {
            mEnableBarcodeScanner = App.GetString("EnableBarcodeScanner");
            mEnableOneToOneScanning = App.GetString("EnableOneToOneScanning");
            mAdmin = App.GetString("Admin");
            mSettings = App.GetString("Settings");
            mOk = App.GetString("Ok");
            mError = App.GetString("Error");
            mEnablePartialOrders = App.GetString("EnablePartialOrders");
            mEnableDarkMode = App.GetString("EnableDarkMode");
            mThemeModeMessage = App.GetString("ThemeModeEnabledMessage");
            mDarkModeEnabled = App.GetString("DarkModeEnabledTitle");
            mLightModeEnabled = App.GetString("LightModeEnabledTitle");

            Title = mSettings;

            zenSoap = new pelviria(App.WebServiceURL);
            zenSoap.Timeout = 50000;

            // The constructor needs a logged-in user; the null-forgiving operator only silences
            // the compiler, so a null App.LoggedInUser throws here.
            int userId = App.LoggedInUser!.userid;
            string[] userRoles = UserDataAccess.GetUserRoles(userId);
            int numUserRoles = UserDataAccess.GetNumberOfUserRoles(userId);
            // Whether the user may switch warehouses is decided from both the role names and the
            // role count of the current user.
            bool canChangeWarehouse = UserRoleManager.CheckChangeWarehouse(numUserRoles, userRoles);

            changeWarehouseBtn = new EnhancedButton
            {
                Text = "Change Warehouse",
                BackgroundColor = ZenColor.SaveButtonBackground,
                TextColor = ZenColor.SaveButtonText,
            };
            changeWarehouseBtn.Clicked += (sender, e) => Warehouse_Clicked(page);
            changeWarehouseBtn.HorizontalOptions = LayoutOptions.Center;
            // The button is enabled and shown only when the role check passes and the runtime
            // platform string is exactly "iOS"; elsewhere it stays in the layout but is hidden and
            // disabled.
            changeWarehouseBtn.IsEnabled = (canChangeWarehouse && Device.RuntimePlatform.Equals("iOS"));
            changeWarehouseBtn.IsVisible = (canChangeWarehouse && Device.RuntimePlatform.Equals("iOS"));

            enablePartialOrdersLabel = new Label { Text = mEnablePartialOrders };
            enablePartialOrders = new Switch();

            SyncButton = new EnhancedButton
            {
                Text = "Synchronize Database",
                BackgroundColor = ZenColor.SaveButtonBackground,
                TextColor = ZenColor.SaveButtonText,
            };
            SyncButton.Clicked += StartSync;
            SyncButton.HorizontalOptions = LayoutOptions.Center;

            enableBarcodeLabel = new Label { Text = mEnableBarcodeScanner };
            var enableBarcode = new Switch();
            // The setting is stored as a byte, so Convert.ToBoolean maps any nonzero value to on
            // and 0 to off.
            enableBarcode.IsToggled = System.Convert.ToBoolean(App.Settings!.enablebarcodeapplication);
            enableBarcode.Toggled += (sender, e) =>
            {
                if (enableBarcode.IsToggled)
                {
                    // Each toggle writes 1 or 0 back into the shared App.Settings object, then
                    // saves the whole object, so other pages reading App.Settings see the change
                    // at once.
                    App.Settings.enablebarcodeapplication = Convert.ToByte(1);
                }
                else
                {
                    App.Settings.enablebarcodeapplication = Convert.ToByte(0);
                }

                DeviceSettingsDataAccess.UpdateSettings(App.Settings);
            };

            enableOneToOneLabel = new Label { Text = mEnableOneToOneScanning };
            enableOneToOne = new Switch();
            // Same byte-to-bool mapping and save-on-toggle pattern as the barcode switch, for the
            // one-to-one scanning flag.
            enableOneToOne.IsToggled = System.Convert.ToBoolean(App.Settings!.enableonetoonescanning);
            enableOneToOne.Toggled += (sender, e) =>
            {
                if (enableOneToOne.IsToggled)
                {
                    App.Settings.enableonetoonescanning = Convert.ToByte(1);
                }
                else
                {
                    App.Settings.enableonetoonescanning = Convert.ToByte(0);
                }

                DeviceSettingsDataAccess.UpdateSettings(App.Settings);
            };

            // The partial-orders switch is offered only to users with the picker role; for
            // everyone else it is hidden and no Toggled handler is attached.
            bool userHasPickingRole = UserRoleManager.CheckPickerRole();

            if (userHasPickingRole)
            {
                enablePartialOrdersLabel.IsVisible = true;
                enablePartialOrders.IsVisible = true;
                enablePartialOrders.IsToggled = System.Convert.ToBoolean(App.Settings!.enablepartialorders);
                // The handler is async, so the in-memory flag flips first, then offline table data
                // is saved, and only then is the settings row persisted.
                enablePartialOrders.Toggled += async (sender, e) =>
                {
                    if (enablePartialOrders.IsToggled)
                    {
                        App.Settings.enablepartialorders = Convert.ToByte(1);
                    }
                    else
                    {
                        App.Settings.enablepartialorders = Convert.ToByte(0);
                    }
                    
                    try
                    {
                        // An OfflineException is ignored and any other exception is reported. In
                        // both cases execution continues, so the new flag is still written by
                        // UpdateSettings below.
                        await OfflineManager.SaveOfflineTableData(true);
                    } 
                    catch (OfflineException)
                    {
                        
                    } 
                    catch (Exception ex)
                    {
                        App.ReportException(ex);
                    }

                    DeviceSettingsDataAccess.UpdateSettings(App.Settings);
                };
            } 
            else
            {
                enablePartialOrdersLabel.IsVisible = false;
                enablePartialOrders.IsVisible = false;
            }

            Process = new Label();
            Ref = new Label();
            Core = new Label();
            Inv = new Label();
            All = new Label();
            // Shows the app version prefixed with "v", for example "v" plus App.VersionNumber.
            VersionNumber = new Label { Text = "v" + App.VersionNumber };

            IPhoneManager.SetSafeZoneArea(this);
            // SetAppThemeColor takes the light value first and the dark value second, so the page
            // background follows the system theme without further code.
            this.SetAppThemeColor(BackgroundColorProperty, ZenColor.PageBackground, ZenColor.PageBackgroundDark);
            enableBarcodeLabel.SetAppThemeColor(Label.TextColorProperty, Color.Black, ZenColor.ListHeaderTextDark);
            enableOneToOneLabel.SetAppThemeColor(Label.TextColorProperty, Color.Black, ZenColor.ListHeaderTextDark);
            enablePartialOrdersLabel.SetAppThemeColor(Label.TextColorProperty, Color.Black, ZenColor.ListHeaderTextDark);
            VersionNumber.SetAppThemeColor(Label.TextColorProperty, Color.Black, ZenColor.ListHeaderTextDark);
            // Rows are stacked top to bottom: barcode, one-to-one, partial orders, the two
            // buttons, the version, and then the five sync status labels, which start empty.
            Content = new StackLayout
            {
                Padding = new Thickness(5, 5, 5, 5),
                VerticalOptions = LayoutOptions.StartAndExpand, // so it stays on top when keyboard appears.
                Children =
                {  new StackLayout
                      {
                          // For non-pickers the partial-orders row is replaced by an empty, hidden
                          // and disabled StackLayout, so the conditional expression still yields a
                          // child for that slot.
                          VerticalOptions = LayoutOptions.Start,
                          Orientation = StackOrientation.Horizontal,
                          Padding = new Thickness(5,5,5,5),
                          Children = { enableBarcode, enableBarcodeLabel } 
                      }
                    , new StackLayout
                      {
                          VerticalOptions = LayoutOptions.Start,
                          Orientation = StackOrientation.Horizontal,
                          Padding = new Thickness(5,5,5,5),
                          Children = { enableOneToOne, enableOneToOneLabel } 
                      } 
                    , userHasPickingRole ? new StackLayout 
                      {
                          VerticalOptions = LayoutOptions.Start,
                          Orientation = StackOrientation.Horizontal,
                          Padding = new Thickness(5,5,5,5),
                          Children = { enablePartialOrders, enablePartialOrdersLabel }, 

                      } 
                    : new StackLayout 
                      {
                          IsVisible = false,
                          IsEnabled = false
                      }
                    , SyncButton,
                    changeWarehouseBtn,
                    VersionNumber,
                    Process,
					Ref,
					Core,
					Inv,
					All
                }
            };

        }

        /// <summary>
        /// The handler is async void and does not wait for the sync. It only prepares the labels
        /// and starts the upload, and all later progress arrives through the messages subscribed in
        /// OnAppearing.
        /// </summary>
        async void StartSync(object sender, EventArgs e)
        {
            // Without internet access an alert is shown and the method returns before any label is
            // touched, so the previous sync status stays on screen.
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                await DisplayAlert("No Connection", "Please sync when you have a network connection", "Ok");
                return;
            }

            Process.Text = "Upload Waiting";
            Process.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);
            Ref.Text = "Reference Waiting";
            Ref.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);
            // Only the upload label stays visible. The reference, core, inventory and all labels
            // are hidden until the "processinventory1" message reveals them.
            Ref.IsVisible = false;
            Core.Text = "Core Waiting";
            Core.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);
            Core.IsVisible = false;
            Inv.Text = "Inventory Waiting";
            Inv.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);
            Inv.IsVisible = false;
            All.Text = "All Waiting";
            All.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);
            All.IsVisible = false;
            ProcessInv();
        }

        private void ProcessInv()
        {
            // The SOAP client is passed only when App.status is null; otherwise
            // ProcessInventoryData receives null.
            SyncManager.ProcessInventoryData(App.status == null ? zenSoap : null);
        }

        /// <summary>
        /// Runs the download stage after a successful upload. The REST database list is fetched
        /// only when a REST session exists, and otherwise dbs stays null and is passed to
        /// DownloadDatabases as null.
        /// </summary>
        private async void Download()
        {
            Rest.ZenDatabases dbs = null;
            if (App.restfulSession != null) //don't like it, but adding null for local service or to not call a actual null
            {
                dbs = await Rest.RestManager.GetZenDatabases();
            }

            // DownloadDatabases runs on a thread-pool thread through Task.Run. Offline table data
            // is saved only after it has finished.
            await Task.Run(() => SyncManager.DownloadDatabases(dbs, zenSoap));
            await OfflineManager.SaveOfflineTableData(false);
            
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // The width is 200 in landscape and 175 otherwise; for example, an allocation of 800
            // by 400 gives 200, and 400 by 800 gives 175.
            SyncButton.WidthRequest = (width > height ? 200 : 175);
        }

        /// <summary>
        /// Shows the warehouse names in an action sheet and applies the chosen one by matching its
        /// name. Afterwards it fixes up the calling page and refreshes the current page.
        /// </summary>
        private async void Warehouse_Clicked(ContentPage page)
        {
            List<Warehouse> warehouses = GetWarehouses();
            int i = 0;
            // whs is filled in the same order as warehouses, so index i of the names matches index
            // i of the list.
            string[] whs = new string[warehouses.Count];
            foreach (Warehouse wh in warehouses)
            {
                whs[i++] = wh.whname;
            }
            // DisplayActionSheet returns the tapped text, which is a warehouse name, "cancel", or
            // null when the sheet is dismissed. In the last two cases no warehouse matches below.
            var result = await DisplayActionSheet("Select Warehouse", "cancel", null, whs);
            // The old warehouse id is kept so the pick and receive pages further down are removed
            // only when the id really changed.
            int oldWhid = App.LoggedInUser!.whid;
            // The loop does not stop at the first match. If two warehouses share a name, each one
            // is applied in turn and the last one wins.
            foreach (Warehouse wh in warehouses)
            {

                if (result == wh.whname)
                {
                    try
                    {
                        // The server is updated first and the local user second. Offline, only the
                        // local id changes, and on any other error the id is left as it was and an
                        // alert is shown.
                        await Rest.RestManager.ChangeWarehouse(App.LoggedInUser!.userid, wh.whid);
                        App.LoggedInUser.whid = wh.whid;
                    } 
                    catch (OfflineException)
                    {
                        App.LoggedInUser.whid = wh.whid;
                    }
                    catch (Exception ex)
                    {
                        App.ReportException(ex);
                        await new ZenAlert("", "Could not change warehouse", "OK", "", true).DisplayZenAlert();
                    }
                    
                    // setWarehouse runs for every matching name, whether or not the change above
                    // succeeded.
                    setWarehouse();
                }
            }

            try
            {
                //If the current content page is an instance of the PO, CO, or TransferOrder Pages
                //remove that page.
                if (page.GetType() == typeof(PickCOPage) ||
                    page.GetType() == typeof(PickTOPage) ||
                    page.GetType() == typeof(ReceivePOPage))
                {
                    // Pick and receive-by-PO pages are tied to the old warehouse, so they are
                    // popped from the navigation stack only when the id differs from oldWhid.
                    if (App.LoggedInUser.whid != oldWhid)
                        page.Navigation.RemovePage(page);
                }
                //If the current content page is an instance of the ReceiveWithoutPO Pages, we need to re-sort the sub pages after a whid has been selected.
                if (page.GetType() == typeof(ReceiveWithoutPOPage) ||
                    page.GetType() == typeof(ReceiveWithoutPOItemsPage) ||
                    page.GetType() == typeof(ReceiveWithoutPOGeneralPage) ||
                    page.GetType() == typeof(ReceiveWithoutPOConfirmPage))
                {
                    {
                        // Get the calling page instance of the ReceiveWithoutPO page.
                        var TempPage = (ReceiveWithoutPOPage)page.Parent!;

                        //Remove all pages from the calling page that we want updated.
                        TempPage.RemovePages();

                        // Remove the current children from the calling page so we can reset them.
                        TempPage.Children.RemoveAt(0);
                        // The tab title combines the localized "Receive" text with the "WithoutPO"
                        // format string, filled with the purchase-order concept from the Lexicon.
                        var ReceiveValue = $"{App.GetString("Receive")} {string.Format(App.GetString("WithoutPO"), Lexicon.GetConcept("PURCHASEORDER", true, true))}";
                        // Reset the first tab child of the Receive without PO page with the updated warehouse data.
                        TempPage.Children.Add(new ReceiveWithoutPOGeneralPage { Title = ReceiveValue, BackgroundColor = Color.White, Padding = new Thickness(5, 5, 5, 5) });
                        // Both flags are cleared after the first tab is rebuilt. This branch runs
                        // even when the user cancelled, and a parent that is not a
                        // ReceiveWithoutPOPage makes the cast throw into the empty catch.
                        TempPage.ChildrenAdded = false;
                        TempPage.ChildrenRemoved = false;
                    }
                }
            } 
            catch (Exception)
            {

            }
            // Runs after every selection, including a cancelled one and after any exception
            // swallowed above.
            GenericPageRefresh.RefreshPage();
        }

        /// <summary>
        /// Subscriptions are added on every appearance and removed on every disappearance, so
        /// handlers never stack up across visits.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Messages ending in 1 report success and messages ending in 0 report failure with an
            // error string. A successful upload is the only trigger for Download, so a failed
            // upload never starts the download stage.
            MessagingCenter.Subscribe<SyncMessager>(this, "processinventory1",
                                                    sender =>
                                                    {
                                                        // Download is started from whatever thread sent the
                                                        // message; only the label updates below are moved to
                                                        // the main thread.
                                                        Download();
                                                        Device.BeginInvokeOnMainThread(() =>
                                                        {
                                                            Process.Text = "Upload Done";
                                                            Ref.IsVisible = true;
                                                            Core.IsVisible = true;
                                                            Inv.IsVisible = true;
                                                            All.IsVisible = true;
                                                        });
                                                    });
            MessagingCenter.Subscribe<SyncMessager>(this, "downloadreference1",
                                                    sender =>
                                                    {
                                                        Device.BeginInvokeOnMainThread(() =>
                                                        {
                                                            Ref.Text = "Reference Done";
                                                        });
                                                    });
            MessagingCenter.Subscribe<SyncMessager>(this, "downloadcore1",
                                                    sender =>
                                                    {
                                                        Device.BeginInvokeOnMainThread(() =>
                                                        {
                                                            Core.Text = "Core Done";
                                                        });
                                                    });
            MessagingCenter.Subscribe<SyncMessager>(this, "downloadinventory1",
                                                    sender =>
                                                    {
                                                        Device.BeginInvokeOnMainThread(() =>
                                                        {
                                                            Inv.Text = "Inventory Done";
                                                        });
                                                    });
            MessagingCenter.Subscribe<SyncMessager>(this, "downloaddatabases1",
                                                    sender =>
                                                    {
                                                        // The last-sync time is stored in UTC, the Lexicon
                                                        // is rebuilt from the new data, and the settings are
                                                        // saved before the label changes. If the page has
                                                        // disappeared before this message arrives, none of
                                                        // this happens.
                                                        App.Settings.lastsync = DateTime.UtcNow;
                                                        Lexicon.Build();
                                                        DeviceSettingsDataAccess.UpdateSettings(App.Settings);
                                                        Device.BeginInvokeOnMainThread(() =>
                                                        {
                                                            All.Text = "All Done";
                                                        });
                                                    });

            // Failure handlers receive the error text, but only the reference failure shows it to
            // the user; the other failures only change their label.
            MessagingCenter.Subscribe<SyncMessager, string>(this, "processinventory0",
                                                            (sender, error) =>
                                                            {
                                                                Device.BeginInvokeOnMainThread(() =>
                                                                {
                                                                    Process.Text = "Upload Failed";
                                                                });
                                                            });
            MessagingCenter.Subscribe<SyncMessager, string>(this, "downloadreference0",
                                                            (sender, error) =>
                                                            {
                                                                Device.BeginInvokeOnMainThread(async () =>
                                                                {
                                                                    Ref.Text = "Reference Failed";
                                                                    // The alert is awaited inside the main-thread
                                                                    // callback, so the label reads "Reference Failed"
                                                                    // before the dialog appears.
                                                                    await new ZenAlert(mError, error, mOk, "", true).DisplayZenAlert();
                                                                });
                                                            });
            MessagingCenter.Subscribe<SyncMessager, string>(this, "downloadcore0",
                                                            (sender, error) =>
                                                            {
                                                                Device.BeginInvokeOnMainThread(() =>
                                                                {
                                                                    Core.Text = "Core Failed";
                                                                });
                                                            });
            MessagingCenter.Subscribe<SyncMessager, string>(this, "downloadinventory0",
                                                            (sender, error) =>
                                                            {
                                                                Device.BeginInvokeOnMainThread(() =>
                                                                {
                                                                    Inv.Text = "Inventory Failed";
                                                                });
                                                            });
            MessagingCenter.Subscribe<SyncMessager, string>(this, "downloaddatabases0",
                                                            (sender, error) =>
                                                            {
                                                                Device.BeginInvokeOnMainThread(() =>
                                                                {
                                                                    All.Text = "All Failed";
                                                                });
                                                            });
        }

        /// <summary>
        /// All ten subscriptions are removed first, so sync messages arriving after the user leaves
        /// update no labels and no settings.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            MessagingCenter.Unsubscribe<SyncMessager>(this, "processinventory1");
            MessagingCenter.Unsubscribe<SyncMessager>(this, "downloadreference1");
            MessagingCenter.Unsubscribe<SyncMessager>(this, "downloadcore1");
            MessagingCenter.Unsubscribe<SyncMessager>(this, "downloadinventory1");
            MessagingCenter.Unsubscribe<SyncMessager>(this, "downloaddatabases1");

            MessagingCenter.Unsubscribe<SyncMessager, string>(this, "processinventory0");
            MessagingCenter.Unsubscribe<SyncMessager, string>(this, "downloadreference0");
            MessagingCenter.Unsubscribe<SyncMessager, string>(this, "downloadcore0");
            MessagingCenter.Unsubscribe<SyncMessager, string>(this, "downloadinventory0");
            MessagingCenter.Unsubscribe<SyncMessager, string>(this, "downloaddatabases0");
            // The deliveries counter on HomePage is refreshed only while a user is still logged
            // in.
            if (App.LoggedInUser != null)
            {
                int whid = App.LoggedInUser.whid;
                HomePage.deliveriesValue.Text = PurchaseOrderDataAccess.GetReceivableCounts();
            }
            // The task is handed to ReLoadLabel without being awaited here, so the cycle-count
            // label fills in when the request completes.
            Task<int> CycleCountsCount = Rest.RestManager.GetCycleCountsCountAsync();
            HomePage.cycleCountLabel.ReLoadLabel(CycleCountsCount);
			// The REST orders request is started in every case, with status "open" when partial
			// orders are on and "pick" otherwise. With partial orders on, though, the label shows
			// the local allocated-order count instead.
			Task<int> ordersReady = Rest.RestManager.GetOrdersCountAsync(App.Settings.enablepartialorders == 1 ? "open" : "pick");
            HomePage.ordersReadyLabel.ReLoadLabel(App.Settings.enablepartialorders == 1 ? PartialOrderManagement.GetNumberOfAllocatedOrders() : ordersReady);
        }
    }
}
