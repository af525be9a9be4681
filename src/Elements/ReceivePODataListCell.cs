/*
 * Renders one purchase-order receiving line as an item card with SKU, location, description,
 * quantity and an item image overlaid by a checkmark. The constructor resolves the warehouse's
 * default location name, creates labels bound to view-model properties, and builds the image
 * stack. OnAppearing reads the ReceivePOViewModel context, sets its text color by completion,
 * looks up the SKU and any warehouse-level item location, and subscribes to two ReceivePOPage
 * messages that change the line's location. It then loads the image from the web service, formats
 * the quantity label and lays the children into the card for the current orientation. POCount and
 * LocationSet are static, so they are shared by every cell.
 */
using System;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Pelviria.Classes;
using Pelviria.Data;
using Pelviria.Views;
using Pelviria.Views.Elements.DataLists.Cells;

namespace Pelviria.Elements
{
    public class ReceivePODataListCell : ViewCell
    {
        public DataListCellLabel SkuLabel;
        public DataListCellLabel LocationLabel;
        public DataListCellLabel DescLabel;
        public DataListCellLabel ItemLabel;
        public DataListCellLabel ItemIdLabel;
        public DataListCellLabel QtyLabel;
        public Image Barcode;
        public Image Target;
        public Image Cart;
        public Image PickHand;
        public Image ItemImage;
        public Image checkmark;
        public ContentView BarcodeView;
        public ContentView ImageView;
        public ContentView CartView;
        public ContentView QtyView;
        public StackLayout ImageStack;
        ItemCard itemCard;
        int companyId;
        string imgsrc;
        string itemImg;
        string defaultLocationName;
        string qtyFontFamily;
        int itemID;
        double itemQTY;
        double itemDeliveredQty;
        bool OrientationChanged;
        bool itemComplete = false;
        private int polId = 0;
        PurchaseOrderLine CurrentPOLineTapped = null;
        /// <summary>
        /// Static, so every cell's updateItemLevelLocation handler advances the same counter; it
        /// indexes po.Items by position, one step per handled message across all cells.
        /// </summary>
        public static int POCount = 0; 

        private static bool locationChanged;

        /// <summary>
        /// Static and shared by all cells; the setter writes only when the value actually changes.
        /// </summary>
        public static bool LocationSet
        {
            get
            {
                return locationChanged;
            }
            set
            {
                if (value == locationChanged)
                    return;
                locationChanged = value;                
            }
        }

        public ReceivePODataListCell()
        {
            // Captured once per cell and later used in the item image path.
            companyId = App.Settings.lastcompanyid;
            CurrentPOLineTapped = null;           
            try
            {
                // If the default-location lookup throws, the first location of the warehouse is
                // used; if that list is empty, the indexer throws out of the constructor.
                defaultLocationName = LocationDataAccess.GetDefaultLocation(App.LoggedInUser.whid).ilname;
            }
            catch (Exception)
            {
                defaultLocationName = LocationDataAccess.GetLocationsForWarehouse(App.LoggedInUser.whid)[0].ilname;
            }
            polId = 0;
            SkuLabel = new DataListCellLabel ();
            SkuLabel.SetAppThemeColor (DataListCellLabel.TextColorProperty, Color.Black, ZenColor.ListHeaderTextDark);
            SkuLabel.SetAppThemeColor (DataListCellLabel.BackgroundColorProperty, ZenColor.GridCellBackground, ZenColor.GridCellBackgroundDark);
            SkuLabel.SetBinding (DataListCellLabel.OpacityProperty, new Binding ("GridOpacity"));
            
			QtyLabel = new DataListCellLabel ();
            QtyLabel.SetAppThemeColor (DataListCellLabel.BackgroundColorProperty, ZenColor.GridCellBackground, ZenColor.GridCellBackgroundDark);
            // Keeps the label's starting font so OnAppearing can restore it after switching to the
            // icon font for zero-quantity lines.
            qtyFontFamily = QtyLabel.FontFamily;
            QtyLabel.SetBinding (DataListCellLabel.TextProperty, new Binding ("PercentageComplete"));
            QtyLabel.SetBinding (DataListCellLabel.OpacityProperty, new Binding ("GridOpacity"));
            QtyLabel.SetBinding (DataListCellLabel.TextColorProperty, new Binding ("TextColor"));
			LocationLabel = new DataListCellLabel ();
            LocationLabel.SetAppThemeColor (DataListCellLabel.TextColorProperty, Color.Black, ZenColor.ListHeaderTextDark);
            LocationLabel.SetAppThemeColor (DataListCellLabel.BackgroundColorProperty, ZenColor.GridCellBackground, ZenColor.GridCellBackgroundDark);
            LocationLabel.SetBinding (DataListCellLabel.OpacityProperty, new Binding ("GridOpacity"));
            DescLabel = new DataListCellLabel ();
            DescLabel.SetAppThemeColor (DataListCellLabel.TextColorProperty, Color.Black, ZenColor.ListHeaderTextDark);
            DescLabel.SetAppThemeColor (DataListCellLabel.BackgroundColorProperty, ZenColor.GridCellBackground, ZenColor.GridCellBackgroundDark);
            DescLabel.SetBinding (DataListCellLabel.OpacityProperty, new Binding ("GridOpacity"));
            // OnAppearing also writes the item master SKU into this label.
            SkuLabel.SetBinding (DataListCellLabel.TextProperty, new Binding ("polvitemno"));
            // Middle truncation keeps both the start and the end of a long SKU visible.
            SkuLabel.LineBreakMode = LineBreakMode.MiddleTruncation;
            SkuLabel.FontAttributes = FontAttributes.Bold;
            SkuLabel.SetBinding (DataListCellLabel.OpacityProperty, new Binding ("GridOpacity"));
            LocationLabel.SetBinding (DataListCellLabel.TextProperty, new Binding ("polocation"));
            DescLabel.SetBinding (DataListCellLabel.TextProperty, new Binding ("poldesc"));

            Target = new Image
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,                
                Source = "LocationIcon.png"
            };

