/*
 * Draws one CustomerOrderItemAllocation in a picking list as an ItemCard showing location, SKU,
 * description, image, expiry, lot and a "picked/required" quantity. The constructor creates the
 * labels and images once. OnAppearing fills them from the binding context, loads the item image,
 * subscribes to a per-item PickCOPage message that refreshes the quantity, and lays the children
 * out for the current orientation. OnDisappearing drops that subscription.
 * CheckPickedItemsLessThanQty switches the cell between an open state (red quantity, full opacity)
 * and a done state (checkmark, faded to 0.25).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;

using Android.OS;
using Xamarin.Forms;
using Xamarin.Essentials;

using Pelviria.Rest;

using DataAccess = Pelviria.Data.ItemMasterDataAccess;
using Pelviria.Lang;
using Pelviria.Classes;

namespace Pelviria.Elements
{
	public class PickItemDataListCell : ViewCell
	{
		protected Task<List<CustomerOrderItemAllocation>> _AsyncAction;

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
		string mItem;

		ItemCard itemCard;

		int companyId;
		String imgsrc;
		String itemImg;
		string locationName;
		LocationMini location;
		int itemID;
		string pickItemMessage;
		
		double itemQTY;
		double itemPickedQty;
		DisplayInfo mainDisplay;
		DisplayOrientation currentOrientation;
		bool OrientationChanged;
		bool initialLoading;
		bool itemQTYLessThanPicked;
		bool itemPickedStartedAtZero;

		double totalQty;
		double remainingQty;

		public PickItemDataListCell() : base()
		{
			mItem = Lexicon.GetConcept("ITEMMASTER");
			companyId = App.Settings.lastcompanyid;
			itemQTYLessThanPicked = false;
			totalQty = 0;

			SkuLabel = new DataListCellLabel();
			SkuLabel.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);

			QtyLabel = new DataListCellLabel();
			QtyLabel.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);
			QtyLabel.Text = "";
			QtyLabel.VerticalTextAlignment = TextAlignment.Start;

			LocationLabel = new DataListCellLabel();
			LocationLabel.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);
			LocationLabel.SetAppThemeColor(VisualElement.BackgroundColorProperty, ZenColor.ListCellBackgroundEven, ZenColor.ListCellBackgroundEvenDark);

			DescLabel = new DataListCellLabel();
			DescLabel.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);
			DescLabel.MaxLines = 3;
			DescLabel.LineBreakMode = LineBreakMode.TailTruncation;
			DescLabel.VerticalOptions = LayoutOptions.Start;

			// SKU, location name and description come from bindings on the binding context;
			// expiry, lot and quantity are set in code in OnAppearing.
			SkuLabel.SetBinding(Label.TextProperty, "ItemMaster.SKU");
			SkuLabel.LineBreakMode = LineBreakMode.MiddleTruncation;
			SkuLabel.SetAppThemeColor(VisualElement.BackgroundColorProperty, ZenColor.ListCellBackgroundEven, ZenColor.ListCellBackgroundEvenDark);
			SkuLabel.FontAttributes = FontAttributes.Bold;

			ExpLabel = new DataListCellLabel();
			ExpLabel.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);
			ExpLabel.SetAppThemeColor(VisualElement.BackgroundColorProperty, ZenColor.ListCellBackgroundEven, ZenColor.ListCellBackgroundEvenDark);
			LotLabel = new DataListCellLabel();
			LotLabel.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);
			LotLabel.SetAppThemeColor(VisualElement.BackgroundColorProperty, ZenColor.ListCellBackgroundEven, ZenColor.ListCellBackgroundEvenDark);

			LocationLabel.SetBinding(Label.TextProperty, "Location.Name");
			DescLabel.SetBinding(Label.TextProperty, "ItemMaster.Description");
			DescLabel.SetAppThemeColor(VisualElement.BackgroundColorProperty, ZenColor.ListCellBackgroundEven, ZenColor.ListCellBackgroundEvenDark);

			checkmark = new Image() { HorizontalOptions = LayoutOptions.CenterAndExpand, Source = "OrangeCheck.png" };

			Target = new Image { Source = "LocationIcon.png" };

			LocationView = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				Children =
				{
					Target, LocationLabel
				}
			};

			// ImageView holds the item image at index 0 and, once the pick is done, the checkmark
			// at index 1. The negative spacing pulls the checkmark up over the 75-high image.
			ImageView = new StackLayout();
			ImageStackView = new ContentView { Content = ImageView };

			itemCard = new ItemCard();
			itemCard.Setup("Portrait");

			// The ItemCard is the cell's whole view; its children are only added in OnAppearing,
			// after the orientation is known.
			View = itemCard;

			try
			{
				ItemImage = new Image { HorizontalOptions = LayoutOptions.Center, WidthRequest = 75, HeightRequest = 75 };
				if (ImageView.Children.Count < 1)
				{
					ImageView.Children.Add(ItemImage);
					ImageView.Spacing = -70;
				}
			}
			catch (System.Exception)
			{
				
			}

			QtyLabel.TextColor = Color.Red;

			itemCard.SetAppThemeColor(VisualElement.BackgroundColorProperty, ZenColor.PopupCancelBackground, ZenColor.PopupCancelBackgroundDark);
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();

			// The binding context must be a CustomerOrderItemAllocation with a non-null ItemMaster
			// and Location. Any other type makes the cast throw InvalidCastException, and a null
			// Location throws when its Name is read.
			var item = (CustomerOrderItemAllocation)BindingContext;
			
			itemID = item.ItemMaster.IMasterId;

			itemQTY = (item.LineItemQuantity);

			location = item.Location;
			locationName = location.Name;
			if (item.ExpirationDate != null)
			{
				if (!string.IsNullOrEmpty(item.ExpirationDate.ToString()))
				{
					// Only the text before the first space of ToString is kept, so a value
					// rendered as a date followed by a time shows just the date.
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

			if (item.LotNumber != null && !string.IsNullOrEmpty(item.LotNumber))
			{
				LotLabel.Text = "LOT # " + item.LotNumber;
			}
			else
			{
				LotLabel.Text = "";
			}

			// When CheckIfItemHasOneLocation returns 1, the required quantity is read again from
			// LineItemQuantity; initialLoading records the first time this happens for this cell.
			if (QuantityLabelUtility.CheckIfItemHasOneLocation(item, null) == 1 && !initialLoading)
			{
				itemQTY = item.LineItemQuantity;
				initialLoading = true;
			}
			else if (QuantityLabelUtility.CheckIfItemHasOneLocation(item, null) == 1 && initialLoading)
			{
				itemQTY = item.LineItemQuantity;
			}

			itemImg = DataAccess.GetItemImageById(itemID);

			// The image URL joins the web service URL, the company id and the file name returned
			// by GetItemImageById.
			imgsrc = App.Settings.webserviceurl + "/customer/" + companyId.ToString() + "/images/items/" + itemImg;

			ItemImage.Source = imgsrc;

			// OnAppearing can run more than once for one cell, so the previous key is unsubscribed
			// first; otherwise the cell would keep receiving updates for an earlier item.
			if (pickItemMessage != null)
			{
				MessagingCenter.Unsubscribe<PickCOPage, Int64[]>(this, pickItemMessage);
			}
			// The key joins the item master id and the order item id, so ids 12 and 345 give
			// "updatePickItem12345", the same key as 123 and 45. The handler therefore also
			// compares both ids from the message before acting.
			pickItemMessage = $"updatePickItem{itemID}{item.CustomerOrderItemId}";

			MessagingCenter.Subscribe<PickCOPage, Int64[]>(this, pickItemMessage, (sender, arg) =>
			{
				if ((itemID == arg[0]) && (item.CustomerOrderItemId == arg[1]))
				{
					// The handler reads PickedQuantity again from the captured item, then rebuilds
					// the "picked/required" text and the done or open styling.
					QtyLabel.Text = $"{QuantityLabelUtility.QtyLabelAdjustment(QtyLabel, item.PickedQuantity)}/";
					QtyLabel.Text += QuantityLabelUtility.QtyLabelAdjustment(QtyLabel, itemQTY);

					CheckPickedItemsLessThanQty(item.PickedQuantity, itemQTY);
				}
			});

			QtyLabel.Text = $"{QuantityLabelUtility.QtyLabelAdjustment(QtyLabel, item.PickedQuantity)}/";
			QtyLabel.Text += QuantityLabelUtility.QtyLabelAdjustment(QtyLabel, itemQTY);

			QuantityLabelUtility.AdjustQtyLabelAfterPicking(QtyLabel, item.PickedQuantity, itemQTY);
			CheckPickedItemsLessThanQty(item.PickedQuantity, itemQTY);
			QtyLabel.FontAttributes = FontAttributes.Bold;
			QtyLabel.SetAppThemeColor(VisualElement.BackgroundColorProperty, ZenColor.ListCellBackgroundEven, ZenColor.ListCellBackgroundEvenDark);

			// The layout is chosen from the orientation at the moment the cell appears.
			if (DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Landscape)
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

			// pickItemMessage is null if the cell never subscribed; the fallback gives Unsubscribe
			// a non-null name. Clearing the field stops the next OnAppearing from unsubscribing
			// again.
			MessagingCenter.Unsubscribe<PickCOPage, Int64[]>(this, pickItemMessage ?? "updatePickItem");
			pickItemMessage = null;
		}

		/// <summary>
		/// For example, 2 picked of 5 leaves the cell open, while 5 of 5, or 6 of 5, marks it done.
		/// </summary>
		private void CheckPickedItemsLessThanQty(double picked, double qty)
		{
			if (picked < qty)
			{
				try
				{
					// This removes the checkmark. When only the image is present, RemoveAt throws,
					// and the exception is caught so an open cell stays unchanged.
					ImageView.Children.RemoveAt(1);
				}
				catch (System.Exception)
				{
					
				}

				QtyLabel.TextColor = Color.Red;
				itemCard.SetAppThemeColor(VisualElement.BackgroundColorProperty, ZenColor.ListCellBackgroundEven, ZenColor.ListCellBackgroundEvenDark);
				ItemImage.Opacity = 1;
				DescLabel.Opacity = 1;
				QtyLabel.Opacity = 1;
				SkuLabel.Opacity = 1;
				LocationLabel.Opacity = 1;
				Target.Opacity = 1;
			}
			else
			{
				// In the done state the quantity goes from red back to the theme's normal text
				// color.
				QtyLabel.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);
				
				// The count check stops a repeated update from adding the checkmark a second time.
				if (ImageView.Children.Count < 2)
				{
					ImageView.Children.Add(checkmark);
				}

				try
				{
					ItemImage.Opacity = .25;
					DescLabel.Opacity = .25;
					QtyLabel.Opacity = .25;
					SkuLabel.Opacity = .25;
					LocationLabel.Opacity = .25;
					Target.Opacity = .25;
				}
				catch (System.Exception)
				{
					
				}
			}
		}
	}
}
