/*
 * Handles the item step of receiving stock without a purchase order. Items are found through one
 * search box (typed text, a camera scan, an "IM+" id prefix or a dropdown pick), shown as cards in
 * ItemsList, and recorded in the static receivedItems and receivedSerials lists on
 * ReceiveWithoutPOGeneralPage. Most card changes assign the same new list to this page and to
 * ReceiveWithoutPOConfirmPage.ItemsList, so both show identical rows. With one-to-one scanning on
 * and no camera involved, a scan adds one unit directly; otherwise ShowReceiveItemDialog opens a
 * modal that Save, Remove or Cancel ends through CloseReceiveItemDialog. Stored locations follow
 * one precedence throughout: the putaway location when the user must specify putaway, else a
 * nonzero IndividualReceiveLocationID, else the page-level ReceiveLocationId.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using Plugin.SimpleAudioPlayer;
using Xamarin.Essentials;
using Xamarin.Forms;
using XLabs.Forms.Controls;
using ZXing.Mobile;
using Pelviria.Data;
using Pelviria.Elements;
using Pelviria.Lang;
using Pelviria.Views;
using Pelviria.Views.Elements;
using Pelviria.Views.Elements.DataLists.Cells;

namespace Pelviria
{
    /// <summary>
    /// A page of a CarouselPage: the Previous and Next commands cast Parent to CarouselPage, so it
    /// only works as a child of one. Several fields are static, so whichever instance was built
    /// last owns the shared search bar, supplier label and item-id label.
    /// </summary>
    public class ReceiveWithoutPOItemsPage : ContentPage
    {
        //Lexicon
        private string mReceiveWithoutPO;
        /// <summary>
        /// These localised texts are filled by InitLexicon, which the constructor calls before any
        /// control is built; a control created earlier would read null instead of the text.
        /// </summary>
        private string mNext;
        private string mPrevious;
        private string mSupplier;
        private string mSelectLocation;
        private string mLocation;
        private string mScanOrType;
        private string mFailedToScan;
        private string mOk;
        private string mNoLotNumberError;
        private string mExpiryDate;
        private string mScanSerial;
        private string mCancel;
        private string mSave;
        private string mNoLocationError;
        private string mNoQuantityError;
        private string mDatabaseSaveError;
        private string mOverScanned;
        private string mUnderScanned;
        private string mPermissionDenied;
        private string mCameraOptional;
        private string mItemNotFound;
        private string mLocationNotFound;
        private string mScanOrSearchLocation;

        /// <summary>
        /// SupplierLabel is the caption; Supplier is static and shows the supplier name picked on
        /// ReceiveWithoutPOGeneralPage when this page is built.
        /// </summary>
        public DialogInputLabel SupplierLabel;
        public static DialogInputLabel Supplier;
        /// <summary>
        /// Hidden label recreated by each ShowReceiveItemDialog call, holding the open dialog's
        /// item master id as text. Save, Remove and the zero-quantity close path read it back with
        /// Convert.ToInt32, so it must be set before any of those buttons can act.
        /// </summary>
        public static PickerInputLabel IMasterId;
        Image Barcode;
        /// <summary>
        /// Static so the camera Scan command and the handlers can write to it. Setting
        /// SearchBar.Text raises the text-changed handler, which is how a camera result enters the
        /// same path as typed text.
        /// </summary>
        public static ComboBox<Views.Elements.DataLists.Cells.ComboBoxListData> itemSearchBar;
        /// <summary>
        /// Full item master list read once in the constructor. The focused-search branch filters it
        /// by substring over SKU, UPC and the five user fields, and the lost-focus branch looks for
        /// an exact match on the same fields.
        /// </summary>
        List<Data.ItemMaster> comboBoxItemMasterData;
        /// <summary>
        /// One row per item master (SKU text plus id), kept in the same order as
        /// comboBoxItemMasterData; it is the dropdown's source when the search text is empty and
        /// where an exact match is looked up by id.
        /// </summary>
        List<Views.Elements.DataLists.Cells.ComboBoxListData> comboData;
        /// <summary>
        /// ItemsModelList only seeds the DataList; later code replaces ItemsList.Table.ItemsSource
        /// with freshly built lists rather than adding to this one.
        /// </summary>
        List<ReceiveNoPOViewModel> ItemsModelList;
        DataList<ReceiveNoPOViewModel> ItemsList;
        /// <summary>
        /// Static so other views can read the current orientation; OnSizeAllocated sets it and also
        /// sends it as a MessagingCenter message name.
        /// </summary>
        public static string ScreenMode = "ReceivePortrait";

        /// <summary>
        /// Wraps the page layout; CloseReceiveItemDialog calls DismissPopup on it each time a
        /// dialog ends.
        /// </summary>
        PopupLayout Popup;
        /// <summary>
        /// Quantity picker of the open dialog, rebuilt per dialog and set to null by
        /// CloseReceiveItemDialog; the Save handler reads its text, with empty text counted as 0.
        /// </summary>
        ItemPicker DeliveredPicker;
        /// <summary>
        /// LotNumberEntry and ExpiryEntry are created once and reused by every dialog. A dialog
        /// prefills them from an existing received line, and closing clears the lot text and sets
        /// the expiry back to today.
        /// </summary>
        InputEntry LotNumberEntry;
        InputDatePicker ExpiryEntry;
        DialogButton SaveBtn;
        DialogButton CancelBtn;
        DialogButton RemoveBtn;
        /// <summary>
        /// Working serial set for the open dialog. Saving copies it into receivedSerials for the
        /// item; CloseReceiveItemDialog clears it, so serials never carry over to the next item.
        /// </summary>
        ObservableList<SerialViewModelContainer> Serials;

        // Timer Used To Refocus The Search View
        public Timer focusTimer;
        /// <summary>
        /// The constructor enables focusTimer with a 1000 ms interval and OnDisappearing stops it.
        /// timerCurrentlyDismissed gates FocusEvent: it is set true while a new card's dialog or
        /// increment is starting and false after an increment or a not-found alert, so the timer
        /// does not steal focus from an open dialog.
        /// </summary>
        public bool timerCurrentlyDismissed = false;

        /// <summary>
        /// Putaway fields are only filled when App.LoggedInUser.specifyputaway is 1.
        /// PutawayLocationId starts at 0 and only changes when the user picks in the putaway
        /// picker; SaveReceiveItem refuses to save while it is 0 or less under that setting.
        /// </summary>
        private List<InvLocation> PutawayLocations;
        Picker PutawayLocationPicker;
        InputRowPicker PutawayLocationRow;
        private int PutawayLocationId = 0;
        /// <summary>
        /// Static: the dialog's starting quantity (poline.polqty), passed by Cancel to
        /// CloseReceiveItemDialog and reset to -1 after a zero-quantity removal. Example: a
        /// brand-new card opens with polqty 0, so Cancel passes 0 and the card is removed.
        /// </summary>
        private static double quantityAmount = -1.0;
        /// <summary>
        /// True when the last scan or search matched an existing card. Passed as foundItem on
        /// close; with quantity 0 and this false, CloseReceiveItemDialog treats the dialog as
        /// abandoning a new card and removes it.
        /// </summary>
        bool foundQuantityIncreased = false;
        /// <summary>
        /// Read-only view of the location remembered by SaveReceiveItem when it updates an existing
        /// line.
        /// </summary>
        public Pelviria.Views.Elements.DataLists.Cells.ComboBoxListData PrevLoc => this.previousLocationSelected;

        /// <summary>
        /// Result of the last camera permission check in Scan.
        /// </summary>
        private Xamarin.Essentials.PermissionStatus camAccess;
        /// <summary>
        /// Set true by a successful camera scan just before the result is written to the search
        /// bar. While true, the increment branches add 0 instead of 1, so camera scans open the
        /// dialog, and an unknown exact match raises the not-found alert; the handlers reset it
        /// after use.
        /// </summary>
        bool cameraUsed = false;
        /// <summary>
        /// Guards EditQuantity against opening a second dialog while one is open. It is set on a
        /// row tap or dropdown pick; CloseReceiveItemDialog clears it and, when it was set, skips
        /// clearing and refocusing the search bar.
        /// </summary>
        bool itemTapped = false;
        bool widthModified = false;
        public ComboBox<Pelviria.Views.Elements.DataLists.Cells.ComboBoxListData> ItemLevelLocationComboBox
        {
            get
            {
                return this.itemLevelLocationComboBox;
            }
        }

        /// <summary>
        /// Location dropdown of the open dialog, rebuilt each time from the logged-in user's
        /// warehouse locations. SaveReceiveItem takes the card's location text from its selected
        /// row.
        /// </summary>
        ComboBox<Views.Elements.DataLists.Cells.ComboBoxListData> itemLevelLocationComboBox;
        /// <summary>
        /// Written by SaveReceiveItem on updating an existing line and passed to
        /// SetDefaultLocationForComboBox when the next dialog opens.
        /// </summary>
        ComboBoxListData previousLocationSelected;
        /// <summary>
        /// Set by CloseReceiveItemDialog just before it calls RemoveReceivedItem, so
        /// RemoveReceivedItem does not call CloseReceiveItemDialog back; reset at the end of the
        /// close.
        /// </summary>
        bool itemClosedWithZeroAmount = false;

        /// <summary>
        /// serialPopup hosts the serial scanning panel on top of the item dialog; itemPopup is the
        /// item dialog itself, closed by CloseReceiveItemDialog.
        /// </summary>
        Pelviria.Views.Elements.PopupElement serialPopup;
        Pelviria.Views.Elements.PopupElement itemPopup;

        bool searchWidthSet = false;

        /// <summary>
        /// Checks the camera permission first and only shows the system request when it is not
        /// already granted, so the user is not asked again once allowed. The returned status may
        /// still be denied, which Scan turns into an alert.
        /// </summary>
        public async Task<Xamarin.Essentials.PermissionStatus> CameraPermissionAtRuntime()
        {
            var status = await Xamarin.Essentials.Permissions.CheckStatusAsync<Xamarin.Essentials.Permissions.Camera>();

            if(status != PermissionStatus.Granted)
            {
                status = await Xamarin.Essentials.Permissions.RequestAsync<Xamarin.Essentials.Permissions.Camera>();
            }

            return status;
        }

        /// <summary>
        /// A new Command is built on every read of this property. A scan writes its text into the
        /// item search bar, which hands it on to the same text-changed handling as typed input; a
        /// cancelled or failed scan (null result) shows the FailedToScan alert.
        /// </summary>
        public Xamarin.Forms.Command Scan => new Command(async () =>
        {
            camAccess = await CameraPermissionAtRuntime();

            if (camAccess == Xamarin.Essentials.PermissionStatus.Granted)
            {
                var scan = new MobileBarcodeScanner();
                scan.AutoFocus();
                var result = await scan.Scan();

                if (result != null)
                {
                    // Must be set before the text is written, because writing the text runs the
                    // text-changed handler, which reads cameraUsed.
                    cameraUsed = true;

                    itemSearchBar.SearchBar.Text = result.Text;
                }
                else
                {
                    await new ZenAlert("", mFailedToScan, mOk, "", true).DisplayZenAlert();
                }
            }
            else
            {
                await new ZenAlert(mPermissionDenied, mCameraOptional, mOk, "", true).DisplayZenAlert();
            }
        });

        /// <summary>
        /// Builds the whole page. It reads ReceiveWithoutPOGeneralPage.Supplier.SelectedItem as
        /// SupplierListData, so a supplier must already be selected there or the cast fails.
        /// </summary>
        public ReceiveWithoutPOItemsPage()
        {
            IPhoneManager.SetSafeZoneArea(this);

            var settingsMenu = new SettingsToolBarMenu();
            settingsMenu.AddSettingsToolBar(this);

            InitLexicon();

            this.SetAppThemeColor(BackgroundColorProperty, ZenColor.PageBackground, ZenColor.PageBackgroundDark);

            Title = mReceiveWithoutPO;

            // Static flag shared with other code; reset here so a new page does not inherit a
            // stale "dialog open" state.
            popupDisplayed = false;

            // Moves the carousel one child forward. The Type parameter is ignored. The index is
            // not bounds-checked, so the page must not be the carousel's last child when Next
            // runs.
            Command nextCommand = new Command<Type>((Type pageType) =>
            {
                var multiPages = (CarouselPage)Parent;
                var currentPageIndex = multiPages.Children.IndexOf(multiPages.CurrentPage);
                currentPageIndex++;
                multiPages.CurrentPage = multiPages.Children[currentPageIndex];
            });

            // Mirror of nextCommand going one child back; it needs a child before this one.
            Command previousCommand = new Command<Type>((Type pageType) =>
            {
                var multiPages = (CarouselPage)Parent;
                var currentPageIndex = multiPages.Children.IndexOf(multiPages.CurrentPage);
                currentPageIndex--;
                multiPages.CurrentPage = multiPages.Children[currentPageIndex];
            });

            var previousButton = new EnhancedButton
            {
                Text = mPrevious,
                BackgroundColor = ZenColor.PickerLabelBackground,
                TextColor = ZenColor.ButtonText,
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.Start,
                WidthRequest = 125
            };

            previousButton.Command = previousCommand;

            var nextButton = new EnhancedButton
            {
                Text = mNext,
                BackgroundColor = ZenColor.PickerLabelBackground,
                TextColor = ZenColor.ButtonText,
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.End
            };

            nextButton.Command = nextCommand;

            SupplierLabel = new DialogInputLabel(mSupplier + ":");
            SupplierLabel.SetAppThemeColor(BackgroundColorProperty, ZenColor.PageBackground, ZenColor.PageBackgroundDark);
            // Shows the supplier chosen on ReceiveWithoutPOGeneralPage; the label does not update
            // if that choice changes after construction.
            Supplier = new DialogInputLabel(((SupplierListData)ReceiveWithoutPOGeneralPage.Supplier.SelectedItem).SupplierName);
            Supplier.SetAppThemeColor(BackgroundColorProperty, ZenColor.PageBackground, ZenColor.PageBackgroundDark);


            // List Of Items To Receive
            ItemsModelList = new List<ReceiveNoPOViewModel>();
            // Tapping a row raises EditQuantity, which opens the dialog for that card.
            ItemsList = new DataList<ReceiveNoPOViewModel>(ItemsModelList, DataListType.ReceiveNoPODataList);
            ItemsList.Table.SetAppThemeColor(BackgroundColorProperty, ZenColor.PageBackground, ZenColor.PageBackgroundDark);
            ItemsList.Table.ItemTapped += EditQuantity;

            // Init Timer
            focusTimer = new Timer(1000);
            // Enabled is set false then true, so the timer always ends up running after
            // construction. System.Timers raises Elapsed on a pool thread, which is why FocusEvent
            // marshals to the main thread.
            focusTimer.Enabled = false;
            if (!focusTimer.Enabled)
            {
                focusTimer.Enabled = true;
            }

            // Get All Item Masters For ComboBox
            this.comboBoxItemMasterData = ItemMasterDataAccess.GetItemMasters();
            // Item masters are read once here, so items created after the page is built are not
            // found through the dropdown until a new page is made.
            this.comboData = new List<Views.Elements.DataLists.Cells.ComboBoxListData>();
            foreach (var im in this.comboBoxItemMasterData)
            {
                this.comboData.Add(new Views.Elements.DataLists.Cells.ComboBoxListData()
                {
                    RowText = im.imastersku,
                    Id = im.imasterid,
                });
            }

            // ComboBox Search Bar Setup
            itemSearchBar = new ComboBox<Pelviria.Views.Elements.DataLists.Cells.ComboBoxListData>(comboData,
                    new EventHandler<TextChangedEventArgs>(ItemMasterComboBox_TextChanged),
                    new EventHandler<FocusEventArgs>(ItemMasterComboBox_TextChanged),
                    new EventHandler<FocusEventArgs>(ItemMasterComboBox_GainedFocus),
                    new EventHandler<SelectedItemChangedEventArgs>(ItemMasterComboBox_ItemSelected));
            // ItemMasterComboBox_TextChanged is registered twice, as the text-changed handler and
            // as a focus handler. Its lost-focus branch runs when the bar is no longer focused,
            // where it resolves the text to an exact match.
            itemSearchBar.VerticalOptions = LayoutOptions.StartAndExpand;
            itemSearchBar.HorizontalOptions = LayoutOptions.FillAndExpand;
            itemSearchBar.SearchBar.Placeholder = App.GetString("ScanOrSearchItems");

            // The scan icon is only added to the layout when the barcode setting is on; its tap
            // runs the Scan command.
            Barcode = new Image { VerticalOptions = LayoutOptions.StartAndExpand, HorizontalOptions = LayoutOptions.End, Source = "BarcodeScan.png" };

            // Lot Number
            LotNumberEntry = new InputEntry("InputEntry") { ClassId = "Lot Number Entry" };
            // The lot entry is shared by every dialog, so its text is whatever the last dialog
            // left until a close resets it.
            LotNumberEntry.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);
            LotNumberEntry.SetAppThemeColor(BackgroundColorProperty, ZenColor.EntryBackground, ZenColor.EntryBackgroundDark);

            // ExpiryEntry Date
            ExpiryEntry = new InputDatePicker() { ClassId = "Expiry Entry" };
            ExpiryEntry.SetAppThemeColor(DatePicker.TextColorProperty, Color.Black, Color.White);
            ExpiryEntry.SetAppThemeColor(BackgroundColorProperty, ZenColor.EntryBackground, ZenColor.EntryBackgroundDark);
            // DateTime.MinValue as the minimum lets past dates be entered, for example stock that
            // has already expired.
            ExpiryEntry.MinimumDate = DateTime.MinValue;

            // Serials
            Serials = new ObservableList<SerialViewModelContainer>();

            // Cancel Button
            CancelBtn = new DialogButton(mCancel);
            // Cancel gets its command in ShowReceiveItemDialog, where it can capture that dialog's
            // line and starting quantity.
            CancelBtn.BackgroundColor = ZenColor.ZenCharcoalGray;
            CancelBtn.TextColor = Color.White;
            CancelBtn.VerticalOptions = LayoutOptions.End;

            // Remove Button
            RemoveBtn = new DialogButton("Remove");
            // Remove clears the open item from the cards, receivedItems and receivedSerials via
            // RemoveReceivedItem.
            RemoveBtn.SetAppThemeColor(VisualElement.BackgroundColorProperty, ZenColor.PopupCancelBackground, ZenColor.PopupCancelBackgroundDark);
            RemoveBtn.SetAppThemeColor(Button.TextColorProperty, ZenColor.PopupCancelText, ZenColor.PopupCancelTextDark);
            RemoveBtn.VerticalOptions = LayoutOptions.End;
            RemoveBtn.Clicked += async (s, e) =>
            {

                // The item id comes from the hidden IMasterId label of the currently open dialog.
                RemoveReceivedItem(Convert.ToInt32(IMasterId.Text));
            };

            // Save Button
            SaveBtn = new DialogButton(mSave);
            // Save hands the dialog's item id and quantity to SaveReceiveItem.
            SaveBtn.BackgroundColor = ZenColor.PopupSaveBackground;
            SaveBtn.TextColor = ZenColor.PopupSaveText;
            SaveBtn.VerticalOptions = LayoutOptions.End;
            SaveBtn.Clicked += async (s, e) =>
            {
                // Empty quantity text becomes 0, which SaveReceiveItem rejects with an alert. Text
                // that is not a whole number makes Convert.ToInt32 throw a FormatException.
                SaveReceiveItem(Convert.ToInt32(IMasterId.Text), string.IsNullOrEmpty(DeliveredPicker.PickerEntry.Text) ? 0 : Convert.ToInt32(DeliveredPicker.PickerEntry.Text));
            };

            // Holds the search bar and, when enabled, the scan icon on one horizontal row.
            var searchStack = new StackLayout
            {
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(0, 0, 0, 0),
            };
            searchStack.SetAppThemeColor(VisualElement.BackgroundColorProperty, ZenColor.EntryBackground, ZenColor.PageBackgroundDark);

            // With the barcode setting on, the row also gets the scan icon; OnSizeAllocated
            // narrows the search bar more in that case to leave room for it.
            if (App.Settings.enablebarcodeapplication == 1)
            {
                searchStack.Children.Add(itemSearchBar);
                searchStack.Children.Add(Barcode);
                Barcode.GestureRecognizers.Add(new TapGestureRecognizer { Command = Scan });
            }
            else
            {
                searchStack.Children.Add(itemSearchBar);
            }
                // Supplier caption and name side by side above the search row.
                var supplierStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(5, 5, 5, 5),
                Children = {
                    SupplierLabel,
                    Supplier,
                }
            };
            supplierStack.SetAppThemeColor(VisualElement.BackgroundColorProperty, ZenColor.PageBackground, ZenColor.PageBackgroundDark);

            // Top-to-bottom order: supplier, search row, item cards, then Previous and Next at the
            // bottom.
            var content = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(20),
                Children = {
                    supplierStack,
                    searchStack,
                    ItemsList,
                    new StackLayout {
                        VerticalOptions = LayoutOptions.End,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Orientation = StackOrientation.Horizontal,
                        Children = {
                            previousButton,
                            nextButton,
                        }
                    }
                }
            };

            // allContent is both this page's Content and the content of the PopupLayout that
            // CloseReceiveItemDialog dismisses.
            allContent = content;

            this.allContent.SetAppThemeColor(BackgroundColorProperty, ZenColor.PageBackground, ZenColor.PageBackgroundDark);

            this.Popup = new PopupLayout(true);
            this.Popup.Content = allContent;

            this.Content = this.allContent;
        }

        StackLayout allContent;
        public static bool popupDisplayed = false;

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        /// <summary>
        /// Removes every trace of one item: its card(s) on this page and the confirm page, its
        /// serials and every receivedItems entry with that id. A passed poline has its quantity
        /// zeroed first. When reached from CloseReceiveItemDialog, itemClosedWithZeroAmount stops
        /// it from closing the dialog again.
        /// </summary>
        async void RemoveReceivedItem(int imasterid, PurchaseOrderLine poline = null)
        {
            if(poline != null)
            {
                poline.polqty = 0;
            }

            // ToggleDialogButtons flips rather than sets, so this call and the one after the work
            // disable the buttons and restore them as a pair. ShowReceiveItemDialog enables all
            // three on open, which gives the pair a known starting state.
            ToggleDialogButtons();

            // Update Current List
            Data.ItemMaster removeItem = ItemMasterDataAccess.GetItemMasterById(imasterid);

            if (removeItem != null)
            {
                var zed = ItemsList.Table.ItemsSource;
                List<ReceiveNoPOViewModel> newCurrentList = new List<ReceiveNoPOViewModel>();
                int colorIndex = 0;
                // Cards are matched on SKU text, exactly and case-sensitively: a card whose
                // polvitemno equals the item master's SKU is dropped and all others are kept.
                foreach (ReceiveNoPOViewModel rcv in ItemsList.Table.ItemsSource)
                {
                    rcv.colorIndex = colorIndex;
                    if (rcv.polvitemno != removeItem.imastersku)
                    {
                        newCurrentList.Add(rcv);
                    }
                }
                // The card list is replaced on the main thread; the confirm page's list is
                // assigned the same new list directly.
                Device.BeginInvokeOnMainThread(() =>
                {
                    ItemsList.Table.ItemsSource = newCurrentList;
                    ItemsList.Table.SetAppThemeColor(BackgroundColorProperty, ZenColor.PageBackground, ZenColor.ListCellBackgroundEvenDark);
                });
                ReceiveWithoutPOConfirmPage.ItemsList.Table.ItemsSource = newCurrentList;

                // Update Received Serial List
                if (removeItem.serialized == 1)
                {
                    List<ReceivedNoPoSerial> removeSerialsList = new List<ReceivedNoPoSerial>();
                    foreach (ReceivedNoPoSerial serial in ReceiveWithoutPOGeneralPage.receivedSerials.ToList())
                    {
                        if (serial.imasterid == removeItem.imasterid)
                        {
                            ReceiveWithoutPOGeneralPage.receivedSerials.Remove(serial);
                        }
                    }
                }
            }
            List<ReceivedNoPoItem> removeItemsList = new List<ReceivedNoPoItem>();
            // Runs even when the item master lookup above returned null, so receivedItems entries
            // for that id are still removed. The ToList copy again allows removal inside the loop.
            foreach (var receivedItem in ReceiveWithoutPOGeneralPage.receivedItems.ToList())
            {
                if (receivedItem.imasterid == imasterid)
                {
                    ReceiveWithoutPOGeneralPage.receivedItems.Remove(receivedItem);
                }
            }
            ToggleDialogButtons();
            // Only the Remove button path gets here with the flag false and closes the dialog; the
            // close passes -1 and true, which keeps CloseReceiveItemDialog out of its removal
            // branch.
            if (!itemClosedWithZeroAmount)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    CloseReceiveItemDialog(-1, true);
                });
            }
        }

        /// <summary>
        /// Builds and shows the per-item modal: SKU, optional putaway picker, location dropdown,
        /// quantity, then lot, expiry and serial inputs only when the item master requires them,
        /// and the Save/Cancel/Remove row. It returns early with an alert when the page has no
        /// receive location. The poline supplies the starting quantity and the card's location for
        /// the dropdown default.
        /// </summary>
        async void ShowReceiveItemDialog(PurchaseOrderLine poline, int imasterid)
        {
            // Set before the location check, so other code reading the static flag sees a dialog
            // as starting even on the early return below.
            popupDisplayed = true;

            // Ensure that there is a location
            if (ReceiveWithoutPOGeneralPage.ReceiveLocationId <= 0)
            {
                await new ZenAlert("", mNoLocationError, mOk, "", true).DisplayZenAlert();
                return;
            }

            // Recreated for each dialog so Save, Remove and Close act on this item's id.
            IMasterId = new PickerInputLabel(imasterid.ToString());
            IMasterId.IsVisible = false;

            // The model built from poline provides the SKU shown in the header and the LocationId
            // that SetDefaultLocationForComboBox compares against.
            ReceiveNoPOViewModel itemModel = new ReceiveNoPOViewModel(poline);
            Data.ItemMaster itemMaster = ItemMasterDataAccess.GetItemMasterById(imasterid);

            // All three buttons start enabled, so the paired ToggleDialogButtons calls in Save and
            // Remove begin from a known state.
            SaveBtn.IsEnabled = true;
            CancelBtn.IsEnabled = true;
            RemoveBtn.IsEnabled = true;

            var sv = new ScrollView();
            StackLayout popupContent = new StackLayout();
            StackLayout popupInputs = new StackLayout();

            // Label and value share the header row in a 4:6 width ratio.
            List<int> proportions = new List<int> { 4, 6 };

            PickerInputLabel skuLabel = new PickerInputLabel(Lexicon.GetField("ITEMMASTER", "IMFSKU"));
            PickerInputLabel skuAmount = new PickerInputLabel(itemModel.polvitemno);
            skuLabel.SetAppThemeColor(VisualElement.BackgroundColorProperty, ZenColor.PageBackground, this.BackgroundColor);
            skuAmount.SetAppThemeColor(VisualElement.BackgroundColorProperty, ZenColor.PageBackground, this.BackgroundColor);
            skuAmount.HorizontalOptions = LayoutOptions.End;

            List<View> skuInfo = new List<View>
                {
                    skuLabel,
                    skuAmount,
                };

            popupContent.Children.Add(new InputGrid(skuInfo, proportions));

            // The putaway picker appears only when the user must specify putaway; its locations
            // come from the warehouse chosen on ReceiveWithoutPOGeneralPage.
            if (App.LoggedInUser.specifyputaway == 1)
            {
                PutawayLocations = LocationDataAccess.GetLocationsForWarehouse(ReceiveWithoutPOGeneralPage.WarehouseId);

                PutawayLocationPicker = new Picker();
                PutawayLocationPicker.SetAppThemeColor(VisualElement.BackgroundColorProperty, ZenColor.PageBackground, ZenColor.DialogFrameBackgroundDark);
                PutawayLocationPicker.MinimumWidthRequest = 100;
                PutawayLocationPicker.Title = mSelectLocation;
                // Names are added in list order, so a picker index maps straight back to
                // PutawayLocations at the same index, which the handler below relies on.
                PutawayLocations.ForEach(loc =>
                {
                    PutawayLocationPicker.Items.Add(loc.ilname);
                });

                PutawayLocationRow = new InputRowPicker(mLocation, PutawayLocationPicker);
                PutawayLocationRow.RowLabel.SetAppThemeColor(VisualElement.BackgroundColorProperty, ZenColor.PageBackground, ZenColor.DialogFrameBackgroundDark);
                PutawayLocationRow.RowPicker.SetAppThemeColor(VisualElement.BackgroundColorProperty, ZenColor.PageBackground, ZenColor.DialogFrameBackgroundDark);
                PutawayLocationRow.SetAppThemeColor(VisualElement.BackgroundColorProperty, ZenColor.PageBackground, ZenColor.DialogFrameBackgroundDark);
                PutawayLocationRow.RowPicker.SetAppThemeColor(Picker.TextColorProperty, Color.Black, Color.White);

                PutawayLocationRow.RowPicker.SelectedIndexChanged += (s, e) =>
                {
                    // Stores the chosen location's id; SaveReceiveItem and ReceiveOneToOne put it
                    // on the line when putaway is required.
                    PutawayLocationId = PutawayLocations[PutawayLocationRow.RowPicker.SelectedIndex].ilid;
                };

                popupContent.Children.Add(PutawayLocationRow);
            }

            // The item-level locations come from the user's warehouse; PutawayLocations stays the
            // list the putaway picker was filled from, which its handler above indexes.
            List<InvLocation> userWarehouseLocations = LocationDataAccess.GetLocationsForWarehouse(App.LoggedInUser.whid);

            // Each location of the user's warehouse becomes a row (name, id). The list is both the
            // dropdown's source and comboBoxData, which SearchView_TextChanged filters and
            // searches.
            this.comboBoxData = new List<Views.Elements.DataLists.Cells.ComboBoxListData>();
            foreach (var loc in userWarehouseLocations)
            {
                this.comboBoxData.Add(new Views.Elements.DataLists.Cells.ComboBoxListData()
                {
                    RowText = loc.ilname,
                    Id = loc.ilid,
                });
            }

            // Same handler pattern as the item search: text changes and focus loss both go to
            // SearchView_TextChanged, and a pick goes to LocationPicker_ItemTapped.
            this.itemLevelLocationComboBox = new ComboBox<ComboBoxListData>(comboBoxData,
                new EventHandler<TextChangedEventArgs>(SearchView_TextChanged),
                new EventHandler<FocusEventArgs>(SearchView_TextChanged),
                new EventHandler<FocusEventArgs>(SearchView_GainedFocus),
                new EventHandler<SelectedItemChangedEventArgs>(LocationPicker_ItemTapped));

            this.itemLevelLocationComboBox.SetAppThemeColor(BackgroundColorProperty, ZenColor.EntryBackground, ZenColor.EntryBackgroundDark);
            this.itemLevelLocationComboBox.SearchBar.HorizontalTextAlignment = TextAlignment.Center;
            this.itemLevelLocationComboBox.SearchBar.SetAppThemeColor(SearchBar.TextColorProperty, Color.Black, Color.White);
            this.itemLevelLocationComboBox.SearchBar.SetAppThemeColor(BackgroundColorProperty, ZenColor.EntryBackground, ZenColor.EntryBackgroundDark);
            this.itemLevelLocationComboBox.SetAppThemeColor(VisualElement.BackgroundColorProperty, ZenColor.EntryBackground, ZenColor.EntryBackgroundDark);
            this.itemLevelLocationComboBox.DropDown.SetAppThemeColor(VisualElement.BackgroundColorProperty, ZenColor.EntryBackground, ZenColor.EntryBackgroundDark);

            // Must run after the dropdown exists, because it walks the dropdown's rows to choose a
            // default and sets IndividualReceiveLocationID to that row's id.
            SetDefaultLocationForComboBox(previousLocationSelected, itemMaster.imastersku, itemModel);

            popupContent.Children.Add(itemLevelLocationComboBox);

            // Thin horizontal separator between the location area and the inputs below.
            BoxView bv = new BoxView { Color = ZenColor.PopupLineSeperator };
            bv.HeightRequest = 1;
            bv.WidthRequest = 800;

            popupContent.Children.Add(bv);

            // Caps the quantity entry at 999999.
            double maxPick = 999999;
            DeliveredPicker = new ItemPicker(false);
            DeliveredPicker.PickerEntry.Max = Convert.ToInt32(maxPick);

            // An existing card reopens with its current quantity; a new card (polqty 0 or less)
            // starts at "1". Example: a first scan with polqty 0 opens showing 1.
            if (poline.polqty > 0)
            {
                DeliveredPicker.PickerEntry.Text = Convert.ToString(poline.polqty);
            }
            else
            {
                DeliveredPicker.PickerEntry.Text = "1";
            }

            popupInputs.Children.Add(DeliveredPicker);

            List<int> itemPropsSmall = new List<int> { 1, 1 };

            // Lot Number
            if (itemMaster.tracklot == 1)
            {
                foreach (Data.ReceivedNoPoItem item in ReceiveWithoutPOGeneralPage.receivedItems)
                {
                    if (itemMaster.imasterid == item.imasterid)
                    {
                        LotNumberEntry.Text = item.lotnumber;
                    }
                }

                DialogInputLabel lotLabel = new DialogInputLabel(Lexicon.GetField("ITEMMASTER", "IMFLOTNO") + ":");
                lotLabel.SetAppThemeColor(VisualElement.BackgroundColorProperty, ZenColor.PageBackground, ZenColor.PageBackgroundDark);

                List<View> lotInfo = new List<View>
                {
                    lotLabel,
                    LotNumberEntry,
                };

                popupInputs.Children.Add(new InputGrid(lotInfo, itemPropsSmall));
            }

            // ExpiryEntry Date
            if (itemMaster.perishable == 1)
            {
                foreach (Data.ReceivedNoPoItem item in ReceiveWithoutPOGeneralPage.receivedItems)
                {
                    if (itemMaster.imasterid == item.imasterid)
                    {
                        ExpiryEntry.Date = DateTime.Parse(item.expirydate);
                    }
                }
                DialogInputLabel expiryLabel = new DialogInputLabel(mExpiryDate + ":");
                expiryLabel.SetAppThemeColor(VisualElement.BackgroundColorProperty, ZenColor.PageBackground, ZenColor.PageBackgroundDark);

                List<View> dateInfo = new List<View>
                {
                    expiryLabel,
                    ExpiryEntry
                };

                popupInputs.Children.Add(new InputGrid(dateInfo, itemPropsSmall));
            }

            // Serials
            if (itemMaster.serialized == 1)
            {
                foreach (Data.ReceivedNoPoSerial receivedSerial in ReceiveWithoutPOGeneralPage.receivedSerials)
                {
                    if (receivedSerial.imasterid == itemMaster.imasterid)
                    {
                        SerialViewModel svm = new SerialViewModel(receivedSerial.serialno, new Command<string>((text) =>
                        {
                            RemoveSerial(text);
                        }));

                        Serials.Insert(0, new SerialViewModelContainer(receivedSerial.serialno, svm));
                    }
                }

                // Opens a serial panel sized by the current quantity text, read as a double; the
                // text must parse as a number when the button is pressed.
                var ScanSerialBtn = new SerialScanButton(mScanSerial);

                ScanSerialBtn.Clicked += (s2, e2) =>
                {
                    var serialPanel = new ReceiveNoPOSerialLayout(imasterid, Convert.ToDouble(DeliveredPicker.PickerEntry.Text), Serials);
                    serialPanel.CloseButton.Clicked += (s3, e3) =>
                    {
                        // On close, the panel's collection replaces this page's Serials, which is
                        // what SaveReceiveItem writes into receivedSerials.
                        Serials = serialPanel.Serials;
                        serialPopup.ClosePopupElement();
                    };

                    // Add Serial Numbers In If There Are Any
                    foreach (Data.ReceivedNoPoSerial receivedSerial in ReceiveWithoutPOGeneralPage.receivedSerials)
                    {
                        if (receivedSerial.imasterid == itemMaster.imasterid)
                        {
                            // The stored serial is upper-cased in place inside receivedSerials
                            // before it is added to the panel.
                            receivedSerial.serialno = receivedSerial.serialno.ToUpper();
                            serialPanel.AddSerial(receivedSerial.serialno);
                        }
                    }

                    var everything = new StackLayout();
                    everything.Children.Add(serialPanel);

                    serialPopup = new Pelviria.Views.Elements.PopupElement(null, everything, true, false);
                    // Pushed without await, so the handler returns while the modal is still
                    // animating in.
                    Navigation.PushModalAsync(serialPopup);
                };

                popupInputs.Children.Add(ScanSerialBtn);
            }

            // Children of the scrolled inputs stack; the button row is appended after all inputs
            // so it sits last.
            var btnLayoutSpec = popupInputs.Children;

            StackLayout btnsbox = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
                Children = {
                        SaveBtn,
                        CancelBtn,
                        RemoveBtn,
                    }
            };

            btnLayoutSpec.Add(btnsbox);

            sv.Content = popupInputs;
            popupContent.Children.Add(sv);

            // Cancel closes with the starting quantity and the found flag from the last search.
            // Example: a new card (polqty 0, foundQuantityIncreased false) is removed on Cancel; a
            // tapped card with quantity 4 just closes.
            quantityAmount = poline.polqty;
            CancelBtn.Command = new Command(() =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    CloseReceiveItemDialog(quantityAmount, foundQuantityIncreased, poline);
                });
            });

            // The dropdown gets a reference to the popup before it is pushed.
            itemPopup = new Pelviria.Views.Elements.PopupElement(null, popupContent, true, true);

            this.itemLevelLocationComboBox.Page = itemPopup;
            await Navigation.PushModalAsync(itemPopup);
        }

        /// <summary>
        /// Removes the first container whose serial number matches and sends "updateSerials" only
        /// when a removal happened; an unknown number changes nothing and sends nothing.
        /// </summary>
        private void RemoveSerial(string serialNo)
        {
            SerialViewModelContainer cont = null;
            foreach (var scont in this.Serials)
            {
                if (scont.SVM.SerialNumber == serialNo)
                {
                    cont = scont;
                    break;
                }
            }

            if (cont != null && this.Serials.Remove(cont))
            {
                MessagingCenter.Send<ReceiveWithoutPOItemsPage>(this, "updateSerials");
            }
        }

        /// <summary>
        /// Runs when a location row is picked: resets every row's colour to the dropdown
        /// background, highlights the pick, shows it as the placeholder, clears the typed text and
        /// stores its id as IndividualReceiveLocationID. Any exception is swallowed, for example a
        /// null selection when the selection is cleared.
        /// </summary>
        private void LocationPicker_ItemTapped(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                foreach(var listItem in this.itemLevelLocationComboBox.ListItems)
                {
                    listItem.BackgroundColor = this.itemLevelLocationComboBox.DropDown.BackgroundColor;
                }

                var savePrefLoc = (Pelviria.Views.Elements.DataLists.Cells.ComboBoxListData)this.itemLevelLocationComboBox.DropDown.SelectedItem;

                // The highlight colour depends on an app mode flag.
                savePrefLoc.BackgroundColor = App.QuaralixMode ? ZenColor.QuaralixBlue : ZenColor.ZenBlueGray;

                itemLevelLocationComboBox.SearchBar.Placeholder = "Location: " + savePrefLoc.RowText;
                this.itemLevelLocationComboBox.SearchBar.Text = string.Empty;
                ReceiveWithoutPOGeneralPage.IndividualReceiveLocationID = savePrefLoc.Id;


                // Unfocus is queued on the main thread so the dropdown closes after the selection
                // has been handled.
                Device.BeginInvokeOnMainThread(() => { this.itemLevelLocationComboBox.Unfocus(); });
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Waits 150 ms and gives up if the location text was cleared meanwhile, so a quickly
        /// corrected entry raises no alarm. Otherwise it plays the alert sound for about 150 ms,
        /// tries to vibrate (any error, such as no vibration support, is ignored), shows the alert
        /// and clears the text.
        /// </summary>
        private async void ShowLocationNotFoundAlert()
        {
            await Task.Delay(150);
            if (itemLevelLocationComboBox.SearchBar.Text == string.Empty) { return; }
            ISimpleAudioPlayer player = CrossSimpleAudioPlayer.Current;
            player.Load("AlertSound.wav");
            Task.Run(() => { player.Play(); });
            await Task.Delay(150);
            player.Stop();

            try
            {
                Vibration.Vibrate();
            }
            catch (Exception Ex) { }

            await new ZenAlert("", mLocationNotFound, mOk, "", true).DisplayZenAlert();
            itemLevelLocationComboBox.SearchBar.Text = string.Empty;
        }

        /// <summary>
        /// Brings the current selection into view. With empty text it queues an unfocus and a
        /// refocus of the search bar itself, so typing lands in the entry rather than the dropdown,
        /// and shows the search prompt as placeholder.
        /// </summary>
        private void SearchView_GainedFocus(object sender, EventArgs e)
        {
            if (itemLevelLocationComboBox.DropDown.SelectedItem != null)
            {
                itemLevelLocationComboBox.DropDown.ScrollTo(itemLevelLocationComboBox.DropDown.SelectedItem, ScrollToPosition.MakeVisible, true);
            }

            var send = (Pelviria.Elements.ComboBoxEntry)sender;
            if (string.IsNullOrEmpty(send.Text) || string.IsNullOrWhiteSpace(send.Text))
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    this.itemLevelLocationComboBox.Unfocus();
                    this.itemLevelLocationComboBox.DropDown.Unfocus();
                    this.itemLevelLocationComboBox.SearchBar.Focus();
                });
                send.Placeholder = mScanOrSearchLocation;
            }
        }

        /// <summary>
        /// One handler for both text changes and focus loss on the location box, in priority order:
        /// empty text, a "LOC+" scan, typing while focused, then focus lost with text left over.
        /// The dropdown shows only while the bar is focused.
        /// </summary>
        private void SearchView_TextChanged(object sender, EventArgs e)
        {
            var bar = (Pelviria.Elements.ComboBoxEntry)sender;
            this.itemLevelLocationComboBox.DropDown.IsVisible = bar.IsFocused ? true : false;
            if (string.IsNullOrWhiteSpace(bar.Text))
            {
                this.itemLevelLocationComboBox.DropDown.ItemsSource = this.comboBoxData;
                // Height fits up to three rows. Example: 2 locations give 2 row heights, 10 give
                // 3.
                this.itemLevelLocationComboBox.DropDown.HeightRequest = comboBoxData.Count < 3 ? (this.itemLevelLocationComboBox.DropDown.RowHeight * comboBoxData.Count) : (this.itemLevelLocationComboBox.DropDown.RowHeight * 3);
                var itemDrop = (ComboBoxListData)this.itemLevelLocationComboBox.DropDown.SelectedItem;
                if (itemDrop != null)
                {

                    bar.Placeholder = "Location: " + itemDrop.RowText;
                }
            }
            else if (bar.Text.StartsWith("LOC+"))
            {
                // A scanned "LOC+" code carries a location id after the 4-character prefix.
                // Example: "LOC+42" gives "42", looked up as 42; the bar text then becomes that
                // location's name, which runs this handler again under the later branches.
                var loc = bar.Text.Substring(4, (bar.Text.Length - 4));

                try
                {
                    Data.InvLocation location = Data.LocationDataAccess.GetInvLocation(Convert.ToInt32(loc));
                    bar.Text = location.ilname;
                }
                catch (Exception ex)
                {
                    // A bad id (non-numeric text, or no location found) is silent while the user
                    // is still typing; the alert only shows once focus has left the bar.
                    if (!bar.IsFocused)
                    {
                        ShowLocationNotFoundAlert();
                    }
                }
            }
            else if (bar.IsFocused)
            {
                //has focus

                List<Pelviria.Views.Elements.DataLists.Cells.ComboBoxListData> dataList = new List<Pelviria.Views.Elements.DataLists.Cells.ComboBoxListData>();
                // Partial input of the "LOC+" prefix may match no names; in that case the dropdown
                // is hidden instead of showing an empty list, while the code is still being typed.
                if ((bar.Text == "L") || (bar.Text == "LO") || (bar.Text == "LOC"))
                {
                    dataList = comboBoxData.FindAll(loc => loc.RowText.ToLower().Contains(bar.Text.ToLower()));
                    if (dataList.Count == 0)
                    {
                        this.itemLevelLocationComboBox.DropDown.IsVisible = false;
                    }
                    else
                    {

                        this.itemLevelLocationComboBox.DropDown.ItemsSource = dataList;
                    }
                }
                else
                {
                    // Case-insensitive substring match on location names.
                    dataList = comboBoxData.FindAll(loc => loc.RowText.ToLower().Contains(bar.Text.ToLower()));
                    this.itemLevelLocationComboBox.DropDown.ItemsSource = dataList;
                }

                this.itemLevelLocationComboBox.DropDown.HeightRequest = dataList.Count < 3 ? (this.itemLevelLocationComboBox.DropDown.RowHeight * dataList.Count) : (this.itemLevelLocationComboBox.DropDown.RowHeight * 3);
            }
            else
            {
                //lost focus
                var myItem = comboBoxData.Find(loc => loc.RowText.ToLower().Equals(bar.Text.ToLower()));
                // Focus left with text: only an exact, case-insensitive name match is accepted.
                // The match becomes the selection, gets the highlight colour, and its name moves
                // from the text to the placeholder; every other row is reset to the page
                // background.
                if (myItem != null)
                {
                    foreach (var item in comboBoxData)
                    {
                        if (item == myItem)
                        {
                            //found match, highlight it and clear text and set placeholder to the selected loc
                            this.itemLevelLocationComboBox.DropDown.SelectedItem = item;
                            item.BackgroundColor = ZenColor.SaveButtonBackground;
                            bar.Text = string.Empty;
                            bar.Placeholder = "Location: " + item.RowText;
                        }
                        else
                        {
                            item.BackgroundColor = this.BackgroundColor;
                        }
                    }
                }
                else
                {
                    // No exact match raises the location-not-found alert, which also clears the
                    // text.
                    ShowLocationNotFoundAlert();
                }
            }
        }

        /// <summary>
        /// Preselects the dropdown row for the opening dialog. The target is the item's preferred
        /// location in the user's warehouse, or the page-level ReceiveLocationId when there is
        /// none. It applies only when the card has no location yet (LocationId 0); otherwise the
        /// row equal to the card's LocationId is chosen. The first matching row wins. itemModel is
        /// dereferenced, so callers must pass one despite the default.
        /// </summary>
        private void SetDefaultLocationForComboBox(ComboBoxListData lastSelectedlocation, string itemSku, ReceiveNoPOViewModel itemModel = null)
        {
            foreach (var locationItem in itemLevelLocationComboBox.ListItems)
            {

                // GetItemMasterBySKU(...).First() throws when no item has that SKU, so the SKU
                // must exist.
                int imasterid = ItemMasterDataAccess.GetItemMasterBySKU(itemSku).First().imasterid;

                int whID = App.LoggedInUser.whid;

                int itemWhLocationINVLocationID = ItemMasterWarehouseDataAccess.GetItemsWarehouseLocationID(imasterid, whID);

                // Example: no preferred location (0) and page location 7 give 7; a preferred
                // location 12 gives 12 whatever the page location is.
                int potentialLocationLoc = itemWhLocationINVLocationID > 0 ? itemWhLocationINVLocationID : ReceiveWithoutPOGeneralPage.ReceiveLocationId;
                //use master whkpref if it has one first. other wise use the page preferred loc as a fail-safe
                if (locationItem.Id == potentialLocationLoc && itemModel.LocationId == 0)
                {
                    ReceiveWithoutPOGeneralPage.IndividualReceiveLocationID = locationItem.Id;

                    locationItem.BackgroundColor = ZenColor.SaveButtonBackground;
                    lastSelectedlocation = locationItem;
                    itemLevelLocationComboBox.DropDown.SelectedItem = locationItem;
                    this.itemLevelLocationComboBox.SearchBar.Placeholder = "Location: " + locationItem.RowText;
                    break;
                }
                else if (locationItem.Id == itemModel.LocationId)
                {
                    ReceiveWithoutPOGeneralPage.IndividualReceiveLocationID = locationItem.Id;
                    locationItem.BackgroundColor = ZenColor.SaveButtonBackground;
                    lastSelectedlocation = locationItem;
                    itemLevelLocationComboBox.DropDown.SelectedItem = locationItem;
                    this.itemLevelLocationComboBox.SearchBar.Placeholder = "Location: " + locationItem.RowText;
                    break;
                }
            }
        }

        /// <summary>
        /// BEGIN - COMBOBOX ITEM MASTER SEARCH BAR
        /// </summary>

        private List<Views.Elements.DataLists.Cells.ComboBoxListData> comboBoxData;

        /// <summary>
        /// One-to-one receiving, used for typed scans while that setting is on. An existing
        /// received line gets one more unit; a new item either opens the dialog (when it needs lot,
        /// serial or expiry data) or gets a line with quantity 1. Cards then get the location name
        /// and serial list, and the search bar is cleared and refocused.
        /// </summary>
        async void ReceiveOneToOne(int imasterid, PurchaseOrderLine poline, ReceiveNoPOViewModel itemCard)
        {
            // Item should be found in the list so lets just quantity after every scan
            bool found = false;
            // relevantItem is only set on the existing-line path.
            Data.ReceivedNoPoItem relevantItem;
            foreach (var receivedItem in ReceiveWithoutPOGeneralPage.receivedItems)
            {
                if (receivedItem.imasterid == imasterid)
                {
                    // One scan adds exactly one unit to the existing line.
                    receivedItem.deliveredquantity++;

                    // Location precedence: the putaway pick when putaway is required, else a
                    // nonzero IndividualReceiveLocationID, else the page location. Example:
                    // putaway off, individual 0, page 5 gives 5.
                    if (App.LoggedInUser.specifyputaway == 1)
                    {
                        receivedItem.invlocationid = PutawayLocationId;
                    }
                    else if (ReceiveWithoutPOGeneralPage.IndividualReceiveLocationID != 0)
                    {
                        receivedItem.invlocationid = ReceiveWithoutPOGeneralPage.IndividualReceiveLocationID;
                    }
                    else
                    {
                        receivedItem.invlocationid = ReceiveWithoutPOGeneralPage.ReceiveLocationId;
                    }
                    found = true;
                    relevantItem = receivedItem;
                    // Every line with the same item id gets the same location, so duplicate lines
                    // for an item stay consistent.
                    foreach (var receivedItemInside in ReceiveWithoutPOGeneralPage.receivedItems)
                    {
                        if (receivedItemInside.imasterid == imasterid)
                        {
                            if (App.LoggedInUser.specifyputaway == 1)
                            {
                                receivedItemInside.invlocationid = PutawayLocationId;
                            }
                            else if (ReceiveWithoutPOGeneralPage.IndividualReceiveLocationID != 0)
                            {
                                receivedItemInside.invlocationid = ReceiveWithoutPOGeneralPage.IndividualReceiveLocationID;
                            }
                            else
                            {
                                receivedItemInside.invlocationid = ReceiveWithoutPOGeneralPage.ReceiveLocationId;
                            }
                        }
                    }
                    // For serialized items, serials of other items are kept and this item's
                    // serials are rebuilt from Serials, each stamped with the same location, the
                    // receipt text as ponumber and receiptid 0.
                    if (ItemMasterDataAccess.GetItemMasterById(imasterid).serialized == 1)
                    {
                        List<Data.ReceivedNoPoSerial> updatedSerials = new List<Data.ReceivedNoPoSerial>();
                        foreach (Data.ReceivedNoPoSerial serial in ReceiveWithoutPOGeneralPage.receivedSerials)
                        {
                            if (serial.imasterid != imasterid)
                            {
                                updatedSerials.Add(serial);
                            }
                        }
                        foreach (SerialViewModelContainer serViewCont in Serials)
                        {
                            Data.ReceivedNoPoSerial newSerial = new Data.ReceivedNoPoSerial();
                            newSerial.imasterid = imasterid;
                            if (App.LoggedInUser.specifyputaway == 1)
                            {
                                newSerial.invlocationid = PutawayLocationId;
                            }
                            else if (ReceiveWithoutPOGeneralPage.IndividualReceiveLocationID != 0)
                            {
                                newSerial.invlocationid = ReceiveWithoutPOGeneralPage.IndividualReceiveLocationID;
                            }
                            else
                            {
                                newSerial.invlocationid = ReceiveWithoutPOGeneralPage.ReceiveLocationId;
                            }
                            newSerial.ponumber = ReceiveWithoutPOGeneralPage.Receipt.Text;
                            newSerial.receiptid = 0;
                            newSerial.serialno = serViewCont.SN;
                            updatedSerials.Add(newSerial);
                        }
                        ReceiveWithoutPOGeneralPage.receivedSerials = updatedSerials;
                    }
                }
            }

            if (!found)
            {
                // Add to receive item table
                Data.ReceivedNoPoItem receivedItem = new Data.ReceivedNoPoItem();
                // This first line starts at quantity 0 and is not added to receivedItems on the
                // path that opens the dialog; a Save from that dialog finds no line and creates it
                // there.
                receivedItem.datedelivered = String.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.UtcNow);
                receivedItem.deliveredquantity = 0;
                Data.ItemMaster item = ItemMasterDataAccess.GetItemMasterById(imasterid);
                receivedItem.delivereduom = item.imasteruom;
                receivedItem.imasterid = imasterid;
                receivedItem.purchasedprice = item.imasterprice;
                // Zeroing the line makes the dialog open with "1" as the quantity, since
                // ShowReceiveItemDialog shows "1" for a quantity of 0.
                poline.delivered = 0;
                poline.polqty = 0;
                if (App.LoggedInUser.specifyputaway == 1)
                {
                    receivedItem.invlocationid = PutawayLocationId;
                }
                else if (ReceiveWithoutPOGeneralPage.IndividualReceiveLocationID != 0)
                {
                    receivedItem.invlocationid = ReceiveWithoutPOGeneralPage.IndividualReceiveLocationID;
                }
                else
                {
                    receivedItem.invlocationid = ReceiveWithoutPOGeneralPage.ReceiveLocationId;
                }

                // Determine If there are any fields to populate - lot, serial, expiry date
                Data.ItemMaster itemExtraFields = ItemMasterDataAccess.GetItemMasterById(imasterid);

                // Lot, serial or expiry data cannot be captured by a silent increment, so any of
                // these flags asks the user to open the dialog.
                if (itemExtraFields.tracklot == 1 || itemExtraFields.serialized == 1 || itemExtraFields.perishable == 1)
                {

                    ZenAlert requiredInfoModalResult = new ZenAlert("Information Required", "This item requires additional info", mOk, mCancel, true);

                    await requiredInfoModalResult.DisplayZenAlert();

                    // When the alert's Result is true the dialog opens. Otherwise the new card is
                    // dropped from this page's list, its quantity is set to 0 on both pages, and
                    // the confirm page gets the trimmed list.
                    if (requiredInfoModalResult.Result)
                    {
                        ShowReceiveItemDialog(poline, imasterid);
                    }
                    else
                    {
                        // Remove from list and receivedItems
                        var currentList = new List<ReceiveNoPOViewModel>();
                        foreach (ReceiveNoPOViewModel rcv in ItemsList.Table.ItemsSource)
                        {
                            if (rcv != itemCard)
                            {
                                currentList.Add(rcv);
                            }
                            else
                            {
                                rcv.polqty = 0;
                            }
                        }
                        foreach (ReceiveNoPOViewModel rcv in ReceiveWithoutPOConfirmPage.ItemsList.Table.ItemsSource)
                        {
                            if (rcv == itemCard)
                            {
                                rcv.polqty = 0;
                            }
                        }
                        ItemsList.Table.ItemsSource = currentList;
                        ReceiveWithoutPOGeneralPage.receivedItems.Remove(receivedItem);

                        ReceiveWithoutPOConfirmPage.ItemsList.Table.ItemsSource = currentList;
                    }
                    // Returning here skips the card refresh and the search refocus below, which
                    // would otherwise run under the dialog.
                    return;
                }
                else
                {
                    // Add to receive item table
                    receivedItem = new Data.ReceivedNoPoItem();
                    // A new line starts at quantity 1, and the card's poline mirrors it.
                    receivedItem.datedelivered = String.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.UtcNow);
                    receivedItem.deliveredquantity += 1;
                    poline.polqty = receivedItem.deliveredquantity;
                    item = ItemMasterDataAccess.GetItemMasterById(imasterid);
                    receivedItem.delivereduom = item.imasteruom;
                    receivedItem.imasterid = imasterid;
                    receivedItem.purchasedprice = item.imasterprice;
                    if (App.LoggedInUser.specifyputaway == 1)
                    {
                        receivedItem.invlocationid = PutawayLocationId;
                    }
                    else if (ReceiveWithoutPOGeneralPage.IndividualReceiveLocationID != 0)
                    {
                        receivedItem.invlocationid = ReceiveWithoutPOGeneralPage.IndividualReceiveLocationID;
                    }
                    else
                    {
                        receivedItem.invlocationid = ReceiveWithoutPOGeneralPage.ReceiveLocationId;
                    }
                    receivedItem.ponumber = ReceiveWithoutPOGeneralPage.Receipt.Text;
                    receivedItem.receiptid = 0;
                    
                    // Only this plain path adds the line to receivedItems at once; items that need
                    // extra data wait for the dialog's Save.
                    ReceiveWithoutPOGeneralPage.receivedItems.Add(receivedItem);

                    //if we are adding for the 1st it would be flagged as added at 0, so add for confirm page as well
                    foreach (ReceiveNoPOViewModel rcv in ItemsList.Table.ItemsSource)
                    {
                        // The new card was added with quantity 0, so it is raised to the line's 1
                        // here; the confirm page shares the same card objects through the shared
                        // list.
                        if (rcv.polvitemno == item.imastersku)
                        {
                            if (rcv != null)
                            {
                                rcv.polqty = receivedItem.deliveredquantity;
                            }
                        }
                    }
                }
            }

            // Update the item list card
            Data.ItemMaster itemMaster = ItemMasterDataAccess.GetItemMasterById(imasterid);

            if (itemMaster != null)
            {
                foreach (ReceiveNoPOViewModel rcv in ItemsList.Table.ItemsSource)
                {
                    if (rcv.polvitemno == itemMaster.imastersku)
                    {
                        // should be found in both dialogs
                        if (rcv != null)
                        {
                            // The card shows the item's preferred location in the user's
                            // warehouse, or the page location when there is none, looked up by
                            // name for display.
                            int whlkupreferedloc =
                                ItemMasterWarehouseDataAccess.GetItemsWarehouseLocationID(
                                    ItemMasterDataAccess.GetItemMasterBySKU(rcv.polvitemno).First().imasterid,
                                    App.LoggedInUser.whid);

                            int defaultloc = LocationDataAccess.GetDefaultLocation(App.LoggedInUser.whid).ilid;
                            int locID = whlkupreferedloc > 0 ? whlkupreferedloc : ReceiveWithoutPOGeneralPage.ReceiveLocationId;
                            rcv.polocation = LocationDataAccess.GetInvLocation(locID).ilname;

                            // The card's serial list is the subset of receivedSerials for this
                            // item.
                            rcv.poserials = ReceiveWithoutPOGeneralPage.receivedSerials.FindAll(serial => serial.imasterid == itemMaster.imasterid);
                        }

                    }
                }

                // Same refresh for the confirm page's cards, matched by SKU.
                foreach (ReceiveNoPOViewModel rcv in ReceiveWithoutPOConfirmPage.ItemsList.Table.ItemsSource)
                {
                    if (rcv.polvitemno == itemMaster.imastersku)
                    {
                        // should be found in both dialogs
                        if (rcv != null)
                        {
                            int whlkupreferedloc =
                                ItemMasterWarehouseDataAccess.GetItemsWarehouseLocationID(
                                    ItemMasterDataAccess.GetItemMasterBySKU(rcv.polvitemno).First().imasterid,
                                    App.LoggedInUser.whid);

                            int defaultloc = LocationDataAccess.GetDefaultLocation(App.LoggedInUser.whid).ilid;
                            int locID = whlkupreferedloc > 0 ? whlkupreferedloc : ReceiveWithoutPOGeneralPage.ReceiveLocationId;
                            rcv.polocation = LocationDataAccess.GetInvLocation(locID).ilname;

                            rcv.poserials = ReceiveWithoutPOGeneralPage.receivedSerials.FindAll(serial => serial.imasterid == itemMaster.imasterid);
                        }

                    }
                }
            }
           
            // Clearing and refocusing readies the search bar for the next scan.
            itemSearchBar.SearchBar.Text = string.Empty;
            Device.BeginInvokeOnMainThread(() => { itemSearchBar.SearchBar.Focus(); });
        }

        /// <summary>
        /// Commits the dialog. It rejects a missing putaway location or a quantity of 0 or less
        /// with an alert and leaves the dialog open. Otherwise it updates or creates the received
        /// line with quantity, location, lot, expiry and serials, refreshes the cards on both pages
        /// and closes the dialog.
        /// </summary>
        async void SaveReceiveItem(int imasterid, int quantity)
        {
            // Ensure that there is a putaway location, otherwise show a warning
            if (App.LoggedInUser.specifyputaway == 1 && PutawayLocationId <= 0)
            {
                await new ZenAlert("", mNoLocationError, mOk, "", true).DisplayZenAlert();
                return;
            }

            // The button states are untouched here because the toggle below has not run yet, so
            // the dialog stays usable after the alert.
            if(quantity <= 0)
            {
                await new ZenAlert("", "Item Count is empty or 0", mOk, "", true).DisplayZenAlert();
                SaveBtn.Clicked -= async (s, e) =>
                {
                    SaveReceiveItem(imasterid, string.IsNullOrEmpty(DeliveredPicker.PickerEntry.Text) ? 0 : Convert.ToInt32(DeliveredPicker.PickerEntry.Text));
                };
                return;
            }

            // The toggle disables all three buttons while the save runs. ShowReceiveItemDialog
            // enables all three on the next open, so the states left by the closing calls below do
            // not carry over.
            ToggleDialogButtons();
            SaveBtn.IsEnabled = false;

            // Update Received Item List
            bool found = false;
            Data.ReceivedNoPoItem relevantItem = null;
            foreach (var receivedItem in ReceiveWithoutPOGeneralPage.receivedItems)
            {
                if (receivedItem.imasterid == imasterid)
                {
                    // Saving an existing line remembers the chosen dropdown location in
                    // previousLocationSelected. The next dialog is seeded with it through
                    // SetDefaultLocationForComboBox. With no location selected, the page-level
                    // receive location applies.
                    previousLocationSelected = (ComboBoxListData)this.itemLevelLocationComboBox.DropDown.SelectedItem;
                    ReceiveWithoutPOGeneralPage.IndividualReceiveLocationID = previousLocationSelected?.Id ?? 0;
                    // The dialog's number replaces the stored quantity rather than adding to it.
                    // Example: a line at 3 saved with 5 becomes 5.
                    receivedItem.deliveredquantity = Convert.ToDouble(quantity);
                    found = true;
                    relevantItem = receivedItem;
                    foreach (var receivedItemInside in ReceiveWithoutPOGeneralPage.receivedItems)
                    {
                        if (receivedItemInside.imasterid == imasterid)
                        {
                            receivedItemInside.deliveredquantity = Convert.ToDouble(quantity);
                            if (App.LoggedInUser.specifyputaway == 1)
                            {
                                receivedItemInside.invlocationid = PutawayLocationId;
                            }
                            else if (ReceiveWithoutPOGeneralPage.IndividualReceiveLocationID != 0)
                            {
                                receivedItemInside.invlocationid = ReceiveWithoutPOGeneralPage.IndividualReceiveLocationID;
                            }
                            else
                            {
                                receivedItemInside.invlocationid = ReceiveWithoutPOGeneralPage.ReceiveLocationId;
                            }
                        }
                    }
                    // Populate extra fields
                    Data.ItemMaster item = ItemMasterDataAccess.GetItemMasterById(imasterid);
                    // Extra fields are written only when the item master asks for them; the expiry
                    // uses the same "yyyy-MM-dd HH:mm:ss" text that ShowReceiveItemDialog parses
                    // back.
                    if (item.perishable == 1)
                    {
                        relevantItem.expirydate = String.Format("{0:yyyy-MM-dd HH:mm:ss}", ExpiryEntry.Date);
                    }
                    if (item.tracklot == 1)
                    {
                        relevantItem.lotnumber = LotNumberEntry.Text;
                    }
                    // Serials of other items are kept and this item's are rebuilt from the
                    // dialog's Serials, so serials removed in the dialog leave receivedSerials
                    // too.
                    if (item.serialized == 1)
                    {
                        List<Data.ReceivedNoPoSerial> updatedSerials = new List<Data.ReceivedNoPoSerial>();
                        foreach (Data.ReceivedNoPoSerial serial in ReceiveWithoutPOGeneralPage.receivedSerials)
                        {
                            if (serial.imasterid != imasterid)
                            {
                                updatedSerials.Add(serial);
                            }
                        }
                        foreach (SerialViewModelContainer serViewCont in Serials)
                        {
                            Data.ReceivedNoPoSerial newSerial = new Data.ReceivedNoPoSerial();
                            newSerial.imasterid = imasterid;
                            if (App.LoggedInUser.specifyputaway == 1)
                            {
                                newSerial.invlocationid = PutawayLocationId;
                            }
                            else if (ReceiveWithoutPOGeneralPage.IndividualReceiveLocationID != 0)
                            {
                                newSerial.invlocationid = ReceiveWithoutPOGeneralPage.IndividualReceiveLocationID;
                            }
                            else
                            {
                                newSerial.invlocationid = ReceiveWithoutPOGeneralPage.ReceiveLocationId;
                            }
                            newSerial.ponumber = ReceiveWithoutPOGeneralPage.Receipt.Text;
                            newSerial.receiptid = 0;
                            newSerial.serialno = serViewCont.SN;
                            updatedSerials.Add(newSerial);

                        }
                        ReceiveWithoutPOGeneralPage.receivedSerials = updatedSerials;
                    }
                    // The message name embeds the SKU, so only listeners for this item's name
                    // react.
                    MessagingCenter.Send<ReceiveWithoutPOItemsPage>(this, "updateLocationsInList" + Data.ItemMasterDataAccess.GetItemMasterById(receivedItem.imasterid).imastersku);
                }
            }

            if (!found) // add
            {
                // Add to receive item table
                Data.ReceivedNoPoItem receivedItem = new Data.ReceivedNoPoItem();
                // A new line is stamped with the current UTC time as text, the same format used
                // elsewhere on this page.
                receivedItem.datedelivered = String.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.UtcNow);
                receivedItem.deliveredquantity = Convert.ToDouble(quantity);
                Data.ItemMaster item = ItemMasterDataAccess.GetItemMasterById(imasterid);
                receivedItem.delivereduom = item.imasteruom;
                if (item.perishable == 1)
                {
                    receivedItem.expirydate = String.Format("{0:yyyy-MM-dd HH:mm:ss}", ExpiryEntry.Date);
                }
                if (item.tracklot == 1)
                {
                    receivedItem.lotnumber = LotNumberEntry.Text;
                }
                if (item.serialized == 1)
                {
                    // Add Serials
                    foreach (SerialViewModelContainer svm in Serials)
                    {
                        Data.ReceivedNoPoSerial newReceivedSerial = new Data.ReceivedNoPoSerial();
                        newReceivedSerial.imasterid = imasterid;
                        if (App.LoggedInUser.specifyputaway == 1)
                        {
                            newReceivedSerial.invlocationid = PutawayLocationId;
                        }
                        else if (ReceiveWithoutPOGeneralPage.IndividualReceiveLocationID != 0)
                        {
                            newReceivedSerial.invlocationid = ReceiveWithoutPOGeneralPage.IndividualReceiveLocationID;
                        }
                        else
                        {
                            newReceivedSerial.invlocationid = ReceiveWithoutPOGeneralPage.ReceiveLocationId;
                        }
                        newReceivedSerial.ponumber = ReceiveWithoutPOGeneralPage.Receipt.Text;
                        newReceivedSerial.receiptid = 0;
                        newReceivedSerial.serialno = svm.SN;
                        ReceiveWithoutPOGeneralPage.receivedSerials.Add(newReceivedSerial);
                    }
                }
                receivedItem.imasterid = imasterid;
                receivedItem.purchasedprice = item.imasterprice;
                if (App.LoggedInUser.specifyputaway == 1)
                {
                    receivedItem.invlocationid = PutawayLocationId;
                }
                else if (ReceiveWithoutPOGeneralPage.IndividualReceiveLocationID != 0)
                {
                    receivedItem.invlocationid = ReceiveWithoutPOGeneralPage.IndividualReceiveLocationID;
                }
                else
                {
                    receivedItem.invlocationid = ReceiveWithoutPOGeneralPage.ReceiveLocationId;
                }
                receivedItem.ponumber = ReceiveWithoutPOGeneralPage.Receipt.Text;
                receivedItem.receiptid = 0;
                ReceiveWithoutPOGeneralPage.receivedItems.Add(receivedItem);
                MessagingCenter.Send<ReceiveWithoutPOItemsPage>(this, "updateLocationsInList" + Data.ItemMasterDataAccess.GetItemMasterById(receivedItem.imasterid).imastersku);
            }

            // Update the item list card
            Data.ItemMaster itemMaster = ItemMasterDataAccess.GetItemMasterById(imasterid);

            if (itemMaster != null)
            {
                // Card quantity becomes the saved total and its location text is the dropdown's
                // selected row, which must be set at this point; the serial list is refreshed from
                // receivedSerials.
                foreach (ReceiveNoPOViewModel rcv in ItemsList.Table.ItemsSource)
                {
                    if (rcv.polvitemno == itemMaster.imastersku)
                    {
                        // should be found
                        if (rcv != null)
                        {
                            rcv.polqty = Convert.ToDouble(quantity);
                            var savePrefLoc = (ComboBoxListData)this.itemLevelLocationComboBox.DropDown.SelectedItem;
                            rcv.polocation = savePrefLoc.RowText;
                            rcv.poserials = ReceiveWithoutPOGeneralPage.receivedSerials.FindAll(serial => serial.imasterid == itemMaster.imasterid);
                        }

                    }
                }

                // Same update for the confirm page's cards.
                foreach (ReceiveNoPOViewModel rcv in ReceiveWithoutPOConfirmPage.ItemsList.Table.ItemsSource)
                {
                    if (rcv.polvitemno == itemMaster.imastersku)
                    {
                        // should be found
                        if (rcv != null)
                        {
                            rcv.polqty = Convert.ToDouble(quantity);
                            var savePrefLoc = (ComboBoxListData)this.itemLevelLocationComboBox.DropDown.SelectedItem;
                            rcv.polocation = savePrefLoc.RowText;
                            rcv.poserials = ReceiveWithoutPOGeneralPage.receivedSerials.FindAll(serial => serial.imasterid == itemMaster.imasterid);
                        }

                    }
                }
            }

            SaveBtn.IsEnabled = true;
            ToggleDialogButtons();

            // Closing with the saved quantity, always above 0 here, keeps CloseReceiveItemDialog
            // out of its zero-quantity removal branch.
            Device.BeginInvokeOnMainThread(() =>
            {
                CloseReceiveItemDialog(quantity, foundQuantityIncreased);
            });
        }

        /// <summary>
        /// Drops every card whose quantity is 0 and gives both pages the same trimmed list.
        /// </summary>
        public void RemoveEmptyLine()
        {
            List<ReceiveNoPOViewModel> currentItemList = new List<ReceiveNoPOViewModel>();
            foreach (ReceiveNoPOViewModel rcv in ItemsList.Table.ItemsSource)
            {
                if (rcv.polqty != 0)
                {
                    currentItemList.Add(rcv);
                }
            }
            ItemsList.Table.ItemsSource = currentItemList;
            ReceiveWithoutPOConfirmPage.ItemsList.Table.ItemsSource = currentItemList;
        }

        /// <summary>
        /// Ends any dialog. With quantity 0 and foundItem false it treats the dialog as abandoning
        /// a new card and removes the item first. It then clears the picker, the individual
        /// location, the lot, the serials and the popups, and resets itemClosedWithZeroAmount, the
        /// expiry date and comboBoxTapped for the next item. Example: Remove passes -1 and true, so
        /// no removal runs here.
        /// </summary>
        async void CloseReceiveItemDialog(double quantity = -1, bool foundItem = true, PurchaseOrderLine poline = null)
        {
            if (quantity == 0 && !foundItem)
            {
                // Raised before RemoveReceivedItem so that call does not close the dialog again
                // from inside this one.
                itemClosedWithZeroAmount = true;
                RemoveReceivedItem(Convert.ToInt32(IMasterId.Text), poline);
                quantityAmount = -1;
            }
            DeliveredPicker = null;
            // The next item starts from its own default location instead of this one's.
            ReceiveWithoutPOGeneralPage.IndividualReceiveLocationID = 0;

            // Clear Fields
            LotNumberEntry.Text = null;
            Serials.Clear();
            popupDisplayed = false;
          
            Popup.DismissPopup();
            itemPopup.ClosePopupElement();

            // After a tap or dropdown pick the flag is only cleared; after a scan the search bar
            // is cleared and focused for the next scan.
            if (itemTapped)
            {
                itemTapped = false;
            }
            else
            {
                itemSearchBar.SearchBar.Text = string.Empty;
                itemSearchBar.SearchBar.Focus();
            }

            itemClosedWithZeroAmount = false;
            ExpiryEntry.Date = DateTime.Today;
            this.comboBoxTapped = false;
        }

        /// <summary>
        /// Flips each button, so calls must come in pairs to restore the previous state.
        /// </summary>
        private void ToggleDialogButtons()
        {
            SaveBtn.IsEnabled = !SaveBtn.IsEnabled;
            CancelBtn.IsEnabled = !CancelBtn.IsEnabled;
            RemoveBtn.IsEnabled = !RemoveBtn.IsEnabled;
        }

        /// <summary>
        /// Timer Elapsed runs off the UI thread, so the focus change is queued on the main thread;
        /// it only refocuses when the bar has lost focus and refocus is not paused by
        /// timerCurrentlyDismissed.
        /// </summary>
        private void FocusEvent(Object source, ElapsedEventArgs e)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (!itemSearchBar.SearchBar.IsFocused && !timerCurrentlyDismissed)
                {
                    itemSearchBar.SearchBar.Focus();
                }
            });
        }

        /// <summary>
        /// Stopping the timer keeps it from refocusing a search bar on a page that is no longer
        /// shown.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            focusTimer.Stop();
            focusTimer.Enabled = false;
        }

        /// <summary>
        /// Opens the dialog for a tapped card. It rebuilds a PurchaseOrderLine from the card
        /// (quantity, location, SKU, description, colour) and takes the item id and UOM from the
        /// first item master with that SKU. itemTapped blocks a second dialog until the close
        /// clears it.
        /// </summary>
        async void EditQuantity(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (!itemTapped)
                {
                    var itemCard = (ReceiveNoPOViewModel)ItemsList.Table.SelectedItem;
                    List<ItemMaster> foundItems = ItemMasterDataAccess.GetItemMasterBySKU(itemCard.polvitemno);
                    PurchaseOrderLine poline = new PurchaseOrderLine();

                    if (foundItems != null)
                    {
                        if (foundItems.Count > 0)
                        {
                            ItemMaster item = foundItems.First();
                            if (item != null)
                            {
                                poline.polimasterid = item.imasterid;
                                poline.poluom = item.imasteruom;
                            }
                        }
                    }

                    this.itemTapped = true;
                    poline.locationid = itemCard.LocationId;
                    poline.location = itemCard.polocation;
                    poline.delivered = itemCard.polqty;
                    poline.polqty = itemCard.polqty;
                    poline.polvitemno = itemCard.polvitemno;
                    poline.poldesc = itemCard.poldesc;
                    poline.colorIndex = itemCard.colorIndex;
                    ReceiveNoPOViewModel itemModel = new ReceiveNoPOViewModel(poline);
                    ShowReceiveItemDialog(poline, poline.polimasterid);
                }
            });

        }

        /// <summary>
        /// End
        /// </summary>

        private void ItemMasterComboBox_TextChanged(object sender, EventArgs e)
        {
            // Same branch order as the location box: empty text, an "IM+" id scan, typing while
            // focused, then focus lost with text left over. The dropdown shows only while the bar
            // is focused.
            var bar = (Pelviria.Elements.ComboBoxEntry)sender;
            itemSearchBar.DropDown.IsVisible = bar.IsFocused ? true : false;
            if (string.IsNullOrWhiteSpace(bar.Text))
            {
                itemSearchBar.DropDown.ItemsSource = this.comboData;
                // Height fits up to three rows of the full list. Example: 1 item gives 1 row
                // height, 50 give 3.
                itemSearchBar.DropDown.HeightRequest = comboData.Count < 3 ? (itemSearchBar.DropDown.RowHeight * comboData.Count) : (itemSearchBar.DropDown.RowHeight * 3);
            }
            else if (bar.Text.StartsWith("IM+"))
            {
                // An "IM+" code carries an item master id after the 3-character prefix. Example:
                // "IM+15" gives 15; the bar text then becomes that item's SKU, which runs this
                // handler again.
                var userInputWithOutIMPrefix = bar.Text.Substring(3, (bar.Text.Length - 3));

                try
                {
                    ItemMaster founditem = ItemMasterDataAccess.GetItemMasterById(Convert.ToInt32(userInputWithOutIMPrefix));
                    bar.Text = founditem.imastersku;
                }
                catch (Exception ex)
                {
                    // A bad id stays silent while typing; the item-not-found alert only comes once
                    // focus has left the bar.
                    if (!bar.IsFocused)
                    {
                        PlayAudioAlert(mItemNotFound);
                    }
                }
            }
            else if (bar.IsFocused)
            {
                //has focus
                string textToLower = bar.Text.ToLower();

                // Case-insensitive substring search over SKU, UPC and all five user fields, so a
                // match on any of them lists the item.
                List<ItemMaster> dataList = comboBoxItemMasterData.FindAll(im => im.imastersku.ToLower().Contains(textToLower) ||
                im.imasterupc.ToLower().Contains(textToLower) ||
                im.userfield1.ToLower().Contains(textToLower) ||
                im.userfield2.ToLower().Contains(textToLower) ||
                im.userfield3.ToLower().Contains(textToLower) ||
                im.userfield4.ToLower().Contains(textToLower) ||
                im.userfield5.ToLower().Contains(textToLower));
                List<Views.Elements.DataLists.Cells.ComboBoxListData> comboBoxList = new List<Views.Elements.DataLists.Cells.ComboBoxListData>();
                foreach (ItemMaster item in dataList)
                {
                    comboBoxList.Add(new Views.Elements.DataLists.Cells.ComboBoxListData { RowText = item.imastersku, Id = item.imasterid });
                }

                itemSearchBar.DropDown.ItemsSource = comboBoxList;
                itemSearchBar.DropDown.HeightRequest = dataList.Count < 3 ? (itemSearchBar.DropDown.RowHeight * dataList.Count) : (itemSearchBar.DropDown.RowHeight * 3);

                if (comboBoxList.Count > 0)
                {
                    // The list is scrolled back to its first match so the best candidates are
                    // visible.
                    itemSearchBar.DropDown.ScrollTo(comboBoxList[0], ScrollToPosition.Start, false);
                }
            }
            else
            {
                //lost focus
                ItemMaster founditem = comboBoxItemMasterData.Find(im => im.imastersku.ToLower().Equals((bar.Text.ToLower())) ||
                im.imasterupc.ToLower().Equals(bar.Text.ToLower()) ||
                im.userfield1.ToLower().Equals(bar.Text.ToLower()) ||
                im.userfield2.ToLower().Equals(bar.Text.ToLower()) ||
                im.userfield3.ToLower().Equals(bar.Text.ToLower()) ||
                im.userfield4.ToLower().Equals(bar.Text.ToLower()) ||
                im.userfield5.ToLower().Equals(bar.Text.ToLower()));
                // Focus left: an exact case-insensitive match on any searched field clears the
                // text and makes that item the dropdown's selection, which
                // ItemMasterComboBox_ItemSelected reads.
                if (founditem != null)
                {
                    Views.Elements.DataLists.Cells.ComboBoxListData itm = comboData.Find(item => item.Id == founditem.imasterid);
                    bar.Text = string.Empty;
                    itemSearchBar.DropDown.SelectedItem = itm;
                }
                else
                {
                    // An unknown value only alerts after a camera scan; typed text with no exact
                    // match stays silent.
                    if (cameraUsed)
                    {
                        PlayAudioAlert(mItemNotFound);
                    }
                }
            }
        }

        private void ItemMasterComboBox_GainedFocus(object sender, EventArgs e)
        {
            // Reset so the next dropdown pick is processed.
            comboBoxTapped = false;
            if (itemSearchBar.DropDown.SelectedItem != null)
            {
                // Clearing the selection lets the same item be picked again; a list view only
                // reports a selection when it changes.
                itemSearchBar.DropDown.SelectedItem = null;
            }

            var send = (Pelviria.Elements.ComboBoxEntry)sender;
            // With empty text the focus is queued back to the entry itself rather than the
            // dropdown.
            if (string.IsNullOrEmpty(send.Text) || string.IsNullOrWhiteSpace(send.Text))
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    itemSearchBar.Unfocus();
                    itemSearchBar.DropDown.Unfocus();
                    itemSearchBar.SearchBar.Focus();
                });
            }
        }

        /// <summary>
        /// Guards against the same selection being handled twice; set on the first event and reset
        /// on focus, on close and on error.
        /// </summary>
        private bool comboBoxTapped = false;
        /// <summary>
        /// A dropdown pick: reads the item by the row's id, marks the dialog as tap-opened, clears
        /// the text and queues ReceiveItem on the main thread.
        /// </summary>
        private void ItemMasterComboBox_ItemSelected(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                if (!comboBoxTapped)
                {
                    comboBoxTapped = true;

                    try
                    {
                        var selectedItem = (Views.Elements.DataLists.Cells.ComboBoxListData)itemSearchBar.DropDown.SelectedItem;
                        ItemMaster founditem = ItemMasterDataAccess.GetItemMasterById(selectedItem.Id);
                        itemTapped = true;

                        itemSearchBar.SearchBar.Text = string.Empty;

                        Device.BeginInvokeOnMainThread(() => { ReceiveItem(founditem); });

                        // Under one-to-one scanning itemTapped is cleared at once, before the
                        // queued ReceiveItem runs, so a later close clears and refocuses the
                        // search bar for the next scan.
                        if(App.Settings.enableonetoonescanning == 1)
                        {
                            itemTapped = false;
                        }
                    }
                    catch (Exception) { comboBoxTapped = false; }
                }
            });
        }

        /// <summary>
        /// Commits the search text. Empty text pauses the focus timer; an "IM+" code is resolved by
        /// item id; any other text goes to CheckSKUBeforeUPCPriority.
        /// </summary>
        private async void UnfocusTask(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(itemSearchBar.SearchBar.Text))
            {
                timerCurrentlyDismissed = true;
                itemSearchBar.SearchBar.Text = "";
            }
            else if (itemSearchBar.SearchBar.Text.StartsWith("IM+"))
            {
                var userInputWithOutIMPrefix = itemSearchBar.SearchBar.Text.Substring(3, (itemSearchBar.SearchBar.Text.Length - 3));
                if (userInputWithOutIMPrefix != "")
                {
                    int scannedId = 0;
                    try
                    {
                        scannedId = Convert.ToInt32(userInputWithOutIMPrefix);
                    }
                    catch (Exception) { }

                    // A code that does not parse leaves scannedId at 0 and ends in the
                    // item-not-found alert.
                    if (scannedId > 0)
                    {
                        try
                        {
                            ItemMaster founditem = ItemMasterDataAccess.GetItemMasterById(scannedId);
                            if (founditem != null)
                            {
                                int colorIndex = 0;
                                ItemsList.Table.SetAppThemeColor(BackgroundColorProperty, ZenColor.PageBackground, ZenColor.PageBackgroundDark);
                                foundQuantityIncreased = false;
                                List<ReceiveNoPOViewModel> newCurrentList = new List<ReceiveNoPOViewModel>();
                                foreach (ReceiveNoPOViewModel rcv in ItemsList.Table.ItemsSource)
                                {
                                    // colorIndex counts the existing cards, so a new card gets the
                                    // next index. Example: 3 cards give the new one index 3.
                                    rcv.colorIndex = colorIndex;
                                    if (rcv.polvitemno == founditem.imastersku)
                                    {
                                        // An existing card gains 1 only under one-to-one scanning
                                        // without the camera; otherwise it gains 0 and the dialog
                                        // opens below.
                                        rcv.polqty += (App.Settings.enableonetoonescanning == 1 && !cameraUsed ? 1 : 0);
                                        foundQuantityIncreased = true;
                                    }
                                    newCurrentList.Add(rcv);
                                    colorIndex++;
                                }
                                if (!foundQuantityIncreased)
                                {
                                    // add item to card
                                    PurchaseOrderLine poline = new PurchaseOrderLine();
                                    // A new card starts empty; AssignIndividualLocationId seeds
                                    // the shared individual location with the item's preferred
                                    // location before the increment or the dialog uses it.
                                    poline.delivered = 0;
                                    poline.locationid = 0;
                                    poline.location = string.Empty;
                                    poline.polqty = 0;
                                    poline.polvitemno = founditem.imastersku;
                                    poline.polimasterid = founditem.imasterid;
                                    poline.poldesc = founditem.imasterdesc;
                                    poline.poluom = founditem.imasteruom;
                                    poline.colorIndex = colorIndex;
                                    AssignIndividualLocationId(poline.polvitemno);
                                    ReceiveNoPOViewModel itemModel = new ReceiveNoPOViewModel(poline);
                                    timerCurrentlyDismissed = true;
                                    newCurrentList.Add(itemModel);
                                    ItemsList.Table.ItemsSource = newCurrentList;
                                    ReceiveWithoutPOConfirmPage.ItemsList.Table.ItemsSource = newCurrentList;

                                    // One-to-one typed scans receive one unit straight away and
                                    // then clear the individual location; other cases open the
                                    // dialog.
                                    if (App.Settings.enableonetoonescanning == 1 && !cameraUsed)
                                    {
                                        ReceiveOneToOne(poline.polimasterid, poline, itemModel);
                                        ReceiveWithoutPOGeneralPage.IndividualReceiveLocationID = 0;
                                    }
                                    else
                                    {
                                        ShowReceiveItemDialog(poline, poline.polimasterid);
                                    }
                                }
                                else if (foundQuantityIncreased)
                                {
                                    timerCurrentlyDismissed = false;
                                    //Update Results
                                    foreach (var item in ReceiveWithoutPOGeneralPage.receivedItems)
                                    {
                                        if (item.imasterid == founditem.imasterid && App.Settings.enableonetoonescanning == 1 && !cameraUsed)
                                        {
                                            if (AssignIndividualLocationId(ItemMasterDataAccess.GetItemMasterById(item.imasterid).imastersku) != 0)
                                            {
                                                item.invlocationid = AssignIndividualLocationId(ItemMasterDataAccess.GetItemMasterById(item.imasterid).imastersku);
                                            }
                                            ReceiveWithoutPOGeneralPage.IndividualReceiveLocationID = 0;
                                            item.deliveredquantity = item.deliveredquantity + 1;
                                            itemSearchBar.SearchBar.Text = string.Empty;
                                            Device.BeginInvokeOnMainThread(() => { itemSearchBar.Focus(); });
                                            foreach (ReceiveNoPOViewModel itemCard in ItemsList.Table.ItemsSource)
                                            {
                                                if (itemCard.polvitemno == founditem.imastersku)
                                                {
                                                    itemCard.polqty = item.deliveredquantity;
                                                }
                                            }
                                            foreach (ReceiveNoPOViewModel itemCard in ReceiveWithoutPOConfirmPage.ItemsList.Table.ItemsSource)
                                            {
                                                if (itemCard.polvitemno == founditem.imastersku)
                                                {
                                                    itemCard.polqty = item.deliveredquantity;
                                                }
                                            }
                                        }
                                        else if (item.imasterid == founditem.imasterid) // Open Dialog
                                        {
                                            // Dialog path for a repeat scan: the card is found by
                                            // lower-cased SKU against the lower-cased item copy,
                                            // and its quantity and location seed the dialog.
                                            if (App.Settings.enableonetoonescanning == 0 || cameraUsed)
                                            {
                                                AssignIndividualLocationId(ItemMasterDataAccess.GetItemMasterById(item.imasterid).imastersku);
                                                List<ItemMasterContainer> itemsFound = ItemMasterDataAccess.GetAllSkusAndUpcsToLower();
                                                int clientId = ((SupplierListData)ReceiveWithoutPOGeneralPage.Supplier.SelectedItem).ClientId;
                                                ItemMaster individual = itemsFound.Find(allItems => allItems.ItemMasterToLower.imasterid == founditem.imasterid).ItemMasterToLower;
                                                PurchaseOrderLine poline = new PurchaseOrderLine();
                                                foreach (ReceiveNoPOViewModel rcv in ItemsList.Table.ItemsSource)
                                                {
                                                    if (rcv.polvitemno.ToLower() == individual.imastersku)
                                                    {
                                                        poline.delivered = item.deliveredquantity;
                                                        poline.locationid = rcv.LocationId;
                                                        poline.location = rcv.polocation;
                                                        poline.polqty = rcv.polqty;
                                                        poline.polvitemno = founditem.imastersku;
                                                        poline.polimasterid = founditem.imasterid;
                                                        poline.poldesc = founditem.imasterdesc;
                                                        poline.poluom = founditem.imasteruom;
                                                    }
                                                }
                                                ShowReceiveItemDialog(poline, item.imasterid);
                                            }
                                        }
                                    }
                                }
                                // The camera flag lasts for one scan.
                                cameraUsed = false;
                            }
                            else
                            {
                                timerCurrentlyDismissed = false;
                                // Unknown ids queue the not-found alert on the main thread and let
                                // the focus timer refocus again.
                                System.Threading.Tasks.Task.Run(() => { Device.BeginInvokeOnMainThread(() => { PlayAudioAlert(mItemNotFound); }); });
                            }
                        }
                        catch (Exception)
                        {
                            timerCurrentlyDismissed = false;
                            System.Threading.Tasks.Task.Run(() => { Device.BeginInvokeOnMainThread(() => { PlayAudioAlert(mItemNotFound); }); });
                        }
                    }
                    else
                    {
                        timerCurrentlyDismissed = false;
                        System.Threading.Tasks.Task.Run(() => { Device.BeginInvokeOnMainThread(() => { PlayAudioAlert(mItemNotFound); }); });
                    }
                    // The bar is cleared once the code has been handled, whatever the outcome.
                    itemSearchBar.SearchBar.Text = "";
                }
            }
            else
            {
                CheckSKUBeforeUPCPriority();
            }
        }

        /// <summary>
        /// Resolves free text, with SKU before UPC, both exact matches on lower-cased copies
        /// limited to the selected supplier's client. A failed Find makes the .ItemMasterToLower
        /// access throw; the empty catch leaves found null, which falls through to the UPC search
        /// and then to the not-found alert.
        /// </summary>
        public void CheckSKUBeforeUPCPriority()
        {
            var itemMasterList = ItemMasterDataAccess.GetAllSkusAndUpcsToLower();
            ItemMaster found = null;
            // Check to see if SKU exists
            ItemMaster originalItem = null;
            // The client comes from the supplier chosen on ReceiveWithoutPOGeneralPage, so items
            // of other clients never match.
            int clientid = ((SupplierListData)ReceiveWithoutPOGeneralPage.Supplier.SelectedItem).ClientId;
            try
            {
                found = itemMasterList.Find(allSkus => allSkus.ItemMasterToLower.imastersku == itemSearchBar.SearchBar.Text.ToLower() &&
                                                        allSkus.ItemMasterToLower.clientid == clientid).ItemMasterToLower;
            }
            catch (Exception Ex) { }
            bool foundWithUPC = false;
            // No SKU match tries the UPC instead, and foundWithUPC picks how existing cards are
            // matched below.
            if(found == null || itemMasterList.Count <= 0)
            {
                foundWithUPC = true;
                try
                {
                    found = itemMasterList.Find(allUpcs => allUpcs.ItemMasterToLower.imasterupc == itemSearchBar.SearchBar.Text.ToLower() &&
                                                        allUpcs.ItemMasterToLower.clientid == clientid).ItemMasterToLower;
                }
                catch (Exception Ex) { }
            }

            // Get Raw Version
            try
            {
                // The lower-cased copy is used for matching, while originalItem keeps the
                // stored casing for the SKU and description shown on the new card.
                originalItem = itemMasterList.Find(im => im.Original.imasterid == found.imasterid &&
                                                                    im.Original.clientid == clientid).Original;
            }
            catch (Exception Ex) { }
            if (found != null && itemMasterList.Count > 0)
            {
                int colorIndex = 0;
                var founditem = found;
                var zed = ItemsList.Table.ItemsSource;
                foundQuantityIncreased = false;
                List<ReceiveNoPOViewModel> newCurrentList = new List<ReceiveNoPOViewModel>();
                // SKU path: cards match when their lower-cased SKU equals the lower-cased found
                // SKU.
                if (!foundWithUPC)
                {
                    foreach (ReceiveNoPOViewModel rcv in ItemsList.Table.ItemsSource)
                    {
                        rcv.colorIndex = colorIndex;
                        if (rcv.polvitemno.ToLower() == founditem.imastersku)
                        {
                            rcv.polqty += (App.Settings.enableonetoonescanning == 1 && !cameraUsed ? 1 : 0);
                            foundQuantityIncreased = true;
                        }
                        newCurrentList.Add(rcv);
                        colorIndex++;
                    }
                }
                else
                {
                    foreach (ReceiveNoPOViewModel rcv in ItemsList.Table.ItemsSource)
                    {
                        rcv.colorIndex = colorIndex;
                        // UPC path: each card's item is looked up by its code within the same
                        // client and matched on UPC. Example: scanning a UPC whose item already
                        // has a card bumps that card, even though the card shows the SKU.
                        if (ItemMasterDataAccess.GetItemMasterByCode(rcv.polvitemno).Find(lineItem => lineItem.clientid == founditem.clientid).imasterupc.ToLower() == founditem.imasterupc)
                        {
                            rcv.polqty += (App.Settings.enableonetoonescanning == 1 && !cameraUsed ? 1 : 0);
                            foundQuantityIncreased = true;
                        }
                        newCurrentList.Add(rcv);
                        colorIndex++;
                    }
                }
                if (!foundQuantityIncreased)
                {
                    // The new card uses the stored casing of the SKU and description rather than
                    // the lower-cased copy.
                    founditem = originalItem;
                    // add item to card
                    PurchaseOrderLine poline = new PurchaseOrderLine();
                    poline.delivered = 0;
                    poline.locationid = 0;
                    poline.location = string.Empty;
                    poline.polqty = 0;
                    poline.polvitemno = founditem.imastersku;
                    poline.polimasterid = founditem.imasterid;
                    poline.poldesc = founditem.imasterdesc;
                    poline.poluom = founditem.imasteruom;
                    poline.colorIndex = colorIndex;
                    AssignIndividualLocationId(poline.polvitemno);
                    ReceiveNoPOViewModel itemModel = new ReceiveNoPOViewModel(poline);
                    timerCurrentlyDismissed = true;
                    newCurrentList.Add(itemModel);
                    ItemsList.Table.ItemsSource = newCurrentList;
                    ReceiveWithoutPOConfirmPage.ItemsList.Table.ItemsSource = newCurrentList;

                    if (App.Settings.enableonetoonescanning == 1 && !cameraUsed)
                    {
                        ReceiveOneToOne(poline.polimasterid, poline, itemModel);
                        ReceiveWithoutPOGeneralPage.IndividualReceiveLocationID = 0;
                    }
                    else
                    {
                        ShowReceiveItemDialog(poline, poline.polimasterid);
                    }
                }
                else if (foundQuantityIncreased)
                {
                    timerCurrentlyDismissed = false;
                    //Update Results
                    foreach (var item in ReceiveWithoutPOGeneralPage.receivedItems)
                    {
                        // Repeat one-to-one scan: one more unit, the preferred location when there
                        // is one, and both pages' cards set to the line total.
                        if (item.imasterid == founditem.imasterid && App.Settings.enableonetoonescanning == 1 && !cameraUsed)
                        {
                            item.deliveredquantity = item.deliveredquantity + 1;
                            if (AssignIndividualLocationId(ItemMasterDataAccess.GetItemMasterById(item.imasterid).imastersku) != 0)
                            {
                                item.invlocationid = AssignIndividualLocationId(ItemMasterDataAccess.GetItemMasterById(item.imasterid).imastersku);
                            }
                            ReceiveWithoutPOGeneralPage.IndividualReceiveLocationID = 0;
                            itemSearchBar.SearchBar.Text = string.Empty;
                            foreach (ReceiveNoPOViewModel itemCard in ItemsList.Table.ItemsSource)
                            {
                                if (itemCard.polvitemno.ToLower() == founditem.imastersku)
                                {
                                    itemCard.polqty = item.deliveredquantity;
                                }
                            }
                            foreach (ReceiveNoPOViewModel itemCard in ReceiveWithoutPOConfirmPage.ItemsList.Table.ItemsSource)
                            {
                                if (itemCard.polvitemno.ToLower() == founditem.imastersku)
                                {
                                    itemCard.polqty = item.deliveredquantity;
                                }
                            }

                            Device.BeginInvokeOnMainThread(() => { itemSearchBar.SearchBar.Focus(); });
                        }
                        else if (item.imasterid == founditem.imasterid) // Open Dialog
                        {
                            // Dialog path: the card matched by lower-cased SKU seeds the dialog,
                            // with the SKU text in its stored casing.
                            if (App.Settings.enableonetoonescanning == 0 || cameraUsed)
                            {
                                AssignIndividualLocationId(ItemMasterDataAccess.GetItemMasterById(item.imasterid).imastersku);
                                PurchaseOrderLine poline = new PurchaseOrderLine();
                                foreach (ReceiveNoPOViewModel rcv in ItemsList.Table.ItemsSource)
                                {
                                    if (rcv.polvitemno.ToLower() == founditem.imastersku)
                                    {
                                        poline.delivered = item.deliveredquantity;
                                        poline.locationid = rcv.LocationId;
                                        poline.location = rcv.polocation;
                                        poline.polqty = rcv.polqty;
                                        poline.polvitemno = originalItem.imastersku;
                                        poline.polimasterid = founditem.imasterid;
                                        poline.poldesc = founditem.imasterdesc;
                                        poline.poluom = founditem.imasteruom;
                                    }

                                }
                                ShowReceiveItemDialog(poline, item.imasterid);
                            }
                        }
                    }
                }
                else
                {
                    timerCurrentlyDismissed = false;
                }
                // The camera flag is reset after a found item.
                itemSearchBar.SearchBar.Text = string.Empty;
                cameraUsed = false;
            }
            else
            {
                timerCurrentlyDismissed = false;

                // No match under either SKU or UPC queues the item-not-found alert on the main
                // thread.
                System.Threading.Tasks.Task.Run(() => { Device.BeginInvokeOnMainThread(() => { PlayAudioAlert(mItemNotFound); }); });
            }
            itemSearchBar.SearchBar.Text = string.Empty;
        }

        /// <summary>
        /// Receives an item picked from the dropdown, with the same new-card, one-to-one increment
        /// and dialog branches as the scan paths. Cards are matched on exact, case-sensitive SKU,
        /// since the item comes straight from the database.
        /// </summary>
        void ReceiveItem(ItemMaster founditem)
        {
            if (founditem != null)
            {
                var zed = ItemsList.Table.ItemsSource;
                ItemsList.Table.SetAppThemeColor(BackgroundColorProperty, ZenColor.PageBackground, ZenColor.PageBackgroundDark);
                foundQuantityIncreased = false;
                List<ReceiveNoPOViewModel> newCurrentList = new List<ReceiveNoPOViewModel>();
                foreach (ReceiveNoPOViewModel rcv in ItemsList.Table.ItemsSource)
                {
                    if (rcv.polvitemno == founditem.imastersku)
                    {
                        rcv.polqty += (App.Settings.enableonetoonescanning == 1 && !cameraUsed ? 1 : 0);
                        foundQuantityIncreased = true;
                    }
                    newCurrentList.Add(rcv);
                }
                if (!foundQuantityIncreased)
                {
                    // add item to card
                    PurchaseOrderLine poline = new PurchaseOrderLine();
                    poline.delivered = 0;
                    poline.locationid = 0;
                    poline.location = string.Empty;
                    poline.polqty = 0;
                    poline.polvitemno = founditem.imastersku;
                    poline.polimasterid = founditem.imasterid;
                    poline.poldesc = founditem.imasterdesc;
                    poline.poluom = founditem.imasteruom;
                    // Seeds the shared individual location with the item's preferred location,
                    // which ReceiveOneToOne or the dialog's save then puts on the line.
                    AssignIndividualLocationId(poline.polvitemno);
                    ReceiveNoPOViewModel itemModel = new ReceiveNoPOViewModel(poline);
                    timerCurrentlyDismissed = true;
                    newCurrentList.Add(itemModel);
                    ItemsList.Table.ItemsSource = newCurrentList;
                    ReceiveWithoutPOConfirmPage.ItemsList.Table.ItemsSource = newCurrentList;

                    if (App.Settings.enableonetoonescanning == 1 && !cameraUsed)
                    {
                        ReceiveOneToOne(poline.polimasterid, poline, itemModel);
                        ReceiveWithoutPOGeneralPage.IndividualReceiveLocationID = 0;
                    }
                    else
                    {
                        ShowReceiveItemDialog(poline, poline.polimasterid);
                    }
                }
                else if (foundQuantityIncreased)
                {
                    timerCurrentlyDismissed = false;
                    //Update Results
                    foreach (var item in ReceiveWithoutPOGeneralPage.receivedItems)
                    {
                        // Repeat pick under one-to-one scanning: one more unit, the preferred
                        // location when there is one, and both pages' cards set to the line total.
                        if (item.imasterid == founditem.imasterid && App.Settings.enableonetoonescanning == 1 && !cameraUsed)
                        {
                            if (AssignIndividualLocationId(ItemMasterDataAccess.GetItemMasterById(item.imasterid).imastersku) != 0)
                            {
                                item.invlocationid = AssignIndividualLocationId(ItemMasterDataAccess.GetItemMasterById(item.imasterid).imastersku);
                            }
                            ReceiveWithoutPOGeneralPage.IndividualReceiveLocationID = 0;
                            item.deliveredquantity = item.deliveredquantity + 1;
                            itemSearchBar.SearchBar.Text = string.Empty;
                            Device.BeginInvokeOnMainThread(() => { itemSearchBar.Focus(); });
                            foreach (ReceiveNoPOViewModel itemCard in ItemsList.Table.ItemsSource)
                            {
                                if (itemCard.polvitemno == founditem.imastersku)
                                {
                                    itemCard.polqty = item.deliveredquantity;
                                }
                            }
                            foreach (ReceiveNoPOViewModel itemCard in ReceiveWithoutPOConfirmPage.ItemsList.Table.ItemsSource)
                            {
                                if (itemCard.polvitemno == founditem.imastersku)
                                {
                                    itemCard.polqty = item.deliveredquantity;
                                }
                            }
                        }
                        else if (item.imasterid == founditem.imasterid) // Open Dialog
                        {
                            // Dialog path: a card matched by lower-cased SKU seeds the dialog's
                            // quantity and location.
                            if (App.Settings.enableonetoonescanning == 0 || cameraUsed)
                            {
                                AssignIndividualLocationId(ItemMasterDataAccess.GetItemMasterById(item.imasterid).imastersku);
                                List<ItemMasterContainer> itemsFound = ItemMasterDataAccess.GetAllSkusAndUpcsToLower();
                                int clientId = ((SupplierListData)ReceiveWithoutPOGeneralPage.Supplier.SelectedItem).ClientId;
                                ItemMaster individual = itemsFound.Find(allItems => allItems.ItemMasterToLower.imasterid == founditem.imasterid).ItemMasterToLower;
                                PurchaseOrderLine poline = new PurchaseOrderLine();
                                foreach (ReceiveNoPOViewModel rcv in ItemsList.Table.ItemsSource)
                                {
                                    if (rcv.polvitemno.ToLower() == individual.imastersku)
                                    {
                                        poline.delivered = item.deliveredquantity;
                                        poline.locationid = rcv.LocationId;
                                        poline.location = rcv.polocation;
                                        poline.polqty = rcv.polqty;
                                        poline.polvitemno = founditem.imastersku;
                                        poline.polimasterid = founditem.imasterid;
                                        poline.poldesc = founditem.imasterdesc;
                                        poline.poluom = founditem.imasteruom;
                                    }
                                }
                                ShowReceiveItemDialog(poline, item.imasterid);
                            }
                        }
                    }
                }
                cameraUsed = false;
            }
        }

        /// <summary>
        /// Looks up the item's preferred location in the user's warehouse, stores it as
        /// IndividualReceiveLocationID and returns it. A result of 0 lets the precedence fall
        /// through to the page location. The SKU must exist, since First() throws on an empty
        /// result.
        /// </summary>
        int AssignIndividualLocationId(string sku)
        {
            int scannedWHId = App.LoggedInUser.whid;

            return ReceiveWithoutPOGeneralPage.IndividualReceiveLocationID = ItemMasterWarehouseDataAccess.GetItemsWarehouseLocationID(ItemMasterDataAccess.GetItemMasterBySKU(sku).First().imasterid, scannedWHId);
        }

        /// <summary>
        /// Same alert sequence as the location box, for the item search bar: a 150 ms wait that
        /// gives up on cleared text, a short sound, a vibration attempt whose errors are ignored,
        /// the given message, then clearing the text.
        /// </summary>
        private async void PlayAudioAlert(string message)
        {
            await Task.Delay(150);
            if (itemSearchBar.SearchBar.Text == string.Empty) { return; }
            ISimpleAudioPlayer player = CrossSimpleAudioPlayer.Current;
            player.Load("AlertSound.wav");
            Task.Run(() => { player.Play(); });

            await Task.Delay(150);
            player.Stop();

            try
            {
                Vibration.Vibrate();
            }
            catch (Exception Ex){}

            await new ZenAlert("", message, mOk, "", true).DisplayZenAlert();
            itemSearchBar.SearchBar.Text = string.Empty;
        }

        /// <summary>
        /// Style Settings
        /// </summary>

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // Landscape when wider than tall. The search bar leaves room for the buttons and scan
            // icon: 75 less without the icon, and with it 125 less, or 165 in landscape on iOS.
            // Example: width 800, landscape Android with the icon gives 675.
            if (width > height)
            {
                ScreenMode = "ReceiveLandscape";

                itemSearchBar.WidthRequest = (App.Settings.enablebarcodeapplication == 0) ? ((Xamarin.Forms.Device.RuntimePlatform == "iOS") ? width - 75 : width - 75) :
                    ((Xamarin.Forms.Device.RuntimePlatform == "iOS") ? width - 165 : width - 125);
            }
            else
            {
                ScreenMode = "ReceivePortrait";
                itemSearchBar.WidthRequest = (App.Settings.enablebarcodeapplication == 0) ? width - 75 : width - 125;
            }
            // The mode string doubles as the message name, so listeners subscribe to
            // "ReceiveLandscape" or "ReceivePortrait".
            MessagingCenter.Send<ReceiveWithoutPOItemsPage>(this, ScreenMode);
        }

        /// <summary>
        /// Lexicon Settings
        /// </summary>

        private void InitLexicon()
        {
            // The title is "Receive" followed by the WithoutPO text, formatted with the purchase
            // order concept name.
            mReceiveWithoutPO = (App.GetString("Receive") + " " + string.Format(App.GetString("WithoutPO"), Lexicon.GetConcept("PURCHASEORDER", true, true)));
            mNext = App.GetString("Next");
            mPrevious = App.GetString("Previous");
            mSupplier = Lexicon.GetConcept("SUPPLIER");
            mScanOrType = string.Format(Lexicon.GetField("ITEMMASTER", "IMFSKU")) + " / " + string.Format(Lexicon.GetField("ITEMMASTER", "IMFUPCEAN"));
            mItemNotFound = App.GetString("ItemNotFound");
            mOk = App.GetString("Ok");
            mCancel = App.GetString("Cancel");
            mSave = App.GetString("Save");
            mFailedToScan = App.GetString("FailedToScan");
            mNoLocationError = string.Format(App.GetString("NoLocationError"), Lexicon.GetConcept("LOCATION"));
            mNoQuantityError = string.Format(App.GetString("NoQuantityError"), Lexicon.GetConcept("ITEMMASTER", false));
            mDatabaseSaveError = App.GetString("DatabaseSaveError");
            string serial = Lexicon.GetField("ITEMMASTER", "IMFSERIALNO");
            // The serial button text is formatted with the serial field label and then has "s"
            // appended.
            mScanSerial = string.Format(App.GetString("ScanSerial"), serial) + "s";
            string shared = string.Format(App.GetString("ScanMore"), serial);
            // After this concatenation the result still contains a literal "{0}" slot for a count
            // to be formatted in.
            mOverScanned = App.GetString("Remove") + " {0} " + shared;
            mUnderScanned = App.GetString("Scan") + " {0} " + shared;
            mExpiryDate = App.GetString("ExpiryDate");
            mSelectLocation = string.Format(App.GetString("SelectLocation"), Lexicon.GetConcept("LOCATION"));
            mLocation = App.GetString("Location");
            mPermissionDenied = App.GetString("PermissionDenied");
            mCameraOptional = App.GetString("CameraOptional");
            mNoLotNumberError = string.Format(App.GetString("NoLotNumberError"), Lexicon.GetField("ITEMMASTER", "IMFLOTNO"));
            mLocationNotFound = App.GetString("LocationNotFound");
            mScanOrSearchLocation = App.GetString("ScanOrSearchLocation");
        }
    }
}
