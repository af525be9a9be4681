/*
 * Shows one cycle count location as a single full-width row with the location's name. Layout,
 * theme colors and the Location.Name binding are all set in the constructor, so the row's text
 * comes entirely from the bound CycleCountLocation.
 */
using System.Collections.Generic;

using Xamarin.Forms;

using Pelviria.Data;
using Pelviria.Rest;
using CycleCountLocation = Pelviria.Rest.CycleCountLocation;

namespace Pelviria.Elements
{
    /// <summary>
    /// Cycle count location list cell.
    /// </summary>
    public class CycleCountLocationListCell : ViewCell
    {
        private List<CycleCountLocation> _CycleCountLocations;

        public DataListCellLabel colOne;
        public ContentView cv;
        /// <summary>
        /// Initializes a new instance of the <see cref="CycleCountLocationListCell"/> class.
        /// </summary>
        public CycleCountLocationListCell()
        {
            DataListCellGrid grid = new DataListCellGrid
            {

                ColumnDefinitions = new ColumnDefinitionCollection()
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                },
            };

            colOne = new DataListCellLabel();

            // Text is black in the light theme and white in the dark theme; the label, its wrapper
            // and the grid all use the same even-row background pair so they match.
            colOne.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);
            colOne.SetAppThemeColor(VisualElement.BackgroundColorProperty, ZenColor.ListCellBackgroundEven, ZenColor.ListCellBackgroundEvenDark);

            // Gives the name a 10-unit left inset; the -2 right padding extends the label slightly
            // past the column edge.
            cv = new ContentView
            {
                Content = colOne,
                Padding = new Thickness(10, 0, -2, 0)
            };

            cv.SetAppThemeColor(VisualElement.BackgroundColorProperty, ZenColor.ListCellBackgroundEven, ZenColor.ListCellBackgroundEvenDark);

            grid.ColumnSpacing = 0;
            grid.RowSpacing = 0;
            // The dotted path reads Name from the bound item's Location object.
            colOne.SetBinding(DataListCellLabel.TextProperty, "Location.Name");

            grid.Children.Add(cv, 0, 0);

            grid.SetAppThemeColor(VisualElement.BackgroundColorProperty, ZenColor.ListCellBackgroundEven, ZenColor.ListCellBackgroundEvenDark);

            View = grid;
        }

        /// <summary>
        /// Called when the cell appears.
        /// </summary>
        protected override void OnAppearing()
        {

            base.OnAppearing();
            // The cast succeeds for a null BindingContext and throws InvalidCastException for any
            // other type.
            CycleCountLocation item = (CycleCountLocation)this.BindingContext;
        }
    }
}
