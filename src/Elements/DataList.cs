/*
 * Builds a list control that stacks a header grid above a ListView and chooses the header columns,
 * row sizing and cell template from a DataListType. The constructor adds the header and the table
 * to the stack and then calls ConfigColumns, which fills the header it has just created.
 * SearchReceiveItems swaps a filtered receive list into the table and sets a flag that
 * ClearReceiveSearch checks before putting the full list back. Both methods renumber colorIndex on
 * the rows they show.
 */
namespace Pelviria.Elements
{
	using System;
	using System.Collections.Generic;
	using System.Linq;

	using Pelviria.Rest;
	using Pelviria.Data;

	using Xamarin.Forms;

	public class DataList<T> : StackLayout
	{
		private List<ReceivePOViewModel> TableItems;
		private string _PreviousSearch;
		/// <summary>
		/// True while the table shows a filtered list; ClearReceiveSearch does nothing while it is
		/// false.
		/// </summary>
		private bool _Modified;
		public ListView Table { get { return _Table; } }
		protected Grid Header = new Grid();
		protected ListView _Table = new ListView(ListViewCachingStrategy.RecycleElement);

		public DataList(
			List<T> data,
			DataListType type
		)
		{
			// Initialize the table
			this._Table.ItemsSource = data;
			this._Table.SetAppThemeColor(ListView.SeparatorColorProperty, ZenColor.ListSeperator, ZenColor.ListSeperatorDark);
			this._Table.SetAppThemeColor(BackgroundColorProperty, ZenColor.PageBackground, ZenColor.ListCellBackgroundEvenDark);
			this._Table.SeparatorVisibility = SeparatorVisibility.Default;

			// Initialize the header
			this.Header = new DataListCellGrid();
			// The DataListCellGrid assigned just above replaces the grid from the field
			// initializer, so ConfigColumns must run after that assignment.
			this.Header.MinimumHeightRequest = 35;
			// Initialize the stack
			this.Spacing = 0;
			this.Children.Add(this.Header);
			this.Children.Add(this._Table);
			this.HorizontalOptions = LayoutOptions.FillAndExpand;
			this.VerticalOptions = LayoutOptions.FillAndExpand;
			// Add columns to list header and set the cell template
			this.ConfigColumns(type);
			this.Header.SetAppThemeColor(BackgroundColorProperty, ZenColor.ListHeaderBackground, ZenColor.ListHeaderBackgroundDark);
		}

		/// <summary>
		/// Sets the header columns, row sizing and cell template for one list type. A type that
		/// matches no case leaves the header without columns and the table without an item
		/// template.
		/// </summary>
		private void ConfigColumns(
			DataListType type
		)
		{
				switch (type)
				{
					case DataListType.ReceiveDataList:
					{
						// Configure the columns
						this.Header.ColumnDefinitions = new ColumnDefinitionCollection
					{

						new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
						new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
					};
			var HeaderOne = new DataListCellLabel
				{
					Text = Pelviria.Lang.Lexicon.GetConcept("ORDERS", false)
				};
			HeaderOne.SetAppThemeColor(Label.TextColorProperty, ZenColor.ListHeaderText, ZenColor.ListHeaderTextDark);
			HeaderOne.SetAppThemeColor(VisualElement.BackgroundColorProperty, ZenColor.ListHeaderBackground, ZenColor.ListHeaderBackgroundDark);
			var HeaderTwo = new DataListCellLabel
				{
					Text = Pelviria.Lang.Lexicon.GetConcept("SUPPLIER", false),
					HorizontalOptions = LayoutOptions.Center,
					HorizontalTextAlignment = TextAlignment.Center
				};
			HeaderTwo.SetAppThemeColor(Label.TextColorProperty, ZenColor.ListHeaderText, ZenColor.ListHeaderTextDark);
			HeaderTwo.SetAppThemeColor(VisualElement.BackgroundColorProperty, ZenColor.ListHeaderBackground, ZenColor.ListHeaderBackgroundDark);
			var FrameOne = new ContentView
				{
					Content = HeaderOne,
					Padding = new Thickness(10, 0, 0, 0),
				};
			FrameOne.SetAppThemeColor(VisualElement.BackgroundColorProperty, ZenColor.ListHeaderBackground, ZenColor.ListHeaderBackgroundDark);
						// Add children to header grid
						this.Header.Children.Add(FrameOne, 0, 0);
						this.Header.Children.Add(HeaderTwo, 1, 0);
						// Set item template
						this._Table.ItemTemplate = new DataTemplate(typeof(ReceiveDataListCell));
						break;
					}
					// PO lists hide the header row and use 150-unit rows.
					case DataListType.ReceivePODataList:
						this.Header.IsVisible = false;

						this._Table.RowHeight = 150;
						// Set item template
						this._Table.ItemTemplate = new DataTemplate(typeof(ReceivePODataListCell));
						break;

					case DataListType.ReceiveNoPODataList:
						this.Header.IsVisible = false;

						this._Table.RowHeight = 150;
						this._Table.SetAppThemeColor(ListView.SeparatorColorProperty, ZenColor.ListSeperator, ZenColor.ListSeperatorDark);

						// Unlike the PO list above, this list lets its rows differ in height.
						this._Table.HasUnevenRows = true;
						// Set item template
						this._Table.ItemTemplate = new DataTemplate(typeof(ReceiveNoPODataListCell));
						break;

					case DataListType.PickDataList:
					{
						// Configure the columns
						this.Header.ColumnDefinitions = new ColumnDefinitionCollection
					{
						new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
						new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
					};
						// Initialize the header labels
						var HeaderOne = new DataListCellLabel
						{
							Text = Pelviria.Lang.Lexicon.GetField("CUSTOMERORDER" , "COFORDERNO"),
						};
						var HeaderTwo = new DataListCellLabel
						{
							Text = Pelviria.Lang.Lexicon.GetConcept("CUSTOMERS"),
						};
						// Add children to header grid
						this.Header.Children.Add(HeaderOne, 0, 0);
						this.Header.Children.Add(HeaderTwo, 1, 0);
						// Set item template
						this._Table.ItemTemplate = new DataTemplate(typeof(PickDataListCell));
                        break;
					}

				}

		}

