/*
 * A location picker control that pairs a text entry with a list of the logged-in user's warehouse
 * locations. The constructor builds everything once: it loads the locations, wraps each one as
 * list data and wires the entry's focus and text events. Typing filters the list by a
 * case-insensitive substring match. When the entry loses focus, its text is resolved either as an
 * exact location name or, if it starts with "LOC+", as a scanned location id. A match selects and
 * highlights the row, clears the entry and shows the choice in the placeholder. A miss sounds an
 * alert, vibrates and shows a dialog on Page.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Plugin.SimpleAudioPlayer;
using Xamarin.Essentials;
using Pelviria.Data;
using System.Threading.Tasks;
using Pelviria.Elements;
using Pelviria.Views.Elements.DataLists.Cells;

namespace Pelviria.Views
{
    class ComboBox : ContentView
    {
        string mScanOrSearchLocation;
        string mLocationNotFound;
        string mOk;

        /// <summary>
        /// This is the full unfiltered list; it is restored as the list source whenever the entry
        /// is blank.
        /// </summary>
        List<LocationListData> locationNames;

        public List<LocationListData> Locations {
            get => locationNames;
        }

        ListView pickerView;

        public ListView LocationPicker {
            get => pickerView;
        }

        ComboBoxEntry searchView;
        /** Input for typing or scanning a location. */
        public ComboBoxEntry LocationSearchBar {
            get => searchView;
        }

        StackLayout comboBox;

        List<InvLocation> locations;

        /// <summary>
        /// The not-found dialog is shown through this page, so it must be assigned before any
        /// lookup can fail.
        /// </summary>
        ContentPage page;

        public ContentPage Page {
            get => page;
            set => page = value;
        }

        public ComboBox(bool ListAboveSearch = false) {
            Content = CreateComboBox(ListAboveSearch);
        }

        /// <summary>
        /// This must run before the entry is built, because the placeholder is set from
        /// mScanOrSearchLocation.
        /// </summary>
        void InitLexicon() {
            mLocationNotFound = App.GetString("LocationNotFound");
            mScanOrSearchLocation = App.GetString("ScanOrSearchLocation");
            mOk = App.GetString("Ok");
        }
            

        StackLayout CreateComboBox(bool ListAboveSearch = false) {
            InitLexicon();
            searchView = new ComboBoxEntry();
            searchView.HorizontalTextAlignment = TextAlignment.Center;
            searchView.Placeholder = mScanOrSearchLocation;

            pickerView = new ListView() {
                IsVisible = false
            };
            // These handlers tie list visibility to entry focus; SearchView_TextChanged sets the
            // same flag again from IsFocused.
            searchView.Focused += (object sender, FocusEventArgs e) => pickerView.IsVisible = true;
            searchView.Unfocused += (object sender, FocusEventArgs e) => pickerView.IsVisible = false;

            // Locations are loaded only once, here, so App.LoggedInUser must already be set when
            // the control is constructed.
            locations = LocationDataAccess.GetLocationsForWarehouse(App.LoggedInUser.whid);
            locationNames = new List<LocationListData>();

            foreach (var s in locations) {
                locationNames.Add(new LocationListData {
                    LocationName = s.ilname,
                    LocationID = s.ilid,
                    TextColor = Color.Black,
                    BackgroundColor = BackgroundColor
                });
            }

            pickerView.ItemsSource = locationNames;
            var dt = new DataTemplate(typeof(ComboBoxListCell));
            pickerView.ItemTemplate = dt;
            pickerView.RowHeight = 40;
            // The list is capped at three rows: 2 locations give 80, 5 give 120, and 0 gives 0,
            // which leaves the list with no height.
            pickerView.HeightRequest = locationNames.Count < 3 ? pickerView.RowHeight * locationNames.Count : pickerView.RowHeight * 3;
            pickerView.SeparatorColor = Color.Black;
            searchView.TextChanged += SearchView_TextChanged;
            // Reusing the text handler on Unfocused makes the final text get resolved when editing
            // ends, not on each keystroke.
            searchView.Unfocused += SearchView_TextChanged;
            searchView.Focused += SearchView_GainedFocus;
            pickerView.ItemSelected += PickerView_ItemSelected;

            comboBox = new StackLayout() {
                Orientation = StackOrientation.Vertical,
            };
            if (ListAboveSearch) {
                comboBox.Children.Add(pickerView);
                comboBox.Children.Add(searchView);
            } else {
                comboBox.Children.Add(searchView);
                comboBox.Children.Add(pickerView);
            }
            return comboBox;
        }

        /// <summary>
        /// The placeholder stays default-colored only while it shows the not-found text; otherwise
        /// it is gray.
        /// </summary>
        void PickerView_ItemSelected(object sender, SelectedItemChangedEventArgs e) {
            if (searchView.Placeholder != mLocationNotFound)
                searchView.PlaceholderColor = ZenColor.ZenCharcoalGray;
            else
                searchView.PlaceholderColor = Color.Default;
        }

        /// <summary>
        /// This is fire-and-forget (async void): the sound plays for about 150 ms and is then
        /// stopped. Clearing the entry afterwards fires TextChanged again through the blank branch.
        /// </summary>
        async void ShowLocationNotFoundAlert() {
            var player = CrossSimpleAudioPlayer.Current;
            player.Load("AlertSound.wav");
            _ = Task.Run(() => player.Play());
            await Task.Delay(150);
            player.Stop();

            try {
                // Vibration errors are swallowed so that the dialog still appears on devices that
                // cannot vibrate.
                Vibration.Vibrate();
            } catch (Exception) {
                // do nothing
            }

            await Page.DisplayAlert("", mLocationNotFound, mOk);
            searchView.Text = string.Empty;
        }

        void SearchView_GainedFocus(object sender, EventArgs e) {
            if (pickerView.SelectedItem != null) {
                pickerView.ScrollTo(pickerView.SelectedItem, ScrollToPosition.MakeVisible, true);
            }

            // An empty or whitespace entry is refocused on the main thread, and the prompt
            // placeholder is restored.
            var bar = (ComboBoxEntry)sender;
            if (string.IsNullOrEmpty(bar.Text) || string.IsNullOrWhiteSpace(bar.Text)) {
                Device.BeginInvokeOnMainThread(async () => {
                    comboBox.Unfocus();
                    LocationPicker.Unfocus();
                    LocationSearchBar.Focus();
                });
                bar.Placeholder = mScanOrSearchLocation;
            }
        }

        void SearchView_TextChanged(object sender, EventArgs e) {
            ComboBoxEntry bar = (ComboBoxEntry)sender;

            pickerView.IsVisible = bar.IsFocused ? true : false;

            // A blank entry brings back the full list and shows the current selection, if any, in
            // the placeholder.
            if (string.IsNullOrWhiteSpace(bar.Text)) {
                pickerView.ItemsSource = locationNames;
                pickerView.HeightRequest = locationNames.Count < 3 ? pickerView.RowHeight * locationNames.Count : pickerView.RowHeight * 3;
                var selection = (LocationListData)LocationPicker.SelectedItem;
                if (selection != null) {
                    bar.Placeholder = "Location: " + selection.LocationName;
                }
            }
            else if (bar.Text.StartsWith("LOC+")) {
                // This strips the prefix, so "LOC+42" yields "42".
                string locString = bar.Text.Substring(4, bar.Text.Length - 4);
                // While focused the code may still be arriving, so the id is looked up only once
                // the entry loses focus and this handler runs again from Unfocused.
                if (bar.IsFocused)
                    return;
                // A non-numeric id or a failed lookup both land in the catch. On success, writing
                // the name fires this handler again while unfocused, and the exact-name branch
                // then selects the row.
                try {
                    InvLocation tempLoc = LocationDataAccess.GetInvLocation(Convert.ToInt32(locString));
                    bar.Text = tempLoc.ilname;
                } catch (Exception) {
                    if(!bar.IsFocused)
                        ShowLocationNotFoundAlert();
                }
            }
            else if (!bar.IsFocused) {
                // The match is case-insensitive and exact: "a-01" finds "A-01". Only the first
                // match is used.
                var found = locationNames.Find(loc => loc.LocationName.ToLower().Equals(bar.Text.ToLower()));
                if (found != null) {
                    // Every row is recolored, so only the matched row stays highlighted.
                    foreach (LocationListData loc in locationNames) {
                        if (loc == found) {
                            // This updates the combo box barcode data.
                            pickerView.SelectedItem = loc;
                            loc.BackgroundColor = ZenColor.SaveButtonBackground;
                            // This resets search entry.
                            bar.Text = string.Empty;
                            bar.Placeholder = "Location: " + loc.LocationName;
                        }
                        else {
                            loc.BackgroundColor = BackgroundColor;
                        }
                    }
                }
                else {
                    ShowLocationNotFoundAlert();
                }
            }
            else {
                List<LocationListData> tempFound;
                // These texts are partial beginnings of the scan prefix. If no name contains them
                // the list is hidden, and the earlier source is kept.
                if (bar.Text == "L" || bar.Text == "LO" || bar.Text == "LOC") {
                    tempFound = locationNames.FindAll(loc => loc.LocationName.ToLower().Contains(bar.Text.ToLower()));
                    if (tempFound.Count == 0) {
                        pickerView.IsVisible = false;
                    } else {
                        pickerView.ItemsSource = tempFound;
                    }
                }
                else {
                    tempFound = locationNames.FindAll(loc => loc.LocationName.ToLower().Contains(bar.Text.ToLower()));
                    pickerView.ItemsSource = tempFound;
                }
                // The height follows the filtered count, with the same three-row cap as above.
                pickerView.HeightRequest = tempFound.Count < 3 ? pickerView.RowHeight * tempFound.Count : pickerView.RowHeight * 3;
            }
        }
    }
}
