/*
 * Shows the inventory as a searchable list paged 50 rows at a time, with a search bar and an
 * optional barcode scanner above it. LoadDataListAsync downloads every item page by page, or takes
 * the offline store, and then ShowInvList displays the result. Typing in the search bar runs
 * SearchInventoryItems, which narrows the full list into filteredInvItems and shows that instead.
 * ShowInvList, ExecutePrev and ExecuteNext share one paging window, the InvListElementsIndex
 * passed to the constructor, and they also share partialInvItems as the visible page, so the
 * window must be reset before a fresh list is shown. A search that matches nothing, made after the
 * bar has lost focus, can open a stock adjustment page for a matching item master.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Android.Content;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Pelviria.Rest;
using Pelviria.Views;


namespace Pelviria.Elements
{
    /// <summary>
    /// Paging window shared between the list and its creator. Start counts up as rows are added to
    /// the visible page, so after a page is shown it sits one past the last row shown. End is the
    /// exclusive upper bound for the page being built.
    /// </summary>
    public class InvListElementsIndex
    {
        private int start = 0;
        public int Start {
            get => start;
            set {
                this.start = value;
            } 
        }

        /// <summary>
        /// Starts at one page size, so a fresh window covers rows 0 to 49.
        /// </summary>
        private int end = InventoryDataListLoadable.maxPartialListAmount;
        public int End
        {
            get => end;
            set
            {
                this.end = value;
            }
        }
    }
    
    /// <summary>
    /// List view over InventoryItem rows, paged through currentElements and filtered by the search
    /// bar.
    /// </summary>
    public class InventoryDataListLoadable : DataListLoadable<InventoryItem>
    {
        /// <summary>
        /// Page size used both for the display window and for each download request.
        /// </summary>
        public const int maxPartialListAmount = 50;
        /// <summary>
        /// Builds a new command on every read; the tapped barcode image runs it.
        /// </summary>
        public Command Scan
        {
            get
            {
                return new Command(async () =>
                {
                    var scanner = new ZXing.Mobile.MobileBarcodeScanner();
                    scanner.AutoFocus();

                    // Awaits the camera scan; a null result leads to the alert message instead of
                    // a search.
                    var result = await scanner.Scan();
                    if (result != null)
                    {
                        // Setting the text raises TextChanged, so a scanned code runs a search
                        // just like typed text.
                        orderSearchBar.Text = result.Text;
                    }else
                    {
                        // Asks subscribers listening to this instance to show an alert when the
                        // scanner returns no result.
                        MessagingCenter.Send(this, "DisplayAlert");
                    }
                });
            }
        }
        /// <summary>
        /// Static, so these values are shared by every instance; the Reset message from HomePage
        /// puts them back to the first page.
        /// </summary>
        public static int endList = maxPartialListAmount;
        public static int startList = 0;
        public static bool ExecutedInit = false;

        List<InventoryItem> _InventoryItems;
        //Filtered Results from the search
        List<InventoryItem> filteredInvItems;
        /// <summary>
        /// Static gate for ExecutePrev and ExecuteNext: each acts only while it is false and then
        /// sets it to true.
        /// </summary>
        public static bool PressedOnce = false;
        /// <summary>
        /// Last term searched. A repeat of it is skipped unless forced, and ClearSearch sets it to
        /// empty so the same term can run again.
        /// </summary>
        string _PreviousSearch;

        //Table depending on result
        List<InventoryItem> partialInvItems = new List<InventoryItem>();
        private string mSearchInventoryPlaceholder;
        /// <summary>
        /// Static role count for the logged-in user, written by each constructor; zero lets
        /// AddItemToStock skip the role check.
        /// </summary>
        public static int numRoles = 0;
        /// <summary>
        /// Set whenever ShowInvList replaces the table; ClearSearch does nothing while it is false.
        /// </summary>
        bool _Modified;

        XLabs.Forms.Controls.AutoCompleteView InventorySAYT;
        SearchBar orderSearchBar;
        Command<Object> CellSelectedSkuCommand;
        /// <summary>
        /// Paging window supplied by the caller and changed here, so the caller sees the same Start
        /// and End values.
        /// </summary>
        InvListElementsIndex currentElements;
        Image Barcode;
        string[] userroles;
        /// <summary>
        /// Loads the user's roles, builds the search row above the table and sets the cell
        /// template; no data is loaded until LoadDataListAsync runs.
        /// </summary>
        public InventoryDataListLoadable(Page page, InvListElementsIndex elementsStartAndEnd) : base(ListViewCachingStrategy.RecycleElement)
        {
            userroles = Data.UserDataAccess.GetUserRoles(App.LoggedInUser.userid);
            numRoles = Data.UserDataAccess.GetNumberOfUserRoles(App.LoggedInUser.userid);
            currentElements = elementsStartAndEnd;
            ClassId = "List";

            mSearchInventoryPlaceholder = App.GetString("SearchInventoryPlaceholder");
            _Table.RowHeight = 150;
            _Header.IsVisible = false;
            // The lambda reads the InventorySAYT field only when it runs, so it works even though
            // the view is created on the following lines.
            CellSelectedSkuCommand = new Command<object>(async (object o) => {
                InventorySAYT.GetSuggestionIndex(o); //Setting the index to access item matching selection
                InventorySAYT.Text = o.ToString();
            });

            InventorySAYT = new XLabs.Forms.Controls.AutoCompleteView();
            InventorySAYT.HorizontalOptions = LayoutOptions.Fill;
            InventorySAYT.ShowSearchButton = false;
            InventorySAYT.Placeholder = mSearchInventoryPlaceholder;
            InventorySAYT.SelectedCommand = CellSelectedSkuCommand;

            orderSearchBar = new SearchBar();

            //List/Table theme settings here
            _Table.SetAppThemeColor(ListView.SeparatorColorProperty, ZenColor.ListSeperator, ZenColor.ListSeperatorDark);
            _Table.SetAppThemeColor(BackgroundColorProperty, ZenColor.PageBackground, ZenColor.ListCellBackgroundEvenDark);
            page.SetAppThemeColor(BackgroundColorProperty, ZenColor.PageBackground, ZenColor.PageBackgroundDark);
            InventorySAYT.SetAppThemeColor(XLabs.Forms.Controls.AutoCompleteView.TextColorProperty, ZenColor.SAYTText, ZenColor.SAYTTextDark);
            InventorySAYT.SetAppThemeColor(BackgroundColorProperty, ZenColor.SAYTBackground, ZenColor.SAYTBackgroundDark);
            orderSearchBar.SetAppThemeColor(BackgroundColorProperty, ZenColor.EntryBackground, ZenColor.EntryBackgroundDark);
            orderSearchBar.SetAppThemeColor(SearchBar.TextColorProperty, ZenColor.SearchBarText, ZenColor.SearchBarTextDark);
            orderSearchBar.SetAppThemeColor(SearchBar.PlaceholderColorProperty, ZenColor.SearchBarPlaceholder, ZenColor.SearchBarPlaceholderDark);

            orderSearchBar.Placeholder = mSearchInventoryPlaceholder;
            // Every text change runs a search; empty or whitespace text clears the search instead.
            orderSearchBar.TextChanged += (sender, arg) =>
            {
                SearchInventoryItems(sender, arg, page);
            };
            // Losing focus searches again. This is the only moment the IM+ lookup and the item
            // master fallback can run, because both require the bar not to be focused.
            orderSearchBar.Unfocused += (sender, arg) =>
            {
                SearchInventoryItems(sender, arg, page);
            };

            orderSearchBar.HorizontalOptions = LayoutOptions.FillAndExpand;
            orderSearchBar.HorizontalTextAlignment = TextAlignment.Start;
            orderSearchBar.HeightRequest = 43;

            //For scanning barcodes
            Barcode = new Image
            {
                HorizontalOptions = LayoutOptions.End,
                Source = "BarcodeScan.png",
            };

            Barcode.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = Scan
            });

            //Fit the Image for barcodeScanner and the Searchbar.
            orderSearchBar.WidthRequest = orderSearchBar.Width - Barcode.Width;
            
            //Layout Searchbar + Image
            StackLayout SAYTSearchBar;
            // The barcode image is added only when the setting equals 1; otherwise the row holds
            // just the search bar.
            if (App.Settings.enablebarcodeapplication != 1)
            {
                SAYTSearchBar = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.Fill,
                    Padding = new Thickness(0),
                    Children = { orderSearchBar }
                };
            }
            else
            {
                SAYTSearchBar = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.Fill,
                    Padding = new Thickness(0),
                    Children = { orderSearchBar, Barcode }
                };
            }

            // Index 0 places the search row above the table in this layout.
            this.Children.Insert(0, SAYTSearchBar);
            
            //This will be inside a cell
            _Header.ColumnDefinitions = new ColumnDefinitionCollection
            {
                new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) },
                new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) }
            };

            // Resets only the static start and end values, not currentElements.
            MessagingCenter.Subscribe<HomePage>(this, "Reset", (sender) =>
            {
                startList = 0;
                endList = maxPartialListAmount;
            });

            _Table.ItemTemplate = new DataTemplate(typeof(InventoryItemDataListCell));
        }

        
        
        /// <summary>
        /// Downloads the full inventory into _InventoryItems, replacing what was there, and then
        /// shows its first page. Meanwhile the table shows an empty list and a refresh indicator.
        /// </summary>
        public override async System.Threading.Tasks.Task LoadDataListAsync()
        {
            //Clears the table AKA the original inventory screen
            Device.BeginInvokeOnMainThread(() =>
            {
                // Runs on the UI thread because it touches the list view; the refresh state is
                // ended in the final block.
                _Table.BeginRefresh();
                _Table.ItemsSource = null;
                _Table.ItemsSource = (new List<InventoryItem>());
                
            });
            
            try
            {

                if (_InventoryItems != null)
                {
                    _InventoryItems.Clear();
                }
                else
                {
                    _InventoryItems = new List<InventoryItem>();
                }

                int currentPage = 0;
                int perPage = maxPartialListAmount;

                //We will Download these items that are coming soon.
                List<InventoryItem> newItems = null;
                bool offline = false;

                //Because the amount of items we download is less than perpage then we will add this to our collection.
                while (!offline && (newItems == null || newItems.Count == perPage))
                {
                    // The loop keeps requesting the next page while the last one came back full.
                    // Example: 120 items arrive as pages of 50, 50 and 20, and the short third
                    // page ends the loop; an exact multiple such as 100 needs one more request
                    // that comes back short.
                    _AsyncAction = RestManager.GetItemsAsync(currentPage, perPage);


                    try
                    {
                        newItems = await _AsyncAction;
                    }
                    catch (OfflineException)
                    {
                        // Offline data replaces the current page and is appended like a server
                        // page; paging then stops, as the offline store holds every item.
                        newItems = OfflineManager.GetInvetoryItems();
                        offline = true;
                    }
                    catch (Exception ex)
                    {
                        App.ReportException(ex);
                        // Any other failure is reported and stops paging, keeping the pages
                        // already added.
                        break;
                    }

                    if(newItems != null)
                    {
                        _InventoryItems.AddRange(newItems); //Combining List of items for normal inventory sheet.
                    }


                    // Recomputed over the whole list after each page, so ColorIndex ends up equal
                    // to each row's position in _InventoryItems.
                    for (int i = 0; i < _InventoryItems.Count; ++i) //This is for highlighting rows differently
                    {
                        _InventoryItems[i].ColorIndex = i;
                    }

                    //This is supposed to updates when at the end, but when would we ever get to the end(Thousands of items in your inventory).
                    Device.BeginInvokeOnMainThread(() => //SAYT UPDATE if combination searched already
                    {
                        //Update/Set the items for the auto complete. Instead of getting from the database daily this will do. ~!Might be a way to improve performance!~
                        if (_PreviousSearch != null)
                        {
                            // Suggestions are refreshed only after a non-empty search has been
                            // made, and they receive the full list, not the filtered one.
                            if (_PreviousSearch != "")
                            {
                                InventorySAYT.Suggestions = _InventoryItems;
                            }
                        }

                    });

                    currentPage++;
                }
            }
            catch (Exception ex)
            {
                App.ReportException(ex);
            }



            // Clearing the text raises TextChanged when the bar held text, which reaches
            // ClearSearch; ShowInvList then shows the downloaded list using the current window.
            Device.BeginInvokeOnMainThread(() =>
            {
                //This is a notable bad way of showing items. Hard to just set the searchbar.
                orderSearchBar.Text = "";

                //After adding all the items will display and finish refreshing the table/inventory screen. Doubt this is the best.
                ShowInvList(_InventoryItems); //Main Display for complete item list
                _Table.EndRefresh();
            });
        }

        // SEARCH FOR INVENTORY ITEMS
        // Simply type in a keyword(even a number for a SKU) you are trying to find in your inventory(needs work)
        void SearchInventoryItems(object sender, EventArgs args, Page page)
        {
            
            // Only wired to the search bar's events, so the sender is that SearchBar.
            SearchBar searchBar = (SearchBar)sender;

            if(String.IsNullOrWhiteSpace(searchBar.Text))
            {
                ClearSearch(); //Basically ClearSearch if there is no text value in search.
                return;
            }

            // Text starting with IM+ is treated as an item master id. Any other text is searched
            // with force set, so it runs even when it equals the last term.
            if (searchBar.Text.StartsWith("IM+"))
            {
                string val = searchBar.Text.Substring(3, searchBar.Text.Length - 3);
                // While the bar is focused, nothing happens for IM+ text, so the id is resolved
                // only on Unfocused. A parse failure leaves the id at 0, which skips the lookup.
                if (val != "" && !searchBar.IsFocused)
                {
                    int imasterid = 0;
                    try
                    {
                        imasterid = Convert.ToInt32(val);
                    } catch(Exception e){}
                    
                    // Example: IM+42 looks up item master 42. If it is found, its SKU replaces the
                    // text, and that change raises TextChanged, which searches for the SKU. If it
                    // is not found, the raw IM+ text is searched without force.
                    if (imasterid > 0)
                    {
                        var itemMaster = Data.ItemMasterDataAccess.GetItemMasterById(imasterid);
                        if (itemMaster != null)
                        {
                            searchBar.Text = itemMaster.imastersku;
                            return;
                        }
                        else
                            SearchInventoryItems(searchBar.Text, page);
                    }
                }

            } else
                SearchInventoryItems(searchBar.Text, page, true);

        }

        // search inventory by a given term
        public void SearchInventoryItems(String searchTerm, Page page, bool force = false)
        {
            // Empty text, or the same term as last time without force, does nothing. The term is
            // stored before it is lowercased.
            if (searchTerm != "" && (searchTerm != this._PreviousSearch || force))
            {
                _PreviousSearch = searchTerm;

                searchTerm = searchTerm.ToLower();

                // With no downloaded list yet, the term is recorded but nothing is filtered or
                // shown.
                if (_InventoryItems != null)
                {//Reset Table
                    _Table.ItemsSource = null;
                    // A new search restarts the paging window at the first page.
                    currentElements.Start = 0;
                    currentElements.End = maxPartialListAmount;
                    partialInvItems.Clear();

                    //Initalize/Prepare Filtered Items
                    filteredInvItems = _InventoryItems;
                    
                    // A null separator splits on whitespace and drops empty pieces. Each word
                    // narrows the previous result, so words combine with AND while fields combine
                    // with OR. Example: "red 12" keeps items where some field contains red and
                    // some field, possibly a different one, contains 12.
                    string[] searchTerms = searchTerm.Split((String[])null, StringSplitOptions.RemoveEmptyEntries);
                    foreach (var word in searchTerms)
                    {
                        // FindAll returns a new list, so the filter never shortens _InventoryItems
                        // itself.
                        filteredInvItems = filteredInvItems.FindAll(invItem =>
                            invItem.Description.ToLower().Contains(word) ||
                            invItem.SKU.ToLower().Contains(word) ||
                            invItem.LocationId.ToString().Contains(word) ||
                            invItem.Category.ToLower().Contains(word) ||
                            invItem.UPC.ToString().ToLower().Contains(word) ||
                            invItem.Userfield1.ToLower().Contains(word) ||
                            invItem.Userfield2.ToLower().Contains(word) ||
                            invItem.Userfield3.ToLower().Contains(word) ||
                            invItem.Userfield4.ToLower().Contains(word) ||
                            invItem.Userfield5.ToLower().Contains(word));
                    }
                    
                    // With no match and the bar unfocused, the term is tried as an item master SKU
                    // and then as a UPC, and the first match opens a stock adjustment. Both
                    // lookups receive the lowercased term.
                    if (filteredInvItems.Count == 0 && !orderSearchBar.IsFocused)
                    {
                        List<Data.ItemMaster> items = Data.ItemMasterDataAccess.GetItemMasterBySKU(searchTerm);
                        if (items.Count == 0)
                        {
                            items = Data.ItemMasterDataAccess.GetItemMasterByUPC(searchTerm);
                            if (items.Count > 0)
                            {
                                AddItemToStock(items[0]);
                            }
                        }
                        else
                        {
                            AddItemToStock(items[0]);
                        }
                    }
                    // The filtered list is shown even when it is empty, which hides the paging
                    // buttons.
                    ShowInvList(filteredInvItems);
                }
            }
        }

        /// <summary>
        /// Opens a stock adjustment page for an item master, prefilled with the user's default
        /// warehouse location and zero counts.
        /// </summary>
        void AddItemToStock(Data.ItemMaster item)
        {
            // Users with no roles pass; otherwise the role check must authorize adjustments, or
            // nothing happens.
            if (numRoles == 0 || UserRoleManager.CheckAuthorizeAdjustmentsRole(numRoles, userroles))
            {

                if (item != null)
                {
                    var defaultLoc = Data.LocationDataAccess.GetDefaultLocation(App.LoggedInUser.whid);
                    var item1 = new Views.Elements.DataLists.Cells.StockAdjustItem()
                    {
                        ItemId = item.imasterid,
                        Sku = item.imastersku,
                        Expected = "",
                        Location = defaultLoc.ilname,
                        InvId = defaultLoc.ilid,
                        LotNo = "",
                        Date = "",
                        ExactDate = DateTime.MinValue,
                        Damaged = 0,
                        Found = 0,
                        Description = item.imasterdesc,
                        ItemImageSource = String.Format("{0}/customer/{1}/images/items/{2}", App.Settings.webserviceurl, App.Settings.lastcompanyid, item.imasterimage),
                        SerialNo = ""
                    };

                    // An item is basic only when none of serialized, perishable and tracklot is
                    // set. GridNeedsEditing is the exact opposite, so any of them makes the grid
                    // require input.
                    item1.BasicItem = (item.serialized == 0 && item.perishable == 0 && item.tracklot == 0);
                    item1.GridNeedsEditing = (item.serialized != 0 || item.perishable != 0 || item.tracklot != 0);
                    item1.Serialized = item.serialized != 0;
                    item1.Perishable = item.perishable != 0;
                    item1.TrackLot = item.tracklot != 0;
                    item1.ClientId = item.clientid.ToString();
                    item1.ClientName = "";
                    item1.ItemInStock = false;
                    // The returned task is not awaited, so the method returns before the page is
                    // shown.
                    Navigation.PushModalAsync(new StockAdjustPage(item1, true));
                }
            }
        }

        //Controlling Prev/Next buttons
        void ShowInvList(List<InventoryItem> itemsList)
        {
            //Safe check to add more maybe my more than 50 items.
            if (itemsList.Count > maxPartialListAmount)
            {
                //Prev/Next
                InventoryList.loadPrevious.IsVisible = true;
                InventoryList.loadMoreItems.IsVisible = true;
                InventoryList.loadMoreItems.IsEnabled = true;
                _Modified = true;
                int i = 0;
                // i is still 0 here, so this tests Start == 0. A first page is built from row 0,
                // with Start counting up once per added row. Example: Start 0 and End 50 add rows
                // 0 to 49 and leave Start at 50.
                if (i == currentElements.Start)
                {
                    if (currentElements.Start < currentElements.End)
                    {
                        foreach (var invEle in itemsList)
                        {
                            if (currentElements.Start <= itemsList.Count && i < currentElements.End)
                            {
                                partialInvItems.Add(invEle);
                                currentElements.Start++;
                            }
                            i++;
                        }
                    }
                }
                else
                {
                    // When Start is above 0 and below End, the page continues from Start. Because
                    // Start rises with each added row, rows Start to End minus 1 are added in
                    // order. Example: Start 50 and End 100 add rows 50 to 99 and leave Start at
                    // 100; near the end of the list the page is shorter.
                    if (currentElements.Start < currentElements.End)
                    {
                        foreach (var invEle in itemsList)
                        {
                            if (i == currentElements.Start && currentElements.Start <= itemsList.Count && i < currentElements.End)
                            {
                                partialInvItems.Add(invEle);
                                currentElements.Start++;
                            }
                            i++;
                        }
                    }
                    else
                    {
                        // When Start is at or past End, the page is rebuilt from the 50 rows
                        // before Start, limited by End, without moving Start.
                        partialInvItems.Clear();
                        int prevNum = currentElements.Start - maxPartialListAmount;
                        foreach (var invEle in itemsList)
                        {
                            if (i >= prevNum && i < currentElements.Start && currentElements.Start <= itemsList.Count && i < currentElements.End)
                            {
                                partialInvItems.Add(invEle);
                            }
                            i++;
                        }
                    }
                }

                // With more than one page, the table shows partialInvItems, the list that the
                // paging methods fill or replace.
                _Table.ItemsSource = (partialInvItems);
                // Previous is enabled only past the first page, and Next only while rows remain.
                // Example: with 120 rows, Start 100 keeps Next enabled, while Start 120 after the
                // short third page disables it.
                InventoryList.loadPrevious.IsEnabled = (currentElements.Start > maxPartialListAmount);
                InventoryList.loadMoreItems.IsEnabled = (currentElements.Start < itemsList.Count);
            }
            else {
                // Up to 50 rows fit on one page, so both paging buttons are hidden and the whole
                // list is shown, ignoring the window.
                InventoryList.loadMoreItems.IsEnabled = false;
                InventoryList.loadMoreItems.IsVisible = false;
                InventoryList.loadPrevious.IsEnabled = false;
                InventoryList.loadPrevious.IsVisible = false;
                _Table.ItemsSource = (itemsList);
                _Modified = true;
            }

            // Finds the first shown row, or null when the list is empty, so the table can scroll
            // back to the top after each change.
            List<InventoryItem> data = (List<InventoryItem>)_Table.ItemsSource;
            bool first = true;
            InventoryItem firstItem = null;
            foreach (InventoryItem item in data)
            {
                if (first) {
                    firstItem = item;
                    first = false;
                }
            }


            //Now You are actively scrolling to top of list. ~ Might be Bad on big inventory lists
            try
            {
                // Any exception from scrolling is swallowed and ends the method.
                _Table.ScrollTo(firstItem, ScrollToPosition.MakeVisible, false);
            }
            catch (Exception e)
            {
                return;
            }
        }

        //Attempt to go to previous list
        public void ExecutePrev()
        {
            // Pages through the filtered list when it has rows, otherwise through the full list,
            // so a search with no matches pages through the full list.
            List<InventoryItem> data = (filteredInvItems == null || filteredInvItems.Count == 0) ? _InventoryItems : filteredInvItems;
            // Acts only while PressedOnce is false and sets it, so later presses are ignored while
            // the flag stays set.
            if (!PressedOnce)
            {
                if (currentElements.Start > 0)
                {
                    PressedOnce = true;
                    currentElements.End = (currentElements.End - maxPartialListAmount);
                    // The new End marks the end of the previous page, so Start goes 50 before
                    // it. Example: Start 150, End 150 becomes Start 50,
                    // End 100.
                    currentElements.Start = (currentElements.End - maxPartialListAmount);
                    // Keeps Start from going negative when End drops below one page size, so
                    // ShowInvList builds a first page from row 0.
                    if (currentElements.Start <= 0)
                    {
                        currentElements.Start = 0;
                    }
                    partialInvItems = new List<InventoryItem>();
                    ShowInvList(data);
                }
                else
                {
                    // Already at the start: the window is reset to the first page, and Previous is
                    // disabled after it is shown.
                    PressedOnce = true;
                    currentElements.End = maxPartialListAmount;
                    currentElements.Start = 0;
                    partialInvItems = new List<InventoryItem>();
                    ShowInvList(data);
                    InventoryList.loadPrevious.IsEnabled = false;
                }
            }
            return;
        }

        //Attempt to go to next list
        public void ExecuteNext()
        {
            // Same PressedOnce gate as ExecutePrev.
            if (!PressedOnce)
            {
                List<InventoryItem> data = (filteredInvItems == null || filteredInvItems.Count == 0) ? _InventoryItems : filteredInvItems;
                // Only acts while rows remain past Start. End grows by one page and ShowInvList
                // adds rows from Start. Example: Start 50 and End 50 become End 100, showing rows
                // 50 to 99.
                if (currentElements.Start < data.Count)
                {
                    PressedOnce = true;
                    currentElements.End = currentElements.End + maxPartialListAmount;
                    InventoryList.loadPrevious.IsEnabled = true;
                    partialInvItems = new List<InventoryItem>();
                    ShowInvList(data);
                }
            }
            return;
        }

        //SearchBar method to clear search back to default
        public void ClearSearch()
        {
            // Runs only after ShowInvList has replaced the table since the last clear, so repeated
            // empty text does not reset the view each time.
            if (_Modified)
            {
                if (_InventoryItems != null)
                {
                    for (int i = 0; i < _InventoryItems.Count; ++i)
                    {
                        _InventoryItems[i].ColorIndex = i;
                    }
                }
                // A null filteredInvItems, before any search, throws here and the exception is
                // ignored.
                try
                {
                    filteredInvItems.Clear();
                }
                catch (Exception exception)
                {
                }
                currentElements.Start = 0;
                currentElements.End = maxPartialListAmount;
                // The window and page list go back to the first page before the full list is
                // shown.
                partialInvItems = new List<InventoryItem>();
                ShowInvList(_InventoryItems);
                _Modified = false;
                // Set to empty rather than null, so LoadDataListAsync stops updating suggestions
                // and the next search runs even for the last term.
                _PreviousSearch = "";
            }
        }

    }
}
