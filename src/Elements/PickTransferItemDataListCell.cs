/*
 * A list cell showing one transfer-order allocation to pick: its location, SKU, description,
 * picked/required quantity, expiry, lot and an item image, all laid out by an ItemCard. The
 * constructor builds the controls once. OnAppearing reads the TransferOrderItemAllocation from
 * BindingContext, fills in the texts and the image URL, and subscribes to a PickTOPage message
 * named after the transfer order item id. When a message's ids match this item, the quantity text
 * is rewritten and CheckPickedItemsLessThanQty either fades the cell and adds a check mark or
 * restores it. OnDisappearing removes the subscription under the same name.
 */
using Xamarin.Forms;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Pelviria.Data;
using Pelviria.Lang;
using Pelviria.Rest;

namespace Pelviria.Elements
{
    public class PickTransferItemDataListCell : ViewCell
    {
        protected Task<List<TransferOrderItemAllocation>> _AsyncAction;
        public DataListCellLabel SkuLabel;
        public DataListCellLabel LocationLabel;
        public DataListCellLabel DescLabel;
        public DataListCellLabel ItemLabel;
        public DataListCellLabel ItemIdLabel;
		public DataListCellLabel QtyLabel;
        public DataListCellLabel ExpLabel;
        public DataListCellLabel LotLabel;

        public Image Barcode;
		public Image Target;
		public Image Cart;
        public Image PickHand;

        public Image ItemImage;
		public Image checkmark;

        public ContentView BarcodeView;
        public ContentView ImageStackView;
		public ContentView CartView;
		public ContentView QtyView;

        public StackLayout ImageView;
		public StackLayout LocationView;
		
		private string mItem;
		private int companyId;
		private string imgsrc;
		private string itemImg;
        private string locationName;
		private LocationMini location;
		private int itemID;
		private Double itemQTY;
		private bool itemQTYLessThanPicked = false;
		private bool itemPickedStartedAtZero;
        private bool initialLoad;
        private double totalQty = 0;
		private double remainingQty;
        private ItemCard itemCard;
        /// <summary>
        /// Message name used for subscribing. OnAppearing appends the transfer order item id, so
        /// each cell listens only for its own line. It is kept in a field so that later unsubscribe
        /// calls use the same name.
        /// </summary>
        private string pickItemMessage = "updatePickItem";

        public PickTransferItemDataListCell()
        {
            // Prepare dynamic label text
            mItem = Lexicon.GetConcept("ITEMMASTER");
			// The company id is read once, at construction, and is later used in the item image
			// URL.
			companyId = App.Settings.lastcompanyid;

            // Sku and Quantity Labels //
            SkuLabel = new DataListCellLabel();
            SkuLabel.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);
			QtyLabel = new DataListCellLabel();

            // Location Label //
            LocationLabel = new DataListCellLabel();
            LocationLabel.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);
            LocationLabel.SetAppThemeColor(DataListCellLabel.BackgroundColorProperty, ZenColor.ListCellBackgroundEven, ZenColor.ListCellBackgroundEvenDark);

