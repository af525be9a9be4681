/*
 * Runs the picking screen for one customer order. The user claims the order, then finds allocated
 * lines by camera scan, typing or dropdown choice, enters a quantity (plus serials for serialized
 * items) in a modal popup, and finally confirms. Picks build up in the PickedItems dictionary,
 * keyed by order item, location, lot and expiry, so repeated picks on the same line add up;
 * nothing is sent until Confirm Pick. Search text flows from ItemMasterComboBox_TextChanged to
 * CheckItemsPicked, which selects the first line with quantity left. The table's ItemSelected
 * handler, attached just before by SearchUnfocusTask, then opens the quantity dialog or adds one
 * unit in one-to-one mode, and RemoveSearchUnfocusEvent detaches it again. Claiming, unclaiming
 * and confirming go through RestManager, with offline fallbacks when an OfflineException is
 * thrown.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.SimpleAudioPlayer;
using Xamarin.Essentials;
using Xamarin.Forms;
using ZXing;
using ZXing.Mobile;
using Pelviria.Classes;
using Pelviria.Data;
using Pelviria.Elements;
using Pelviria.Lang;
using Pelviria.Rest;
using Pelviria.Views;
using Pelviria.Views.Elements;
using Pelviria.Views.Elements.DataLists.Cells;
using ItemMaster = Pelviria.Data.ItemMaster;

namespace Pelviria
{
    /// <summary>
    /// Page for picking a single customer order. Picking is refused until the current user holds
    /// the claim (_Claimed).
    /// </summary>
    public class PickCOPage : ContentPage
    {
        /// <summary>
        /// The list of the order's allocated lines. It is static and public, and each new page
        /// instance replaces it in its constructor, so the latest page owns it.
        /// </summary>
        public static PickItemDataListLoadable CustomerOrderItemList;

        string mTitle;
        string mTitle2;
        string mSearchBy;
        string mClaim;
        string mRemoveClaim;

		string mAlreadyClaimed;
		string mAlreadyClaimedMessage;

        string mOk;
        string mClaimFailed;
        string mUnClaimFailed;

		string mScanSerial;
		string mOverScanned;
		string mUnderScanned;
		string mCancel;
		string mConfirmPick;
		string mPick;
		string mPickAll;
		string mPickError;
		string mPickClaimError;
		string mFullyPicked;
		string mExpiryDate;

		string mError;
		string mConnectionError;

        string mFailedToScan;
        string mCameraOptional;
        string mPermissionDenied;

        string mSearchFailed;
        string mSearchComplete;
        string mItemNotInList;
        string mItemFound;

        string mOrderNotFullyAllocated;

        string mPickingConfirmationHeader;
        string mPickingConfirmationBody;
        string mYes;
        string mNo;
        string mInformationRequiredHeader;
        string mInformationRequiredBody;

        string offlineToRootTitle;
        string offlineToRootMessage;
        string offlineToRootAccept;

        /// <summary>
        /// Gates every pick path (PickOneToOne and ShowPickItemDialog). Only ClaimOrder and
        /// UnClaimOrder change it after construction.
        /// </summary>
        bool _Claimed;
        int _CustomerOrderId;

        /// <summary>
        /// Toggles between claim and remove-claim. It is disabled while a request runs and
        /// re-enabled from the main-thread callback of ClaimOrder or UnClaimOrder.
        /// </summary>
        SaveDialogButton ClaimBtn;
        SaveDialogButton ConfirmPickBtn;
        CancelDialogButton CancelBtn;
        PopupCancelButton CancelPickBtn;
        EnhancedButton PickAllBtn;
        EnhancedButton PickBtn;

        /// <summary>
        /// Holds "PickItemListPortrait" or "PickItemListLandscape". OnSizeAllocated sends it as the
        /// MessagingCenter message name.
        /// </summary>
        public static string ScreenMode = "PickItemListPortrait";
        StackLayout content;
        ScrollView scrollPop;
        NumberPicker Picker;
        ItemPicker pickerView;
        XLabs.Forms.Controls.PopupLayout Popup;

        //serial variables
        Dictionary<Tuple<int, int, string, DateTime?>, CustomerOrderItemPick> PickedItems;
        /// <summary>
        /// Serials chosen in the serial popup for the line currently in the pick dialog.
        /// SavePickItem checks their count against the quantity and then clears the list.
        /// </summary>
        ObservableList<SerialViewModelContainer> PickSerials;
        Image Barcode;
        /// <summary>
        /// Pair of item master id and customer order item id. It is sent as the payload of the
        /// "updatePickItem" message after each pick.
        /// </summary>
        long[] incrementTextOnClaimScreenArr;

        /// <summary>
        /// Checks the camera permission first and prompts the user only when it is not already
        /// granted. The returned status is whatever the check or the request produced.
        /// </summary>
        public async Task<PermissionStatus> CameraPermissionAtRuntime()
        {
            var status = await Permissions.CheckStatusAsync<Permissions.Camera>();

            if (status != PermissionStatus.Granted)
            {
                status = await Permissions.RequestAsync<Permissions.Camera>();
            }

            return status;
        }

        /// <summary>
        /// Builds a new Command on each read. A successful scan writes the barcode text into the
        /// search bar, where the text-change handler takes over. It also sets cameraScanned, which
        /// makes SearchUnfocusTask open the full dialog even in one-to-one mode.
        /// </summary>
        public Command Scan
        {
            get
            {
                return new Command(async () =>
                {
                    // Check permission
                    camAccess = await CameraPermissionAtRuntime();

                    if (camAccess == PermissionStatus.Granted)
                    {
                        // Initialize scanner
                        MobileBarcodeScanner scanner = new MobileBarcodeScanner();
                        scanner.AutoFocus();
                        // A null result means the scan produced nothing, for example when it was
                        // cancelled, and the user gets the failed-to-scan alert.
                        var result = await scanner.Scan();
                        if (result != null)
                        {
                            cameraScanned = true;
                            orderSearchBar.SearchBar.Text = result.Text;
                        }
                        else
                        {
                            await new ZenAlert("", mFailedToScan, mOk).DisplayZenAlert();
                        }
                    }
                    else
                    {
                        await new ZenAlert(mPermissionDenied, mCameraOptional, mOk).DisplayZenAlert();
                    }
                });
            }
        }

        /// <summary>
        /// Snapshot of the one-to-one scanning setting, taken when the page object is created.
        /// </summary>
        byte OneToOneStatus = App.Settings.enableonetoonescanning;
        PermissionStatus camAccess;
        /// <summary>
        /// True from a camera scan until PlayAudioAlert or ClosePickItemDialog resets it. While
        /// true, a found line opens the quantity dialog instead of adding a single unit.
        /// </summary>
        bool cameraScanned = false;
        /// <summary>
        /// Blocks a second serial popup while one is open. The serial popup's close button, the
        /// "PickCOSerialButtonStatus" message and OnAppearing reset it.
        /// </summary>
        bool serialScannedBtnPressed = false;
        bool OppositeChecker = false;
        /// <summary>
        /// Public static so the search bar stays reachable beyond this instance, like
        /// CustomerOrderItemList. Each constructor replaces it.
        /// </summary>
        public static ComboBox<ComboBoxListData> orderSearchBar;
        List<ItemMaster> comboBoxItemMasterData;
        List<ComboBoxListData> comboData;

        PopupElement coPopup;
        PopupElement serialPopup;

        /// <summary>
        /// searchWidthSet limits the 100-unit narrowing in OnAppearing to the first appearance.
        /// searchWidthReset asks OnSizeAllocated to resize once after a landscape appearance.
        /// </summary>
        bool searchWidthSet = false;
        bool searchWidthReset = false;

        //Rest api objects
        static Order RestOrder;
        /// <summary>
        /// RestOrder is static, so the order passed in is shared by every method here. ClaimOrder,
        /// UnClaimOrder and ConfirmPickItems update it in place.
        /// </summary>
        public PickCOPage(int customerOrderId, string customerOrderNumber, bool claimed, ref Order restOrder)
        {
			RestOrder = restOrder;
            // Must run first: the title, button texts and the offline message below all read the
            // strings this fills in.
            InitLexicon();
            // Without internet the page asks to go back to the home page, but construction still
            // continues to the end.
            if (Xamarin.Essentials.Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                GenericPageRefresh.NavigateToHomePageFromCurrentPage(this, offlineToRootTitle, offlineToRootMessage, offlineToRootAccept);
            }

            IPhoneManager.SetSafeZoneArea(this);

            _Claimed = claimed;
            this.Title = _Claimed ? mTitle2 : mTitle;

            this.SetAppThemeColor(BackgroundColorProperty, ZenColor.PageBackground, ZenColor.PageBackgroundDark);

            _CustomerOrderId = customerOrderId;

            PickedItems = new Dictionary<Tuple<int, int, string, DateTime?>, CustomerOrderItemPick>();
            PickSerials = new ObservableList<SerialViewModelContainer>();
            // The lines load on a background task so the constructor does not wait. EndRefresh is
            // marshalled to the main thread because it touches the table UI.
            CustomerOrderItemList = new PickItemDataListLoadable(customerOrderId);
            Task.Run(async () =>
            {
                await CustomerOrderItemList.LoadDataListAsync();
                Device.BeginInvokeOnMainThread(() => CustomerOrderItemList.Table.EndRefresh());
            });

            // A direct tap always opens the quantity dialog, whatever the one-to-one setting. Only
            // search-driven selection goes through SearchUnfocusTask.
            CustomerOrderItemList.Table.ItemTapped += ShowPickItemDialog;

            SettingsToolBarMenu addSettingsToolbarMenu = new SettingsToolBarMenu();
            addSettingsToolbarMenu.AddSettingsToolBar(this);


            PageHeaderLabel customerOrderNumberLabel = new PageHeaderLabel(Lexicon.GetField("CUSTOMERORDER", "COFORDERNO", true) + ":");
            customerOrderNumberLabel.SetAppThemeColor(BackgroundColorProperty, ZenColor.PageBackground, ZenColor.PageBackgroundDark);
            PageHeaderLabel customerOrderNumberValue = new PageHeaderLabel(customerOrderNumber);
            customerOrderNumberValue.SetAppThemeColor(BackgroundColorProperty, ZenColor.PageBackground, ZenColor.PageBackgroundDark);
            customerOrderNumberValue.HorizontalTextAlignment = TextAlignment.Start;

            ClaimBtn = new SaveDialogButton(_Claimed ? mRemoveClaim : mClaim);
            // The button stays disabled until the claim or unclaim callback re-enables it, so a
            // second tap cannot start an overlapping request.
            ClaimBtn.Clicked += async (object sender, EventArgs e) =>
            {
                ClaimBtn.IsEnabled = false;
                if (_Claimed)
                {
                    await UnClaimOrder();

                    // UnClaimOrder can turn this back on from its failure branch, which runs in a
                    // callback queued on the main thread.
                    ConfirmPickBtn.IsEnabled = false;

                }
                else
                {
                    await ClaimOrder();
                }
            };

            // Column weights 15/45/40 for the order-number label, its value and the claim button.
            InputGrid topGrid = new InputGrid(new List<View>() { customerOrderNumberLabel, customerOrderNumberValue, ClaimBtn }, new List<int>() { 15, 45, 40 });

            // The dropdown lists every item master from local storage, not only the items on this
            // order. RowText shows the SKU and Id carries the item master id that
            // ItemMasterComboBox_ItemSelected uses.
            comboBoxItemMasterData = ItemMasterDataAccess.GetItemMasters();
            comboData = new List<ComboBoxListData>();
            foreach (var im in comboBoxItemMasterData)
            {
                comboData.Add(new ComboBoxListData()
                {
                    RowText = im.imastersku,
                    Id = im.imasterid
                });
            }

            // The same TextChanged handler is passed for both text callbacks the combo box takes.
            orderSearchBar = new ComboBox<ComboBoxListData>(
                comboData,
                ItemMasterComboBox_TextChanged,
                ItemMasterComboBox_TextChanged,
                ItemMasterComboBox_GainedFocus,
                ItemMasterComboBox_ItemSelected);


            orderSearchBar.SearchBar.Placeholder = App.GetString("ScanOrSearchItems");
            orderSearchBar.VerticalOptions = LayoutOptions.StartAndExpand;
            orderSearchBar.HorizontalOptions = LayoutOptions.FillAndExpand;
            orderSearchBar.SearchBar.HorizontalTextAlignment = TextAlignment.Start;

            Barcode = new Image
            {
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.Start,
                Source = "BarcodeScan.png",
            };
            // Tapping the barcode image runs the Scan command.
            Barcode.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = Scan
            });
            var searchStack = new StackLayout() { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.Fill, Padding = new Thickness(0, 0, 0, 0), Children = { orderSearchBar, Barcode } };

            CancelBtn = new CancelDialogButton(mCancel);
            CancelBtn.WidthRequest = 125;
            CancelBtn.Clicked += NavBack;
            CancelBtn.BackgroundColor = ZenColor.ZenCharcoalGray;
            CancelBtn.TextColor = Color.White;
            ConfirmPickBtn = new SaveDialogButton(mConfirmPick);
            ConfirmPickBtn.WidthRequest = 175;
            ConfirmPickBtn.Clicked += ConfirmPickItems;
            // Confirming starts enabled only if the order was already claimed when the page
            // opened.
            ConfirmPickBtn.IsEnabled = _Claimed;
            ConfirmPickBtn.TextColor = Color.White;
            var controlStack = new StackLayout() { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.End, Children = { CancelBtn, ConfirmPickBtn } };

            // The orange partial-allocation banner shows only when the order is partially
            // allocated. The negative top margin pulls it up against the header grid.
            var partiialIconStack = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(0, -20, 0, 0),
                Spacing = 0,
                IsVisible = restOrder.PartiallyAllocated
            };
            var partialErrorIcon = new Image() { Source = "PartialAllocationError.png", HorizontalOptions = LayoutOptions.Start, BackgroundColor = Color.Orange };
            var partialError = new Label()
            {
                Text = mOrderNotFullyAllocated,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = Color.Orange,
                TextColor = Color.White,
                WidthRequest = 165,
                Padding = new Thickness(10, 5, 0, 5)
            };
            partiialIconStack.Children.Add(partialErrorIcon);
            partiialIconStack.Children.Add(partialError);
            Popup = new XLabs.Forms.Controls.PopupLayout(true);

            content = null;
            // With the barcode setting on, the layout includes the partial-allocation banner.
            // Otherwise the banner is left out, and the scan image is disabled and shows a
            // different icon.
            if (App.Settings.enablebarcodeapplication == 1)
            {
                Barcode.IsVisible = true;

                content = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.Fill,
                    Padding = new Thickness(20, 0, 20, 20),
                    Children =
                    {
                        topGrid,
                        partiialIconStack,
                        searchStack,
                        CustomerOrderItemList,
                        controlStack,
                    }
                };
            }
            else
            {
                Barcode.IsEnabled = false;

                Barcode.Source = "menuIconSmall.png";
                content = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.Fill,
                    Padding = new Thickness(20, 0, 20, 20),
                    Children =
            {
                topGrid,
                searchStack,
                CustomerOrderItemList,
                controlStack,
            }
                };
            }
            Popup.Content = content;

            // The three dialog buttons are created once and reused by every pick dialog, so their
            // enabled state carries over between dialogs.
            CancelPickBtn = new PopupCancelButton(mCancel);
            CancelPickBtn.Clicked += ClosePickItemDialog;
            // Pick All and Pick share SavePickItem, which tells them apart by comparing sender
            // with PickAllBtn.
            PickAllBtn = new PopupAllButton(mPickAll);
            PickAllBtn.SetAppThemeColor(BackgroundColorProperty, ZenColor.ZenCharcoalGray, ZenColor.ZenBlueGray);
            PickAllBtn.TextColor = Color.White;
            PickAllBtn.Clicked += SavePickItem;
            PickBtn = new PopupSaveButton(mPick);
            PickBtn.Clicked += SavePickItem;

            Content = content;
        }

        /// <summary>
        /// Attaches the handler that the next table selection will run. With one-to-one setting 1
        /// and no camera scan, it attaches PickOneToOne (one unit per scan); in every other case it
        /// attaches ShowPickItemDialog. For example, setting 1 with cameraScanned true opens the
        /// dialog. Each call adds a subscription with +=, so the code relies on
        /// RemoveSearchUnfocusEvent running between calls.
        /// </summary>
        private void SearchUnfocusTask()
        {
            if (App.Settings.enableonetoonescanning != 1 || (App.Settings.enableonetoonescanning == 1 && cameraScanned))
            {
                CustomerOrderItemList.Table.ItemSelected += ShowPickItemDialog;
            }
            if (App.Settings.enableonetoonescanning == 1 && !cameraScanned)
            {
                CustomerOrderItemList.Table.ItemSelected += PickOneToOne;
            }
        }

        /// <summary>
        /// Resets the search state after a pick attempt. Both handlers are removed first (removing
        /// one that is absent does nothing), so clearing the selection afterwards is not routed to
        /// them. The search text is cleared unless keepSearch is true, and focus returns to the
        /// search bar after 100 ms on the main thread.
        /// </summary>
        private void RemoveSearchUnfocusEvent(bool keepSearch = false)
        {
            CustomerOrderItemList.Table.ItemSelected -= ShowPickItemDialog;
            CustomerOrderItemList.Table.ItemSelected -= PickOneToOne;

            if (!keepSearch)
            {
                orderSearchBar.SearchBar.Text = string.Empty;
            }
            CustomerOrderItemList.Table.SelectedItem = null;

            Device.BeginInvokeOnMainThread(async () =>
            {
                await Task.Delay(100);
                orderSearchBar.Focus();
            });
        }

        /// <summary>
        /// For the item-not-in-list message it plays no sound: it only resets selection handlers
        /// and the camera flag, and keeps the typed text so the user can correct it. For any other
        /// message it plays the alert sound for about 150 ms, vibrates, shows the fully-picked
        /// alert, then clears the search.
        /// </summary>
        private async void PlayAudioAlert(string message)
        {
            if (message == mItemNotInList)
            {
                RemoveSearchUnfocusEvent(true);
                cameraScanned = false;
            }
            else
            {
                var player = CrossSimpleAudioPlayer.Current;
                player.Load("AlertSound.wav");
                // Play runs on a background task. After the 150 ms delay the same player is
                // stopped, which keeps the alert short.
                Task.Run(() =>
                {
                    player.Play();
                });

                await Task.Delay(150);
                player.Stop();
                // Vibration can throw, for example on devices without the feature, and the alert
                // must still be shown, so any exception is ignored.
                try
                {
                    Vibration.Vibrate();
                }
                catch (Exception)
                {
                }
                await new ZenAlert(mSearchComplete, mFullyPicked, mOk).DisplayZenAlert();

                orderSearchBar.SearchBar.Text = string.Empty;
                RemoveSearchUnfocusEvent();
                cameraScanned = false;
            }
        }

        /// <summary>
        /// Re-entering the page clears the serial-popup guard. On the first appearance the search
        /// bar is narrowed by 100 to make room for the scan image, for example from width 400 to a
        /// request of 300.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            serialScannedBtnPressed = false;

            // Appearing in landscape flags a one-time width adjustment for the next
            // OnSizeAllocated.
            if (ScreenMode == "PickItemListLandscape")
            {
                searchWidthReset = true;
            }
            if (!searchWidthSet)
            {
                searchWidthSet = true;
                orderSearchBar.WidthRequest = orderSearchBar.Width - 100;
            }
        }

        /// <summary>
        /// Orientation is judged only by comparing width with height. Dialog button fonts switch to
        /// Small at widths of 480 or less. The resulting ScreenMode is broadcast as the message
        /// name, so subscribers listen per orientation.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);


            if (width > height)
            {
                ScreenMode = "PickItemListLandscape";
            }
            else
            {
                ScreenMode = "PickItemListPortrait";
            }
            // Runs once per landscape appearance when the barcode feature is on. Both sizes come
            // from the search bar's current Width: with Width 500 the search bar requests 400 and
            // the dropdown 550.
            if (App.Settings.enablebarcodeapplication == 1 && searchWidthReset)
            {
                searchWidthReset = false;
                orderSearchBar.SearchBar.WidthRequest = orderSearchBar.SearchBar.Width - 100;
                orderSearchBar.DropDown.WidthRequest = orderSearchBar.SearchBar.Width + 50;
            }

            if (width <= 480)
            {
                CancelPickBtn.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Button));
                PickAllBtn.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Button));
                PickBtn.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Button));
            }
            else
            {
                CancelPickBtn.FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Button));
                PickAllBtn.FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Button));
                PickBtn.FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Button));
            }

            MessagingCenter.Send<PickCOPage>(this, ScreenMode);
        }

        /// <summary>
        /// Handles an EntryKeyboardToggle search. Empty text clears the filter. "IM+" followed by a
        /// number is treated as an item master id, so "IM+42" looks up id 42. Other text filters
        /// the lines, and an unfocused search with no hits raises the not-in-list alert.
        /// </summary>
        private async void SearchOrderItems(object sender, EventArgs args)
        {
            EntryKeyboardToggle orderItemSearchEntry = (EntryKeyboardToggle)sender;
            bool isEmpty = string.IsNullOrWhiteSpace(orderItemSearchEntry.Text);

            if (isEmpty)
            {
                CustomerOrderItemList.ClearSearch();
            }
            else if (orderItemSearchEntry.Text.StartsWith("IM+"))
            {
                // Strips the three-character "IM+" prefix. If the rest does not parse as an
                // integer, value stays 0 and nothing further happens.
                var searchText = orderItemSearchEntry.Text.Substring(3, orderItemSearchEntry.Text.Length - 3);
                if (searchText != "")
                {
                    int value = 0;
                    try
                    {
                        value = Convert.ToInt32(searchText);
                    }
                    catch (Exception)
                    {
                    }

                    // Because & binds looser than ==, this reads as: value is positive and the
                    // entry is not focused. The lookup therefore waits until input has finished.
                    if (value > 0 & !orderItemSearchEntry.IsFocused == true)
                    {
                        try
                        {
                            var thisIm = ItemMasterDataAccess.GetItemMasterById(value);
                            if (thisIm != null)
                            {
                                CheckItemsPicked(0, CustomerOrderItemList._Items, "ID", null, thisIm.imasterid);
                            }
                        }
                        catch (Exception)
                        {
                            await Task.Run(() =>
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    PlayAudioAlert(mItemNotInList);
                                });
                            });
                        }
                    }
                }
            }
            else if (CustomerOrderItemList.SearchOrderItems(orderItemSearchEntry.Text) < 1 && (orderItemSearchEntry.Text != "I" && orderItemSearchEntry.Text != "IM" && orderItemSearchEntry.Text != "IM+") && !orderItemSearchEntry.IsFocused)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    PlayAudioAlert(mItemNotInList);
                });
            }
        }

        /// <summary>
        /// Main search handler for the combo box. While focused, it live-filters both the order
        /// lines and the dropdown. Once unfocused, as after a scan fills the field, it looks for an
        /// exact item master match and picks against it.
        /// </summary>
        private void ItemMasterComboBox_TextChanged(object sender, EventArgs e)
        {
            var orderItemSearchEntry = (ComboBoxEntry)sender;
            // The dropdown is shown only while the entry has focus.
            orderSearchBar.DropDown.IsVisible = orderItemSearchEntry.IsFocused ? true : false;

            bool isEmpty = string.IsNullOrWhiteSpace(orderItemSearchEntry.Text);

            if (isEmpty)
            {
                CustomerOrderItemList.ClearSearch();
                orderSearchBar.DropDown.ItemsSource = comboData;
                // The dropdown height is capped at three rows: 2 items give 2 rows, 10 items give
                // 3.
                orderSearchBar.DropDown.HeightRequest = comboData.Count < 3
                    ? orderSearchBar.DropDown.RowHeight * comboData.Count
                    : orderSearchBar.DropDown.RowHeight * 3;
            }
            else if (orderItemSearchEntry.Text.StartsWith("IM+"))
            {
                // "IM+" codes are turned into the item's SKU by rewriting the text, so the
                // exact-match branch handles the SKU on the following text change.
                var searchText = orderItemSearchEntry.Text.Substring(3, orderItemSearchEntry.Text.Length - 3);
                try
                {
                    var thisIm = ItemMasterDataAccess.GetItemMasterById(Convert.ToInt32(searchText));
                    orderItemSearchEntry.Text = thisIm.imastersku;
                }
                catch (Exception)
                {
                    // A bad id or a missing item master (null, so reading imastersku throws) ends
                    // here. When unfocused, the search is reset.
                    if (!orderItemSearchEntry.IsFocused)
                    {
                        RemoveSearchUnfocusEvent();
                    }
                }
            }
            else
            {
                string textToLower = orderItemSearchEntry.Text.ToLower();
                if (orderItemSearchEntry.IsFocused)
                {
                    CustomerOrderItemList.SearchOrderItems(orderItemSearchEntry.Text);
                    // A case-insensitive substring match over SKU, UPC and the five user fields,
                    // so "ab" matches a SKU of "XAB1".
                    var filteredList = comboBoxItemMasterData.FindAll(im =>
                        im.imastersku.ToLower().Contains(textToLower) ||
                        im.imasterupc.ToLower().Contains(textToLower) ||
                        im.userfield1.ToLower().Contains(textToLower) ||
                        im.userfield2.ToLower().Contains(textToLower) ||
                        im.userfield3.ToLower().Contains(textToLower) ||
                        im.userfield4.ToLower().Contains(textToLower) ||
                        im.userfield5.ToLower().Contains(textToLower)
                    );

                    var filteredComboBoxData = new List<ComboBoxListData>();

                    foreach (var im in filteredList)
                    {
                        filteredComboBoxData.Add(new ComboBoxListData()
                        {
                            RowText = im.imastersku,
                            Id = im.imasterid
                        });
                    }
                    orderSearchBar.DropDown.ItemsSource = filteredComboBoxData;
                    orderSearchBar.DropDown.HeightRequest = filteredList.Count < 3
                        ? orderSearchBar.DropDown.RowHeight * filteredList.Count
                        : orderSearchBar.DropDown.RowHeight * 3;
                    if (filteredComboBoxData.Count > 0)
                    {
                        orderSearchBar.DropDown.ScrollTo(filteredComboBoxData[0], ScrollToPosition.Start, false);
                    }
                }
                else
                {
                    // The unfocused branch needs an exact case-insensitive match on any of the
                    // same seven fields, and takes the first item master found.
                    var foundIm = comboBoxItemMasterData.Find(im =>
                        im.imastersku.ToLower().Equals(textToLower) ||
                        im.imasterupc.ToLower().Equals(textToLower) ||
                        im.userfield1.ToLower().Equals(textToLower) ||
                        im.userfield2.ToLower().Equals(textToLower) ||
                        im.userfield3.ToLower().Equals(textToLower) ||
                        im.userfield4.ToLower().Equals(textToLower) ||
                        im.userfield5.ToLower().Equals(textToLower)
                    );
                    if (foundIm != null)
                    {
                        // The loop finds the same object as foundIm and picks by its id. The
                        // table, disabled on focus gain, is re-enabled afterwards.
                        foreach (ItemMaster im in comboBoxItemMasterData)
                        {
                            if (im == foundIm)
                            {
                                CheckItemsPicked(0, CustomerOrderItemList._Items, "ID", null, im.imasterid);
                                CustomerOrderItemList.IsEnabled = true;
                                break;
                            }
                        }
                    }
                    else
                    {
                        // No match: the not-in-list path keeps the text, and the table is
                        // re-enabled before returning.
                        PlayAudioAlert(mItemNotInList);
                        CustomerOrderItemList.IsEnabled = true;
                        return;
                    }
                }
            }

        }
        /// <summary>
        /// Disables the table while the user types, so taps cannot pick during a search. Clearing
        /// the dropdown selection lets the same row raise ItemSelected again. With empty text,
        /// focus is moved back onto the inner search bar.
        /// </summary>
        private void ItemMasterComboBox_GainedFocus(object sender, EventArgs e)
        {
            CustomerOrderItemList.IsEnabled = false;
            if (orderSearchBar.DropDown.SelectedItem != null)
            {
                orderSearchBar.DropDown.SelectedItem = null;
            }
            var orderItemSearchEntry = (ComboBoxEntry)sender;
            bool isEmpty = string.IsNullOrEmpty(orderItemSearchEntry.Text) ||
                string.IsNullOrWhiteSpace(orderItemSearchEntry.Text);
            if (isEmpty)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    orderSearchBar.Unfocus();
                    orderSearchBar.DropDown.Unfocus();
                    orderSearchBar.SearchBar.Focus();
                });

            }
        }
        /// <summary>
        /// Handles a dropdown choice by picking against the chosen item master id. If SelectedItem
        /// is null, reading selected.Id throws, the catch swallows it, and nothing is picked.
        /// Either way the search bar is unfocused afterwards.
        /// </summary>
        private void ItemMasterComboBox_ItemSelected(object sender, EventArgs e)
        {
            try
            {
                var selected = (ComboBoxListData)orderSearchBar.DropDown.SelectedItem;
                // The text is cleared before picking, so the chosen row does not also go through
                // the text-search path.
                orderSearchBar.SearchBar.Text = string.Empty;
                CheckItemsPicked(0, CustomerOrderItemList._Items, "ID", null, selected.Id);
            }
            catch (Exception)
            {
            }

            Device.BeginInvokeOnMainThread(() =>
            {
                orderSearchBar.Unfocus();
            });
        }

        /// <summary>
        /// Linear scan from index for the first line matching on the mode named by checker: "ID"
        /// compares IMasterId, "SKU" compares SKU ignoring case, and any other value compares UPC.
        /// It returns -1 when nothing matches or index is already past the end. For example, with
        /// ids [5,7,7], id 7 and index 0 it returns 1.
        /// </summary>
        private int FindIndexOfSku(int index, List<CustomerOrderItemAllocation> items, string checker, string code = null, int id = -1)
        {
            while (index < items.Count)
            {
                if (checker == "ID")
                {
                    if (items[index].ItemMaster.IMasterId == id)
                    {
                        return index;
                    }
                    else
                    {
                        index++;
                    }
                }
                else if (checker == "SKU")
                {
                    if (items[index].ItemMaster.SKU.Equals(code, StringComparison.OrdinalIgnoreCase))
                    {
                        return index;
                    }
                    else
                    {
                        index++;
                    }
                }
                else
                {
                    if (items[index].ItemMaster.UPC.Equals(code, StringComparison.OrdinalIgnoreCase))
                    {
                        return index;
                    }
                    else
                    {
                        index++;
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// First narrows items to the lines for the item. Because the search then runs on that
        /// filtered list, a start index of 0 yields 0 whenever any line matched, and -1 raises the
        /// not-in-list alert. From there, "ID" goes to ExecutePickingByID and the code-based modes
        /// go to ExecutePickingByCode, both working over the filtered list.
        /// </summary>
        private async void CheckItemsPicked(int index, List<CustomerOrderItemAllocation> items, string checker,
            string code = null, int id = -1)
        {
            List<CustomerOrderItemAllocation> matchingItems = new List<CustomerOrderItemAllocation>();
            if (code != null)
            {
                if (checker == "SKU")
                {
                    matchingItems = items.FindAll(filteredItem => filteredItem.ItemMaster.SKU.Equals(code, StringComparison.OrdinalIgnoreCase));
                }
                else
                {
                    matchingItems = items.FindAll(filteredItem => filteredItem.ItemMaster.UPC.Equals(code, StringComparison.OrdinalIgnoreCase));
                }
            }
            else
            {
                matchingItems = matchingItems = items.FindAll(filteredItem => filteredItem.ItemMaster.IMasterId == id);
            }

            var position = code == null
                ? FindIndexOfSku(index, matchingItems, checker, null, id)
                : FindIndexOfSku(index, matchingItems, checker, code, id);

            if (position != -1)
            {
                if (checker == "ID")
                {
                    ExecutePickingByID(position, matchingItems, id);
                }
                else
                {
                    ExecutePickingByCode(position, matchingItems, checker, code);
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
        /// Walks the matching lines from index, recursing one step at a time, until it finds a line
        /// with quantity left. Remaining is the allocation minus what this page has already picked
        /// for that line's key. For example, lines allocated 5 (picked 5) and 3 (picked 1) skip the
        /// first and select the second with 2 left. When no line has any left, the fully-picked
        /// alert sounds.
        /// </summary>
        private async void ExecutePickingByCode(int index, List<CustomerOrderItemAllocation> items, string checker,
                string code)
        {
            CustomerOrderItemAllocation item = items[index];
            Tuple<int, int, string, DateTime?> bin_lot = new Tuple<int, int, string, DateTime?>
                (item.CustomerOrderItemId, item.Location.Id, item.LotNumber, item.ExpirationDate);
            double alreadyPicked = PickedItems.ContainsKey(bin_lot) ? PickedItems[bin_lot].Quantity : 0;

            double pickQty = item.AllocatedQuantity - alreadyPicked;
            var itemCode = checker == "SKU" ? item.ItemMaster.SKU : item.ItemMaster.UPC;

            if (pickQty > 0 && itemCode.Equals(code, StringComparison.OrdinalIgnoreCase))
            {
                // The line is selected only once the search bar is unfocused. SearchUnfocusTask
                // attaches the selection handler first, so setting SelectedItem is what opens the
                // dialog or records the one-to-one pick.
                if (!orderSearchBar.IsFocused)
                {
                    SearchUnfocusTask();
                    CustomerOrderItemList.Table.SelectedItem = item;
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
        /// Same walk as ExecutePickingByCode, but it matches the item master id. A line qualifies
        /// only if it still has quantity remaining against PickedItems.
        /// </summary>
        private async void ExecutePickingByID(int index, List<CustomerOrderItemAllocation> items, int id)
        {
            CustomerOrderItemAllocation item = items[index];
            Tuple<int, int, string, DateTime?> bin_lot = new Tuple<int, int, string, DateTime?>
                (item.CustomerOrderItemId, item.Location.Id, item.LotNumber, item.ExpirationDate);
            double alreadyPicked = PickedItems.ContainsKey(bin_lot) ? PickedItems[bin_lot].Quantity : 0;

            double pickQty = item.AllocatedQuantity - alreadyPicked;
            var itemId = item.ItemMaster.IMasterId;

            if (pickQty > 0 && itemId == id)
            {
                if (!orderSearchBar.IsFocused)
                {
                    SearchUnfocusTask();
                    CustomerOrderItemList.Table.SelectedItem = item;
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
        /// <summary>
        /// Asks the server to claim the order. On OfflineException the claim is recorded on the
        /// offline copy for the logged-in user. Any other exception is reported and leaves user
        /// null, which shows a connection error. Saved requests are retried afterwards, and all UI
        /// changes run on the main thread.
        /// </summary>
        private async Task ClaimOrder()
        {
            UserMini user = null;
            try
            {
                user = await RestManager.ClaimCustomerOrderByIdAsync(_CustomerOrderId);
            }
            catch (OfflineException)
            {
                user = OfflineManager.UpdateClaimOnOfflineOrder(RestOrder, App.LoggedInUser.userid);
            }
            catch (Exception ex)
            {
                App.ReportException(ex);
            }
            //try to save rest calls
            RestRecoveryManager.ProcessSavedRequests();
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (user != null)
                {
                    // A returned user equal to the logged-in user means the claim succeeded. Any
                    // other non-zero id means another user holds it, and 0 means the claim failed.
                    if (user.UserId == App.LoggedInUser.userid)
                    {
                        _Claimed = true;
                        ClaimBtn.Text = mRemoveClaim;
                        this.Title = mTitle2;
                        ConfirmPickBtn.IsEnabled = true;

                        // Updates the shared order in memory so the claimer is visible without
                        // reloading it.
                        RestOrder.PickClaimerId = App.LoggedInUser.userid;

                        if (CustomerOrderPickDataAccess.IsCustomerOrderSavedOffline(RestOrder.CustomerOrderId) == false)
                        {
                            CustomerOrderItemList.AvailableSerials.SelectMany(x => x.Value).ToList();
                        }
                    }
                    else
                    {
                        if (user.UserId != 0)
                        {
                            await new ZenAlert(mAlreadyClaimed, mAlreadyClaimedMessage, mOk).DisplayZenAlert();
                            orderSearchBar.SearchBar.Text = string.Empty;
                            RemoveSearchUnfocusEvent();
                        }
                        else
                        {
                            await new ZenAlert("", mClaimFailed, mOk).DisplayZenAlert();
                            orderSearchBar.SearchBar.Text = string.Empty;
                            RemoveSearchUnfocusEvent();
                        }
                    }
                }
                else
                {
                    await new ZenAlert(mError, mConnectionError, mOk).DisplayZenAlert();
                    orderSearchBar.SearchBar.Text = string.Empty;
                    RemoveSearchUnfocusEvent();
                }
                // Re-enabled in every outcome, so the user can retry.
                ClaimBtn.IsEnabled = true;
            });
        }

        /// <summary>
        /// Asks the server to release the claim. If that succeeds and an offline copy exists, its
        /// claimer is also cleared to 0. When offline, only the offline copy is updated. The
        /// release counts as successful only when the returned user id is 0.
        /// </summary>
        private async Task UnClaimOrder()
        {
            UserMini user = null;
            bool connectionError = false;
            try
            {
                user = await RestManager.UnClaimCustomerOrderByIdAysnc(_CustomerOrderId);

                if (CustomerOrderPickDataAccess.IsCustomerOrderSavedOffline(RestOrder.CustomerOrderId))
                {
                    OfflineManager.UpdateClaimOnOfflineOrder(RestOrder, 0);
                }
            }
            catch (OfflineException)
            {
                user = OfflineManager.UpdateClaimOnOfflineOrder(RestOrder, 0);
            }
            catch (Exception ex)
            {
                App.ReportException(ex);
            }
            Device.BeginInvokeOnMainThread(async () =>
            {
                if ((user != null) && user.UserId == 0)
                {
                    _Claimed = false;
                    ClaimBtn.Text = mClaim;
                    this.Title = mTitle;
                }
                else
                {
                    ConfirmPickBtn.IsEnabled = true;
                    if (!connectionError)
                    {
                        await new ZenAlert("", mUnClaimFailed, mOk).DisplayZenAlert();
                    }
                }
                ClaimBtn.IsEnabled = true;
            });
        }

        /// <summary>
        /// With no picks it simply leaves the page. Otherwise all collected picks are sent in one
        /// call, or saved locally on OfflineException to be sent later. Any other error is
        /// reported, shows an alert and keeps the user on the page with the picks intact.
        /// </summary>
        private async void ConfirmPickItems(object sender, EventArgs e)
        {
            List<CustomerOrderItemPick> items;
            //try to process rest call saved calls when find internet connection again
            RestRecoveryManager.ProcessSavedRequests();
            if (PickedItems.Count > 0)
            {
                items = PickedItems.Values.ToList();
                // The network call runs off the UI thread. Alerts and navigation are marshalled
                // back with BeginInvokeOnMainThread.
                await Task.Run(async () =>
                {
                    bool error = false;
                    try
                    {
                        await RestManager.PickCustomerOrderByIdAsync(_CustomerOrderId, items);
                    }
                    catch (OfflineException)
                    {
                        CustomerOrderPickDataAccess.SaveCustomerOrderPickFromRest(_CustomerOrderId, items);
                    }
                    catch (Exception ex)
                    {
                        error = true;
                        App.ReportException(ex);
                    }

                    // The offline claim record for this order is deleted whether the call
                    // succeeded, went offline or failed.
                    CustomerOrderPickDataAccess.DeleteClaimedCustomerOrderOfflineById(_CustomerOrderId);

                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        if (error)
                        {
                            await new ZenAlert("", mPickError, mOk).DisplayZenAlert();
                        }
                        else
                        {
                            foreach (var item in items)
                            {
                                // Quantities are truncated when added to the order's picked count,
                                // so a pick of 2.5 adds 2.
                                RestOrder.PickedCount += (int)item.Quantity;
                            }
                            // The home-page counter uses the partial-order count when partial
                            // orders are enabled, and otherwise this call's result for "pick".
                            var ordersReady = RestManager
                                .GetOrdersCountAsync(App.Settings.enablepartialorders == 1 ? "open" : "pick");
                            HomePage.ordersReadyLabel
                                .ReLoadLabel(App.Settings.enablepartialorders == 1 ?
                                PartialOrderManagement.GetNumberOfAllocatedOrders() : ordersReady);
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

        /// <summary>
        /// Pops only while this page is still on the navigation stack, so a repeated call after the
        /// page has left does not pop another page.
        /// </summary>
        private async void NavBack(object sender, EventArgs e)
        {
            // if page is in the navigation stack, pop it
            if (Navigation.NavigationStack.Contains(this))
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Navigation.PopAsync();
                });
            }
        }

        /// <summary>
        /// One-to-one handler: each selection adds exactly one unit to the selected line. Callers
        /// reach it through ExecutePickingByID or ExecutePickingByCode, which select only lines
        /// with quantity left. It refuses if the order is unclaimed, and a null selection gets the
        /// not-in-list alert.
        /// </summary>
        private async void PickOneToOne(object sender, System.EventArgs e)
        {
            if (!_Claimed)
            {
                await new ZenAlert("", mPickClaimError, mOk).DisplayZenAlert();
                // make sure orderitem searchbar is empty
                RemoveSearchUnfocusEvent();
                return;
            }
            if (CustomerOrderItemList.Table.SelectedItem == null)
            {
                await Task.Run(() =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        PlayAudioAlert(mItemNotInList);
                    });
                });
                return;
            }

            CustomerOrderItemAllocation item = (CustomerOrderItemAllocation)CustomerOrderItemList.Table.SelectedItem;

            // A serialized line cannot take a unit without a serial number. After the user
            // confirms, the dialog handler is attached only long enough for reselecting the item
            // to open the quantity dialog, then removed so later selections are unaffected.
            if (item.Serialized)
            {
                RemoveSearchUnfocusEvent();
                var requiredInfoModalResult = new ZenAlert(mInformationRequiredHeader, mInformationRequiredBody, mOk, mCancel);
                await requiredInfoModalResult.DisplayZenAlert();
                if (requiredInfoModalResult.Result)
                {
                    CustomerOrderItemList.Table.ItemSelected += ShowPickItemDialog;
                    CustomerOrderItemList.Table.SelectedItem = item;
                    CustomerOrderItemList.Table.ItemSelected -= ShowPickItemDialog;
                }
                return;
            }

            var bin_lot = new Tuple<int, int, string, DateTime?>(item.CustomerOrderItemId, item.Location.Id, item.LotNumber, item.ExpirationDate);

            // The first pick for a key creates its entry. Later picks add to the same entry's
            // quantity.
            if (!PickedItems.ContainsKey(bin_lot))
            {
                CustomerOrderItemPick cop = new CustomerOrderItemPick(item);
                PickedItems.Add(bin_lot, cop);
            }

            double pickQty = 1;
            PickedItems[bin_lot].Quantity += pickQty;
            item.PickedQuantity += pickQty;

            incrementTextOnClaimScreenArr = new long[2] { item.ItemMaster.IMasterId, item.CustomerOrderItemId };
            // The message name joins both ids without a separator: item master 12 and order item
            // 34 give "updatePickItem1234".
            MessagingCenter.Send(this, "updatePickItem" + item.ItemMaster.IMasterId.ToString() + item.CustomerOrderItemId.ToString(), incrementTextOnClaimScreenArr);

            CustomerOrderItemList.Table.SelectedItem = null;
            RemoveSearchUnfocusEvent();
        }


        /// <summary>
        /// Opens the quantity popup for the selected line. It checks the claim, the selection and
        /// the remaining quantity (allocation minus what was already picked here). It then shows
        /// SKU, lot (if any), expiry (if any), the quantity still to pick and the total ordered.
        /// </summary>
        private async void ShowPickItemDialog(object sender, EventArgs e)
        {
            if (!_Claimed)
            {
                await new ZenAlert("", mPickClaimError, mOk).DisplayZenAlert();
                // make sure orderitem searchbar is empty
                RemoveSearchUnfocusEvent();
                return;
            }
            if (CustomerOrderItemList.Table.SelectedItem == null)
            {
                await Task.Run(() =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        PlayAudioAlert(mItemNotInList);
                    });
                });
                return;
            }

            CustomerOrderItemAllocation item = (CustomerOrderItemAllocation)CustomerOrderItemList.Table.SelectedItem;

            Tuple<int, int, string, DateTime?> bin_lot = new Tuple<int, int, string, DateTime?>
                (item.CustomerOrderItemId, item.Location.Id, item.LotNumber, item.ExpirationDate);

            double alreadyPicked = PickedItems.ContainsKey(bin_lot) ? PickedItems[bin_lot].Quantity : 0;
            double pickQty = item.AllocatedQuantity - alreadyPicked;

            // Zero or negative remaining means this page has already picked the whole allocation
            // for the line.
            if (pickQty <= 0)
            {
                await new ZenAlert("", mFullyPicked, mOk).DisplayZenAlert();
                RemoveSearchUnfocusEvent();
                return;
            }

            // SavePickItem leaves these buttons disabled after a successful save, so each new
            // dialog turns them back on.
            CancelPickBtn.IsEnabled = true;
            PickAllBtn.IsEnabled = true;
            PickBtn.IsEnabled = true;

            StackLayout popupPage = new StackLayout();
            StackLayout popupContent = new StackLayout();

            // Label and value columns use a 4:6 width ratio in every row of the popup.
            List<int> widthSizes = new List<int>() { 4, 6 };

            PickerInputLabel label = new PickerInputLabel(Lexicon.GetField("ITEMMASTER", "IMFSKU"));
            label.SetAppThemeColor(BackgroundColorProperty, ZenColor.PageBackground, ZenColor.PageBackgroundDark);
            var labelVal = new PickerInputLabel(item.ItemMaster.SKU);
            labelVal.SetAppThemeColor(BackgroundColorProperty, ZenColor.PageBackground, ZenColor.PageBackgroundDark);
            labelVal.HorizontalOptions = LayoutOptions.End;
            popupPage.Children.Add(new InputGrid(new List<View>() { label, labelVal }, widthSizes));

            if (!String.IsNullOrEmpty(item.LotNumber))
            {
                var lotLabel = new PickerInputLabel(Lexicon.GetField("ITEMMASTER", "IMFLOTNO", true));
                var lotVal = new PickerInputLabel(item.LotNumber);
                lotVal.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);
                lotVal.HorizontalOptions = LayoutOptions.End;
                popupPage.Children.Add(new InputGrid(new List<View>() { lotLabel, lotVal }, widthSizes));
            }

            if (item.ExpirationDate.HasValue)
            {
                var expirationLabel = new PickerInputLabel(mExpiryDate);
                expirationLabel.SetAppThemeColor(BackgroundColorProperty, ZenColor.PageBackground, ZenColor.PageBackgroundDark);
                // The expiry date is shown as month/day/year, for example 03/07/2025.
                var expirationValue = new PickerInputLabel(String.Format("{0:MM/dd/yyyy}", item.ExpirationDate));
                expirationValue.SetAppThemeColor(BackgroundColorProperty, ZenColor.PageBackground, ZenColor.PageBackgroundDark);
                expirationValue.HorizontalOptions = LayoutOptions.End;
                popupPage.Children.Add(new InputGrid(new List<View>() { expirationLabel, expirationValue }, widthSizes));
            }

            var confirmQtyLabel = new PickerInputLabel(String.Format("{0} to Pick", Lexicon.GetField("ITEMMASTER", "IMFQTY", true)));
            confirmQtyLabel.SetAppThemeColor(BackgroundColorProperty, ZenColor.PageBackground, ZenColor.PageBackgroundDark);
            var confirmQtyValue = new PickerInputLabel(pickQty.ToString());
            confirmQtyValue.HorizontalOptions = LayoutOptions.End;
            confirmQtyValue.SetAppThemeColor(BackgroundColorProperty, ZenColor.PageBackground, ZenColor.PageBackgroundDark);
            popupPage.Children.Add(new InputGrid(new List<View>() { confirmQtyLabel, confirmQtyValue }, widthSizes));
            var totalQtyLabel = new PickerInputLabel(String.Format("Total {0} Ordered", Lexicon.GetField("ITEMMASTER", "IMFQTY", true)));
            totalQtyLabel.SetAppThemeColor(BackgroundColorProperty, ZenColor.PageBackground, ZenColor.PageBackgroundDark);
            totalQtyLabel.HorizontalTextAlignment = TextAlignment.Start;
            var totalQtyValue = new PickerInputLabel(item.Quantity.ToString());
            totalQtyValue.HorizontalOptions = LayoutOptions.End;
            totalQtyValue.SetAppThemeColor(BackgroundColorProperty, ZenColor.PageBackground, ZenColor.PageBackgroundDark);
            popupPage.Children.Add(new InputGrid(new List<View>() { totalQtyLabel, totalQtyValue }, widthSizes));

            var boxView = new BoxView()
            {
                Color = ZenColor.PopupLineSeperator,
                HeightRequest = 1,
                WidthRequest = 800
            };
            popupPage.Children.Add(boxView);

            pickerView = new ItemPicker(false);
            pickerView.PickerEntry.AutomationId = "PickCOItemPicker";
            pickerView.PickerEntry.SetAppThemeColor(Entry.TextColorProperty, Color.Black, Color.White);
            pickerView.IncrementButton.AutomationId = "PickCOIncrement";
            pickerView.DecrementButton.AutomationId = "PickCODecrement";
            // The picker max is the remaining quantity, fractions included.
            pickerView.PickerEntry.Max = pickQty;
            popupContent.Children.Add(pickerView);

            // Serialized lines get a button that opens a serial chooser over the serials available
            // for the item at this location. Lot is not part of this key. The chooser is given the
            // remaining quantity and the current PickSerials.
            if (item.Serialized)
            {
                SerialScanButton serialButton = new SerialScanButton(mScanSerial);
                serialButton.Clicked += (sender2, e2) =>
                {
                    // Ignores extra taps while a serial popup is already open.
                    if (serialScannedBtnPressed == true)
                    {
                        return;
                    }
                    serialScannedBtnPressed = true;

                    var bin = new Tuple<int, int>(item.ItemMaster.IMasterId, item.Location.Id);

                    PickSerialLayout serialPanel = new PickSerialLayout(CustomerOrderItemList.AvailableSerials[bin], pickQty, PickSerials);

                    var serialPage = new StackLayout();
                    serialPage.Children.Add(serialPanel);

                    // Local to each opened popup, so a second close click on the same panel is
                    // ignored.
                    bool serialBtnClosed = false;
                    serialPanel.CloseButton.Clicked += (sender3, e3) =>
                    {
                        if (serialBtnClosed)
                        {
                            return;
                        }
                        serialBtnClosed = true;
                        serialScannedBtnPressed = false;
                        // The panel's chosen serials replace PickSerials, and SavePickItem checks
                        // their count.
                        PickSerials = serialPanel.Serials;
                        serialPopup.ClosePopupElement();
                    };

                    serialPopup = new PopupElement(null, serialPage, isModal: true);
                    Navigation.PushModalAsync(serialPopup);
                    // If the popup reports its status through this message, the guard is reset so
                    // the button works again. The subscription removes itself after the first
                    // message.
                    MessagingCenter.Subscribe<PopupElement>(this, "PickCOSerialButtonStatus", (PopupElement messageSender) =>
                    {
                        serialScannedBtnPressed = false;
                        MessagingCenter.Unsubscribe<PopupElement>(this, "PickCOSerialButtonStatus");
                    }, null);
                };

                popupContent.Children.Add(serialButton);
            }

            popupContent.Children.Add(new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    CancelPickBtn,
                    PickAllBtn,
                    PickBtn,
                }
            });

            scrollPop = new ScrollView();
            scrollPop.Content = popupContent;
            popupPage.Children.Add(scrollPop);

            Device.BeginInvokeOnMainThread(() =>
            {
                orderSearchBar.Unfocus();
            });

            coPopup = new PopupElement(null, popupPage, isModal: true);

            await Navigation.PushModalAsync(coPopup);
        }

        /// <summary>
        /// Saves the dialog's quantity. When the picker has flagged the amount
        /// (ShowAlertForAmountPicked), a yes/no alert shows the typed amount against the max, and
        /// the flag is cleared after showing once. On confirmation the quantity is added to the
        /// selected line's entry and to the line's PickedQuantity.
        /// </summary>
        private async void SavePickItem(object sender, EventArgs e)
        {
            bool pickingConfirmed = true;

            var alert = new ZenAlert(mPickingConfirmationHeader, string.Format(mPickingConfirmationBody, pickerView.PickerEntry.Text, pickerView.PickerEntry.Max), mYes, mNo);
            if (pickerView.PickerEntry.ShowAlertForAmountPicked)
            {
                await alert.DisplayZenAlert();
                pickingConfirmed = alert.Result;
                pickerView.PickerEntry.ShowAlertForAmountPicked = false;
            }

            if (pickingConfirmed)
            {
                // Buttons are disabled during the save and flipped back on at each rejection
                // below, so they must be toggled in pairs.
                ToggleDialogButtons();
                CustomerOrderItemAllocation item = (CustomerOrderItemAllocation)CustomerOrderItemList.Table.SelectedItem;

                var bin_lot = new Tuple<int, int, string, DateTime?>(item.CustomerOrderItemId, item.Location.Id, item.LotNumber, item.ExpirationDate);

                // The entry is created before the serial count is checked, so a rejected serial
                // count can leave an entry whose quantity is unchanged.
                if (!PickedItems.ContainsKey(bin_lot))
                {
                    CustomerOrderItemPick cop = new CustomerOrderItemPick(item);
                    PickedItems.Add(bin_lot, cop);
                }

                // Pick All takes the picker's max, which is the remaining quantity; Pick parses
                // the typed text. For example, with 4 remaining and "2" typed, Pick uses 2 and
                // Pick All uses 4.
                double pickQty = sender == PickAllBtn ? pickerView.PickerEntry.Max : Convert.ToDouble(pickerView.PickerEntry.Text);

                if (item.Serialized)
                {

                    // The serial count must equal the quantity exactly. With quantity 3 and 5
                    // serials the user is told to remove 2; with 1 serial, to scan 2 more.
                    if (PickSerials.Count > pickQty)
                    {
                        var overScannedQty = PickSerials.Count - pickQty;
                        await new ZenAlert("", String.Format(mOverScanned, overScannedQty.ToString()), mOk).DisplayZenAlert();
                        ToggleDialogButtons();
                        return;
                    }
                    if (PickSerials.Count < pickQty)
                    {
                        var underScannedQty = pickQty - PickSerials.Count;
                        await new ZenAlert("", String.Format(mUnderScanned, underScannedQty.ToString()), mOk).DisplayZenAlert();
                        ToggleDialogButtons();
                        return;
                    }

                    var bin = new Tuple<int, int>(item.ItemMaster.IMasterId, item.Location.Id);
                    foreach (SerialViewModelContainer serial in PickSerials)
                    {
                        PickedItems[bin_lot].Serials.Add(serial.SVM.SerialNumber);
                        // Picked serials leave the available pool, so another line at the same
                        // item and location cannot offer them again.
                        CustomerOrderItemList.AvailableSerials[bin].RemoveAll(s => s.SerialNumber == serial.SVM.SerialNumber);
                    }
                }
                // Cleared for every line, serialized or not, so the next dialog starts with no
                // serials.
                PickSerials.Clear();

                PickedItems[bin_lot].Quantity += pickQty;
                item.PickedQuantity += pickQty;

                incrementTextOnClaimScreenArr = new long[2] { item.ItemMaster.IMasterId, item.CustomerOrderItemId };
                MessagingCenter.Send(this, "updatePickItem" + incrementTextOnClaimScreenArr[0].ToString() + item.CustomerOrderItemId.ToString(), incrementTextOnClaimScreenArr);

                ClosePickItemDialog(sender, e);
            }
        }

        /// <summary>
        /// Resets the camera flag, detaches the selection handlers, clears the search and closes
        /// both the popup layout and the modal dialog.
        /// </summary>
        private async void ClosePickItemDialog(object sender, EventArgs e)
        {
            cameraScanned = false;
            RemoveSearchUnfocusEvent();
            Popup.DismissPopup();
            coPopup.ClosePopupElement();
        }

        /// <summary>
        /// Flips each button instead of setting it, so correctness depends on calls being paired.
        /// </summary>
        private void ToggleDialogButtons()
        {
            CancelPickBtn.IsEnabled = !CancelPickBtn.IsEnabled;
            PickAllBtn.IsEnabled = !PickAllBtn.IsEnabled;
            PickBtn.IsEnabled = !PickBtn.IsEnabled;
        }

        /// <summary>
        /// Loads every localized string used on the page. Several are formatted with lexicon names
        /// for the order or item concept.
        /// </summary>
        private void InitLexicon()
        {
            mTitle = App.GetString("ClaimOrder");
            mTitle2 = App.GetString("CurrentlyPicking");
            mClaim = App.GetString("Claim");
            mRemoveClaim = App.GetString("RemoveClaim");

			mAlreadyClaimed = App.GetString("AlreadyClaimed");
			mAlreadyClaimedMessage = string.Format(App.GetString("AlreadyClaimedMessageCO"), Lexicon.GetConcept("CUSTOMERORDER"));

            mClaimFailed = string.Format(App.GetString("PickClaimFailure"), Lexicon.GetConcept("CUSTOMERORDER"));
            mUnClaimFailed = string.Format(App.GetString("PickUnClaimFailure"), Lexicon.GetConcept("CUSTOMERORDER"));
            mOk = App.GetString("Ok");
            mCancel = App.GetString("Cancel");
			mSearchBy = string.Format(App.GetString("PickOrderItemSearch"), Lexicon.GetField("ITEMMASTER", "IMFSKU"));


			var serialText = Lexicon.GetField("ITEMMASTER", "IMFSERIALNO");
            // An "s" is appended to the serial-scan label.
            mScanSerial = string.Format(App.GetString("ScanSerial"), serialText) + "s";
			var moreText = string.Format(App.GetString("ScanMore"), serialText);
            // mOverScanned and mUnderScanned keep a "{0}" placeholder that SavePickItem fills with
            // the count, for example "Remove 2 " followed by the scan-more text.
            mOverScanned = App.GetString("Remove") + " {0} " + moreText;
            mUnderScanned = App.GetString("Scan") + " {0} " + moreText;


			mPick = App.GetString("Pick");
			mPickAll = App.GetString("PickAll");
            mExpiryDate = App.GetString("ExpiryDate");
            mConfirmPick = App.GetString("ConfirmPick");
			mPickError = App.GetString("PickError");
            mPickClaimError = string.Format(App.GetString("PickClaimError"), Lexicon.GetConcept("CUSTOMERORDER"));
            mFullyPicked = string.Format(App.GetString("FullyPicked"),Lexicon.GetConcept("ITEMMASTER"));

            mError = App.GetString("Error");
            mConnectionError = App.GetString("ConnectionError");

            mFailedToScan = App.GetString("FailedToScan");
            mCameraOptional = App.GetString("CameraOptional");
            mPermissionDenied = App.GetString("PermissionDenied");

			mSearchFailed = App.GetString("SearchFailed");
            mSearchComplete = App.GetString("SearchComplete");
			mItemNotInList = App.GetString("ItemNotInList");
			mItemFound = App.GetString("ItemFound");

            mOrderNotFullyAllocated = App.GetString("OrderNotFullyAllocated");

            mYes = App.GetString("Yes");
            mNo = App.GetString("No");

            mPickingConfirmationHeader = App.GetString("PickingConfirmationHeader");
            mPickingConfirmationBody = App.GetString("PickingConfirmationBody");

            mInformationRequiredHeader = App.GetString("InformationRequiredHeader");
            mInformationRequiredBody = App.GetString("InformationRequiredBody");

            offlineToRootTitle = App.GetString("OfflineCurrentPageToRootHeader");
            offlineToRootMessage = App.GetString("OfflineCurrentPageToRootBody");
            offlineToRootAccept = App.GetString("Ok");
        }
    }
}
