/*
 * Shows a list of receivables that can be narrowed by a case-insensitive search on AltId.
 * _Modified and _PreviousSearch track whether a filter is applied and which term applied it, and
 * ClearSearch puts the original list back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Pelviria.Classes;

namespace Pelviria.Elements
{
    public class ReceiveDataList : DataList<Receivable>
    {
        List<Receivable> _Orders;
        string _PreviousSearch;

        bool _Modified;

        public ReceiveDataList(List<Receivable> receivables) : base(receivables, DataListType.ReceiveDataList)
        {
            _Orders = receivables;
            _PreviousSearch = "";
            _Modified = false;
        }

        public void SearchOrders(string searchTerm)
        {
            searchTerm = searchTerm.ToLower();

            // Empty terms and a repeat of the previous term do nothing. For example, "ABC"
            // followed by "abc" filters only once, because both lowercase to the same term.
            if (searchTerm != "" && searchTerm != _PreviousSearch)
            {
                _PreviousSearch = searchTerm;

                List<Receivable> filteredOrders = _Orders.FindAll(orders =>
                    orders.AltId.ToLower().Contains(searchTerm));

                // If every order matches, the full list is shown again.
                if (filteredOrders.Count != _Orders.Count)
                {
                    _Table.ItemsSource = filteredOrders;
                    _Modified = true;
                }
                else
                {
                    // ClearSearch resets only when a filter had been applied. Otherwise
                    // _PreviousSearch keeps this term, so repeating it does nothing.
                    ClearSearch();
                }
            }
        }

        public void ClearSearch()
        {
            if (_Modified)
            {
                _Table.ItemsSource = _Orders;
                _Modified = false;
                _PreviousSearch = "";
            }
        }
    }
}