			ImageStack = new StackLayout ();
			ImageView = new ContentView {
				Content = ImageStack
			};
            try
            {
                ItemImage = new Image { HorizontalOptions = LayoutOptions.Center };
                
                ItemImage.WidthRequest = 75;
                ItemImage.HeightRequest = 75;
                checkmark = new Image
                {
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    Source = "OrangeCheck.png"
                };
                // The checkmark shows only while the view model's Completed is true.
                checkmark.SetBinding (Image.IsVisibleProperty, new Binding ("Completed"));
                // The stack is new here, so the guard holds; the same count check elsewhere keeps
                // the checkmark from being added twice.
                if (ImageStack.Children.Count < 2 )
                {                   
                    ImageStack.Children.Add(ItemImage);
                    // Negative spacing overlays the checkmark on the 75-high image: the checkmark
                    // starts at 75 - 70 = 5 units below the image's top.
                    ImageStack.Spacing = -70;
                    ImageStack.Children.Add(checkmark);
                }
               
            }
            catch (Exception)
            {
            }

			

            itemCard = new ItemCard ();
            // Portrait is only the initial layout; OnAppearing re-runs Setup for the real
            // orientation.
            itemCard.Setup ("Portrait");
			View = itemCard;
		}

        protected override void OnAppearing ()
        {
            base.OnAppearing ();
            ReceivePOViewModel item = (ReceivePOViewModel)BindingContext;
            // QtyLabel's TextColor is bound to TextColor, so completed lines get the theme text
            // color and incomplete lines show a red quantity.
            if (item.Completed)
                item.TextColor = Application.Current.RequestedTheme == OSAppTheme.Dark ? ZenColor.ListHeaderTextDark : Color.Black;
            else
            {
                item.TextColor = Color.Red;
            }
            itemID = item.imasterid;
            SkuLabel.SetValue(DataListCellLabel.TextProperty, ItemMasterDataAccess.GetItemMasterById(itemID).imastersku);
            itemQTY = item.polqty;
            int itemsSetLocationFromWebsite = 0;
            try
            {
                // Stays 0 when the lookup throws, which lets the page-level location picker decide
                // the location in the updateLocation handler.
                itemsSetLocationFromWebsite = ItemMasterWarehouseDataAccess.GetItemsWarehouseLocationID(itemID, App.LoggedInUser.whid);   
             }
            catch
            {

            }

            // Loads the tapped line's purchase order and compares the item at position POCount
            // with this cell's item and line id. A match sets ItemLevelStatus, which stops later
            // updateLocation messages from overwriting the item-level location.
            MessagingCenter.Subscribe<ReceivePOPage, PurchaseOrderLine >(this, "updateItemLevelLocation", (sender, arg) => {
                polId = arg.polid;
                CurrentPOLineTapped = arg;
                PurchaseOrder po = PurchaseOrderDataAccess.GetPurchaseOrder(CurrentPOLineTapped.pohid);
                if (POCount < po.Items.Count)
                {
                    if (po.Items[POCount].polimasterid == itemID && po.Items[POCount].polid == polId)
                    {
                        item.ItemLevelStatus = true; // Set To True If the ItemLocation Was Set
                    }
                }
                POCount += 1;
            });
            // Without a warehouse-level location, copies the page picker's selection into
            // LocationId and polocation unless an item-level location is set. Otherwise it only
            // shows the picker row text for that location id, leaving LocationId unchanged.
            MessagingCenter.Subscribe<ReceivePOPage, string>(this, "updateLocation", (sender, arg) =>
            {
                if (itemsSetLocationFromWebsite <= 0)
                {
                    try
                    {
                        if (!item.ItemLevelStatus)
                        {
                            // A null or non-ComboBoxListData selection throws and is caught, so
                            // the location stays as it was.
                            ComboBoxListData list = (ComboBoxListData)sender.MainLevelLocationPicker.DropDown.SelectedItem;
                            item.LocationId = list.Id;
                            item.polocation = list.RowText;
                        }
                    }
                    catch (Exception) { }
                }
                else
                {
                    // With no matching row, polocation is unchanged; with several matches, the
                    // last one wins.
                    foreach (ComboBoxListData list in sender.MainLevelLocationPicker.ListItems)
                    {
                        if (list.Id == itemsSetLocationFromWebsite)
                        {
                            item.polocation = list.RowText;

                        }
                    }
                }

            });
            itemImg = ItemMasterDataAccess.GetItemImageById(itemID);
            // With companyId 7 and image name a.png, the source becomes the configured base URL
            // followed by /customer/7/images/items/a.png.
            imgsrc = App.Settings.webserviceurl + "/customer/" + companyId + "/images/items/" + itemImg;
            ItemImage.Source = imgsrc;

            // A zero ordered quantity shows a glyph in the icon font; other lines get their
            // original font back.
            if (itemQTY == 0)
            {
                QtyLabel.FontFamily = "GoogleIcons";
                QtyLabel.Text = "\uE576";
            }
            else {
                QtyLabel.FontFamily = qtyFontFamily;
            }

            QtyLabel.FontAttributes = FontAttributes.Bold;

			double updatedQty;
			// When OriginalDelivered differs from polqty, this session's delivery is added:
			// ordered 10, originally delivered 4 and delivered now 3 gives 7. When they are equal,
			// e.g. 10 of 10, OriginalDelivered is shown alone.
			if ( item.OriginalDelivered != item.polqty)
			{
				updatedQty = item.delivered + item.OriginalDelivered;
			}
			else
			{
				updatedQty = item.OriginalDelivered;
			}

			// Passes the delivered total and the ordered quantity to the shared picking-label
			// formatter.
			QuantityLabelUtility.AdjustQtyLabelAfterPicking(QtyLabel, updatedQty, item.polqty);

			// Orientation is read each time the cell appears. Setup and AddChildren get the same
			// orientation string and the children in a fixed order.
			if (DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Landscape)
			{
				itemCard.Setup ("Landscape");
				itemCard.AddChildren ("Landscape", Target, LocationLabel, QtyLabel, SkuLabel, DescLabel, ImageStack);
			}
			else
			{
				itemCard.Setup ("Portrait");
				itemCard.AddChildren ("Portrait", Target, LocationLabel, QtyLabel, SkuLabel, DescLabel, ImageStack);
			}
		}

