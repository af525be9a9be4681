/*
 * Shows one line of a receive-without-purchase-order list as an item card with SKU, location,
 * quantity, description and an item image. The constructor creates the labels and binds them to
 * view-model properties. OnAppearing then reads the bound ReceiveNoPOViewModel, builds the image
 * URL, looks up the item's default warehouse location and subscribes to page messages. Those
 * messages write a location back into the view model, taken from a page-wide combo box, from an
 * item-level combo box keyed by SKU, or from the item's default location. The card layout follows
 * the device orientation each time the cell appears.
 */
using System;
using System.Linq;
using Android.Content.Res;
using Xamarin.Forms;
using Pelviria.Data;
using Xamarin.Forms.Platform.Android;
using Xamarin.Essentials;
using Color = Xamarin.Forms.Color;
using Font = Xamarin.Forms.Font;
using Pelviria.Rest;
using Pelviria.Classes;
using Pelviria.Views.Elements.DataLists.Cells;

namespace Pelviria.Elements
{
    public class ReceiveNoPODataListCell : ViewCell
    {
        public DataListCellLabel SkuLabel;
        public DataListCellLabel LocationLabel;
        public DataListCellLabel DescLabel;
        public DataListCellLabel ItemLabel;
        public DataListCellLabel ItemIdLabel;
        public DataListCellLabel QtyLabel;
        public DataListCellLabel QtyLabelTag;
        private DataListCellLabel QtyAdjusted;
        public Image Barcode;
        public Image Target;
        public Image Cart;
        public Image PickHand;
        public Image ItemImage;
        public ContentView BarcodeView;
        public ContentView ImageView;
        public ContentView CartView;
        public ContentView QtyView;
        public StackLayout ImageStack;


        /// <summary>
        /// Used in the image URL; it is read once at construction, so a later change to
        /// lastcompanyid affects only cells built afterwards.
        /// </summary>
        int companyId;
        string imgsrc;
        string itemImg;
        string itemSku;
        double itemQTY;
        /// <summary>
        /// Static, so one flag is shared by every instance of this cell.
        /// </summary>
        private static bool locationSet;

        private ItemCard itemCard;

        public static bool LocationSet
        {
            get { return locationSet; }
            set
            {
                if (locationSet == value) return;
                locationSet = value;
            }
        }

