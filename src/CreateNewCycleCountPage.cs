/*
 * Lets the user pick inventory locations and start a cycle count on them from a modal page. The
 * user switches the search mode between items and locations. In item mode, typing filters a
 * dropdown of item SKUs, and choosing or exactly matching an item narrows the location list to the
 * locations that stock it. In location mode, typing filters the location list directly. The
 * passed-in `locations` list is shared state: it is the list view's default source and holds the
 * `AddedToCycleCount` and `AlreadyInCycleCount` flags that Save reads. Save creates the count
 * through `RestManager`; on `OfflineException` it builds the count locally, with expected items
 * per location, and stores it with `OfflineManager`.
 */
using Xamarin.Forms;
using Pelviria.Views;
using System.Collections.Generic;
using Pelviria.Elements;
using System.Linq;
using System;
using System.Threading.Tasks;
using Pelviria.Lang;
using ZXing.Mobile;
using Pelviria.Classes;
using ZXing;
using Pelviria.Views.Elements;
using Pelviria.Views.Elements.DataLists.Cells;
using Pelviria.Data;
using Pelviria.Rest;
using ItemMaster = Pelviria.Data.ItemMaster;
using CycleCount = Pelviria.Rest.CycleCount;
using CycleCountLocation = Pelviria.Rest.CycleCountLocation;

namespace Pelviria
{
    public class CreateNewCycleCountPage : ContentPage
    {
        /// <summary>
        /// One combo box serves both search modes; `changeComboData` swaps its rows and placeholder
        /// when the mode changes.
        /// </summary>
        ComboBox<ComboBoxListData> searchComboBox;
        /// <summary>
        /// The rows offered in the current mode; when the search text is cleared, the dropdown
        /// falls back to this full list.
        /// </summary>
        List<ComboBoxListData> comboData;
        /// <summary>
        /// The item masters that item-mode text is matched against, by substring while focused and
        /// by exact value otherwise; reloaded on every mode switch.
        /// </summary>
        List<ItemMaster> comboBoxItemMasterData;
        Image barcode;

        /// <summary>
        /// The list passed to the constructor. Filtered views are new lists built with `FindAll` or
        /// `Find`, so they hold these same objects, and flags set through any view are seen at
        /// save.
        /// </summary>
        List<InvLocation> locations;
        /// <summary>
        /// The logged-in warehouse's locations, used only to fill the location-mode rows; the
        /// location list itself filters `locations`, not this list.
        /// </summary>
        List<InvLocation> comboBoxInventoryData;

        ListView locationListView;

        Label searchByLabel;

        Grid progressButtonGrid, searchGrid;
        StackLayout searchByBtnStack;

        /// <summary>
        /// Localized texts filled by `InitLexicon`; `mItem`, `mLocation`, `mSave` and `mCancel`
        /// also serve as button AutomationIds for click dispatch.
        /// </summary>
        string mLocation, mItem, mSearchBy, mSave, mCancel, mScanOrSearchLocation, mScanOrSearchItems, mFailedToScan, mOk, mPermissionDenied, mCameraOptional,
            mSelectOneValidLocationForCycleCount, mCycleCountHadNoLocationsWithItems;

        /// <summary>
        /// Each button's AutomationId equals its label text, which is how `Button_Clicked` tells
        /// them apart.
        /// </summary>
        EnhancedButton saveButton, cancelButton, searchByItem, searchByLocation;

        /// <summary>
        /// Item mode is the starting mode, matching the item rows built in `createComboBox`;
        /// `Button_Clicked` keeps the two mode flags opposite. `cancelPressed` and `savePressed`
        /// stop repeated taps from closing or saving twice.
        /// </summary>
        bool locationSearchSelected, itemSearchSelected = true, cancelPressed, savePressed;

