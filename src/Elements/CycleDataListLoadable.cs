/*
 * Builds four list views on DataListLoadable: cycle counts, pick allocations for a customer order,
 * the locations of one cycle count, and the items at a location. Each constructor sets up the
 * inherited _Table's row template and theme colors, and some add or remove the inherited _Header.
 * The loaders fill _Table.ItemsSource from a REST call, and the first three fall back to offline
 * storage on OfflineException. Rows get a 0-based ColorIndex after filtering. The two search
 * methods swap a filtered list into ItemsSource and set _Modified, and ClearSearch uses that flag
 * to renumber and restore the cached full list.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using Pelviria.Rest;
using Pelviria.Data;
using Pelviria.Lang;
using Pelviria.Droid;
using Xamarin.Forms;
using CycleCount = Pelviria.Rest.CycleCount;
using CycleCountLocation = Pelviria.Rest.CycleCountLocation;
using Serial = Pelviria.Rest.Serial;
using ItemMaster = Pelviria.Rest.ItemMaster;

namespace Pelviria.Elements {
	/// <summary>
	/// Lists the cycle counts the logged-in user may work on, under a three-column header. Search
	/// narrows by cycle count id.
	/// </summary>
	public class CycleDataListLoadable : DataListLoadable<CycleCount> {
		/// <summary>
		/// Full cached list; search filters from it and ClearSearch restores it. Null until the
		/// first load or the first offline refresh or populate.
		/// </summary>
		private List<CycleCount> _CycleCounts;
		/// <summary>
		/// Last term applied; a repeat of it is ignored by SearchCycleCounts.
		/// </summary>
		private String _PreviousSearch;
        /// <summary>
        /// True while ItemsSource holds a filtered list rather than _CycleCounts; ClearSearch does
        /// nothing while it is false.
        /// </summary>
        private bool _Modified;

        public CycleDataListLoadable () : base(ListViewCachingStrategy.RecycleElement) {
			// Star widths 1:2:3 give the number, start date and location columns a sixth, a third
			// and a half of the width.
			_Header.ColumnDefinitions = new ColumnDefinitionCollection {
				new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
				new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) },
                new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) },
			};

            DataListCellLabel headerOne = new DataListCellLabel();
            headerOne.SetAppThemeColor(Label.TextColorProperty, ZenColor.ListHeaderText, ZenColor.ListHeaderTextDark);
            headerOne.SetAppThemeColor(BackgroundColorProperty, ZenColor.ListHeaderBackground, ZenColor.ListHeaderBackgroundDark);

            DataListCellLabel headerTwo = new DataListCellLabel();
            headerTwo.SetAppThemeColor(Label.TextColorProperty, ZenColor.ListHeaderText, ZenColor.ListHeaderTextDark);
            headerTwo.SetAppThemeColor(BackgroundColorProperty, ZenColor.ListHeaderBackground, ZenColor.ListHeaderBackgroundDark);

            DataListCellLabel headerThree = new DataListCellLabel();
            headerThree.SetAppThemeColor(Label.TextColorProperty, ZenColor.ListHeaderText, ZenColor.ListHeaderTextDark);
            headerThree.SetAppThemeColor(BackgroundColorProperty, ZenColor.ListHeaderBackground, ZenColor.ListHeaderBackgroundDark);

            // headerTwo carries the start date and sits in the middle column; headerThree carries
            // the location and sits in the last.
            headerOne.Text = Lexicon.GetField("CYCLECOUNT", "CCFNUMBER", true);
            headerThree.Text = Lexicon.GetConcept("LOCATION", false);
            headerTwo.Text = Lexicon.GetField("CYCLECOUNT", "CCFDATESTARTED");

            // Only the first header is wrapped so it can take a 10-unit left inset; the wrapper
            // takes the header background so the inset matches the rest of the row.
            ContentView cvDescriptionOne = new ContentView();
            cvDescriptionOne.SetAppThemeColor(BackgroundColorProperty, ZenColor.ListHeaderBackground, ZenColor.ListHeaderBackgroundDark);
			cvDescriptionOne.Content = headerOne;
            cvDescriptionOne.Padding = new Thickness(10, 0, 0, 0);
            _Header.Children.Add(cvDescriptionOne, 0, 0);

            _Header.Children.Add(headerTwo, 1, 0);
            _Header.Children.Add(headerThree, 2, 0);

            // Landscape shows the date column again at its original 2-star width.
            MessagingCenter.Subscribe<CycleCountPage>(this, "CycleListLandscape", (sender) =>
            {
                headerTwo.IsVisible = true;
                _Header.ColumnDefinitions[1].Width = new GridLength(2, GridUnitType.Star);

            });

            // Portrait hides the date label and gives its column 0 stars, so the width splits 1:3
            // between number and location.
            MessagingCenter.Subscribe<CycleCountPage>(this, "CycleListPortrait", (sender) =>
            {
                headerTwo.IsVisible = false;
                _Header.ColumnDefinitions[1].Width = new GridLength(0, GridUnitType.Star);
                _Header.HeightRequest = 20;
            });


            // Rows are drawn by CycleCountDataListCell and recycled per the caching strategy
            // passed to the base constructor.
            _Table.ItemTemplate = new DataTemplate (typeof(CycleCountDataListCell));
            _Table.SetAppThemeColor(BackgroundColorProperty, ZenColor.PageBackground, ZenColor.ListCellBackgroundEvenDark);
            this.SetAppThemeColor(BackgroundColorProperty, ZenColor.PageBackground, ZenColor.PageBackgroundDark);
        }

        /// <summary>
        /// The work is queued with BeginInvokeOnMainThread and nothing outside it is awaited, so
        /// the returned task completes before loading does. Callers learn that loading finished
        /// from the SetCycleCountContent message sent at the end.
        /// </summary>
        public async override Task LoadDataListAsync() {

            Device.BeginInvokeOnMainThread(async () => {
                this._Table.BeginRefresh();
                // Nulling and then setting an empty list clears the visible rows while the refresh
                // indicator runs.
                this._Table.ItemsSource = null;
                this._Table.ItemsSource = new List<CycleCount>();

                try {
                    if (_CycleCounts != null) {
                        _CycleCounts.Clear();
                    }

                    // Stored in the inherited _AsyncAction before awaiting, so the base class can
                    // reach the pending request.
                    this._AsyncAction = RestManager.GetCycleCountsAsync(false, false);
                    try {
                        this._CycleCounts = await _AsyncAction;
                    } catch (OfflineException) {
                        _CycleCounts = OfflineManager.GetCycleCounts();
                    } catch (Exception e) {
                        App.ReportException(e);
                    }

                    try {
                        // Save failures are swallowed so they cannot block the list.
                        // ConfigureAwait(false) lets the rest run off the UI thread, which is why
                        // ItemsSource is set through BeginInvokeOnMainThread below.
                        await OfflineManager.SaveCycleCountsOffline().ConfigureAwait(false);
                    } catch (Exception) { }

                    // Keeps counts claimed by this user or unclaimed (claimer id 0). For user 7:
                    // claimer 7 kept, claimer 0 kept, claimer 9 removed.
                    this._CycleCounts.RemoveAll(cyclecount => cyclecount.Claimer.UserId != App.LoggedInUser.userid && cyclecount.Claimer.UserId != 0); //remove all cyclecounts if the user is not the claimer
                    // LocationCount 5 with 5 completed is removed; 5 with 3 completed is kept.
                    this._CycleCounts.RemoveAll(cyclecount => cyclecount.LocationCount <= cyclecount.CompletedLocationCount); //remove all cyclecounts whose locations are all completed

                    // The string is reset before joining so reloads don't append. Offline
                    // locations named A, B, C give "A, B, C", and no locations give "".
                    this._CycleCounts.ForEach(cyclecount => {
                        cyclecount.LocationListString = "";
                        List<CycleCountLocation> locations = OfflineManager.GetCycleCountLocationsById(cyclecount.CycleCountId, cyclecount.OfflineCycleCountId);
                        int i = 0;
                        foreach(CycleCountLocation l in locations)
                        {
                            if (i == 0)
                            {
                                cyclecount.LocationListString += l.Location.Name;
                            }
                            else
                            {
                                cyclecount.LocationListString += ", " + l.Location.Name;
                            }
                            i++;
                        }

                    });

                    // Numbered after both removals, so indexes run 0..Count-1 with no gaps.
                    for(int i = 0; i < this._CycleCounts.Count; i++) {
                        _CycleCounts[i].ColorIndex = i;
                    }

                    Device.BeginInvokeOnMainThread(() => {
                        this._Table.ItemsSource = this._CycleCounts;
                    });

                } catch(Exception e) {
                    App.ReportException(e);
                }
                // Pairs with the BeginRefresh above and runs even when loading failed, so the
                // indicator always stops.
                Device.BeginInvokeOnMainThread(() => {
                    this._Table.EndRefresh();
                });

                MessagingCenter.Send(this, "SetCycleCountContent");

            });
        }

        /// <summary>
        /// Deletes offline claimed cycle counts whose match is no longer in _CycleCounts, and
        /// leaves _CycleCounts itself unchanged. With an empty _CycleCounts, every offline claimed
        /// count is deleted.
        /// </summary>
        public void RefreshWithOfflineCycleCounts()
        {
            if(this._CycleCounts == null)
            {
                _CycleCounts = new List<CycleCount>();
            }
            List<CycleCount> cyclecounts = Pelviria.Data.CycleCountLocationCountDataAccess.GetOfflineCycleCounts(false);

            foreach(CycleCount o in cyclecounts)
            {
                bool replaced = false;
                int index = 0;
                foreach(CycleCount s in _CycleCounts)
                {
                    // Server id 12 matches an offline entry with server id 12; a list entry with
                    // server id 0 matches by offline id, so offline 3 matches offline 3.
                    if ((s.CycleCountId != 0 && s.CycleCountId == o.CycleCountId) || //if the server and local ids are the same or
                        (s.CycleCountId == 0 && s.OfflineCycleCountId == o.OfflineCycleCountId)) // if the local ids are the same
                    {
                        replaced = true;
                    }
                    index++;
                }

                if(!replaced)
                {
                    Pelviria.Data.CycleCountLocationCountDataAccess.DeleteClaimedCycleCountOfflineById(o.CycleCountId, o.OfflineCycleCountId);
                }
           }
        }

        /// <summary>
        /// Merges locally stored cycle counts into _CycleCounts. A match copies the claimer and
        /// Claimed state from the offline copy, and an unmatched one is appended. Matching uses
        /// nonzero server ids only, so counts that exist only offline are appended.
        /// </summary>
        public void PopulateWithOfflineCycleCounts()
        {
            if(this._CycleCounts == null)
            {
                _CycleCounts = new List<CycleCount>();
            }
            List<CycleCount> cyclecounts = Pelviria.Data.CycleCountLocationCountDataAccess.GetOfflineCycleCounts(false);

            foreach(CycleCount cc in cyclecounts)
            {
                bool replaced = false;
                int index = 0;
                foreach(CycleCount o in _CycleCounts)
                {
                    if(o.CycleCountId != 0 && o.CycleCountId == cc.CycleCountId)
                    {
                        _CycleCounts[index].Claimer.UserId = cc.Claimer.UserId;
                        _CycleCounts[index].Claimer.UserName = cc.Claimer.UserName;
                        _CycleCounts[index].Claimed = cc.Claimed;
                        replaced = true;
                    }
                    index++;
                }

                if(!replaced)
                {
                    _CycleCounts.Add(cc);
                }
            }
        }

        /// <summary>
        /// Matches the term as a substring of the id's digits, so "12" matches 12, 112 and 1203. An
        /// empty term or the previous term leaves the view unchanged.
        /// </summary>
        public void SearchCycleCounts(String searchTerm){
            if (searchTerm != "" && searchTerm != _PreviousSearch)
            {
                _PreviousSearch = searchTerm;
                if (_CycleCounts != null)
                {
                    List<CycleCount> filteredCCs = _CycleCounts.FindAll(orders => orders.CycleCountId.ToString().Contains(searchTerm));

                    // When every count matches, the full list is shown again.
                    if (filteredCCs.Count != _CycleCounts.Count)
                    {
                        // The filtered entries are the same objects as in _CycleCounts, so this
                        // renumbering is undone by ClearSearch.
                        for (int i = 0; i < filteredCCs.Count; i++)
                        {
                            filteredCCs[i].ColorIndex = i;
                        }
                        // Set directly with no main-thread dispatch, unlike the load path, so it
                        // runs on the caller's thread.
                        this._Table.ItemsSource = filteredCCs;
                        _Modified = true;
                    }
                    else
                    {
                        // Restores the full list only if a narrower filter was shown before;
                        // otherwise nothing changes.
                        ClearSearch();
                    }
                }
            }
        }

        /// <summary>
        /// Renumbers the full list from 0, puts it back in the table and resets the search state so
        /// the next term is applied even if it repeats an earlier one.
        /// </summary>
        public void ClearSearch()
        {
            if (this._Modified)
            {
                if (_CycleCounts != null)
                {
                    for (int i = 0; i < _CycleCounts.Count; i++)
                    {
                        _CycleCounts[i].ColorIndex = i;
                    }
                }
                this._Table.ItemsSource = _CycleCounts;
                this._Modified = false;
                this._PreviousSearch = "";
            }
        }
    }

    /// <summary>
    /// Lists the item allocations of one customer order with no header. The available serials keyed
    /// by Tuple&lt;int, int&gt; are kept alongside for other code to read.
    /// </summary>
    public class PickItemDataListLoadable : DataListLoadable<CustomerOrderItemAllocation> {
        public List<CustomerOrderItemAllocation> _Items;
        private String _PreviousSearch;
        private bool _Modified;
        /// <summary>
        /// Started in the constructor and awaited in LoadDataListAsync.
        /// </summary>
        private Task<Dictionary<Tuple<int, int>, List<Serial>>> _AsyncSerialAction;
        private Dictionary<Tuple<int, int>, List<Serial>> _AvailableSerials;
        public int _CustomerOrderId;

        public Dictionary<Tuple<int, int>, List<Serial>> AvailableSerials { get { return _AvailableSerials; } }

        public PickItemDataListLoadable (int customerOrderId) : base(ListViewCachingStrategy.RecycleElement) {
            this._CustomerOrderId = customerOrderId;
            // Both requests start on construction and are only awaited on load. A second load
            // awaits the same finished tasks and yields the same results.
            this._AsyncAction = RestManager.GetCustomerOrderAllocationByIdAsync(customerOrderId);
            this._AsyncSerialAction = RestManager.GetAvailableSerialsForCustomerOrder(customerOrderId);
            // Fixed 150-unit rows; the inherited header is removed entirely below.
            this._Table.RowHeight = 150;


            this._Table.ItemTemplate = new DataTemplate (typeof(PickItemDataListCell));
            this._Table.SetAppThemeColor(ListView.SeparatorColorProperty, ZenColor.ListSeperator, ZenColor.ListSeperatorDark);
            this._Table.SetAppThemeColor(BackgroundColorProperty, ZenColor.PageBackground, ZenColor.PageBackgroundDark);
            this.Children.Remove(this._Header);
        }

        /// <summary>
        /// Items are awaited before serials. An OfflineException from either call sends both to the
        /// offline branch, so items fetched online are replaced by their offline copies if only the
        /// serial request fails.
        /// </summary>
        public async override Task LoadDataListAsync() {
            this._Table.ItemsSource = new List<CustomerOrderItemAllocation>();
            try {
                _Items = await this._AsyncAction;
                _AvailableSerials = await this._AsyncSerialAction;

                for (int i = 0; i < _Items.Count; i++) {
                    _Items[i].ColorIndex = i;
                }

                Device.BeginInvokeOnMainThread(() => {
                    this._Table.ItemsSource = this._Items;
                });
            } catch (OfflineException) {
                this._Items = CustomerOrderPickDataAccess.GetOfflineCustomerOrderItems(this._CustomerOrderId);

                for (int i = 0; i < _Items.Count; i++) {
                    _Items[i].ColorIndex = i;
                }
                Device.BeginInvokeOnMainThread(() => {
                    this._Table.ItemsSource = this._Items;
                });

                try {
                    // If the offline serial lookup fails, AvailableSerials reads null afterwards.
                    _AvailableSerials = CustomerOrderPickDataAccess.GetAvailableOfflineCustomerOrderSerials(this._CustomerOrderId);
                } catch (Exception e) {
                    App.ReportException(e);
                    _AvailableSerials = null;
                }
            } catch (Exception e) {
                // Any other failure is reported and the table keeps the empty list set at the
                // start.
                App.ReportException(e);
            }

            Device.BeginInvokeOnMainThread(() => {
                this._Table.EndRefresh();
            });
        }

        /// <summary>
        /// Case-insensitive substring search over SKU, UPC and the five user fields; "ab" matches a
        /// SKU "XAB1". It returns -1 when the term is "", "i" or "im" or items are not loaded, the
        /// match count when some rows are filtered out, and the total count otherwise.
        /// </summary>
        public int SearchOrderItems(String searchTerm){
            searchTerm = searchTerm.ToLower();
            if (searchTerm != "" && searchTerm != "i" && searchTerm != "im") {
                _PreviousSearch = searchTerm;
                if (this._Items != null) {
                    List<CustomerOrderItemAllocation> filteredOrders = this._Items.FindAll(orders => orders.ItemMaster.SKU.ToLower().Contains(searchTerm) || orders.ItemMaster.UPC.ToString().ToLower().Contains(searchTerm) || orders.Userfield1.ToLower().Contains(searchTerm) || orders.Userfield2.ToLower().Contains(searchTerm) || orders.Userfield3.ToLower().Contains(searchTerm) || orders.Userfield4.ToLower().Contains(searchTerm) || orders.Userfield5.ToLower().Contains(searchTerm));
                    if(filteredOrders.Count != this._Items.Count) {
                        for(int i = 0; i < filteredOrders.Count; i++) {
                            filteredOrders[i].ColorIndex = i;
                        }
                        // The table update is queued to the main thread, but _Modified and the
                        // return value are set at once.
                        Device.BeginInvokeOnMainThread(async () =>{
                                this._Table.ItemsSource = filteredOrders;
                        });
                        _Modified = true;
                        return filteredOrders.Count;
                    } else if(((List<CustomerOrderItemAllocation>)this._Table.ItemsSource).Count != this._Items.Count) {
                        Device.BeginInvokeOnMainThread(async () => {
                                this._Table.ItemsSource = this._Items;
                        });
                    }
                    return this._Items.Count;
                }
            }
            return -1;
        }

        /// <summary>
        /// Renumbers the full list and queues its return to the table; does nothing unless a
        /// filtered list was shown.
        /// </summary>
        public void ClearSearch(){
            if (this._Modified){
                if (this._Items != null){
                    for (int i = 0; i < _Items.Count; i++){
                     _Items[i].ColorIndex = i;
                    }
                }
                Device.BeginInvokeOnMainThread(async () =>
                {
                        this._Table.ItemsSource = this._Items;
                });
                this._Modified = false;
                this._PreviousSearch = "";
            }
        }
    }

    /// <summary>
    /// Lists the not-yet-counted locations of one cycle count. CycleCountId or OfflineCycleCountId
    /// must be set before loading.
    /// </summary>
    public class CycleLocationListLoadable : DataListLoadable<CycleCountLocation> {
        public List<CycleCountLocation> _CycleCountLocations;

        public int CycleCountId { get; set; }
        public int OfflineCycleCountId { get; set; }

        public CycleLocationListLoadable() : base(ListViewCachingStrategy.RecycleElement) {

            _Header.ColumnDefinitions = new ColumnDefinitionCollection {
                new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
            };
            DataListCellLabel headerOne = new DataListCellLabel();
            headerOne.SetAppThemeColor(Label.TextColorProperty, ZenColor.ListHeaderText, ZenColor.ListHeaderTextDark);
            headerOne.SetAppThemeColor(BackgroundColorProperty, ZenColor.ListHeaderBackground, ZenColor.ListHeaderBackgroundDark);


            // The localized SelectLocation string is a format whose first placeholder takes the
            // location concept name.
            headerOne.Text = string.Format(App.GetString("SelectLocation"), Lexicon.GetConcept("LOCATION"));

            ContentView cvDescriptionOne = new ContentView();
            cvDescriptionOne.SetAppThemeColor(BackgroundColorProperty, ZenColor.ListHeaderBackground, ZenColor.ListHeaderBackgroundDark);
            cvDescriptionOne.Content = headerOne;
            cvDescriptionOne.Padding = new Thickness(10, 0, 0, 0);
            _Header.Children.Add(cvDescriptionOne, 0, 0);

            _Table.ItemTemplate = new DataTemplate (typeof(CycleCountLocationListCell));
            _Table.SetAppThemeColor(Xamarin.Forms.ListView.SeparatorColorProperty, ZenColor.PageBackgroundDark, ZenColor.ListSeperatorDark);
            this.SetAppThemeColor(BackgroundColorProperty, ZenColor.PageBackground, ZenColor.PageBackgroundDark);
        }

        public async override Task LoadDataListAsync() {
            // With both ids 0 or less nothing loads and the refresh indicator is not ended.
            if (CycleCountId > 0 || OfflineCycleCountId > 0)
            {
                this._AsyncAction = RestManager.GetCycleCountLocationsByIdAsync(CycleCountId);
                try {
                    this._CycleCountLocations = await _AsyncAction;
                    // Drops locations whose ids are in the local completed set: with {4, 9},
                    // locations 3, 4 and 9 leave only 3.
                    HashSet<int> completedLocations = CycleCountLocationCountDataAccess.GetCycleCountLocationsById(CycleCountId);
                    _CycleCountLocations.RemoveAll(location => completedLocations.Contains(location.CycleCountLocationId));

                    for (int i = 0; i < _CycleCountLocations.Count; i++)
                    {
                        _CycleCountLocations[i].ColorIndex = i;
                    }

                    // Saves the remaining locations only when none are stored for this count yet,
                    // so repeated loads don't write them again.
                    if (!CycleCountLocationCountDataAccess.AreCycleCountLocationsSavedOffline(CycleCountId, 0))
                    {
                        foreach (CycleCountLocation location in _CycleCountLocations)
                        {
                            CycleCountLocationCountDataAccess.SaveClaimedCycleCountLocation(location);
                        }
                    }

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        this._Table.ItemsSource = this._CycleCountLocations;
                    });
                }
                catch (OfflineException)
                {
                    // Offline, the list is rebuilt from local storage and numbered the same way.
                    PopulateWithOfflineCycleCountLocations();
                    for (int i = 0; i < _CycleCountLocations.Count; i++)
                    {
                        _CycleCountLocations[i].ColorIndex = i;
                    }
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        this._Table.ItemsSource = this._CycleCountLocations;
                    });
                }
                catch (Exception e)
                {
                    // Other errors are reported; the table keeps whatever it showed before.
                    App.ReportException(e);
                }

                Device.BeginInvokeOnMainThread(() =>
                {
                    this._Table.EndRefresh();
                });
            }
        }

        /// <summary>
        /// Rebuilds the list from storage and skips repeats. A location matches on a nonzero server
        /// id, or when the kept one has server id 0, on its offline id. Two entries with server id
        /// 5 keep the first; two with id 0 and offline id 2 keep the first.
        /// </summary>
        public void PopulateWithOfflineCycleCountLocations()
        {
            this._CycleCountLocations = new List<CycleCountLocation>();
            List<CycleCountLocation> cyclelocations = Pelviria.Data.CycleCountLocationCountDataAccess.GetOfflineCycleCountLocations(CycleCountId, OfflineCycleCountId, false, false);
            foreach (CycleCountLocation cl in cyclelocations)
            {
                bool replaced = false;
                foreach(CycleCountLocation o in _CycleCountLocations)
                {
                    if(o.CycleCountLocationId != 0 && o.CycleCountLocationId == cl.CycleCountLocationId)
                    {
                        replaced = true;
                        break;
                    }
                    else if (o.CycleCountLocationId == 0 && o.OfflineCycleCountLocationId == cl.OfflineCycleCountLocationId)
                    {
                        replaced = true;
                        break;
                    }

                }

                if(!replaced)
                {
                    _CycleCountLocations.Add(cl);
                }
            }
        }
    }
    /// <summary>
    /// Shows the items of one location, merging entries with the same item, lot, serial and
    /// expiration date into one row.
    /// </summary>
    public class CycleItemListLoadable : DataListLoadable<ItemMaster>, INotifyPropertyChanged
    {
        private List<ItemMaster> _Items;

        /// <summary>
        /// The same list object as the location's Items, so the additions and merge removals here
        /// change the location's list too.
        /// </summary>
        public List<ItemMaster> allItems;
        public List<ItemMaster> groupedItems; // Holds grouped items

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Only assigning the property raises PropertyChanged; GroupItems edits the list in place
        /// and raises nothing.
        /// </summary>
        public List<ItemMaster> GroupedItems
        {
            get { return groupedItems; }
            set
            {
                groupedItems = value;
                OnPropertyChanged(nameof(GroupedItems));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public CycleItemListLoadable(CycleCountLocation cycleCountLocation) : base(ListViewCachingStrategy.RecycleElement)
        {
            this._Table.RowHeight = 120;
            _Table.SetAppThemeColor(BackgroundColorProperty, ZenColor.PageBackground, ZenColor.PageBackgroundDark);
            _Table.SetAppThemeColor(Xamarin.Forms.ListView.SeparatorColorProperty, ZenColor.PageBackgroundDark, ZenColor.ListSeperatorDark);
            this._Table.ItemTemplate = new DataTemplate(typeof(CycleCountItemListCell));

            allItems = cycleCountLocation.Items;
            List<ItemMaster> results = allItems.ToList();

            // Must exist before GroupItems, which clears it first.
            groupedItems = new List<ItemMaster>();
            GroupItems();

        }

        /// <summary>
        /// For each item, the first unprocessed match becomes the row and the rest are summed into
        /// it. The processed key is then removed from tempAllItems, so later duplicates find no
        /// match and add no row. With two non-serial entries that Expect 2 and 3 and Found 1 and 2,
        /// one row shows Expected 5 and Found 3.
        /// </summary>
        private void GroupItems()
        {
            GroupedItems.Clear(); // Clear existing grouped items

            List<ItemMaster> tempAllItems = allItems.ToList();
            // Iterates over a copy because entries are removed from allItems inside the loop,
            // which would make a foreach over allItems itself throw.
            foreach (ItemMaster item in allItems.ToList())
            {
                List<ItemMaster> matches = tempAllItems.FindAll(im => im.IMasterId == item.IMasterId && im.LotNumber == item.LotNumber && im.Serial == item.Serial && im.ExpirationDate == item.ExpirationDate);
                ItemMaster im2 = null;
                foreach (ItemMaster m in matches)
                {
                    if (im2 == null)
                    {
                        im2 = m;
                    }
                    else
                    {
                        // im2 is the first match itself, not a copy, so these sums change that
                        // item in allItems too; m is dropped from allItems below, so calling
                        // GroupItems again does not add it a second time.
                        im2.Expected += m.Expected;
                        // For serial items, Found and Damaged add m's values only while they are
                        // not already 1. With Found 1 and m.Found 1 it stays 1; with Found 0 it
                        // becomes 1.
                        if (!String.IsNullOrEmpty(im2.Serial))
                        {
                            im2.Found += (im2.Found != 1 ? m.Found : 0);
                            im2.Damaged += (im2.Damaged != 1 ? m.Damaged : 0);
                        }
                        else
                        {
                            im2.Found += m.Found;
                            im2.Damaged += m.Damaged;
                        }
                        allItems.Remove(m);
                    }
                }
                if (im2 != null)
                {
                    GroupedItems.Add(im2);
                }
                tempAllItems.RemoveAll(im => im.IMasterId == item.IMasterId && im.SKU == item.SKU && im.LotNumber == item.LotNumber && im.Serial == item.Serial && im.ExpirationDate == item.ExpirationDate);
            }

            // Pushes the regrouped rows to the table.
            RefreshList();
        }

        /// <summary>
        /// A new item with the same item, lot, serial and expiration date as an existing row is
        /// merged into it, not listed separately.
        /// </summary>
        public void AddItem(ItemMaster item)
        {
            allItems.Add(item);
            GroupItems();
        }

        /// <summary>
        /// Queued to the main thread: it sets the grouped list as the source, stops the refresh
        /// indicator and removes the header, which has no effect once the header is gone.
        /// </summary>
        public void RefreshList()
        {
            Device.BeginInvokeOnMainThread(() => {
                this._Table.ItemsSource = GroupedItems;
                _Table.EndRefresh();
                this.Children.Remove(this._Header);
            });
        }

        /// <summary>
        /// Any failure, offline included, is swallowed without reporting, leaving the empty list
        /// set first; the refresh indicator is still ended.
        /// </summary>
        public async override Task LoadDataListAsync()
        {
            this._Table.ItemsSource = new List<ItemMaster>();
            try
            {
                _Items = await this._AsyncAction;

                for (int i = 0; i < _Items.Count; i++)
                {
                    _Items[i].ColorIndex = i;
                }

                Device.BeginInvokeOnMainThread(() =>
                {
                    this._Table.ItemsSource = this._Items;
                });
            }
            catch (Exception)
            {
            }

            Device.BeginInvokeOnMainThread(() =>
            {
                this._Table.EndRefresh();
            });
        }
    }
}