        public ReceiveNoPODataListCell() : base()
        {
            companyId = App.Settings.lastcompanyid;
            SkuLabel = new DataListCellLabel();
            SkuLabel.SetAppThemeColor(VisualElement.BackgroundColorProperty, ZenColor.GridCellBackground, ZenColor.GridCellBackgroundDark);
            QtyLabel = new DataListCellLabel();
            QtyLabel.SetAppThemeColor(VisualElement.BackgroundColorProperty, ZenColor.GridCellBackground, ZenColor.GridCellBackgroundDark);
            QtyLabelTag = new DataListCellLabel();
            QtyLabelTag.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);
            LocationLabel = new DataListCellLabel();
            LocationLabel.SetAppThemeColor(VisualElement.BackgroundColorProperty, ZenColor.GridCellBackground, ZenColor.GridCellBackgroundDark);
            LocationLabel.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);
            DescLabel = new DataListCellLabel();
            DescLabel.SetAppThemeColor(VisualElement.BackgroundColorProperty, ZenColor.GridCellBackground, ZenColor.GridCellBackgroundDark);
            DescLabel.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);
            // Its text is set only by the updateDelivered message handler subscribed in
            // OnAppearing.
            QtyAdjusted = new DataListCellLabel();

            SkuLabel.SetBinding(Label.TextProperty, "polvitemno");
            SkuLabel.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);
            SkuLabel.LineBreakMode = LineBreakMode.MiddleTruncation;
            SkuLabel.FontAttributes = FontAttributes.Bold;
            SkuLabel.FontSize = 20;

            LocationLabel.SetBinding(Label.TextProperty, "polocation");
            LocationLabel.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);

            Target = new Image
            {
                Source = "LocationIcon.png",
            };
            Target.SetBinding(VisualElement.OpacityProperty, "GridOpacity");

            QtyLabel.SetBinding(Label.TextProperty, "polqty");
            QtyLabel.SetBinding(Element.ClassIdProperty, "polvitemno");
            QtyLabelTag.Text = "QTY: ";
            QtyAdjusted.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);
            QtyAdjusted.FontAttributes = FontAttributes.Bold;

            DescLabel.SetBinding(Label.TextProperty, "poldesc");
            DescLabel.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);



            ImageStack = new StackLayout { };
            ImageView = new ContentView { Content = ImageStack };

            // The card starts in portrait layout; OnAppearing calls Setup again for the current
            // orientation and then hands the controls to the card.
            itemCard = new ItemCard();
            itemCard.Setup("Portrait");         
            View = itemCard;
            try
            {
                ItemImage = new Image { HorizontalOptions = LayoutOptions.Center, WidthRequest = 75, HeightRequest = 75 };
                ItemImage.SetBinding(VisualElement.OpacityProperty, "GridOpacity");

                if (ImageStack.Children.Count < 1)
                {
                    ImageStack.Children.Add(ItemImage);
                    // Negative spacing pulls any later child of the stack 70 units up over the
                    // 75-unit image.
                    ImageStack.Spacing = -70;
                }

            }
            catch (Exception)
            {
                
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The SKU and quantity captured here drive the image lookup, the item-master lookup
            // and the SKU-keyed message name below.
            ReceiveNoPOViewModel rpovm = (ReceiveNoPOViewModel)BindingContext;
            itemSku = rpovm.polvitemno;
            itemQTY = rpovm.polqty;
            itemImg = ItemMasterDataAccess.GetItemImageBySku(itemSku);
            // Example: with companyId 12 and an image name of a.png, the source is the web service
            // URL followed by /customer/12/images/items/a.png.
            imgsrc = App.Settings.webserviceurl + "/customer/" + companyId.ToString() + "/images/items/" + itemImg;
            QtyLabel.FontAttributes = FontAttributes.Bold;
            QtyLabelTag.FontAttributes = FontAttributes.Bold;
            LocationDataAccess.GetLocationsForWarehouse(App.LoggedInUser.whid);
            // The first item master found for the SKU supplies the id used for the
            // default-location lookup and the updateDelivered message name.
            int imasterid = ItemMasterDataAccess.GetItemMasterBySKU(itemSku)[0].imasterid;
            int locationFromWebsiteID;
            try
            {
                int whid = App.LoggedInUser.whid;
                // A positive id is the item's default location in the user's warehouse. Any lookup
                // failure falls back to 0, which makes the page-wide handler use the combo box
                // selection instead.
                locationFromWebsiteID = ItemMasterWarehouseDataAccess.GetItemsWarehouseLocationID(imasterid, whid);
            }
            catch (Exception ex)
            {
                locationFromWebsiteID = 0;
            }

            // Because imasterid is part of the message name, each cell reacts only to quantity
            // updates for its own item.
            MessagingCenter.Subscribe<ReceiveWithoutPOItemsPage, double>(this, "updateDelivered" + imasterid, (sender, arg) =>
            {
                QtyAdjusted.Text = QuantityLabelUtility.QtyLabelAdjustment(QtyAdjusted, arg);
                
            });
            // Items with no default location (0 or less) take the combo box selection, and a
            // failed cast or null selection leaves the location unchanged. Items with a default
            // location search the combo list for a matching Id and stay unchanged if none matches.
            // ItemLevelStatus is set to true in every case.
            MessagingCenter.Subscribe<ReceiveWithoutPOGeneralPage>(this, "updateLocationsInList", (sender) =>
             {
                 if (locationFromWebsiteID <= 0)
                 {
                     try
                     {
                         var selectedLocation = (ComboBoxListData)sender.LocationComboBox.DropDown.SelectedItem;
                         rpovm.polocation = selectedLocation.RowText;
                         rpovm.LocationId = selectedLocation.Id;
                     }
                     catch (Exception ex)
                     {
                     }
                 }
                 else
                 {
                     foreach (var location in sender.LocationComboBox.ListItems)
                     {
                         if (location.Id == locationFromWebsiteID)
                         {
                             rpovm.polocation = location.RowText;
                             rpovm.LocationId = location.Id;
                         }
                     }
                 }
                 rpovm.ItemLevelStatus = true;
             });
             // Keyed by SKU, so only this item's cell responds; it always takes the item-level
             // combo selection, whatever default location the item has.
             MessagingCenter.Subscribe<ReceiveWithoutPOItemsPage>(this, "updateLocationsInList" + itemSku, (sender) =>
              {
                  try
                  {
                      var selectedLocation = (ComboBoxListData)sender.ItemLevelLocationComboBox.DropDown.SelectedItem;
                      rpovm.polocation = selectedLocation.RowText;
                      rpovm.LocationId = selectedLocation.Id;
                  }
                  catch (Exception ex)
                  {
                  }
              });
            ItemImage.Source = ImageSource.FromUri(new Uri(imgsrc));

            // Both layouts receive the same controls; only the mode string differs, and the three
            // trailing slots stay null.
            if (DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Landscape)
            {
                itemCard.Setup("Landscape");
                itemCard.AddChildren("Landscape", Target, LocationLabel, QtyLabel, SkuLabel, DescLabel, ImageStack, null, null, null);
            }
            else
            {
                itemCard.Setup("Portrait");
                itemCard.AddChildren("Portrait", Target, LocationLabel, QtyLabel, SkuLabel, DescLabel, ImageStack, null, null, null);
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Removes the page-wide location subscription added in OnAppearing, so a hidden cell
            // no longer writes that page's selection into its view model.
            MessagingCenter.Unsubscribe<ReceiveWithoutPOGeneralPage>(this, "updateLocationsInList");
        }
    }
}
