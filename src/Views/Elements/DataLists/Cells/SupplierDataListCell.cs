/*
 * Supplies the row data and cell for a supplier list. Each cell shows the item's SupplierName
 * centred in a single-cell grid, with the label background bound to the item's BackgroundColor so
 * a row can be recoloured after display.
 */
using System.ComponentModel;
using Xamarin.Forms;

namespace Pelviria.Views.Elements.DataLists.Cells
{
    public class SupplierListData : INotifyPropertyChanged
    {
        Color bgColor;



        public int ClientId { get; set; }
        public string SupplierName { get; set; }
        public int SupplierID { get; set; }
        public Color TextColor { get; set; }
        public Color BackgroundColor
        {
            get => bgColor;
            set
            {
                // Notifies only on a real change; the other properties never notify, so later
                // edits to them do not reach the cell.
                if (bgColor == value)
                    return;

                bgColor = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(BackgroundColor)));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }

    class SupplierDataListCell : ViewCell
    {
        Grid _Grid;
        Label supplierLabel;

        public SupplierDataListCell()
        {
            _Grid = new Grid();


            supplierLabel = new Label();
            supplierLabel.SetBinding(Label.TextProperty, "SupplierName");
            supplierLabel.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);
            supplierLabel.SetAppThemeColor(Label.BackgroundColorProperty, ZenColor.PageBackground, ZenColor.PageBackgroundDark);
            // This binding on the same property takes over from the theme colour set just above,
            // so the background follows the item.
            supplierLabel.SetBinding(Label.BackgroundColorProperty, "BackgroundColor");
            supplierLabel.SetValue(Label.HorizontalTextAlignmentProperty, TextAlignment.Center);
            supplierLabel.SetValue(Label.VerticalTextAlignmentProperty, TextAlignment.Center);
            supplierLabel.SetValue(Label.FontSizeProperty, 16);

            _Grid.Children.Add(supplierLabel);

            View = _Grid;
        }


    }
}
