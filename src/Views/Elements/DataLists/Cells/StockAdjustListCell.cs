/*
 * Builds a stock adjustment list row from labels bound by name to the item's fields, a location
 * icon and a bound item image. The views are created once and kept in fields, and the row's
 * ItemCard receives them only when the cell appears. Each appearance reads the device orientation
 * to pick a layout name and card bounds, then adds the same views in a fixed order.
 */
using Xamarin.Forms;
using Pelviria.Elements;

namespace Pelviria.Views.Elements.DataLists.Cells
{
    class StockAdjustListCell : ViewCell
    {
        ItemCard itemCard;
        DataListCellLabel skuLabel;
        DataListCellLabel locationLabel;
        DataListCellLabel expectedLabel;
        DataListCellLabel lotLabel;
        DataListCellLabel expiryLabel;
        DataListCellLabel descriptionLabel;
        DataListCellLabel serialLabel;
        Image itemImage;
        Image target;
        StackLayout imageView;

        /// <summary>
        /// Views are built before the card so they exist when OnAppearing passes them on; the
        /// card's layout waits until the cell appears.
        /// </summary>
        public StockAdjustListCell()
        {
            LabelSetup();
            ImageSetup();

            itemCard = new ItemCard();
            itemCard.childLocationOverride = true;
            View = itemCard;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // A non-null binding context of another type makes this cast throw
            // InvalidCastException.
            var taskModel = (StockAdjustItem)BindingContext;

            // Orientation is read at each appearance, not at construction, so the layout follows
            // the device at that moment; any value but Landscape, including Unknown, takes the
            // portrait branch.
            if (Xamarin.Essentials.DeviceDisplay.MainDisplayInfo.Orientation == Xamarin.Essentials.DisplayOrientation.Landscape)
            {
                itemCard.Setup("Landscape");

                // Landscape passes wider left and right values (7 and 11) than portrait (5 and 8);
                // top and bottom are 0 and 1 in both.
                itemCard.left = 7;
                itemCard.right = 11;
                itemCard.top = 0;
                itemCard.bottom = 1;
                // Both branches pass the same views in the same order, so a change to this list
                // belongs in both.
                itemCard.AddChildren("Landscape", target, locationLabel, expectedLabel, skuLabel, descriptionLabel, imageView, expiryLabel, lotLabel, serialLabel);
            }
            else
            {
                itemCard.left = 5;
                itemCard.right = 8;
                itemCard.top = 0;
                itemCard.bottom = 1;
                itemCard.Setup("Portrait");
                itemCard.AddChildren("Portrait", target, locationLabel, expectedLabel, skuLabel, descriptionLabel, imageView, expiryLabel, lotLabel, serialLabel);
            }
        }

        /// <summary>
        /// Only itemImage is bound, to ItemImageSource, at a fixed 75 by 75; the icon's string
        /// source converts implicitly to a file image.
        /// </summary>
        void ImageSetup()
        {
            target = new Image()
            {
                Source = "LocationIcon.png"
            };

            itemImage = new Image { WidthRequest = 75, HeightRequest = 75 };
            itemImage.SetBinding(Image.SourceProperty, "ItemImageSource");

            imageView = new StackLayout
            {
                Children = { itemImage }
            };
        }

        /// <summary>
        /// Every label follows the app theme for text and background colour; bindings name
        /// properties of the binding context, so a misspelled name leaves the text empty.
        /// </summary>
        void LabelSetup()
        {
            skuLabel = new DataListCellLabel()
            {
            };
            skuLabel.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);
            skuLabel.SetBinding(Label.TextProperty, "Sku");
            // One line with middle truncation keeps both ends of a long SKU visible; the lot label
            // does the same.
            skuLabel.MaxLines = 1;
            skuLabel.LineBreakMode = LineBreakMode.MiddleTruncation;
            skuLabel.SetAppThemeColor(Label.BackgroundColorProperty, ZenColor.GridCellBackground, ZenColor.GridCellBackgroundDark);

            expectedLabel = new DataListCellLabel()
            {
            };
            expectedLabel.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);
            expectedLabel.SetBinding(Label.TextProperty, "Expected");
            expectedLabel.SetAppThemeColor(Label.BackgroundColorProperty, ZenColor.GridCellBackground, ZenColor.GridCellBackgroundDark);

            locationLabel = new DataListCellLabel();
            locationLabel.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);
            locationLabel.SetBinding(Label.TextProperty, "Location");
            locationLabel.SetAppThemeColor(Label.BackgroundColorProperty, ZenColor.GridCellBackground, ZenColor.GridCellBackgroundDark);

            descriptionLabel = new DataListCellLabel()
            {
            };
            descriptionLabel.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);
            descriptionLabel.SetBinding(Label.TextProperty, "Description");
            // Description may wrap to three lines before its tail is cut off.
            descriptionLabel.LineBreakMode = LineBreakMode.TailTruncation;
            descriptionLabel.MaxLines = 3;
            descriptionLabel.SetAppThemeColor(Label.BackgroundColorProperty, ZenColor.GridCellBackground, ZenColor.GridCellBackgroundDark);

            lotLabel = new DataListCellLabel()
            {
            };
            lotLabel.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);
            lotLabel.SetBinding(Label.TextProperty, "LotNo");
            lotLabel.MaxLines = 1;
            lotLabel.LineBreakMode = LineBreakMode.MiddleTruncation;
            lotLabel.SetAppThemeColor(Label.BackgroundColorProperty, ZenColor.GridCellBackground, ZenColor.GridCellBackgroundDark);

            expiryLabel = new DataListCellLabel()
            {
            };
            expiryLabel.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);
            expiryLabel.SetBinding(Label.TextProperty, "Date");
            expiryLabel.SetAppThemeColor(Label.BackgroundColorProperty, ZenColor.GridCellBackground, ZenColor.GridCellBackgroundDark);

            serialLabel = new DataListCellLabel()
            {
            };
            serialLabel.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);
            serialLabel.SetBinding(Label.TextProperty, "SerialNo");
            serialLabel.SetAppThemeColor(Label.BackgroundColorProperty, ZenColor.GridCellBackground, ZenColor.GridCellBackgroundDark);
        }
    }
}
