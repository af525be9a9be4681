/*
 * Two list cells display an item bound as ItemMaster during a cycle count. CycleCountItemListCell
 * builds its labels and image once in the constructor. On each OnAppearing it reads the bound
 * item, points the image at a URL built from settings and the stored image name, colours the row
 * by its Anomaly value, and fills a SimpleItemCard for the current orientation on the main thread.
 * CycleCountItemListMiniCell lays serial, lot, expiry and expected values in a four-column grid.
 * On OnAppearing it collapses the columns that do not fit the item's tracking data and announces
 * the chosen layout through MessagingCenter.
 */
using System;
using Xamarin.Forms;
using Pelviria.Rest;
using Pelviria.Data;
using Xamarin.Essentials;
using ItemMaster = Pelviria.Rest.ItemMaster;

namespace Pelviria.Elements
{
	/// <summary>
	/// Row cell for one counted item; controls are created once per cell instance, so everything
	/// that depends on the bound item is applied in OnAppearing rather than in the constructor.
	/// </summary>
	public class CycleCountItemListCell: ViewCell
	{

		public DataListCellLabel colOne;
		public DataListCellLabel colTwo;
		public DataListCellLabel colThree;
		public DataListCellLabel colFour;
		public DataListCellLabel colFive;
		public DataListCellLabel colSix;
		public DataListCellLabel colSeven;

		public DataListCellLabel colOneHeader;
		public DataListCellLabel colTwoHeader;
		public DataListCellLabel colThreeHeader;
		public DataListCellLabel colFourHeader;
		public DataListCellLabel colFiveHeader;
		public DataListCellLabel colSixHeader;

		public DataListCellLabel expected;
		public DataListCellLabel foundLabel;

		public ContentView cv;
		public ContentView cvTwo;
		public ContentView cvHeader;
		public ContentView cvTwoHeader;
		public ContentView cvThree;
		public ContentView cvFour;
		public ContentView cvFive;

		private Image colFourI;

		private Image colFiveI;

		private Image colSixI;

		private Image colSevenI;

		private Image ItemImage;

		/// <summary>
		/// Localized captions, each fetched once by App.GetString in the constructor.
		/// </summary>
		private string mSKU;

		private string mDescription;

		private string mUOM;

		private string mLotNumber;

		private string mExp;

		private string mSerialNumber;

		bool alreadySubscribed = false;

		private SimpleItemCard grid;

		private StackLayout ImageStack;

		private string imgsrc;

		private string itemImg;

		private int itemID;

		private int companyId;

		public CycleCountItemListCell()
		{

			mSKU = App.GetString("SKU");
			mDescription = App.GetString("Description");
			mUOM = App.GetString("UOM");
			mLotNumber = App.GetString("LotNumber");
			mExp = App.GetString("Exp");
			mSerialNumber = App.GetString("SerialNumber");
			// The company id is read once at construction, so image URLs built later by this cell
			// keep using the company that was current when the cell was created.
			companyId = App.Settings.lastcompanyid;
			grid = new SimpleItemCard();

			// Gives the card an initial portrait layout; OnAppearing calls Setup again with the
			// orientation that is actual when the cell is shown.
			grid.Setup("Portrait");



			colOne = new DataListCellLabel();
			colOne.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);
			colOne.SetAppThemeColor(VisualElement.BackgroundColorProperty, ZenColor.GridCellBackground, ZenColor.ListCellBackgroundEvenDark);
			// Middle truncation keeps both the start and the end of a long SKU visible, replacing
			// the middle with an ellipsis.
			colOne.LineBreakMode = LineBreakMode.MiddleTruncation;

			colTwo = new DataListCellLabel();
			colTwo.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);
			colTwo.SetAppThemeColor(VisualElement.BackgroundColorProperty, ZenColor.GridCellBackground, ZenColor.ListCellBackgroundEvenDark);
			colTwo.LineBreakMode = LineBreakMode.TailTruncation;
			colTwo.MaxLines = 1;

