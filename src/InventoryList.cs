/*
 * Shows a paged list of inventory items and, when one is picked, a modal popup listing that item's
 * stock split by location. Paging, loading and the list itself live in InventoryDataListLoadable;
 * the Prev/Next buttons only reset its PressedOnce flag and ask it for the adjacent page. Picking
 * an item fetches its location split (from REST, or from the offline store when the call throws
 * OfflineException) and turns each entry into a StockAdjustItem row. Users who hold the adjustment
 * role can open StockAdjustPage from a row, or from a new "unexpected" row at the warehouse's
 * default location. The itemTapped flag blocks a second selection until the popup is closed or the
 * page appears again.
 */
using System;
using System.Collections.Generic;
using Pelviria.Rest;
using Pelviria.Views;
using Xamarin.Forms;
using Pelviria.Classes;
using Pelviria.Elements;
using Pelviria.Views.Elements;
using Pelviria.Views.Elements.DataLists.Cells;
using Pelviria.Data;
using System.Net.Http;
using System.Threading.Tasks;
using Plugin.SimpleAudioPlayer;
using Xamarin.Essentials;
using XLabs.Forms.Controls;
using ItemMaster = Pelviria.Data.ItemMaster;

namespace Pelviria
{
    public class InventoryList : ContentPage
    {
        /// <summary>
        /// Localized texts, each filled once by InitLexicon, which the constructor calls before
        /// anything reads them.
        /// </summary>
        string mInventory;
        string mCancel;
        string mFailedToScan;
        string mOk;
        string mExpires;
        string mLotNo;
        string mSerialNo;
        string mQTY;
        string mStockAdjustmentError;
        string mLocationInActiveCycleCount;

        /// <summary>
        /// Texts for the prompt shown when the page is opened without internet access.
        /// </summary>
        private string offlineToRootTitle;
        private string offlineToRootMessage;
        private string offlineToRootAccept;

        /// <summary>
        /// Static, so each new page replaces the instance that the static Prev/Next buttons and
        /// other code reach.
        /// </summary>
        public static InventoryDataListLoadable InventoryListView;
        
        PopupLayout Popup;

        /// <summary>
        /// Rows of the location popup. ShowLocationDialog appends to it and only OnAppearing clears
        /// it.
        /// </summary>
        public List<StockAdjustItem> stockAdjList { get; private set; } = new List<StockAdjustItem>();

        DialogButton CancelBtn;
        
        protected Task<List<InventoryItemLocation>> _AsyncAction;

        public InventoryLocationDataListLoadable locationList;
        /// <summary>
        /// Both buttons start disabled and hidden.
        /// </summary>
        public static Button loadMoreItems, loadPrevious;
        private InvListElementsIndex currentElements;
        /// <summary>
        /// Set on the first accepted selection. Reset by CloseLocationDialog and OnAppearing, so
        /// only one location popup is opened at a time.
        /// </summary>
        private bool itemTapped;

        private ActivityIndicator Spinner;
        private PopupElement popupPage;
        private ListView stockList;

        public InventoryList()
        {
            Title = App.GetString("Inventory");

            IPhoneManager.SetSafeZoneArea(this);
            this.SetAppThemeColor(BackgroundColorProperty, ZenColor.PageBackground, ZenColor.PageBackgroundDark);
            
            BindingContext = this;
            Spinner = new ActivityIndicator() { IsRunning = false, IsVisible = false };
            Spinner.Color = App.QuaralixMode ? ZenColor.QuaralixBlue : ZenColor.SaveButtonBackground;

            // Must run before the connectivity check, which needs the offline texts.
            InitLexicon();
            // Make sure that if we are not connected, rebound to home.
            // This is because this page is not designed to be accessed offline.
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                // The constructor keeps building the page after this call.
                GenericPageRefresh.NavigateToHomePageFromCurrentPage(this, offlineToRootTitle, offlineToRootMessage, offlineToRootAccept);
            }
            
