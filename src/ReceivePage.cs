/*
 * Builds the receiving screen: a search bar with an optional barcode-scan icon, a list of
 * receivables, and a button that opens ReceiveWithoutPOPage. The constructor builds the search row
 * and button once, while OnAppearing rebuilds the list each time from purchase order headers for
 * the user's warehouse and from offline transfer order receives. A tap on the barcode icon sends a
 * GetCamPermission message. The subscription made in OnAppearing checks camera permission and runs
 * Scan, whose result fills the search bar and so filters the list through SearchOrders. Selecting
 * a row pushes ReceivePOPage. The list and search bar are static so that the static ItemClickEvent
 * can reach them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Pelviria.Classes;
using Pelviria.Lang;
using Pelviria.Data;
using Pelviria.Elements;
using Xamarin.Forms;
using Pelviria.Rest;
using System.Runtime.Versioning;
using System.Threading.Tasks;
using Pelviria.Views;
using Pelviria.Views.Elements;
using Xamarin.Essentials;

namespace Pelviria
{
    public class ReceivePage : ContentPage
    {
        /// <summary>
        /// Static, so the value outlives any one page. OnSizeAllocated sets only "Landscape" or
        /// "Portrait", and OnAppearing compares it with "PickListLandscape", which this class never
        /// assigns.
        /// </summary>
        public static string ScreenMode = "Portrait";

		/// <summary>
		/// Localized texts filled by InitLexicon, which the constructor calls before any of them is
		/// read for the placeholder or button text.
		/// </summary>
		string mWithPO;
		string mWithoutPO;
		string mScanOrType;
		string mFailedToScan;
		string mOk;
		string mReceive;
        string mPermissionDenied;
        string mCameraOptional;

        List<PurchaseOrderHeader> PurchaseOrders;
		List<TransferOrderReceive> TransferOrders;
		List<Receivable> Receivables;

		/// <summary>
		/// Replaced with a new ReceiveDataList on every OnAppearing, so a handler or search always
		/// works on the list currently shown.
		/// </summary>
		public static ReceiveDataList PurchaseOrdersList;
		public static StackLayout searchStack;
		public static Image Barcode;
        public static ZenSearchBar purchaseOrderSearchBar;
        /// <summary>
        /// searchWidthSet limits the 100-unit shrink in OnAppearing to once per page instance.
        /// searchWidthReset arms one further shrink at the next OnSizeAllocated.
        /// </summary>
        bool searchWidthSet;
        bool searchWidthReset;
        bool itemClicked;

		public static EnhancedButton receiveWithoutPOButton;

        bool savePressed;

		/// <summary>
		/// Prompts the user only when the current status is not Granted, and returns whatever
		/// status results, so the caller decides what a denial means.
		/// </summary>
		public async Task<PermissionStatus> CameraPermissionAtRuntime()
		{
			PermissionStatus status = await Permissions.CheckStatusAsync<Permissions.Camera>();

			if (status != PermissionStatus.Granted)
			{
				status = await Permissions.RequestAsync<Permissions.Camera>();
			}

			return status;
		}

        /// <summary>
        /// Routes the tap through MessagingCenter so the permission check and scan run in the
        /// GetCamPermission subscription made in OnAppearing.
        /// </summary>
        public Command MessageScan
        {
			get
            {
                return new Command(async () =>
                {
                    MessagingCenter.Send(this, "GetCamPermission", camAccess);
                });
            }
        }

        PermissionStatus camAccess;
        /// <summary>
        /// Builds a new Command on each read. A non-null result goes into the search bar, which
        /// raises TextChanged and filters the list. A null result shows the failed-scan alert.
        /// </summary>
        public Command Scan
        {
            get
            {
                return new Command<PermissionStatus>(async perm =>
                {
                    if (perm == PermissionStatus.Granted)
                    {
                        var scanner = new ZXing.Mobile.MobileBarcodeScanner();
                        scanner.AutoFocus();
                        var result = await scanner.Scan();

                        if (result != null)
                        {
                            purchaseOrderSearchBar.Text = result.Text;
                        }
                        else
                        {
                            var alert = new ZenAlert("", mFailedToScan, mOk, "", true);
                            await alert.DisplayZenAlert();
                        }
                    }
                    else
                    {
                        var alert = new ZenAlert(mPermissionDenied, mCameraOptional, mOk, "", true);
                        await alert.DisplayZenAlert();
                    }
                });
            }
        }

        public ReceivePage ()
		{
			var toolBar = new SettingsToolBarMenu();
			toolBar.AddSettingsToolBar(this);
			Title = App.GetString("Receiving");
			IPhoneManager.SetSafeZoneArea(this);
			InitLexicon();
            searchWidthSet = false;
            searchWidthReset = false;

            // Both events go to SearchOrders, so the list filters on every keystroke as well as
            // when search is pressed.
            purchaseOrderSearchBar = new ZenSearchBar();
            purchaseOrderSearchBar.HeightRequest = 40;
            this.SetAppThemeColor(BackgroundColorProperty, light: ZenColor.PageBackground, dark: ZenColor.PageBackgroundDark);
            purchaseOrderSearchBar.Placeholder = mScanOrType;
			purchaseOrderSearchBar.SearchButtonPressed += SearchOrders;
			purchaseOrderSearchBar.TextChanged += SearchOrders;
			purchaseOrderSearchBar.HorizontalOptions = LayoutOptions.FillAndExpand;
			purchaseOrderSearchBar.HorizontalTextAlignment = TextAlignment.Start;

			Barcode = new Image()
			{
				HorizontalOptions = LayoutOptions.Start,
				Source = "BarcodeScan.png"
			};
			// Only a setting value of 1 shows and enables the icon, and any other value hides it
			// along with its tap gesture.
			Barcode.IsEnabled = App.Settings.enablebarcodeapplication == 1;
			Barcode.IsVisible = App.Settings.enablebarcodeapplication == 1;

			var tapGestureRecognizer = new TapGestureRecognizer();
			tapGestureRecognizer.Command = MessageScan;
			Barcode.GestureRecognizers.Add(tapGestureRecognizer);

			var tempStackLayout = new StackLayout
            {
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.Fill,
				Padding = new Thickness(0, 0, 0, 0)

			};

			tempStackLayout.Children.Add(purchaseOrderSearchBar);
			tempStackLayout.Children.Add(Barcode);

            searchStack = tempStackLayout;

			// savePressed is set before the await and cleared after it, so extra taps during the
			// push are ignored. The Contains check skips the push when this page is no longer on
			// the navigation stack.
			Command<Type> IPOCommand = new Command<Type>(async (Type pageType) =>
			{
				if (!savePressed)
				{
					savePressed = true;
					if (Navigation.NavigationStack.Contains(this))
					{
						await Navigation.PushAsync(new ReceiveWithoutPOPage());
					}
					savePressed = false;
				}
			});

            receiveWithoutPOButton = new EnhancedButton()
            {
                Text = mReceive + " " + mWithoutPO,
                BackgroundColor = ZenColor.PickerLabelBackground,
                TextColor = ZenColor.ButtonText,
                HorizontalOptions = LayoutOptions.Center,
				WidthRequest = 200
            };
			receiveWithoutPOButton.Command = IPOCommand;
        }

        /// <summary>
        /// Pushes ReceivePOPage for the selected Receivable with its Id, transfer-order flag and
        /// OfflineId. If a ReceivePOPage is already on the stack, it only clears the selection.
        /// </summary>
        public static void ItemClickEvent(object sender, EventArgs e, ContentPage page = null)
        {
            // Local flag, always false when tested below: the guard against a double push is the
            // ReceivePOPage check on the navigation stack, not this variable. The `itemClicked` field of the same
            // name is hidden here.
            var itemClicked = false;

            if (PurchaseOrdersList.Table.SelectedItem != null)
            {
                if (!itemClicked)
                {
                    itemClicked = true;
                    if (page.Navigation.NavigationStack.OfType<ReceivePOPage>().ToList().Count <= 0)
                    {
                        // The push is queued on the main thread. If it throws, the exception is
                        // swallowed and the selection is cleared so the row can be tapped again.
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            try
                            {
                                var selectedPO = (Receivable)PurchaseOrdersList.Table.SelectedItem;
                                // Clearing the selection before the push lets the same row fire
                                // ItemSelected again when the user returns. The handler re-enters
                                // on this null assignment and exits at the SelectedItem check.
                                PurchaseOrdersList.Table.SelectedItem = null;
                                await page.Navigation.PushAsync(new ReceivePOPage(selectedPO.Id, selectedPO.IsTransferOrder, selectedPO.OfflineId));
                                itemClicked = false;
                            }
                            catch (Exception)
                            {
                                itemClicked = false;
                                PurchaseOrdersList.Table.SelectedItem = null;
                            }
                        });
                    }
                    else
                    {
                        itemClicked = false;
                        PurchaseOrdersList.Table.SelectedItem = null;
                    }
                }
                else
                {
                    PurchaseOrdersList.Table.SelectedItem = null;
                }
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Shrinks the search bar by 100 to leave room for the barcode icon beside it. For
            // example, a width of 400 gives a WidthRequest of 300.
            if (App.Settings.enablebarcodeapplication == 1)
            {
                // Left over from a pick-list landscape layout. The flag makes the next size change
                // in OnSizeAllocated shrink the bar by another 100.
                if (ScreenMode == "PickListLandscape") { searchWidthReset = true; }
                
                if (!searchWidthSet)
                {
                    searchWidthSet = true;

                    purchaseOrderSearchBar.WidthRequest = purchaseOrderSearchBar.Width - 100;
                }
            }

            // Subscribed here and removed in OnDisappearing, so only a visible page reacts, and
            // reappearing does not stack a second handler.
            MessagingCenter.Subscribe(this, "GetCamPermission", async (ReceivePage sender, PermissionStatus arg) =>
            {
                // The incoming argument is ignored. Permission is checked or requested afresh, and
                // the resulting status decides in Scan whether the scanner opens.
                arg = await CameraPermissionAtRuntime();
                Scan.Execute(arg);
            });

            // Rebuilt on each appearance so returning from a receive shows current data. Purchase
            // orders come first, then transfer orders: 3 orders and 2 transfers give 5 rows, with
            // the orders at indexes 0 to 2.
            Receivables = new List<Receivable>();

            PurchaseOrders = PurchaseOrderDataAccess.GetPurchaseOrderHeadersForWarehouse(App.LoggedInUser.whid);

            for (int i = 0; i < PurchaseOrders.Count; i++)
            {
                Receivables.Add(new Receivable(PurchaseOrders[i]));
            }

            TransferOrders = OfflineManager.GetTransferOrderReceives();

            for (int i = 0; i < TransferOrders.Count; i++)
            {
                Receivables.Add(new Receivable(TransferOrders[i]));
            }


            // The new list gets its own ItemSelected handler. The layout is rebuilt around it,
            // reusing the searchStack and button made in the constructor.
            PurchaseOrdersList = new ReceiveDataList(Receivables);

            PurchaseOrdersList.Table.ItemSelected += async (sender, e) => { ItemClickEvent(sender, e, this); };

            PurchaseOrdersList.SetAppThemeColor(BackgroundColorProperty, light: ZenColor.PurchaseOrderListBackground, dark: ZenColor.PurchaseOrderListBackgroundDark);
            PurchaseOrdersList.Table.SetAppThemeColor(BackgroundColorProperty, light: ZenColor.ListCellBackgroundEven, dark: ZenColor.ListCellBackgroundEvenDark);
                                                         
			var layout = new StackLayout();

			layout.Padding = new Thickness(20);
			layout.Children.Add(searchStack);
			layout.Children.Add(PurchaseOrdersList);
			layout.Children.Add(receiveWithoutPOButton);

			Content = layout;
		}

		protected override void OnSizeAllocated(double width, double height)
		{
			base.OnSizeAllocated(width, height);

			// A square size counts as Portrait, because only a width strictly greater than the
			// height gives Landscape.
			if (width > height)
				ScreenMode = "Landscape";
			else
				ScreenMode = "Portrait";

            // Clearing the flag first limits this extra shrink to one size change per arming in
            // OnAppearing.
            if (App.Settings.enablebarcodeapplication == 1 && searchWidthReset)
            {
                searchWidthReset = false;

                purchaseOrderSearchBar.WidthRequest = purchaseOrderSearchBar.Width - 100;
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // The type arguments match the sender and argument types of the Subscribe call in
            // OnAppearing, which the removal needs in order to find that subscription.
            MessagingCenter.Unsubscribe<ReceivePage, PermissionStatus>(this, "GetCamPermission");
		}

		/// <summary>
		/// Empty or whitespace-only text restores the full list instead of searching for blanks.
		/// </summary>
		private void SearchOrders(object sender, EventArgs args)
		{
			SearchBar searchBar = (SearchBar)sender;

			if (string.IsNullOrWhiteSpace(searchBar.Text))
			{
				PurchaseOrdersList.ClearSearch();
			}
			else
			{
				PurchaseOrdersList.SearchOrders(searchBar.Text);
			}
		}

        /// <summary>
        /// The localized purchase-order concept is substituted into the WithPO and WithoutPO format
        /// strings. The button text joins Receive and WithoutPO with a space.
        /// </summary>
        private void InitLexicon()
		{
			string PO = Lexicon.GetConcept("PURCHASEORDER", true, true);
			mReceive = App.GetString("Receive");
			mWithPO = string.Format(App.GetString("WithPO"), PO);
			mWithoutPO = string.Format(App.GetString("WithoutPO"), PO);
			mScanOrType = string.Format(Lexicon.GetField("PURCHASEORDER", "POFPONUM"));
			mOk = App.GetString("Ok");
			mFailedToScan = App.GetString("FailedToScan");
            mPermissionDenied = App.GetString("PermissionDenied");
            mCameraOptional = App.GetString("CameraOptional");
        }
    }
}
