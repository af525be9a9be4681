/*
 * Builds a single-row, three-column list cell that shows a receivable's AltId, a material icon
 * glyph and its supplier or warehouse. Each label is bound by property name to the cell's binding
 * context. The grid and every label get the same light/dark background colors, so the whole row
 * switches with the app theme.
 */
using Xamarin.Forms;
using Pelviria.Classes;
using Pelviria.Data;
using Pelviria.Views;

namespace Pelviria.Elements
{
    public class ReceiveDataListCell : ViewCell
    {
        public DataListCellLabel numberLabel;
        public DataListCellLabel supplierLabel;
        public DataListCellLabel materialIcon;
        public ContentView cv;

        public ReceiveDataListCell ()
        {
            DataListCellGrid cellGrid = new DataListCellGrid ();
            cellGrid.SetAppThemeColor (DataListCellGrid.BackgroundColorProperty, ZenColor.ListCellBackgroundEven, ZenColor.ListCellBackgroundEvenDark);
            // Star widths 1 : .5 : 1 split the row 40% / 20% / 40%; a 250-unit-wide cell gives
            // columns of 100, 50 and 100.
            cellGrid.ColumnDefinitions = new ColumnDefinitionCollection ()
            {
                new ColumnDefinition () { Width = new GridLength (1, GridUnitType.Star) },
                new ColumnDefinition () { Width = new GridLength (.5, GridUnitType.Star) },
                new ColumnDefinition () { Width = new GridLength (1, GridUnitType.Star) }
            };
            numberLabel = new DataListCellLabel ();
            materialIcon = new DataListCellLabel ();
            supplierLabel = new DataListCellLabel ();

            numberLabel.HorizontalOptions = LayoutOptions.StartAndExpand;
            materialIcon.HorizontalOptions = LayoutOptions.CenterAndExpand;
            supplierLabel.HorizontalOptions = LayoutOptions.StartAndExpand;

            numberLabel.SetAppThemeColor (DataListCellLabel.TextColorProperty, Color.Black, Color.White );
            numberLabel.SetAppThemeColor (DataListCellLabel.BackgroundColorProperty, ZenColor.ListCellBackgroundEven, ZenColor.ListCellBackgroundEvenDark );
            materialIcon.SetAppThemeColor (DataListCellLabel.TextColorProperty, Color.Black, Color.White);
            materialIcon.SetAppThemeColor (DataListCellLabel.BackgroundColorProperty, ZenColor.ListCellBackgroundEven, ZenColor.ListCellBackgroundEvenDark);
            supplierLabel.SetAppThemeColor (DataListCellLabel.TextColorProperty, Color.Black, Color.White);
            supplierLabel.SetAppThemeColor (DataListCellLabel.BackgroundColorProperty, ZenColor.ListCellBackgroundEven, ZenColor.ListCellBackgroundEvenDark);

            // The number label is wrapped in a ContentView so the 10-unit left padding insets only
            // the first column, not the whole grid.
            cv = new ContentView ();
            cv.Content = numberLabel;
            cv.Padding = new Thickness (10,0,0,0);
            // Bindings use property-name strings, so renaming AltId, MaterialIcon or
            // SupplierOrWarehouse on the bound object leaves the labels empty at run time instead
            // of failing to compile.
            numberLabel.SetBinding (Label.TextProperty, new Binding ("AltId"));
            materialIcon.SetBinding (Label.TextProperty, new Binding ("MaterialIcon"));
            supplierLabel.SetBinding (Label.TextProperty, new Binding ("SupplierOrWarehouse"));
            // The icon font makes the bound MaterialIcon text render as a glyph rather than as
            // characters.
            materialIcon.FontFamily = "GoogleIcons";


            // Zero spacing lets the label backgrounds, which match the grid color, meet without
            // visible seams.
            cellGrid.ColumnSpacing = 0;
            cellGrid.RowSpacing = 0;
            cellGrid.Children.Add (cv, 0, 0);
            cellGrid.Children.Add (materialIcon, 1, 0);
            cellGrid.Children.Add (supplierLabel, 2, 0);

            View = cellGrid;
        }

        protected override void OnAppearing ()
        {
            base.OnAppearing ();
            // A binding context that is not a Receivable makes this cast throw
            // InvalidCastException; a null context yields null.
            Receivable receivable = (Receivable)BindingContext;
        }
    }
}
