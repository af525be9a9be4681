/*
 * Drives picking of one transfer order: the user claims it, finds allocated lines by typing,
 * barcode scan or a dropdown of item masters, records picked quantities and serial numbers in
 * memory, then submits them to the server or the offline store. The constructor builds the layout
 * and loads the allocation list on a background task. Text and selection events go through
 * CheckItemsPicked and ExecutePickingBy* to the first allocation that still needs stock.
 * SearchUnfocusTask then hooks ShowPickItemDialog or PickOneToOne to the table's ItemSelected, and
 * RemoveSearchUnfocusEvent unhooks them. Picks pile up in PickedItems until ConfirmPickItems sends
 * them, and picking requires a claim held by the logged-in user.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using ZXing.Mobile;
using System.Reflection;
using System.Threading.Tasks;
using System.Linq;
using Plugin.SimpleAudioPlayer;
using XLabs.Forms.Controls;
using Xamarin.Essentials;
using Pelviria.Classes;
using Pelviria.Data;
using Pelviria.Lang;
using Pelviria.Rest;
using Pelviria.Elements;
using Pelviria.Views;
using Pelviria.Views.Elements;
using Pelviria.Views.Elements.DataLists.Cells;
using ItemMaster = Pelviria.Data.ItemMaster;

namespace Pelviria
{

    public class PickTOPage : ContentPage
    {
        #region Variable's
        /// <summary>
        /// Rewritten on every size allocation to either landscape or portrait. It is also used as
        /// the MessagingCenter message name, and OnAppearing reads it to decide whether the search
        /// bar width must be reapplied.
        /// </summary>
        public static string ScreenMode = "PickItemListPortrait";

        /// <summary>
        /// Static, so each new page replaces the list seen by every instance. Its Table's
        /// SelectedItem is the hand-off point between the search code and the pick handlers.
        /// </summary>
        public static PickTransferItemDataListLoadable TransferOrderItemList;
        /// <summary>
        /// Localized strings. They are all filled by InitLexicon, which the constructor calls
        /// before any of them is read.
        /// </summary>
        string mTitle, mTitle2, mRemoveClaim, mClaim, mSearchBy, mCancel, mConfirmPick, mPickAll, mPick, mAlreadyClaimed, mAlreadyClaimedMessage, mOk, mClaimFailed,mUnClaimFailed,
            mPickClaimError, mFullyPicked, mExpiryDate, mScanSerial, mOverScanned, mUnderScanned, mPickError, mError, mConnectionError, mFailedToScan, mCameraOptional,mPermissionDenied,
            mSearchFailed, mSearchComplete, mItemNotInList, mItemFound,mOrderNotFullyAllocated, mTransferOrderNumberHeader, offlineToRootTitle, offlineToRootMessage, offlineToRootAccept;

        /// <summary>
        /// Gates both pick handlers and the Confirm button. Only the main-thread parts of
        /// ClaimOrder and UnClaimOrder change it after construction.
        /// </summary>
        private bool _Claimed;
        private int _TransferOrderId;

        SaveDialogButton ClaimBtn, ConfirmPickBtn;
        CancelDialogButton CancelBtn;
        PopupCancelButton CancelPickBtn;
        EnhancedButton PickAllBtn, PickBtn;

        PopupLayout Popup;

        /// <summary>
        /// Key is (TransferOrderItemId, Location.Id, LotNumber, ExpirationDate), so one order line
        /// picked from two lots or locations gets two entries. Quantity grows with each pick, and
        /// ConfirmPickItems sends all values at once.
        /// </summary>
        Dictionary<Tuple<int, int, string, DateTime?>, TransferOrderItemPick> PickedItems;
        /// <summary>
        /// Serials chosen in the serial popup for the line currently in the dialog. The popup's
        /// close handler replaces it, and SavePickItem empties it after each successful save.
        /// </summary>
        ObservableList<SerialViewModelContainer> PickSerials;

        Image Barcode;

        public static ComboBox<ComboBoxListData> orderSearchBar;
        List<ItemMaster> comboBoxItemMasterData;
        List<ComboBoxListData> comboData;
        /// <summary>
        /// searchWidthSet makes the first appearance shrink the search bar by 100 once.
        /// searchWidthReset asks OnSizeAllocated to shrink it again after a landscape appearance.
        /// </summary>
        bool searchWidthSet, searchWidthReset;

        /// <summary>
        /// The order passed to the constructor, kept statically. Claim results set PickClaimerId on
        /// it and confirmed picks add to its PickedCount.
        /// </summary>
        static Order RestOrder;
        /// <summary>
        /// Set by a successful camera scan so SearchUnfocusTask opens the quantity dialog even when
        /// one-to-one scanning is on. ClosePickItemDialog resets it.
        /// </summary>
        bool cameraUsed = false;

        /// <summary>
        /// Blocks a second serial popup while one is open. The popup's close button, the popup
        /// status message and OnAppearing each clear it.
        /// </summary>
        bool serialScanBtnPressed = false;

        // Permission access check
        PermissionStatus camAccess;

        PopupElement toPopup, serialPopup;
        /// <summary>
        /// Created by ShowPickItemDialog and read by SavePickItem, so a save only works after a
        /// dialog has been built.
        /// </summary>
        ItemPicker pickerView;

        /// <summary>
        /// Requests the camera permission only when the current status is not Granted. It returns
        /// whatever status results, which may still be a denial.
        /// </summary>
        public async Task<PermissionStatus> CameraPermissionAtRuntime()
        {
            PermissionStatus camStatus = await Permissions.CheckStatusAsync<Permissions.Camera>();

            if (camStatus != PermissionStatus.Granted)
            {
                camStatus = await Permissions.RequestAsync<Permissions.Camera>();
            }
            return camStatus;
        }

        /// <summary>
        /// Each get builds a new Command. The constructor reads it once to attach it to the barcode
        /// image's tap.
        /// </summary>
        public Command Scan
        {
            get
            {
                return new Command(async () =>
                {
                    /* Request */
                    camAccess = await CameraPermissionAtRuntime();

                    if (camAccess == PermissionStatus.Granted)
                    {
                        MobileBarcodeScanner scanner = new MobileBarcodeScanner();
                        scanner.AutoFocus();
                    var result = await scanner.Scan();
                        // A null result is handled as a failed scan and only the alert is shown.
                        if (result != null)
                        {   //Set Search to True, this way we can Diffrentiate between method of Search
                            // Marks the next search as camera-driven. The scanned value is only
                            // written into the search bar text, and no search is run here
                            // directly.
                            cameraUsed = true;
                            orderSearchBar.SearchBar.Text = result.Text;

                        }
                        else
                        {
                            // lets alert the user that an error has occured.    
                            await new ZenAlert("", mFailedToScan, mOk, "", true).DisplayZenAlert();
                        }
                    }
                    else
                    {
                        // lets alert the user that Camera denied
                        await new ZenAlert(mPermissionDenied, mCameraOptional, mOk, "", true).DisplayZenAlert();
                    }
                });
            }
        }


        #endregion

        #region Init

        /**
         * Constructor for Picking Page
         * @param transferOrderId - the order id for the transfer order
         * @param claimed - if the order is claimed by the logged in user
         * @param restOrder - Order passed through to allow the Claim to be saved
         */
        public PickTOPage(int transferOrderId, bool claimed, ref Order restOrder)
        {
            var settingsToolBarMenu = new SettingsToolBarMenu();
            settingsToolBarMenu.AddSettingsToolBar(this);
            IPhoneManager.SetSafeZoneArea(this);
            // Stored before anything else because ClaimOrder, UnClaimOrder and ConfirmPickItems
            // all write back to this order.
            RestOrder = restOrder;

            // Must run before Title, the button captions and the offline message below, since they
            // read the strings it sets.
            InitLexicon();

            // Without internet access the page asks to return home, but construction still
            // finishes.
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                GenericPageRefresh.NavigateToHomePageFromCurrentPage(this, offlineToRootTitle, offlineToRootMessage, offlineToRootAccept);
            }

            _Claimed = claimed;
            searchWidthSet = false;
            searchWidthReset = false;
            Title = _Claimed ? mTitle2 : mTitle;
            this.SetAppThemeColor(BackgroundColorProperty, ZenColor.PageBackground, ZenColor.PageBackgroundDark);
            _TransferOrderId = transferOrderId;

            // New per page, so picks from an earlier visit are not carried over.
            PickedItems = new Dictionary<Tuple<int, int, string, DateTime?>, TransferOrderItemPick>();
            PickSerials = new ObservableList<SerialViewModelContainer>();

            // Page Results
            TransferOrderItemList = new PickTransferItemDataListLoadable(_TransferOrderId);

            // The constructor does not wait for the load, so the table can be empty at first.
            // EndRefresh is posted back to the main thread because the load runs on a pool thread.
            Task.Run(async () => { await TransferOrderItemList.LoadDataListAsync(); Device.BeginInvokeOnMainThread(() => TransferOrderItemList.Table.EndRefresh()); });

            // A tap always opens the quantity dialog. ItemSelected, by contrast, is only hooked
            // while a search result is being handled.
            TransferOrderItemList.Table.ItemTapped += ShowPickItemDialog;

          
            // Page Form Elements

            var orderNumberLabel = new PageHeaderLabel(mTransferOrderNumberHeader);
            orderNumberLabel.SetAppThemeColor(BackgroundColorProperty, ZenColor.PageBackground, ZenColor.PageBackgroundDark);
            var orderNumberEntry = new PageHeaderLabel(_TransferOrderId.ToString());
            orderNumberEntry.SetAppThemeColor(BackgroundColorProperty, ZenColor.PageBackground, ZenColor.PageBackgroundDark);
            orderNumberEntry.HorizontalTextAlignment = TextAlignment.Start;

            ClaimBtn = new SaveDialogButton(_Claimed ? mRemoveClaim : mClaim);
            // The button stays disabled until the main-thread part of ClaimOrder or UnClaimOrder
            // re-enables it, which prevents double submits.
            ClaimBtn.Clicked += async (sender, e) =>
            {
                ClaimBtn.IsEnabled = false;

                if (_Claimed)
                {
                    await UnClaimOrder();
                    // UnClaimOrder's failure branch turns the Confirm button back on.
                    ConfirmPickBtn.IsEnabled = false;
                }
                else
                {
                    await ClaimOrder();
                }
            };

            // orderSearchBar opening
            var objectSearchBarRow = new InputGrid(new List<View>(new View[] { orderNumberLabel, orderNumberEntry, ClaimBtn }), new List<int>(new[] { 15, 45, 40 }));


            //SearchBar - at the top
            comboBoxItemMasterData = ItemMasterDataAccess.GetItemMasters();
            // One dropdown row per item master, showing the SKU and carrying the item master id
            // that CheckItemsPicked searches by.
            comboData = new List<ComboBoxListData>();

            foreach (var masterItem in comboBoxItemMasterData)
            {
                comboData.Add(new ComboBoxListData { RowText = masterItem.imastersku, Id = masterItem.imasterid });
            }

            orderSearchBar = new ComboBox<ComboBoxListData>(comboData, ItemMasterComboBox_TextChanged, ItemMasterComboBox_TextChanged, ItemMasterComboBox_GainedFocus, ItemMasterComboBox_ItemSelected, false, true);

            orderSearchBar.HorizontalOptions = LayoutOptions.FillAndExpand;
            orderSearchBar.VerticalOptions = LayoutOptions.StartAndExpand;
            orderSearchBar.SearchBar.Placeholder = App.GetString("ScanOrSearchItems");


            // Barcode - scan for orderSearchBar
            var searchPanel = new StackLayout { Orientation = StackOrientation.Horizontal };
            Barcode = new Image { VerticalOptions = LayoutOptions.StartAndExpand, HorizontalOptions = LayoutOptions.Start, Source = "BarcodeScan.png" };
            // Tapping the barcode image runs the Scan command.
            Barcode.GestureRecognizers.Add(new TapGestureRecognizer { Command = Scan });
            searchPanel.Padding = new Thickness(0, 0, 0, 0);
            searchPanel.HorizontalOptions = LayoutOptions.Fill;
            searchPanel.Children.Add(orderSearchBar);
            searchPanel.Children.Add(Barcode);
            var objectSearchBar = searchPanel;

           

            // Page Buttons
            CancelBtn = new CancelDialogButton(mCancel);
            CancelBtn.Clicked += NavBack;
            CancelBtn.WidthRequest = 125;
            CancelBtn.BackgroundColor = ZenColor.ZenCharcoalGray;
            CancelBtn.TextColor = Color.White;


            ConfirmPickBtn = new SaveDialogButton(mConfirmPick);
            ConfirmPickBtn.WidthRequest = 175;
            ConfirmPickBtn.Clicked += ConfirmPickItems;
            // Picks can only be confirmed while the order is claimed by this user.
            ConfirmPickBtn.IsEnabled = _Claimed;
            ConfirmPickBtn.TextColor = Color.White;

            var PartialAllocationHolder = new StackLayout { Spacing = 0, Orientation = StackOrientation.Horizontal };
            PartialAllocationHolder.Margin = new Thickness(0, -20, 0, 0);
            // The banner shows only for a partially allocated order, and only the barcode layout
            // below includes it.
            PartialAllocationHolder.IsVisible = restOrder.PartiallyAllocated;
            Image PartialAllocationErrorImage = new Image { Source = "PartialAllocationError.png", HorizontalOptions = LayoutOptions.Start };
            PartialAllocationErrorImage.BackgroundColor = Color.Orange;
            Label PartialAllocationErrorLabel = new Label { Text = mOrderNotFullyAllocated, HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center, BackgroundColor = Color.Orange, TextColor = Color.White, WidthRequest = 165, Padding = new Thickness(10, 5, 0, 5) };
            PartialAllocationErrorLabel.TextColor = Color.White;
            PartialAllocationHolder.Children.Add(PartialAllocationErrorImage);
            PartialAllocationHolder.Children.Add(PartialAllocationErrorLabel);

            // This popup is only dismissed in ClosePickItemDialog. The pick dialog itself is
            // pushed as a modal PopupElement.
            Popup = new PopupLayout(true);

            View pageContent = null;

            // A setting value of 1 picks the layout with the scan image and allocation banner. Any
            // other value disables the image and swaps its icon.
            if (App.Settings.enablebarcodeapplication == 1)
            {

                // Page Layout With Barcode application
                var stackToPadSearch = new StackLayout();
                stackToPadSearch.HorizontalOptions = LayoutOptions.Fill;
                stackToPadSearch.Padding = new Thickness(20, 0, 20, 20);
                stackToPadSearch.Children.Add(objectSearchBarRow);
                stackToPadSearch.Children.Add(PartialAllocationHolder);
                stackToPadSearch.Children.Add(objectSearchBar);
                stackToPadSearch.Children.Add(TransferOrderItemList);

                stackToPadSearch.Children.Add(new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.End,
                    Children = { CancelBtn, ConfirmPickBtn }
                });

                pageContent = stackToPadSearch;
            }
            else
            {
                // Page Layout Without Barcode application
                Barcode.IsEnabled = false;
                Barcode.Source = "menuIconSmall.png";

                var stackToPad = new StackLayout();
                stackToPad.HorizontalOptions = LayoutOptions.Fill;
                stackToPad.Padding = new Thickness(20, 0, 20, 20);
                stackToPad.Children.Add(objectSearchBarRow);
                stackToPad.Children.Add(objectSearchBar);
                stackToPad.Children.Add(TransferOrderItemList);

                stackToPad.Children.Add(new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.End,
                    Children = { CancelBtn, ConfirmPickBtn }
                });

                pageContent = stackToPad;
            }

            Popup.Content = pageContent;

            // Pick Item Popup - Buttons
            CancelPickBtn = new PopupCancelButton(mCancel);
            CancelPickBtn.Clicked += ClosePickItemDialog;
            CancelPickBtn.BackgroundColor = ZenColor.ZenCharcoalGray;
            CancelPickBtn.TextColor = Color.White;

            // Pick All and Pick share SavePickItem, which compares the sender with PickAllBtn to
            // choose between the maximum and the typed amount.
            PickAllBtn = new PopupAllButton(mPickAll);
            PickAllBtn.Clicked += SavePickItem;

            PickBtn = new PopupSaveButton(mPick);

            PickBtn.Clicked += SavePickItem;

            Content = pageContent;
        }

        /// <summary>
        /// The message only picks a branch. "Item not in list" just refocuses the search and keeps
        /// its text. Any other message plays a sound, vibrates, shows the fully picked alert, then
        /// clears the search.
        /// </summary>
        private async void PlayAudioAlert(string message)
        {
            if (message == mItemNotInList)
            {
                //keepsearch is True, when the index is NULL
                RemoveSearchUnfocusEvent(true);
                orderSearchBar.Focus();
                
            }
            else
            {
                var player = CrossSimpleAudioPlayer.Current;
                player.Load("AlertSound.wav"); //You can use MP3, Wav and other audio formats.

                // Play runs on a pool thread. Stop, called after 150 ms, cuts the sound short.
                Task.Run(() =>
                {
                    player.Play();
                });

                await Task.Delay(150);
                player.Stop();

                try
                {
                    // Vibration can throw where it is not supported. Any exception is swallowed so
                    // the alert still shows.
                    Vibration.Vibrate();
                }
                //gracefully handle the fact that Vibration is not supported in Desktop Application (NETStandard Library)
                catch (Exception) { }

                await new ZenAlert(mSearchComplete, mFullyPicked, mOk, "", true).DisplayZenAlert();
                orderSearchBar.SearchBar.Text = string.Empty;
                RemoveSearchUnfocusEvent();
            }

        }
        //Search Executor for Unfocused Event 
        private void SearchUnfocusTask()
        {
            // The quantity dialog is used unless one-to-one scanning is set to 1 and no camera
            // scan started this search. For example, setting 1 with a typed SKU goes to
            // PickOneToOne, while setting 1 after a camera scan goes to the dialog.
            if (App.Settings.enableonetoonescanning != 1 || cameraUsed == true)
            {
                // Every hook-up here should be undone by RemoveSearchUnfocusEvent, which removes
                // one subscription of each handler.
                TransferOrderItemList.Table.ItemSelected += ShowPickItemDialog;
            }
            else
            {
                TransferOrderItemList.Table.ItemSelected += PickOneToOne;
            }
        }
        /// <summary>
        /// Ends a search cycle. It unhooks both pick handlers, clears the selection, optionally
        /// clears the text, and puts focus back in the search bar for the next scan.
        /// </summary>
        private void RemoveSearchUnfocusEvent(bool keepSearch = false)
        {
            TransferOrderItemList.Table.ItemSelected -= ShowPickItemDialog;
            TransferOrderItemList.Table.ItemSelected -= PickOneToOne;

            // Cleared after unhooking, so this change of selection does not start a pick.
            TransferOrderItemList.Table.SelectedItem = null;

            if (!keepSearch) orderSearchBar.SearchBar.Text = string.Empty;

            // Focus is posted to the main thread after 100 ms so it takes effect after the alerts
            // and popups that usually precede this call have closed.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await Task.Delay(100);
                orderSearchBar.Focus();
            });

        }
        #endregion

        #region Lifecycle Handlers

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Appearing again means any serial popup has been dismissed, so the serial button is
            // allowed again.
            serialScanBtnPressed = false;

            if (App.Settings.enablebarcodeapplication == 1)
            {

                if (ScreenMode == "PickItemListLandscape")
                {
                    searchWidthReset = true;
                }

                if (searchWidthSet == false)
                {
                    searchWidthSet = true;
                    // Narrows the search bar by 100 on the first appearance, leaving room for the
                    // barcode image beside it.
                    orderSearchBar.WidthRequest = orderSearchBar.Width - 100;
                }
            }

        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Width greater than height means landscape, so 800 by 480 gives landscape and 480 by
            // 800 gives portrait.
            if (width > height)
            {
                ScreenMode = "PickItemListLandscape";
            }
            else
            {
                ScreenMode = "PickItemListPortrait";
            }

            // Reapplies the 100-unit narrowing once after an appearance that happened in
            // landscape.
            if (App.Settings.enablebarcodeapplication == 1 && searchWidthReset == true)
            {
                searchWidthReset = false;
                orderSearchBar.WidthRequest = orderSearchBar.Width - 100;
            }

            // Widths up to 480 get the small named font on the three pick dialog buttons, and
            // wider screens get the default size.
            if (width <= 480)
            {

                // set fontSize for cancel button in pick popup
                CancelPickBtn.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Button));
                PickAllBtn.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Button));
                PickBtn.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Button));

            }
            else
            {
                // set fontSize for cancel button in pick popup
                CancelPickBtn.FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Button));
                PickAllBtn.FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Button));
                PickBtn.FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Button));
            }

            // Broadcasts the orientation, using its mode string as the message name.
            MessagingCenter.Send(this, ScreenMode);
        }

        #endregion


        #region Combobox
        /// <summary>
        /// Handles search text changes in three ways. Empty text resets the filter and dropdown.
        /// Text starting with "IM+" is treated as an item master id. Other text filters live while
        /// focused and looks for an exact match once the entry loses focus.
        /// </summary>
        private void ItemMasterComboBox_TextChanged(object sender, EventArgs e)
        {
            //sender is an ComboBoxEntry
            ComboBoxEntry orderSender = (ComboBoxEntry)sender;

            //Always keep the dropdown open
            orderSearchBar.DropDown.IsVisible = (orderSender.IsFocused) ? true : false;

            bool entryEmpty = string.IsNullOrWhiteSpace(orderSender.Text);

            if (entryEmpty)
            {
                TransferOrderItemList.ClearSearch();

                orderSearchBar.DropDown.ItemsSource = comboData;
                // The dropdown is at most three rows tall. For example, 5 items give 3 rows and 2
                // items give 2.
                orderSearchBar.DropDown.HeightRequest = comboData.Count < 3 ? orderSearchBar.DropDown.RowHeight * comboData.Count : orderSearchBar.DropDown.RowHeight * 3;
            }
            else
            {
                if (orderSender.Text.StartsWith("IM+"))
                {
                    // Strips the three-character prefix, so "IM+42" leaves "42".
                    var searchText = orderSender.Text.Substring(3, orderSender.Text.Length - 3);

                    try
                    {
                        // Only whether the conversion or lookup throws matters here. A failure
                        // alerts only when the entry is not focused, that is, after a scan or
                        // completed entry.
                        ItemMasterDataAccess.GetItemMasterById(Convert.ToInt32(searchText));
                    }
                    catch (Exception)
                    {
                        if (orderSender.IsFocused == false)
                        {
                            PlayAudioAlert(mItemNotInList);
                        }
                    }

                }
                else
                {
                    var textToLower = orderSender.Text.ToLower();

                    if (orderSender.IsFocused)
                    {
                        // Filters the order's table while the user types.
                        TransferOrderItemList.SearchOrderItems(orderSender.Text);


                        // Case-insensitive substring match on SKU, UPC and the five user fields.
                        // It feeds the dropdown only, not the order table.
                        var wip = this.comboBoxItemMasterData.FindAll((im) => (im.imastersku.ToLower().Contains(textToLower) || im.imasterupc.ToLower().Contains(textToLower) || im.userfield1.ToLower().Contains(textToLower) || im.userfield2.ToLower().Contains(textToLower) || im.userfield3.ToLower().Contains(textToLower) || im.userfield4.ToLower().Contains(textToLower) || im.userfield5.ToLower().Contains(textToLower)));

                        List<ComboBoxListData> additionalData = new List<ComboBoxListData>();

                        foreach (var im in wip)
                        {
                            additionalData.Add(new ComboBoxListData { RowText = im.imastersku, Id = im.imasterid });
                        }

                        orderSearchBar.DropDown.ItemsSource = additionalData;
                        // Same three-row cap as above, applied to the match count.
                        orderSearchBar.DropDown.HeightRequest = wip.Count < 3 ? orderSearchBar.DropDown.RowHeight * wip.Count : orderSearchBar.DropDown.RowHeight * 3;

                        if(additionalData.Count > 0)
                            orderSearchBar.DropDown.ScrollTo(additionalData[0], ScrollToPosition.Start, false);

                    }
                    else
                    {

                        // Once the entry is unfocused, the text must equal one of the same fields,
                        // ignoring case. The first item master that matches wins.
                        var selectedito = this.comboBoxItemMasterData.Find((im) => (im.imastersku.ToLower().Equals(textToLower) || im.imasterupc.ToLower().Equals(textToLower) || im.userfield1.ToLower().Equals(textToLower) || im.userfield2.ToLower().Equals(textToLower) || im.userfield3.ToLower().Equals(textToLower) || im.userfield4.ToLower().Equals(textToLower) || im.userfield5.ToLower().Equals(textToLower)));

                        if (selectedito != null)
                        {
                            foreach (var entry in comboBoxItemMasterData)
                            {
                                if (entry == selectedito)
                                {
                                    // The pick is resolved by item master id, whichever field
                                    // matched.
                                    CheckItemsPicked(0, TransferOrderItemList._Items, "ID", null, entry.imasterid);
                                    // Re-enables the list that ItemMasterComboBox_GainedFocus
                                    // disabled.
                                    TransferOrderItemList.IsEnabled = true;

                                    break;
                                }
                            }

                        }
                        else
                        {
                            PlayAudioAlert(mItemNotInList);
                            TransferOrderItemList.IsEnabled = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Disables the order list while the search has focus and clears the dropdown selection so
        /// the same row can be chosen again.
        /// </summary>
        private void ItemMasterComboBox_GainedFocus(object sender, EventArgs e)
        {
            //Disable list
            TransferOrderItemList.IsEnabled = false;

            if (orderSearchBar.DropDown.SelectedItem != null)
            {
                orderSearchBar.DropDown.SelectedItem = null;
            }

            ComboBoxEntry orderSender = (ComboBoxEntry)sender;

            // With empty text, focus is moved off the combo box and into its inner search bar on
            // the main thread.
            if (string.IsNullOrEmpty(orderSender.Text) || string.IsNullOrWhiteSpace(orderSender.Text))
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    orderSearchBar.Unfocus();
                    orderSearchBar.DropDown.Unfocus();
                    orderSearchBar.SearchBar.Focus();
                });
            }

        }

        private void ItemMasterComboBox_ItemSelected(object sender, EventArgs e)
        {
            try
            {

                // If the selection was just reset to null, reading Id throws. The catch below
                // swallows that, so a null selection does nothing.
                var value = (ComboBoxListData)orderSearchBar.DropDown.SelectedItem;

                orderSearchBar.SearchBar.Text = string.Empty;

                // The text is cleared first and the pick is then looked up by the selected row's
                // id.
                CheckItemsPicked(0, TransferOrderItemList._Items, "ID", null, value.Id);
            }
            catch (Exception) { }

            // Unfocus runs whether or not the lookup succeeded.
            Device.BeginInvokeOnMainThread(() =>
            {
                orderSearchBar.Unfocus();
            });

        }




        #endregion
        #region other methods
        /// <summary>
        /// Handles an entry with the same rules as the combo box text handler. "IM+" text resolves
        /// an item master id, and other text filters the list. After the entry loses focus, an
        /// exact SKU match is tried first and then a UPC match.
        /// </summary>
        private async void SearchOrderItems(object sender, EventArgs args)
        {
            EntryKeyboardToggle entry = (EntryKeyboardToggle)sender;

            if (string.IsNullOrWhiteSpace(entry.Text))
            {
                TransferOrderItemList.ClearSearch();
            }
            else
            {
                if (entry.Text.StartsWith("IM+"))
                {
                    string extractedItemMasterID = entry.Text.Substring(3, entry.Text.Length - 3);

                    if (extractedItemMasterID != "")
                    {
                        int extractedID = 0;
                        ItemMaster itemMaster = null;
                        try
                        {
                            extractedID = Convert.ToInt32(extractedItemMasterID);
                        }
                        catch (Exception) { }

                        // A non-numeric id such as "IM+abc" leaves extractedID at 0, so nothing
                        // happens. A lookup only runs once the entry is unfocused.
                        if (extractedID > 0 && !entry.IsFocused)
                        {
                            try
                            {
                                itemMaster = ItemMasterDataAccess.GetItemMasterById(extractedID);
                                if (itemMaster != null) CheckItemsPicked(0, TransferOrderItemList._Items, "ID", null, itemMaster.imasterid);
                            }
                            catch (Exception)
                            {
                                await Task.Run(() => Device.BeginInvokeOnMainThread(() =>
                                {
                                    PlayAudioAlert(mItemNotInList);
                                }));
                            }
                        }

                    }
                }
                else
                {
                    if (TransferOrderItemList.SearchOrderItems(entry.Text) < 1)
                    {

                        //if Pulled Up Keypad Via Barcode Text 
                        if (entry.Text != "I" && entry.Text != "IM" && entry.Text != "IM+")
                        {

                            if (entry.IsFocused == false)
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    PlayAudioAlert(mItemNotInList);
                                });
                            }

                        }


                    }
                    else
                    {
                        // SKU equality, ignoring case, is tried before UPC, so a value matching
                        // both resolves as a SKU.
                        foreach (TransferOrderItemAllocation allocation in TransferOrderItemList._Items)
                        {
                            if (allocation.ItemMaster.SKU.ToLower() == entry.Text.ToLower() && entry.IsFocused == false)
                            {
                                CheckItemsPicked(0, TransferOrderItemList._Items, "SKU", entry.Text);

                                return;
                            }
                        }

                        foreach (TransferOrderItemAllocation allocation in TransferOrderItemList._Items)
                        {
                            if (allocation.ItemMaster.UPC.ToLower() == entry.Text.ToLower() && entry.IsFocused == false)
                            {
                                CheckItemsPicked(0, TransferOrderItemList._Items, "UPC", entry.Text);

                                return;
                            }
                        }

                    }
                }
            }
        }


        /// <summary>
        /// Linear scan from index for the first allocation matching by id, SKU or UPC. Any checker
        /// other than "ID" or "SKU" compares UPC. It returns -1 when nothing matches or when index
        /// is already past the end. For example, with id matching only the second of three items it
        /// returns 1.
        /// </summary>
        private int FindIndexOfSku(int index, List<TransferOrderItemAllocation> items, string checker, string code = null, int id = -1)
        {
            while (index < items.Count)
            {
                if (checker == "ID")
                {
                    if (items[index].ItemMaster.IMasterId == id) return index;
                    else index++;
                }
                else if (checker == "SKU")
                {
                    if (items[index].ItemMaster.SKU.Equals(code, StringComparison.OrdinalIgnoreCase)) return index;
                    else index++;
                }
                else
                {
                    //UPC
                    if (items[index].ItemMaster.UPC.Equals(code, StringComparison.OrdinalIgnoreCase)) return index;
                    else index++;
                }
            }

            return -1;

        }

        /// <summary>
        /// Narrows the allocations to those matching the code or id, then hands off to the matching
        /// ExecutePickingBy* walk. Because every entry left in the filtered list matches, a start
        /// index of 0 returns 0 when the list is non-empty and -1 when it is empty.
        /// </summary>
        private async void CheckItemsPicked(int index, List<TransferOrderItemAllocation> items, string checker, string code = null, int id = -1)
        {
            var itemsCopy = new List<TransferOrderItemAllocation>();

            if (code != null)
            {
                if (checker == "SKU")
                {
                    itemsCopy = items.FindAll(filteredItem => filteredItem.ItemMaster.SKU.Equals(code, StringComparison.OrdinalIgnoreCase));
                }
                else
                {
                    itemsCopy = items.FindAll(filteredItem => filteredItem.ItemMaster.UPC.Equals(code, StringComparison.OrdinalIgnoreCase));
                }
            }
            else
            {
                itemsCopy = itemsCopy = items.FindAll(filteredItem => filteredItem.ItemMaster.IMasterId == id);
            }

            // A -1 here means the order has no allocation for this item, which raises the "not in
            // list" alert.
            int startIndexForSKU = code == null ? FindIndexOfSku(index, itemsCopy, checker, null, id) : FindIndexOfSku(index, itemsCopy, checker, code, id);

            if (startIndexForSKU != -1)
            {
                if (checker == "ID")
                {
                    ExecutePickingByID(startIndexForSKU, itemsCopy, id);
                }
                else
                {
                    ExecutePickingByCode(startIndexForSKU, itemsCopy, checker, code);
                }
                
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    PlayAudioAlert(mItemNotInList);
                });
            }
        }

        /// <summary>
        /// Walks the filtered allocations from index, one recursive call per entry, until one still
        /// needs stock. For example, with two allocations of 5 where the first already has 5
        /// picked, the first has 0 left and the second is selected. If none needs stock, the fully
        /// picked alert is raised.
        /// </summary>
        private async void ExecutePickingByCode(int index, List<TransferOrderItemAllocation> items, string checker, string code)
        {
            var allocation = items[index];
            // Same key shape as PickedItems, so the amount already picked for this lot and
            // location is found.
            var pickedItemKey = new Tuple<int, int, string, DateTime?>(allocation.TransferOrderItemId, allocation.Location.Id, allocation.LotNumber, allocation.ExpirationDate);
            var pickedQuantity = PickedItems.ContainsKey(pickedItemKey) ? PickedItems[pickedItemKey].Quantity : 0;
            var stillNeededQuantity = allocation.AllocatedQuantity - pickedQuantity;
            var skuOrUpc = (checker == "SKU" ? allocation.ItemMaster.SKU : allocation.ItemMaster.UPC);

            if (stillNeededQuantity > 0 && skuOrUpc.Equals(code, StringComparison.OrdinalIgnoreCase))
            {
                // Nothing is selected while the search bar still has focus.
                if (!orderSearchBar.IsFocused)
                {
                    // The handler must be hooked before SelectedItem is set, because setting it is
                    // what raises ItemSelected and starts the pick.
                    SearchUnfocusTask();
                    TransferOrderItemList.Table.SelectedItem = allocation;
                }
            }
            else if (index + 1 < items.Count)
            {
                ExecutePickingByCode(++index, items, checker, code);
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    PlayAudioAlert(mFullyPicked);
                });
            }
        }

        /// <summary>
        /// Same walk as ExecutePickingByCode but matching by item master id. The first allocation
        /// with stock still needed is selected, and the fully picked alert is raised when none
        /// remain.
        /// </summary>
        private async void ExecutePickingByID(int index, List<TransferOrderItemAllocation> items, int id)
        {
            var allocation = items[index];
            var pickedItemKey = new Tuple<int, int, string, DateTime?>(allocation.TransferOrderItemId, allocation.Location.Id, allocation.LotNumber, allocation.ExpirationDate);
            var pickedQuantity = PickedItems.ContainsKey(pickedItemKey) ? PickedItems[pickedItemKey].Quantity : 0;
            var stillNeededQuantity = allocation.AllocatedQuantity - pickedQuantity;
            var imasterid = (allocation.ItemMaster.IMasterId);

            if (stillNeededQuantity > 0 && imasterid == id)
            {
                if (!orderSearchBar.IsFocused)
                {
                    SearchUnfocusTask();
                    TransferOrderItemList.Table.SelectedItem = allocation;
                }
            }
            else if (index + 1 < items.Count)
            {
                ExecutePickingByID(++index, items, id);
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    PlayAudioAlert(mFullyPicked);
                });
            }
        }

        #endregion

        #region Pick One To One

        /// <summary>
        /// One scan counts as one unit. Each selection adds 1 to the pick for the selected
        /// allocation until it reaches AllocatedQuantity. Serialized items are sent to the quantity
        /// dialog instead.
        /// </summary>
        private async void PickOneToOne(object sender, EventArgs e)
        {
            if (!_Claimed)
            {
                RemoveSearchUnfocusEvent();
                await new ZenAlert("", mPickClaimError, mOk, "", true).DisplayZenAlert();
                return;
            }
            // A null selection, for example one cleared by RemoveSearchUnfocusEvent, raises the
            // "not in list" alert.
            if (TransferOrderItemList.Table.SelectedItem == null)
            {
                await Task.Run(() => Device.BeginInvokeOnMainThread(() =>
                {
                    PlayAudioAlert(mItemNotInList);
                }));

                return;
            }

            var item = (TransferOrderItemAllocation)TransferOrderItemList.Table.SelectedItem;
            
            if (item.Serialized)
            {
                RemoveSearchUnfocusEvent();
                ZenAlert requiredInfoModalResult = new ZenAlert("Information Required", "This item requires additional info", mOk, mCancel, true);
                await requiredInfoModalResult.DisplayZenAlert();
                // RemoveSearchUnfocusEvent has just set the selection to null, so selecting the
                // item again counts as a change and raises ItemSelected. The handler is hooked
                // only around that assignment so the dialog opens once.
                if (requiredInfoModalResult.Result == true)
                {
                    TransferOrderItemList.Table.ItemSelected += ShowPickItemDialog;
                    TransferOrderItemList.Table.SelectedItem = item;
                    TransferOrderItemList.Table.ItemSelected -= ShowPickItemDialog;
                }
                return;
            }

            var pickedItemKey = new Tuple<int, int, string, DateTime?>(item.TransferOrderItemId, item.Location.Id, item.LotNumber, item.ExpirationDate);
            var pickedQuantity = PickedItems.ContainsKey(pickedItemKey) ? PickedItems[pickedItemKey].Quantity : 0;
            var neededQuantity = item.AllocatedQuantity;

            int plusX;

            if(!PickedItems.ContainsKey(pickedItemKey))
            {
                // Add a new pick item
                TransferOrderItemPick pickedItem = new TransferOrderItemPick(item);
                // The pick entry is created on the first scan of this lot and location, before its
                // quantity is compared.
                PickedItems.Add(pickedItemKey, pickedItem);
            }

            plusX = 1;

            // With 3 allocated and 2 picked, this scan makes it 3. The next scan of the same line
            // gets the sound and the fully picked alert.
            if (PickedItems[pickedItemKey].Quantity < item.AllocatedQuantity)
            {
                PickedItems[pickedItemKey].Quantity += plusX;
                item.PickedQuantity += plusX;

                long[] parameters = new[] { (long)(item.ItemMaster.IMasterId), (long)(item.TransferOrderItemId) };

                // Message name is "updatePickItem" plus the order line id. The payload is [item
                // master id, order line id].
                MessagingCenter.Send<PickTOPage, long[]>(this, "updatePickItem" + parameters[1].ToString(), parameters);
            }
            else
            {
                var player = CrossSimpleAudioPlayer.Current;
                player.Load("AlertSound.wav"); //You can use MP3, Wav and other audio formats.

                Task.Run(() =>
                {
                    player.Play();
                });

                await Task.Delay(150);
                player.Stop();

                try
                {
                    Vibration.Vibrate();
                }
                //gracefully handle the fact that Vibration is not supported in Desktop Application (NETStandard Library)
                catch (Exception) { 
                }

                await new ZenAlert("", mFullyPicked, mOk, "", true).DisplayZenAlert();

            }

            // Clears the selection and unhooks the handlers so the next scan starts a fresh cycle.
            TransferOrderItemList.Table.SelectedItem = null;
            RemoveSearchUnfocusEvent();

            orderSearchBar.Focus();
            return;
        }


        /// <summary>
        /// Adds up each character's offset from '0', skipping NUL and space, and parses the total
        /// back as a number. For example, "A 12" gives 17 + 1 + 2 = 20, and an empty string gives
        /// 0.
        /// </summary>
        private long LocationToInt(string location)
        {
            string locationString = "";

            char[] chars = location.ToCharArray();
            int x = 0;

            for (int i = 0; i < location.Length; i++)
            {
                switch (chars[i])
                {
                    case '\0':
                    case ' ':
                        break;
                    default:
                        x += chars[i] - '0';
                        break;
                }
            }

            locationString += x.ToString();

            return long.Parse(locationString);
        }
        #endregion

        #region Claim/UnClaim Order

        /// <summary>
        /// Claims the order on the server and mirrors the claim on the offline copy. The UI then
        /// updates on the main thread according to the returned user.
        /// </summary>
        async Task ClaimOrder()
        {
            // Save the claim
            UserMini user = null;
            try
            {
                var ClaimOrderTask = RestManager.ClaimTransferOrderByIdAsync(_TransferOrderId);
                user = await ClaimOrderTask;
                OfflineManager.UpdateClaimOnOfflineOrder(RestOrder, App.LoggedInUser.userid);
            }
            catch (OfflineException)
            {
                // When offline, the offline record's update supplies the user that decides the
                // outcome below.
                user = OfflineManager.UpdateClaimOnOfflineOrder(RestOrder, App.LoggedInUser.userid);
            }
            catch (Exception e)
            {
                // Any other exception is reported and leaves user null, which leads to the
                // connection error alert.
                App.ReportException(e);
            }
            
            // Queued offline requests are processed after the claim attempt, whatever its outcome.
            RestRecoveryManager.ProcessSavedRequests();

            // This section can't be done on 
            //     another thread
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (user != null)
                {
                    // The claim is held when the returned user is the logged-in user. A different
                    // non-zero id means someone else holds it, and id 0 means the server refused.
                    if (user.UserId == App.LoggedInUser.userid)
                    {
                        _Claimed = true;
                        ClaimBtn.Text = mRemoveClaim;
                        Title = mTitle2;
                        ConfirmPickBtn.IsEnabled = true;
                        //Attach to Order Object 
                        RestOrder.PickClaimerId = App.LoggedInUser.userid;

                        if (!CustomerOrderPickDataAccess.IsTransferOrderSavedOffline(RestOrder.TransferOrderId))
                        {
                            TransferOrderItemList.AvailableSerials.SelectMany(x => x.Value).ToList();
                        }
                    }
                    else if (user.UserId != 0)
                    {
                        // This order is claimed by someone else
                        await new ZenAlert(mAlreadyClaimed, mAlreadyClaimedMessage, mOk, "", true).DisplayZenAlert();
                        orderSearchBar.SearchBar.Text = string.Empty;
                        RemoveSearchUnfocusEvent();

                    }
                    else
                    {
                        // The server failed to give the claim
                        await new ZenAlert("", mClaimFailed, mOk, "", true).DisplayZenAlert();
                        orderSearchBar.SearchBar.Text = string.Empty;
                        RemoveSearchUnfocusEvent();
                    }
                }
                else
                {
                    await new ZenAlert(mError, mConnectionError, mOk, "", true).DisplayZenAlert();
                    orderSearchBar.SearchBar.Text = string.Empty;
                    RemoveSearchUnfocusEvent();
                }

                // Re-enables the button that the Claim click handler disabled, on every path.
                ClaimBtn.IsEnabled = true;
            });
        }

        /// <summary>
        /// Releases the claim on the server and clears it on the offline copy if one exists. When
        /// offline, only the offline copy is updated.
        /// </summary>
        async Task UnClaimOrder()
        {
            // Remove the claim
            UserMini user = null;
            bool connectionError = false;
            try
            {
                var UnclaimOrderTask = RestManager.UnClaimTransferorderByIdAsync(_TransferOrderId);
                user = await UnclaimOrderTask;

                //Clear the claim on the offline order
                if (CustomerOrderPickDataAccess.IsTransferOrderSavedOffline(RestOrder.TransferOrderId))
                {
                    OfflineManager.UpdateClaimOnOfflineOrder(RestOrder, 0);
                }


            }
            catch (OfflineException)
            {
                user = OfflineManager.UpdateClaimOnOfflineOrder(RestOrder, 0);
            }
            catch (Exception e)
            {
                App.ReportException(e);
            }

            // This section can't be done on 
            //     another thread
            Device.BeginInvokeOnMainThread(async () =>
            {
                // The release counts as done only when a user with id 0 comes back. A null user,
                // after a reported exception, or any other id goes to the failure branch.
                if (user != null && user.UserId == 0)
                {
                    _Claimed = false;
                    ClaimBtn.Text = mClaim;
                    Title = mTitle;
                }
                else
                {
                    // The claim is still held, so confirming picks is allowed again.
                    ConfirmPickBtn.IsEnabled = true;
                    if (!connectionError)
                    {
                        // The server failed to remove the claim
                        await new ZenAlert("", mUnClaimFailed, mOk, "", true).DisplayZenAlert();
                    }
                }

                ClaimBtn.IsEnabled = true;
            });

        }

        /// <summary>
        /// Sends all recorded picks and leaves the page. With no picks it simply navigates back.
        /// </summary>
        async void ConfirmPickItems(object sender, EventArgs e)
        {
            var itemsCopy = new List<TransferOrderItemPick>();

            // Queued offline requests are processed before the new pick is sent.
            RestRecoveryManager.ProcessSavedRequests();

            if (PickedItems.Count > 0)
            {
                // Takes a list copy of the values so the background send works on a fixed set of
                // picks.
                itemsCopy = PickedItems.Values.ToList();

                await Task.Run(async () =>
                {
                    bool error = false;
                    try
                    {
                        await RestManager.PickTransferOrderByIdAsync(_TransferOrderId, itemsCopy);
                    }
                    catch (OfflineException)
                    {
                        // Offline, the picks are stored locally and the send counts as a success.
                        TransferOrderPickDataAccess.SaveTransferOrderPickFromRest(_TransferOrderId, itemsCopy);
                    }
                    catch (Exception ex)
                    {
                        error = true;
                        App.ReportException(ex);
                    }

                    //Delete claim transfer table related FK  too
                    CustomerOrderPickDataAccess.DeleteClaimedTransferOrderOfflineById(_TransferOrderId);

                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        // On error the page stays open with its picks, so the user can try again.
                        if (error)
                        {
                            await new ZenAlert("", mPickError, mOk, "", true).DisplayZenAlert();
                        }
                        else
                        {
                            // Update the order screen
                            foreach (var pick in itemsCopy)
                            {
                                // Fractional quantities are truncated by the int cast. For
                                // example, picks of 2 and 3.5 add 5.
                                RestOrder.PickedCount += (int)pick.Quantity;
                            }

                            var ordersresult = RestManager.GetOrdersCountAsync(App.Settings.enablepartialorders == 1 ? "open" : "pick");

                            // With partial orders set to 1 the home label gets the local
                            // allocated-order count. Otherwise it gets the server's "pick" count.
                            HomePage.ordersReadyLabel.ReLoadLabel(App.Settings.enablepartialorders == 1 ? PartialOrderManagement.GetNumberOfAllocatedOrders() : ordersresult);

                            NavBack(sender, e);
                        }
                    });
                });
            }
            else
            {
                NavBack(sender, e);
            }
        }

        async void NavBack(object sender, EventArgs e)
        {
            // Pops only while this page is still on the navigation stack, so a second call after
            // the page has left does nothing.
            if (this.Navigation.NavigationStack.Contains(this))
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await this.Navigation.PopAsync();
                });
            }
        }

        #endregion

        #region Pick Popup
        /// <summary>
        /// Opens the quantity dialog for the selected allocation. It checks the claim, the
        /// selection and the remaining quantity first, and each failure ends the search cycle.
        /// </summary>
        async void ShowPickItemDialog(object sender, EventArgs e)
        {
            if (!_Claimed)
            {
                await new ZenAlert("", mPickClaimError, mOk, "", true).DisplayZenAlert();
                RemoveSearchUnfocusEvent();
                return;
            }

            if (TransferOrderItemList.Table.SelectedItem == null)
            {
                await Task.Run(() => Device.BeginInvokeOnMainThread(() =>
                {
                    PlayAudioAlert(mItemNotInList);
                }));

                return;
            }

            var item = (TransferOrderItemAllocation)TransferOrderItemList.Table.SelectedItem;

            var pickedItemKey = new Tuple<int, int, string, DateTime?>(item.TransferOrderItemId, item.Location.Id, item.LotNumber, item.ExpirationDate);
            var pickedQuantity = PickedItems.ContainsKey(pickedItemKey) ? PickedItems[pickedItemKey].Quantity : 0;
            // Remaining quantity. For example, 10 allocated with 4 already picked leaves 6, which
            // becomes both the quantity shown and the picker's maximum.
            var pickQty = item.AllocatedQuantity - pickedQuantity;

            if (pickQty <= 0)
            {

                await new ZenAlert("", mFullyPicked, mOk, "", true).DisplayZenAlert();
                RemoveSearchUnfocusEvent();
                return;
            }

            // SavePickItem toggles these buttons off, so they are forced back on for each new
            // dialog.
            CancelPickBtn.IsEnabled = true;
            CancelBtn.IsEnabled = true;
            PickAllBtn.IsEnabled = true;
            PickBtn.IsEnabled = true;

            var popupStack = new StackLayout
            {

            };

            var layout = new StackLayout
            {

            };

            var columnWidths = new List<int> { 4, 6 };

            // Picking Column
            var skuPickerLabel = new PickerInputLabel(Lexicon.GetField("ITEMMASTER", "IMFSKU"));
            skuPickerLabel.SetAppThemeColor(BackgroundColorProperty, ZenColor.PageBackground, ZenColor.PageBackgroundDark);
            var skuLabelEntry = new PickerInputLabel(item.ItemMaster.SKU);
            skuLabelEntry.SetAppThemeColor(BackgroundColorProperty, ZenColor.PageBackground, ZenColor.PageBackgroundDark);
            skuLabelEntry.HorizontalOptions = LayoutOptions.End;
            popupStack.Children.Add(new InputGrid(new List<View>(new[] { skuPickerLabel, skuLabelEntry }), columnWidths));


            


            if (!string.IsNullOrEmpty(item.LotNumber))
            {
                PickerInputLabel lotNumberPickLabelHeader = new PickerInputLabel(Lexicon.GetField("ITEMMASTER", "IMFLOTNO", true));
                PickerInputLabel lotNumberLabelEntry = new PickerInputLabel(item.LotNumber);
                lotNumberLabelEntry.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);
                lotNumberLabelEntry.HorizontalOptions = LayoutOptions.End;
                popupStack.Children.Add(new InputGrid(new List<View>(new[] { lotNumberPickLabelHeader, lotNumberLabelEntry }), columnWidths));
            }

            if (item.ExpirationDate != null)
            {
                var expiryDateHeaderLabel = new PickerInputLabel(mExpiryDate);
                // The expiry date is shown as month/day/year.
                var expiryDateLabel = new PickerInputLabel(String.Format("{0:MM/dd/yyyy}", item.ExpirationDate));
                expiryDateLabel.SetAppThemeColor(BackgroundColorProperty, ZenColor.PageBackground, ZenColor.PageBackgroundDark);
                expiryDateLabel.HorizontalOptions = LayoutOptions.End;
                popupStack.Children.Add(new InputGrid(new List<View>(new[] { expiryDateHeaderLabel, expiryDateLabel }), columnWidths));
            }

            // Quantity
            var qtyPickerLabel = new PickerInputLabel(Lexicon.GetField("ITEMMASTER", "IMFQTY", true));
            qtyPickerLabel.SetAppThemeColor(BackgroundColorProperty, ZenColor.PageBackground, ZenColor.PageBackgroundDark);
            var qtyLabel = new PickerInputLabel(pickQty.ToString());
            qtyLabel.SetAppThemeColor(BackgroundColorProperty, ZenColor.PageBackground, ZenColor.PageBackgroundDark);
            qtyLabel.HorizontalOptions = LayoutOptions.End;
            popupStack.Children.Add(new InputGrid(new List<View>(new[] { qtyPickerLabel, qtyLabel }), columnWidths));

            var amountToPick = new PickerInputLabel($"{Lexicon.GetField("ITEMMASTER", "IMFQTY", true)} to Pick");
            amountToPick.SetAppThemeColor(BackgroundColorProperty, ZenColor.PageBackground, ZenColor.PageBackgroundDark);
            amountToPick.HorizontalTextAlignment = TextAlignment.Start;
            // Quantity is the ordered total, which can differ from the allocated quantity used for
            // picking.
            var amountOrdered = new PickerInputLabel($"Total {item.Quantity} Ordered");
            amountOrdered.SetAppThemeColor(BackgroundColorProperty, ZenColor.PageBackground, ZenColor.PageBackgroundDark);
            amountOrdered.HorizontalOptions = LayoutOptions.End;
            popupStack.Children.Add(new InputGrid(new List<View>(new[] { amountToPick, amountOrdered }), columnWidths));

            BoxView lineSeperator = new BoxView() { Color = ZenColor.PopupLineSeperator };
            lineSeperator.HeightRequest = 1;
            lineSeperator.WidthRequest = 800;
            popupStack.Children.Add(lineSeperator);

            //Pick Amount
            pickerView = new ItemPicker(false);
            pickerView.PickerEntry.AutomationId = ("PickTOItemPicker");
            pickerView.PickerEntry.SetAppThemeColor(Entry.TextColorProperty, Color.Black, Color.White);
            pickerView.IncrementButton.AutomationId = ("PickTOIncrement");
            pickerView.DecrementButton.AutomationId = ("PickTODecrement");
            // The picker cannot go above the remaining quantity.
            pickerView.PickerEntry.Max = pickQty;
            layout.Children.Add(pickerView);

            if (item.Serialized)
            {
                var serialNumberButton = new SerialScanButton(mScanSerial);

                serialNumberButton.Clicked += (sender2, e2) =>
                {
                    if (serialScanBtnPressed)
                    {
                        return;
                    }
                    serialScanBtnPressed = true;

                    // Available serials are looked up by item master id and location id.
                    Tuple<int, int> availableSerialsKey =
                        new Tuple<int, int>(item.ItemMaster.IMasterId, item.Location.Id);


                    var serialPanel = new PickSerialLayout(TransferOrderItemList.AvailableSerials[availableSerialsKey], pickQty, PickSerials);
                    bool serialBtnClosed = false;

                    // The flag stops a repeated close tap from storing the serials or closing the
                    // popup twice.
                    serialPanel.CloseButton.Clicked += (sender3, e3) =>
                    {
                        if (serialBtnClosed)
                        {
                            return;
                        }
                        serialBtnClosed = true;
                        

                        serialScanBtnPressed = false;
                        // Adopts the popup's serial selection for SavePickItem to check against
                        // the amount picked.
                        PickSerials = serialPanel.Serials;
                        serialPopup.ClosePopupElement();
                    };

                    StackLayout stackLayout = new StackLayout()
                    {
                        Children = { serialPanel }
                    };


                    serialPopup = new PopupElement(null, stackLayout);

                    Navigation.PushModalAsync(serialPopup);

                    // One-time subscription. When the popup reports its status, the serial button
                    // is allowed again and the subscription is removed.
                    MessagingCenter.Subscribe<PopupElement>(this, "PickTOSerialButtonStatus", messageSender => 
                    {
                        serialScanBtnPressed = false;
                        MessagingCenter.Unsubscribe<PopupElement>(this, "PickTOSerialButtonStatus"); 
                    });
                };

                layout.Children.Add(serialNumberButton);
            }

            // Footers 
            layout.Children.Add(
                new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Children = {
                        CancelPickBtn, PickAllBtn, PickBtn
                    }
                });

            // This technique is here because the layout is bigger than the 
            //     screen and needs to be scrollable
            var stackWrap = new ScrollView();

            stackWrap.Content = layout;

            popupStack.Children.Add(stackWrap);

            // On iPhones, the setting changes to the popup view check if the 
            //      search view is focused and deactivate the keyboard
            Device.BeginInvokeOnMainThread(async () =>
            {
                orderSearchBar.Unfocus();
            });

            toPopup = new PopupElement(null, popupStack);
            await this.Navigation.PushModalAsync(toPopup);
        }

        /// <summary>
        /// Records the amount from the open dialog and closes it. Pick All uses the picker's
        /// maximum and Pick uses its text. Serialized lines must have exactly that many serials
        /// chosen.
        /// </summary>
        async void SavePickItem(object sender, EventArgs e)
        {
            bool alertPass = true;
            var alert = new ZenAlert("Picking Confirmation", $"Is the amount {pickerView.PickerEntry.Text} out of {pickerView.PickerEntry.Max} correct?", "Yes", "No");

            // The confirmation shows only when the picker asks for it, and only once. Answering No
            // leaves the dialog open with nothing saved.
            if (pickerView.PickerEntry.ShowAlertForAmountPicked == true)
            {
                await alert.DisplayZenAlert();
                alertPass = alert.Result;
                pickerView.PickerEntry.ShowAlertForAmountPicked = false;
            }

            if (alertPass)
            {
                // Buttons are disabled during the save. Each early return toggles them back.
                ToggleDialogButtons();
                // Relies on the table selection still being the allocation the dialog was opened
                // for.
                var item = (TransferOrderItemAllocation)TransferOrderItemList.Table.SelectedItem;

                var pickedItemKey = new Tuple<int, int, string, DateTime?>(item.TransferOrderItemId, item.Location.Id, item.LotNumber, item.ExpirationDate);

                if (!PickedItems.ContainsKey(pickedItemKey))
                {
                    // Add a new pick item
                    TransferOrderItemPick pickedItem = new TransferOrderItemPick(item);
                    PickedItems.Add(pickedItemKey, pickedItem);
                }

                double plusX = sender == PickAllBtn ? pickerView.PickerEntry.Max : System.Convert.ToDouble(pickerView.PickerEntry.Text);
                if (item.Serialized)
                {
                    // With 3 to pick, 5 chosen serials asks to remove 2 and 1 chosen serial asks
                    // to scan 2 more.
                    if (PickSerials.Count > plusX)
                    {
                        var extra = PickSerials.Count - plusX;
                        await new ZenAlert("", String.Format(mOverScanned, extra.ToString()), mOk, "").DisplayZenAlert();
                        ToggleDialogButtons();
                        return;
                    }
                    else if (PickSerials.Count < plusX)
                    {
                        var extra = plusX - PickSerials.Count;
                        await new ZenAlert("", String.Format(mUnderScanned, extra.ToString()), mOk, "").DisplayZenAlert();
                        ToggleDialogButtons();
                        return;
                    }

                    Tuple<int, int> availableSerialsKey = new Tuple<int, int>(item.ItemMaster.IMasterId, item.Location.Id);
                    foreach (var serial in PickSerials)
                    {
                        PickedItems[pickedItemKey].Serials.Add(serial.SVM.SerialNumber);
                        // Picked serials leave the available pool so later dialogs cannot offer
                        // them again.
                        TransferOrderItemList.AvailableSerials[availableSerialsKey].RemoveAll(s => s.SerialNumber == serial.SVM.SerialNumber);
                    }
                }
                // Emptied after every save so the next dialog starts with no serials.
                PickSerials.Clear();

                PickedItems[pickedItemKey].Quantity += plusX;
                item.PickedQuantity += plusX;

                var locationdetails = LocationToInt(item.Location.Name);

                long[] parameters = new[] { (long)(item.ItemMaster.IMasterId), (long)(item.TransferOrderItemId) };

                MessagingCenter.Send(this, "updatePickItem" + parameters[1].ToString(), parameters);

                // Closing also ends the search cycle and refocuses the search bar.
                ClosePickItemDialog(sender, e);
            }
        }


        /// <summary>
        /// Used by Cancel and after a save. It resets the camera flag, unhooks the pick handlers,
        /// clears the search, and closes both the popup layout and the modal dialog.
        /// </summary>
        async void ClosePickItemDialog(object sender, EventArgs e)
        {
            cameraUsed = false;
            RemoveSearchUnfocusEvent();
            Popup.DismissPopup();
            toPopup.ClosePopupElement();
        }

        /// <summary>
        /// Flips rather than sets, so calls must come in pairs. SavePickItem disables the buttons
        /// at its start, and each early return flips them back on.
        /// </summary>
        void ToggleDialogButtons()
        {
            CancelPickBtn.IsEnabled = !CancelPickBtn.IsEnabled;
            PickAllBtn.IsEnabled = !PickAllBtn.IsEnabled;
            PickBtn.IsEnabled = !PickBtn.IsEnabled;
        }
        #endregion

        /// <summary>
        /// Loads every localized string the page shows. Several are composed from a field or
        /// concept name taken from the lexicon.
        /// </summary>
        void InitLexicon()
        {
            //Page Title
            mTitle = App.GetString("ClaimOrder");
            mTitle2 = App.GetString("CurrentlyPicking");

            //Button Text
            mClaim = App.GetString("Claim");
            mRemoveClaim = App.GetString("RemoveClaim");

            //Alert
            mAlreadyClaimed = App.GetString("AlreadyClaimed");

            var transferorder = App.GetString("TransferOrder");
            mAlreadyClaimedMessage = String.Format(App.GetString("AlreadyClaimedMessageCO"), transferorder);
            mClaimFailed = string.Format(App.GetString("PickClaimFailure"), transferorder);
            mUnClaimFailed = string.Format(App.GetString("PickUnClaimFailure"), transferorder);
            mOk = App.GetString("Ok");
            mCancel = App.GetString("Cancel");


            //Item Picker Placeholder
            var itemMasterSKU = Lexicon.GetField("ITEMMASTER", "IMFSKU");
            mSearchBy = string.Format(App.GetString("PickOrderItemSearch"), itemMasterSKU);

            //Serialize Button Text
            var serialNo = Lexicon.GetField("ITEMMASTER", "IMFSERIALNO");
            var tempSerial = String.Format(App.GetString("ScanSerial"), serialNo);
            // The serial button caption is the single-serial text with "s" appended.
            mScanSerial = tempSerial + "s";
            var tempScan = String.Format(App.GetString("ScanMore"), serialNo);
            // The "{0}" is left in place for SavePickItem to fill with the number of serials to
            // remove or add.
            mOverScanned = App.GetString("Remove") + " {0} " + tempScan;
            mUnderScanned = App.GetString("Scan") + " {0} " + tempScan;


            //Amount Popup Screen 
            mPick = App.GetString("Pick");
            mPickAll = App.GetString("PickAll");
            mExpiryDate = App.GetString("ExpiryDate");


            mConfirmPick = App.GetString("ConfirmPick");
            mPickError = App.GetString("PickError");
            mPickClaimError = String.Format(App.GetString("PickClaimError"), transferorder);
            mFullyPicked = String.Format(App.GetString("FullyPicked"), Lexicon.GetConcept("ITEMMASTER"));

            mError = App.GetString("Error");
            mConnectionError = App.GetString("ConnectionError");

            mFailedToScan = App.GetString("FailedToScan");
            mPermissionDenied = App.GetString("PermissionDenied");
            mCameraOptional = App.GetString("CameraOptional");

            mSearchFailed = App.GetString("SearchFailed");
            mSearchComplete = App.GetString("SearchComplete");
            mItemFound = App.GetString("ItemFound");
            mItemNotInList = App.GetString("ItemNotInList");

            mOrderNotFullyAllocated = App.GetString("OrderNotFullyAllocated");

            // Column header for the order number, with ": " appended.
            mTransferOrderNumberHeader = $"{Lexicon.GetField("TRANSFERORDER", "COFTRANSFERNO", true)}: ";

            offlineToRootTitle = App.GetString("OfflineCurrentPageToRootHeader");
            offlineToRootMessage = App.GetString("OfflineCurrentPageToRootBody");
            offlineToRootAccept = App.GetString("Ok");
        }

    }
}
