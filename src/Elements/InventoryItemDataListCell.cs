/*
 * Shows one inventory item as a card with its SKU, description, stock level and an image loaded
 * from the web service. The constructor builds the labels and image once, and binds them to the
 * SKU, Description and InStock properties of the bound item. Each time the cell appears,
 * OnAppearing looks up the item's image file name, builds the image URL and hands the same
 * controls to the card, laid out for the current screen orientation.
 */
using System;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Pelviria.Data;
using Pelviria.Rest;

namespace Pelviria.Elements
{
    public class InventoryItemDataListCell : ViewCell
    {
        public DataListCellLabel skuLabel;
        public DataListCellLabel descLabel;
        public DataListCellLabel stockLabel;
        public ContentView cv;

        private Image ItemImage;

        private StackLayout ImageStack;
        private ContentView ImageView;

        private string imgsrc;
        private string itemImg;
        private int itemID;
        private int companyId;

        private bool deviceIsLowRes;

        private ItemCard itemCard;
        public InventoryItemDataListCell()
        {
            // The company id is read once, when the cell is created, so image URLs keep using that
            // company even if the setting changes later.
            companyId = App.Settings.lastcompanyid;

            ImageStack = new StackLayout();
            ImageView = new ContentView();

            ItemImage = new Image { HorizontalOptions = LayoutOptions.Center };

            ItemImage.WidthRequest = 75;
            ItemImage.HeightRequest = 75;

            if (ImageStack.Children.Count < 1)
            {
                ImageStack.Children.Add(ItemImage);

                ImageStack.Spacing = -70;
            }
            skuLabel = new DataListCellLabel();
            // All three labels bind ClassId to SKU, so each label carries the SKU of the item it
            // shows.
            skuLabel.SetBinding(Label.TextProperty, "SKU");
            skuLabel.SetBinding(ClassIdProperty, "SKU");

            skuLabel.LineBreakMode = LineBreakMode.TailTruncation;

            skuLabel.SetAppThemeColor(VisualElement.BackgroundColorProperty, ZenColor.GridCellBackground, ZenColor.GridCellBackgroundDark);
            skuLabel.SetAppThemeColor(Label.TextColorProperty, Color.Black, ZenColor.ListHeaderTextDark);
            skuLabel.FontAttributes = FontAttributes.Bold;

            descLabel = new DataListCellLabel();
            descLabel.SetBinding(Label.TextProperty, "Description");
            descLabel.SetBinding(ClassIdProperty, "SKU");
            descLabel.SetAppThemeColor(VisualElement.BackgroundColorProperty, ZenColor.GridCellBackground, ZenColor.GridCellBackgroundDark);
            descLabel.SetAppThemeColor(Label.TextColorProperty, Color.Black, ZenColor.ListHeaderTextDark);

            descLabel.LineBreakMode = LineBreakMode.MiddleTruncation;
            descLabel.MaxLines = 3;

            stockLabel = new DataListCellLabel();
            stockLabel.SetBinding(Label.TextProperty, "InStock");
            stockLabel.SetBinding(ClassIdProperty, "SKU");
            stockLabel.FontAttributes = FontAttributes.Bold;
            stockLabel.SetAppThemeColor(VisualElement.BackgroundColorProperty, ZenColor.GridCellBackground, ZenColor.GridCellBackgroundDark);
            stockLabel.SetAppThemeColor(Label.TextColorProperty, Color.Black, ZenColor.ListHeaderTextDark);

            itemCard = new ItemCard();
            View = itemCard;
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();

            // BindingContext must be a non-null InventoryItem: any other type makes the cast
            // throw, and null throws when IMasterId is read.
            InventoryItem itm = (InventoryItem)BindingContext;

            itemID = itm.IMasterId;

            itemImg = ItemMasterDataAccess.GetItemImageById(itemID);

            // For example, companyId 12 and image file "a.png" give webserviceurl +
            // "/customer/12/images/items/a.png".
            imgsrc = App.Settings.webserviceurl + "/customer/" + companyId.ToString() + "/images/items/" + itemImg;

            ItemImage.Source = imgsrc;

            // The orientation is checked again on every appearance, so a recycled cell picks up
            // the layout that is current at that moment.
            if (DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Landscape)
            {
                // Setup is called before AddChildren for the same layout name, and the same label
                // and image stack instances are passed in on every appearance.
                itemCard.Setup("Landscape");

                itemCard.AddChildren("Landscape", null, null, stockLabel, skuLabel, descLabel, ImageStack, null, null, null);
            }
            else
            {
                itemCard.Setup("Portrait");

                itemCard.AddChildren("Portrait", null, null, stockLabel, skuLabel, descLabel, ImageStack, null, null, null);
            }
        }
    }
}
