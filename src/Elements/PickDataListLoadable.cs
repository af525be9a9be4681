/*
 * Shows the orders available for picking in a six-column list and keeps local claim and pick
 * records in step with it. LoadDataListAsync fetches the orders and drops those claimed by another
 * user or already picked on this device. It then numbers and binds them, saves the offline table
 * data and ends any refresh. RefreshWithOfflineOrders and PopulateWithOfflineOrders change the
 * kept _Orders list without rebinding the table. SearchOrders filters _Orders and ClearSearch
 * restores it; the two share the _Modified flag and the last search term. Messages from
 * PickingPage show or hide the three middle columns.
 */
namespace Pelviria.Elements
{
	using System;
	using System.Collections.Generic;
	using System.Threading.Tasks;

	using Auth0.OidcClient;

	using IdentityModel.OidcClient;

	using Pelviria.Data;
	using Pelviria.Lang;
	using Pelviria.Rest;

	using Xamarin.Forms;

	public class PickDataListLoadable : DataListLoadable<Order>
	{
		/// <summary>
		/// The full, unfiltered order list from the last load. Searches filter it into a new list,
		/// and ClearSearch binds it back.
		/// </summary>
		private List<Order> _Orders;
		private string _PreviousSearch;
		private bool _Modified;
		private static int forceEndRefresh;

		/// <summary>
		/// Initializes a new instance of the <see cref="T:Pelviria.Elements.PickDataListLoadable"/> class.
		/// </summary>
		public PickDataListLoadable() : base(
			ListViewCachingStrategy.RecycleElement
		)
		{
			// Six equal star columns, one for each header label placed below in columns 0 to 5.
			this._Header.ColumnDefinitions = new ColumnDefinitionCollection
			{
				new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
				new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
				new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
				new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
				new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
				new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
			};

			var HeaderOne = new DataListCellLabel
			{
				Text = App.GetString("Order")
			};
			HeaderOne.SetAppThemeColor(Label.TextColorProperty, ZenColor.ListHeaderText, ZenColor.ListHeaderTextDark);
			HeaderOne.SetAppThemeColor(VisualElement.BackgroundColorProperty, ZenColor.ListHeaderBackground, ZenColor.ListHeaderBackgroundDark);
			var HeaderTwo = new DataListCellLabel
			{
				Text = App.GetString("Date")
			};
			HeaderTwo.SetAppThemeColor(Label.TextColorProperty, ZenColor.ListHeaderText, ZenColor.ListHeaderTextDark);
			HeaderTwo.SetAppThemeColor(VisualElement.BackgroundColorProperty, ZenColor.ListHeaderBackground, ZenColor.ListHeaderBackgroundDark);
			var headerThree = new DataListCellLabel
			{
				Text = Pelviria.Lang.Lexicon.GetConcept("CUSTOMERS")
			};
			headerThree.SetAppThemeColor(Label.TextColorProperty, ZenColor.ListHeaderText, ZenColor.ListHeaderTextDark);
			headerThree.SetAppThemeColor(VisualElement.BackgroundColorProperty, ZenColor.ListHeaderBackground, ZenColor.ListHeaderBackgroundDark);
			var headerFour = new DataListCellLabel
			{
				Text = App.GetString("Ordered")
			};
			headerFour.SetAppThemeColor(Label.TextColorProperty, ZenColor.ListHeaderText, ZenColor.ListHeaderTextDark);
			headerFour.SetAppThemeColor(VisualElement.BackgroundColorProperty, ZenColor.ListHeaderBackground, ZenColor.ListHeaderBackgroundDark);
			var headerFive = new DataListCellLabel
			{
				Text = App.GetString("Picked")
			};
			headerFive.SetAppThemeColor(Label.TextColorProperty, ZenColor.ListHeaderText, ZenColor.ListHeaderTextDark);
			headerFive.SetAppThemeColor(VisualElement.BackgroundColorProperty, ZenColor.ListHeaderBackground, ZenColor.ListHeaderBackgroundDark);
			var HeaderSix = new DataListCellLabel
			{
				Text = App.GetString("Complete")
			};
			HeaderSix.SetAppThemeColor(Label.TextColorProperty, ZenColor.ListHeaderText, ZenColor.ListHeaderTextDark);
			HeaderSix.SetAppThemeColor(VisualElement.BackgroundColorProperty, ZenColor.ListHeaderBackground, ZenColor.ListHeaderBackgroundDark);

			HeaderOne.TextColor = Color.White;
			HeaderTwo.TextColor = Color.White;
			headerThree.TextColor = Color.White;
			headerFour.TextColor = Color.White;
			headerFive.TextColor = Color.White;
			HeaderSix.TextColor = Color.White;
	
			var FrameOne = new ContentView
			{
				Content = HeaderOne,
				Padding = new Thickness(10, 0, 0, 0),
			};
			FrameOne.SetAppThemeColor(VisualElement.BackgroundColorProperty, ZenColor.ListHeaderBackground, ZenColor.PageBackgroundDark);
			// Add children to header grid
			this._Header.Children.Add(FrameOne, 0, 0);
			this._Header.Children.Add(HeaderTwo, 1, 0);
			this._Header.Children.Add( headerThree  , 2, 0);
			this._Header.Children.Add(headerFour  , 3, 0);
			this._Header.Children.Add(headerFive , 4, 0);
			this._Header.Children.Add(HeaderSix , 5, 0);        

			// Add listener
			MessagingCenter.Subscribe<PickingPage>(
				this, "PickListLandscape",
				(sender) => 
				{
					// Landscape shows the labels in columns 2 to 4 and gives each of them one
					// star, so each of the six columns takes a sixth of the width.
					headerThree.IsVisible = true;
					headerFour.IsVisible = true;
					headerFive.IsVisible = true;

					this._Header.ColumnDefinitions[2].Width = new GridLength(1, GridUnitType.Star);
					this._Header.ColumnDefinitions[3].Width = new GridLength(1, GridUnitType.Star);
					this._Header.ColumnDefinitions[4].Width = new GridLength(1, GridUnitType.Star);
                }
           );
			MessagingCenter.Subscribe<PickingPage>(
				this, "PickListPortrait",
				(sender) =>
				{
					headerThree.IsVisible = false;
					headerFour.IsVisible = false;
					headerFive.IsVisible = false;
					// Portrait gives columns 2 to 4 zero stars, so columns 0, 1 and 5 split the
					// width in thirds. The landscape handler does not change the height request of
					// 20 set here.
					this._Header.ColumnDefinitions[2].Width = new GridLength(0, GridUnitType.Star);
					this._Header.ColumnDefinitions[3].Width = new GridLength(0, GridUnitType.Star);
					this._Header.ColumnDefinitions[4].Width = new GridLength(0, GridUnitType.Star);
					_Header.HeightRequest = 20;
                }
              );

			// Set item template
			this._Table.ItemTemplate = new DataTemplate(typeof(PickDataListCell));
        }