		/// <summary>
		/// Returns the match count, the full count when every item matches, or -1 when the term is
		/// ignored. Example: with 10 items and a term matching 3, the table shows those 3 with
		/// colorIndex 0, 1 and 2, and the method returns 3.
		/// </summary>
		public int SearchReceiveItems(string searchTerm, List<ReceivePOViewModel> itemList)
		{
			// Sets up list for searching
			TableItems = itemList;
			// Lowercase the search term
			searchTerm = searchTerm.ToLower();
			// Validate the search term
			if (searchTerm != "" && searchTerm != "i" && searchTerm != "im")
			{
				this._PreviousSearch = searchTerm;
				// An item matches on a case-insensitive substring hit in its item number, in the
				// UPC of the item master looked up by imasterid, or in any of five user fields.
				// The || chain stops at the first hit, so the lookup runs only when the item
				// number misses.
				if (this._Table != null)
				{
					// Search for the term
					List<ReceivePOViewModel> items = TableItems.FindAll(receiveItems => 
							receiveItems.polvitemno.ToLower().Contains(searchTerm) || 
							ItemMasterDataAccess.GetItemMasterById(receiveItems.imasterid).imasterupc.ToLower().Contains(searchTerm) ||
							receiveItems.Userfield1.ToLower().Contains(searchTerm) ||
							receiveItems.Userfield2.ToLower().Contains(searchTerm) ||
							receiveItems.Userfield3.ToLower().Contains(searchTerm) ||
							receiveItems.Userfield4.ToLower().Contains(searchTerm) ||
							receiveItems.Userfield5.ToLower().Contains(searchTerm)
					);

					// Check that found items is not the same as the current
					if (items.Count != TableItems.Count)
					{
						// colorIndex is written on the same objects held in TableItems, so the
						// full list keeps these shifted indexes until ClearReceiveSearch renumbers
						// it.
						for (int i = 0; i < items.Count; i++)
						{
							items[i].colorIndex = i;
						}
						// The swap is queued on the main thread, so the count is returned before
						// the table shows the new list.
						Device.BeginInvokeOnMainThread(async () => this._Table.ItemsSource = items);
						this._Modified = true;
						return items.Count;
					}
					else
					{
						// Every item matched. If the table still shows an earlier filtered list,
						// the full list is put back, but _Modified stays set.
						if (((List<ReceivePOViewModel>)this._Table.ItemsSource).Count != TableItems.Count)
						{
							Device.BeginInvokeOnMainThread(async () => this._Table.ItemsSource = TableItems);
						}
						return TableItems.Count;
					}
				}
			}

			// Reached for an empty term, for the exact terms "i" or "im", or when the table is
			// null; the table is left untouched.
			return -1;
		}

		public void ClearReceiveSearch(List<ReceivePOViewModel> itemList)
		{
			// Sets up list for searching
			TableItems = itemList;
			if (this._Modified)
			{
				if (this.TableItems != null)
				{
					for (int i = 0; i < this.TableItems.Count; i++)
					{
						this.TableItems[i].colorIndex = i;
					}
				}
				Device.BeginInvokeOnMainThread(async () => this._Table.ItemsSource = TableItems);
				this._Modified = false;
				this._PreviousSearch = "";
			}
		}
	}
}
