/*
 * A modal page records a cycle count for one item at one inventory location. The user sets found
 * and damaged quantities. In the unexpected modes the user also picks the item and supplies lot,
 * serial or expiry data. The constructor loads the item's master record and snapshots the passed
 * count record's quantities and tracking fields for Cancel. It then builds the view through a
 * fixed chain of setup methods ending in AddChildren, which is re-run to rebuild the page when a
 * different item is chosen. Submit writes the stepper values back onto the count record, checks
 * required tracking fields in the unexpected modes, adds the item to the shared list and closes
 * the modal; Cancel restores the snapshot and closes it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Pelviria.Data;
using Pelviria.Elements;
using Pelviria.Lang;
using Pelviria.Views;
using Pelviria.Views.Elements;
using Pelviria.Views.Elements.DataLists.Cells;
using ZXing;
using ZXing.Mobile;

namespace Pelviria {
    /// <summary>
    /// Controls are held as fields because AddChildren clears and re-places them into its layouts
    /// each time the page is rebuilt, and the handlers read and write them across calls.
    /// </summary>
    class CountModal: ContentPage, INotifyPropertyChanged {
        Grid detailContent, editorContent, SAYTGrid, lotOrSerialGrid, dateGrid;
        Grid locationLabelGrid;
        Entry foundEntry, damagedEntry, lotOrSerialEntry;
        Stepper foundStepper, damagedStepper;
        Label skuLabel, expectedLabel, foundLabel, damagedLabel, lotLabel, expiryLabel, editorLabel, header, locationLabel;
        EnhancedButton saveBtn, cancelBtn;
        Editor noteEditor;
        StackLayout capsule;
        ScrollView contents;
        /// <summary>
        /// Localized texts resolved once in InitLexicon, which must run before LabelSetup reads
        /// them.
        /// </summary>
        string mDamaged, mSku, mFound, mNotes, mOk, mFailedToScan, lotNoStr, mEnterCount, mLotOrSerialPlaceholder;
        /// <summary>
        /// unexpectedFromSearch and unexpectedFromButton choose the detail layout and turn on the
        /// lot, serial and expiry sections; only unexpectedFromButton adds the item search bar and
        /// lets the item be changed.
        /// </summary>
        bool unexpectedFromSearch, saytVisibility, unexpectedFromButton;
        /// <summary>
        /// The count record handed to the constructor; every quantity, lot, serial and expiry edit
        /// made in this page is written onto it.
        /// </summary>
        Pelviria.Rest.ItemMaster ccItemMaster;
        List<InvLocation> saytLocs;
        InvLocation selectedLocation;
        Image barcode, ItemImage;
        DatePicker datePicker;
        /// <summary>
        /// Master data of the item being counted; its perishable, serialized and tracklot flags
        /// decide which sections AddChildren shows and what the steppers allow.
        /// </summary>
        ItemMaster itemMaster;
        int locationId;
        CycleItemListLoadable ccItemsLoadable;
        /// <summary>
        /// Filled only in unexpectedFromButton mode by EntrySetup: the full item list for
        /// searching, and one dropdown row per item.
        /// </summary>
        List<ItemMaster> comboBoxItemMasterData;
        List<ComboBoxListData> comboData;
        ComboBox<ComboBoxListData> itemSearchBar;
        Xamarin.Essentials.PermissionStatus camAccess;

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Copying the delegate to a local first means a handler removed between the null check and
        /// the call cannot cause a null invocation. lotLabel, expiryLabel, lotOrSerialLabel and
        /// saveBtn use this page as their BindingContext and refresh through this event.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler propertychanged = PropertyChanged;
            if (propertychanged != null)
            {
                propertychanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        /// <summary>
        /// Asks the user only when the current status is not Granted. The returned status can still
        /// be a refusal, so callers must check it before using the camera.
        /// </summary>
        public async Task<PermissionStatus> CameraPermissionAtRuntime()
        {
            var cameraPermissionStatus = await Xamarin.Essentials.Permissions.CheckStatusAsync<Xamarin.Essentials.Permissions.Camera>();

            if (cameraPermissionStatus != Xamarin.Essentials.PermissionStatus.Granted)
            {
                cameraPermissionStatus = await Xamarin.Essentials.Permissions.RequestAsync<Xamarin.Essentials.Permissions.Camera>();
            }

            return cameraPermissionStatus;
        }

        /// <summary>
        /// The setter ties Submit to whether a master record exists: a null lookup result disables
        /// saveBtn through the SaveBtnEnabled binding.
        /// </summary>
        public ItemMaster DataItemMaster
        {
            get { return itemMaster; }
            set { 
                itemMaster = value; 
                if(itemMaster != null)
                {
                    SaveBtnEnabled = true;
                }
                else
                {
                    SaveBtnEnabled = false;
                }
                OnPropertyChanged(nameof(DataItemMaster)); 
            }
        }
        string expiryString = "";
        string expectedLotOrSerialString = "";
        /// <summary>
        /// Created at field initialization so the LotOrSerialStr setter can toggle its visibility
        /// even before LotOrSerialSetup places it in a grid.
        /// </summary>
        Image removeLotOrSerial = new Image() { Source = "RedX.png" };
        public string ExpectedLotOrSerial
        {
            get 
            {
                return expectedLotOrSerialString;
            }
            set 
            {  
                // Looks up the master record by the count record's IMasterId rather than using
                // itemMaster. The label always reflects the item currently on the record. Lot
                // tracking is checked before serialization here, so an item with both flags gets
                // the lot label.
                var imdata = ItemMasterDataAccess.GetItemMasterById(ItemMaster.IMasterId);
                if (imdata.tracklot == 1)
                {
                    expectedLotOrSerialString = $"{Lexicon.GetField("ITEMMASTER", "IMFLOTNO", field_optional: true)}: {value}";
                }
                else if (imdata.serialized == 1)
                {
                    expectedLotOrSerialString = $"{Lexicon.GetField("ITEMMASTER", "IMFSERIALNO", field_optional: true)}: {value}";
                }
                else { expectedLotOrSerialString = ""; }
                OnPropertyChanged(nameof(ExpectedLotOrSerial));
            }
        }

        public string ExpiryString
        {
            get { return expiryString; }
            set { 
                // Stores the localized expiry field name, a colon and the given value. An empty
                // value therefore still shows the field name with a colon, not an empty label.
                expiryString = $"{Lexicon.GetField("ITEMMASTER", "IMFPERISHDATE", field_optional:true)}: {value}"; 
                OnPropertyChanged(nameof(ExpiryString)); 
            }
        }
        public string LotOrSerialStr
        { 
            get { return lotNoStr; }
            set { 
                lotNoStr = value;
                // A value equal to the bare field name plus colon and space means nothing has been
                // entered, so the red remove icon is hidden. Any text after the prefix shows it.
                if (lotNoStr.Equals($"{Lexicon.GetField("ITEMMASTER", "IMFLOTNO", field_optional: true)}: ") ||
                    lotNoStr.Equals($"{Lexicon.GetField("ITEMMASTER", "IMFSERIALNO", field_optional: true)}: "))
                {
                    removeLotOrSerial.IsVisible = false;
                } else { removeLotOrSerial.IsVisible = true; }
                OnPropertyChanged(nameof(LotOrSerialStr)); 
            }
        }
        public InvLocation Location
        {
            get { return selectedLocation; }
            set { 
                selectedLocation = value; 
                OnPropertyChanged(nameof(Location)); 
            }
        }
        public bool SAYTVisibility 
        {
            get { return saytVisibility; }
            set { 
                saytVisibility = value;
                // True reserves a fixed 110-unit second row, for example room for a result list;
                // false lets that row take the remaining space.
                if (value == true) { SAYTGrid.RowDefinitions[1].Height = new GridLength(110); }
                else { SAYTGrid.RowDefinitions[1].Height = new GridLength(1, GridUnitType.Star); }
                OnPropertyChanged(nameof(SAYTVisibility));
            }
        }
        public List<InvLocation> SaytLocs
        {
            get { return saytLocs; }
            set { 
                saytLocs = value; 
                OnPropertyChanged(nameof(SaytLocs)); 
            }
        }
        public Pelviria.Rest.ItemMaster ItemMaster { get { return ccItemMaster; } }
        public ScrollView Contents { get { return contents; } }
        public Command Scan
        {
            get
            {
                return new Command(async () =>
                {
                    // Permission is checked on every press, so a grant given later in the session
                    // is picked up without reopening the page.
                    camAccess = await CameraPermissionAtRuntime();
                    if (camAccess == Xamarin.Essentials.PermissionStatus.Granted)
                    {
                        //scanner logic
                        var scanner = new ZXing.Mobile.MobileBarcodeScanner();
                        scanner.AutoFocus();
                        ZXing.Result result = await scanner.Scan();
                        if (result != null)
                        {
                            // Puts the scanned code into the item search bar, so it goes through
                            // the same search path as typed text.
                            itemSearchBar.SearchBar.Text = result.Text;
                        }
                        else
                        {
                            await new ZenAlert(
                                "",
                                mFailedToScan,
                                mOk, "", true).DisplayZenAlert();
                        }
                    }
                    else
                    {
                        await new ZenAlert(
                            App.GetString("PermissionDeniedHeader"), App.GetString("CameraPermissionBody"),
                            mOk, "", true).DisplayZenAlert();
                    }
                });
            }
        }
        public Command ScanSerialOrLot
        {
            get
            {
                // Unlike Scan, this command does not check camera permission before starting the
                // scanner.
                return new Command(async () =>
                {
                    //scanner logic
                    var scanner = new ZXing.Mobile.MobileBarcodeScanner();
                    scanner.AutoFocus();
                    ZXing.Result result = await scanner.Scan();
                    if (result != null)
                    {
                        // The scanned text stays in the entry and reaches the count record only
                        // when the entry loses focus and UnfocusEvents commits it.
                        lotOrSerialEntry.Text = result.Text;
                    }
                    else
                    {
                        // The failure alert is dispatched onto the main thread so it is shown from
                        // the UI thread after the asynchronous scan returns.
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            Page currentPage = Application.Current.MainPage;
                            await new ZenAlert("", mFailedToScan,mOk, "", true).DisplayZenAlert();
                        });
                    }
                });
            }
        }
        public Command RemoveLotOrSerial 
        {
            get  
            {
                return new Command(() =>
                {
                    // Resets the label to the bare field name plus colon and space, which the
                    // LotOrSerialStr setter treats as empty and so hides the remove icon.
                    LotOrSerialStr = $"{(Lexicon.GetField("ITEMMASTER", (itemMaster.serialized == 1) ? "IMFSERIALNO" : "IMFLOTNO", true))}: ";
                    lotOrSerialEntry.Text = string.Empty;
                    // For a tracked item this leaves the expected label as just the field name and
                    // colon; for an untracked one it becomes empty.
                    ExpectedLotOrSerial = string.Empty;
                    // Only one of the two tracking fields is cleared, chosen by the same
                    // serialized flag that picked the label.
                    if (itemMaster.serialized == 1) ccItemMaster.Serial = "";
                    else ccItemMaster.LotNumber = "";
                });
            }
        }
        bool saveBtnEnabled;
        public bool SaveBtnEnabled {
            get { return saveBtnEnabled; }
            set { saveBtnEnabled = value; OnPropertyChanged(nameof(SaveBtnEnabled)); }
        }
        /// <summary>
        /// im and ccItemsLoadable are kept in fields. All later edits go to ccItemMaster, and
        /// unexpected items are added to ccItemsLoadable on Submit.
        /// </summary>
        public CountModal(ref Pelviria.Rest.ItemMaster im, int locationId, ref CycleItemListLoadable ccItemsLoadable, bool unexpectedFromSearch = false,  bool unexpectedFromButton = false)
        {
            ccItemMaster = im;
            // A failed master lookup is swallowed here, leaving itemMaster unset. AddChildren then
            // omits the found and damaged controls.
            try
            {
                DataItemMaster = ItemMasterDataAccess.GetItemMasterById(ccItemMaster.IMasterId);
                if (itemMaster.perishable == 1)
                {
                    // A null ExpirationDate formats as an empty string, so the label shows only
                    // the prefix. Otherwise the culture's date text is cut at its first space,
                    // keeping the date and dropping any time part.
                    ExpiryString = ccItemMaster.ExpirationDate.ToString().Split(' ')[0];
                }

                // Serialization wins over lot tracking here, so a serialized item shows its serial
                // even if it also tracks lots.
                if(itemMaster.serialized == 1)
                {
                    ExpectedLotOrSerial = ccItemMaster.Serial;
                }
                else if (itemMaster.tracklot == 1)
                {
                    ExpectedLotOrSerial = ccItemMaster.LotNumber;
                }
            }
            catch(Exception e)
            {

            }
            this.unexpectedFromSearch = unexpectedFromSearch;
            this.unexpectedFromButton = unexpectedFromButton;
            this.ccItemsLoadable = ccItemsLoadable;
            this.locationId = locationId;
            // Snapshot of the fields Cancel restores; taken before any setup code can write to the
            // record.
            oldFound = im.Found;
            oldDamaged = im.Damaged;
            oldDate = im.ExpirationDate;
            oldSerial = im.Serial;
            oldLotNo = im.LotNumber;
            ItemImage = new Image() { HorizontalOptions = LayoutOptions.End, WidthRequest = 60, HeightRequest = 60};
            // The order matters: labels need the lexicon texts, EntrySetup binds to the steppers
            // StepperSetup creates, and AddChildren places everything into the grids from
            // GridSetup.
            InitLexicon();
            GridSetup();
            LabelSetup();
            try
            {
                // StepperSetup reads itemMaster.serialized, so a missing master record throws
                // here. That failure is swallowed and the steppers are left unset.
                StepperSetup();
            }
            catch (Exception e) { }
            EntrySetup();
            ButtonSetup();
            AddChildren();
        }
        /// <summary>
        /// Serves both text edits and focus changes of the item search bar: it shows the dropdown
        /// only while the entry is focused and either filters the list or resolves an item.
        /// </summary>
        private void ItemMasterComboBox_TextChanged(object sender, EventArgs e)
        {
            var entry = (ComboBoxEntry)sender;
            if (entry.IsFocused)
            {
                itemSearchBar.DropDown.IsVisible = true;
            }
            else
            {
                itemSearchBar.DropDown.IsVisible = false;
            }
            if (string.IsNullOrWhiteSpace(entry.Text))
            {
                // Empty text restores the full list, and the dropdown height is capped at three
                // rows. With a row height of 40, two items give 80 and five items give 120.
                itemSearchBar.DropDown.ItemsSource = comboData;
                itemSearchBar.DropDown.HeightRequest = comboData.Count < 3 ? itemSearchBar.DropDown.RowHeight * comboData.Count : itemSearchBar.DropDown.RowHeight * 3;
            }
            else
            {
                // Codes of the form IM+ followed by an id are resolved directly. For "IM+42" the
                // substring from index 3 with length 2 is "42", and item 42's SKU replaces the
                // text.
                if (entry.Text.StartsWith("IM+"))
                {
                    string newItemMaster = entry.Text.Substring(3, entry.Text.Length - 3);
                    try
                    {
                        ItemMaster im = ItemMasterDataAccess.GetItemMasterById(Convert.ToInt32(newItemMaster));
                        // Replacing the text re-enters this handler with the SKU, which then goes
                        // through the normal search. A non-numeric or unknown id throws and is
                        // ignored, leaving the text as typed.
                        entry.Text = im.imastersku;
                    }
                    catch (Exception ex)
                    {
                        //there is a barcode detection library on android that tries to convert a barcode to a keystroke and then submit. need to check for IM+X in case th euser scans a qr code
                    }
                }
                else
                {
                    // Lower-cased once so every field comparison below is case-insensitive.
                    string textToLower = entry.Text.ToLower();
                    if (entry.IsFocused)
                    {
                        // While typing, an item matches if the text appears anywhere in its SKU,
                        // UPC or any non-empty user field. SKU and UPC are lower-cased without a
                        // null check, unlike the user fields.
                        List<ItemMaster> filter = comboBoxItemMasterData.FindAll((ItemMaster im) =>
                        {
                            return (im.imastersku.ToLower().Contains(textToLower) || im.imasterupc.ToLower().Contains(textToLower) ||
                             (!String.IsNullOrEmpty(im.userfield1) && im.userfield1.ToLower().Contains(textToLower)) ||
                             (!String.IsNullOrEmpty(im.userfield2) && im.userfield2.ToLower().Contains(textToLower)) ||
                             (!String.IsNullOrEmpty(im.userfield3) && im.userfield3.ToLower().Contains(textToLower)) ||
                             (!String.IsNullOrEmpty(im.userfield4) && im.userfield4.ToLower().Contains(textToLower)) ||
                             (!String.IsNullOrEmpty(im.userfield5) && im.userfield5.ToLower().Contains(textToLower)));
                        });
                        List<ComboBoxListData> comboListData = new List<ComboBoxListData>();
                        foreach (ItemMaster im in filter)
                        {
                            comboListData.Add(new ComboBoxListData() { RowText = im.imastersku, Id = im.imasterid });
                        }
                        itemSearchBar.DropDown.ItemsSource = comboListData;
                        // Same three-row cap as for empty text, using the number of matches; zero
                        // matches gives a height of zero.
                        itemSearchBar.DropDown.HeightRequest = filter.Count < 3 ? itemSearchBar.DropDown.RowHeight * filter.Count : itemSearchBar.DropDown.RowHeight * 3;
                        // Scrolls back to the first match so a shortened list does not stay
                        // scrolled past its top.
                        if(comboListData.Count > 0)itemSearchBar.DropDown.ScrollTo(comboListData[0], position: ScrollToPosition.Start, animated: false);

                    }
                    else
                    {
                        //mirror backendurl logic changed to an exact match system for performance
                        ItemMaster im = comboBoxItemMasterData.Find((ItemMaster im) =>
                        {
                            // Once the entry is unfocused, only an exact case-insensitive match
                            // counts. Find returns the first match in list order, so duplicate
                            // codes resolve to the earlier item.
                            return (im.imastersku.ToLower().Equals(textToLower) || im.imasterupc.ToLower().Equals(textToLower) ||
                               (!String.IsNullOrEmpty(im.userfield1) && im.userfield1.ToLower().Equals(textToLower)) ||
                               (!String.IsNullOrEmpty(im.userfield2) && im.userfield2.ToLower().Equals(textToLower)) ||
                               (!String.IsNullOrEmpty(im.userfield3) && im.userfield3.ToLower().Equals(textToLower)) ||
                               (!String.IsNullOrEmpty(im.userfield4) && im.userfield4.ToLower().Equals(textToLower)) ||
                               (!String.IsNullOrEmpty(im.userfield5) && im.userfield5.ToLower().Equals(textToLower)));        
                        });
                        if(im != null)
                        {
                            // The loop reaches the same object Find returned and applies the
                            // selection to it.
                            foreach (ItemMaster item in comboBoxItemMasterData)
                            {
                                if (item == im)
                                {
                                    // Assigns the field directly; AddChildren then reloads the
                                    // record through DataItemMaster, which is what updates
                                    // SaveBtnEnabled for the new item.
                                    this.itemMaster = item;
                                    ccItemMaster.Description = item.imasterdesc;
                                    ccItemMaster.IMasterId = item.imasterid;
                                    ccItemMaster.UOM = item.imasteruom;
                                    ccItemMaster.SKU = item.imastersku;
                                    // An item picked this way is not on the expected list, so it
                                    // starts at expected 0 and found 1.
                                    ccItemMaster.Expected = 0;
                                    ccItemMaster.Found = 1;
                                    // Rebuilds the whole page so labels, steppers and tracking
                                    // sections match the newly chosen item.
                                    AddChildren();
                                }
                            }
                        }
                    }
                }
            }
        }
        private void ItemMasterComboBox_GainedFocus(object sender, EventArgs e)
        {
            // Clearing the previous selection lets the same row be picked again and raise
            // ItemSelected.
            if (itemSearchBar.DropDown.SelectedItem != null)
            {
                itemSearchBar.DropDown.SelectedItem = null;
            }
            var entry = (ComboBoxEntry)sender;
            if (string.IsNullOrEmpty(entry.Text) || string.IsNullOrWhiteSpace(entry.Text))
            {
                // With empty text the focus is moved off the combo box and back onto its search
                // bar, run on the main thread after the current focus event finishes.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    itemSearchBar.Unfocus();
                    itemSearchBar.DropDown.Unfocus();
                    itemSearchBar.SearchBar.Focus();
                });
            }
        }
        private void ItemMasterComboBox_ItemSelected(object sender, EventArgs e)
        {
            try
            {
                // A null selection makes ci null, so ci.Id throws; that exception and any lookup
                // failure are swallowed and the page is left unchanged.
                ComboBoxListData ci = (ComboBoxListData)itemSearchBar.DropDown.SelectedItem;
                itemMaster = ItemMasterDataAccess.GetItemMasterById(ci.Id);

                // Copies the chosen item's identity onto the count record, with expected 0 and
                // found 1, as the exact-match path does.
                ccItemMaster.Description = itemMaster.imasterdesc;
                ccItemMaster.IMasterId = itemMaster.imasterid;
                ccItemMaster.UOM = itemMaster.imasteruom;
                ccItemMaster.SKU = itemMaster.imastersku;
                ccItemMaster.Expected = 0;
                ccItemMaster.Found = 1;
                AddChildren();
                // Clearing the search text after a pick leaves the bar ready for the next search;
                // the unfocus is deferred to the main thread.
                itemSearchBar.SearchBar.Text = string.Empty;
                Device.BeginInvokeOnMainThread( () => { itemSearchBar.Unfocus(); });
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Damaged and found texts end in a bare colon because they label their own row. The SKU
        /// text ends in colon and space because it is joined directly to the SKU.
        /// </summary>
        private void InitLexicon() {
            mDamaged = $"{Lexicon.GetField("CYCLECOUNT", "CCFDAMAGED")}:"; 
            mFound = $"{Lexicon.GetField("CYCLECOUNT", "CCFFOUND")}:"; 
            mSku = $"{Lexicon.GetField("ITEMMASTER", "IMFSKU")}: ";
            mNotes = App.GetString("NotesWithColon");
            mOk = App.GetString("Ok");
            mEnterCount = App.GetString("CycleCountEnterCount");
            mFailedToScan = App.GetString("FailedToScan");
        }
        /// <summary>
        /// Detail rows: 0 header, 1 SKU, 2 location and expected, 3 lot and expiry, 4 separator, 5
        /// and 6 found label and input, 7 and 8 damaged label and input, 9 separator. The two
        /// layouts differ only in row 3's height.
        /// </summary>
        private void GridSetup() {
            if (unexpectedFromSearch || unexpectedFromButton)
            {
                detailContent = new Grid()
                {
                    ColumnDefinitions =
                    {
                        new ColumnDefinition(),
                        new ColumnDefinition()
                    },
                    RowDefinitions =
                    {
                        new RowDefinition{ Height = new GridLength(40) },
                        new RowDefinition{ Height = new GridLength(20) },
                        new RowDefinition{ Height = new GridLength(40) },
                        new RowDefinition{ Height = new GridLength(20) },
                        new RowDefinition{ Height = new GridLength(1) },
                        new RowDefinition{ Height = new GridLength(30) },
                        new RowDefinition{ Height = new GridLength(50) },
                        new RowDefinition{ Height = new GridLength(30) },
                        new RowDefinition{ Height = new GridLength(50) },
                        new RowDefinition{ Height = new GridLength(1) }
                    }
                };
                detailContent.SetAppThemeColor(VisualElement.BackgroundColorProperty, ZenColor.PageBackground, ZenColor.PageBackgroundDark);
            }
            else
            {
                detailContent = new Grid() {
                    ColumnDefinitions =
                    {
                        new ColumnDefinition(),
                        new ColumnDefinition()
                    },
                    RowDefinitions = 
                    {
                        new RowDefinition { Height = new GridLength(40) },
                        new RowDefinition { Height = new GridLength(20) },
                        new RowDefinition { Height = new GridLength(40) },
                        new RowDefinition { Height = new GridLength(50) },
                        new RowDefinition { Height = new GridLength(1) },
                        new RowDefinition { Height = new GridLength(30) },
                        new RowDefinition { Height = new GridLength(50) },
                        new RowDefinition { Height = new GridLength(30) },
                        new RowDefinition { Height = new GridLength(50) },
                        new RowDefinition { Height = new GridLength(1) }
                    }
                };
                detailContent.SetAppThemeColor(VisualElement.BackgroundColorProperty, ZenColor.PageBackground, ZenColor.PageBackgroundDark);
            }
            // Three proportional rows in the button area; AddChildren places Cancel and Submit in
            // the last row, so the first two only add space above them.
            editorContent = new Grid() {
                    ColumnDefinitions =
                    {
                        new ColumnDefinition(),
                        new ColumnDefinition()
                    },
                    RowDefinitions =
                    {
                        new RowDefinition { Height = new GridLength(.3, GridUnitType.Star) },
                        new RowDefinition { Height = new GridLength(.5, GridUnitType.Star) },
                        new RowDefinition { Height = new GridLength(.5, GridUnitType.Star) },
                    }
            };
            editorContent.SetAppThemeColor(VisualElement.BackgroundColorProperty, ZenColor.PageBackground, ZenColor.PageBackgroundDark);
        }
        /// <summary>
        /// Runs again from AddChildren in unexpectedFromButton mode, so the SKU, expected count and
        /// location labels are rebuilt for the newly chosen item.
        /// </summary>
        private void LabelSetup() {
            header = new Label
            {
                Text = mEnterCount,
                FontSize = 25,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Start,
                FontAttributes = FontAttributes.Bold
            };
            header.SetAppThemeColor(Label.TextColorProperty, ZenColor.LabelText, ZenColor.LabelTextDark);

            skuLabel = new Label();
            skuLabel.Text = mSku + ccItemMaster.SKU;
            skuLabel.SetAppThemeColor(Label.TextColorProperty, ZenColor.LabelText, ZenColor.LabelTextDark);
            skuLabel.FontSize = 16;
            skuLabel.FontAttributes = FontAttributes.Bold;
            // Head truncation keeps the end of a long SKU visible and drops its start.
            skuLabel.LineBreakMode = LineBreakMode.HeadTruncation;
            skuLabel.HorizontalOptions = LayoutOptions.FillAndExpand;

            expectedLabel = new Label();
            expectedLabel.Text = $"{Lexicon.GetField("CYCLECOUNT", "CCFEXPECTED")}: {ccItemMaster.Expected}";
            expectedLabel.SetAppThemeColor(Label.TextColorProperty, ZenColor.LabelText, ZenColor.LabelTextDark);
            expectedLabel.FontSize = 16;
            expectedLabel.FontAttributes = FontAttributes.Bold;
            expectedLabel.HorizontalOptions = LayoutOptions.EndAndExpand;

            locationLabelGrid = new Grid()
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(25) },
                    new ColumnDefinition()
                }
            };

            Image locationImage = new Image() { Source = "LocationIcon.png", Scale = .5, VerticalOptions = LayoutOptions.Start };
            locationLabel = new Label();
            // Location is loaded from locationId and its name shown; a lookup that returns null
            // would make the next line throw.
            Location = LocationDataAccess.GetInvLocation(locationId);
            locationLabel.Text = Location.ilname;
            locationLabel.SetAppThemeColor(Label.TextColorProperty, ZenColor.LabelText, ZenColor.LabelTextDark);
            locationLabel.FontSize = 16;
            locationLabel.MaxLines = 1;
            locationLabel.LineBreakMode = LineBreakMode.TailTruncation;
            locationLabel.FontAttributes = FontAttributes.Bold;
            locationLabelGrid.Children.Add(locationImage, 0, 0);
            locationLabelGrid.Children.Add(locationLabel, 1, 0);

            lotLabel = new Label();
            // The lot and expiry labels bind to this page's properties, so later assignments to
            // ExpectedLotOrSerial and ExpiryString update them without touching the labels.
            lotLabel.BindingContext = this;
            lotLabel.SetBinding(Label.TextProperty, nameof(ExpectedLotOrSerial));
            lotLabel.SetAppThemeColor(Label.TextColorProperty, ZenColor.LabelText, ZenColor.LabelTextDark);
            lotLabel.FontSize = 16;
            lotLabel.FontAttributes = FontAttributes.Bold;

            expiryLabel = new Label();
            expiryLabel.BindingContext = this;
            expiryLabel.SetBinding(Label.TextProperty, nameof(ExpiryString));
            expiryLabel.SetAppThemeColor(Label.TextColorProperty, ZenColor.LabelText, ZenColor.LabelTextDark);
            expiryLabel.FontSize = 16;
            expiryLabel.FontAttributes = FontAttributes.Bold;
            expiryLabel.HorizontalOptions = LayoutOptions.EndAndExpand;

            foundLabel = new Label();
            foundLabel.Text = mFound;
            foundLabel.SetAppThemeColor(Label.TextColorProperty, ZenColor.LabelText, ZenColor.LabelTextDark);
            foundLabel.FontSize = 20;

            damagedLabel = new Label();
            damagedLabel.Text = mDamaged;
            damagedLabel.SetAppThemeColor(Label.TextColorProperty, ZenColor.LabelText, ZenColor.LabelTextDark);
            damagedLabel.FontSize = 20;

            editorLabel = new Label();
            editorLabel.Text = mNotes;
            editorLabel.SetAppThemeColor(Label.TextColorProperty, ZenColor.LabelText, ZenColor.LabelTextDark);
            editorLabel.FontSize = 20;
        }
        /// <summary>
        /// The found value starts at 1 in the unexpected modes. Otherwise it uses the recorded
        /// Found when that is positive, else Expected. Found 0 with Expected 12 starts the stepper
        /// at 12.
        /// </summary>
        private void StepperSetup() {
            double foundStepperVal;
            if(unexpectedFromSearch || unexpectedFromButton)
            {
                foundStepperVal = 1;
            }
            else if (ccItemMaster.Found > 0)
            {
                foundStepperVal = Convert.ToDouble(ccItemMaster.Found);
            }
            else
            {
                foundStepperVal = Convert.ToDouble(ccItemMaster.Expected);
            }
            double damagedStepperVal = Convert.ToDouble(ccItemMaster.Damaged);
            // A serialized item counts as a single unit, so its found maximum is 1; other items
            // allow up to ten million.
            foundStepper = new Stepper() { AutomationId = "foundStepper", Maximum = itemMaster.serialized == 1 ? 1 : 10000000, Minimum = 0, Value = foundStepperVal, HorizontalOptions = LayoutOptions.EndAndExpand };
            // Damaged can never exceed found, so its maximum follows the found value, falling back
            // to 1 when found starts at 0.
            damagedStepper = new Stepper() { AutomationId = "damagedStepper", Maximum = foundStepper.Value > 0 ? foundStepper.Value : 1, Minimum = 0, Value = damagedStepperVal, HorizontalOptions = LayoutOptions.EndAndExpand };
            foundStepper.ValueChanged += Stepper_ValueChanged;
            damagedStepper.ValueChanged += Stepper_ValueChanged;
        }
        /// <summary>
        /// Shared by both steppers and told apart by AutomationId, keeping damaged within the
        /// current found count.
        /// </summary>
        private void Stepper_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            var stepper = (Stepper)sender;
            if(stepper.AutomationId == "foundStepper")
            {
                if(stepper.Value > 0)
                {
                    // Raising or lowering found moves the damaged ceiling with it; found 5 allows
                    // damaged up to 5.
                    damagedStepper.Maximum = stepper.Value;
                    damagedStepper.IsEnabled = true;
                    damagedEntry.IsEnabled = true;
                }
                else
                {
                    // With nothing found nothing can be damaged, so damaged is zeroed and both
                    // damaged controls are disabled until found rises again.
                    damagedStepper.Value = 0;
                    damagedStepper.IsEnabled = false;
                    damagedEntry.IsEnabled = false;
                }
            }
            else
            {
                // A damaged value above found is rolled back to its previous value: with found 3,
                // stepping damaged from 3 to 4 returns it to 3.
                if(stepper.Value > foundStepper.Value) { stepper.Value = e.OldValue; }
            }
        }
        /// <summary>
        /// Builds the expiry section shown for perishable items in the unexpected modes.
        /// </summary>
        private void PerishableSetup()
        {
            dateGrid = new Grid()
            {
                ColumnDefinitions =
                    {
                        new ColumnDefinition(),
                        new ColumnDefinition()
                    },
                RowDefinitions =
                    {
                        new RowDefinition { Height = new GridLength(50) },
                        new RowDefinition{ Height = new GridLength(1, GridUnitType.Star) },
                        new RowDefinition() { },
                        new RowDefinition { Height = new GridLength(15) },
                        new RowDefinition { Height = new GridLength(.1) },
                    }
            };
            dateGrid.SetAppThemeColor(VisualElement.BackgroundColorProperty, ZenColor.PageBackground, ZenColor.PageBackgroundDark);
            datePicker = new DatePicker();
            datePicker.SetAppThemeColor(DatePicker.TextColorProperty, Color.Black, Color.White);
            datePicker.SetAppThemeColor(VisualElement.BackgroundColorProperty, ZenColor.EntryBackground, ZenColor.EntryBackgroundDark);
            Label title = new Label
            {
                 Text = $"{Lexicon.GetField("ITEMMASTER", "IMFPERISHDATE")}: ",
                 HorizontalTextAlignment = TextAlignment.Start,
                 VerticalTextAlignment = TextAlignment.Center,
                 FontSize = 20
            };
            title.SetAppThemeColor(Label.TextColorProperty, ZenColor.LabelText, ZenColor.LabelTextDark);

            BoxView datePickerLine = new BoxView()
            {
                Color = ZenColor.PopupLineSeperator, HeightRequest = 1, WidthRequest = 800, VerticalOptions = LayoutOptions.Start
            };

            dateGrid.Children.Add(title, 0, 0);
            dateGrid.Children.Add(datePicker, 1, 0);
            dateGrid.Children.Add(datePickerLine, 0, 4);
            Grid.SetColumnSpan(datePickerLine, 2);
            // The "u" format puts the date before a space, so element 0 keeps only the date part
            // for the expiry label.
            ExpiryString = datePicker.Date.ToString("u").Split(' ')[0];
            datePicker.DateSelected += DatePicker_DateSelected;
            // The picker's starting date is written to the record immediately. This gives a
            // perishable item a date before Submit checks for a missing one.
            ccItemMaster.ExpirationDate = datePicker.Date;
        }
        /// <summary>
        /// Keeps the record and the expiry label in step with every date the user picks.
        /// </summary>
        private void DatePicker_DateSelected(object sender, DateChangedEventArgs e)
        {
            ccItemMaster.ExpirationDate = datePicker.Date;
            ExpiryString = datePicker.Date.ToString("u").Split(' ')[0];
        }
        /// <summary>
        /// Builds the lot or serial section; the serialized flag decides whether the texts and the
        /// saved field refer to a serial or a lot.
        /// </summary>
        private void LotOrSerialSetup()
        {
            lotOrSerialGrid = new Grid()
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition (),
                    new ColumnDefinition(),
                },
                RowDefinitions =
                {
                    new RowDefinition() { Height = new GridLength(50) },
                    new RowDefinition() { Height = new GridLength(50) },
                    new RowDefinition { Height = new GridLength(15) },
                    new RowDefinition { Height = new GridLength(1) }
                }
            };
            lotOrSerialGrid.SetAppThemeColor(VisualElement.BackgroundColorProperty, ZenColor.PageBackground, ZenColor.PageBackgroundDark);
            // Fills the localized "enter or scan" pattern with the serial or lot field name.
            mLotOrSerialPlaceholder = string.Format(App.GetString("EnterOrScan"), (itemMaster.serialized == 1) ? Lexicon.GetField("ITEMMASTER", "IMFSERIALNO", field_optional: true) : Lexicon.GetField("ITEMMASTER", "IMFLOTNO", field_optional: true));
            lotOrSerialEntry = new Entry() { Placeholder = mLotOrSerialPlaceholder,  AutomationId = "lotOrSerialEntry"};
            lotOrSerialEntry.SetAppThemeColor(Entry.TextColorProperty, ZenColor.SearchBarText, ZenColor.SearchBarTextDark);
            lotOrSerialEntry.SetAppThemeColor(VisualElement.BackgroundColorProperty, ZenColor.EntryBackground, ZenColor.EntryBackgroundDark);        
            lotOrSerialEntry.SetAppThemeColor(Entry.TextColorProperty, ZenColor.SearchBarPlaceholder, ZenColor.SearchBarPlaceholderDark);
            
            Image barcodeScan = new Image() { 
                HorizontalOptions = LayoutOptions.End, 
                Source = "BarcodeScan.png",
                GestureRecognizers = { new TapGestureRecognizer() { Command = ScanSerialOrLot, } }  
            };
            // Text typed or scanned into the entry is committed only when the entry loses focus.
            lotOrSerialEntry.Unfocused += UnfocusEvents;
            // Starts from the bare field name plus colon and space, which hides the remove icon
            // until a value is committed.
            LotOrSerialStr = $"{(Lexicon.GetField("ITEMMASTER", (itemMaster.serialized == 1) ? "IMFSERIALNO" : "IMFLOTNO", true))}: ";
            Label lotOrSerialLabel = new Label()
            {
                BindingContext = this,
                HorizontalTextAlignment = TextAlignment.Start

            };
            lotOrSerialLabel.SetBinding(Label.TextProperty, nameof(LotOrSerialStr));
            lotOrSerialLabel.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);
            lotOrSerialLabel.VerticalTextAlignment = TextAlignment.Center;

            BoxView lotOrSerialLine = new BoxView()
            {
                Color = ZenColor.PopupLineSeperator, HeightRequest = 1, WidthRequest = 800, VerticalOptions = LayoutOptions.Start
            };

            removeLotOrSerial.HeightRequest = 25;
            removeLotOrSerial.WidthRequest = 25;
            removeLotOrSerial.HorizontalOptions = LayoutOptions.End;
            removeLotOrSerial.VerticalOptions = LayoutOptions.Center;
            // Tapping the red icon runs RemoveLotOrSerial, clearing the committed value from both
            // the labels and the record.
            removeLotOrSerial.GestureRecognizers.Add(new TapGestureRecognizer() { Command = RemoveLotOrSerial });

            lotOrSerialGrid.Children.Add(lotOrSerialLabel, 0, 0);
            lotOrSerialGrid.Children.Add(removeLotOrSerial, 1, 0);
            lotOrSerialGrid.Children.Add(lotOrSerialEntry, 0, 1);
            lotOrSerialGrid.Children.Add(barcodeScan, 1, 1);
            lotOrSerialGrid.Children.Add(lotOrSerialLine, 0, 3);
            Grid.SetColumnSpan(lotOrSerialEntry, 2);
            Grid.SetColumnSpan(lotOrSerialLine, 2);
        }
        /// <summary>
        /// Commits the entry's text as the lot or serial when the entry loses focus.
        /// </summary>
        private void UnfocusEvents(object sender, FocusEventArgs e)
        {
            if (e.VisualElement.AutomationId == "lotOrSerialEntry")
            {
                    // Blank or whitespace text is discarded, and the value already committed stays
                    // on the record.
                    if (String.IsNullOrEmpty(lotOrSerialEntry.Text) || String.IsNullOrWhiteSpace(lotOrSerialEntry.Text))
                    {
                        lotOrSerialEntry.Text = string.Empty;
                    }
                    else
                    {
                        // A committed value replaces any earlier one; the label shows it after the
                        // field name and the remove icon becomes visible.
                        LotOrSerialStr = $"{(Lexicon.GetField("ITEMMASTER", (itemMaster.serialized == 1) ? "IMFSERIALNO" : "IMFLOTNO", true))}: {lotOrSerialEntry.Text}";
                        if (itemMaster.serialized == 1)
                        {
                            ccItemMaster.Serial = lotOrSerialEntry.Text;
                            ExpectedLotOrSerial = ccItemMaster.Serial;
                        }
                        else
                        {
                            ccItemMaster.LotNumber = lotOrSerialEntry.Text;
                            ExpectedLotOrSerial = ccItemMaster.LotNumber;
                        }
                        // The entry is emptied after committing so the next value starts fresh;
                        // the committed value lives on in the label and the record.
                        lotOrSerialEntry.Text = string.Empty;
                    }
            }
        }
        /// <summary>
        /// Must run after StepperSetup: each numeric entry binds to its stepper's Value.
        /// </summary>
        private void EntrySetup() {
            // Binding the text to the stepper's Value keeps the entry and stepper showing the same
            // number in both directions.
            foundEntry = new Entry() { AutomationId = "foundEntry", BindingContext = foundStepper, HorizontalTextAlignment = TextAlignment.Center };
            foundEntry.SetAppThemeColor(Entry.TextColorProperty, Color.Black, Color.White);
            foundEntry.SetAppThemeColor(VisualElement.BackgroundColorProperty, ZenColor.EntryBackground, ZenColor.EntryBackgroundDark);
            foundEntry.SetBinding(Entry.TextProperty, nameof(Stepper.Value));
            damagedEntry = new Entry() { AutomationId = "damagedEntry", BindingContext = damagedStepper, HorizontalTextAlignment = TextAlignment.Center };
            damagedEntry.SetAppThemeColor(Entry.TextColorProperty, Color.Black, Color.White);
            damagedEntry.SetAppThemeColor(VisualElement.BackgroundColorProperty, ZenColor.EntryBackground, ZenColor.EntryBackgroundDark);
            damagedEntry.SetBinding(Entry.TextProperty, nameof(Stepper.Value));
            noteEditor = new Editor() {MaxLength=500 };
            noteEditor.SetAppThemeColor(Editor.TextColorProperty, Color.Black, Color.White);
            noteEditor.SetAppThemeColor(VisualElement.BackgroundColorProperty, ZenColor.EntryBackground, ZenColor.EntryBackgroundDark);

            //item search bar
            if (unexpectedFromButton)
            {
                // Loads every item master for the search bar and makes one dropdown row per item,
                // keyed by its id.
                comboBoxItemMasterData = ItemMasterDataAccess.GetItemMasters();
                comboData = new List<ComboBoxListData>();
                foreach (ItemMaster im in comboBoxItemMasterData)
                {
                    comboData.Add(new ComboBoxListData() { RowText = im.imastersku, Id = im.imasterid });
                }
                // The same TextChanged handler is passed for both text-related callbacks, so
                // typing and focus changes go through one filter routine.
                itemSearchBar = new ComboBox<Views.Elements.DataLists.Cells.ComboBoxListData>(comboData, ItemMasterComboBox_TextChanged, ItemMasterComboBox_TextChanged,
                    ItemMasterComboBox_GainedFocus, ItemMasterComboBox_ItemSelected);

                itemSearchBar.HorizontalOptions = LayoutOptions.FillAndExpand;
                itemSearchBar.VerticalOptions = LayoutOptions.StartAndExpand;
                itemSearchBar.SearchBar.Placeholder = App.GetString("ScanOrSearchItems");
                barcode = new Image() { VerticalOptions = LayoutOptions.StartAndExpand, HorizontalOptions = LayoutOptions.Start, Source = "BarcodeScan.png", GestureRecognizers = { new TapGestureRecognizer() { Command = Scan, } } };

            }

            foundEntry.TextChanged += StepperEntry_TextChanged;
            damagedEntry.TextChanged += StepperEntry_TextChanged;
        }
        /// <summary>
        /// Keeps typed counts whole and within the stepper's maximum.
        /// </summary>
        private void StepperEntry_TextChanged(object sender, TextChangedEventArgs e)
        {

            Entry entry = (Entry)sender;
            // Blank text sets the stepper to 0. Converting the empty text then fails in the try
            // below, so the entry is reset to the stepper's value.
            if (String.IsNullOrEmpty(entry.Text) || String.IsNullOrWhiteSpace(entry.Text))
            {
                if (entry.AutomationId == "foundEntry")
                {
                    foundStepper.Value = 0;
                }
                else
                {
                    damagedStepper.Value = 0;
                }
            }
            try
            {
                // Whole numbers only: "2.5" or "abc" fail conversion and fall to the catch, which
                // restores the stepper's current value.
                int val = Convert.ToInt32(entry.Text);
                if (entry.AutomationId == "foundEntry")
                {
                    if(val > foundStepper.Maximum)
                    {
                        // Values above the maximum are clipped in the text; for a serialized item
                        // typing 5 becomes 1.
                        entry.Text = foundStepper.Maximum.ToString();
                    }
                }
                else
                {
                    if (val > damagedStepper.Maximum)
                    {
                        entry.Text = damagedStepper.Maximum.ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                // Reverting to the stepper's value discards the unparsable input without changing
                // the count.
                if (entry.AutomationId == "foundEntry")
                {
                    entry.Text = foundStepper.Value.ToString();
                }
                else
                {
                    entry.Text = damagedStepper.Value.ToString();
                }
            }
        }
        /// <summary>
        /// Builds Submit and Cancel; Submit starts enabled or disabled according to SaveBtnEnabled.
        /// </summary>
        private void ButtonSetup() {
            saveBtn = new EnhancedButton() { Text = App.GetString("Submit"), BackgroundColor = ZenColor.SaveButtonBackground };
            saveBtn.SetAppThemeColor(Button.TextColorProperty, Color.Black, Color.White);
            saveBtn.BindingContext = this;
            // Submit's enabled state follows SaveBtnEnabled, which the DataItemMaster setter
            // derives from whether a master record exists.
            saveBtn.SetBinding(EnhancedButton.IsEnabledProperty, nameof(this.SaveBtnEnabled));
            cancelBtn = new EnhancedButton() { Text = App.GetString("Cancel") };
            cancelBtn.SetAppThemeColor(Button.TextColorProperty, Color.Black, Color.White);
            cancelBtn.SetAppThemeColor(VisualElement.BackgroundColorProperty, ZenColor.PopupCancelBackground, ZenColor.PopupCancelBackgroundDark);
            cancelBtn.Pressed += CancelBtn_Pressed;
            saveBtn.Pressed += SaveBtn_Pressed;
        }
        /// <summary>
        /// Writes the counts, checks required tracking data in the unexpected modes, then marks the
        /// item counted and closes the modal.
        /// </summary>
        private async void SaveBtn_Pressed(object sender, EventArgs e)
        {
            // Counts are written before validation, so a failed check still leaves the new values
            // on the record while the modal stays open.
            ccItemMaster.Found = (int)foundStepper.Value;
            ccItemMaster.Damaged = (int)damagedStepper.Value;
            // Only the unexpected modes require expiry, serial or lot, since only they show the
            // inputs for them.
            if (unexpectedFromButton || unexpectedFromSearch)
            {
                List<string> fieldsRemaining = new List<string>();
                if (ccItemMaster.ExpirationDate == null && itemMaster.perishable == 1)
                {
                    fieldsRemaining.Add("Date");
                }
                if (String.IsNullOrEmpty(ccItemMaster.Serial) && itemMaster.serialized == 1)
                {
                    fieldsRemaining.Add("Serial Number");
                }
                // A serialized item's entry fills only the serial, so its lot is not asked for.
                if (String.IsNullOrEmpty(ccItemMaster.LotNumber) && itemMaster.tracklot == 1 && itemMaster.serialized != 1)
                {
                    fieldsRemaining.Add("Lot Number");
                }
                if (fieldsRemaining.Count > 0)
                {
                    string bod = App.GetString("MissingFieldsBody");
                    // Builds a comma-separated list with no comma after the last entry: missing
                    // date and serial give the body text followed by "Date, Serial Number".
                    for(int i = 0; i < fieldsRemaining.Count; i++)
                    {
                        if((fieldsRemaining.Count-i) == 1)
                        {
                            bod += fieldsRemaining[i];
                        }
                        else
                        {
                            bod += fieldsRemaining[i] + ", ";
                        }
                    }

                    await new ZenAlert(
    App.GetString("MissingFieldsHeader"), bod,
    mOk, "", true).DisplayZenAlert();
                    // Returning here leaves the modal open so the user can fill in the missing
                    // fields.
                    return;
                }
            }

            // FoundString is refreshed from Found so its text matches the count just saved.
            ccItemMaster.AccountedForInCycleCount = true;
            ccItemMaster.FoundString = ccItemMaster.Found.ToString();
            if (unexpectedFromButton || unexpectedFromSearch)
            {
                // Unexpected items are appended to the shared list; items already on the list were
                // edited in place.
                ccItemsLoadable.AddItem(ccItemMaster);
            }
            // Closes this modal through the application's main page.
            await (Application.Current.MainPage).Navigation.PopModalAsync();
        }
        /// <summary>
        /// Values captured by the constructor before any edit and restored by Cancel.
        /// </summary>
        int oldFound, oldDamaged;
        DateTime? oldDate;
        string oldSerial, oldLotNo;
        /// <summary>
        /// Restores the five snapshot fields. Description, id, UOM, SKU and Expected set by an item
        /// pick are not restored. The modal is popped without awaiting the navigation.
        /// </summary>
        private void CancelBtn_Pressed(object sender, EventArgs e)
        {
            //return old values and pop modal
            ccItemMaster.Found = oldFound;
            ccItemMaster.Damaged = oldDamaged;
            ccItemMaster.ExpirationDate = oldDate;
            ccItemMaster.Serial = oldSerial;
            ccItemMaster.LotNumber = oldLotNo;
            Application.Current.MainPage.Navigation.PopModalAsync();
        }
        /// <summary>
        /// Builds or rebuilds the page from the current item. In unexpectedFromButton mode it first
        /// reloads the master record and recreates labels, steppers and entries, so calling it
        /// again after a pick refreshes everything.
        /// </summary>
        private void AddChildren() {
            // The reload reads IMasterId from the count record, which the search handlers set
            // before calling here, and goes through DataItemMaster so Submit's enabled state
            // follows the new item.
            if (unexpectedFromButton)
            {
                try
                {
                    DataItemMaster = ItemMasterDataAccess.GetItemMasterById(ccItemMaster.IMasterId);
                    if (itemMaster.perishable == 1)
                    {
                        ExpiryString = ccItemMaster.ExpirationDate.ToString().Split(' ')[0];
                    }
                    if (itemMaster.serialized == 1)
                    {
                        ExpectedLotOrSerial = ccItemMaster.Serial;
                    }
                    else if (itemMaster.tracklot == 1)
                    {
                        ExpectedLotOrSerial = ccItemMaster.LotNumber;
                    }
                    LabelSetup();
                    StepperSetup();
                    EntrySetup();
                }
                catch (Exception e) { }
            }
            // Children are cleared first because this method runs more than once, and placing the
            // controls again would otherwise stack duplicates.
            detailContent.Children.Clear();
            //header of modal
            detailContent.Children.Add(header, 0, 0);
            Grid.SetColumnSpan(header, 1);
            //SKU
            detailContent.Children.Add(skuLabel, 0, 1);
            //Location & cycle count number
            detailContent.Children.Add(locationLabelGrid, 0, 2);
            detailContent.Children.Add(expectedLabel, 1, 2);
            //lot or serial
            detailContent.Children.Add(lotLabel, 0, 3);
            detailContent.Children.Add(expiryLabel, 1, 3);

            BoxView line1 = new BoxView()
            {
                Color = ZenColor.PopupLineSeperator, HeightRequest = 1, WidthRequest = 800, VerticalOptions = LayoutOptions.Start
            };

            BoxView line2 = new BoxView()
            {
                Color = ZenColor.PopupLineSeperator, HeightRequest = 1, WidthRequest = 800
            };

            BoxView line3 = new BoxView()
            {
                Color = ZenColor.PopupLineSeperator, HeightRequest = 1, WidthRequest = 800
            };

            // line1 shares row 2 with the location and expected labels, and its Start alignment
            // draws it at the top of that row, between the SKU and the location.
            detailContent.Children.Add(line1, 0, 2);
            detailContent.Children.Add(line2, 0, 4);
            detailContent.Children.Add(line3, 0, 9);
            Grid.SetColumnSpan(line1, 2);
            Grid.SetColumnSpan(line2, 2);
            Grid.SetColumnSpan(line3, 2);

            // Without a master record, the image and the found and damaged controls are left out
            // of the page.
            if (itemMaster != null)
            {
                string imageName = ItemMasterDataAccess.GetItemImageById(itemMaster.imasterid);
                // The image address combines the configured web service URL, the last company id
                // and the image name returned for the item.
                string imgSrc = App.Settings.webserviceurl + @"/customer/" + App.Settings.lastcompanyid.ToString() + @"/images/items/" + imageName;
                ItemImage.Source = imgSrc;
                // The left, right, top and bottom arguments span column 1 over rows 0 and 1, so
                // the image sits beside the header and SKU.
                detailContent.Children.Add(ItemImage, 1,2,0,2);
                //found
                detailContent.Children.Add(foundLabel, 0, 5);
                detailContent.Children.Add(foundEntry, 0, 6);
                detailContent.Children.Add(foundStepper, 1, 6);
                //damaged
                detailContent.Children.Add(damagedLabel, 0, 7);
                detailContent.Children.Add(damagedEntry, 0, 8);
                detailContent.Children.Add(damagedStepper, 1, 8);
            }

            editorContent.Children.Clear();
            editorContent.Children.Add(cancelBtn, 0, 2);
            editorContent.Children.Add(saveBtn, 1, 2);
            capsule = new StackLayout();
            // Only unexpectedFromButton mode puts the search bar and scan icon above the details.
            if (unexpectedFromButton)
            {
                StackLayout capsule2 = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Fill,
                    Padding = new Thickness(0, 0, 0, 0),
                    Children = { itemSearchBar, barcode}
                };
                capsule.Children.Add(capsule2);

            }
            capsule.Children.Add(detailContent);
            // Lot, serial and expiry sections are added only in the unexpected modes, each only
            // when the item's flags need it. Any setup failure is swallowed and the remaining
            // sections are skipped.
            if (unexpectedFromButton || unexpectedFromSearch)
            {
                try
                {
                    if (itemMaster.serialized == 1 || itemMaster.tracklot == 1)
                    {
                        LotOrSerialSetup();
                        capsule.Children.Add(lotOrSerialGrid);
                    }
                    if (itemMaster.perishable == 1)
                    {
                        PerishableSetup();
                        capsule.Children.Add(dateGrid);
                    }
                }
                catch (Exception e)
                {
                }
            }
            capsule.Children.Add(editorContent);
            // A new scroll view is made and assigned as the page content on every call, so each
            // rebuild replaces what the page shows.
            contents = new ScrollView() {  Content = capsule };
            contents.Padding = new Thickness(10);
            this.SetAppThemeColor(VisualElement.BackgroundColorProperty, ZenColor.PageBackground, ZenColor.PageBackgroundDark);
            Content = contents; 


        }
    }
}