		public override async Task LoadDataListAsync()
		{
			// The table is emptied before the fetch, so old orders are not shown while it runs.
			Device.BeginInvokeOnMainThread(() =>
			{
				this._Table.ItemsSource = new List<Order>();
			});
			// Fetch data asynchronously
			if (App.Settings.enablepartialorders == 1) { 
				// When the setting equals 1, the list comes from PartialOrderManagement; any other
				// value fetches pick orders through RestManager.
				this._AsyncAction = PartialOrderManagement.RemoveUnallocatedOrders(false, false);
            }
            else
            {
				this._AsyncAction = Pelviria.Rest.RestManager.GetOrdersAysnc("pick", false,false,false);
            }

			try
			{
				// Get results
				if (this._Orders != null)
				{
					// If initialized, clear all data from the list
					this._Orders.Clear();
				}
				// The fetch task was started above, so a faulted task throws here, inside the try.
				// Orders claimed by another user are then dropped: for logged-in user 7, claimer
				// ids 0 and 7 stay and 12 is removed.
				this._Orders = await this._AsyncAction;
				// Remove Orders claimed by someone else
				this._Orders.RemoveAll(order => 
					(order.PickClaimerId != App.LoggedInUser.userid) && (order.PickClaimerId != 0)
				);
				// Orders whose customer or transfer order id is in the sets saved locally as
				// picked are dropped. An id of 0 or less never matches, so each filter leaves the
				// other kind of order alone.
				HashSet<int> savedPickedCustomerOrders = CustomerOrderPickDataAccess.GetPickedCustomerOrderIds();
				this._Orders.RemoveAll(order =>
					((order.CustomerOrderId > 0) && savedPickedCustomerOrders.Contains(order.CustomerOrderId))
				);
				HashSet<int> savedPickedTransferOrders = TransferOrderPickDataAccess.GetPickedTransferOrderIds();
				this._Orders.RemoveAll(order =>
					((order.TransferOrderId > 0) && savedPickedTransferOrders.Contains(order.TransferOrderId))
                );
                for (int i = 0; i < this._Orders.Count; i++)
                {
					this._Orders[i].ColorIndex = i;
                }
				Device.BeginInvokeOnMainThread(() =>
				{
					this._Table.ItemsSource = this._Orders;
				});

			}

			catch (OfflineException)
			{
                // When offline, the table is bound to an empty list. Any other failure is
                // reported, and loading goes on to the save and refresh steps.
                this._Table.ItemsSource = new List<Order>();
            }
			catch (Exception e)
			{
				App.ReportException(e);
			}
			// Save the offline table data
			try
			{
				// Save failures are swallowed. ConfigureAwait(false) lets the rest run off the UI
				// thread, which is why ending the refresh is queued on the main thread.
				await OfflineManager.SaveOfflineTableData(true).ConfigureAwait(false);
			}
			catch (Exception)
			{}
			// Update the UI safely
			Device.BeginInvokeOnMainThread(() =>
			{
				// Call to end refresh
				while (this._Table.IsRefreshing)
				{
					// EndRefresh is repeated until IsRefreshing is false.
					this._Table.EndRefresh();
				}
			});
		}