        /// <summary>
        /// Builds a new command on every read; `createComboBox` reads it once, for the barcode
        /// image's tap recognizer.
        /// </summary>
        public Command Scan
        {
            get
            {
                return new Command(async () =>
                {
                    // Checks the camera permission first and requests it only when not already
                    // granted, so a granted permission never prompts again.
                    var camStatus = await Xamarin.Essentials.Permissions.CheckStatusAsync<Xamarin.Essentials.Permissions.Camera>();

                    if (camStatus != Xamarin.Essentials.PermissionStatus.Granted)
                    {
                        camStatus = await Xamarin.Essentials.Permissions.RequestAsync<Xamarin.Essentials.Permissions.Camera>();
                    }

                    if (camStatus == Xamarin.Essentials.PermissionStatus.Granted)
                    {
                        var scanner = new MobileBarcodeScanner();
                        scanner.AutoFocus();
                        // The scanned text is written into the search field instead of being acted
                        // on here; a null result, such as from a cancelled scan, shows the
                        // failed-to-scan alert.
                        var result = await scanner.Scan();
                        if (result != null)
                        {
                            searchComboBox.SearchBar.Text = result.Text;
                        }
                        else
                        {
                            await (new Pelviria.Views.Elements.ZenAlert("", mFailedToScan, mOk)).DisplayZenAlert();
                        }
                    }
                    else
                    {
                        await(new ZenAlert(mPermissionDenied, mCameraOptional, mOk)).DisplayZenAlert();
                    }
                });
            }
        }

        /**
         * Constructor
         */
        public CreateNewCycleCountPage(List<InvLocation> locations)
        {
            // The order matters: `InitLexicon` must run before the builders because they read the
            // localized strings, and `SetContent` runs last because it places the views the others
            // create.
            this.locations = locations;
            this.SetAppThemeColor(BackgroundColorProperty, ZenColor.PageBackground, ZenColor.PageBackgroundDark);
            InitLexicon();

            createSearchByButtons();
            createProgressButtons();
            createLocationList();
            createComboBox();
            SetContent();
        }//end Constructor

        private void InitLexicon()
        {
            mLocation = Lexicon.GetConcept("LOCATION");
            mItem = Lexicon.GetConcept("ITEMMASTER");
            mSave = App.GetString("Save");
            mCancel = App.GetString("Cancel");
            mSearchBy = App.GetString("SearchBy");
            mScanOrSearchItems = App.GetString("ScanOrSearchItems");
            mScanOrSearchLocation = App.GetString("ScanOrSearchLocation");
            mFailedToScan = App.GetString("FailedToScan");
            mOk = App.GetString("Ok");
            mPermissionDenied = App.GetString("PermissionDenied");
            mCameraOptional = App.GetString("CameraOptional");
            // Both messages are format strings whose placeholders are filled with lower-cased
            // concept names.
            mSelectOneValidLocationForCycleCount = string.Format(App.GetString("SelectOneValidLocationForCycleCount"), Lexicon.GetConcept("LOCATION").ToLower(), Lexicon.GetConcept("CYCLECOUNT").ToLower());
            mCycleCountHadNoLocationsWithItems = string.Format(App.GetString("CycleCountHadNoLocationsWithItems"), Lexicon.GetConcept("CYCLECOUNT").ToLower(),  Lexicon.GetConcept("LOCATION", false).ToLower(),  Lexicon.GetConcept("ITEMMASTER", false).ToLower());
        }

        private void SetContent()
        {
            var content = new StackLayout
            {
                Padding = new Thickness(20),
                Children =
                {
                    searchByBtnStack,
                    searchGrid,
                    locationListView,
                    progressButtonGrid
                }
            };//end stacklayout

            // The assembled layout is assigned as the page content through the main thread
            // dispatcher.
            Device.BeginInvokeOnMainThread(() => { Content = content; });

        } //end setContent

        private void createLocationList()
        {
            locationListView = new ListView();
            locationListView.ItemTemplate = new DataTemplate(typeof(NewCycleCountCell));
            locationListView.ItemsSource = locations;

            // Clears the selection after each tap so no row stays highlighted.
            locationListView.ItemTapped += (sender, e) =>
            { 
                locationListView.SelectedItem = null;
            };
        }

