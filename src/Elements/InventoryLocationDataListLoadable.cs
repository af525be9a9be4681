/*
 * Lists the stock locations of one item master as a two-column table showing location and
 * quantity. The constructor starts a location request and builds the header. LoadDataListAsync
 * requests the locations again, falls back to the offline copy when the service is offline, and
 * numbers each row. It then swaps the table's ItemsSource on the main thread. Each row is an
 * InventoryLocationItemDataListCell bound to Location and Quantity.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Xamarin.Forms;

using Pelviria.Rest;
using Pelviria.Lang;

namespace Pelviria.Elements
{
    public class InventoryLocationDataListLoadable : DataListLoadable<InventoryItemLocation>
	{
        public System.Collections.Generic.List<InventoryItemLocation> _InventoryItems;

		bool _Modified;
        int IMasterId;

		/// <summary>
		/// Initializes a new instance of the <see cref="Pelviria.Elements.InventoryLocationDataListLoadable"/> class.
		/// Lists the locations of an item.
		/// </summary>
		/// <param name="imasterid">Item master id.</param>
		public InventoryLocationDataListLoadable (int imasterid) : base(ListViewCachingStrategy.RetainElement)
		{
            IMasterId = imasterid;
            // LoadDataListAsync starts a fresh request rather than awaiting this one.
            _AsyncAction = RestManager.GetItemLocationsAsync(imasterid);

            this.SetAppThemeColor(BackgroundColorProperty, ZenColor.ListCellBackgroundEven, ZenColor.ListCellBackgroundEvenDark);

            //Set Up Header.
            _Header.ColumnDefinitions = new ColumnDefinitionCollection
            {
                new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) },
                new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
            };

            DataListCellLabel ColOne = new DataListCellLabel();
            ColOne.SetAppThemeColor(Label.TextColorProperty, ZenColor.ListHeaderText, ZenColor.ListHeaderTextDark);
            ColOne.SetAppThemeColor(BackgroundColorProperty, ZenColor.ListHeaderBackground, ZenColor.ListHeaderBackgroundDark);

            DataListCellLabel ColTwo = new DataListCellLabel();
            ColTwo.SetAppThemeColor(Label.TextColorProperty, ZenColor.ListHeaderText, ZenColor.ListHeaderTextDark);
            ColTwo.SetAppThemeColor(BackgroundColorProperty, ZenColor.ListHeaderBackground, ZenColor.ListHeaderBackgroundDark);

            ColOne.Text = App.GetString("Location");
            ColTwo.Text = String.Format(Lexicon.GetField("ITEMMASTER", "IMFQTY"));

            ContentView innerCV = new ContentView();
            innerCV.SetAppThemeColor(BackgroundColorProperty, ZenColor.ListHeaderBackground, ZenColor.PageBackgroundDark);
            innerCV.Content = ColOne;
            // The 10-unit left padding matches the padding on each row's location label, so the
            // header text lines up with the row text.
            innerCV.Padding = new Thickness(10, 0, 0, 0);

            // The arguments are the view, its column and its row, so both header cells sit in row
            // 0.
            _Header.Children.Add(innerCV, 0, 0);
            _Header.Children.Add(ColTwo, 1, 0);

            _Table.ItemTemplate = new DataTemplate(typeof(InventoryLocationItemDataListCell));

            _Table.SetAppThemeColor(BackgroundColorProperty, ZenColor.PageBackground, ZenColor.ListCellBackgroundEvenDark);
            this.SetAppThemeColor(BackgroundColorProperty, ZenColor.PageBackground, ZenColor.PageBackgroundDark);
        }


        /// <summary>
		/// Loads the locations of the item into the list.
		/// </summary>
		/// <returns>The data list async.</returns>
		public override async Task LoadDataListAsync()
        {
            // The refresh indicator and an empty list are queued on the main thread before the
            // fetch starts. The list is filled at the second dispatch, and the refresh ends at the
            // last one.
            Device.BeginInvokeOnMainThread(() =>
            {
                _Table.BeginRefresh();

                _Table.ItemsSource = null;

                _Table.ItemsSource = new List<InventoryItemLocation>();
            });
            try
            {
                if(_InventoryItems != null)
                {
                    // The previous list is emptied in place before the reference is replaced.
                    _InventoryItems.Clear();
                }
                // Each load builds a new request task, so calling this again fetches current data.
                _AsyncAction = RestManager.GetItemLocationsAsync(IMasterId);
                try
                { 
                    _InventoryItems = await _AsyncAction;
                }
                catch (OfflineException)
                {
                    _InventoryItems = OfflineManager.GetInvetoryItemLocations(IMasterId);
                }
                catch (Exception exc)
                {
                    App.ReportException(exc);
                }

                // ColorIndex records each row's position. For example, three locations get 0, 1
                // and 2, and the cells use parity to tell odd rows from even ones.
                for (int i = 0; i < _InventoryItems.Count; i++) _InventoryItems[i].ColorIndex = i;

                Device.BeginInvokeOnMainThread(() =>
                {
                    _Table.ItemsSource = _InventoryItems;
                });
            }
            catch (Exception exc)
            {
                App.ReportException(exc);
            }

            // This dispatch is outside the try, so the refresh indicator is ended even when
            // loading fails.
            Device.BeginInvokeOnMainThread(() =>
            {
                _Table.EndRefresh();
            });
        }
    }

    /// <summary>
    /// A row for one location: the location label is wrapped in a padded ContentView in the wider
    /// column, and the quantity sits in the narrower column.
    /// </summary>
    public class InventoryLocationItemDataListCell : ViewCell
    {
        public DataListCellLabel colOne;
        public DataListCellLabel colTwo;
        public ContentView cv;

        public InventoryLocationItemDataListCell()
        {
            DataListCellGrid grid = new DataListCellGrid();
            grid.ColumnDefinitions = new ColumnDefinitionCollection
            {
                new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) },
                new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
            };

            colOne = new DataListCellLabel();
            colTwo = new DataListCellLabel();

            cv = new ContentView();
            cv.Content = colOne;
            cv.Padding = new Thickness(10, 0, -2, 0);

            // With zero spacing, the two cells fill the row with no gap between them.
            grid.ColumnSpacing = 0;
            grid.RowSpacing = 0;

            colOne.SetBinding(Label.TextProperty, "Location");
            colTwo.SetBinding(Label.TextProperty, "Quantity");

            colOne.SetBinding(ClassIdProperty, "Location");
            colTwo.SetBinding(ClassIdProperty, "Location");

            grid.Children.Add(cv, 0, 0);
            grid.Children.Add(colTwo, 1, 0);

            View = grid;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // A null BindingContext casts to null without an error, which is why both uses below
            // check ii for null.
            InventoryItemLocation ii = (InventoryItemLocation)BindingContext;

            Device.BeginInvokeOnMainThread(() =>
            {
                // An odd ColorIndex selects the odd background and anything else selects the even
                // one. For example, index 3 gives 3 % 2 == 1, so it takes the odd color. A null
                // context falls to even.
                Color LIST_BACKGROUND_COLOR = (ii != null && ii.ColorIndex % 2 == 1) ? ZenColor.ListCellBackgroundOdd : ZenColor.ListCellBackgroundEven;


                if (App.Settings.enabledarkmode == 1)
                {
                    LIST_BACKGROUND_COLOR = (ii != null && ii.ColorIndex % 2 == 1) ? ZenColor.ListCellBackgroundEvenDark : ZenColor.ListCellBackgroundEvenDark;
                }


                // The text colors are set again on each appearance: black in the light theme and
                // the dark header text color in the dark theme.
                colOne.SetAppThemeColor(Label.TextColorProperty, Color.Black, ZenColor.ListHeaderTextDark);
                colTwo.SetAppThemeColor(Label.TextColorProperty, Color.Black, ZenColor.ListHeaderTextDark);
            });                
        }
    }
}
