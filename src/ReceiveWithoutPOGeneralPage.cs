/*
 * Builds the first page of a receive-without-purchase-order flow. The user enters an optional
 * receipt number, picks a supplier from a modal popup list, picks a warehouse (shown only to
 * administrators) and picks a receive location from a searchable combo box that also accepts
 * scanned "LOC+" codes. Choices are kept in fields, many of them static, and copied into static
 * controls of ReceiveWithoutPOItemsPage and ReceiveWithoutPOConfirmPage. Confirming a supplier
 * adds those two pages to the parent carousel, so it must happen before Next can succeed. Next
 * checks the supplier, warehouse and location in that order, moves the carousel forward and sends
 * "updateLocationsInList".
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.SimpleAudioPlayer;
using Xamarin.Essentials;
using Xamarin.Forms;
using Pelviria.Data;
using Pelviria.Elements;
using Pelviria.Lang;
using Pelviria.Views;
using Pelviria.Views.Elements;
using Pelviria.Views.Elements.DataLists.Cells;

namespace Pelviria
{
	/// <summary>
	/// This page lives inside a carousel. The Next command casts Parent to CarouselPage, and the
	/// supplier OK handler casts it to ReceiveWithoutPOPage.
	/// </summary>
	public class ReceiveWithoutPOGeneralPage : ContentPage
	{
		private string mAcceptDelivery;
		private string mReceiveWithoutPO;
		private string mNext;
		private string mSupplier;
		private string mReceiptNo;
		private string mWarehouse;
		private string mSelectSupplier;
		private string mSelectWarehouse;
		private string mSelectLocation;
		private string mNoLocationError;
		private string mLocation;
		private string mOk;
		private string mNoWarehouseError;
		private string mNoSupplierError;
		private string mLocationNotFound;
		private string mScanOrSearchLocation;

		public DialogInputLabel ReceiptLabel;
		public DialogInputLabel SupplierLabel;
		public DialogInputLabel WarehouseLabel;
		public static Picker Warehouse;
		public static ListView Supplier;
		public static InputEntry Receipt;
		public static InputRowPicker LocationRow;
		private ComboBox<ComboBoxListData> locationComboBox;

		/// <summary>
		/// Zero means no location is chosen, and Next refuses it. This is static and the
		/// constructor does not reset it, so a value from an earlier instance stays until the
		/// default location or a tap replaces it.
		/// </summary>
		public static int ReceiveLocationId;
		/// <summary>
		/// Stays 0 until the supplier popup's OK button confirms a row. Next refuses 0.
		/// </summary>
		public int SupplierId;
		/// <summary>
		/// Set only by the warehouse picker's SelectedIndexChanged handler, from the warehouses
		/// list at the same index.
		/// </summary>
		public static int WarehouseId;
		private List<InvLocation> ReceiveInLocations;
		/// <summary>
		/// These three are static, and each construction of this page replaces them with a new
		/// empty receipt and empty lists.
		/// </summary>
		public static Receipt receipt;
		public static List<ReceivedNoPoItem> receivedItems;
		public static List<ReceivedNoPoSerial> receivedSerials;
		private StackLayout WarehouseRow;
		public static string locationName = null;
		/// <summary>
		/// Name of the last location chosen by tap or by default. It is shown in the search bar
		/// placeholder and exposed through LocationStringFromComboBox.
		/// </summary>
		private static string comboBoxLocationString;
		/// <summary>
		/// The drop-down row currently highlighted, kept so its colour can be put back when another
		/// row is tapped.
		/// </summary>
		private ComboBoxListData previousLocationSelected = null;
		public static int IndividualReceiveLocationID = 0;
		private Label SupplierBtn;
		private StackLayout SupplierPopupStack;
		private StackLayout allContent;
		/// <summary>
		/// The supplier row currently highlighted, kept so its colour can be reset when another row
		/// is selected.
		/// </summary>
		private SupplierListData previousSupplierSelected = null;
		/// <summary>
		/// Starts as the select-supplier prompt and becomes the name of each supplier confirmed
		/// with OK. Cancel uses it to find the row to reselect.
		/// </summary>
		private string prevSupplierText;
		private PopupElement supplierPopup;
		/// <summary>
		/// Full location list for the combo box. Every filtered list is built from it, and blank
		/// search text restores it.
		/// </summary>
		private List<ComboBoxListData> comboBoxData;

		public ListView SuppList => Supplier;
		public SupplierListData PrevSupp => previousSupplierSelected;
		public ComboBoxListData PrevLoc => previousLocationSelected;
		public static string LocationStringFromComboBox => comboBoxLocationString;
		public ComboBox<ComboBoxListData> LocationComboBox => locationComboBox;

		protected override void OnAppearing()
		{
			base.OnAppearing();
		}

		public ReceiveWithoutPOGeneralPage()
		{
			var settings = new SettingsToolBarMenu();
			settings.AddSettingsToolBar(this);

			IPhoneManager.SetSafeZoneArea(this);

			// Must run before anything below, because every caption and prompt field is null until
			// it fills them.
			InitLexicon();
			prevSupplierText = mSelectSupplier;

			Title = mReceiveWithoutPO;
			this.SetAppThemeColor(BackgroundColorProperty, ZenColor.PageBackground, ZenColor.PageBackgroundDark);

			receipt = new Receipt();
			receivedItems = new List<ReceivedNoPoItem>();
			receivedSerials = new List<ReceivedNoPoSerial>();
			// Checks run in order: supplier, warehouse, location. The first one that fails shows
			// an alert and stops, so the carousel only moves when all three are set.
			var nextCommand = new Command<Type>(async (pageType) =>
			{
				// A missing supplier also clears the list selection and the stored highlight, so
				// the popup reopens with nothing marked.
				if (SupplierId == 0)
				{
					try
					{
						var supplier = (SupplierListData) Supplier.SelectedItem;
					}
					catch (Exception ex)
					{
						//Not valuable
					}
					Supplier.SelectedItem = null;
					previousSupplierSelected = null;
					await new ZenAlert("", mNoSupplierError, mOk).DisplayZenAlert();
					return;
				}

				// The constructor preselects an index whenever the picker has items, so -1 here
				// means the warehouse list was empty.
				if (Warehouse.SelectedIndex == -1)
				{
					await new ZenAlert("", mNoWarehouseError, mOk).DisplayZenAlert();
					return;
				}

				if (ReceiveLocationId == 0)
				{
					await new ZenAlert("", mNoLocationError, mOk).DisplayZenAlert();
					return;
				}

				// get selected supplier
				SupplierListData supToSelect = ((List<SupplierListData>) Supplier.ItemsSource).Find(e => e.SupplierID == SupplierId);
				if (supToSelect == null)
				{
					await new ZenAlert("", "There was an error selecting this supplier", mOk).DisplayZenAlert();
					return;
				}

				Supplier.SelectedItem = supToSelect;
				// go to next page
				CarouselPage carousel = (CarouselPage)Parent;
				int pageIndex = carousel.Children.IndexOf(carousel.CurrentPage);
				pageIndex++;
				carousel.CurrentPage = carousel.Children[pageIndex];

				// capture toplocation name
				string topLocation = string.Empty;
				// A location id without a drop-down selection, such as one set by the scan branch,
				// leaves SelectedItem null and the name stays empty.
				topLocation = ((ComboBoxListData)locationComboBox.DropDown.SelectedItem)?.RowText ?? string.Empty;
  	
                // Unlike the location tap handler, this send carries the chosen location name, or
                // an empty string when none is selected in the drop-down.
                MessagingCenter.Send(this, "updateLocationsInList",  topLocation);
			});

			var nextButton = new EnhancedButton
			{
				Text = mNext,
				BackgroundColor = ZenColor.PickerLabelBackground,
				TextColor = ZenColor.ButtonText,
				VerticalOptions = LayoutOptions.End,
				HorizontalOptions = LayoutOptions.End,
				Command = nextCommand,
			};

			// Creates the static label that LocationPicker_ItemTapped writes the chosen location
			// name into, so it must exist before any tap.
			ReceiveWithoutPOConfirmPage.Location = new DialogInputLabel("");
			// Locations come from the logged-in user's warehouse. Changing the warehouse picker
			// here only updates WarehouseId and does not reload this list.
			ReceiveInLocations = LocationDataAccess.GetLocationsForWarehouse(App.LoggedInUser.whid);
			
			comboBoxData = new List<ComboBoxListData>();
			foreach (var item in ReceiveInLocations)
			{
				comboBoxData.Add(new ComboBoxListData() { RowText = item.ilname, Id = item.ilid});
			}
  
			// SearchView_TextChanged is passed for both text callbacks, so either one runs the
			// same filter, scan and match logic.
			locationComboBox = new ComboBox<ComboBoxListData>(comboBoxData, SearchView_TextChanged, SearchView_TextChanged, SearchView_GainedFocus, LocationPicker_ItemTapped);
			locationComboBox.Page = this;
			locationComboBox.SearchBar.HorizontalTextAlignment = TextAlignment.Center;
			locationComboBox.SearchBar.SetAppThemeColor(SearchBar.TextColorProperty, Color.Black, Color.White);
			locationComboBox.SearchBar.SetAppThemeColor(BackgroundColorProperty, ZenColor.EntryBackground, ZenColor.EntryBackgroundDark);
			locationComboBox.SetAppThemeColor(BackgroundColorProperty, ZenColor.EntryBackground, ZenColor.EntryBackgroundDark);
			locationComboBox.DropDown.SetAppThemeColor(BackgroundColorProperty, ZenColor.EntryBackground, ZenColor.EntryBackgroundDark);
			// Preselects the warehouse's default location, if there is one, and sets
			// ReceiveLocationId from it. previousLocationSelected is still null at this point.
			SetDefaultLocationForComboBox(previousLocationSelected);
			var Location = new Picker
			{
				Title = mSelectLocation,
			};

			LocationRow = new InputRowPicker(mLocation, Location);
			LocationRow.SetAppThemeColor(BackgroundColorProperty, ZenColor.PageBackground, ZenColor.PageBackgroundDark);
			Location.SetAppThemeColor(BackgroundColorProperty, ZenColor.DialogLabelBackground, ZenColor.DialogLabelBackgroundDark);
			LocationRow.SetAppThemeColor(BackgroundColorProperty, ZenColor.PageBackground, ZenColor.DialogLabelBackgroundDark);
			LocationRow.RowLabel.SetAppThemeColor(BackgroundColorProperty, ZenColor.PageBackground, ZenColor.DialogLabelBackgroundDark);
			LocationRow.RowPicker.BackgroundColor = ZenColor.DialogLabelBackground;

			ReceiptLabel = new DialogInputLabel(mReceiptNo + ":");
			ReceiptLabel.SetAppThemeColor(BackgroundColorProperty, Color.White, ZenColor.PageBackgroundDark);
			ReceiptLabel.MinimumWidthRequest = 200;

			Receipt = new InputEntry("InputEntry")
			{
				Text = "",
				Placeholder = "Add Custom Receipt #",
				HorizontalOptions = LayoutOptions.FillAndExpand,
			};

			Receipt.SetAppThemeColor(Entry.PlaceholderColorProperty, ZenColor.SearchBarPlaceholder, ZenColor.SearchBarPlaceholderDark);
			Receipt.SetAppThemeColor(Entry.TextColorProperty, Color.Black, Color.White);
			Receipt.SetAppThemeColor(BackgroundColorProperty, ZenColor.PageBackground, ZenColor.EntryBackgroundDark);
			// When focus leaves the entry, its text is copied to the confirm page's receipt entry.
			// Any exception from the copy is ignored.
			Receipt.Unfocused += delegate
			{
				try
				{
					ReceiveWithoutPOConfirmPage.Receipt.Text = Receipt.Text;
				}
				catch (Exception ex)
				{
					//Not valuable
				}
			};

			SupplierLabel = new DialogInputLabel(mSupplier + ":");
			SupplierLabel.SetAppThemeColor(BackgroundColorProperty, Color.White, ZenColor.PageBackgroundDark);
			SupplierLabel.MinimumWidthRequest = 200;
			SupplierLabel.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);

			WarehouseLabel = new DialogInputLabel(mWarehouse + ":");
			WarehouseLabel.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);
			WarehouseLabel.SetAppThemeColor(BackgroundColorProperty, ZenColor.PageBackground, ZenColor.ListCellBackgroundEvenDark);
			WarehouseLabel.MinimumWidthRequest = 200;
			Supplier = new ListView();
			Supplier.SetAppThemeColor(BackgroundColorProperty, ZenColor.PageBackground, ZenColor.PageBackgroundDark);

			EnhancedButton cancelBtn = new EnhancedButton { Text = "Cancel", BackgroundColor = ZenColor.ZenCharcoalGray, TextColor = Color.White };
			EnhancedButton okBtn = new EnhancedButton { Text = "OK", BackgroundColor = ZenColor.SaveButtonBackground, TextColor = ZenColor.PopupSaveText };

			// Cancel puts the list selection back on the supplier whose name equals the last
			// confirmed name, or clears it when none matches.
			cancelBtn.Clicked += (sender, e) =>
			{
				SupplierListData supSelected = (SupplierListData) Supplier.SelectedItem;
				
				List<SupplierListData> suppliers = (List<SupplierListData>) Supplier.ItemsSource;
				SupplierListData oldSuccessfulSupplier = null;
				try
				{
					// Find throws when ItemsSource is null, and the catch leaves
					// oldSuccessfulSupplier as null.
					oldSuccessfulSupplier = suppliers.Find(s => s.SupplierName == prevSupplierText);
				}
				catch (Exception ex)
				{
					//Not valuable
				}

				// Reset highlight
				MainThread.BeginInvokeOnMainThread(() =>
				{
					// The selection reset is queued on the main thread because it changes the
					// ListView.
					Supplier.SelectedItem = oldSuccessfulSupplier != null ? oldSuccessfulSupplier : null;
				});
				
				// With no stored name, the later pages' supplier labels are set from the match.
				// Any failure there, such as no match, is ignored. The button then returns to the
				// faded prompt.
				if (String.IsNullOrEmpty(prevSupplierText))
				{
					try
					{
						ReceiveWithoutPOConfirmPage.Supplier.Text = oldSuccessfulSupplier.SupplierName;
						ReceiveWithoutPOItemsPage.Supplier.Text = oldSuccessfulSupplier.SupplierName;
					}
					catch (Exception ex)
					{
						//Not valuable
					}
					SupplierBtn.Text = mSelectSupplier;
					SupplierBtn.Opacity = 0.7;
				}

				supplierPopup.ClosePopupElement();
			};

			// The popup closes first. If nothing is selected, the cast gives null and the first
			// member access throws, and the catch leaves SupplierId, the pages and
			// prevSupplierText unchanged.
			okBtn.Clicked += (sender, e) =>
			{
				supplierPopup.ClosePopupElement();
				try
				{
					var selected = (SupplierListData) Supplier.SelectedItem;
					SupplierBtn.Text = selected.SupplierName;
					SupplierBtn.Opacity = 1;
					if (selected != null)
					{
						SupplierId = selected.SupplierID;
						ReceiveWithoutPOPage parent = (ReceiveWithoutPOPage) Parent;


						// This adds the later pages only once. For example, if the parent holds
						// only this page, count 1 < 3, so both pages are added and the count
						// becomes 3. A later OK sees 3 and keeps the existing pages.
						if (parent.Children.Count < 3)
						{
							var page1 = new ReceiveWithoutPOItemsPage
							{
								Title = mReceiveWithoutPO, // Both page titles
								Padding = new Thickness(5, 5, 5, 5),
							};
							var page = new ReceiveWithoutPOConfirmPage
							{
								Title = mAcceptDelivery, // Both page titles
								Padding = new Thickness(5, 5, 5, 5),
							};
							ContentPage[] newPages = {page1, page};
							parent.AddPageCarousel(newPages);
						}

						// The later pages' static Supplier labels are written after those pages
						// exist, and the name is stored for Cancel.
						ReceiveWithoutPOItemsPage.Supplier.Text = selected.SupplierName;
						ReceiveWithoutPOConfirmPage.Supplier.Text = selected.SupplierName;
						prevSupplierText = selected.SupplierName;
					}
				}
				catch (Exception ex)
				{
					//Not valuable
				}
			};

			SupplierPopupStack = new StackLayout();
			SupplierPopupStack.SetAppThemeColor(BackgroundColorProperty, ZenColor.PageBackground, ZenColor.PageBackgroundDark);

			Warehouse = new Picker();

			List<Supplier> suppList = SupplierDataAccess.GetSuppliers();
			var dataTemplate = new DataTemplate(typeof(SupplierDataListCell));

			// Suppliers are mapped to SupplierListData so the list cells can bind them and the
			// selection handler can change their BackgroundColor.
			var suppListData = new List<SupplierListData>();
			var warehouses = WarehouseDataAccess.GetWarehouses();
			foreach (var supplier in suppList)
			{
				suppListData.Add(new SupplierListData()
				{
					SupplierName = supplier.suppliername,
					SupplierID = supplier.supplierid,
					ClientId = supplier.clientid
				});
			}

			Supplier.ItemsSource = suppListData;
			Supplier.ItemTemplate = dataTemplate;

			Supplier.RowHeight = 75;
			// The highlight colour for selected supplier and location rows, chosen by an app-wide
			// mode flag.
			var appColors = App.QuaralixMode ? ZenColor.QuaralixBlue : ZenColor.ZenBlueGray;

			Supplier.SetAppThemeColor(ListView.SeparatorColorProperty, ZenColor.ListSeperator, ZenColor.ListSeperatorDark);
			int defIndex = 0;
			// Picker items are added in the same order as warehouses, so a picker index maps
			// straight back to a warehouse. defIndex stays 0, the first warehouse, when the user's
			// own is not found. For example, with warehouses A (id 5) and B (id 7) and a user
			// warehouse id of 7, defIndex is 1.
			foreach (var wh in warehouses)
			{
				Warehouse.Items.Add(wh.whname);
				if (wh.whid == App.LoggedInUser.whid)
				{
					defIndex = Warehouse.Items.Count - 1;
				}
			}

			Label sLabel = new Label() {Text = mSelectSupplier, FontSize = 36};
			sLabel.SetAppThemeColor(Label.TextColorProperty, appColors, Color.White);
			StackLayout sLayout = new StackLayout() {HorizontalOptions = LayoutOptions.CenterAndExpand};
			sLayout.Children.Add(sLabel);

			sLayout.SetAppThemeColor(BackgroundColorProperty, ZenColor.PageBackground, ZenColor.PageBackgroundDark);

			Supplier.Header = sLayout;

			Warehouse.Title = mSelectWarehouse;
			// This handler is attached before the default index is set below, so that setting the
			// index also fills WarehouseId.
			Warehouse.SelectedIndexChanged += (sender, e) => WarehouseId = warehouses[Warehouse.SelectedIndex].whid;

			if (Warehouse.Items != null && Warehouse.Items.Count > 0)
			{
				// Changing from -1 to defIndex raises SelectedIndexChanged, which stores the
				// default warehouse's id.
				Warehouse.SelectedIndex = defIndex;
			}

			WarehouseRow = new StackLayout
			{
				VerticalOptions = LayoutOptions.End,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Orientation = StackOrientation.Horizontal,
				Padding = new Thickness(5, 5, 5, 5),
				Children =
				{
					WarehouseLabel,
					Warehouse
				}
			};

			WarehouseRow.SetAppThemeColor(BackgroundColorProperty, ZenColor.EntryBackground, ZenColor.PageBackgroundDark);

			// Non-administrators cannot see or change the warehouse, but the default selection
			// above still sets WarehouseId for them.
			if (App.LoggedInUser.usertype != "Administrator")
			{
				Warehouse.IsVisible = false;
				WarehouseLabel.IsVisible = false;
				WarehouseRow.IsVisible = false;
			}

			// Highlights the newly selected row and gives the previous row the list's background.
			// A null selection, as after Cancel or a failed Next, changes nothing.
			Supplier.ItemSelected += (sender, e) =>
			{
				var selected = Supplier.SelectedItem;
				// highlight selected
				if (selected != null)
				{
					var selectedItem = (SupplierListData) Supplier.SelectedItem;
					try
					{
						selectedItem.BackgroundColor = appColors;
						if (previousSupplierSelected != null)
						{
							previousSupplierSelected.BackgroundColor = Supplier.BackgroundColor;
						}

						previousSupplierSelected = selectedItem;
					}
					catch (Exception ex)
					{
					}
				}
			};

			SupplierBtn = new Label
			{
				Text = mSelectSupplier, FontSize = 18, VerticalTextAlignment = TextAlignment.Center, WidthRequest = 350, HeightRequest = 40, Padding = 5,
			};
			SupplierBtn.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);
			SupplierBtn.SetAppThemeColor(BackgroundColorProperty, ZenColor.EntryBackground, ZenColor.EntryBackgroundDark);

			TapGestureRecognizer tappedSupplier = new TapGestureRecognizer();
			// One popup is built and reused. Each tap on the supplier label pushes it modally, and
			// the OK and Cancel handlers close it.
			supplierPopup = new PopupElement(null, SupplierPopupStack, true, false);

			tappedSupplier.Tapped += async (sender, e) =>
			{
				await Navigation.PushModalAsync(supplierPopup);
			};

			SupplierBtn.GestureRecognizers.Add(tappedSupplier);

			SupplierPopupStack.Orientation = StackOrientation.Vertical;
			SupplierPopupStack.HorizontalOptions = LayoutOptions.CenterAndExpand;
			SupplierPopupStack.Children.Add(Supplier);
			
			SupplierPopupStack.Children.Add(new StackLayout()
			{
				Orientation = StackOrientation.Horizontal, 
				HorizontalOptions = LayoutOptions.CenterAndExpand, 
				Children =
				{
					cancelBtn,
					okBtn,
				}
			});

			var receiptRow = new StackLayout
			{
				VerticalOptions = LayoutOptions.End,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Orientation = StackOrientation.Horizontal,
				Padding = new Thickness(5, 5, 5, 5),
				Children = {ReceiptLabel, Receipt}
			};
			receiptRow.SetAppThemeColor(BackgroundColorProperty, ZenColor.PageBackground, ZenColor.PageBackgroundDark);

			var supplierRow = new StackLayout
			{
				VerticalOptions = LayoutOptions.End,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Orientation = StackOrientation.Horizontal,
				Padding = new Thickness(5, 5, 5, 5),
				Children = {SupplierLabel, SupplierBtn}
			};
			supplierRow.SetAppThemeColor(BackgroundColorProperty, ZenColor.PageBackground, ZenColor.PageBackgroundDark);

			allContent = new StackLayout
			{
				VerticalOptions = LayoutOptions.FillAndExpand,
				Padding = new Thickness(20),
				Children =
				{
					receiptRow,
					supplierRow,
					WarehouseRow,
					LocationComboBox,
					new StackLayout
					{
						VerticalOptions = LayoutOptions.End,
						HorizontalOptions = LayoutOptions.FillAndExpand,
						Orientation = StackOrientation.Horizontal,
						Children = {nextButton}
					},
				}
			};
			allContent.SetAppThemeColor(BackgroundColorProperty, ZenColor.PageBackground, ZenColor.PageBackgroundDark);

			Content = allContent;
		}

		/// <summary>
		/// Swaps the highlight to the tapped row, then stores its name and id. It shows the name in
		/// the placeholder, writes it to the confirm page and notifies listeners without a name
		/// argument. Unfocusing on the main thread closes the drop-down. A null selection throws,
		/// and the exception is ignored.
		/// </summary>
		private void LocationPicker_ItemTapped(object sender, EventArgs e)
		{
			try
			{
				if (previousLocationSelected != null)
				{
					previousLocationSelected.BackgroundColor = locationComboBox.DropDown.BackgroundColor;
				}

				var selected = (ComboBoxListData)locationComboBox.DropDown.SelectedItem;
				previousLocationSelected = selected;
				comboBoxLocationString = selected.RowText;
				selected.BackgroundColor = App.QuaralixMode ? ZenColor.QuaralixBlue : ZenColor.ZenBlueGray;
				locationComboBox.SearchBar.Placeholder = "Location: " + comboBoxLocationString;
				locationComboBox.SearchBar.Text = string.Empty; //reset value after because it might have the LOC+ string in it
				ReceiveLocationId = selected.Id;
				ReceiveWithoutPOConfirmPage.Location.Text = selected.RowText;
				MessagingCenter.Send(this, "updateLocationsInList");
				Device.BeginInvokeOnMainThread(() =>
				{
					{
						locationComboBox.Unfocus();
					}
				});
			}
			catch (Exception ex)
			{
				//ItemPopup Cancelled or other crash
			}
		}

		/// <summary>
		/// Started without being awaited. The first 150 ms delay gives the text a chance to be
		/// cleared, and clearing cancels the alert.
		/// </summary>
		private async void ShowLocationNotFoundAlert() {
			await Task.Delay(150);
			if (locationComboBox.SearchBar.Text == string.Empty) {
				return;
			}
			Plugin.SimpleAudioPlayer.ISimpleAudioPlayer player = Plugin.SimpleAudioPlayer.CrossSimpleAudioPlayer.Current;
			player.Load("AlertSound.wav");
			// Play runs off the calling thread, and Stop after another 150 ms cuts the sound to a
			// short beep.
			Task.Run(() => { player.Play(); });
			await Task.Delay(150);
			player.Stop();
			try {
				// The catch ignores devices where vibration is not available.
				Vibration.Vibrate();
			} catch (Exception) { }
			await new ZenAlert("", mLocationNotFound, mOk).DisplayZenAlert();
			// Clearing the search text after the alert lets the next scan or search start empty.
			locationComboBox.SearchBar.Text = string.Empty;
		}

		/// <summary>
		/// On focus, scrolls the drop-down to the current selection. When the entry is blank, focus
		/// is handed back to the search bar on the main thread and the scan-or-search prompt is
		/// shown.
		/// </summary>
		private void SearchView_GainedFocus(object sender, EventArgs e) {
			if (locationComboBox.DropDown.SelectedItem != null) {
				locationComboBox.DropDown.ScrollTo(locationComboBox.DropDown.SelectedItem, ScrollToPosition.MakeVisible, true);
			}
			ComboBoxEntry cb_entry = (ComboBoxEntry)sender;
			if (String.IsNullOrEmpty(cb_entry.Text) || String.IsNullOrWhiteSpace(cb_entry.Text)) {
				Device.BeginInvokeOnMainThread(async () => {
					locationComboBox.Unfocus();
					locationComboBox.DropDown.Unfocus();
					locationComboBox.SearchBar.Focus();
				});
				cb_entry.Placeholder = mScanOrSearchLocation;
			}
		}

		/// <summary>
		/// Handles three cases: blank text restores the full list, "LOC+" text is a scanned id, and
		/// anything else filters while focused or must match exactly once focus is gone. The
		/// drop-down is shown only while the entry has focus.
		/// </summary>
		private void SearchView_TextChanged(object sender, EventArgs e) {
			
			ComboBoxEntry cb_entry = (ComboBoxEntry)sender;
			if (cb_entry.IsFocused) {
				locationComboBox.DropDown.IsVisible = true;
			} else {
				locationComboBox.DropDown.IsVisible = false;
			}
			if (String.IsNullOrWhiteSpace(cb_entry.Text)) {
				locationComboBox.DropDown.ItemsSource = comboBoxData;
				// The drop-down is at most three rows tall. For example, with RowHeight 40, two
				// locations give 80 and ten give 120.
				locationComboBox.DropDown.HeightRequest = comboBoxData.Count < 3 ? locationComboBox.DropDown.RowHeight*comboBoxData.Count : locationComboBox.DropDown.RowHeight*3;
				var selected = (ComboBoxListData)locationComboBox.DropDown.SelectedItem;
				if (selected != null) {
					cb_entry.Placeholder = "Location: " + selected.RowText;
				}
			} else if (cb_entry.Text.StartsWith("LOC+")) { // Place LOC+ secret code that allows the system to scan it and have it immediately make the select in the field because it is an exact match
				// Drops the four-character prefix and reads the rest as an integer id. For
				// example, "LOC+12" gives "12", which is id 12. Replacing the text with the
				// location's name raises this handler again with plain text.
				string tempText = cb_entry.Text.Substring(4, cb_entry.Text.Length - 4);
				try {
					InvLocation invLoc = LocationDataAccess.GetInvLocation(Convert.ToInt32(tempText));
					cb_entry.Text = invLoc.ilname;
				} catch (Exception ex) {
					//not valuable
					// If the LOC is not in the system, throw an alert that says location not found.
					if (!cb_entry.IsFocused) {
						ShowLocationNotFoundAlert();
					}
				}
			} else {
				if (cb_entry.IsFocused) {
					List<ComboBoxListData> tempList;
					// These are the prefixes of "LOC+" as a scanner types it. When no name
					// contains them, the drop-down is hidden instead of being shown empty.
					if (cb_entry.Text == "L" || cb_entry.Text == "LO" || cb_entry.Text == "LOC") {
						tempList = comboBoxData.FindAll(loc => loc.RowText.ToLower().Contains(cb_entry.Text.ToLower()));
						if (tempList.Count == 0) {
							locationComboBox.DropDown.IsVisible = false;
						} else {
							locationComboBox.DropDown.ItemsSource = tempList;
						}
					} else {
						// The filter is a case-insensitive substring match. For example, "a1"
						// matches both "A1-01" and "BA1".
						tempList = comboBoxData.FindAll(loc => loc.RowText.ToLower().Contains(cb_entry.Text.ToLower()));
						locationComboBox.DropDown.ItemsSource = tempList;
					}
                    locationComboBox.DropDown.HeightRequest = tempList.Count < 3 ? locationComboBox.DropDown.RowHeight * tempList.Count : locationComboBox.DropDown.RowHeight * 3;
				} else {
					// Complete Encoding will happen the moment the count of locations is = 1. 
					//On Focus Encoding will happen when Focus is removed from the Entry text field and it equals one of the Locations
					ComboBoxListData completedText = comboBoxData.Find(loc => loc.RowText.ToLower().Equals(cb_entry.Text.ToLower()));
					if (completedText != null) {
						// Only the exact match keeps the highlight, and every other row is reset
						// to the page background. Clearing the text raises this handler again
						// through the blank-text path.
						foreach (ComboBoxListData i in comboBoxData) {
							if (i == completedText) {
								locationComboBox.DropDown.SelectedItem = i;
								i.BackgroundColor = App.QuaralixMode ? ZenColor.QuaralixBlue : ZenColor.ZenBlueGray;
								cb_entry.Text = string.Empty;
								cb_entry.Placeholder = "Location: " + i.RowText;
							} else {
								i.BackgroundColor = BackgroundColor;
							}
						}
					} else { // If the listitems =  0 throw an alert that says location not found.				
						ShowLocationNotFoundAlert();
					}
				}
			}
		}

		/// <summary>
		/// Selects the row whose name equals the default location of the user's warehouse. If
		/// several rows share that name, the last one wins. With no default, nothing is selected
		/// and ReceiveLocationId keeps its value.
		/// </summary>
		private void SetDefaultLocationForComboBox(ComboBoxListData lastSelectedlocation) {
			foreach (var item in locationComboBox.ListItems) {
				if (LocationDataAccess.GetDefaultLocation(App.LoggedInUser.whid) != null && item.RowText == LocationDataAccess.GetDefaultLocation(App.LoggedInUser.whid).ilname) {
					comboBoxLocationString = item.RowText;
					ReceiveLocationId = item.Id;
					lastSelectedlocation = item;
					locationComboBox.DropDown.SelectedItem = item;
					locationComboBox.SearchBar.Placeholder = "Location: " + comboBoxLocationString;
					locationComboBox.SearchBar.SetAppThemeColor(SearchBar.PlaceholderColorProperty, ZenColor.SearchBarPlaceholder, ZenColor.SearchBarPlaceholderDark);
				}
			}
		}

		// adds a locationrow for copying and creating new lins
		public InputRowPicker AddLocationRow(int whid, string sku)
		{
			// Replaces ReceiveInLocations with the list for whid. The default location, though, is
			// looked up for the logged-in user's warehouse.
			ReceiveInLocations = LocationDataAccess.GetLocationsForWarehouse(whid);
			var locationPicker = new Picker
			{
				Title = mSelectLocation,
			};
			locationPicker.SetAppThemeColor(BackgroundColorProperty, ZenColor.PageBackground, ZenColor.PageBackgroundDark);

			int defaultlocId = LocationDataAccess.GetDefaultLocation(App.LoggedInUser.whid).ilid;
			int startingIndex = 0;
			var locFound = false;
			foreach (var invLocation in ReceiveInLocations)
			{
				locationPicker.Items.Add(invLocation.ilname);

				// set default location
				if (invLocation.ilid == defaultlocId) locFound = true;
				if (!locFound) startingIndex++;
			}
			// The returned row has its picker filled with location names and themed backgrounds.
			// No item is selected in it.
			InputRowPicker locationRow = new InputRowPicker(mLocation, locationPicker);

			locationRow.SetAppThemeColor(BackgroundColorProperty, ZenColor.PageBackground, ZenColor.PageBackgroundDark);
			locationRow.RowLabel.SetAppThemeColor(BackgroundColorProperty, ZenColor.PageBackground, ZenColor.ListCellBackgroundEvenDark);
			locationRow.RowPicker.SetAppThemeColor(BackgroundColorProperty, ZenColor.PageBackground, ZenColor.ListCellBackgroundEvenDark);

			return locationRow;
		}

		/// <summary>
		/// Builds every caption from localized strings. The "SelectLocation" template is filled
		/// with the supplier, warehouse or location concept, and "NoLocationError" serves all three
		/// missing-value errors the same way.
		/// </summary>
		private void InitLexicon()
		{
			mReceiveWithoutPO = App.GetString("Receive") + " " + string.Format(App.GetString("WithoutPO"), Lexicon.GetConcept("PURCHASEORDER", true, true));
			mNext = App.GetString("Next");
			mSupplier = Lexicon.GetConcept("SUPPLIER");
			mWarehouse = Lexicon.GetConcept("WAREHOUSE");
			mReceiptNo = Lexicon.GetField("DELIVERY", "DFRECEIPTNO");
			mSelectSupplier = string.Format(App.GetString("SelectLocation"), Lexicon.GetConcept("SUPPLIER"));
			mSelectWarehouse = string.Format(App.GetString("SelectLocation"), Lexicon.GetConcept("WAREHOUSE"));
			mSelectLocation = string.Format(App.GetString("SelectLocation"), Lexicon.GetConcept("LOCATION"));
			mNoLocationError = string.Format(App.GetString("NoLocationError"), Lexicon.GetConcept("LOCATION"));
			mNoSupplierError = string.Format(App.GetString("NoLocationError"), Lexicon.GetConcept("SUPPLIER"));
			mNoWarehouseError = string.Format(App.GetString("NoLocationError"), Lexicon.GetConcept("WAREHOUSE"));
			mLocation = App.GetString("Location");
			mOk = App.GetString("Ok");
			mAcceptDelivery = App.GetString("AcceptDelivery");

			mLocationNotFound = App.GetString("LocationNotFound");
			mScanOrSearchLocation = App.GetString("ScanOrSearchLocation");
		}

		public string GetLocationName()
		{
			return locationName;
		}

		protected override void OnSizeAllocated(double width, double height)
		{
			base.OnSizeAllocated(width, height);
		}
	}
}