		/// <summary>
		/// For each locally claimed order, copies its PickClaimerId onto every order in _Orders
		/// with the same nonzero customer or transfer order id. A local claim with no match is
		/// deleted, by customer order id when that is nonzero, otherwise by transfer order id.
		/// </summary>
		public void RefreshWithOfflineOrders()
		{
			if (this._Orders == null)
			{
				this._Orders = new List<Order>();
			}
			List<Order> offlineClaimedOrders = CustomerOrderPickDataAccess.GetOfflineClaimedOrders();
			
			foreach (Order offlineClaimedOrder in offlineClaimedOrders)
			{
				bool found = false;
				int index = 0;
				foreach (Order order in this._Orders)
				{
					if (order.CustomerOrderId != 0 && order.CustomerOrderId == offlineClaimedOrder.CustomerOrderId)
					{
						this._Orders[index].PickClaimerId = offlineClaimedOrder.PickClaimerId;
						found = true;
					}
					else if (order.TransferOrderId != 0 && order.TransferOrderId == offlineClaimedOrder.TransferOrderId)
					{
						this._Orders[index].PickClaimerId = offlineClaimedOrder.PickClaimerId;
						found = true;
					}
					index++;
				}
				if (!found)
				{
					if (offlineClaimedOrder.CustomerOrderId != 0)
					{
						CustomerOrderPickDataAccess.DeleteClaimedCustomerOrderOfflineById(offlineClaimedOrder.CustomerOrderId);
					}
					else if (offlineClaimedOrder.TransferOrderId != 0)
					{
						CustomerOrderPickDataAccess.DeleteClaimedTransferOrderOfflineById(offlineClaimedOrder.TransferOrderId);
					}
				}
			}
		}

		/// <summary>
		/// Appends the offline orders to _Orders with no duplicate check and no ColorIndex
		/// numbering.
		/// </summary>
		public void PopulateWithOfflineOrders()
		{
			if (this._Orders == null)
			{
				this._Orders = new List<Order>();
			}
			List<Order> offlineOrders = OfflineManager.GetOfflineOrders(true);
			foreach (Order order in offlineOrders)
			{
				this._Orders.Add(order);
			}
		}
		
		/// <summary>
		/// Search an item
		/// </summary>
		/// <param name="searchTerm">The item to search for.</param>
		public void SearchOrders(string searchTerm)
		{
			// Lowercase the search term
			searchTerm = searchTerm.ToLower();
			// Validate the search term
			if (searchTerm != "" && searchTerm != this._PreviousSearch)
			{
				// Only nonempty terms that differ from the last one reach here. An empty term
				// never clears the filter; ClearSearch does that.
				this._PreviousSearch = searchTerm;
				if (this._Orders != null)
				{
					// Search for the term
					List<Order> Orders = 
						this._Orders.FindAll(orders => 	
							orders.OrderNumber.ToLower().Contains(searchTerm) || 
							orders.CustomerFullName.ToLower().Contains(searchTerm)
						);
					// Check that found items is not the same as the current
					if (Orders.Count != this._Orders.Count)
					{
						// Example: with 8 orders and 2 matching the term, the table shows those 2
						// with ColorIndex 0 and 1. These values are set on the same Order objects
						// held in _Orders, and ItemsSource is set directly rather than queued on
						// the main thread.
						for (int i = 0; i < Orders.Count; i++)
						{
							Orders[i].ColorIndex = i;
						}
						this._Table.ItemsSource = Orders;
						this._Modified = true;
					}
					else if (this._Modified)
					{
						// Every order matched while a filter was shown. ClearSearch rebinds the
						// full list and blanks the term, so the term is stored again to keep a
						// repeat of it ignored.
						this.ClearSearch();
						this._PreviousSearch = searchTerm;
					}
				}
			}
		}

		/// <summary>
		/// Acts only while a filter is shown. It renumbers ColorIndex over the full list, rebinds
		/// that list and resets the flag and the last term.
		/// </summary>
		public void ClearSearch()
		{
			if (this._Modified)
			{
				if (this._Orders != null)
				{
					for (int i = 0; i < this._Orders.Count; i++)
					{
						this._Orders[i].ColorIndex = i;
					}
				}
				this._Table.ItemsSource = this._Orders;
				this._Modified = false;
				this._PreviousSearch = "";
			}
		}
	}
}
