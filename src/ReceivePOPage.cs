/*
 * Runs one receiving screen for a purchase order or, when isTransferOrder is set, a warehouse
 * transfer order. The constructor turns each order line into a ReceivePOViewModel row and builds
 * the location picker, an item search combo box with camera scanning, and an Accept Delivery
 * button. A scanned or typed item is matched to a row. Selecting that row runs either
 * ReceiveOneToOne, which receives one unit at once, or the receive dialog, where SaveReceiveItem
 * records quantity, cost, lot, expiry, serials and location. Dialog entries for purchase orders
 * wait in savedPOItems until Accept Delivery saves them through PurchaseOrderDataAccess. Transfer
 * rows are sent through RestManager, and an offline copy is kept on OfflineException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Pelviria.Classes;
using Pelviria.Data;
using Pelviria.Elements;
using Pelviria.Lang;
using Pelviria.Rest;
using Pelviria.Views;
using Pelviria.Views.Elements;
using Pelviria.Views.Elements.DataLists.Cells;
using XLabs.Forms.Controls;
using Plugin.SimpleAudioPlayer;
using ZXing.Mobile;
using ZXing;
using Xamarin.Essentials;
using ItemMaster = Pelviria.Data.ItemMaster;

namespace Pelviria
{
	/// <summary>
	/// Receive PO page.
	/// </summary>
	public class ReceivePOPage : ContentPage
	{
		/// <summary>
		/// Set by OnSizeAllocated to "ReceiveLandscape" when width exceeds height and to
		/// "ReceivePortrait" otherwise, then sent as a MessagingCenter message name. Because it is
		/// static, the value read is the last one written by any instance.
		/// </summary>
		public static string ScreenMode = "ReceivePortrait";

		/// <summary>
		/// Loaded only for purchase orders. In transfer mode it stays null, so each use sits behind
		/// an isTransferOrder check or a null transfer line check.
		/// </summary>
		PurchaseOrder PurchaseOrder;
		/// <summary>
		/// Transfer order header and its extended lines, loaded only in transfer mode.
		/// TransferOrderId and OfflineTransferOrderReceiveId from the header key every offline
		/// lookup and REST call below.
		/// </summary>
		TransferOrderReceive TransferOrder;
		List<TransferOrderItemReceiveExtra> TransferOrderItems;

		/// <summary>
		/// Both lists come from the same warehouse query. The two pickers map SelectedIndex
		/// straight back into them, so picker items must be added in list order.
		/// </summary>
		List<InvLocation> ReceiveInLocations;
		List<InvLocation> PutawayLocations;

		/// <summary>
		/// Warehouse default location. When its lookup throws, the constructor falls back to the
		/// first entry of ReceiveInLocations.
		/// </summary>
		InvLocation DefaultLocation;

		Picker PutawayLocationPicker;

		/// <summary>
		/// One row per order line, in order-line order. Purchase order code maps a row back to its
		/// line with PurchaseOrder.Items[ItemsModelList.IndexOf(row)], so both lists must keep the
		/// same length and order.
		/// </summary>
		List<ReceivePOViewModel> ItemsModelList;
		DataList<ReceivePOViewModel> ItemsList;

		InputRowPicker LocationRow;
		InputRowPicker PutawayLocationRow;

		/// <summary>
		/// Page-level receive location, kept in step with both the picker's index change and
		/// MainComboBox_ItemSelected. Any row whose LocationId is 0 or less is received here.
		/// </summary>
		int ReceiveLocationId;
		/// <summary>
		/// Replaces row and page locations whenever App.LoggedInUser.specifyputaway is 1. The
		/// receive paths refuse to save while it is 0 or less.
		/// </summary>
		int PutawayLocationId;
		/// <summary>
		/// Holds the last item-level combo choice and is reset to 0 when the receive dialog closes.
		/// </summary>
		int individualItemLocation;

		/// <summary>
		/// Static, so every instance of the page shares it and each constructor call replaces it.
		/// </summary>
		public static ComboBox<ComboBoxListData> itemSearchBar;

		/// <summary>
		/// Every item master, loaded once in the constructor. The search combo box filters and
		/// matches against this list instead of querying again.
		/// </summary>
		List<ItemMaster> comboBoxItemMasterData;
		/// <summary>
		/// Dropdown rows built from comboBoxItemMasterData: one per item master, with its SKU as
		/// text and its id as Id.
		/// </summary>
		List<ComboBoxListData> comboData;

		/// <summary>
		/// These two flags let OnAppearing and OnSizeAllocated narrow the search bar by 100 units
		/// once per trigger when a barcode application is enabled.
		/// </summary>
		bool searchWidthSet = false;
		bool searchWidthReset = false;

		/// <summary>
		/// Holds the same layout as the page's Content. It is dismissed whenever the receive dialog
		/// closes.
		/// </summary>
		XLabs.Forms.Controls.PopupLayout Popup;

		/// <summary>
		/// Rebuilt each time the dialog opens. Its PickerEntry.Max holds the remaining quantity,
		/// and SaveReceiveItem reads its text as the quantity to receive.
		/// </summary>
		ItemPicker DeliveredPicker;

		/// <summary>
		/// These inputs outlive any single dialog and are placed into each one.
		/// CloseReceiveItemDialog blanks them so the next item starts empty.
		/// </summary>
		InputEntry CostEntry;
		InputEntry LotNumberEntry;
		InputDatePicker ExpiryEntry;
		DialogButton SaveBtn;
		DialogButton CancelBtn;
		/// <summary>
		/// Serials scanned in the serial panel. SaveReceiveItem joins them with commas into the
		/// row's SerialNumbers, and the list is cleared when the dialog closes.
		/// </summary>
		ObservableList<SerialViewModelContainer> Serials;

		//Lexicon Variables
		string mSelectLocation = null;
		string mCancel = null;
		string mSave = null;
		string mOk = null;
		string mDelivered = null;
		string mPer = null;
		string mDatabaseSaveError = null;
		string mNoLocationError = null;
		string mLocation = null;
		string mNoQuantityError = null;
		string mNoLotNumberError = null;
		string mOverDeliverError = null;
		string mExpiryDate = null;
		string mScanSerial = null;
		string mOverScanned = null;
		string mUnderScanned = null;
		string mScanOrType = null;
		/// <summary>
		/// Public and static, so the text from the latest InitLexicon call can be read through the
		/// type without an instance.
		/// </summary>
		public static string mSearchBy = null;
		string mFailedToScan = null;
		string mPermissionDenied = null;
		string mCameraOptional = null;
		string mFullyReceived = null;
		string mItemNotFound = null;
		string mLocationNotFound = null;
		string mScanOrSearchLocation = null;
		string mAwaitingShipmentFromOriginWarehouse = null;
		string mTransferOrderNumber = null;
        string mLeaveScreen = null;
        string mLeaveScreenMessage = null;
        string mYes = null;
        string mNo = null;

		/// <summary>
		/// Autocomplete box built and themed in the constructor. Its selected command asks for the
		/// suggestion's index and writes the chosen suggestion's text back into the box.
		/// </summary>
		AutoCompleteView PurchaseOrderItemSAYT;
		Command<object> CellSelectedPurchaseOrderItemCommand;

		/// <summary>
		/// Holds the permission status from the most recent Scan attempt.
		/// </summary>
		private PermissionStatus camAccess;
		/// <summary>
		/// Returns Granted without prompting when the permission is already held. Otherwise it
		/// prompts once and returns whatever the request yields, such as Denied.
		/// </summary>
		public async Task<PermissionStatus> CameraPermissionAtRuntime() // check and request permission
		{
			var status = await Xamarin.Essentials.Permissions.CheckStatusAsync<Xamarin.Essentials.Permissions.Camera>();
			if (status != PermissionStatus.Granted)
			{
				status = await Xamarin.Essentials.Permissions.RequestAsync<Xamarin.Essentials.Permissions.Camera>();
			}
			return status;
		}

		/// <summary>
		/// Each read builds a fresh command, bound to the barcode icon's tap. A result sets
		/// cameraScanned before writing the text, because writing the text runs the search bar's
		/// text handler. SearchUnfocusTask then reads cameraScanned to send the match to the full
		/// receive dialog instead of one-to-one receiving.
		/// </summary>
		public Command Scan
		{
			get
			{
				return new Command(async () => // check permission at runtime
				{
					camAccess = await CameraPermissionAtRuntime();

					if (camAccess == PermissionStatus.Granted)
					{
						var scanner = new MobileBarcodeScanner();
						scanner.AutoFocus();
						var scanResult = await scanner.Scan();
						if (scanResult != null)
						{
							cameraScanned = true;
							itemSearchBar.SearchBar.Text = scanResult.Text;
						}
						else
						{
							// A null result only shows the failed-scan alert and leaves the search
							// bar untouched.
							await new ZenAlert("", mFailedToScan, mOk, "", true).DisplayZenAlert();
						}
					}
					else
					{
						// Without camera permission, scanning stops with an alert; typing in the
						// search bar still works.
						await new ZenAlert(mPermissionDenied, mCameraOptional, mOk, "", true).DisplayZenAlert();
					}



				});
			}
		}

		/// <summary>
		/// Purchase order receipts queued but not yet saved. SaveReceiveItem and Quick Receive add
		/// to it, and the swipe list edits or removes entries by EditId. Accept Delivery saves
		/// every entry that has a positive delivered amount and is still short of its line's
		/// quantity.
		/// </summary>
		List<ReceivePOViewModel> savedPOItems = new List<ReceivePOViewModel>();

		/// <summary>
		/// The two conditions are exact opposites, so each call attaches exactly one ItemSelected
		/// handler. It is the receive dialog when one-to-one scanning is off or the text came from
		/// the camera, and ReceiveOneToOne otherwise. Callers set ItemsList.Table.SelectedItem
		/// right after, which raises the event.
		/// </summary>
		private void SearchUnfocusTask()
		{
			// Event handlers need to exclusively handle certain actions
			// otherwise they will interphere with each other
			if (App.Settings.enableonetoonescanning != 1 || cameraScanned)
			{
				ItemsList.Table.ItemSelected += ShowReceiveItemDialog;
			}
			if (App.Settings.enableonetoonescanning == 1 && !cameraScanned)
			{
				ItemsList.Table.ItemSelected += ReceiveOneToOne;
			}
		}

		/// <summary>
		/// Both handlers are detached before the selection is cleared. Clearing it with a handler
		/// still attached would raise ItemSelected with no item, which these handlers treat as an
		/// item-not-found scan. With keepSearch true, the search text and list filter stay as they
		/// are.
		/// </summary>
		private void RemoveSearchUnfocusEvent(bool keepSearch = false)
		{
			ItemsList.Table.ItemSelected -= ReceiveOneToOne;
			ItemsList.Table.ItemSelected -= ShowReceiveItemDialog;
			ItemsList.Table.SelectedItem = null;
			ItemsList.Table.ClearValue(ListView.SelectedItemProperty);
			if (!keepSearch)
			{
				itemSearchBar.SearchBar.Text = String.Empty;
				ItemsList.ClearReceiveSearch(ItemsModelList);
			}
			ItemsList.Table.SetAppThemeColor(VisualElement.BackgroundColorProperty, ZenColor.PageBackground, ZenColor.ListCellBackgroundEvenDark);
			// Focus returns to the search bar on the main thread after a 100 ms pause, so the next
			// scan can go straight in.
			Device.BeginInvokeOnMainThread(async () => {
				await Task.Delay(100);
				itemSearchBar.Focus();
			});
		}
		/// <summary>
		/// Adds a Quick Receive entry to the page's secondary toolbar menu, wired to
		/// QuickReceive_Clicked.
		/// </summary>
		private ToolbarItem CreateQuickReceiveToolBarItem()
        {
			var toolbarItem = new ToolbarItem
			{
				Text = "Quick Receive",
				Order = ToolbarItemOrder.Secondary
			};
			toolbarItem.Clicked += QuickReceive_Clicked;
			return toolbarItem;
        }

		/// <summary>
		/// Nothing is sent or saved here. After confirmation, each eligible, incomplete row has its
		/// delivered amount raised to the remaining quantity. Purchase order rows also get a queued
		/// savedPOItems entry, and everything waits for Accept Delivery.
		/// </summary>
		private async void QuickReceive_Clicked(Object sender, EventArgs e)
        {
			// The message names which item kind qualifies: non-serialized items for transfer
			// orders, basic items for purchase orders.
			var type = isTransferOrder ? App.GetString("NonserializedItemType") : App.GetString("BasicItemType");
			var message = string.Format(App.GetString("QuickReceiveBody"), type, Lexicon.GetConcept("ITEMMASTER", false).ToLower());
			var alert = new ZenAlert(App.GetString("QuickReceiveHeader"), message, mOk, mNo, true);
			await alert.DisplayZenAlert();
			if (!alert.Result)
            {
				return;
            }
			foreach (var item in ItemsModelList)
			{
				var itemMaster = ItemMasterDataAccess.GetItemMasterById(item.imasterid);
				// Serialized items are skipped in both modes.
				if (itemMaster.serialized != 1)
                {
					// For purchase orders the item must also have no lot tracking and not be
					// perishable. Transfer rows qualify on the serialized check alone, and
					// completed rows are skipped.
					if ((isTransferOrder || (itemMaster.tracklot == 0 && itemMaster.serialized == 0 && itemMaster.perishable == 0)) && !item.Completed)
					{
						if (!isTransferOrder)
                        {
							// The queued entry carries what is still open on the row: polqty 10
							// with delivered 3 queues 7. It goes to the row's own location or,
							// when that is 0, the page location.
							var newItem = new ReceivePOViewModel(item, item.polqty - item.delivered)
							{
								EditId = editItemId++,
								LocationId = item.LocationId > 0 ? item.LocationId : ReceiveLocationId
							};
							savedPOItems.Add(newItem);
						}
						// delivered becomes polqty minus what earlier sessions received. For a
						// transfer row with polqty 10 and OriginalDelivered 2 that is 8, which
						// Accept Delivery then sends as this session's quantity.
						item.delivered = item.polqty - item.OriginalDelivered;
					}			
				}
			}
		}

		/// <summary>
		/// Asks before leaving while entered amounts would be lost. That is any transfer row with
		/// delivered above 0, or any purchase order row for a plain item with delivered above 0.
		/// </summary>
		protected override bool OnBackButtonPressed()
        {
			if ((isTransferOrder ? ItemsModelList.FindAll(item => item.delivered > 0) : ItemsModelList.FindAll(item => item.delivered > 0 && 
				ItemMasterDataAccess.GetItemMasterById(item.imasterid).serialized == 0 && 
				ItemMasterDataAccess.GetItemMasterById(item.imasterid).perishable == 0 && 
				ItemMasterDataAccess.GetItemMasterById(item.imasterid).tracklot == 0)).Count > 0)
			{
				// The alert runs later on the main thread, so the method returns true at once to
				// stop the default back navigation. A Yes answer then pops the page itself.
				Device.BeginInvokeOnMainThread(async () => {
					var answer = new ZenAlert(mLeaveScreen, mLeaveScreenMessage, mYes, mNo, true);
					await answer.DisplayZenAlert();
					if (answer.Result)
					{
						base.OnBackButtonPressed();
						await Navigation.PopAsync();
                    }
				});
				return true;
			}
			return base.OnBackButtonPressed();
        }
		/// <summary>
		/// id is the purchase order id or, in transfer mode, the transfer order id;
		/// offlineTransferId selects the stored transfer receive. InitLexicon runs before any label
		/// text is read, and the location lists are loaded before the rows so each row can take a
		/// default location.
		/// </summary>
		public ReceivePOPage(int id, bool isTransferOrder = false, int offlineTransferId = 0)
		{
			this.isTransferOrder = isTransferOrder;

			var settingsToolBarMenu = new SettingsToolBarMenu();
			settingsToolBarMenu.AddSettingsToolBar(this);

			ToolbarItems.Add(CreateQuickReceiveToolBarItem());

			IPhoneManager.SetSafeZoneArea(this);
			//Set Lexicon
			InitLexicon();

			searchWidthSet = false;
			searchWidthReset = false;

			// Created once here and placed into each receive dialog instead of being rebuilt per
			// item.
			CostEntry = new InputEntry(classId: "InputEntry");
			LotNumberEntry = new InputEntry(classId: "InputEntry") {ClassId = "Lot Number Entry" };
			LotNumberEntry.SetAppThemeColor(VisualElement.BackgroundColorProperty, ZenColor.PageBackground, ZenColor.EntryBackgroundDark);
			ExpiryEntry = new InputDatePicker {ClassId = "Expiry Entry" };
			ExpiryEntry.SetAppThemeColor(VisualElement.BackgroundColorProperty, ZenColor.PageBackground, ZenColor.EntryBackgroundDark);
			// DateTime.MinValue as the minimum lets any past expiry date be picked.
			ExpiryEntry.MinimumDate = DateTime.MinValue;

			//Set PurchaseOrder
			if (isTransferOrder)
			{
				// Both reads are keyed by the last used company id and offlineTransferId, so the
				// header and its lines come from the same stored receive.
				TransferOrder = OfflineManager.GetTransferOrderReceive(id, App.Settings.lastcompanyid, offlineTransferId);
				TransferOrderItems = TransferOrderReceiveDataAccess.GetExtendedTransferOrderItemReceives(App.Settings.lastcompanyid, offlineTransferId);
			}
			else
			{
				PurchaseOrder = PurchaseOrderDataAccess.GetPurchaseOrder(id);
			}

			Serials = new ObservableList<SerialViewModelContainer>();

			// A failed default lookup is ignored and leaves ReceiveLocationId at 0. It is set
			// again from the picker's index further down in any case.
			try
			{
				ReceiveLocationId = LocationDataAccess.GetDefaultLocation(App.LoggedInUser.whid).ilid;
			}
			catch (Exception ex)
			{

			}

			//SearchBar
			comboBoxItemMasterData = ItemMasterDataAccess.GetItemMasters();
			comboData = new List<ComboBoxListData>();
			foreach (var item in comboBoxItemMasterData)
			{
				comboData.Add(new ComboBoxListData
				{
					RowText = item.imastersku,
					Id = item.imasterid
				});
			}

			// The same handler is passed for both text events, and focus and selection get their
			// own handlers. The last flag is true here but false for the location combo boxes.
			itemSearchBar = new ComboBox<ComboBoxListData>(comboData, ItemMasterComboBox_TextChanged, ItemMasterComboBox_TextChanged, ItemMasterComboBox_GainedFocus, ItemMasterComboBox_ItemSelected, false, true);
			itemSearchBar.HorizontalOptions = LayoutOptions.FillAndExpand;
			itemSearchBar.VerticalOptions = LayoutOptions.StartAndExpand;
			itemSearchBar.SearchBar.Placeholder = App.GetString("ScanOrSearchItems");


			var barcodeIcon = new Image { 
				VerticalOptions = LayoutOptions.StartAndExpand, 
				HorizontalOptions = LayoutOptions.Start, 
				Source = "BarcodeScan.png" 
			};

			// Tapping the icon runs Scan, which fills the search bar from the camera.
			barcodeIcon.GestureRecognizers.Add(new TapGestureRecognizer
			{
				Command = Scan
			});

			var barcodeRow = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				Padding = new Thickness(0, 0, 0, 0),
				HorizontalOptions = LayoutOptions.Fill,
				Children =
				{
					itemSearchBar, barcodeIcon
				}
			};

			var parent = new StackLayout
			{
				Children = { barcodeRow }
			};

			// Transfer titles use the transfer number label and the id. Purchase order titles use
			// the PO number string and the order's pohaltid.
			Title = isTransferOrder ? String.Format("{0}: {1}", mTransferOrderNumber, id) : App.GetString("PONumber") + " " + PurchaseOrder.pohaltid;
			this.SetAppThemeColor(VisualElement.BackgroundColorProperty, ZenColor.PageBackground, ZenColor.PageBackgroundDark);

			// Asks the autocomplete for the index of the selected suggestion, then shows the
			// suggestion's text in the box.
			CellSelectedPurchaseOrderItemCommand = new Command<object>(async (o) =>
			{
				PurchaseOrderItemSAYT.GetSuggestionIndex(o);
				string po = o.ToString();
				PurchaseOrderItemSAYT.Text = po;
			});

			PurchaseOrderItemSAYT = new AutoCompleteView();
			PurchaseOrderItemSAYT.HorizontalOptions = LayoutOptions.Fill;
			PurchaseOrderItemSAYT.ShowSearchButton = false;
			PurchaseOrderItemSAYT.Placeholder = mScanOrType;
			PurchaseOrderItemSAYT.SelectedCommand = CellSelectedPurchaseOrderItemCommand;
			PurchaseOrderItemSAYT.SetAppThemeColor(AutoCompleteView.TextColorProperty, ZenColor.SAYTText, Color.White);
			PurchaseOrderItemSAYT.SetAppThemeColor(VisualElement.BackgroundColorProperty, ZenColor.SAYTBackground, ZenColor.ListCellBackgroundEvenDark);

			//Header
			var headerLabel = new Label
			{
				Text = isTransferOrder ? Lexicon.GetConcept("WAREHOUSE") + ": " + TransferOrder.OriginWarehouse.WarehouseName : Lexicon.GetConcept("SUPPLIER") + ": " + PurchaseOrder.suppliername,
				FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
			};
			headerLabel.SetAppThemeColor(Label.TextColorProperty, Color.FromHex("333333"), Color.White);
			headerLabel.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.White, ZenColor.PageBackgroundDark);

			header = new StackLayout
			{
				Padding = new Thickness(5, 5, 0, 5),
				Orientation = StackOrientation.Horizontal,
				VerticalOptions = LayoutOptions.Fill,
				Children =
				{
					headerLabel
				}
			};

			header.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.White, ZenColor.PageBackgroundDark);

			//Location Picker
			int defaultLocationId = 0;
			// The warehouse must have at least one location, because when no default exists the
			// fallback reads the first entry.
			ReceiveInLocations = LocationDataAccess.GetLocationsForWarehouse(App.LoggedInUser.whid);

			try
			{
				DefaultLocation = LocationDataAccess.GetDefaultLocation(App.LoggedInUser.whid);
				defaultLocationId = DefaultLocation.ilid;
			}
			catch (Exception ex)
			{
				defaultLocationId = ReceiveInLocations[0].ilid;
			}


			//Location Picker
			Picker locationPicker = new Picker();
			locationPicker.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.White, ZenColor.PageBackgroundDark);
			locationPicker.Title = mSelectLocation;
			// defaultSelectIndex counts the locations before the default one and stops rising once
			// it is found. With the default third in the list, the index ends at 2.
			int defaultSelectIndex = 0;
			bool found = false;
			foreach (var loc in ReceiveInLocations)
			{
				locationPicker.Items.Add(loc.ilname);
				if (loc.ilid == defaultLocationId)
				{
					found = true;
				}
				if (!found)
				{
					defaultSelectIndex++;
				}
			}
			// The chosen index is read straight back to set the starting location name and
			// ReceiveLocationId, so the page starts on the warehouse default.
			LocationRow = new InputRowPicker(mLocation, locationPicker);
			LocationRow.RowPicker.SelectedIndex = defaultSelectIndex;
			LocationRow.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.White, ZenColor.ListCellBackgroundEvenDark);
			LocationRow.RowPicker.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.White, ZenColor.ListCellBackgroundEvenDark);


			string locationName = ReceiveInLocations[LocationRow.RowPicker.SelectedIndex].ilname;
			ReceiveLocationId = ReceiveInLocations[LocationRow.RowPicker.SelectedIndex].ilid;
			// Changing the picker updates ReceiveLocationId and the name, then sends
			// "updateLocation" with the new name to any MessagingCenter subscriber.
			LocationRow.RowPicker.SelectedIndexChanged += (sender, e) => {
				ReceiveLocationId = ReceiveInLocations[LocationRow.RowPicker.SelectedIndex].ilid;
				locationName = ReceiveInLocations[LocationRow.RowPicker.SelectedIndex].ilname;
				MessagingCenter.Send(this, "updateLocation", locationName);
			};

			//PutAway Picker
			PutawayLocations = LocationDataAccess.GetLocationsForWarehouse(App.LoggedInUser.whid);

			PutawayLocationPicker = new Picker();
			PutawayLocationPicker.SetAppThemeColor(VisualElement.BackgroundColorProperty, ZenColor.PageBackground, ZenColor.ListCellBackgroundEvenDark);
			PutawayLocationPicker.MinimumWidthRequest = 100;
			PutawayLocationPicker.Title = mSelectLocation;

			foreach (var loc in PutawayLocations)
			{
				PutawayLocationPicker.Items.Add(loc.ilname);
			}


			PutawayLocationRow = new InputRowPicker(mLocation, PutawayLocationPicker);
			PutawayLocationRow.RowLabel.SetAppThemeColor(VisualElement.BackgroundColorProperty, ZenColor.PageBackground, ZenColor.DialogFrameBackgroundDark);
			PutawayLocationRow.RowLabel.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);
			PutawayLocationRow.RowPicker.SetAppThemeColor(VisualElement.BackgroundColorProperty, ZenColor.PageBackground, ZenColor.ListCellBackgroundEvenDark);
			PutawayLocationRow.RowPicker.SetAppThemeColor(Picker.TextColorProperty, Color.Black, Color.White);
			PutawayLocationRow.SetAppThemeColor(VisualElement.BackgroundColorProperty, ZenColor.PageBackground, ZenColor.ListCellBackgroundEvenDark);
			// The putaway picker starts on the same index, and PutawayLocationId with it.
			PutawayLocationRow.RowPicker.SelectedIndex = defaultSelectIndex;
			PutawayLocationId = PutawayLocations[PutawayLocationRow.RowPicker.SelectedIndex].ilid;
			// Keeps PutawayLocationId in step with the putaway picker's index.
			PutawayLocationRow.RowPicker.SelectedIndexChanged += (sender, e) => {
				PutawayLocationId = PutawayLocations[PutawayLocationRow.RowPicker.SelectedIndex].ilid;
			};

			//DataList
			ItemsModelList = new List<ReceivePOViewModel>();
			int index = 0;

			if (isTransferOrder)
			{
				foreach (var item in TransferOrderItems)
				{
					// Each row starts at the item's own warehouse location when one is assigned
					// (id above 0), and at ReceiveLocationId otherwise. The same id both names the
					// row and sets its location.
					int assignedLocationId = GetItemsAssignedLocationId(item.ItemId);
					var locationFromId = new ComboBoxListData
					{
						RowText = LocationDataAccess.GetInvLocation((assignedLocationId > 0) ? assignedLocationId : ReceiveLocationId).ilname,
						Id = ((assignedLocationId > 0) ? assignedLocationId : ReceiveLocationId)
					};
					ItemsModelList.Add(new ReceivePOViewModel(item, locationFromId));
				}
			}
			else
			{
				foreach (var item in PurchaseOrder.Items)
				{
					int assignedLocationId = GetItemsAssignedLocationId(item.polimasterid);
					var locationFromId = new ComboBoxListData
					{
						RowText = LocationDataAccess.GetInvLocation((assignedLocationId > 0) ? assignedLocationId : ReceiveLocationId).ilname,
						Id = ((assignedLocationId > 0) ? assignedLocationId : ReceiveLocationId)
					};
					// Adds the amount stored locally for this line to its delivered count before
					// the row is built, so the row starts from both.
					item.delivered += PurchaseOrderDataAccess.GetUnSavedDeliveredForPurchaseOrderItem(item.polid);
					// Gives each purchase order line its position in the list as colorIndex.
					item.colorIndex = index;
					ItemsModelList.Add(new ReceivePOViewModel(item, locationFromId));
					index++;
				}
			}
			

			// Tapping a row always opens the full receive dialog, whatever the one-to-one setting.
			// Only selections made after a scan follow SearchUnfocusTask's routing.
			ItemsList = new DataList<ReceivePOViewModel>(ItemsModelList, DataListType.ReceivePODataList);
			ItemsList.Table.ItemTapped += ShowReceiveItemDialog;

			// Shared by the main and item-level location combo boxes. Each entry's BackgroundColor
			// marks the selected location, so a highlight made in one box shows in the other.
			comboBoxData = new List<ComboBoxListData>();
			foreach (var location in ReceiveInLocations)
			{
				comboBoxData.Add(new ComboBoxListData
				{
					RowText = location.ilname,
					Id = location.ilid,
					BackgroundColor = this.BackgroundColor
				});
			}

			// Main location picker. Its selection sets ReceiveLocationId and passes the location
			// to every row without one of its own.
			comboBox = new ComboBox<ComboBoxListData>(comboBoxData, MainComboBox_TextChanged, MainComboBox_TextChanged, MainComboBox_GainedFocus, MainComboBox_ItemSelected, false, false);
			comboBox.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.White, ZenColor.ListCellBackgroundEvenDark);
			comboBox.SearchBar.SetAppThemeColor(Entry.TextColorProperty, Color.Black, Color.White);
			comboBox.SearchBar.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.White, ZenColor.ListCellBackgroundEvenDark);
			comboBox.SearchBar.SetAppThemeColor(Entry.PlaceholderColorProperty, ZenColor.SearchBarPlaceholder, ZenColor.SearchBarPlaceholderDark);
			comboBox.DropDown.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.White, ZenColor.ListCellBackgroundEvenDark);
			comboBox.Page = this;

			//Accept Delivery Button
			acceptDeliveryButton = new EnhancedButton()
			{
				Text = "Accept Delivery",
				Margin = new Thickness(0, 5, 0, 0),
				TextColor = Color.White,
				BackgroundColor = ZenColor.SaveButtonBackground
			};
			// Accept Delivery is where queued purchase order entries and transfer row amounts are
			// committed.
			acceptDeliveryButton.Clicked += AccpetDeliveryButton_Clicked;

			//Layout
			Popup = new XLabs.Forms.Controls.PopupLayout(true);
			// The same layout is set as both the popup's content and the page's content.
			content = new StackLayout
			{
				Padding = new Thickness(20, 20, 20, 20),
				Children = {
					header, //List Header
					comboBox,
					barcodeRow, //search bar - Saving
					ItemsList, // DataList
					acceptDeliveryButton
				}
			};
			Popup.Content = content;
			this.Content = content;
			// The dialog buttons are built once here and reused by every receive dialog.
			// ToggleDialogButtons flips their enabled state during a save.
			CancelBtn = new DialogButton(mCancel);
			CancelBtn.VerticalOptions = LayoutOptions.End;
			CancelBtn.BackgroundColor = ZenColor.ZenCharcoalGray;
			CancelBtn.TextColor = Color.White;
			CancelBtn.Clicked += async (sender, e) => {
				CloseReceiveItemDialog();
			};

		SaveBtn = new DialogButton(mSave);
		SaveBtn.BackgroundColor = ZenColor.PopupSaveBackground;
		SaveBtn.SetAppThemeColor(Button.TextColorProperty, ZenColor.PopupSaveText, Color.White);
		SaveBtn.VerticalOptions = LayoutOptions.End;
		SaveBtn.Clicked += SaveReceiveItem;
	}

	public static string itemSuggestionSaved = null;
	public static string poMasterSuggestionSaved = null;

	public static bool isFuzzyOn = true;

	public static bool isHighlightingOn = false;
	public string locationName;
	/// <summary>
	/// Set by Scan before it writes the search text, and cleared whenever the dialog closes or an
	/// alert resets the search. While set, a match goes to the receive dialog instead of one-to-one
	/// receiving.
	/// </summary>
	public bool cameraScanned = false;
	public bool isTransferOrder = false;
	/// <summary>
	/// Set by CloseReceiveItemDialog so the next PlayAudioAlert call skips its own search reset;
	/// that call then clears it.
	/// </summary>
	public bool receiveDialogClosed = false;
	/// <summary>
	/// Set when an item-level location is picked in the dialog and cleared when the dialog closes.
	/// </summary>
	public bool itemLevelLocationChanged = false;

	ComboBox<ComboBoxListData> itemLevelComboBox;
	ComboBox<ComboBoxListData> comboBox;

	/// <summary>
	/// Previous item-level selection, whose highlight is removed when a new location is picked.
	/// </summary>
	ComboBoxListData itemLevelLastSelected;

	PurchaseOrderLine selectedPOLine;

	/// <summary>
	/// Lets SaveReceiveItem compare the dialog's choice with the page-level selection.
	/// </summary>
	internal ComboBox<ComboBoxListData> MainLevelLocationPicker => comboBox;
	internal ComboBox<ComboBoxListData> ItemLevelLocationPicker => itemLevelComboBox;

	StackLayout content;
	public StackLayout header;
	List<ComboBoxListData> comboBoxData;

	/// <summary>
	/// NextSelectedItem is written by both the main and item-level selection handlers.
	/// LastSelectedItem tracks only the main picker's highlight.
	/// </summary>
	ComboBoxListData LastSelectedItem;
	ComboBoxListData NextSelectedItem;

	/// <summary>
	/// The open receive dialog and the serial panel popup. CloseReceiveItemDialog closes
	/// popupElement.
	/// </summary>
	PopupElement popupElement;
	PopupElement serialPopup;

	/// <summary>
	/// Row shown in the open dialog. ShowReceiveItemDialog sets it, and the swipe edit and delete
	/// handlers use it to adjust the row's delivered amount.
	/// </summary>
	ReceivePOViewModel itemModel;
	EnhancedButton acceptDeliveryButton;

	/// <summary>
	/// Post-incremented for every queued entry, so each savedPOItems entry has a unique EditId that
	/// the swipe actions pass as their command parameter.
	/// </summary>
	int editItemId = 0;
	SwipeCollectionView itemsToEdit;
	/// <summary>
	/// Moves this session's amounts into OriginalDelivered, so remaining quantities computed as
	/// polqty minus OriginalDelivered count them as already received. With OriginalDelivered 2 and
	/// delivered 5, it becomes 7.
	/// </summary>
	private void IncreaseOriginalDeliveredAmount(List<ReceivePOViewModel> successfulReceivedItems)
	{ 
		foreach (var item in successfulReceivedItems)
		{
			item.OriginalDelivered += item.delivered;
		}
	}
	//Receive all items on screen that have a delivered value over 0
	//savedPOItems is the items on the flyout that are marked as picked, so those are added too and then everything is clear
	private async void AccpetDeliveryButton_Clicked(object sender, EventArgs e)
    {
		// Transfer mode takes rows straight from the screen; purchase order mode takes queued
		// entries. Both need a positive delivered amount and a line not yet fully received, so a
		// row with polqty 10 and OriginalDelivered 10 is left out.
		var successfulReceivedItems = isTransferOrder ? ItemsModelList.FindAll(to => to.OriginalDelivered < to.polqty && to.delivered > 0) : savedPOItems.FindAll(po => po.delivered > 0 && po.OriginalDelivered < po.polqty);
		if (successfulReceivedItems.Count == 0)
		{
			// With nothing to receive, the page stays open after a notice that 0 items were
			// received.
			var confirmation = await new ZenAlert("", string.Format("0 {0} have been received", Lexicon.GetConcept("ITEMMASTER", false)).ToLower(), mOk, "", true).DisplayZenAlert();
			return;
		}

		// 0 means the save failed and keeps the page open with an error. Any other value pops the
		// page at the end.
		int output = 0;
		if (isTransferOrder)
        {
			List<TransferOrderItemReceiveExtra> transferOrderItems = new List<TransferOrderItemReceiveExtra>();
			var transferOrderReceive = OfflineManager.GetTransferOrderReceive(TransferOrder.TransferOrderId, App.Settings.lastcompanyid, TransferOrder.OfflineTransferOrderReceiveId);
			// After the loop this holds the last row's location, which is the order-level location
			// sent when putaway is not specified.
			int chosenReceiveLocation = 0;
			foreach (var item in successfulReceivedItems)
			{ 
				chosenReceiveLocation = item.LocationId > 0 ? item.LocationId : ReceiveLocationId;
				var offlineItem = TransferOrderReceiveDataAccess.GetTransferOrderItemReceive(0, App.Settings.lastcompanyid, TransferOrder.OfflineTransferOrderReceiveId, item.TransferOrderItemId);
				var transferOrderItem = OfflineManager.GetTransferOrderItemReceive(0, App.Settings.lastcompanyid, TransferOrder.OfflineTransferOrderReceiveId, item.TransferOrderItemId);
				// ReceivedQuantity carries only this session's amount, while DeliveredQuantity
				// accumulates: a stored 3 plus 5 received now becomes 8.
				float deliveredQuantity = (float)item.delivered;
				transferOrderItem.ReceivedQuantity = deliveredQuantity;
				transferOrderItem.DeliveredQuantity += deliveredQuantity;
				// With putaway on, every line goes to PutawayLocationId. Otherwise each goes to
				// its row location, or the page location when that is 0.
				transferOrderItem.LocationId = App.LoggedInUser.specifyputaway == 1 ? PutawayLocationId : chosenReceiveLocation;
				transferOrderItem.SerialNumbers = item.SerialNumbers;
				transferOrderItems.Add(transferOrderItem);
			}

			try
			{
				int location = App.LoggedInUser.specifyputaway == 1 ? PutawayLocationId : chosenReceiveLocation;
				// All lines go out in one call, with the putaway flag taken from the user's
				// specifyputaway setting.
				TransferOrder transferOrder = await RestManager.ReceiveTransferOrder(transferOrderItems, TransferOrder.TransferOrderId, location, App.LoggedInUser.specifyputaway == 1);
				output = 1;
				// A completed transfer deletes the stored receive, and an incomplete one rewrites
				// each stored line.
				if (transferOrder.Completed)
				{
					TransferOrderReceiveDataAccess.DeleteTransferOrderReceiveData(App.Settings.lastcompanyid, TransferOrder.OfflineTransferOrderReceiveId);
				}
				else
				{
					foreach (var transferOrderItem in transferOrderItems)
					{
						var offlineItem = TransferOrderReceiveDataAccess.GetTransferOrderItemReceive(transferOrderItem.TransferOrderItemId, App.Settings.lastcompanyid, TransferOrder.OfflineTransferOrderReceiveId, transferOrderItem.OfflineTransferOrderItemId);
						// Received on the server, so the stored line has nothing left to replay.
						transferOrderItem.ReceivedQuantity = 0;
						TransferOrderReceiveDataAccess.UpdateTransferOrderItemReceive(TransferOrderReceiveDataAccess.ConvertTransferOrderItemReceiveToOffline(transferOrderItem, TransferOrder.OfflineTransferOrderReceiveId, offlineItem));
					}
				}
				IncreaseOriginalDeliveredAmount(successfulReceivedItems);
			}
			catch (OfflineException oe)
			{
				// Offline, each line is stored with its ReceivedQuantity still set, unlike the
				// online branch, which zeroes it first. The receive still counts as a success and
				// pops the page.
				foreach (var transferOrderItem in transferOrderItems)
				{
					var offlineItem = TransferOrderReceiveDataAccess.GetTransferOrderItemReceive(transferOrderItem.TransferOrderItemId, App.Settings.lastcompanyid, TransferOrder.OfflineTransferOrderReceiveId, transferOrderItem.OfflineTransferOrderItemId);
					TransferOrderReceiveDataAccess.UpdateTransferOrderItemReceive(TransferOrderReceiveDataAccess.ConvertTransferOrderItemReceiveToOffline(transferOrderItem, TransferOrder.OfflineTransferOrderReceiveId, offlineItem));
				}
				output = 1;
				IncreaseOriginalDeliveredAmount(successfulReceivedItems);
			}
			catch (Exception ex) //output remains 0
			{
				// Any other failure keeps the page open with an error and leaves OriginalDelivered
				// unchanged.
				output = 0;
			}
			transferOrderItems = null;
		}
        else
        {
			foreach (var item in successfulReceivedItems)
			{
				// Entries are saved one at a time. An entry that fails the serial or lot check is
				// skipped without a message.
				ItemMaster singleItem = ItemMasterDataAccess.GetItemMasterById(item.imasterid);
				//The amount has to match the number of serials added in the flyout screen
				//The LotNumber is usually empty but has to exist for one marked for lot num
				int location = item.LocationId > 0 ? item.LocationId : ReceiveLocationId;
				var poLine = PurchaseOrder.Items.Find(pol => pol.polid == item.polid);
				// A queued serialized entry holds one serial and delivered 1, so "A" against
				// delivered 1 passes. Fewer serials than delivered, or more than the line's
				// polqty, counts as a mismatch.
				bool itemInSerialNumberMismatch = singleItem.serialized == 1 && 
													(item.SerialNumbers.Split(",").Length < item.delivered ||
												     item.SerialNumbers.Split(",").Length > item.polqty); //have to check for more than poliqty
				// Lot-tracked items need a non-empty Lot. Items without lot tracking pass this
				// check whatever Lot holds.
				if (singleItem.tracklot != 1 || !String.IsNullOrEmpty(item.Lot))
				{
					if (!itemInSerialNumberMismatch)
					{
						// Perishable items use the overload that also stores ExpiryDate, and both
						// overloads pass the entry's Lot.
						output = ((singleItem.perishable == 0)
							? PurchaseOrderDataAccess.SaveReceivedItem(poLine, item.delivered, item.unitcost, location, item.Lot)
							: PurchaseOrderDataAccess.SaveReceivedItem(poLine, item.delivered, item.unitcost, location, item.ExpiryDate, item.Lot));
						if (output != 0)
						{
							//Breaks up the list using the commas to update the list of serial boxes correctly
							if (singleItem.serialized == 1)
							{
								// Each comma-separated serial becomes its own serial record on the
								// same line and location.
								foreach (string singleSerial in item.SerialNumbers.Split(","))
								{
									SerialDataAccess.SaveReceivedSerial(singleSerial, poLine.polid, poLine.polimasterid, location);
								}
							}
							// Only an entry whose save returned non-zero has its amount moved into
							// OriginalDelivered.
							item.OriginalDelivered += item.delivered;
						}
					}
				}
			}
        }
		if (output == 0)
		{
			// Purchase orders show the database error string; transfer orders show a fixed English
			// message.
			await new ZenAlert("", !isTransferOrder ? mDatabaseSaveError : "this WHTO may not be shipped yet", mOk, "", true).DisplayZenAlert();
		}
        else
        {
			await Navigation.PopAsync();
        }
	}
	/// <summary>
	/// Orientation is decided by comparing width and height on each layout pass. A pending reset
	/// from OnAppearing narrows the search bar by 100 once more, and the new mode is broadcast as a
	/// message name.
	/// </summary>
	protected override void OnSizeAllocated(double width, double height)
	{
		base.OnSizeAllocated(width, height);
		if (width > height)
		{
			ScreenMode = "ReceiveLandscape";
		}
		else
		{
			ScreenMode = "ReceivePortrait";
		}

		if (App.Settings.enablebarcodeapplication == 1 && searchWidthReset)
		{
			searchWidthReset = false;
			itemSearchBar.WidthRequest = itemSearchBar.Width - 100;
		}

		MessagingCenter.Send(this, ScreenMode);
	}

	/// <summary>
	/// Applies the page location to every row without a location of its own, writing both the id
	/// and the displayed name.
	/// </summary>
	private void SetLocationInList(ComboBoxListData location)
	{
		foreach (var item in ItemsModelList)
		{
			if (!ItemHasSetDefaultLocation(item))
			{
				item.LocationId = location.Id;
				item.polocation = location.RowText;
			}
		}
	}

	/// <summary>
	/// A row counts as having its own location when its item has a warehouse-level location, when
	/// the user picked one in the dialog (ItemLevelStatus), or when it is Completed. A lookup that
	/// throws counts as no warehouse location.
	/// </summary>
	private bool ItemHasSetDefaultLocation(ReceivePOViewModel item)
	{
		int defaultWarehouseLocationId = 0;

		//This is to find by Item+WHID, if found, and its equal to the currently selected location, thats kept
		try
		{
			int whid = App.LoggedInUser.whid;
			defaultWarehouseLocationId = ItemMasterWarehouseDataAccess.GetItemsWarehouseLocationID(item.imasterid, whid);
		}
		catch (Exception ex)
		{
			defaultWarehouseLocationId = 0;
		}

		if (defaultWarehouseLocationId > 0 || item.ItemLevelStatus || item.Completed)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Only the fully-received and awaiting-shipment messages get a sound, a vibration, an alert
	/// and a full search reset. Any other message, item-not-found included, only resets the list
	/// and keeps the search text, and skips even that right after a dialog closed.
	/// </summary>
	private async void PlayAudioAlert(string message)
	{
		if (message == mFullyReceived || message == mAwaitingShipmentFromOriginWarehouse)
		{
			// The sound plays on a background task and is stopped after 150 ms, so it is a short
			// beep. Vibration failures, as on devices that cannot vibrate, are ignored.
			var player = CrossSimpleAudioPlayer.Current;
			player.Load("AlertSound.wav");
			Task.Run(() =>
			{
				player.Play();
			});
			await Task.Delay(150);
			player.Stop();

			try
			{
				Xamarin.Essentials.Vibration.Vibrate();
			}
			catch (Exception)
			{
			}

			await new ZenAlert("", message, mOk, "", true).DisplayZenAlert();
			ItemsList.Table.SelectedItem = null;
			itemSearchBar.SearchBar.Text = String.Empty;
			RemoveSearchUnfocusEvent();
			cameraScanned = false;
		}
		else if (receiveDialogClosed == false)
		{
			RemoveSearchUnfocusEvent(true);
			cameraScanned = false;
		}
		// Clearing the flag here means it suppresses only the one call that follows a dialog
		// close.
		receiveDialogClosed = false;
		
	}

	/// <summary>
	/// With a barcode application enabled, the search bar is narrowed by 100 units the first time
	/// the page appears. In landscape, a reset flag makes the next OnSizeAllocated narrow it again.
	/// </summary>
	protected override void OnAppearing()
	{
		base.OnAppearing();

		// Resize the SearchBar if there is a Barcode Scanner
		if (App.Settings.enablebarcodeapplication == 1)
		{
			if (ScreenMode == "ReceiveLandscape")
			{
				// Reset
				searchWidthReset = true;					
			}

			if (!searchWidthSet)
			{
				searchWidthSet = true;
				itemSearchBar.WidthRequest = itemSearchBar.Width - 100;
			}
		}
	}

	/// <summary>
	/// Walks rows from index and returns the first whose item matches, or -1. checker "ID" compares
	/// ids, "SKU" compares the lowercased SKU, and anything else compares the lowercased UPC, so
	/// code must already be lowercase. With rows for SKUs A, B and C, checker "SKU", code "b" and
	/// index 0, it returns 1.
	/// </summary>
	private int FindIndexOfSku(int index, List<ReceivePOViewModel> items, string checker, string code, int id = -1)
	{
		// The lowercase lookup list is reloaded on every call, and each row's item is found in it
		// by id.
		var itemMasters = ItemMasterDataAccess.GetAllSkusAndUpcsToLower();
		while (index < items.Count)
		{
			ItemMaster item = itemMasters.Find(individualItem => individualItem.ItemMasterToLower.imasterid == items[index].imasterid).Original;
			if (checker == "ID")
			{
				if (item.imasterid == id)
				{
					return index;
				}
				index++;
			} 
			else if (checker == "SKU")
			{
				if (item.imastersku.ToLower() == code)
				{
					return index;
				}
				index++;
			}
			else
			{
				if (item.imasterupc.ToLower() == code)
				{
					return index;
				}
				index++;
			}
		}
		return -1;
	}

	/// <summary>
	/// Lowercases the code, finds the first matching row from index and passes it to the receiving
	/// step for ids or for codes. With no match, the item-not-found alert runs on the main thread.
	/// </summary>
	private async void CheckItemsReceived(int index, List<ReceivePOViewModel> items, string checker, string code = null, int id = -1)
	{
		int foundItem = code == null ? FindIndexOfSku(index, items, checker, null, id) : FindIndexOfSku(index, items, checker, code.ToLower(), id);
		var itemFound = false;
		if (foundItem != -1)
		{
			if (checker == "ID")
			{
				ExecuteItemReceivingById(foundItem, items, id);
			}
			else
			{
				ExecuteItemReceivingByCode(foundItem, items, checker, code.ToLower());
			}
		}
		else if (!itemFound)
		{
			Device.BeginInvokeOnMainThread(() =>
			{
				PlayAudioAlert(mItemNotFound);
			});
			itemFound = true;
		}
	}

	/// <summary>
	/// Selects a row only when it is still short of polqty, its code matches and the search bar is
	/// not focused, so partial typing never starts receiving. A fully received row passes the scan
	/// to the next row when that row has the same code. So with row 0 at 5 of 5 and row 1 at 0 of
	/// 3, the scan lands on row 1.
	/// </summary>
	private async void ExecuteItemReceivingByCode(int index, List<ReceivePOViewModel> items, string checker, string code)
	{
		ReceivePOViewModel item = items[index];
		string nextItemCode = null;
		// The row's SKU or UPC is found through its polvitemno and the first item master returned.
		string itemSku = checker == "SKU" ? ItemMasterDataAccess.GetItemMasterBySKU(item.polvitemno)[0].imastersku.ToLower() : ItemMasterDataAccess.GetItemMasterBySKU(item.polvitemno)[0].imasterupc.ToLower();

		try
		{
			// Reading past the last row throws ArgumentOutOfRangeException, which leaves
			// nextItemCode null so no further row is tried.
			nextItemCode = checker == "SKU" ? ItemMasterDataAccess.GetItemMasterBySKU(items[index + 1].polvitemno)[0].imastersku.ToLower() : ItemMasterDataAccess.GetItemMasterBySKU(items[index + 1].polvitemno)[0].imasterupc.ToLower();
		}
		catch (ArgumentOutOfRangeException exception)
		{
		}

		if (item.Received < item.polqty && itemSku == code)
		{
			if (!itemSearchBar.SearchBar.IsFocused)
			{
				//Correct Search = Show datalist with results
				SearchUnfocusTask();
				// Setting the selection raises ItemSelected, running whichever handler
				// SearchUnfocusTask just attached.
				ItemsList.Table.SelectedItem = item;
			}
		}
		else if (item.Received >= item.polqty && nextItemCode == code)
		{
			index++;
			ExecuteItemReceivingByCode(index, items, checker, code);
		}
		//complete = full amount has been delivered - partial amounts can be saved and allowed to add new quantities each time its saved beyond the expected amount
		else if (isTransferOrder && item.polqty == 0)
		{
			// A transfer line with polqty 0 gets the awaiting-shipment alert instead of the
			// fully-received one.
			await Task.Run(() =>
			{
				Device.BeginInvokeOnMainThread(() =>
					{
						PlayAudioAlert(mAwaitingShipmentFromOriginWarehouse);
					});
			});
		}
		else
		{//polqty == delivered
			await Task.Run(() =>
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					PlayAudioAlert(mFullyReceived);
				});
			});
		}

	}

	/// <summary>
	/// Same flow as ExecuteItemReceivingByCode but with item master ids. The next row's id decides
	/// whether a fully received row hands the scan to the following one.
	/// </summary>
	private async void ExecuteItemReceivingById(int index, List<ReceivePOViewModel> items, int id)
	{
		ReceivePOViewModel item = items[index];
		int itemId = App.Settings.enableonetoonescanning == 1 ? ItemMasterDataAccess.GetItemMasterById(id).imasterid : ItemMasterDataAccess.GetItemMasterById(id).imasterid;
		int nextItemId = -1;

		try
		{
			// At the last row the index read throws and nextItemId stays -1, which matches no
			// item.
			nextItemId = App.Settings.enableonetoonescanning == 1 ? ItemMasterDataAccess.GetItemMasterById(items[index + 1].imasterid).imasterid : ItemMasterDataAccess.GetItemMasterById(items[index + 1].imasterid).imasterid;
		}
		catch (ArgumentOutOfRangeException exception)
		{
		}

		if (item.Received < item.polqty && itemId == id)
		{
			if (!itemSearchBar.SearchBar.IsFocused)
			{
				//Correct Search = Show datalist with results
				SearchUnfocusTask();
				ItemsList.Table.SelectedItem = item;
			}
		}
		else if (item.Received >= item.polqty && nextItemId == id)
		{
			index++;
			ExecuteItemReceivingById(index, items, id);
		}
		else if (isTransferOrder && item.polqty == 0)
		{
			await Task.Run(() =>
			{
				Device.BeginInvokeOnMainThread(() =>
					{
						PlayAudioAlert(mAwaitingShipmentFromOriginWarehouse);
					});
			});
		}
		else
		{
			await Task.Run(() =>
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					PlayAudioAlert(mFullyReceived);
				});
			});
		}
	}

	//Used for both PO and WHTO - if receiving all of an item that is not batch, the received process is simplified
	private async void ReceiveOneToOne(object sender, EventArgs e)
	{	
		// Warehouse check
		if (ReceiveLocationId <= 0)
		{
			// Turns a single matched scan straight into a saved receipt of one unit for items that
			// need no extra detail, and sends other items on to the full dialog. Both location
			// checks run before the selection is read, and each failure alerts and resets the
			// search.
			await new ZenAlert("", mNoLocationError, mOk, "", true).DisplayZenAlert();
			RemoveSearchUnfocusEvent();
			return;
		}
		
		// Is Warehouse specifying putaway locations
		if (App.LoggedInUser.specifyputaway == 1 && PutawayLocationId <= 0) 
		{
			await new ZenAlert("", mNoLocationError, mOk, "", true).DisplayZenAlert();
			RemoveSearchUnfocusEvent();
			return;
		}
        //If the scanned item (or the selected one in the case of a PO) does not exist the selected item will be null
        //This plays a sound on app configured to do so
		if (ItemsList.Table.SelectedItem == null)
		{
			// A null selection means the scan matched no row.
			await Task.Run(() =>
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					PlayAudioAlert(mItemNotFound);
				});
			});
			return;
		}


		ReceivePOViewModel itemModel = (ReceivePOViewModel)ItemsList.Table.SelectedItem;

		//INCOMPLETE WHTO lines cant be scanned in 1:1
		if (itemModel.polqty <= 0)
		{
			// A line with polqty 0 or less cannot take a one-to-one scan.
			await new ZenAlert("", mAwaitingShipmentFromOriginWarehouse, mOk, "", true).DisplayZenAlert();
			RemoveSearchUnfocusEvent();
			return;
		}

		int index = ItemsModelList.IndexOf(itemModel);
        PurchaseOrderLine poLine = null;
		TransferOrderItemReceive toi = null;
		if (isTransferOrder)
		{
			toi = OfflineManager.GetTransferOrderItemReceive(0, App.Settings.lastcompanyid, TransferOrder.OfflineTransferOrderReceiveId, itemModel.TransferOrderItemId);
		}
		else
        {
			// Purchase order lines share their index with ItemsModelList rows, so the row's
			// position finds its line.
			poLine = PurchaseOrder.Items[ItemsModelList.IndexOf(itemModel)];
		}
        
        ItemMaster itemMaster = ItemMasterDataAccess.GetItemMasterById(toi == null ? poLine.polimasterid : toi.ItemId);
        decimal unitCost = itemModel.unitcost;
        
        // Every one-to-one scan receives exactly one unit.
        double quantity = Convert.ToDouble(1);
        
        if (quantity < 1)
	    {
            await new ZenAlert("", mNoQuantityError, mOk, "", true).DisplayZenAlert();
            ToggleDialogButtons();
            return;
        }
        
        ZenAlert requiredInfoModalResult;
        
        // Items that need extra details go to the full dialog instead. For purchase orders these
        // are lot-tracked, serialized or perishable items; for transfers, serialized items.
        if (!isTransferOrder && (itemMaster.tracklot == 1 || itemMaster.serialized == 1 || itemMaster.perishable == 1)
            || (isTransferOrder && (itemMaster.serialized == 1)))
        {
            RemoveSearchUnfocusEvent();
            requiredInfoModalResult = new ZenAlert("Information Required", "This item requires additional info", mOk, mCancel, true);
            await requiredInfoModalResult.DisplayZenAlert();
            
			if (requiredInfoModalResult.Result)
			{
				// The dialog handler stays attached just long enough for this selection to raise
				// ItemSelected. It is then removed so later selection changes don't reopen the
				// dialog.
				ItemsList.Table.ItemSelected += ShowReceiveItemDialog;
				ItemsList.Table.SelectedItem = itemModel;
				ItemsList.Table.ItemSelected -= ShowReceiveItemDialog;
			}
		
			return;
		}

        // Receiving beyond the open quantity asks first. With polqty 4 and Received 4, the scan of
        // 1 exceeds the 0 still open, and Cancel abandons it.
        if (quantity > (itemModel.polqty - itemModel.Received))
        {
            requiredInfoModalResult = new ZenAlert("", mOverDeliverError, mOk, mCancel, true);
            await requiredInfoModalResult.DisplayZenAlert();
            if (!requiredInfoModalResult.Result)
            {
                RemoveSearchUnfocusEvent();
                return;
            }
        }

        // A null lot entry is passed as an empty string.
        string lot = LotNumberEntry.Text == null ? "" : LotNumberEntry.Text;

        int ChosenReceiveLocation = 0;

        int defaultWarehouseLocationId = GetItemsAssignedLocationId(itemMaster.imasterid);

        // The row's own location wins when above 0. Its name goes into polocation so the list
        // shows where the unit went.
        ChosenReceiveLocation = itemModel.LocationId > 0 ? itemModel.LocationId : ReceiveLocationId;

        itemModel.polocation = LocationDataAccess.GetInvLocation(ChosenReceiveLocation).ilname;

        int output = 0;

        // With putaway specified, purchase order units are saved at PutawayLocationId and
        // transfers are sent with the putaway flag true.
        if (App.LoggedInUser.specifyputaway == 1)
        {            
            if (isTransferOrder)
			{
				var transferOrderReceive = OfflineManager.GetTransferOrderReceive(TransferOrder.TransferOrderId, App.Settings.lastcompanyid, TransferOrder.OfflineTransferOrderReceiveId);
				var transferOrderItem = OfflineManager.GetTransferOrderItemReceive(0, App.Settings.lastcompanyid, TransferOrder.OfflineTransferOrderReceiveId, itemModel.TransferOrderItemId);
				var offlineItem = TransferOrderReceiveDataAccess.GetTransferOrderItemReceive(0, App.Settings.lastcompanyid, TransferOrder.OfflineTransferOrderReceiveId, itemModel.TransferOrderItemId);
				
				// Scanned serials are joined as "first,second,...", with no comma before the
				// first.
				for (int i = 0; i < Serials.Count; i++)
				{
					if (i == 0)
					{
						transferOrderItem.SerialNumbers = Serials[i].SVM.SerialNumber;
					}
					else
					{
						transferOrderItem.SerialNumbers += "," + Serials[i].SVM.SerialNumber;
					}
				}

				// The earlier ReceivedQuantity is kept so a failed call can restore it on the item.
				float oldReceiveQty = transferOrderItem.ReceivedQuantity;
                // ReceivedQuantity becomes this scan's single unit, while DeliveredQuantity grows
                // by it.
                transferOrderItem.ReceivedQuantity = (float)quantity;
                transferOrderItem.DeliveredQuantity += (float)quantity;
				try
				{
					// The one line is sent on its own, with PutawayLocationId and the putaway flag
					// set.
					TransferOrder transferOrder = await RestManager.ReceiveTransferOrder(new List<TransferOrderItemReceiveExtra>() { transferOrderItem }, TransferOrder.TransferOrderId, PutawayLocationId, true);
					output = 1;
					// The server result decides the stored copy. An incomplete transfer updates
					// the stored line; a completed one deletes the stored receive.
					if (!transferOrder.Completed)
					{
						TransferOrderReceiveDataAccess.UpdateTransferOrderItemReceive(TransferOrderReceiveDataAccess.ConvertTransferOrderItemReceiveToOffline(transferOrderItem, TransferOrder.OfflineTransferOrderReceiveId, offlineItem));
					}
					else
					{
						TransferOrderReceiveDataAccess.DeleteTransferOrderReceiveData(App.Settings.lastcompanyid, TransferOrder.OfflineTransferOrderReceiveId);
					}
				}
				catch (OfflineException oe)
				{
					// Offline, the scan still counts as received, and the line is stored with
					// PutawayLocationId as its location.
					output = 1;
					transferOrderItem.LocationId = PutawayLocationId;
					TransferOrderReceiveDataAccess.UpdateTransferOrderItemReceive(TransferOrderReceiveDataAccess.ConvertTransferOrderItemReceiveToOffline(transferOrderItem, TransferOrder.OfflineTransferOrderReceiveId, offlineItem));
				}
				catch (Exception ex)
				{
					// output 0 leads to the error alert below and leaves the row counts unchanged.
					output = 0;
					transferOrderItem.ReceivedQuantity = oldReceiveQty;
					quantity = 0.0;

				}
			}
			else
			{ 
				output = itemMaster.perishable == 0
					? PurchaseOrderDataAccess.SaveReceivedItem(poLine, quantity, unitCost, PutawayLocationId, lot)
					: PurchaseOrderDataAccess.SaveReceivedItem(poLine, quantity, unitCost, PutawayLocationId, ExpiryEntry.Date, lot);
			}
        }
        else // Do not have a PutawayLocation
        { 
			// Without putaway specified, transfers are sent with the putaway flag false, and
			// purchase order units are saved at the row or page location.
			if (isTransferOrder)
			{
				var transferOrderReceive = OfflineManager.GetTransferOrderReceive(TransferOrder.TransferOrderId, App.Settings.lastcompanyid, TransferOrder.OfflineTransferOrderReceiveId);
				var transferOrderItem = OfflineManager.GetTransferOrderItemReceive(0, App.Settings.lastcompanyid, TransferOrder.OfflineTransferOrderReceiveId, itemModel.TransferOrderItemId);
				var offlineItem = TransferOrderReceiveDataAccess.GetTransferOrderItemReceive(0, App.Settings.lastcompanyid, TransferOrder.OfflineTransferOrderReceiveId, itemModel.TransferOrderItemId);
				for (int i = 0; i < Serials.Count; i++)
				{
					if (i == 0)
					{
						transferOrderItem.SerialNumbers = Serials[i].SVM.SerialNumber;
					}
					else
					{
						transferOrderItem.SerialNumbers += "," + Serials[i].SVM.SerialNumber;
					}
				}

				float oldReceiveQty = transferOrderItem.ReceivedQuantity;
				transferOrderItem.ReceivedQuantity = (float)quantity;
				transferOrderItem.DeliveredQuantity += (float)quantity;
				try
				{
					TransferOrder transferOrder = await RestManager.ReceiveTransferOrder(new List<TransferOrderItemReceiveExtra>() { transferOrderItem }, TransferOrder.TransferOrderId, PutawayLocationId, false);
					output = 1;
					if (!transferOrder.Completed)
					{
						TransferOrderReceiveDataAccess.UpdateTransferOrderItemReceive(TransferOrderReceiveDataAccess.ConvertTransferOrderItemReceiveToOffline(transferOrderItem, TransferOrder.OfflineTransferOrderReceiveId, offlineItem));
					}
					else
					{
						TransferOrderReceiveDataAccess.DeleteTransferOrderReceiveData(App.Settings.lastcompanyid, TransferOrder.OfflineTransferOrderReceiveId);
					}
				}
				catch (OfflineException oe)
				{
					output = 1;
					transferOrderItem.LocationId = PutawayLocationId;
					TransferOrderReceiveDataAccess.UpdateTransferOrderItemReceive(TransferOrderReceiveDataAccess.ConvertTransferOrderItemReceiveToOffline(transferOrderItem, TransferOrder.OfflineTransferOrderReceiveId, offlineItem));
				}
				catch (Exception ex)
				{
					output = 0;
					transferOrderItem.ReceivedQuantity = oldReceiveQty;
					quantity = 0.0;
				}
			}
			else
			{
				output = itemMaster.perishable == 0
					? PurchaseOrderDataAccess.SaveReceivedItem(poLine, quantity, unitCost, ChosenReceiveLocation, lot)
					: PurchaseOrderDataAccess.SaveReceivedItem(poLine, quantity, unitCost, ChosenReceiveLocation, ExpiryEntry.Date, lot);
			}
        }

        if (output == 0)
        {
            await new ZenAlert("", !isTransferOrder ? mDatabaseSaveError : "this WHTO may not be shipped yet", mOk, "", true).DisplayZenAlert();
            RemoveSearchUnfocusEvent();
            return;
        }

        // The line counters rise only after a successful save; a failed transfer call set quantity
        // to 0 and returned above. A transfer scan is already received on the server, so it counts
        // as accepted and Accept Delivery does not send it again.
		if (!isTransferOrder)
		{ 
			itemModel.delivered += quantity;
			poLine.delivered += quantity;
		}
		else
		{
			itemModel.OriginalDelivered += quantity;
		}
        // Listeners receive the item master id of the line just received.
        MessagingCenter.Send(this, "updateDelivered", (poLine == null ? toi.ItemId : poLine.polimasterid));
       
        RemoveSearchUnfocusEvent();
    }



	//Finds the location assigned to the item in the user's warehouse
	private int GetItemsAssignedLocationId(int itemId)
	{
		// Looks up the location assigned to the item in the logged-in user's warehouse. Callers
		// treat a value above 0 as assigned and anything else as none.
		int whid = App.LoggedInUser.whid;
		return ItemMasterWarehouseDataAccess.GetItemsWarehouseLocationID(itemId, whid);
	}

	//This guys flips between saved location and item location to check changes
	private void SetAssignedItemLocation(int locationId, ReceivePOViewModel item)
	{
		// Sets the dialog's location selection and placeholder. A row without an item-level choice
		// shows the given location, or the page location when that is 0 or less; a row with one
		// shows its own LocationId. When no entry has the id, nothing new is selected.
		int chosenLocationId = locationId > 0 ? locationId : ReceiveLocationId;
		if (!item.ItemLevelStatus)
		{
			foreach (ComboBoxListData location in itemLevelComboBox.ListItems)
            {
                if (location.Id == chosenLocationId)
                {
                    //DataLists
					itemLevelComboBox.DropDown.SelectedItem = location;
                    //SearchBar
					itemLevelComboBox.SearchBar.Placeholder = "Location: " + location.RowText;
                }
            }
		}
		else
		{
			foreach (ComboBoxListData location in itemLevelComboBox.ListItems)
            {
                if (location.Id == item.LocationId)
                {
                    //DataLists
					itemLevelComboBox.DropDown.SelectedItem = location;
                    //SearchBar
					itemLevelComboBox.SearchBar.Placeholder = "Location: " + location.RowText;
                }
            }
		}		
	}

	/// <summary>
	/// Builds a fresh modal dialog for the selected row each time, after the same location,
	/// selection and polqty checks as ReceiveOneToOne. It shows SKU and progress, location pickers
	/// and a quantity picker capped at the open amount. Cost, lot, expiry and serial inputs appear
	/// as the item needs them, and for purchase orders a swipe list of that item's queued entries;
	/// Save runs SaveReceiveItem.
	/// </summary>
	private async void ShowReceiveItemDialog(object sender, EventArgs e)
	{
		if (ReceiveLocationId <= 0)
		{
			await new ZenAlert("", mNoLocationError, mOk, "", true).DisplayZenAlert();
			RemoveSearchUnfocusEvent();
			return;
		}

		if (ItemsList.Table.SelectedItem == null)
		{
			await Task.Run(() =>
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					PlayAudioAlert(mItemNotFound);
				});
			});
			return;
		}

		// Kept in a field so the swipe edit and delete handlers adjust the same row.
		itemModel = (ReceivePOViewModel)ItemsList.Table.SelectedItem;
		//cant save if we havent received any data
		if (itemModel.polqty <= 0)
		{
			await new ZenAlert("", mAwaitingShipmentFromOriginWarehouse, mOk, "", true).DisplayZenAlert();
			RemoveSearchUnfocusEvent();
			return;
		}

		PurchaseOrderLine poLine = null;
		TransferOrderItemReceive toi = null;
		if (isTransferOrder)
		{
			toi = OfflineManager.GetTransferOrderItemReceive(0, App.Settings.lastcompanyid, TransferOrder.OfflineTransferOrderReceiveId, itemModel.TransferOrderItemId);
		}
		else
		{
			poLine = PurchaseOrder.Items[ItemsModelList.IndexOf(itemModel)];
		}
		ItemMaster itemMaster = ItemMasterDataAccess.GetItemMasterById(toi == null ? poLine.polimasterid : toi.ItemId);


		// Both buttons start enabled each time a dialog opens.
		SaveBtn.IsEnabled = true;
		CancelBtn.IsEnabled = true;

		//Container
		var dialogScrollContainer = new ScrollView();
		var dialogStackContainer = new StackLayout();
		var dialogInputContainer = new StackLayout();


		// Label and value columns share each grid row in a 4 to 6 ratio.
		int labelRatio = 4;
		int entryRatio = 6;
		//ItemMasterInfo

		var itemIdLabel = new PickerInputLabel(Lexicon.GetField("ITEMMASTER", "IMFSKU"));
		var itemIdEntry = new PickerInputLabel(ItemMasterDataAccess.GetItemMasterById(itemModel.imasterid).imastersku);
		itemIdLabel.SetAppThemeColor(VisualElement.BackgroundColorProperty, ZenColor.PageBackground, ZenColor.PageBackgroundDark);
		itemIdEntry.SetAppThemeColor(VisualElement.BackgroundColorProperty, ZenColor.PageBackground, ZenColor.PageBackgroundDark);
		itemIdEntry.HorizontalOptions = LayoutOptions.End;
		var itemIdColumnWidths = new List<View>() { itemIdLabel, itemIdEntry };


		//Quantity
		var qtyLabel = new PickerInputLabel(App.GetString("QTY"));
		var qtyEntry = new Label();
		qtyEntry.BindingContext = itemModel;
		// Bound to the row's PercentageComplete, so the value follows the row while the dialog is
		// open.
		qtyEntry.SetBinding(Label.TextProperty, "PercentageComplete");
		qtyLabel.SetAppThemeColor(VisualElement.BackgroundColorProperty, ZenColor.PageBackground, ZenColor.PageBackgroundDark);
		qtyEntry.SetAppThemeColor(VisualElement.BackgroundColorProperty, ZenColor.PageBackground, ZenColor.PageBackgroundDark);
		qtyEntry.SetAppThemeColor(Label.TextColorProperty, Color.Black, ZenColor.LabelTextDark);
		qtyEntry.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
		qtyEntry.HorizontalOptions = LayoutOptions.End;

		var costIdColumnWidths = new List<View>() { qtyLabel, qtyEntry };

		dialogStackContainer.Children.Add(new InputGrid(itemIdColumnWidths, new List<int>() { labelRatio, entryRatio }));
		dialogStackContainer.Children.Add(new InputGrid(costIdColumnWidths, new List<int>() { labelRatio, entryRatio }));

		// The shared putaway row is shown only when the user specifies putaway locations.
		if (App.LoggedInUser.specifyputaway == 1)
			dialogStackContainer.Children.Add(PutawayLocationRow);


		// A new item-level combo box is built for each dialog over the shared location rows.
		// Transfers get one too, because SaveReceiveItem reads its selection in both modes even
		// though only purchase orders show it.
		itemLevelComboBox = new ComboBox<ComboBoxListData>(comboBoxData, ItemLevelComboBox_TextChanged, ItemLevelComboBox_TextChanged, ItemLevelComboBox_GainedFocus, ItemLevelComboBox_ItemSelected, false, false);
		itemLevelComboBox.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.White, ZenColor.PageBackgroundDark);
		itemLevelComboBox.SearchBar.SetAppThemeColor(Entry.TextColorProperty, Color.Black, Color.White);
		itemLevelComboBox.SearchBar.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.White, ZenColor.ListCellBackgroundEvenDark);
		itemLevelComboBox.SearchBar.SetAppThemeColor(Entry.PlaceholderColorProperty, ZenColor.SearchBarPlaceholder, ZenColor.SearchBarPlaceholderDark);
		itemLevelComboBox.DropDown.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.White, ZenColor.ListCellBackgroundEvenDark);
		itemLevelComboBox.Page = this;

		int receiveItemLocation = GetItemsAssignedLocationId(itemMaster.imasterid);

		SetAssignedItemLocation(receiveItemLocation, itemModel);

		if (!isTransferOrder)
		{
			dialogStackContainer.Children.Add(itemLevelComboBox);

			BoxView boxView = new BoxView
			{
				Color = ZenColor.PopupLineSeperator,
				HeightRequest = 1,
				WidthRequest = 800
			};
			dialogStackContainer.Children.Add(boxView);

		}
		
		// The cap counts what is still open. For transfers that is polqty minus OriginalDelivered;
		// for purchase orders it is polqty minus delivered, which already includes queued amounts.
		// With polqty 10 and delivered 4 the cap is 6, and Math.Max keeps it at 0 once
		// over-received.
		double remainingPOQty = isTransferOrder ? Math.Max(itemModel.polqty - itemModel.OriginalDelivered, 0) : Math.Max(itemModel.polqty - itemModel.delivered, 0);

		DeliveredPicker = new ItemPicker(false);
		// Convert.ToInt32 rounds to the nearest whole number, ties to even, so an open 2.5 allows
		// 2.
		DeliveredPicker.PickerEntry.Max = Convert.ToInt32(remainingPOQty);
		
		dialogInputContainer.Children.Add(DeliveredPicker);

		//If Item is perishable, show expiry date.
		//If Item requires a lot number, show lot number.

		List<int> rowRatios = new List<int>() { 1, 1 };

		if (!isTransferOrder)
		{
			// Only purchase orders show a cost entry, prefilled with the row's unit cost.
			CostEntry.Text = itemModel.unitcost.ToString();
			dialogInputContainer.Children.Add(new InputGrid(new List<View>() { new DialogInputLabel("Unit Cost:"), CostEntry }, rowRatios));
		}


		var lotLabel = new DialogInputLabel(Lexicon.GetField("ITEMMASTER", "IMFLOTNO") + ":");
		lotLabel.SetAppThemeColor(VisualElement.BackgroundColorProperty, ZenColor.PageBackground, ZenColor.PageBackgroundDark);
		// Lot and expiry rows appear only for purchase orders whose item is lot-tracked or
		// perishable. The lot entry starts with the row's last lot.
		if (itemMaster.tracklot == 1 && !isTransferOrder)
		{
			var lotNumberRow = new List<View>() { lotLabel, LotNumberEntry };
			LotNumberEntry.Text = itemModel.Lot;
			LotNumberEntry.SetAppThemeColor(Entry.TextColorProperty, Color.Black, Color.White);
			LotNumberEntry.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.White, ZenColor.EntryBackgroundDark);
			dialogInputContainer.Children.Add(new InputGrid(lotNumberRow, rowRatios));
		}

		var expiryLabel = new DialogInputLabel(mExpiryDate + ":");
		expiryLabel.SetAppThemeColor(VisualElement.BackgroundColorProperty, ZenColor.PageBackground, ZenColor.PageBackgroundDark);
		if (itemMaster.perishable == 1 && !isTransferOrder)
		{
			var expiryRow = new List<View>() { expiryLabel, ExpiryEntry };
			ExpiryEntry.SetAppThemeColor(Entry.TextColorProperty, Color.Black, Color.White);
			ExpiryEntry.SetAppThemeColor(VisualElement.BackgroundColorProperty, ZenColor.EntryBackground, ZenColor.EntryBackgroundDark);
			dialogInputContainer.Children.Add(new InputGrid(expiryRow, rowRatios));
		}

		if (itemMaster.serialized == 1)
		{
			//Serial
			var serialScanButton = new SerialScanButton(mScanSerial);
			// The serial panel is seeded with the quantity now in the picker and the current
			// serial list. Closing it replaces Serials with the panel's list.
			serialScanButton.Clicked += (sender2, e2) => {
				ReceivePOSerialLayout serialPanel;
				if (poLine == null)
				{
					serialPanel = new ReceivePOSerialLayout(toi, Convert.ToDouble(DeliveredPicker.PickerEntry.Text), Serials);
				}
				else
				{
					serialPanel = new ReceivePOSerialLayout(poLine, Convert.ToDouble(DeliveredPicker.PickerEntry.Text), Serials);
				}
				serialPanel.CloseButton.Clicked += (sender3, e3) => {
					Serials = serialPanel.Serials;
					serialPopup.ClosePopupElement();
				};

				var modal = new StackLayout { Children = { serialPanel } };
				serialPopup = new PopupElement(null, modal, true, false);
				Navigation.PushModalAsync(serialPopup);
			};
			dialogInputContainer.Children.Add(serialScanButton);
		}

		// For purchase orders, the item's queued entries are listed so they can be swiped to edit
		// or delete.
		var filteredItemsInSaveDialog = savedPOItems.FindAll(i => i.imasterid == itemMaster.imasterid);
		if (!isTransferOrder && filteredItemsInSaveDialog.Count > 0)
		{
			ZenGrid headerInfoMatrix = new ZenGrid();

			Label expireLot = new Label()
			{
				Text = "Expires",
				TextColor = ZenColor.ListHeaderText,
				BackgroundColor = ZenColor.ListHeaderBackground,
				VerticalTextAlignment = TextAlignment.End,
				HorizontalOptions = LayoutOptions.CenterAndExpand
			};

			Label lotLabelContainer = new Label()
			{
				Text = "Lot No.",
				TextColor = ZenColor.ListHeaderText,
				BackgroundColor = ZenColor.ListHeaderBackground,
				VerticalTextAlignment = TextAlignment.End,
				HorizontalOptions = LayoutOptions.CenterAndExpand
			};

			Label serialLabel = new Label()
			{
				Text = "Serial No.",
				TextColor = ZenColor.ListHeaderText,
				BackgroundColor = ZenColor.ListHeaderBackground,
				VerticalTextAlignment = TextAlignment.End,
				HorizontalOptions = LayoutOptions.CenterAndExpand
			};

			Label currentQty = new Label()
			{
				Text = "Quantity",
				TextColor = ZenColor.ListHeaderText,
				BackgroundColor = ZenColor.ListHeaderBackground,
				VerticalTextAlignment = TextAlignment.End,
				HorizontalOptions = LayoutOptions.CenterAndExpand
			};

			// Columns follow the item's flags. Perishable, lot-tracked items show quantity, expiry
			// and lot; other items show quantity plus one of expiry, serial or lot, checked in
			// that order. The last fixed 30-unit column holds the arrow.
			if (itemMaster.perishable == 1 && itemMaster.tracklot == 1)
			{
				headerInfoMatrix.AddColumn();
				headerInfoMatrix.AddColumn();
				headerInfoMatrix.AddColumn();
				headerInfoMatrix.AddColumn(30, GridUnitType.Absolute);

				headerInfoMatrix.AddRow(25, GridUnitType.Absolute);

				headerInfoMatrix.Children.Add(currentQty, 0, 0);
				headerInfoMatrix.Children.Add(expireLot, 1, 0);
				headerInfoMatrix.Children.Add(lotLabelContainer, 2, 0);

			} 
			else
			{
				headerInfoMatrix.AddColumn();
				headerInfoMatrix.AddColumn();
				headerInfoMatrix.AddColumn(30, GridUnitType.Absolute);

				headerInfoMatrix.Children.Add(currentQty, 0, 0);

				if (itemMaster.perishable == 1)
				{
					headerInfoMatrix.Children.Add(expireLot, 1, 0);
				}
				else if (itemMaster.serialized == 1)
				{
					headerInfoMatrix.Children.Add(serialLabel, 1, 0);
				}
				else if (itemMaster.tracklot == 1)
				{
					headerInfoMatrix.Children.Add(lotLabelContainer, 1, 0);
				}
			}

			headerInfoMatrix.BackgroundColor = ZenColor.ListHeaderBackground;

			itemsToEdit = new SwipeCollectionView(SelectionMode.Single);
			itemsToEdit.Header = headerInfoMatrix;
			itemsToEdit.ItemsSource = filteredItemsInSaveDialog;
			itemsToEdit.ItemTemplate  = new DataTemplate(() =>{ 

				// Each cell's swipe actions carry the entry's EditId, which EditDeliveredQty and
				// RemoveDeliveredQty use to find it.
				ZenSwipeView swipeElement = new ZenSwipeView("EditId");

				SwipeViewGrid editGridInfo = new SwipeViewGrid();
				GridLabel labelExpireEditColumn = new GridLabel("ExpiryDate", "{0:yyyy/MM/dd}");
				GridLabel labelLotEditColumn = new GridLabel("Lot");
				GridLabel labelSerialEditColumn = new GridLabel("SerialNumbers");
				GridLabel labelQuantityEditColumn = new GridLabel("delivered");

				if (itemMaster.perishable == 1 && itemMaster.tracklot == 1)
				{
					editGridInfo.AddColumn();
					editGridInfo.AddColumn();
					editGridInfo.AddColumn();

					editGridInfo.AddRow(75, GridUnitType.Absolute);
					editGridInfo.AddLabel(labelQuantityEditColumn, 0, 0);
					editGridInfo.AddLabel(labelExpireEditColumn, 1, 0);
					editGridInfo.AddLabel(labelLotEditColumn, 2, 0);
				}
				else
				{
					editGridInfo.AddColumn();
					editGridInfo.AddColumn();
					editGridInfo.AddRow(75, GridUnitType.Absolute);
					editGridInfo.AddLabel(labelQuantityEditColumn, 0, 0);

					if (itemMaster.perishable == 1)
					{
						editGridInfo.AddLabel(labelExpireEditColumn, 1, 0);
					}
					else if (itemMaster.serialized == 1)
					{
						editGridInfo.AddLabel(labelSerialEditColumn, 1, 0);
					}
					else if (itemMaster.tracklot == 1)
					{
						editGridInfo.AddLabel(labelLotEditColumn, 1, 0);
					}
				}

				editGridInfo.AddRightArrow(25);

				// Serialized entries can only be deleted, since each holds one serial with a
				// delivered amount of 1.
				if (itemMaster.serialized != 1)
				{
					swipeElement.AddEditSwipeItem(EditDeliveredQty, "EditId");
				}

				swipeElement.AddDeleteSwipeItem(RemoveDeliveredQty, "EditId");
				swipeElement.SetSwipeItems();


				StackLayout cell = new StackLayout();
				cell.HorizontalOptions = LayoutOptions.CenterAndExpand;
				cell.VerticalOptions = LayoutOptions.CenterAndExpand;
				cell.Children.Add(editGridInfo);
				

				StackLayout editCellContainer = cell; 
				editCellContainer.SetAppThemeColor(VisualElement.BackgroundColorProperty, ZenColor.GridCellBackground, ZenColor.GridCellBackgroundDark);
				swipeElement.Content = editCellContainer;
				
				return swipeElement;
			});
			itemsToEdit.HeightRequest = 150;
			dialogInputContainer.Children.Add(itemsToEdit);
		}

		IList<View> dialogContainerChildren = dialogInputContainer.Children;

		//Buttons
		var buttonLayout = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, Children = { SaveBtn, CancelBtn } };
		dialogContainerChildren.Add(buttonLayout);


		dialogScrollContainer.Content = dialogInputContainer;

		dialogStackContainer.Children.Add(dialogScrollContainer);

		// The search bar loses focus before the modal opens.
		itemSearchBar.Unfocus();
		popupElement = new PopupElement(null, dialogStackContainer, true, true);
		await Navigation.PushModalAsync(popupElement);
	}

	/// <summary>
	/// Opens a small picker to change one queued entry's amount, found by the EditId passed from
	/// the swipe item. Save takes the old amount off the row, then either sets the new amount or
	/// removes the entry when it is 0 or less. It adds the new amount back, refreshes the swipe
	/// list and resets the dialog picker's cap. A row at delivered 6 with an entry of 4 changed to
	/// 2 ends at 4.
	/// </summary>
	private async void EditDeliveredQty(object sender, EventArgs e)
	{
		int editId;
		bool editButtonsTapped = false;
		SwipeItemView swipeItem = (SwipeItemView)sender;
		editId = (int)swipeItem.CommandParameter;
		var foundSavedItem = savedPOItems.Find(i => i.EditId == editId);
		var editPicker = new ItemPicker(false);
		// The edit cap is the line's quantity minus what earlier sessions received.
		editPicker.PickerEntry.Max = (int)Math.Max(itemModel.polqty - itemModel.OriginalDelivered, 0);
		//Save/Cancel buttons
		var editSaveButton = new EnhancedButton()
		{
			Text = App.GetString("Save"),
			BackgroundColor = ZenColor.SaveButtonBackground,
			TextColor = Color.White
		};
		editSaveButton.Clicked += async (editSender, editEvent) => {
			// editButtonsTapped makes Save and Cancel act once, so a double tap neither adjusts
			// the row twice nor pops two modals.
			if (editButtonsTapped == false)
			{
				bool success;
				itemModel.delivered -= foundSavedItem.delivered;
				editButtonsTapped = true;
				double newVal = Convert.ToDouble(editPicker.PickerEntry.Text);
				if (newVal > 0)
				{
					foundSavedItem.delivered = newVal;
					success = true;
				}
                else 
				{
					savedPOItems.Remove(foundSavedItem);
					success = true;
				}

				if (success) 
				{
					itemModel.delivered += newVal;
					var filteredByItem = savedPOItems.FindAll(i => i.imasterid == itemModel.imasterid);
					itemsToEdit.ItemsSource = filteredByItem;

					// The dialog's cap is recomputed from the new delivered total: polqty 10 with
					// delivered 4 allows 6.
					double remainingPOQty = isTransferOrder? Math.Max(itemModel.polqty - itemModel.OriginalDelivered, 0) : Math.Max(itemModel.polqty - itemModel.delivered, 0);
					DeliveredPicker.PickerEntry.Max = Convert.ToInt32(remainingPOQty);
				}

				await Navigation.PopModalAsync();
			}
		};
		var editCancelButton = new EnhancedButton()
		{
			Text = App.GetString("Cancel"),
			BackgroundColor = ZenColor.CancelButtonBackground,
			TextColor = Color.White
		};
		editCancelButton.Clicked += async (cancelSender, cancelEvent) => {
			if (editButtonsTapped == false)
			{
				editButtonsTapped = true;
				await Navigation.PopModalAsync();
			}
		};
		var buttonStackContainer = new StackLayout { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Center, Children = { editSaveButton, editCancelButton } };
		buttonStackContainer.SetAppThemeColor(VisualElement.BackgroundColorProperty, ZenColor.PageBackground, ZenColor.PageBackgroundDark);
		var editModal = new StackLayout { HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, Children = { editPicker, buttonStackContainer } };
		editModal.SetAppThemeColor(VisualElement.BackgroundColorProperty, ZenColor.PageBackground, ZenColor.PageBackgroundDark);
		var editPopElement = new PopupElement(null, editModal, true, true);
		await Navigation.PushModalAsync(editPopElement);
	}

	/// <summary>
	/// Deletes the swiped queued entry, takes its amount off the row, refreshes the list and
	/// recomputes the cap. A row at delivered 6 losing an entry of 4 drops to 2, so with polqty 10
	/// the dialog then allows 8.
	/// </summary>
	private void RemoveDeliveredQty(object sender, EventArgs e)
	{
		int editId;
		SwipeItemView swipeItem = (SwipeItemView)sender;
		editId = (int)swipeItem.CommandParameter;
		var foundSavedItem = savedPOItems.Find(i => i.EditId == editId);
		savedPOItems.Remove(foundSavedItem);
		itemModel.delivered -= foundSavedItem.delivered;
		var filteredByItem = savedPOItems.FindAll(i => i.imasterid == itemModel.imasterid);
		itemsToEdit.ItemsSource = filteredByItem;
		double remainingPOQty = isTransferOrder ? Math.Max(itemModel.polqty - itemModel.OriginalDelivered, 0) : Math.Max(itemModel.polqty - itemModel.delivered, 0);
		DeliveredPicker.PickerEntry.Max = Convert.ToInt32(remainingPOQty);
	}

	//DataList Picker
	private void MainComboBox_ItemSelected(object sender, EventArgs e)
	{
		// Highlights the chosen location, shows it as the placeholder and clears the typed text.
		// It then makes the location ReceiveLocationId and pushes it to every row without its own.
		// A null selection makes the BackgroundColor write throw, which the empty catch absorbs
		// before any location changes.
		try
		{
			NextSelectedItem = (ComboBoxListData)comboBox.DropDown.SelectedItem;
			if (LastSelectedItem != null)
			{
				LastSelectedItem.BackgroundColor = comboBox.BackgroundColor;
			}
			NextSelectedItem.BackgroundColor = ZenColor.SaveButtonBackground;
			LastSelectedItem = NextSelectedItem;
			comboBox.SearchBar.Placeholder = "Location: " + NextSelectedItem.RowText;
			comboBox.SearchBar.Text = string.Empty;

			ReceiveLocationId = NextSelectedItem.Id;
			SetLocationInList(NextSelectedItem);

			Device.BeginInvokeOnMainThread(() =>
			{
				comboBox.Unfocus();
			});
		}
		catch (Exception exception)
		{

		}
	}

	/// <summary>
	/// Highlights the choice as the main picker does, but writes it straight onto the dialog's row
	/// as its LocationId and sets itemLevelLocationChanged.
	/// </summary>
	private void ItemLevelComboBox_ItemSelected(object sender, EventArgs e)
	{
		try
		{
			NextSelectedItem = (ComboBoxListData)itemLevelComboBox.DropDown.SelectedItem;
			if (itemLevelLastSelected != null)
			{
				itemLevelLastSelected.BackgroundColor = itemLevelComboBox.BackgroundColor;
			}
			NextSelectedItem.BackgroundColor = ZenColor.SaveButtonBackground;
			itemLevelLastSelected = NextSelectedItem;
			itemLevelComboBox.SearchBar.Placeholder = "Location: " + NextSelectedItem.RowText;
			itemLevelComboBox.SearchBar.Text = string.Empty;

			itemModel.LocationId = NextSelectedItem.Id;

			individualItemLocation = NextSelectedItem.Id;
			itemLevelLocationChanged = true;

			Device.BeginInvokeOnMainThread(() =>
			{
				itemLevelComboBox.Unfocus();
			});
		}
		catch (Exception exception)
		{
		}
	}

	/// <summary>
	/// The 150 ms wait lets a matching handler clear the text first. Only text still present then
	/// triggers the sound, vibration and alert, after which the text is cleared.
	/// </summary>
	private async void ShowLocationNotFoundAlert(ComboBox<ComboBoxListData> box)
	{
		await Task.Delay(150);
		if (box.SearchBar.Text == String.Empty)
			return;
		var player = CrossSimpleAudioPlayer.Current;
		player.Load("AlertSound.wav");
		Task.Run(() =>
		{
			player.Play();
		});
		await Task.Delay(150);
		player.Stop();

		try
		{
			Xamarin.Essentials.Vibration.Vibrate();
		}
		catch (Exception)
		{
		}

		await new ZenAlert("", mLocationNotFound, mOk, "", true).DisplayZenAlert();
		box.SearchBar.Text = string.Empty;
	}

	/// <summary>
	/// Scrolls to the current choice. With empty text, it moves focus back to the entry on the main
	/// thread and shows the scan-or-search prompt.
	/// </summary>
	private void MainComboBox_GainedFocus(object sender, EventArgs e)
	{
		if (comboBox.DropDown.SelectedItem != null)
		{
			comboBox.DropDown.ScrollTo(comboBox.DropDown.SelectedItem, ScrollToPosition.MakeVisible, true);
		}
		//If the text in the search bar onfocus is nothing
		var bar = (ComboBoxEntry)sender;
		if (string.IsNullOrEmpty(bar.Text) || string.IsNullOrWhiteSpace(bar.Text))
		{
			//Work around because IsFocused cant handle setting sender to the selected dropdown as datalist and search bar have different depths of focus - a depth for entry and then list itself
			Device.BeginInvokeOnMainThread(async () => {
				comboBox.Unfocus();
				comboBox.DropDown.Unfocus();
				comboBox.SearchBar.Focus();
			});
			bar.Placeholder = mScanOrSearchLocation;
		}
	}

	private void ItemLevelComboBox_GainedFocus(object sender, EventArgs e)
	{
		if (itemLevelComboBox.DropDown.SelectedItem != null)
		{
			itemLevelComboBox.DropDown.ScrollTo(itemLevelComboBox.DropDown.SelectedItem, ScrollToPosition.MakeVisible, true);
		}
		//If the text in the search bar onfocus is nothing
		var bar = (ComboBoxEntry)sender;
		if (string.IsNullOrEmpty(bar.Text) || string.IsNullOrWhiteSpace(bar.Text))
		{
			//Work around because IsFocused cant handle setting sender to the selected dropdown as datalist and search bar have different depths of focus - a depth for entry and then list itself
			Device.BeginInvokeOnMainThread(async () => {
				itemLevelComboBox.Unfocus();
				itemLevelComboBox.DropDown.Unfocus();
				itemLevelComboBox.SearchBar.Focus();
			});
			bar.Placeholder = mScanOrSearchLocation;
		}
	}

	/// <summary>
	/// The dropdown shows only while the entry has focus, and empty text lists all locations. Text
	/// starting with "LOC+" is a scanned location id: "LOC+12" looks up location 12 and replaces
	/// the text with its name, which runs this handler again. Focused typing filters by
	/// case-insensitive containment. Unfocused text must equal a location name exactly, or the
	/// not-found alert follows.
	/// </summary>
	private void MainComboBox_TextChanged(object sender, EventArgs e)
	{
		var bar = (ComboBoxEntry)sender;
		comboBox.DropDown.IsVisible = bar.IsFocused ? true : false;

		//if there isnt anything in the searchbar, show everything - if its focused
		if (string.IsNullOrWhiteSpace(bar.Text))
		{
			//Show everything
			comboBox.DropDown.ItemsSource = comboBoxData;
			// The dropdown grows one row per entry, up to three: 2 entries give two row heights
			// and 5 give three.
			comboBox.DropDown.HeightRequest = comboBoxData.Count < 3 ? (comboBox.DropDown.RowHeight * comboBoxData.Count) : (comboBox.DropDown.RowHeight * 3);
			var selectedLocation = (ComboBoxListData)comboBox.DropDown.SelectedItem;
			if (selectedLocation != null)
			{
				bar.Placeholder = "Location: " + selectedLocation.RowText;
			}
			return;
		}

		//Scanning
		else if (bar.Text.StartsWith("LOC+"))
		{
			//Loc+1 = 4 characters
			string locationIdString = bar.Text.Substring(4, bar.Text.Length - 4);
			// An id that isn't a number or finds no location shows the not-found alert, but only
			// after the entry has lost focus.
			try
			{
				var foundLoc = LocationDataAccess.GetInvLocation(Convert.ToInt32(locationIdString));
				bar.Text = foundLoc.ilname;
			}
			catch (Exception excepInventInvLocationJson)
			{
				if (!(bar.IsFocused))
				{
					ShowLocationNotFoundAlert(comboBox);
				}
			}

		}
		//Typing
		else if (bar.IsFocused)
		{
			//Changes made to this so that when user hits the x button on the searchbar, all locations and their partial matches show on the dropdown
			List<ComboBoxListData> filteredRows;
			// The partial prefixes "L", "LO" and "LOC" hide the dropdown when no name contains
			// them, so the start of a scan does not open an empty list.
			if (bar.Text == "L" || bar.Text == "LO" || bar.Text == "LOC")
			{
				filteredRows = comboBoxData.FindAll(loc => loc.RowText.ToLower().Contains(bar.Text.ToLower()));
				if (filteredRows.Count == 0)
				{
					comboBox.DropDown.IsVisible = false;
				}
				else
				{
					comboBox.DropDown.ItemsSource = filteredRows;
				}
			}
			else
			{
				filteredRows = comboBoxData.FindAll(loc => loc.RowText.ToLower().Contains(bar.Text.ToLower()));
				comboBox.DropDown.ItemsSource = filteredRows;
			}
			comboBox.DropDown.HeightRequest = filteredRows.Count < 3 ? (comboBox.DropDown.RowHeight * filteredRows.Count) : (comboBox.DropDown.RowHeight * 3);
			if (filteredRows.Count > 0)
			{
				comboBox.DropDown.ScrollTo(filteredRows[0], position: ScrollToPosition.Start, animated: false);
			}
		}

		//Scanning Could have put full amount into search bar
		else
		{
			// Clearing the text after a match runs this handler again through the empty-text
			// branch, which shows the chosen location as the placeholder. Every other entry loses
			// its highlight.
			var matchedItem = comboBoxData.Find(loc => (loc.RowText.ToLower().Equals(bar.Text.ToLower())));

			if (matchedItem != null)
			{
				foreach (ComboBoxListData location in comboBoxData)
				{
					if (location == matchedItem)
					{
						comboBox.DropDown.SelectedItem = location; //User selected something
						location.BackgroundColor = ZenColor.SaveButtonBackground; //Mark as black
						bar.Text = String.Empty;
						bar.Placeholder = "Location: " + location.RowText; //Display Change

					}
					else
					{
						location.BackgroundColor = this.BackgroundColor;
					}
				}
			}
			else
			{
				ShowLocationNotFoundAlert(comboBox);
				return;
			}
		}
		return;
	}

	/// <summary>
	/// Mirrors MainComboBox_TextChanged for the dialog's location box, with the same "LOC+" scans,
	/// three-row cap and not-found alert.
	/// </summary>
	private void ItemLevelComboBox_TextChanged(object sender, EventArgs e)
	{
		var bar = (ComboBoxEntry)sender;
		itemLevelComboBox.DropDown.IsVisible = bar.IsFocused ? true : false;

		//if there isnt anything in the searchbar, show everything - if its focused
		if (string.IsNullOrWhiteSpace(bar.Text))
		{
			//Show everything
			itemLevelComboBox.DropDown.ItemsSource = comboBoxData;
			itemLevelComboBox.DropDown.HeightRequest = comboBoxData.Count < 3 ? (itemLevelComboBox.DropDown.RowHeight * comboBoxData.Count) : (itemLevelComboBox.DropDown.RowHeight * 3);
			var selectedLocation = (ComboBoxListData)itemLevelComboBox.DropDown.SelectedItem;
			if (selectedLocation != null)
			{
				bar.Placeholder = "Location: " + selectedLocation.RowText;
			}
			return;
		}

		//Scanning
		else if (bar.Text.StartsWith("LOC+"))
		{
			//Loc+1 = 4 characters
			string locationIdString = bar.Text.Substring(4, bar.Text.Length - 4);
			try
			{
				var foundLoc = LocationDataAccess.GetInvLocation(Convert.ToInt32(locationIdString));
				bar.Text = foundLoc.ilname;
			}
			catch (Exception excepInventInvLocationJson)
			{
				if (!(bar.IsFocused))
				{
					ShowLocationNotFoundAlert(itemLevelComboBox);
				}
			}

		}
		//Typing
		else if (bar.IsFocused)
		{
			//Changes made to this so that when user hits the x button on the searchbar, all locations and their partial matches show on the dropdown
			List<ComboBoxListData> filteredRows;
			if (bar.Text == "L" || bar.Text == "LO" || bar.Text == "LOC")
			{
				filteredRows = comboBoxData.FindAll(loc => loc.RowText.ToLower().Contains(bar.Text.ToLower()));
				if (filteredRows.Count == 0)
				{
					itemLevelComboBox.DropDown.IsVisible = false;
				}
				else
				{
					itemLevelComboBox.DropDown.ItemsSource = filteredRows;
				}
			}
			else
			{
				filteredRows = comboBoxData.FindAll(loc => loc.RowText.ToLower().Contains(bar.Text.ToLower()));
				itemLevelComboBox.DropDown.ItemsSource = filteredRows;
			}
			itemLevelComboBox.DropDown.HeightRequest = filteredRows.Count < 3 ? (itemLevelComboBox.DropDown.RowHeight * filteredRows.Count) : (itemLevelComboBox.DropDown.RowHeight * 3);
			if (filteredRows.Count > 0)
			{
				itemLevelComboBox.DropDown.ScrollTo(filteredRows[0], position: ScrollToPosition.Start, animated: false);
			}
		}

		//Scanning
		else
		{
			var matchedItem = comboBoxData.Find(loc => (loc.RowText.ToLower().Equals(bar.Text.ToLower())));

			if (matchedItem != null)
			{
				foreach (ComboBoxListData location in comboBoxData)
				{
					if (location == matchedItem)
					{
						itemLevelComboBox.DropDown.SelectedItem = location; //User selected something
						location.BackgroundColor = ZenColor.SaveButtonBackground; //Mark as black
						bar.Text = String.Empty;
						bar.Placeholder = "Location: " + location.RowText; //Display Change

					}
					else
					{
						location.BackgroundColor = this.BackgroundColor;
					}
				}
			}
			else
			{
				ShowLocationNotFoundAlert(itemLevelComboBox);
				return;
			}
		}
		return;
	}



	/// <summary>
	/// Steps run in a fixed order: optional amount confirmation, putaway check, lot and serial
	/// checks, and the over-receive prompt. Lot, serial, expiry and location are then written onto
	/// the row. Finally the entry is queued for purchase orders, or the amount set for transfers.
	/// </summary>
	private async void SaveReceiveItem(object sender, EventArgs e)
	{
		bool receiveAmountConfirmation = true;
		// The confirmation shows only when the picker flagged the amount, and the flag is then
		// cleared so it asks once.
		ZenAlert alert = new ZenAlert("Receiving Confirmation", $"Is the amount {DeliveredPicker.PickerEntry.Text} out of {DeliveredPicker.PickerEntry.Max} correct?", "Yes", "No", true);
		if (DeliveredPicker.PickerEntry.ShowAlertForAmountPicked == true)
		{
			await alert.DisplayZenAlert();
			receiveAmountConfirmation = alert.Result;
			DeliveredPicker.PickerEntry.ShowAlertForAmountPicked = false;
		}

		// Is Warehouse specifying putaway locations
		if (App.LoggedInUser.specifyputaway == 1 && PutawayLocationId <= 0)
		{
			await new ZenAlert("", mNoLocationError, mOk, "", true).DisplayZenAlert();
			CloseReceiveItemDialog();
			return;
		}

		if (receiveAmountConfirmation == true)
		{

			// ToggleDialogButtons flips both buttons from enabled to disabled, so each later early
			// return calls it again to enable them.
			ToggleDialogButtons();
			SaveBtn.IsEnabled = false;

			ReceivePOViewModel itemModel = (ReceivePOViewModel)ItemsList.Table.SelectedItem;
			int index = ItemsModelList.IndexOf(itemModel);
			PurchaseOrderLine poLine = null;
			TransferOrderItemReceive toi = null;
			if (isTransferOrder)
			{
				toi = OfflineManager.GetTransferOrderItemReceive(0, App.Settings.lastcompanyid, TransferOrder.OfflineTransferOrderReceiveId, itemModel.TransferOrderItemId);
			}
			else
			{
				poLine = PurchaseOrder.Items[ItemsModelList.IndexOf(itemModel)];
			}
			ItemMaster itemMaster = ItemMasterDataAccess.GetItemMasterById(toi == null ? poLine.polimasterid : toi.ItemId);
			// Convert.ToDecimal turns null text into 0.
			decimal unitCost = Convert.ToDecimal(CostEntry.Text);
			double quantity = Convert.ToDouble(DeliveredPicker.PickerEntry.Text);
			// Clearing the search text runs its text handler, which resets the list filter.
			itemSearchBar.SearchBar.Text = null;

			if (itemMaster.tracklot == 1 && String.IsNullOrEmpty(LotNumberEntry.Text) && !isTransferOrder)
			{
				await new ZenAlert("", mNoLotNumberError, mOk, "", true).DisplayZenAlert();
				ToggleDialogButtons();
				return;
			}

			//Serialized equals the amount they delivered (serialized items can only receive in 1s) - transfer receives can bypass, same duplicate numbers can save onece in new format
			if (itemMaster.serialized == 1 && !isTransferOrder)
			{
				//get the multipler
				string itemUOM = toi != null? toi.UOM :poLine.poluom;
				// Serialized purchase order items need one serial per base unit: quantity times
				// the UOM multiplier. Receiving 2 of a unit with multiplier 6 needs 12 serials, so
				// 10 scanned asks for 2 more and 14 asks to remove 2.
				double multipler = ItemMasterUOMDataAccess.GetMultiplerForBaseUOM(itemMaster.imasterid, itemUOM);
				double numberOFScans = quantity * multipler;
				//overscanned, multipler needed after all
				if (Serials.Count > numberOFScans)
				{
					double amount = Serials.Count - numberOFScans;
					ToggleDialogButtons();
					await new ZenAlert("", String.Format(mOverScanned, amount.ToString()), mOk, "", true).DisplayZenAlert();
					return;
				}
				//underscanned, multipler needed after all
				else if (Serials.Count < numberOFScans)
				{
					double amount = numberOFScans - Serials.Count;
					ToggleDialogButtons();
					await new ZenAlert("", String.Format(mUnderScanned, amount.ToString()), mOk, "", true).DisplayZenAlert();
					return;
				}
			}

			// The open amount here is polqty minus OriginalDelivered. With polqty 10 and 8
			// received earlier, a quantity of 3 asks first, and Cancel closes the dialog without
			// saving.
			if (quantity > (itemModel.polqty - itemModel.OriginalDelivered))
			{
				var answer = new ZenAlert("", mOverDeliverError, mOk, mCancel, true);
				await answer.DisplayZenAlert();
				if (!answer.Result)
				{
					ToggleDialogButtons();
					RemoveSearchUnfocusEvent();
					CloseReceiveItemDialog();
					return;
				}
			}

			//LOT
			string lot = string.Empty;
			if (itemMaster.tracklot == 1 && !isTransferOrder)
			{
				itemModel.Lot = LotNumberEntry.Text;
				lot = itemModel.Lot;
			}


			//Serial
			if (itemMaster.serialized == 1)
			{
				// Serials are joined with no comma before the first, giving "A,B,C".
				string serialNumber = "";
				int increment = 0;
				foreach(var serial in Serials)
				{
					if (increment == 0)
					{
						serialNumber += serial.SVM.SerialNumber;
					}
					else
					{
						serialNumber += "," + serial.SVM.SerialNumber;
					}
					increment++;
				}
				itemModel.SerialNumbers = serialNumber;
			}

			//Perishable
			if (itemMaster.perishable == 1 && !isTransferOrder)
			{
				itemModel.ExpiryDate = ExpiryEntry.Date;
			}

			//LOCATION at the item level
			var selectedLocation = (ComboBoxListData)itemLevelComboBox.DropDown.SelectedItem;
			ComboBoxListData startingLocation = null;
			// The dialog's choice becomes the row's own location when it differs from the last one
			// the row recorded. If the row recorded none, it is compared with the page-level
			// selection, or with the entry for ReceiveLocationId when the page picker has none.
			// ItemLevelStatus then stops SetLocationInList from overwriting it.
			foreach (ComboBoxListData location in itemLevelComboBox.ListItems)
			{
				if (location.Id == ReceiveLocationId)
				{
					startingLocation = location;
				}
			}

			//With the flyout edit functionality: user can set the default location then modify a duplicate item to be more specific about its location
			//We check the main level location picker to see what it was last set too, then see if the flyout's picker has changed
			if (itemModel.LastLocationSelected != selectedLocation && itemModel.LastLocationSelected != null || itemModel.LastLocationSelected == null && selectedLocation != (MainLevelLocationPicker.DropDown.SelectedItem == null ? startingLocation :(ComboBoxListData)MainLevelLocationPicker.DropDown.SelectedItem) )
			{
				itemModel.LocationId = selectedLocation.Id;
				itemModel.LastLocationSelected = selectedLocation;
				itemModel.ItemLevelStatus = true;
			}

			int ChosenReceiveLocation = 0;
			// A row location above 0 wins over the page location, and its name is shown on the
			// row.
			ChosenReceiveLocation = itemModel.LocationId > 0 ? itemModel.LocationId : ReceiveLocationId;
			itemModel.polocation = LocationDataAccess.GetInvLocation(ChosenReceiveLocation).ilname;

			//END LOCATION at the item level

			itemModel.unitcost = unitCost;

			//Start of the actual PO receive



			if (!isTransferOrder)
            {
				// Receiving 0 on a purchase order closes the dialog with nothing queued.
				if (quantity == 0)
                {
					SaveBtn.IsEnabled = true;
					ToggleDialogButtons();
					CloseReceiveItemDialog();

					return;
					//receiving 0 of an item should quit early and throw no saving errors
				}
				// Each serial becomes its own queued entry with delivered 1, so "A,B,C" queues
				// three entries. They go to the putaway location when specified, and to the chosen
				// location otherwise.
				if (itemMaster.serialized == 1)
				{
					//must do this n amount of time where poline increments by one appends the current serial in the split string, we still make it like any other item
					string[] serialNumbers = itemModel.SerialNumbers.Split(",");
					foreach (var individualSerial in serialNumbers)
					{ 
						//1 item for each serialization
						ReceivePOViewModel newPODataListItem2 = new ReceivePOViewModel(itemModel, quantity)
						{
							delivered = 1, //each serial must be its own line item and this 1 for 1 it always must be one. We never tamper with itemModel so we dont lose the full amount
							EditId = editItemId++,
							LocationId = (App.LoggedInUser.specifyputaway == 1 ? PutawayLocationId : ChosenReceiveLocation),
							SerialNumbers = individualSerial
						};
						savedPOItems.Add(newPODataListItem2);
						
					}

				} else
				{
					//if item is matched by everything (serial, lot, expiry)
					ReceivePOViewModel newPODataListItem = savedPOItems.Find(i => i.imasterid == itemMaster.imasterid && i.Lot == lot && i.ExpiryDate == ExpiryEntry.Date && i.LocationId == (App.LoggedInUser.specifyputaway == 1 ? PutawayLocationId : ChosenReceiveLocation));
					// Non-serialized amounts merge into a queued entry with the same item, lot,
					// expiry date and location. Two saves of 3 under one lot, date and location
					// give one entry of 6; any difference starts a new entry.
					if (newPODataListItem != null)
					{
						newPODataListItem.delivered += quantity;
					}
					else 
					{
						ReceivePOViewModel newPODataListItem2 = new ReceivePOViewModel(itemModel, quantity)
						{
							EditId = editItemId++,
							LocationId = (App.LoggedInUser.specifyputaway == 1 ? PutawayLocationId : ChosenReceiveLocation)
						};
						savedPOItems.Add(newPODataListItem2);
					}
				}

				
				// The row's delivered grows by the whole quantity, keeping the dialog's cap and
				// the back-button check in step with what is queued.
				itemModel.delivered += quantity;

				//Receiving for a WHTO
            }
            else
            {
				// Replaced, not added: saving 3 and then 5 on a transfer line leaves 5 for Accept
				// Delivery.
				itemModel.delivered = quantity; //we send the full itemModel through, we dont need to track extra stuff like we do for POs, until we get to 
				//the AcceptDeliveryButton - this is so we can gather the lots from the wh OFFLINE

				
				
            }

			//Close Popup
			SaveBtn.IsEnabled = true;
			ToggleDialogButtons();
			CloseReceiveItemDialog();
		}
	}

	/// <summary>
	/// Resets everything the dialog used: camera flag, cell POCount, search text, handlers,
	/// selection, item location, entries, serials and expiry date. It also closes both popups.
	/// receiveDialogClosed makes the next PlayAudioAlert skip its reset, since this method has just
	/// done one.
	/// </summary>
	private async void CloseReceiveItemDialog()
	{
		cameraScanned = false;
		ReceivePODataListCell.POCount = 0;
		receiveDialogClosed = true;
		itemSearchBar.SearchBar.Text = null;
		RemoveSearchUnfocusEvent();
		ItemsList.Table.ClearValue(ListView.SelectedItemProperty);
		individualItemLocation = 0;
		CostEntry.Text = null;
		LotNumberEntry.Text = null;
		Serials.Clear();
		Popup.DismissPopup();
		popupElement.ClosePopupElement();

		ExpiryEntry.Date = DateTime.Today;
		itemLevelLocationChanged = false;
	}

	/// <summary>
	/// Handles an entry's text change. Empty text clears the filter, and "IM+" followed by an id
	/// checks that item once the entry loses focus. Other text filters the list; when it matches,
	/// an exact SKU match and then a UPC match on an unfocused entry start receiving.
	/// </summary>
	private async void SearchReceiveItems(object sender, EventArgs args)
	{
		receiveDialogClosed = false;
		EntryKeyboardToggle bar = (EntryKeyboardToggle)sender;
		//If no text, clear the search
		if (String.IsNullOrWhiteSpace(bar.Text))
		{
			ItemsList.ClearReceiveSearch(ItemsModelList); //Clear Search takes the items from this screen
		}

		//If itemsearch scanner text has the IM+ prefix, give it a search by item id
		else if (bar.Text.StartsWith("IM+"))
		{
			//IM+1 = 3 characters
			string itemMasterIdString = bar.Text.Substring(3, bar.Text.Length - 3);
			// "IM+42" leaves "42"; "IM+" alone leaves an empty string and nothing happens. An id
			// that isn't a number returns silently.
			if (itemMasterIdString != "")
			{
				int number = 0;
				try
				{
					number = Convert.ToInt32(itemMasterIdString);
				}
				catch (Exception)
				{
					return;
				}

				if (number > 0 && !bar.IsFocused)
				{
					try
					{
						var itemMaster = ItemMasterDataAccess.GetItemMasterById(number);
						if (itemMaster != null)
						{
							CheckItemsReceived(0, ItemsModelList, "ID", itemMaster.imastersku, itemMaster.imasterid);
						}
					}
					catch (Exception excepInventItemMasterJson)
					{
						await Task.Run(() =>
						{
							Device.BeginInvokeOnMainThread(async () =>
							{
								PlayAudioAlert(mItemNotFound);
							});
						});
					}

				}
			}
		}

		//Search the list
		else if (ItemsList.SearchReceiveItems(bar.Text, ItemsModelList) < 1)
		{
			// The partial prefixes "I", "IM" and "IM+" never raise item-not-found, so the start of
			// a scan stays quiet.
			if (bar.Text == "I" || bar.Text == "IM" || bar.Text == "IM+")
			{
				//it wont show till your done searching
			}
			else if (!bar.IsFocused)
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					PlayAudioAlert(mItemNotFound);
				});
			}
		}
		else
		{
			foreach (ReceivePOViewModel item in ItemsModelList)
			{
				//sku
				string itemAsSku = ItemMasterDataAccess.GetItemMasterBySKU(item.polvitemno)[0].imastersku;
				if (itemAsSku.ToLower() == bar.Text.ToLower() && !bar.IsFocused)
				{
					//Must know bar text is equal to a valid sku - and not as the user is typing
					ItemsList.SearchReceiveItems(itemAsSku, ItemsModelList); //More of a final check than a regular search - It should 1 result
					CheckItemsReceived(0, ItemsModelList, "SKU", itemAsSku, -1); //We know that when searching the sku is valid, found items set the selected item in datalist
					return;
				}

			}
			foreach (ReceivePOViewModel item in ItemsModelList)
			{
				//upc
				string itemAsUpc = ItemMasterDataAccess.GetItemMasterBySKU(item.polvitemno)[0].imasterupc;
				if (itemAsUpc.ToLower() == bar.Text.ToLower() && !bar.IsFocused)
				{
					ItemsList.SearchReceiveItems(itemAsUpc, ItemsModelList);
					CheckItemsReceived(0, ItemsModelList, "UPC", itemAsUpc, -1);
					return;
				}
			}

		}
	}

	/// <summary>
	/// Main item search handler. Empty text clears the filter and lists all items, with the list
	/// disabled while focused. "IM+" with an id swaps the text for that item's SKU, which runs this
	/// handler again. Focused typing filters the list and dropdown by case-insensitive containment
	/// in SKU, UPC or the five user fields. Unfocused text, as set by the camera, must equal one of
	/// those fields exactly to start receiving by id.
	/// </summary>
	private void ItemMasterComboBox_TextChanged(object sender, EventArgs e)
	{


		var bar = (ComboBoxEntry)sender;
		itemSearchBar.DropDown.IsVisible = bar.IsFocused ? true : false;

		//if there isnt anything in the searchbar, show everything - if its focused
		if (string.IsNullOrWhiteSpace(bar.Text))
		{
			//clear old search and display new blank one
			ItemsList.ClearReceiveSearch(ItemsModelList);
			ItemsList.IsEnabled = !bar.IsFocused;

			//Show everything
			itemSearchBar.DropDown.ItemsSource = comboData;
			itemSearchBar.DropDown.HeightRequest = comboData.Count < 3 ? (itemSearchBar.DropDown.RowHeight * comboData.Count) : (itemSearchBar.DropDown.RowHeight * 3);
			return;
		}

		//Scanning
		else if (bar.Text.StartsWith("IM+"))
		{
			//IM+1 = 3 characters
			string itemMasterIdString = bar.Text.Substring(3, bar.Text.Length - 3);
			try
			{
				var itemMaster = ItemMasterDataAccess.GetItemMasterById(Convert.ToInt32(itemMasterIdString));
				bar.Text = itemMaster.imastersku;
			}
			catch (Exception)
			{
				if (!(bar.IsFocused))
				{
					PlayAudioAlert(mItemNotFound);
				}
			}

		}
		else
		{
			string textToLower = bar.Text.ToLower();

			if (bar.IsFocused)
			{
				ItemsList.SearchReceiveItems(bar.Text, ItemsModelList);

				// Null user fields are skipped, while SKU and UPC are read directly.
				List<ItemMaster> filteredItems = comboBoxItemMasterData.FindAll(im => im.imastersku.ToLower().Contains(textToLower)
																						|| im.imasterupc.ToLower().Contains(textToLower)
																						|| (im.userfield1 != null && im.userfield1.ToLower().Contains(textToLower))
																						|| (im.userfield2 != null && im.userfield2.ToLower().Contains(textToLower))
																						|| (im.userfield3 != null && im.userfield3.ToLower().Contains(textToLower))
																						|| (im.userfield4 != null && im.userfield4.ToLower().Contains(textToLower))
																						|| (im.userfield5 != null && im.userfield5.ToLower().Contains(textToLower)));
				List<ComboBoxListData> filteredRows = new List<ComboBoxListData>();
				foreach (var item in filteredItems)
				{
					filteredRows.Add(new ComboBoxListData
					{
						RowText = item.imastersku,
						Id = item.imasterid
					});

				}

				itemSearchBar.DropDown.ItemsSource = filteredRows;

				//Shows at most 3 rows
				itemSearchBar.DropDown.HeightRequest = filteredItems.Count < 3 ? (itemSearchBar.DropDown.RowHeight * filteredItems.Count) : (itemSearchBar.DropDown.RowHeight * 3);

				if (filteredRows.Count > 0)
				{
					itemSearchBar.DropDown.ScrollTo(filteredRows[0], position: ScrollToPosition.Start, animated: false);
				}
			}
			//Scanning-a-full-amount / setting the text to a full sku while its focused from scanner thread
			else
			{
				var matchedItem = comboBoxItemMasterData.Find(im => (im.imastersku.ToLower().Equals(textToLower)
																|| im.imasterupc.ToLower().Equals(textToLower)
																|| (im.userfield1 != null && im.userfield1.ToLower().Equals(textToLower))
																|| (im.userfield2 != null && im.userfield2.ToLower().Equals(textToLower))
																|| (im.userfield3 != null && im.userfield3.ToLower().Equals(textToLower))
																|| (im.userfield4 != null && im.userfield4.ToLower().Equals(textToLower))
																|| (im.userfield5 != null && im.userfield5.ToLower().Equals(textToLower))
																));
				if (matchedItem != null)
				{
					// The loop stops at the matched item master, checks it by id from the first
					// row and re-enables the list.
					foreach (ItemMaster item in comboBoxItemMasterData)
					{
						if (item == matchedItem)
						{
							CheckItemsReceived(0, ItemsModelList, "ID", null, item.imasterid);
							ItemsList.IsEnabled = true;
							return;
						}
					}
				}
				else
				{
					PlayAudioAlert(mItemNotFound);
					ItemsList.IsEnabled = true;
					return;
				}
			}

		}
	}

	/// <summary>
	/// The list stays disabled while the search has focus. It comes back once a match or not-found
	/// result is handled, or when the text is emptied without focus. Clearing the dropdown
	/// selection lets picking the same item again raise a selection event.
	/// </summary>
	private void ItemMasterComboBox_GainedFocus(object sender, EventArgs e)
	{
		//You cant use the data list or picker when the search bar is focused
		ItemsList.IsEnabled = false;
		if (itemSearchBar.DropDown.SelectedItem != null)
		{
			itemSearchBar.DropDown.SelectedItem = null;
		}
		//If the text in the search bar onfocus is nothing	
		var bar = (ComboBoxEntry)sender;
		if (string.IsNullOrEmpty(bar.Text) || string.IsNullOrWhiteSpace(bar.Text))
		{
			//Work around because IsFocused cant handle setting sender to the selected dropdown as datalist and search bar have different depths of focus - a depth for entry and then list itself
			Device.BeginInvokeOnMainThread(async () => {
				itemSearchBar.Unfocus();
				itemSearchBar.DropDown.Unfocus();
				itemSearchBar.SearchBar.Focus();
			});
		}
	}

	/// <summary>
	/// Starts receiving for the chosen item by id, then clears the text, which resets the filter
	/// through the text handler. A null selection throws at the Id read, and the empty catch
	/// absorbs it.
	/// </summary>
	private void ItemMasterComboBox_ItemSelected(object sender, EventArgs e)
	{
		try
		{
			var selectedItem = (ComboBoxListData)itemSearchBar.DropDown.SelectedItem;
			CheckItemsReceived(0, ItemsModelList, "ID", null, selectedItem.Id);
			itemSearchBar.SearchBar.Text = string.Empty;

			Device.BeginInvokeOnMainThread(() =>
			{
				itemSearchBar.Unfocus();
			});
		}
		catch (Exception exception)
		{
		}
	}

	/// <summary>
	/// Flips the buttons rather than setting them, so calls must come in pairs to restore them.
	/// </summary>
	private void ToggleDialogButtons()
	{
		SaveBtn.IsEnabled = !SaveBtn.IsEnabled;
		CancelBtn.IsEnabled = !CancelBtn.IsEnabled;
	}



	/// <summary>
	/// Builds each message once from the string table and lexicon terms. mOverScanned and
	/// mUnderScanned keep a "{0}" placeholder, which SaveReceiveItem fills with the count to remove
	/// or scan. mScanSerial adds a plural "s" to the serial label.
	/// </summary>
	private void InitLexicon()
	{
		mSelectLocation = String.Format(App.GetString("SelectLocation"), Lexicon.GetConcept("LOCATION"));
		mCancel = App.GetString("Cancel");
		mSave = App.GetString("Save");
		mOk = App.GetString("Ok");
		mDelivered = App.GetString("Deliverd");
		mPer = App.GetString("Per");
		mDatabaseSaveError = App.GetString("DatabaseSaveError");
		mNoLocationError = String.Format(App.GetString("NoLocationError"), Lexicon.GetConcept("LOCATION"));
		mNoQuantityError = String.Format(App.GetString("NoQuantityError"), Lexicon.GetConcept("ITEMMASTER", false));
		mNoLotNumberError = String.Format(App.GetString("NoLotNumberError"), Lexicon.GetField("ITEMMASTER", "IMFLOTNO"));
		mOverDeliverError = String.Format(App.GetString("OverDeliverError"), Lexicon.GetConcept("ITEMMASTER", false), mOk);
		mExpiryDate = App.GetString("ExpiryDate");

		var mSerial = Lexicon.GetField("ITEMMASTER", "IMFSERIALNO");
		mScanSerial = String.Format(App.GetString("ScanSerial"), mSerial) + "s";

		var more = String.Format(App.GetString("ScanMore"), mSerial);
		mOverScanned = App.GetString("Remove") + " {0} " + more;
		mUnderScanned = App.GetString("Scan") + " {0} " + more;

		mScanOrType = App.GetString("ScanOrType");
		mLocation = App.GetString("Location");
		mSearchBy = String.Format(App.GetString("PickOrderItemSearch"), Lexicon.GetField("ITEMMASTER", "IMFSKU"));
		mFailedToScan = App.GetString("FailedToScan");
		mCameraOptional = App.GetString("CameraOptional");
		mPermissionDenied = App.GetString("PermissionDenied");
		mFullyReceived = App.GetString("FullyReceived");
		mItemNotFound = App.GetString("ItemNotInList");

		mLocationNotFound = App.GetString("LocationNotFound");
		mScanOrSearchLocation = App.GetString("ScanOrSearchLocation");
		mAwaitingShipmentFromOriginWarehouse = String.Format(App.GetString("AwaitingShipmentFromOriginWarehouse"), Lexicon.GetConcept("SHIPMENT"), Lexicon.GetConcept("WAREHOUSE"));

		mTransferOrderNumber = Lexicon.GetField("TRANSFERORDER", "COFTRANSFERNO");

        mLeaveScreen = App.GetString("LeaveScreen");
        mLeaveScreenMessage = App.GetString("LeaveScreenMessage");
        mYes = App.GetString("Yes");
        mNo = App.GetString("No");
    }
	}
}