       void changeComboData()
        {
            // Reloads both item masters and warehouse locations on each mode switch, whichever
            // mode is chosen.
            comboBoxItemMasterData = ItemMasterDataAccess.GetItemMasters();
            comboBoxInventoryData = LocationDataAccess.GetLocationsForWarehouse(App.LoggedInUser.whid);
            comboData = new List<ComboBoxListData>();

            if (itemSearchSelected)
            {
                // In item mode the combo box's own dropdown is used for suggestions.
                searchComboBox.OverrideDropDownView = false;
                foreach (ItemMaster i in comboBoxItemMasterData)
                {
                    comboData.Add(new ComboBoxListData()
                    {
                        RowText = i.imastersku,
                        Id = i.imasterid
                    });
                }
                searchComboBox.SearchBar.Placeholder = mScanOrSearchItems;
            }
            else
            {
                // In location mode the dropdown is hidden, because typed text filters the location
                // list instead of offering suggestions. Row Ids here are location ids, not item
                // master ids.
                searchComboBox.OverrideDropDownView = true;
                searchComboBox.DropDown.IsVisible = false;
                foreach (InvLocation i in comboBoxInventoryData)
                {
                    comboData.Add(new ComboBoxListData()
                    {
                        RowText = i.ilname,
                        Id = i.ilid
                    });
                }
                searchComboBox.SearchBar.Placeholder = mScanOrSearchLocation;
            }


            searchComboBox.ListItems = comboData;
            // Clears any text left from the previous mode so it is not read against the new mode's
            // data.
            searchComboBox.SearchBar.Text = string.Empty;
        }

