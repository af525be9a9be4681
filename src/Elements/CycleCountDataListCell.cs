/*
 * Renders one cycle count as a three-column row: its ID, its start date and a comma-separated list
 * of the location names still to count. The constructor builds the grid, binds the first two
 * columns and subscribes to orientation messages that show or hide the date column. OnAppearing
 * records the bound cycle count's ID. LoadItemDataListAsync and
 * PopulateWithOfflineCycleCountLocations key their lookups by that ID, so OnAppearing must run
 * before either of them. Locations are awaited from _AsyncAction and filtered by those already
 * counted locally; any exception switches to merged offline data.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Xamarin.Forms;

using Pelviria.Data;
using Pelviria.Rest;
using Plugin.SimpleAudioPlayer;
using CycleCountLocation = Pelviria.Rest.CycleCountLocation;
using CycleCount = Pelviria.Rest.CycleCount;

namespace Pelviria.Elements
{
    /// <summary>
    /// Cycle count data list cell.
    /// </summary>
    public class CycleCountDataListCell : ViewCell
    {
        /// <summary>
        /// Pending location request awaited by LoadItemDataListAsync; it must be assigned before
        /// that method runs.
        /// </summary>
        protected Task <List<CycleCountLocation>> _AsyncAction;

        /// <summary>
        /// Locations shown in column three, either replaced by the awaited result or extended by
        /// the offline merge.
        /// </summary>
        private List<CycleCountLocation> _CycleCountLocations;
        /// <summary>
        /// Copied from the bound item in OnAppearing and stays 0 until then.
        /// </summary>
        private int _CycleCountId;

        public DataListCellLabel colOne;
        public DataListCellLabel colTwo;
        public DataListCellLabel colThree;
        public ContentView cv;

        /// <summary>
        /// Initializes a new instance of the <see cref="CycleCountDataListCell"/> class.
        /// </summary>
        public CycleCountDataListCell()
        {
            // Star widths split the row 1:2:3; for example, a 600-unit row gives columns of 100,
            // 200 and 300.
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
            // Location lists can be long, so the third column keeps to one line and truncates the
            // tail.
            colThree = new DataListCellLabel
            {
                LineBreakMode = LineBreakMode.TailTruncation,
                MaxLines = 1
            };

            //Visual state for portrait layout and landscape layout
            //Show or Hide column 2 depending on Landscape or Portrait mode
            if (CycleCountPage.ScreenMode != null && CycleCountPage.ScreenMode.Equals("CycleListPortrait"))
            {
                // Portrait mode gives the date column zero width, so columns one and three share
                // the row 1:3.
                colTwo.IsVisible = false;
                grid.ColumnDefinitions[1].Width = new GridLength(0, GridUnitType.Star);
            }
            else
            {
                // Any other ScreenMode, including null, keeps the landscape layout with the date
                // visible.
                colTwo.IsVisible = true;
                grid.ColumnDefinitions[1].Width = new GridLength(2, GridUnitType.Star);
            }

            // Wraps the ID label to give it a 10-unit left inset; the negative right padding
            // pushes it 2 units past its column edge.
            cv = new ContentView
            {
                Content = colOne,
                Padding = new Thickness(10, 0, -2, 0)
            };

            grid.ColumnSpacing = 0;
            grid.RowSpacing = 0;
            // Bindings resolve against the CycleCount set as BindingContext.
            colOne.SetBinding(DataListCellLabel.TextProperty, "CycleCountId");
            // string.Format returns a string argument unchanged, so the path bound here is
            // DateStarted.
            colTwo.SetBinding(DataListCellLabel.TextProperty, string.Format("{0:MM/dd/yyyy}", "DateStarted"));
            colThree.SetBinding(DataListCellLabel.TextProperty, "LocationListString");

            grid.Children.Add(cv, 0, 0);
            grid.Children.Add(colTwo, 1, 0);
            grid.Children.Add(colThree, 2, 0);

            // SetAppThemeColor uses the first color in the light theme and the second in the dark
            // theme, and follows theme changes.
            grid.SetAppThemeColor(VisualElement.BackgroundColorProperty, ZenColor.ListCellBackgroundEven, ZenColor.ListCellBackgroundEvenDark);

            View = grid;

            // Every live cell subscribes, so one message from CycleCountPage relays out every row;
            // the message names match the ScreenMode values checked above.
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
            // The BindingContext is cast to CycleCount; its ID is read only after the color update
            // has been queued.
            CycleCount item = (CycleCount)this.BindingContext;

            Device.BeginInvokeOnMainThread(() =>
            {
                colOne.SetAppThemeColor(VisualElement.BackgroundColorProperty, ZenColor.ListCellBackgroundEven, ZenColor.ListCellBackgroundEvenDark);
                colOne.SetAppThemeColor(Label.TextColorProperty, Color.Black, ZenColor.ListHeaderTextDark);
                colTwo.SetAppThemeColor(VisualElement.BackgroundColorProperty, ZenColor.ListCellBackgroundEven, ZenColor.ListCellBackgroundEvenDark);
                colTwo.SetAppThemeColor(Label.TextColorProperty, Color.Black, ZenColor.ListHeaderTextDark);
                colThree.SetAppThemeColor(VisualElement.BackgroundColorProperty, ZenColor.ListCellBackgroundEven, ZenColor.ListCellBackgroundEvenDark);
                colThree.SetAppThemeColor(Label.TextColorProperty, Color.Black, ZenColor.ListHeaderTextDark);

                cv.SetAppThemeColor(VisualElement.BackgroundColorProperty, ZenColor.ListCellBackgroundEven, ZenColor.ListCellBackgroundEvenDark);
            });

            // Saved so the completed-location and offline lookups use this cycle count's ID.
            _CycleCountId = item.CycleCountId;
        }

        public async Task LoadItemDataListAsync()
        {
            try
            {
                // An exception here or in the local lookup below sends control to the offline
                // fallback.
                _CycleCountLocations = await _AsyncAction;

                // IDs of locations already counted locally for this cycle count.
                HashSet<int> completedLocations = CycleCountLocationCountDataAccess.GetCycleCountLocationsById(_CycleCountId);

                // Keeps only locations still to count; for example, fetched IDs 3, 4 and 5 with 4
                // completed leave 3 and 5.
                _CycleCountLocations.RemoveAll(location => completedLocations.Contains(location.CycleCountLocationId));

                Device.BeginInvokeOnMainThread(() =>
                {
                    // Rebuilds the text from empty so a reappearing cell does not append to old
                    // names; a separator goes before every name except the first, giving "A, B,
                    // C".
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
            catch (Exception)
            {
                // Offline locations merge into whatever _CycleCountLocations already holds, and no
                // completed-location filter is applied on this path.
                PopulateWithOfflineCycleCountLocations();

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
        }

        /// <summary>
        /// Creates the list if needed, then appends each offline location for _CycleCountId unless
        /// a location with the same nonzero ID is already present.
        /// </summary>
        public void PopulateWithOfflineCycleCountLocations()
        {
            if (_CycleCountLocations == null)
            {
                _CycleCountLocations = new List<CycleCountLocation>();
            }

            List<CycleCountLocation> ccLocs = CycleCountLocationCountDataAccess.GetOfflineCycleCountLocations(this._CycleCountId, 0, false, false);

            foreach (CycleCountLocation location in ccLocs)
            {
                bool alreadyIncluded = false;
                foreach (CycleCountLocation includedLocation in _CycleCountLocations)
                {
                    // ID 0 never counts as a match; for example, existing IDs 5 and 0 with offline
                    // IDs 5, 7 and 0 add 7 and 0.
                    if (includedLocation.CycleCountLocationId != 0 &&
                        includedLocation.CycleCountLocationId == location.CycleCountLocationId)
                    {
                        alreadyIncluded = true;
                        break;
                    }
                }
                // Adding after the inner loop ends leaves the list unchanged while it is being
                // enumerated; added entries also suppress later offline entries that have the same
                // ID.
                if (!alreadyIncluded)
                {
                    _CycleCountLocations.Add(location);
                }
            }
        }
    }
}