			colThree = new DataListCellLabel();
			colThree.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);
			colThree.SetAppThemeColor(VisualElement.BackgroundColorProperty, ZenColor.GridCellBackground, ZenColor.ListCellBackgroundEvenDark);

			colFour = new DataListCellLabel();
			colFour.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);
			colFour.SetAppThemeColor(VisualElement.BackgroundColorProperty, ZenColor.GridCellBackground, ZenColor.ListCellBackgroundEvenDark);

			colFive = new DataListCellLabel();
			colFive.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);
			colFive.SetAppThemeColor(VisualElement.BackgroundColorProperty, ZenColor.GridCellBackground, ZenColor.ListCellBackgroundEvenDark);

			colSix = new DataListCellLabel();
			colSix.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);
			colSix.SetAppThemeColor(VisualElement.BackgroundColorProperty, ZenColor.GridCellBackground, ZenColor.ListCellBackgroundEvenDark);

			colSeven = new DataListCellLabel();
			colSeven.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);
			colSeven.SetAppThemeColor(VisualElement.BackgroundColorProperty, ZenColor.GridCellBackground, ZenColor.ListCellBackgroundEvenDark);



			expected = new DataListCellLabel();
			expected.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);
			expected.SetAppThemeColor(VisualElement.BackgroundColorProperty, ZenColor.GridCellBackground, ZenColor.ListCellBackgroundEvenDark);

			foundLabel = new DataListCellLabel();
			foundLabel.SetAppThemeColor(VisualElement.BackgroundColorProperty, ZenColor.GridCellBackground, ZenColor.ListCellBackgroundEvenDark);
			foundLabel.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);
            // Fixed caption rather than a binding: the Lexicon value for CYCLECOUNT/CCFFOUND with
            // a colon appended, so a field value of Found shows as Found:.
            foundLabel.Text = String.Format("{0}:", Lang.Lexicon.GetField("CYCLECOUNT", "CCFFOUND"));

			cv = new ContentView();
			cv.Content = colOne;
			cv.SetAppThemeColor(VisualElement.BackgroundColorProperty, ZenColor.GridCellBackground, ZenColor.ListCellBackgroundEvenDark);
			cv.Padding = new Thickness(5, 0, -2, 0);


			// These bindings resolve against the bound item's SKU, Description and FoundString
			// properties; a property the item lacks leaves its label blank rather than throwing.
			colOne.SetBinding(Label.TextProperty, "SKU");
			colOne.FontAttributes = FontAttributes.Bold;
			colTwo.SetBinding(Label.TextProperty, "Description");
			expected.SetBinding(Label.TextProperty, "FoundString");
			expected.FontAttributes = FontAttributes.Bold;




			ImageStack = new StackLayout();
			ItemImage = new Image
			{
				HorizontalOptions = LayoutOptions.Center,
				WidthRequest = 75,
				HeightRequest = 75
			};
			// ImageStack was created just above, so this test always passes and the image is added
			// exactly once per cell.
			if (ImageStack.Children.Count < 1)
			{
				ImageStack.Children.Add(ItemImage);
			}
			// The card becomes the cell's root view here, but its children are only placed when
			// OnAppearing runs AddChildren.
			View = grid;

		}


		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();

		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			// Requires a non-null ItemMaster binding context: another type throws
			// InvalidCastException at the cast, and a null context fails on the IMasterId read
			// just after.
			ItemMaster ccli = (ItemMaster)BindingContext;
			this.itemID = ccli.IMasterId;
			itemImg = ItemMasterDataAccess.GetItemImageById(itemID);
			// With base URL B, company 12 and image name a.png, the source becomes
			// B/customer/12/images/items/a.png; an empty image name leaves the path ending in
			// items/.
			imgsrc = App.Settings.webserviceurl + "/customer/" + companyId + "/images/items/" + itemImg;
			// The string converts implicitly to an ImageSource: an absolute non-file URI loads
			// from the network, and any other text is treated as a file name.
			ItemImage.Source = this.imgsrc;
			// The else branch matters because the same cell may show a normal item after an
			// anomalous one; without resetColor the highlight would stay on the row.
			if (ccli.Anomaly != 0)
			{
				SetAnomalyColors();
			}
            else
            {
                resetColor();
            }
			// Orientation is read when the queued action runs on the main thread, and Setup must
			// come before AddChildren with the same mode string so the children fit that layout.
			Device.BeginInvokeOnMainThread(() =>
			   {
				   if (DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Portrait)
				   {
					   grid.Setup("Portrait");
					   grid.AddChildren("Portrait", ImageStack, colOne, colTwo, foundLabel, expected);

				   }
				   else
				   {
					   grid.Setup( "Landscape");
					   grid.AddChildren("Landscape", ImageStack, colOne, colTwo, foundLabel, expected);
				   }


			   });


		}

		/// <summary>
		/// Assigns the same fixed colours in light and dark themes, so a highlighted row looks
		/// identical in both until resetColor restores the theme-dependent values.
		/// </summary>
		private void SetAnomalyColors()
		{
			grid.BackgroundColor = ZenColor.CycleCountAnomaly;
			colOne.BackgroundColor = ZenColor.CycleCountAnomaly;
			colOne.TextColor = ZenColor.LabelTextDark;
			colTwo.BackgroundColor = ZenColor.CycleCountAnomaly;
			colTwo.TextColor = ZenColor.LabelTextDark;
			foundLabel.BackgroundColor = ZenColor.CycleCountAnomaly;
			foundLabel.TextColor = ZenColor.LabelTextDark;
			expected.BackgroundColor = ZenColor.CycleCountAnomaly;
			expected.TextColor = ZenColor.LabelTextDark;
		}
        /// <summary>
        /// Restores the constructor's theme colours; the card itself uses GridCellBackgroundDark in
        /// dark mode while the labels use ListCellBackgroundEvenDark.
        /// </summary>
        private void resetColor()
        {
            grid.SetAppThemeColor(VisualElement.BackgroundColorProperty, ZenColor.GridCellBackground, ZenColor.GridCellBackgroundDark);
            colOne.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);
            colOne.SetAppThemeColor(VisualElement.BackgroundColorProperty, ZenColor.GridCellBackground, ZenColor.ListCellBackgroundEvenDark);
            colTwo.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);
            colTwo.SetAppThemeColor(VisualElement.BackgroundColorProperty, ZenColor.GridCellBackground, ZenColor.ListCellBackgroundEvenDark);
            expected.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);
            expected.SetAppThemeColor(VisualElement.BackgroundColorProperty, ZenColor.GridCellBackground, ZenColor.ListCellBackgroundEvenDark);
            foundLabel.SetAppThemeColor(VisualElement.BackgroundColorProperty, ZenColor.GridCellBackground, ZenColor.ListCellBackgroundEvenDark);
            foundLabel.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);
        }

		/// <summary>
		/// The null check lets the cell disappear without a bound item; message names carry the SKU
		/// as a suffix, so SKU A1 unsubscribes from CycleDataShowCheckboxA1 and
		/// CycleDataHideCheckboxA1.
		/// </summary>
		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			ItemMaster ccli = (ItemMaster)BindingContext;

			if (ccli != null)
			{
				alreadySubscribed = false;
				MessagingCenter.Unsubscribe<CycleCountDetailPage>(this, "CycleDataShowCheckbox" + ccli.SKU);
				MessagingCenter.Unsubscribe<CycleCountDetailPage>(this, "CycleDataHideCheckbox" + ccli.SKU);
			}
		}
	}

	/// <summary>
	/// Compact row showing one serial, lot or expiry entry; OnAppearing hides the columns that do
	/// not apply to the bound item.
	/// </summary>
	public class CycleCountItemListMiniCell : ViewCell
	{
		public DataListCellLabel colOne;
		public DataListCellLabel colTwo;
		public DataListCellLabel colThree;
		public DataListCellLabel colFour;

		public DataListCellLabel colOneHeader;
		public DataListCellLabel colTwoHeader;
		public DataListCellLabel colThreeHeader;
		public DataListCellLabel colFourHeader;

		public ContentView cv;
		public ContentView cvHeader;

		private string mSerial;

		private string mLotNumber;

		private string mExp;

		private string mExpected;

		bool alreadySubscribed = false;

		DataListCellGrid grid;

		public CycleCountItemListMiniCell()
		{
			mSerial = App.GetString("SerialNumber");
			mLotNumber = App.GetString("LotNumber");
			mExp = App.GetString("Expiry");
			mExpected = App.GetString("Expected");

			grid = new DataListCellGrid();
			// Four equal star columns as the starting layout; OnAppearing resets them to this
			// state and then sets the unused ones to zero width.
			grid.ColumnDefinitions = new ColumnDefinitionCollection
			{
				new ColumnDefinition {Width = new GridLength(1,  GridUnitType.Star)},
				new ColumnDefinition {Width = new GridLength(1,  GridUnitType.Star)},
				new ColumnDefinition {Width = new GridLength(1,  GridUnitType.Star)},
				new ColumnDefinition {Width = new GridLength(1,  GridUnitType.Star)}
			};
			grid.RowDefinitions = new RowDefinitionCollection
			{
				new RowDefinition {Height = new GridLength(1,  GridUnitType.Star)},

			};
			grid.ColumnSpacing = 0;
			grid.RowSpacing = -1;

			// Header labels carrying the localized captions for the four columns; only
			// colOneHeader is placed in a container here, inside cvHeader.
			colOneHeader = new DataListCellLabel();
			colOneHeader.Text = mSerial;
			colOneHeader.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.White, ZenColor.ListCellBackgroundEvenDark);
			colOneHeader.FontAttributes = FontAttributes.Bold;
			colTwoHeader = new DataListCellLabel();
			colTwoHeader.Text = mLotNumber;
			colTwoHeader.FontAttributes = FontAttributes.Bold;
			colTwoHeader.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.White, ZenColor.ListCellBackgroundEvenDark);
			colThreeHeader = new DataListCellLabel();
			colThreeHeader.Text = mExp;
			colThreeHeader.FontAttributes = FontAttributes.Bold;
			colThreeHeader.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.White, ZenColor.ListCellBackgroundEvenDark);
			colFourHeader = new DataListCellLabel();
			colFourHeader.Text = mExpected;
			colFourHeader.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.White, ZenColor.ListCellBackgroundEvenDark);
			colFourHeader.FontAttributes = FontAttributes.Bold;



			cvHeader = new ContentView();
			cvHeader.Content = colOneHeader;
			cvHeader.Padding = new Thickness(5, 0, -2, 0);
			colOne = new DataListCellLabel();
			colOne.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);
			colOne.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.White, ZenColor.ListCellBackgroundEvenDark);
			colTwo = new DataListCellLabel();
			colTwo.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);
			colTwo.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.White, ZenColor.ListCellBackgroundEvenDark);
			colThree = new DataListCellLabel();
			colThree.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);
			colThree.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.White, ZenColor.ListCellBackgroundEvenDark);
			colFour = new DataListCellLabel();
			colFour.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);
			colFour.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.White, ZenColor.ListCellBackgroundEvenDark);
			cv = new ContentView();
			cv.Content = colOne;
			cv.Padding = new Thickness(5, 0, -2, 0);
			// Expected starts hidden and is shown only by the last branch in OnAppearing.
			colFour.IsVisible = false;


			var itemIdLabel = new DataListCellLabel();
			itemIdLabel.SetBinding(Label.TextProperty, "IMasterId");
			colOne.SetBinding(Label.TextProperty, "Serial");
			colTwo.SetBinding(Label.TextProperty, "LotNumber");
			colThree.SetBinding(Label.TextProperty, "ExpirationDate");
			colFour.SetBinding(Label.TextProperty, "Expected");

			// Column 0 holds the padded wrapper cv rather than colOne directly, so hiding that
			// column means hiding cv as well as colOne.
			grid.Children.Add(cv, 0, 0);
			grid.Children.Add(colTwo, 1, 0);
			grid.Children.Add(colThree, 2, 0);
			grid.Children.Add(colFour, 3, 0);


			View = grid;

		}


		/// <summary>
		/// The flag limits the subscription to one per cell instance, even though the binding
		/// context changes each time the cell is reused; the handler re-reads BindingContext so it
		/// sees the current item rather than the first one.
		/// </summary>
		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();

			if (!alreadySubscribed)
			{
				ItemMaster ccli = (ItemMaster)BindingContext;

				if (ccli != null)
				{
					alreadySubscribed = true;
					MessagingCenter.Subscribe<CycleCountDetailPage>(this, "CycleDataItemSelected", (sender) =>
					{
						ccli = (ItemMaster)BindingContext;
						Device.BeginInvokeOnMainThread(() =>
					   {
						   return;
					   });
					});
				}
			}
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			// The context may be null here; the queued action checks it and leaves the grid
			// unchanged in that case.
			ItemMaster ccli = (ItemMaster)BindingContext;

			Device.BeginInvokeOnMainThread(() =>
			   {
				   //Change grid for serial/lot
				   if (ccli != null)
				   {
					   // Replaces the bound raw value with month/day/four-digit-year text; a null
					   // expiration formats as an empty string.
					   colThree.Text = string.Format("{0:MM/dd/yyyy}", ccli.ExpirationDate);
					   // Every column and label is first reset to equal width and visible, so
					   // widths collapsed for a previously bound item do not carry over to this
					   // one.
					   for (int i = 0; i < 4; i++)
					   {
						   grid.ColumnDefinitions[i].Width = new GridLength(1, GridUnitType.Star);
					   }
					   colOne.IsVisible = true;
					   cv.IsVisible = true;
					   colTwo.IsVisible = true;
					   colThree.IsVisible = true;
					   colFour.IsVisible = false;
					   // Branches are tested in order and the first match wins: a non-empty Serial
					   // keeps only column 0, whatever lot or expiry the item also has.
					   if ((ccli.Serial != null) && (ccli.Serial != ""))
					   {
						   grid.ColumnDefinitions[1].Width = new GridLength(0, GridUnitType.Star);
						   grid.ColumnDefinitions[2].Width = new GridLength(0, GridUnitType.Star);
						   grid.ColumnDefinitions[3].Width = new GridLength(0, GridUnitType.Star);
						   colTwo.IsVisible = false;
						   colThree.IsVisible = false;
						   colFour.IsVisible = false;
						   // Each branch sends a distinct message name, numbered 1 to 5 in branch
						   // order, so subscribers can match their header layout to the columns
						   // this row shows.
						   MessagingCenter.Send<CycleCountItemListMiniCell>(this, "CycleDataItemHeaderChanged1");
					   }
					   else if (((ccli.ExpirationDate != null) && (ccli.LotNumber != null)) && (ccli.LotNumber != ""))
					   {
						   grid.ColumnDefinitions[0].Width = new GridLength(0, GridUnitType.Star);
						   grid.ColumnDefinitions[3].Width = new GridLength(0, GridUnitType.Star);
						   colOne.IsVisible = false;
						   cv.IsVisible = false;
						   colFour.IsVisible = false;
						   MessagingCenter.Send<CycleCountItemListMiniCell>(this, "CycleDataItemHeaderChanged2");
					   }
					   else if ((ccli.LotNumber != null) && (ccli.LotNumber != ""))
					   {
						   grid.ColumnDefinitions[0].Width = new GridLength(0, GridUnitType.Star);
						   grid.ColumnDefinitions[2].Width = new GridLength(0, GridUnitType.Star);
						   grid.ColumnDefinitions[3].Width = new GridLength(0, GridUnitType.Star);
						   colOne.IsVisible = false;
						   cv.IsVisible = false;
						   colThree.IsVisible = false;
						   colFour.IsVisible = false;
						   MessagingCenter.Send<CycleCountItemListMiniCell>(this, "CycleDataItemHeaderChanged3");
					   }
					   else if ((ccli.ExpirationDate != null))
					   {
						   grid.ColumnDefinitions[0].Width = new GridLength(0, GridUnitType.Star);
						   grid.ColumnDefinitions[1].Width = new GridLength(0, GridUnitType.Star);
						   grid.ColumnDefinitions[3].Width = new GridLength(0, GridUnitType.Star);
						   colOne.IsVisible = false;
						   cv.IsVisible = false;
						   colTwo.IsVisible = false;
						   colFour.IsVisible = false;
						   MessagingCenter.Send<CycleCountItemListMiniCell>(this, "CycleDataItemHeaderChanged4");
					   }
					   else
					   {
						   grid.ColumnDefinitions[0].Width = new GridLength(0, GridUnitType.Star);
						   grid.ColumnDefinitions[1].Width = new GridLength(0, GridUnitType.Star);
						   grid.ColumnDefinitions[2].Width = new GridLength(0, GridUnitType.Star);
						   colOne.IsVisible = false;
						   cv.IsVisible = false;
						   colTwo.IsVisible = false;
						   colThree.IsVisible = false;
						   colFour.IsVisible = true;
						   MessagingCenter.Send<CycleCountItemListMiniCell>(this, "CycleDataItemHeaderChanged5");
					   }
				   }
			   });
		}
	}
}
