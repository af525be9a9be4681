/*
 * Builds a horizontal row that holds a search bar and, unless disabled, a list of items, and
 * attaches caller-supplied handlers for text, focus and selection. The list starts hidden.
 * Focusing the search bar shows it and losing focus hides it, unless OverrideDropDownView is set,
 * which leaves visibility unchanged on both events. ListItems can swap the data source later, but
 * the list height is fixed from the item count at construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Xamarin.Forms;
using Xamarin.Essentials;
using Pelviria.Elements;
using Pelviria.Views.Elements.DataLists.Cells;

namespace Pelviria.Views
{
    public class ComboBox<T> : ContentView
    {
        //Variables
        ContentPage page;
        ListView pickerView;
        ComboBoxEntry searchView;
        /// <summary>
        /// Backs ListItems and the list's ItemsSource; CreateComboBox reads its Count, so it has to
        /// be non-null by then.
        /// </summary>
        List<T> list;
        StackLayout comboBox;
        string mScanOrSearchLocation, mLocationNotFound, mOk;
        bool disabledDropDown, overrideView;

        //Public methods
        public List<T> ListItems
        {
            // When no list is set, creates and keeps an empty one, so callers get a list instead
            // of null.
            get
            {
                if (list == null)
                {
                    list = new List<T>();
                    return list;
                }
                else
                {
                    return list;
                }
            }
            // Rebinds the list view to the new list; HeightRequest, computed from the count in
            // CreateComboBox, is not recalculated.
            set
            {
                list = value;
                pickerView.ItemsSource = list;
            }
        }
        public bool OverrideDropDownView
        {
            set
            {
                overrideView = value;
            }
        }
        public ListView DropDown
        {
            get
            {
                return pickerView;
            }
        }
        public ComboBoxEntry SearchBar
        {
            get
            {
                return searchView;
            }
        }
        public ContentPage Page
        {
            get
            {
                return page;
            }
            set
            {
                page = value;
            }
        }
        
        /// <summary>
        /// disabledDropDown and list are assigned first because CreateComboBox uses both to choose
        /// the layout and size the list. Theme colours come after it because SearchBar and DropDown
        /// return the controls it creates. Drop-down colours are set only when the list is in the
        /// layout.
        /// </summary>
        public ComboBox(List<T> comboList, EventHandler<TextChangedEventArgs> textChanged, EventHandler<FocusEventArgs> searchLostFocus, EventHandler<FocusEventArgs> searchGainedFocus, EventHandler<SelectedItemChangedEventArgs> itemSelected, bool listAboveSearch = false, bool disabledDropDown = false)
        {
            this.disabledDropDown = disabledDropDown;
            list = comboList;

            Content = CreateComboBox(listAboveSearch, textChanged, searchLostFocus, searchGainedFocus, itemSelected);
            SearchBar.SetAppThemeColor(Xamarin.Forms.SearchBar.TextColorProperty, Color.Black, Color.White);
            SearchBar.SetAppThemeColor(VisualElement.BackgroundColorProperty, ZenColor.EntryBackground, ZenColor.EntryBackgroundDark);
            if (!this.disabledDropDown)
            {
                DropDown.SetAppThemeColor(VisualElement.BackgroundColorProperty, ZenColor.EntryBackground, ZenColor.EntryBackgroundDark);
            }
        }
        void InitLexicon()
        {
            mLocationNotFound = App.GetString("LocationNotFound");
            mScanOrSearchLocation = App.GetString("ScanOrSearchLocation");
            mOk = App.GetString("Ok");
        }
        StackLayout CreateComboBox(bool listAboveSearch, EventHandler<TextChangedEventArgs> textChanged, EventHandler<FocusEventArgs> searchLostFocus, EventHandler<FocusEventArgs> searchGainedFocus, EventHandler<SelectedItemChangedEventArgs> itemSelected)
        {
            // Must run before the search bar is created, since its Placeholder reads
            // mScanOrSearchLocation.
            InitLexicon();
            searchView = new ComboBoxEntry
            {
                HorizontalTextAlignment = TextAlignment.Center,
                Placeholder = mScanOrSearchLocation,
            };
            pickerView = new ListView
            {
                IsVisible = false,
            };
            // Without override, IsVisible becomes true on focus (false || anything) and false on
            // unfocus (false && anything). With override, both expressions return the current
            // IsVisible, so the list stays as it was.
            searchView.Focused += (sender, e) =>
            {
                pickerView.IsVisible = !overrideView || pickerView.IsVisible;
            };
            searchView.Unfocused += (sender, e) =>
            {
                pickerView.IsVisible = overrideView && pickerView.IsVisible;
            };
            pickerView.ItemsSource = list;
            DataTemplate itemTemplate = new DataTemplate(typeof(ComboBoxListCell));
            pickerView.ItemTemplate = itemTemplate;
            pickerView.RowHeight = 40;
            // Shows at most three rows: 2 items give 40 × 2 = 80, and 5 items give 40 × 3 = 120.
            pickerView.HeightRequest = list.Count < 3 ? pickerView.RowHeight * list.Count : pickerView.RowHeight * 3;
            pickerView.SeparatorColor = Color.Black;
            // The caller's handlers are added after the visibility handlers above, so on focus
            // events the list is shown or hidden before they run.
            pickerView.ItemSelected += itemSelected;
            searchView.TextChanged += textChanged;
            searchView.Unfocused += searchLostFocus;
            searchView.Focused += searchGainedFocus;
            comboBox = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
            };
            // With listAboveSearch the list comes first, left of the search bar in this horizontal
            // row. With disabledDropDown only the search bar is added, though the list view is
            // still built and its handlers attached.
            if (listAboveSearch)
            {
                if (!disabledDropDown)
                {
                    comboBox = new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Children =
                        {
                            pickerView,
                            searchView,
                        }
                    };
                }
                else
                {
                    comboBox = new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Children =
                        {
                            searchView,
                        }
                    };
                }
            }
            else
            {
                if (!disabledDropDown)
                {
                    comboBox = new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Children =
                        {
                            searchView,
                            pickerView,
                        }
                    };
                }
                else
                {
                    comboBox = new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Children =
                        {
                            searchView,
                        }
                    };
                }
                
            }


            return comboBox;
        }
    }
}