            // Description Label //
            DescLabel = new DataListCellLabel();
            DescLabel.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);
            DescLabel.SetAppThemeColor(DataListCellLabel.BackgroundColorProperty, ZenColor.ListCellBackgroundEven, ZenColor.ListCellBackgroundEvenDark);

            // Bindings resolve against the BindingContext, which OnAppearing casts to
            // TransferOrderItemAllocation, so these paths name members of that type.
            SkuLabel.SetBinding(Label.TextProperty, "ItemMaster.SKU");
            SkuLabel.LineBreakMode = LineBreakMode.WordWrap;
            SkuLabel.SetAppThemeColor(DataListCellLabel.BackgroundColorProperty, ZenColor.ListCellBackgroundEven, ZenColor.ListCellBackgroundEvenDark);
            SkuLabel.FontAttributes = FontAttributes.Bold;

            // Exp Label //
            ExpLabel = new DataListCellLabel();
            ExpLabel.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);
            ExpLabel.SetAppThemeColor(DataListCellLabel.BackgroundColorProperty, ZenColor.ListCellBackgroundEven, ZenColor.ListCellBackgroundEvenDark);

            // Lot Label //
            LotLabel = new DataListCellLabel();
            LotLabel.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);
            LotLabel.SetAppThemeColor(DataListCellLabel.BackgroundColorProperty, ZenColor.ListCellBackgroundEven, ZenColor.ListCellBackgroundEvenDark);

            // Binds //
            LocationLabel.SetBinding(Label.TextProperty, "Location.Name");
            DescLabel.SetBinding(Label.TextProperty, "ItemMaster.Description");


            checkmark = new Image()
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Source = "OrangeCheck.png"
            };

            Target = new Image()
            {
                Source = "LocationIcon.png"
            };


            LocationView = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { Target, LocationLabel }
            };

            ImageView = new StackLayout();

            ImageStackView = new ContentView
            {
                Content = ImageView
            };

            // The card is set up for portrait here. OnAppearing sets it up again for the
            // orientation current at that moment.
            itemCard = new ItemCard();
            itemCard.Setup("Portrait");

            View = itemCard;

            try
            {
                ItemImage = new Image()
                {
                    HorizontalOptions = LayoutOptions.Center,
                    WidthRequest = 85,
                    HeightRequest = 85
                };
                // ImageView keeps ItemImage at index 0, and once the item is fully picked, the
                // check mark at index 1. CheckPickedItemsLessThanQty depends on that order.
                // Spacing -70 pulls the second child 70 units up, so the check mark overlaps the
                // lower part of the 85-high image.
                if (ImageView.Children.Count < 1)
                {
                    ImageView.Children.Add(ItemImage);
                    ImageView.Spacing = -70;
                }
            }
            catch (Exception e)
            {
                
            }

			QtyLabel.TextColor = Color.Red;
            itemCard.SetAppThemeColor(VisualElement.BackgroundColorProperty, ZenColor.PopupCancelBackground, ZenColor.PopupCancelBackgroundDark);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();


            // Set values to be used or updated from binding context
            TransferOrderItemAllocation item = (TransferOrderItemAllocation)BindingContext;
            itemID = item.ItemMaster.IMasterId;
            itemQTY = item.LineItemQuantity;
            location = item.Location;
            locationName = location.Name;

            // Only the text before the first space of the date's string form is shown, so any time
            // portion after a space is dropped. With no date, the label is cleared, so a reused
            // cell shows no stale value.
            if(item.ExpirationDate != null)
            {
                if (!string.IsNullOrEmpty(item.ExpirationDate.ToString())) 
                    {
                        ExpLabel.Text = "EXP. " + item.ExpirationDate.ToString().Split(" ")[0];
                    }
                else
                    {
                        ExpLabel.Text = "";
                    }
            }
            else
                {
                    ExpLabel.Text = "";
                }

            // An empty lot number also clears the label, again so a reused cell drops the previous
            // item's lot.
            if (item.LotNumber != null && !String.IsNullOrEmpty(item.LotNumber))
            {
                LotLabel.Text = "LOT # " + item.LotNumber;
            }
            else
            {
                LotLabel.Text = "";
            }

            // Both branches set itemQTY to LineItemQuantity, the value already read above.
            // initialLoad only records that an appearance with a result of 1 has happened.
            if (Classes.QuantityLabelUtility.CheckIfItemHasOneLocation(null, item) == 1 && !initialLoad)
            {
                itemQTY = item.LineItemQuantity;
                initialLoad = true;
            }
            else if (Classes.QuantityLabelUtility.CheckIfItemHasOneLocation(null, item) == 1 && initialLoad)
            {
                itemQTY = item.LineItemQuantity;
            }
				
			itemImg = Pelviria.Data.ItemMasterDataAccess.GetItemImageById(itemID);
			
            // The URL is the web service base, then /customer/, the company id, /images/items/,
            // and the file name looked up by item master id, e.g. base +
            // "/customer/12/images/items/" + file.
            imgsrc = App.Settings.webserviceurl + "/customer/" + companyId.ToString() + "/images/items/" + itemImg;
            ItemImage.Source = imgsrc;


            // The Async Action for when an item gets picked on this page
            MessagingCenter.Unsubscribe<PickTOPage, long[]>(this, pickItemMessage);
            pickItemMessage = "updatePickItem" + item.TransferOrderItemId;
            // arg[0] is compared with the item master id and arg[1] with the transfer order item
            // id; both must match. The handler reads item.PickedQuantity when the message arrives,
            // so it shows the captured item's value at that moment.
            MessagingCenter.Subscribe<PickTOPage, long[]>(this, pickItemMessage, (sender, arg) => {

				if(itemID == arg[0] && item.TransferOrderItemId == arg[1])
				{
                    QtyLabel.Text = Classes.QuantityLabelUtility.QtyLabelAdjustment(QtyLabel, item.PickedQuantity) + "/";  
                    QtyLabel.Text += Classes.QuantityLabelUtility.QtyLabelAdjustment(QtyLabel, itemQTY);

                    CheckPickedItemsLessThanQty(item.PickedQuantity, itemQTY);
                }
            });

            // Populate the appropriate text in the left column, or "portrait" column
            QtyLabel.Text = Classes.QuantityLabelUtility.QtyLabelAdjustment(QtyLabel, item.PickedQuantity) + "/";
            QtyLabel.Text += Classes.QuantityLabelUtility.QtyLabelAdjustment(QtyLabel, itemQTY);

            Classes.QuantityLabelUtility.AdjustQtyLabelAfterPicking(QtyLabel, item.PickedQuantity, itemQTY);
            CheckPickedItemsLessThanQty(item.PickedQuantity, itemQTY);

            QtyLabel.FontAttributes = FontAttributes.Bold;
            QtyLabel.SetAppThemeColor(DataListCellLabel.BackgroundColorProperty, ZenColor.ListCellBackgroundEven, ZenColor.ListCellBackgroundEvenDark);



            // The layout follows the display orientation only when the cell appears. Both layouts
            // receive the same eight views.
            if (Xamarin.Essentials.DeviceDisplay.MainDisplayInfo.Orientation == Xamarin.Essentials.DisplayOrientation.Landscape)
            {
                itemCard.Setup("Landscape");
                itemCard.AddChildren("Landscape", Target, LocationLabel, QtyLabel, SkuLabel, DescLabel, ImageView, ExpLabel, LotLabel);
            }
            else
            {
                itemCard.Setup("Portrait");
                itemCard.AddChildren("Portrait", Target, LocationLabel, QtyLabel, SkuLabel, DescLabel, ImageView, ExpLabel, LotLabel);
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Uses the name set in OnAppearing, so exactly this cell's item subscription is
            // removed.
            MessagingCenter.Unsubscribe<PickTOPage, long[]>(this, pickItemMessage);
        }
		/// <summary>
		/// A picked amount below the required amount means still open: red quantity, no check mark,
		/// full opacity. Anything else counts as complete: theme text colour, check mark and 0.25
		/// opacity. For example, 3 of 5 is open, while 5 of 5 or 0 of 0 is complete. ExpLabel and
		/// LotLabel keep their opacity in both cases.
		/// </summary>
		private void CheckPickedItemsLessThanQty(Double picked, Double qty)
		{ 
			// Check if Items Picked are less than quantity
			if (picked < qty) 
			{ 
				// Remove Check Mark
				try{
                    // Index 1 is the check mark. When it is absent, RemoveAt throws and the
                    // exception is swallowed, so an open item with no mark is left as it is.
                    ImageView.Children.RemoveAt(1);
				}
                catch (Exception e) { }

				QtyLabel.TextColor = Color.Red;
                // In the open case the card background changes from the constructor's popup-cancel
                // colour to the grid-cell colour. The complete branch leaves the background
                // unchanged.
                itemCard.SetAppThemeColor(VisualElement.BackgroundColorProperty, ZenColor.GridCellBackground, ZenColor.GridCellBackgroundDark);
                ItemImage.Opacity = 1;
                DescLabel.Opacity = 1;
                QtyLabel.Opacity = 1;
                SkuLabel.Opacity = 1;
                LocationLabel.Opacity = 1;
                Target.Opacity = 1;
			}	
			else
			{
                QtyLabel.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);
                // The count check keeps repeated messages or appearances from adding a second
                // check mark.
                if (ImageView.Children.Count < 2) {

					// Add the Check mark only if one doesn't exist
                    ImageView.Children.Add(checkmark);
				}

                try{
                    ItemImage.Opacity = .25;
					DescLabel.Opacity = .25;
					QtyLabel.Opacity = .25;
					SkuLabel.Opacity = .25;
					LocationLabel.Opacity = .25;
					Target.Opacity = .25;
                }
                catch (Exception e) { }
			}
		}
     
	}// End of PickTransferItemDataListCell class




} // End Pelviria.Elements
