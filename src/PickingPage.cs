/*
 * Shows the orders available for picking, customer and transfer, with a search bar and an optional
 * barcode scanner that filter the list. Selecting a row runs a chain of checks: claimer,
 * completion, partial allocation and allocation count. Each check's data comes from REST, with an
 * offline fallback, and the chain ends either in an alert or in pushing a PickCOPage or
 * PickTOPage. The selected order is kept in a field, so when the user returns (OnDisappearing,
 * then OnAppearing) ReloadList swaps that row back into the list. Orientation is tracked in
 * OnSizeAllocated, broadcast through MessagingCenter, and drives a one-off resize of the search
 * bar.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using System.Linq;
using Pelviria.Rest;
using Xamarin.Essentials;
using System.Threading.Tasks;
using Pelviria.Views;
using Pelviria.Views.Elements;
using ZXing.Mobile;
using Pelviria.Classes;

namespace Pelviria
{
    public class PickingPage : ContentPage
    {
        /// <summary>
        /// Set by OnDisappearing and consumed by OnAppearing, so the list is reloaded only when the
        /// user comes back to this page, not on its first appearance.
        /// </summary>
        bool leftPage;
		Elements.PickDataListLoadable CustomerOrderList;

		string mTitle;
		string mSearchBy;
		string mOk;
		string mAlreadyClaimedMessageCO;
		string mAlreadyCompletedMessage;
		string mFailedToScan;
		string mPermissionDenied;
		string mCameraOptional;
		string mPartialOrderCompletedMessage;
		string mUnallocatedOrderTitle, mUnallocatedOrderBody;
		string offlineToRootTitle, offlineToRootMessage, offlineToRootAccept;

        Image Barcode;
        ZenSearchBar orderSearchBar;
		/// <summary>
		/// Ensures the search bar width is fixed only once, on the first OnAppearing.
		/// </summary>
		bool searchWidthSet;
		/// <summary>
		/// Set by OnAppearing while in landscape so the next OnSizeAllocated recomputes the search
		/// bar width once, then cleared.
		/// </summary>
		bool searchWidthReset;
		/// <summary>
		/// Guards row selection: true from the first accepted selection until its checks and
		/// navigation finish, so further ItemSelected events are ignored meanwhile.
		/// </summary>
		bool itemClicked;

        /// <summary>
        /// Static, so every instance shares it; set to one of two strings here, and also used as
        /// the message name sent through MessagingCenter.
        /// </summary>
        public static string ScreenMode = "PickListPortrait";

        /// <summary>
        /// Progress entries for customer orders, matched by OrderId against CustomerOrderId when a
        /// row is selected; a matching entry with IsCompleted == 1 blocks opening the order. Every
        /// constructor call replaces it with an empty list.
        /// </summary>
        public static List<OrderProgress> percentComplete;
		/// <summary>
		/// Same as percentComplete, but matched against TransferOrderId.
		/// </summary>
		public static List<OrderProgress> transferPercentComplete;

        /// <summary>
        /// This checks run time permissions
        /// </summary>
		PermissionStatus camAccess;

		/// <summary>
		/// This is the stack for the search bar
		/// </summary>
		StackLayout searchStack;

		/// <summary>
		/// Order passed between pages to keep data if not refreshed
		/// </summary>
		Order order;

		/// <summary>
		/// Checks if camera permission has been granted at runtime
		/// </summary>
		public async Task<PermissionStatus> CameraPermissionAtRuntime()
		{
			// Asks the user only when the current status is not already Granted; the returned
			// value is whatever the request yields, which may still be a refusal.
			PermissionStatus status = (await Permissions.CheckStatusAsync<Permissions.Camera>());
			if (status != PermissionStatus.Granted)
			{
				status = await Permissions.RequestAsync<Permissions.Camera>();
			}
			return status;
		}

        public PickingPage()
        {
			leftPage = false;
            var settingsToolBarMenu = new SettingsToolBarMenu();
            settingsToolBarMenu.AddSettingsToolBar(this);

            IPhoneManager.SetSafeZoneArea(this);

            percentComplete = new List<OrderProgress>();
			transferPercentComplete = new List<OrderProgress>();
			// Must run before the offline check and the Title assignment, both of which use the
			// strings it fills in.
			InitLexicon();

			// The connectivity check runs once, at construction; the rest of the constructor still
			// runs afterwards.
			if(Connectivity.NetworkAccess != NetworkAccess.Internet)
			{
				GenericPageRefresh.NavigateToHomePageFromCurrentPage(this, offlineToRootTitle, offlineToRootMessage, offlineToRootAccept);
			}

			searchWidthSet = false;
			searchWidthReset = false;

			// Set the Title
			Title = mTitle;

            // Init users page bindings
            CustomerOrderList = new Elements.PickDataListLoadable();

            // Page Colours set up
            this.SetAppThemeColor(BackgroundColorProperty, ZenColor.PageBackground, ZenColor.PageBackgroundDark);
            CustomerOrderList.Table.SetAppThemeColor(BackgroundColorProperty, ZenColor.ListCellBackgroundEven, ZenColor.ListCellBackgroundEvenDark);

            // Load data to the order list
            Device.BeginInvokeOnMainThread(() => {
                    // Loading is posted to the main thread rather than run inline in the
                    // constructor.
                    CustomerOrderList.LoadDataList();
            });

			// Select
		    CustomerOrderList.Table.ItemSelected += async (sender, e) => {
				// ALERT: Potential cause of issues, be careful
				// Fires twice, races, gets in before the change in the first push can happen
				if (CustomerOrderList.Table.SelectedItem != null && !itemClicked)
				{
					// Set synchronously, before any awaited work, so a repeated ItemSelected
					// arriving in the meantime fails the !itemClicked test.
					itemClicked = true;
					// A pick page already on the navigation stack means one has been pushed; in
					// that case the selection is only cleared instead of opening a second one.
					var cOPages = Navigation.NavigationStack.OfType<PickCOPage>().ToList();
					var tOPages = Navigation.NavigationStack.OfType<PickTOPage>().ToList();

					if(cOPages.Count <= 0 && tOPages.Count <= 0 )
					{
						Device.BeginInvokeOnMainThread(
							async () =>
							{
								// Set the customer order and remove item from the list, we
								// don't want to have it selected or else it will be selectable
								order = (Order)e.SelectedItem;
								CustomerOrderList.Table.SelectedItem = null;

								// Deal with if they are loading from a customer order
								if (order.CustomerOrderId > 0)
								{
									// Check if the pick order is already claimed
									UserMini claimer = null;
									// When the REST call throws OfflineException the cached
									// claimer is used; any other exception is reported and leaves
									// claimer null for the checks below.
									try
									{
										claimer = await RestManager.GetPickClaimCustomerOrderByIdAsync(order.CustomerOrderId);
									}
									catch (OfflineException)
									{
										claimer = OfflineManager.GetClaimer(order);
									}
									catch (Exception exe)
									{
										App.ReportException(exe);
									}
									
									//check if the order has already been completed
									bool isCompleted = false;
                                    // A matching entry with IsCompleted == 1 marks the order
                                    // completed; no matching entry, or any other value, leaves it
                                    // open.
                                    foreach (OrderProgress o in percentComplete)
                                    {
                                        if (o.OrderId == order.CustomerOrderId)
                                        {
                                            if (o.IsCompleted == 1)
                                            {
                                                isCompleted = true;
											}
                                        }
                                    }

                                    // Check if a partially allocated order is complete
                                    bool partialOrderCompleted = false;
									List<CustomerOrderItemAllocation> items = new List<CustomerOrderItemAllocation>();
									// Same fallback pattern; on other exceptions items stays the
									// empty list created above, which leads to the
									// unallocated-order alert unless an earlier check fires first.
									try
									{
										items = await RestManager.GetCustomerOrderAllocationByIdAsync(order.CustomerOrderId);
									}
									catch (OfflineException)
									{
										items = OfflineManager.GetCustomerOrderItemsAllocationById(order.CustomerOrderId);
									}
									catch (Exception exe)
									{
										App.ReportException(exe);
									}

									// Applies only when partial orders are enabled and this order
									// is partially allocated. Example: allocations of 0 and 0 give
									// nonEmpty.Count 0, so the order counts as completed; 0 and 3
									// leave it open.
									if (App.Settings.enablepartialorders == 1 && order.PartiallyAllocated)
									{
										var nonEmpty = items.FindAll(nonEmptyOrder => nonEmptyOrder.AllocatedQuantity != 0);
										if (nonEmpty.Count == 0)
										{
											partialOrderCompleted = true;
										}
									}

									// Navigate or send message to navigate based on this
                                    if (claimer != null && claimer.UserId != 0 && claimer.UserId != App.LoggedInUser.userid)
                                    {
										// The first matching check wins: claimed by another user,
										// then completed, then partially completed, then no
										// allocations. A claimer with UserId 0 counts as unclaimed
										// here.
										await new ZenAlert("", mAlreadyClaimedMessageCO, mOk, "", true).DisplayZenAlert();
                                    }
                                    else if (isCompleted)
                                    {
										await new ZenAlert("", mAlreadyCompletedMessage, mOk, "", true).DisplayZenAlert();
                                    }
									else if (partialOrderCompleted)
									{
										await new ZenAlert("", mPartialOrderCompletedMessage, mOk, "", true).DisplayZenAlert();
									}
									else if(items.Count == 0)
									{
										await new ZenAlert(mUnallocatedOrderTitle, mUnallocatedOrderBody, mOk).DisplayZenAlert();
									}
									else if(claimer != null)
                                    {
                                        // Reached only when claimer is unclaimed (UserId 0) or is
                                        // the logged-in user, so the flag is true just for the
                                        // latter; for example, UserId 0 gives false.
                                        await Navigation.PushAsync(new PickCOPage(order.CustomerOrderId, order.OrderNumber, claimer.UserId == App.LoggedInUser.userid, ref order));
                                    }
    								else
									{
                                        // With claimer null, the claim flag comes from the order's
                                        // own PickClaimerId instead.
                                        await Navigation.PushAsync(new PickCOPage(order.CustomerOrderId, order.OrderNumber, order.PickClaimerId == App.LoggedInUser.userid, ref order));
                                    }
								}
                                // We assume all other pick orders to be transfers for now
								else
								{
									// Check if already claimed
									UserMini claimer = null;
									try
									{
										// The transfer branch repeats the customer-order checks in
										// the same order, keyed on TransferOrderId and using
										// transferPercentComplete and transfer allocations.
										claimer = await RestManager.GetPickClaimTransferOrderByIdAsync(order.TransferOrderId);
									}
									catch (OfflineException)
									{
										claimer = OfflineManager.GetClaimer(order);
									}
									catch (Exception exe)
									{
										App.ReportException(exe);
									}

                                    bool isCompleted = false;
                                    foreach (OrderProgress o in transferPercentComplete)
									{
										if (o.OrderId == order.TransferOrderId)
										{
											if (o.IsCompleted == 1)
											{
                                                isCompleted = true;
											}
										}
									}

									bool partialOrderCompleted = false;
									List<TransferOrderItemAllocation> items = new List<TransferOrderItemAllocation>();
									try
									{
										items = await RestManager.GetTransferOrderAllocationByIdAsync(order.TransferOrderId);
									}
									catch (OfflineException)
									{
										items = OfflineManager.GetTransferOrderItemsAllocationById(order.TransferOrderId);
									}
									catch (Exception exe)
									{
										App.ReportException(exe);
									}

									if (App.Settings.enablepartialorders == 1 && order.PartiallyAllocated)
									{
										var nonEmpty = items.FindAll(nonEmptyOrder => nonEmptyOrder.AllocatedQuantity != 0);
										if (nonEmpty.Count == 0)
										{
											partialOrderCompleted = true;
										}
									}

									// Navigate or send message to navigate based on this
									if (claimer != null && claimer.UserId != 0 && claimer.UserId != App.LoggedInUser.userid)
									{
										await new ZenAlert("", mAlreadyClaimedMessageCO, mOk, "", true).DisplayZenAlert();
									}
                                    else if (isCompleted)
									{
										await new ZenAlert("", mAlreadyCompletedMessage, mOk, "", true).DisplayZenAlert();
									}
									else if (partialOrderCompleted)
									{
										await new ZenAlert("", mPartialOrderCompletedMessage, mOk, "", true).DisplayZenAlert();
									}
									else if(items.Count == 0)
									{
										await new ZenAlert(mUnallocatedOrderTitle, mUnallocatedOrderBody, mOk).DisplayZenAlert();
									}
									else if (claimer != null)
									{
										await Navigation.PushAsync(new PickTOPage(order.TransferOrderId, claimer.UserId == App.LoggedInUser.userid, ref order));
									}
                                    else
                                    {
                                        await Navigation.PushAsync(new PickTOPage(order.TransferOrderId, order.PickClaimerId == App.LoggedInUser.userid, ref order));
                                    }
								}
								// Runs after the awaited alert or push finishes, reopening
								// selection for the next tap.
								itemClicked = false;
								CustomerOrderList.Table.SelectedItem = null;
							});
						}
						else
						{
							// Clears the selection and allows the next row selection.
							CustomerOrderList.Table.SelectedItem = null;
							itemClicked = false;
						}
					}
				};

			orderSearchBar = new ZenSearchBar{
                HeightRequest = 40,
				Placeholder = mSearchBy,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Start
			};

			// Both the search button and every text change filter the list, so text set in code by
			// the scanner also triggers a search.
			orderSearchBar.SearchButtonPressed += SearchOrders;
			orderSearchBar.TextChanged += SearchOrders;

			// Barcode scanner
            Barcode = new Image
			{
				HorizontalOptions = LayoutOptions.Start,
				Source = "BarcodeScan.png"
            };

            // The scan icon is both hidden and disabled unless the barcode setting equals 1.
            Barcode.IsEnabled = App.Settings.enablebarcodeapplication == 1;
            Barcode.IsVisible = App.Settings.enablebarcodeapplication == 1;

            // The Scan getter is read once here; the command it returns is the one bound to the
            // tap.
            Barcode.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = this.Scan
            });

            searchStack = new StackLayout{
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Fill,
				Margin = new Thickness(0,0,0,0),
                Children =
                {
                    orderSearchBar,
                    Barcode
                }
            };

            // Finalise page and add to content
            StackLayout stack = new StackLayout{
                HorizontalOptions = LayoutOptions.Fill,
                Padding = 20,
                Children =
                {
                    searchStack,
                    CustomerOrderList
				}
			};
			Content = stack;
		}
        //check camera permission at runtime before scanning
        public Command Scan
        {
            get
            {
              // Builds a new Command on each read. On tap it checks or requests camera permission,
              // scans once and writes the decoded text into the search bar, whose TextChanged
              // handler then filters the list; a null result shows the scan-failed alert.
              return  new Command(async () =>
              {
                  camAccess = await CameraPermissionAtRuntime();
                  if (camAccess == PermissionStatus.Granted)
                  {
                      var scanner = new MobileBarcodeScanner();
                      scanner.AutoFocus();

                      //Start scanning
                      var result = await scanner.Scan();
                      if (result != null)
                      {
                          // Set the search bar text to the scanned code to perform searching in search handler methods where applicable.
                          orderSearchBar.Text = result.Text;
                      }
                      else
                      {
                          await new ZenAlert("", mFailedToScan, mOk).DisplayZenAlert();
                      }
                  }
                  else
                  {
                      // Reached whenever the status is still not Granted after asking.
                      await new ZenAlert(mPermissionDenied, mCameraOptional, mOk).DisplayZenAlert();
                  }
              });
            }
        }
        /// <summary>
        /// Restores the list after returning from a pick page. With a held order, the list is
        /// rebuilt with that object in place of its matching row, so its state is shown without
        /// fetching; with none, data is loaded again from source.
        /// </summary>
        public void ReloadList()
        {
            Device.BeginInvokeOnMainThread(
                async () =>
                {
                    if(order != null)
                    {
                        List<Order> list = new List<Order>();

                        foreach(Order o in CustomerOrderList.Table.ItemsSource)
                        {
                            // Ids are compared only when positive, so a row whose CustomerOrderId
                            // is 0 cannot match a held transfer order that also has 0 there;
                            // transfers match on TransferOrderId instead.
                            if(o.CustomerOrderId > 0 && order.CustomerOrderId == o.CustomerOrderId)
                            {
                                list.Add(order);
                            }
                            else if (o.TransferOrderId > 0 && order.TransferOrderId == o.TransferOrderId)
                            {
                                list.Add(order);
                            }
                            else
                            {
                                list.Add(o);
                            }
                        }

                        CustomerOrderList.Table.ItemsSource = list;
                        // Clearing order makes the next return reload from source unless a new row
                        // has been opened in between.
                        order = null;

                        StackLayout stack = new StackLayout
                        {

                            HorizontalOptions = LayoutOptions.Fill,
                            Padding = 20,
                            Children =
                        {
                                searchStack,
                            CustomerOrderList
                        }
                        };
                        Content = stack;
                    }
                    else
                    {
                        await CustomerOrderList.LoadDataListAsync();
					}
				});
        }

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			leftPage = true;
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();

            // Appearing in landscape arms a one-time width recalculation for the next size
            // allocation.
            if (ScreenMode == "PickListLandscape")
            {
				searchWidthReset = true;
            }

			// Start the size of the textbox at the largest it can be, is less confusing visually
			if(!searchWidthSet)
            {
				searchWidthSet = true;
				// Subtracts 100 from the bar's current width; for example, a width of 400 becomes
				// a request of 300.
				orderSearchBar.WidthRequest = orderSearchBar.Width - 100;
			}

			if (leftPage)
			{
				leftPage = false;
				ReloadList();
			}
		}

		protected override void OnSizeAllocated(double width, double height)
		{
			base.OnSizeAllocated(width, height);
			// Equal width and height count as portrait; because ScreenMode is static, this updates
			// it for every reader.
			if (width > height)
			{
				ScreenMode = "PickListLandscape";
			}
			else
            {
				ScreenMode = "PickListPortrait";
            }

			// On rotation, reset the search bar size to account for new orientation
			if (searchWidthReset)
			{
				searchWidthReset = false;
				orderSearchBar.WidthRequest = orderSearchBar.Width - 100;
			}


			// Sent on every size allocation, with this page as sender and the mode string as the
			// message name, even when the orientation has not changed.
			MessagingCenter.Send(this, ScreenMode);
		}

		void InitLexicon()
		{
			// Builds localized strings; format placeholders are filled with the terms that
			// Lang.Lexicon returns for customer orders and customers.
			mTitle = string.Format(App.GetString("Picking"), Lang.Lexicon.GetConcept("CUSTOMERORDER", false));
			mSearchBy = string.Format(Lang.Lexicon.GetField("CUSTOMERORDER", "COFORDERNO"), Lang.Lexicon.GetConcept("CUSTOMERS"));
			mOk = App.GetString("Ok");
			mAlreadyClaimedMessageCO = string.Format(App.GetString("AlreadyClaimedMessageCO"), Lang.Lexicon.GetConcept("CUSTOMERORDER"));
			mAlreadyCompletedMessage = string.Format(App.GetString("AlreadyCompletedMessage"), Lang.Lexicon.GetConcept("CUSTOMERORDER"));
			mPartialOrderCompletedMessage = App.GetString("PartialOrderCompletedMessage");
			mFailedToScan = App.GetString("FailedToScan");
			mPermissionDenied = App.GetString("PermissionDenied");
			mCameraOptional = App.GetString("CameraOptional");
			mUnallocatedOrderTitle = App.GetString("OrderUnallocatedTitle");
			mUnallocatedOrderBody = App.GetString("OrderUnallocatedBody");
			offlineToRootTitle = App.GetString("OfflineCurrentPageToRootHeader");
			offlineToRootMessage = App.GetString("OfflineCurrentPageToRootBody");
			offlineToRootAccept = App.GetString("Ok");
		}

		void SearchOrders(object sender, EventArgs args)
		{
			// Shared by SearchButtonPressed and TextChanged, both wired to orderSearchBar in the
			// constructor, so the sender is that search bar.
			SearchBar senderBar = (SearchBar)sender;

			// Empty or whitespace-only text removes the filter instead of searching for blanks.
			if (string.IsNullOrWhiteSpace(senderBar.Text))
			{
				CustomerOrderList.ClearSearch();
			}
			else
			{
				CustomerOrderList.SearchOrders(senderBar.Text);
			}
		}
    }
}