        /// <summary>
        /// Returns early for transfer-order items with zero ordered quantity. Below the ordered
        /// amount, it removes the checkmark at index 1 (the empty catch covers it being absent),
        /// colors the quantity red and restores full opacity. Otherwise it adds the checkmark once,
        /// dims the card and marks the line completed.
        /// </summary>
        private void CheckPickedItemsLessThanQty (double picked, double qty, ReceivePOViewModel item)
        {
            if(item.TransferOrderItemId > 0 && item.polqty == 0)
            {
                return;
            }
            if (picked < qty) {
                try {
                    ImageStack.Children.RemoveAt (1);
                } catch {}
                QtyLabel.TextColor = Color.Red;
                itemCard.SetAppThemeColor (VisualElement.BackgroundColorProperty, ZenColor.GridCellBackground, ZenColor.GridCellBackgroundDark);
                ItemImage.Opacity = 1;
                DescLabel.Opacity = 1;
                QtyLabel.Opacity = 1;
                SkuLabel.Opacity = 1;
                LocationLabel.Opacity = 1;
                Target.Opacity = 1;
            } else {
                if (ImageStack.Children.Count < 2 )
                {
                    ImageStack.Children.Add(checkmark);
                    itemComplete = true;
                }
                SetItemOpacityOnComplete (itemComplete);
                item.Completed = true;
            }
        }

        /// <summary>
        /// Dims every part of the card to 25% opacity, but only when complete is true and the card
        /// holds more than one child.
        /// </summary>
        private void SetItemOpacityOnComplete (bool complete)
        {
            if (complete && itemCard.Children.Count > 1) {
                ItemImage.Opacity = .25;
                DescLabel.Opacity = .25;
                QtyLabel.Opacity = .25;
                SkuLabel.Opacity = .25;
                LocationLabel.Opacity = .25;
                Target.Opacity = .25;
                complete = false;
            }
        }

    }
}