        private void createComboBox()
        {
            // The second column is a fixed 75 units wide for the barcode image, and the first
            // takes the rest for the combo box.
            searchGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(50, GridUnitType.Auto) }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { },
                    new ColumnDefinition { Width = new GridLength(75, GridUnitType.Absolute) }
                },
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0, 0, 0, 0),
            };

            barcode = new Image
            {
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Source = "BarcodeScan.png",
            };
            barcode.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = this.Scan
            });


            // Starts with item rows because item search is the initial mode.
            comboBoxItemMasterData = ItemMasterDataAccess.GetItemMasters();
            comboData = new List<ComboBoxListData>();
            foreach (ItemMaster i in comboBoxItemMasterData)
            {
                comboData.Add(new ComboBoxListData()
                {
                    RowText = i.imastersku,
                    Id = i.imasterid
                });
            }

            // The same text handler is passed for both of the first two callbacks.
            searchComboBox = new ComboBox<ComboBoxListData>(comboData,
                ItemMasterComboBox_TextChanged, ItemMasterComboBox_TextChanged, ItemMasterComboBox_GainedFocus, ItemMasterComboBox_ItemSelected);
            searchComboBox.VerticalOptions = LayoutOptions.CenterAndExpand;
            searchComboBox.HorizontalOptions = LayoutOptions.FillAndExpand;
            searchComboBox.SearchBar.Placeholder = mScanOrSearchItems;

            searchGrid.Children.Add(searchComboBox, 0, 0);
            // The scan image is only placed when the barcode setting equals 1; otherwise the
            // second column stays empty.
            if (App.Settings.enablebarcodeapplication == 1)
            {
                searchGrid.Children.Add(barcode, 1, 0);
            }
        }//end createComboBox

        private void ItemMasterComboBox_TextChanged(object sender, EventArgs e)
        {
            ComboBoxEntry entry = (ComboBoxEntry)sender;

            // The suggestion dropdown shows only while the entry has focus and item mode is
            // active.
            searchComboBox.DropDown.IsVisible = entry.IsFocused && !locationSearchSelected;

            if (string.IsNullOrWhiteSpace(entry.Text))
            {
                searchComboBox.DropDown.ItemsSource = comboData;
                // Caps the dropdown at three rows. For example, 2 rows give a height of `2 *
                // RowHeight`, and 10 rows give `3 * RowHeight`.
                searchComboBox.DropDown.HeightRequest = comboData.Count < 3 ? searchComboBox.DropDown.RowHeight * comboData.Count : searchComboBox.DropDown.RowHeight * 3;

                // Empty text restores the full location list, whatever filter was applied before.
                locationListView.ItemsSource = locations;
            }
            else
            {
                // Barcode values carry a mode prefix: `IM+` is honoured only in item mode and
                // `LOC+` only in location mode, so a prefix from the other mode falls through to
                // plain text search.
                if ((itemSearchSelected && (entry.Text.StartsWith("IM+"))) || (!itemSearchSelected && (entry.Text.StartsWith("LOC+"))))
                {
                    // Strips the prefix. For example, `IM+42` has length 5, so `Substring(3, 2)`
                    // yields `42`, and the text is replaced by item 42's SKU.
                    string barcodeOutput = entry.Text.Substring(itemSearchSelected ? 3 : 4, entry.Text.Length - (itemSearchSelected ? 3 : 4));

                    // Any exception from parsing or looking up the id is ignored, leaving the
                    // prefixed text in the field.
                    try
                    {
                        if (itemSearchSelected)
                        {
                            ItemMaster itemMaster = ItemMasterDataAccess.GetItemMasterById(Convert.ToInt32(barcodeOutput));
                            entry.Text = itemMaster.imastersku;
                        }
                        else
                        {
                            InvLocation invLoc = LocationDataAccess.GetInvLocation(Convert.ToInt32(barcodeOutput));
                            entry.Text = invLoc.ilname;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
                else
                {

                    string textToLower = entry.Text.ToLower();
                    // In location mode, filtering runs even without focus, so text set by a scan
                    // also filters the list. In item mode, an unfocused entry goes to the
                    // exact-match branch instead.
                    if (entry.IsFocused || locationSearchSelected)
                    {
                        if (locationSearchSelected)
                        {
                            // Filters the full list, so a shorter text shows its matches again.
                            // The match is on name or description and ignores case.
                            List<InvLocation> filteredLocations = locations.FindAll(loc => (loc.ilname.ToLower().Contains(textToLower) || loc.ildescription.ToLower().Contains(textToLower)));
                            locationListView.ItemsSource = filteredLocations;
                        }
                        else
                        {
                            List<ComboBoxListData> replacementSuggestions = new List<ComboBoxListData>();

                            // Matches the text as a substring of the SKU, UPC or any of the five
                            // user fields, ignoring case; each row still shows only the SKU.
                            List<ItemMaster> filteredItemMasters = comboBoxItemMasterData.FindAll(im => (im.imastersku.ToLower().Contains(textToLower)
                            || im.imasterupc.ToLower().Contains(textToLower) || im.userfield1.ToLower().Contains(textToLower) || im.userfield2.ToLower().Contains(textToLower)
                            || im.userfield3.ToLower().Contains(textToLower) || im.userfield4.ToLower().Contains(textToLower) || im.userfield5.ToLower().Contains(textToLower)));


                            foreach (ItemMaster i in filteredItemMasters)
                            {
                                replacementSuggestions.Add(new ComboBoxListData()
                                {
                                    RowText = i.imastersku,
                                    Id = i.imasterid
                                });
                            }
                            searchComboBox.DropDown.ItemsSource = replacementSuggestions;

                            // `filteredItemMasters` and `replacementSuggestions` have the same
                            // count, so the same three-row cap applies as for the full list.
                            searchComboBox.DropDown.HeightRequest = filteredItemMasters.Count < 3 ? searchComboBox.DropDown.RowHeight * filteredItemMasters.Count : searchComboBox.DropDown.RowHeight * 3;
                            if (replacementSuggestions.Count > 0)
                            {
                                // Scrolls the refreshed dropdown back to its first suggestion.
                                searchComboBox.DropDown.ScrollTo(replacementSuggestions[0], ScrollToPosition.Start, false);
                            }
                        }
                    }
                    else
                    {
                        // Without focus, only an exact case-insensitive match on the same seven
                        // fields is accepted; the first match found is used.
                        ItemMaster foundCB = comboBoxItemMasterData.Find(im => (im.imastersku.ToLower().Equals(textToLower)
                        || im.imasterupc.ToLower().Equals(textToLower) || im.userfield1.ToLower().Equals(textToLower) || im.userfield2.ToLower().Equals(textToLower)
                            || im.userfield3.ToLower().Equals(textToLower) || im.userfield4.ToLower().Equals(textToLower) || im.userfield5.ToLower().Equals(textToLower)));
                        if (foundCB != null)
                        {
                            // The loop stops at the matched object and builds its location list
                            // once.
                            foreach (ItemMaster i in comboBoxItemMasterData)
                            {
                                if (i == foundCB)
                                {
                                    List<InventoryItemLocation> result = InventoryDataAccess.GetInventoryItemLocations(i.imasterid);
                                    List<InvLocation> foundLocations = new List<InvLocation>();
                                    foreach (InventoryItemLocation loc in result)
                                    {
                                        // Stock rows carry the location id as a string, which is
                                        // parsed before comparing. Only locations in the passed-in
                                        // list are kept, and repeats are dropped: an item with two
                                        // rows in location 7 adds location 7 once.
                                        InvLocation locFound = locations.Find(l => l.ilid == int.Parse(loc.LocationId));
                                        if (locFound != null && foundLocations.Find(l => l.ilid == locFound.ilid) == null)
                                        {
                                            foundLocations.Add(locFound);
                                        }
                                    }
                                    locationListView.ItemsSource = foundLocations;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            // With no exact match, the location list keeps whatever it showed
                            // before.
                            return;
                        }
                    }
                }
            }
        }

        private void ItemMasterComboBox_GainedFocus(object sender, EventArgs e)
        {
            // Clears the previous dropdown pick whenever the entry regains focus.
            if (searchComboBox.DropDown.SelectedItem != null)
            {
                searchComboBox.DropDown.SelectedItem = null;
            }

            ComboBoxEntry entry = (ComboBoxEntry)sender;

            // When the entry is blank, focus is moved off the combo box and dropdown and back onto
            // the search bar, on the main thread.
            if (string.IsNullOrEmpty(entry.Text) || string.IsNullOrWhiteSpace(entry.Text))
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    searchComboBox.Unfocus();
                    searchComboBox.DropDown.Unfocus();
                    searchComboBox.SearchBar.Focus();
                });
            }
        }

        private void ItemMasterComboBox_ItemSelected(object sender, EventArgs e)
        {

            try
            {
                // Reads the selected row's Id as an item master id, looks up that item, then loads
                // its stock rows. Any failure, such as no selected row, is swallowed and leaves
                // the list unchanged.
                List<InventoryItemLocation> invItemLocations = InventoryDataAccess.GetInventoryItemLocations(ItemMasterDataAccess.GetItemMasterById(((ComboBoxListData)searchComboBox.DropDown.SelectedItem).Id).imasterid);
                List<InvLocation> foundLocations = new List<InvLocation>();
                foreach (InventoryItemLocation loc in invItemLocations)
                {
                    // Keeps only known locations and drops repeats, in the same way as the
                    // exact-match path in the text handler.
                    InvLocation locFound = locations.Find(l => l.ilid == int.Parse(loc.LocationId));
                    if (locFound != null && foundLocations.Find(l => l.ilid == locFound.ilid) == null)
                    {
                        foundLocations.Add(locFound);
                    }
                }
                locationListView.ItemsSource = foundLocations;

                Device.BeginInvokeOnMainThread(() =>
                {
                    // Drops focus after a pick, once the location list has been updated.
                    searchComboBox.Unfocus();
                });
            }
            catch (Exception ex)
            {

            }
        }

        private void createSearchByButtons()
        {
            // The item button starts in the highlighted save colour and the location button in the
            // cancel colour, matching the initial item mode.
            searchByItem = new EnhancedButton()
            {
                AutomationId = mItem,
                Text = mItem,
                BackgroundColor = ZenColor.SaveButtonBackground,
                TextColor = ZenColor.ButtonText,
            };
            searchByItem.Clicked += Button_Clicked;

            searchByLocation = new EnhancedButton()
            {
                AutomationId = mLocation,
                Text = mLocation,
                BackgroundColor = ZenColor.CancelButtonBackground,
                TextColor = ZenColor.ButtonText,
            };
            searchByLocation.Clicked += Button_Clicked;

            Grid gr = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(50, GridUnitType.Absolute) }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { },
                    new ColumnDefinition { }
                },
                Children =
                {
                    { searchByItem, 0, 0 }, { searchByLocation, 1, 0 }
                }
            };

            searchByLabel = new Label()
            {
                Text = mSearchBy,
                FontAttributes = FontAttributes.Bold,
                FontSize = 24,
            };
            // The label follows the app's light or dark theme for both background and text.
            searchByLabel.SetAppThemeColor(VisualElement.BackgroundColorProperty, ZenColor.PageBackground, ZenColor.PageBackgroundDark);
            searchByLabel.SetAppThemeColor(Label.TextColorProperty, ZenColor.LabelText, ZenColor.LabelTextDark);

            searchByBtnStack = new StackLayout()
            {
                Children =
                {
                    searchByLabel,
                    gr
                }
            };

        }//end createSearchByButtons

        private void createProgressButtons()
        {

            saveButton = new EnhancedButton()
            {
                AutomationId = mSave,
                Text = mSave,
                BackgroundColor = ZenColor.SaveButtonBackground,
                TextColor = ZenColor.ButtonText,
            };
            saveButton.Clicked += Button_Clicked;

            cancelButton = new EnhancedButton()
            {
                AutomationId = mCancel,
                Text = mCancel,
                BackgroundColor = ZenColor.CancelButtonBackground,
                TextColor = ZenColor.ButtonText,
            };
            cancelButton.Clicked += Button_Clicked;

            // layout creation
            progressButtonGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(50, GridUnitType.Absolute) }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { },
                    new ColumnDefinition { }
                }
            };

            // Cancel sits on the left and Save on the right.
            progressButtonGrid.Children.Add(cancelButton, 0, 0);
            progressButtonGrid.Children.Add(saveButton, 1, 0);
        }

        // Button
        private async void Button_Clicked(object sender, EventArgs e)
        {
            // Branches are tested in order: item, location, save. Any other button is handled as
            // cancel.
            EnhancedButton button = (EnhancedButton)sender;

            if (button.AutomationId == mItem)
            {
                if (!itemSearchSelected)
                {
                    // The flags are set before `changeComboData` because it reads
                    // `itemSearchSelected` to choose which rows to build; tapping the mode already
                    // active does nothing.
                    itemSearchSelected = true;
                    locationSearchSelected = false;
                    changeComboData();
                    // Moves the chosen button to the highlight colour and the other to the cancel
                    // colour, with durations of 400 and 250.
                    await Task.WhenAll(
                        ZenAnimation.ChangeButtonBackgroundColorTo(button, ZenColor.SaveButtonBackground, 400, Easing.SinIn),
                        ZenAnimation.ChangeButtonBackgroundColorTo(searchByLocation, ZenColor.CancelButtonBackground, 250)
                    );
                }
            }
            else if (button.AutomationId == mLocation)
            {
                if (!locationSearchSelected)
                {
                    locationSearchSelected = true;
                    itemSearchSelected = false;
                    changeComboData();
                    await Task.WhenAll(
                        ZenAnimation.ChangeButtonBackgroundColorTo(button, ZenColor.SaveButtonBackground, 400, Easing.SinIn),
                        ZenAnimation.ChangeButtonBackgroundColorTo(searchByItem, ZenColor.CancelButtonBackground, 250)
                    );
                }
            } // end else if invSearch
            else if (button.AutomationId == mSave)
            {
                // `savePressed` stays true after a successful save, since the page closes, and is
                // reset on every path that shows an alert so the user can retry.
                if (!savePressed)
                {
                    savePressed = true;
                    List<int> newCountLocIds = new List<int>();
                    List<int> failedLocIds = new List<int>();
                    // Sorts each location into one of three cases. Added and not already counted
                    // goes to the new list. Already in a count goes to the failed list, whether or
                    // not it was added. Anything else is skipped. For example, A (added), B
                    // (already counted) and C (neither) give new = [A] and failed = [B].
                    foreach (InvLocation l in locations)
                    {
                        if (!l.AlreadyInCycleCount && l.AddedToCycleCount)
                        {
                            newCountLocIds.Add(l.ilid);
                        }
                        else if (l.AlreadyInCycleCount)
                        {
                            failedLocIds.Add(l.ilid);
                        }
                    }
                    // With no new locations, nothing is sent and the select-a-location alert is
                    // shown.
                    if (newCountLocIds.Count > 0)
                    {
                        try
                        {
                            // The count is created unclaimed, as the offline one below; the returned object is
                            // not used and the page only closes.
                            CycleCount serverResult = await RestManager.CreateCycleCount(newCountLocIds, 0);
                            // Closes the modal on the main thread once the server call returns.
                            Device.BeginInvokeOnMainThread(async () => await Navigation.PopModalAsync());
                        }
                        catch (OfflineException offline)
                        {
                            // Offline, the count is assembled locally with id 0 and `MadeOffline`
                            // set. The same id 0 is copied into each location below.
                            CycleCount cycleCount = new CycleCount();
                            cycleCount.CycleCountId = 0;
                            cycleCount.Company = new CompanyMini {
                                CompanyId = App.Settings.lastcompanyid
                            };
                            cycleCount.Warehouse = new WarehouseMini
                            {
                                WarehouseId = App.LoggedInUser.whid,
                                WarehouseName = WarehouseDataAccess.GetWarehouse(App.LoggedInUser.whid).whname
                            };
                            cycleCount.User = new UserMini
                            {
                                UserId = App.LoggedInUser.userid,
                                UserName = App.LoggedInUser.userloginname
                            };

                            cycleCount.Claimed = false;
                            cycleCount.DateStarted = DateTime.Now;
                            cycleCount.InProgress = true;
                            cycleCount.Completed = false;
                            cycleCount.Approved = false;
                            cycleCount.CompletedLocationCount = 0;
                            cycleCount.MadeOffline = true;

                            List<CycleCountLocation> newCycleCountLocations = new List<CycleCountLocation>();

                            // Loads location rows for the new ids, then removes any whose id is in
                            // the failed list. An id that is not found gives null, and removing
                            // null leaves the list unchanged.
                            List<InvLocation> foundLocations = LocationDataAccess.GetTreeListForIdList(newCountLocIds);
                            foreach (int existingCCLocId in failedLocIds)
                            {
                                InvLocation cc = foundLocations.Find(i => i.ilid == existingCCLocId);
                                foundLocations.Remove(cc);
                            }

                            foreach (InvLocation location in foundLocations)
                            {
                                // Loads stock rows with argument 0 and keeps those whose string
                                // location id converts to this location's id. This load is
                                // repeated for every location.
                                List<InventoryStockAdjustItem> locationItems = InventoryDataAccess.GetSplitLocationInvItems(0).FindAll(items => (Convert.ToInt32(items.LocationId) == location.ilid));
                               
                                List<Rest.ItemMaster> cycleCountItems = new List<Rest.ItemMaster>();
                                foreach (InventoryStockAdjustItem iter in locationItems)
                                {
                                    ItemMaster im = ItemMasterDataAccess.GetItemMasterById(iter.IMasterId);
                                    // Each stock row becomes an expected line with found, damaged
                                    // and anomaly counts starting at zero; SKU, description and
                                    // unit of measure come from the local item master.
                                    Rest.ItemMaster itemMaster = new Rest.ItemMaster()
                                    {
                                        IMasterId = iter.IMasterId,
                                        SKU = im.imastersku,
                                        Description = im.imasterdesc,
                                        UOM = im.imasteruom,
                                        LotNumber = iter.LotNumber,
                                        Serial = iter.SerialNo,
                                        Expected = iter.Expected,
                                        Found = 0,
                                        Damaged = 0,
                                        Anomaly = 0
                                    };

                                    // `DateTime.MinValue` marks a row with no expiry date, so the
                                    // expiration date is left unset.
                                    if (iter.ExpiryDate != DateTime.MinValue)
                                    {
                                        itemMaster.ExpirationDate = iter.ExpiryDate;
                                    }

                                    cycleCountItems.Add(itemMaster);
                                }

                                // A location with no stock rows is left out of the count entirely.
                                if (cycleCountItems.Count > 0)
                                {
                                    CycleCountLocation newCycleCountLocation = new CycleCountLocation()
                                    {
                                        CycleCountId = cycleCount.CycleCountId,
                                        CycleCountLocationId = 0,
                                        Completed = false,
                                        Items = cycleCountItems,
                                        Location = new LocationMini
                                        {
                                            Id = location.ilid,
                                            Name = location.ilname
                                        }
                                    };

                                    newCycleCountLocations.Add(newCycleCountLocation);
                                }
                            }
                            // The count is saved and the page closed only if at least one location
                            // has items; otherwise the user is told and may try again.
                            if (newCycleCountLocations.Count > 0)
                            {
                                cycleCount.CycleCountLocations = newCycleCountLocations;
                                cycleCount.LocationCount = newCycleCountLocations.Count;

                                OfflineManager.SaveCycleCountOffline(cycleCount);
                                Device.BeginInvokeOnMainThread(async () => await Navigation.PopModalAsync());
                            }
                            else
                            {
                                await DisplayAlert("", mCycleCountHadNoLocationsWithItems, mOk);
                                savePressed = false;
                            }
                        }
                        catch (Exception ex)
                        {
                            // Any other exception from the server call shows the select-a-location
                            // alert and re-enables Save.
                            await DisplayAlert("", mSelectOneValidLocationForCycleCount, mOk);
                            savePressed = false;
                        }
                    }
                    else
                    {
                        await DisplayAlert("", mSelectOneValidLocationForCycleCount, mOk);
                        savePressed = false;
                    }
                    failedLocIds = null;
                    newCountLocIds = null;
                }
            }
            else
            {
                // The guard lets only the first cancel tap close the page.
                if (!cancelPressed)
                {
                    cancelPressed = true;
                    Device.BeginInvokeOnMainThread(async () => await Navigation.PopModalAsync());
                }
            } // end else
        }


    } // end class CreateNewCycleCountPage
} // end namespace
