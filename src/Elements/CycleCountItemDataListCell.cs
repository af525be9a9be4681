/*
 * Renders one cycle count as a row with its ID, formatted start date and comma-separated location
 * names, and fetches those locations itself each time the row appears. The constructor builds the
 * three-column grid and subscribes to orientation messages that show or hide the date column.
 * OnAppearing colors the row by ColorIndex parity, starts the REST request into _AsyncAction, then
 * runs LoadItemDataListAsync in the background. That method awaits the request and falls back to
 * offline data when an OfflineException is thrown.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Xamarin.Forms;

using Pelviria.Data;
using Pelviria.Rest;
using CycleCountLocation = Pelviria.Rest.CycleCountLocation;
using CycleCount = Pelviria.Rest.CycleCount;

namespace Pelviria.Elements
{
    /// <summary>
    /// Item data list cell.
    /// </summary>
    public class CycleCountItemDataListCell : ViewCell
    {
        /// <summary>
        /// Assigned in OnAppearing just before LoadItemDataListAsync starts, so the await sees the
        /// current request.
        /// </summary>
        protected Task <List<CycleCountLocation>> _AsyncAction;

        private List<CycleCountLocation> _CycleCountLocations;

        public DataListCellLabel colOne;
        public DataListCellLabel colTwo;
        public DataListCellLabel colThree;
        public ContentView cv;

        /// <summary>
        /// Initializes a new instance of the <see cref="CycleCountItemDataListCell"/> class.
        /// </summary>
        public CycleCountItemDataListCell()
        {
            DataListCellGrid grid = new DataListCellGrid
            {

                ColumnDefinitions = new ColumnDefinitionCollection()
            {
                new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) },
                new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) },
            },
            };

            colOne = new DataListCellLabel();
            colTwo = new DataListCellLabel();
            // Column three has no binding; only LoadItemDataListAsync fills its text.
            colThree = new DataListCellLabel();

            //Visual state for portrait layout and landscape layout
            //Show or Hide column 2 depending on Landscape or Portrait mode
            if (CycleCountPage.ScreenMode != null && CycleCountPage.ScreenMode.Equals("CycleListPortrait"))
            {
                // Portrait mode gives the date column zero width, leaving a 1:3 split between the
                // other two columns.
                colTwo.IsVisible = false;
                grid.ColumnDefinitions[1].Width = new GridLength(0, GridUnitType.Star);
            }
            else
            {
                colTwo.IsVisible = true;
                grid.ColumnDefinitions[1].Width = new GridLength(2, GridUnitType.Star);
            }

            cv = new ContentView
            {
                Content = colOne,
                Padding = new Thickness(10, 0, -2, 0)
            };

            grid.ColumnSpacing = 0;
            grid.RowSpacing = 0;
            colOne.SetBinding(DataListCellLabel.TextProperty, "CycleCountId");
            colTwo.SetBinding(DataListCellLabel.TextProperty, string.Format("{0:MM/dd/yyyy}", "DateStarted"));

            grid.Children.Add(cv, 0, 0);
            grid.Children.Add(colTwo, 1, 0);
            grid.Children.Add(colThree, 2, 0);

            View = grid;

            // Each cell reacts to CycleCountPage's orientation messages, which use the same names
            // as the ScreenMode values checked above.
            MessagingCenter.Subscribe<CycleCountPage>(this, "CycleListLandscape", (sender) =>
            {
                colTwo.IsVisible = true;
                grid.ColumnDefinitions[1].Width = new GridLength(2, GridUnitType.Star);
            });

            MessagingCenter.Subscribe<CycleCountPage>(this, "CycleListPortrait", (sender) =>
            {
                colTwo.IsVisible = false;
                grid.ColumnDefinitions[1].Width = new GridLength(0, GridUnitType.Star);
            });
        }

        /// <summary>
        /// Called when the cell appears.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            CycleCount item = (CycleCount)this.BindingContext;

            Device.BeginInvokeOnMainThread(() =>
            {
                // An odd ColorIndex gives the odd-row color, so rows alternate; a null item gets
                // the even color.
                Color col = (item != null && item.ColorIndex % 2 == 1) ? ZenColor.ListCellBackgroundOdd : ZenColor.ListCellBackgroundEven;

                // In dark mode both branches yield ListCellBackgroundEvenDark, so every row gets
                // that color.
                if (App.Settings.enabledarkmode == 1) col = (item != null && item.ColorIndex % 2 == 1) ? ZenColor.ListCellBackgroundEvenDark : ZenColor.ListCellBackgroundEvenDark;
                colOne.BackgroundColor = col;
                colTwo.BackgroundColor = col;
                colTwo.BackgroundColor = col;
                colThree.BackgroundColor = col;
                cv.BackgroundColor = col;

                if (item != null)
                {
                   // Sets the date text directly in MM/dd/yyyy form, replacing what the binding
                   // shows.
                   colTwo.Text = string.Format("{0:MM/dd/yyyy}", item.DateStarted);
                }
            });

            // With no item there is no ID to fetch locations for, so only the colors are applied.
            if (item == null) return;

            // The request starts on the calling thread; Task.Run then awaits it in the background,
            // so appearing does not block.
            _AsyncAction = RestManager.GetCycleCountLocationsByIdAsync(item.CycleCountId);

            Task.Run(async () =>
            {
                await LoadItemDataListAsync(item.CycleCountId);
            });
        }


        public async Task LoadItemDataListAsync(int ccId)
        {
            try
            {
                // The text starts from empty so a re-shown cell does not keep old names, and the
                // names are joined with ", ".
                _CycleCountLocations = await _AsyncAction;

                Device.BeginInvokeOnMainThread(() =>
                {
                   colThree.Text = "";
                   foreach (CycleCountLocation location in _CycleCountLocations)
                   {
                      if (colThree.Text != "")
                      {
                         colThree.Text += ", ";
                      }

                      colThree.Text += location.Location.Name;
                   }
                });
            }
            catch (OfflineException)
            {
                // An OfflineException falls back to locally stored locations for the ID;
                // string.Join produces the same "A, B" text as the online path.
                _CycleCountLocations = OfflineManager.GetCycleCountLocationsById(ccId, 0);

                Device.BeginInvokeOnMainThread(() =>
                {
                   colThree.Text = string.Join(", ", _CycleCountLocations.ConvertAll(location => location.Location.Name));
                });
            }
            catch (Exception ex)
            {
                // Any other failure is reported, and column three keeps its current text.
                App.ReportException(ex);
            }
        }
    }
}
