/*
 * Lists the item allocations of one transfer order to be picked, together with the serial numbers
 * available for them. The constructor starts two requests at once, one for allocations and one for
 * serials. LoadDataListAsync awaits both, and on an offline error reads both from local data
 * instead. SearchOrderItems narrows the table to rows whose SKU, UPC or user fields contain a
 * term, renumbering row colors as it goes, and ClearSearch restores the full list with its
 * original numbering.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;

using Pelviria.Rest;
using Pelviria.Data;
using Serial = Pelviria.Rest.Serial;

namespace Pelviria.Elements
{
    public class PickTransferItemDataListLoadable : DataListLoadable<TransferOrderItemAllocation>
    {
        public System.Collections.Generic.List<TransferOrderItemAllocation> _Items;

        string _PreviousSearch;
        bool _Modified;

        /// <summary>
        /// Both the serial task and its result are keyed by a pair of ints.
        /// </summary>
        Task<Dictionary<Tuple<int, int>, List<Serial>>> _AsyncSerialAction;
        Dictionary<Tuple<int, int>, List<Serial>> _AvailableSerials;
        /// <summary>
        /// AvailableSerials is null before loading finishes, and is set to null when the offline
        /// serial lookup fails.
        /// </summary>
        public Dictionary<Tuple<int, int>, List<Serial>> AvailableSerials { get { return _AvailableSerials; } }
        public int _TransferOrderId;

        /// <summary>
		/// Initializes a new instance of the <see cref="Pelviria.Elements.PickTransferItemDataListLoadable"/> class.
		/// </summary>
		/// <param name="transferOrderId">Transfer order id.</param>
		public PickTransferItemDataListLoadable (int transferOrderId) : base(ListViewCachingStrategy.RecycleElement)
        {
            _TransferOrderId = transferOrderId;
			_AsyncAction = RestManager.GetTransferOrderAllocationByIdAsync (transferOrderId);
            _AsyncSerialAction = RestManager.GetAvailableSerialsForTransferOrder(transferOrderId);
            // The fixed 150 row height applies to every cell, and the header is removed, so this
            // list shows no column titles.
            _Table.RowHeight = 150;
			_Table.ItemTemplate = new DataTemplate (typeof(PickTransferItemDataListCell));

            _Table.SetAppThemeColor(ListView.SeparatorColorProperty, ZenColor.ListSeperator, ZenColor.ListSeperatorDark);
            Children.Remove(_Header);
        }

        public override async Task LoadDataListAsync()
        {
            _Table.ItemsSource = new List<TransferOrderItemAllocation>();
            try
            {
                // Both tasks were started in the constructor and run in parallel. An
                // OfflineException from either await sends control to the offline branch, which
                // replaces both the items and the serials.
                _Items = await _AsyncAction;
                _AvailableSerials = await _AsyncSerialAction;

                //Set Colors

                for (int i = 0; i < _Items.Count; i++) _Items[i].ColorIndex = i;

                Device.BeginInvokeOnMainThread(() =>
                {
                    _Table.ItemsSource = _Items;
                });
            }
            catch (OfflineException)
            {
                // Items and serials are loaded offline in separate try blocks, so a failure in one
                // still lets the other load.
                try
                {
                    _Items = Pelviria.Data.CustomerOrderPickDataAccess.GetOfflineTransferOrderItems(_TransferOrderId);

                    for (int i = 0; i < _Items.Count; i++) _Items[i].ColorIndex = i;

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        _Table.ItemsSource = _Items;
                    });
                }
                catch (Exception e)
                {
                    App.ReportException(e);
                }

                try
                {
                    _AvailableSerials = Pelviria.Data.CustomerOrderPickDataAccess.GetAvailableOfflineTransferOrderSerials(_TransferOrderId);
                }
                catch (Exception e)
                {
                    _AvailableSerials = null;
                    App.ReportException(e);
                }

            }
            catch (Exception exc)
            {
                App.ReportException(exc);
            }

            // EndRefresh is called whatever path the load took.
            Device.BeginInvokeOnMainThread(() =>
            {
                _Table.EndRefresh();
            });
        }

        /// <summary>
        /// Searches the order items.
        /// </summary>
        /// <returns>The order items.</returns>
        /// <param name="searchTerm">Search term.</param>
        public int SearchOrderItems(string searchTerm)
        {
            // searchTerm must not be null, because ToLower is called on it.
            searchTerm = searchTerm.ToLower();

            // Empty, "i" and "im" (after lowercasing, so "IM" too) leave the table unchanged and
            // return -1. The method also returns -1 when no items have loaded.
            if (searchTerm != "" && searchTerm != "i" && searchTerm != "im")
            {
                _PreviousSearch = searchTerm;

                if (_Items != null)
                {
                    // The SKU, UPC and all five user fields must be non-null on every item, or the
                    // filter throws while lowercasing them.
                    List<TransferOrderItemAllocation> filteredOrders = _Items.FindAll(order =>
                        order.ItemMaster.SKU.ToLower().Contains(searchTerm) ||
                        order.ItemMaster.UPC.ToString().ToLower().Contains(searchTerm) ||
                        order.Userfield1.ToLower().Contains(searchTerm) ||
                        order.Userfield2.ToLower().Contains(searchTerm) ||
                        order.Userfield3.ToLower().Contains(searchTerm) ||
                        order.Userfield4.ToLower().Contains(searchTerm) ||
                        order.Userfield5.ToLower().Contains(searchTerm)
                    );

                    // For example, with 10 items and 3 matches, the 3 matches are renumbered 0 to
                    // 2 and 3 is returned. Because they are the same objects as in _Items,
                    // ClearSearch has to renumber them later.
                    if (filteredOrders.Count != _Items.Count)
                    {
                        for (int i = 0; i < filteredOrders.Count; i++) filteredOrders[i].ColorIndex = i;

                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            _Table.ItemsSource = filteredOrders;
                        });

                        _Modified = true;

                        return filteredOrders.Count;
                    }
                    else
                    {
                        // When every item matches, the full list is put back only if the table is
                        // currently showing a filtered subset. The cast assumes ItemsSource is a
                        // List of allocations.
                        if (((List<TransferOrderItemAllocation>)_Table.ItemsSource).Count != _Items.Count)
                        {
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                _Table.ItemsSource = _Items;
                            });
                        }
                        return _Items.Count;
                    }
                }
            }
            return -1;
        }
        /// <summary>
        /// Clears the search.
        /// </summary>
        public void ClearSearch()
        {
            // Only a search that actually narrowed the table is undone, and restoring the
            // positions in ColorIndex brings back the row colors of the full list.
            if (_Modified)
            {
                if (_Items != null) for (int i = 0; i < _Items.Count; i++) _Items[i].ColorIndex = i;

                Device.BeginInvokeOnMainThread(async () =>
                {
                    _Table.ItemsSource = _Items;
                });
                _Modified = false;
                _PreviousSearch = "";
            }
        }
    }
}