            var toolbar = new SettingsToolBarMenu();
            toolbar.AddSettingsToolBar(this);

            currentElements = new InvListElementsIndex();
            InventoryListView = new InventoryDataListLoadable(this, currentElements);
            
            // Setting SelectedItem to null raises this event again with no item. The itemTapped
            // check sends that call, and any tap made while a popup is being opened, to the else
            // branch.
            InventoryListView.Table.ItemSelected += async (sender, e) =>
            {
                if (!itemTapped)
                {
                    itemTapped = true;
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        Spinner.IsVisible = true;
                        Spinner.IsRunning = true;
                        if (InventoryListView.Table.SelectedItem != null)
                        {
                            // The item is read from the event args before the selection is cleared
                            // on the next line.
                            InventoryItem imaster = e.SelectedItem as InventoryItem;
                            // Clearing the selection lets the same row be picked again later.
                            InventoryListView.Table.SelectedItem = null;
                            ShowLocationDialog(imaster);
                        }
                    });
                }
                else
                {
                    // Dropping the selection here keeps a row from staying highlighted while the
                    // first tap is still being handled.
                    InventoryListView.Table.SelectedItem = null;
                }
            };

            loadMoreItems = new Button
            {
                IsEnabled = false,
                IsVisible = false,
                Text = "Next 50",
                TextColor = ZenColor.ButtonText,
                BackgroundColor = App.QuaralixMode ? ZenColor.QuaralixBlue : ZenColor.ZenBlueGray,
                WidthRequest = 120,
                CornerRadius = 5
            };

            loadPrevious = new Button
            {
                IsEnabled = false,
                IsVisible = false,
                Text = "Prev 50",
                TextColor = Color.White,
                BackgroundColor = App.QuaralixMode ? ZenColor.ZenCharcoalGray : ZenColor.SaveButtonBackground,
                WidthRequest = 120,
                CornerRadius = 5
            };

            loadMoreItems.Clicked += (sender, e) =>
            {
                // PressedOnce is reset before each page request, and again in OnDisappearing.
                InventoryDataListLoadable.PressedOnce = false;
                InventoryListView.ExecuteNext();
            };

            loadPrevious.Clicked += (sender, e) =>
            {
                InventoryDataListLoadable.PressedOnce = false;
                InventoryListView.ExecutePrev();
            };

            // The popup wraps the same grid that becomes the page's Content.
            Popup = new PopupLayout(true);

            // The list and the spinner share the grid's single cell, so the spinner is drawn
            // centered over the list.
            var background = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = {
                                new StackLayout
                                {
                                    HorizontalOptions = LayoutOptions.FillAndExpand,
                                    VerticalOptions = LayoutOptions.FillAndExpand,
                                    Padding = new Thickness(20, 10, 20, 20),

                                    Children = { InventoryListView, 
                                        new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.Center, Padding = new Thickness(20, 10, 20, 20), Children = { loadPrevious, loadMoreItems }}}
                                },

                            new StackLayout
                                {
                                    HorizontalOptions = LayoutOptions.Center,
                                    VerticalOptions = LayoutOptions.Center,
                                    Children = { Spinner }
                                }
                            }
                             };

            Popup.Content = background;

            Content = background;

            // Queued on the main thread, so the first load starts only after the constructor has
            // returned.
            Device.BeginInvokeOnMainThread(() => InventoryListView.LoadDataList());

            // One Close button is reused by every location popup. ShowLocationDialog adds it to
            // each popup's layout and resets its alignment.
            CancelBtn = new DialogButton("Close");
            CancelBtn.BackgroundColor = ZenColor.ZenCharcoalGray;
            CancelBtn.TextColor = Color.White;
            CancelBtn.VerticalOptions = LayoutOptions.End;
            CancelBtn.Clicked += async (sender, e) =>
            {
                // Waits briefly before closing the popup.
                await Task.Delay(100);
                CloseLocationDialog();
            };
        }

        private void InitLexicon()
        {
            mInventory = App.GetString("Inventory");
            mCancel = App.GetString("Cancel");
            mFailedToScan = App.GetString("FailedToScan");
            mOk = App.GetString("Ok");
            mLotNo = App.GetString("LotNoWithColonAndTrailingSpace");
            mExpires = App.GetString("ExpiresWithColonAndTrailingSpace");
            mSerialNo = App.GetString("SerialNoWithColonAndTrailingSpace");
            mQTY = App.GetString("QTY") + ": ";
            mStockAdjustmentError = App.GetString("StockAdjustmentError");
            // Fills the lexicon template with two values: the LOCATION concept and the lowercased
            // CYCLECOUNT concept.
            mLocationInActiveCycleCount = string.Format(App.GetString("LocationInActiveCycleCount"), Lang.Lexicon.GetConcept("LOCATION"), Lang.Lexicon.GetConcept("CYCLECOUNT").ToLower());
            offlineToRootTitle = App.GetString("OfflineCurrentPageToRootHeader");
            offlineToRootMessage = App.GetString("OfflineCurrentPageToRootBody");
            offlineToRootAccept = App.GetString("Ok");
        }

        /// <summary>
        /// Fetches the item's location split, builds one row per entry, and pushes the popup on the
        /// main thread. If the fetch fails with anything other than OfflineException, the error is
        /// reported and the popup opens with no fetched rows.
        /// </summary>
        private async void ShowLocationDialog(InventoryItem imaster)
        {
            List<InventoryStockAdjustItem> splitLocations = new List<InventoryStockAdjustItem>();
            try
            {
                splitLocations = await RestManager.GetItemLocationsSplitAsync(imaster.IMasterId);
            }
            catch (OfflineException)
            {
                splitLocations = OfflineManager.GetSplitInventoryStockAdjustItems(imaster.IMasterId);
            }
            catch (Exception e)
            {
                App.ReportException(e);
            }
            
            DataTemplate t = new DataTemplate(typeof(StockAdjustListCell));
            // Perishable, serial and lot flags come from the locally stored item master, not from
            // the fetched entries.
            ItemMaster itemMaster = ItemMasterDataAccess.GetItemMasterById(imaster.IMasterId);

            foreach (InventoryStockAdjustItem item in splitLocations)
            {
                // The default one-element array keeps date[0] valid when the item is not
                // perishable.
                string[] date = { "" };
                if (itemMaster.perishable != 0)
                {
                    // Keeps only the text before the first space. For example, an expiry text of
                    // "d t" gives "d", which is shown as "EXP. d".
                    date = item.ExpiryDate.ToString().Split(' ');
                }

                // BasicItem is true only when the row has no lot and no serial and is either
                // non-perishable or dated "0000-00-00". GridNeedsEditing is true when any one of
                // serialized, perishable or tracklot is nonzero.
                this.stockAdjList.Add(new StockAdjustItem()
                {
                    ItemId = itemMaster.imasterid,
                    Sku = itemMaster.imastersku,
                    Expected = mQTY + item.Expected.ToString(),
                    Location = item.Location,
                    InvId = Convert.ToInt32(item.LocationId),
                    OfflineInvItemId = item.OfflineInvItemId,
                    LotNo = string.IsNullOrEmpty(item.LotNumber) ? "" : "Lot # " + item.LotNumber,
                    Date = itemMaster.perishable == 0 ? "" : "EXP. " + date[0],
                    ExactDate = item.ExpiryDate,
                    Damaged = 0,
                    Found = 0,
                    Description = itemMaster.imasterdesc,
                    ItemImageSource = string.Format("{0}/customer/{1}/images/items/{2}", App.Settings.webserviceurl, App.Settings.lastcompanyid, itemMaster.imasterimage),
                    SerialNo = string.IsNullOrEmpty(item.SerialNo) ? "" : mSerialNo + item.SerialNo,
                    BasicItem = string.IsNullOrEmpty(item.LotNumber) && (itemMaster.perishable == 0 || date[0] == "0000-00-00") && string.IsNullOrEmpty(item.SerialNo) ? true : false,
                    GridNeedsEditing = itemMaster.serialized == 0 && itemMaster.perishable == 0 && itemMaster.tracklot == 0 ? false : true,
                    Serialized = item.Serialized,
                    TrackLot = itemMaster.tracklot != 0,
                    Perishable = itemMaster.perishable != 0,
                    ClientId = item.ClientId,
                    ClientName = item.ClientName,
                    Parent = imaster,
                    ItemInStock = true
                });
            }

            // Children is set to the page's own list, so later changes to stockAdjList are the
            // rows the popup list binds to.
            imaster.Children = stockAdjList;

            // Rows are recycled and have a fixed height of 150.
            stockList = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                BindingContext = imaster,
                ItemTemplate = t,
                RowHeight = 150,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            stockList.SetBinding(ListView.ItemsSourceProperty, "Children", BindingMode.Default, null, null);
            stockList.SetAppThemeColor(BackgroundColorProperty, ZenColor.ListCellBackgroundEven, ZenColor.ListCellBackgroundEvenDark);
            stockList.SetAppThemeColor(ListView.SeparatorColorProperty, ZenColor.ListSeperator, ZenColor.ListSeperatorDark);

            // The handler reads stockList.SelectedItem, not the tapped item from the event args.
            stockList.ItemTapped += StockList_ItemSelected;

            // The popup layout is built and pushed on the main thread, after the rows are ready.
            Device.BeginInvokeOnMainThread(() =>
            {
                StackLayout stockAdjContent = new StackLayout();

                stockAdjContent.Children.Add(stockList);

                CancelBtn.HorizontalOptions = LayoutOptions.Center;
                CancelBtn.TextColor = Color.White;

                Grid nGrid = new Grid();
                // The Close column is 0.5 star and the second column defaults to 1 star, so in a
                // width of 300 they get 100 and 200.
                nGrid.ColumnDefinitions = new ColumnDefinitionCollection()
                {
                    new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) },
                    new ColumnDefinition()
                };

                nGrid.RowDefinitions = new RowDefinitionCollection()
                {
                    new RowDefinition { Height = new GridLength(45, GridUnitType.Absolute) }
                };

                EnhancedButton unexpectedBtn = new EnhancedButton
                {
                    BackgroundColor = ZenColor.SaveButtonBackground,
                    Text = "Add Unexpected Item",
                };

                unexpectedBtn.SetAppThemeColor(Button.TextColorProperty, Color.Black, Color.White);

                unexpectedBtn.Pressed += (sender, e) =>
                {
                    UnexpectedBtn_Pressed(imaster);
                };

                nGrid.Children.Add(CancelBtn, 0, 0);
                nGrid.Children.Add(unexpectedBtn, 1, 0);
                

                // Users with the adjustment role get Close plus Add Unexpected Item. All other
                // users get only Close.
                string[] roleList = UserDataAccess.GetUserRoles(App.LoggedInUser.userid);
                if (UserRoleManager.CheckAuthorizeAdjustmentsRole(UserDataAccess.GetNumberOfUserRoles(App.LoggedInUser.userid), roleList))
                    stockAdjContent.Children.Add(nGrid);
                else
                    stockAdjContent.Children.Add(CancelBtn);

                Spinner.IsRunning = false;
                Spinner.IsVisible = false;
                // The spinner started on selection is stopped just before the popup is pushed as a
                // modal page.
                popupPage = new PopupElement(null, stockAdjContent, true, false);
                Navigation.PushModalAsync(popupPage);
            });
        }

        /// <summary>
        /// Builds a new row with no expected quantity, lot, serial or date (ExactDate is
        /// DateTime.MinValue) at the default location of the logged-in user's warehouse. The row is
        /// opened in StockAdjustPage with true, where existing rows pass false.
        /// </summary>
        private void UnexpectedBtn_Pressed(InventoryItem imaster)
        {
            ItemMaster itemMaster = ItemMasterDataAccess.GetItemMasterById(imaster.IMasterId);
            InvLocation defaultLocation = LocationDataAccess.GetDefaultLocation(App.LoggedInUser.whid);

            StockAdjustItem unexpectedItemLine = new StockAdjustItem()
            {
                ItemId = itemMaster.imasterid,
                Sku = itemMaster.imastersku,
                Expected = "",
                Location = defaultLocation.ilname,
                InvId = defaultLocation.ilid,
                LotNo = "",
                Date = "",
                ExactDate = DateTime.MinValue,
                Damaged = 0,
                Found = 0,
                Description = itemMaster.imasterdesc,
                ItemImageSource = string.Format("{0}/customer/{1}/images/items/{2}", App.Settings.webserviceurl, App.Settings.lastcompanyid, itemMaster.imasterimage),
                SerialNo = "",
                BasicItem = itemMaster.serialized == 0 && itemMaster.perishable == 0 && itemMaster.tracklot == 0 ? true : false,
                GridNeedsEditing = itemMaster.serialized == 0 && itemMaster.perishable == 0 && itemMaster.tracklot == 0 ? false : true,
                Serialized = itemMaster.serialized != 0,
                Perishable = itemMaster.perishable != 0,
                TrackLot = itemMaster.tracklot != 0,
                ClientId = itemMaster.clientid.ToString(),
                ClientName = "",
                Parent = imaster,
                ItemInStock = true
            };

            Navigation.PushModalAsync(new StockAdjustPage(unexpectedItemLine, true));
        }

        /// <summary>
        /// Runs the same role check as the popup's buttons, so taps from users without the
        /// adjustment role do nothing.
        /// </summary>
        private async void StockList_ItemSelected(object sender, ItemTappedEventArgs e)
        {
            StockAdjustItem item = ((StockAdjustItem)stockList.SelectedItem);
            string[] roleList = UserDataAccess.GetUserRoles(App.LoggedInUser.userid);
            if (!UserRoleManager.CheckAuthorizeAdjustmentsRole(UserDataAccess.GetNumberOfUserRoles(App.LoggedInUser.userid), roleList))
            {
                return;
            }
            await Navigation.PushModalAsync(new StockAdjustPage(item, false));
        }

        /// <summary>
        /// Only calls the base implementation.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
        }

        /// <summary>
        /// Resets the selection guard and the popup rows each time the page appears, then listens
        /// for "DisplayAlert" from InventoryDataListLoadable.
        /// </summary>
        protected override void OnAppearing()
        {
            itemTapped = false;

            stockAdjList.Clear();

            MessagingCenter.Subscribe<InventoryDataListLoadable>(this, "DisplayAlert", (sender) =>
            {
                Device.BeginInvokeOnMainThread(async () => 
                {
                    // Whenever that message arrives, the failed-to-scan alert is shown on the main
                    // thread.
                    ZenAlert alert = new ZenAlert("", mFailedToScan, mOk, "", true);
                    await alert.DisplayZenAlert();
                });
            });
        }
        
        /// <summary>
        /// Also called by the Close button. Dismisses both the popup layout and popupPage, so
        /// popupPage must already have been set by ShowLocationDialog.
        /// </summary>
        private void CloseLocationDialog()
        {
            // Cleared first, so the next row selection is accepted.
            itemTapped = false;
            
            Device.BeginInvokeOnMainThread(() =>
            {
                Popup.DismissPopup();
                popupPage.ClosePopupElement();
            });
            
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Matches the subscription made in OnAppearing, so the page gets the alert only while
            // it is showing.
            InventoryDataListLoadable.PressedOnce = false;
            MessagingCenter.Unsubscribe<InventoryDataListLoadable>(this, "DisplayAlert");
        }
    }
}
