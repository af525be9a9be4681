using System;
using System.ComponentModel;

using Xamarin.Forms;

using Pelviria.Data;
using Pelviria.Rest;
using Pelviria.Views.Elements.DataLists.Cells;

namespace Pelviria.Elements
{
    /// <summary>
    /// One line of ReceivePOPage (a purchase-order line or a transfer-order item), also used for
    /// the split lines saved in its dialog. For a purchase-order line delivered counts everything
    /// received, OriginalDelivered included; for a transfer-order line it counts only what is
    /// received on this visit, on top of OriginalDelivered. The cards bind polvitemno, poldesc,
    /// polocation, PercentageComplete, TextColor, GridOpacity and Completed, so these raise
    /// PropertyChanged, the last three whenever delivered, polqty or OriginalDelivered changes.
    /// </summary>
    public class ReceivePOViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public int imasterid { get; set; }
        public int polid { get; set; }
        public int TransferOrderItemId { get; set; }
        public int LocationId { get; set; }
        public int EditId { get; set; }
        public int colorIndex { get; set; }
        public decimal unitcost { get; set; }
        public string Lot { get; set; }
        public DateTime ExpiryDate { get; set; }
        public string SerialNumbers { get; set; } = "";
        public bool ItemLevelStatus { get; set; }
        public ComboBoxListData LastLocationSelected { get; set; }

        /// <summary>
        /// Never null, so the search can call ToLower on them.
        /// </summary>
        public string Userfield1 { get; } = "";
        public string Userfield2 { get; } = "";
        public string Userfield3 { get; } = "";
        public string Userfield4 { get; } = "";
        public string Userfield5 { get; } = "";

        private string _polvitemno;
        public string polvitemno
        {
            get { return _polvitemno; }
            set { _polvitemno = value; OnPropertyChanged(nameof(polvitemno)); }
        }

        private string _poldesc;
        public string poldesc
        {
            get { return _poldesc; }
            set { _poldesc = value; OnPropertyChanged(nameof(poldesc)); }
        }

        private string _polocation;
        public string polocation
        {
            get { return _polocation; }
            set { _polocation = value; OnPropertyChanged(nameof(polocation)); }
        }

        private Color _textColor = Color.Default;
        public Color TextColor
        {
            get { return _textColor; }
            set { _textColor = value; OnPropertyChanged(nameof(TextColor)); }
        }

        private double _polqty;
        public double polqty
        {
            get { return _polqty; }
            set { _polqty = value; OnQuantityChanged(nameof(polqty)); }
        }

        private double _delivered;
        public double delivered
        {
            get { return _delivered; }
            set { _delivered = value; OnQuantityChanged(nameof(delivered)); }
        }

        private double _originalDelivered;
        public double OriginalDelivered
        {
            get { return _originalDelivered; }
            set { _originalDelivered = value; OnQuantityChanged(nameof(OriginalDelivered)); }
        }

        public double Received
        {
            get { return TransferOrderItemId > 0 ? OriginalDelivered + delivered : delivered; }
        }

        /// <summary>
        /// A line with nothing to receive (polqty 0, e.g. a transfer item not shipped yet) is never
        /// complete. The setter does nothing: the value always follows the quantities.
        /// </summary>
        public bool Completed
        {
            get { return polqty > 0 && Received >= polqty; }
            set { }
        }

        /// <summary>
        /// Received over ordered, e.g. "3/10".
        /// </summary>
        public string PercentageComplete
        {
            get { return String.Format("{0}/{1}", Received, polqty); }
        }

        /// <summary>
        /// Completed lines are faded to a quarter.
        /// </summary>
        public double GridOpacity
        {
            get { return Completed ? 0.25 : 1; }
        }

        public ReceivePOViewModel(PurchaseOrderLine line, ComboBoxListData location)
        {
            polid = line.polid;
            imasterid = line.polimasterid;
            polvitemno = line.polvitemno;
            poldesc = line.poldesc;
            polqty = line.polqty;
            delivered = line.delivered;
            OriginalDelivered = line.delivered;
            unitcost = line.polunitcost;
            colorIndex = line.colorIndex;
            polocation = location.RowText;
            LocationId = location.Id;
            Userfield1 = line.userfield1 ?? "";
            Userfield2 = line.userfield2 ?? "";
            Userfield3 = line.userfield3 ?? "";
            Userfield4 = line.userfield4 ?? "";
            Userfield5 = line.userfield5 ?? "";
        }

        /// <summary>
        /// polqty is the quantity shipped (picked) from the origin warehouse, OriginalDelivered what
        /// was received before, and delivered starts at 0.
        /// </summary>
        public ReceivePOViewModel(TransferOrderItemReceiveExtra item, ComboBoxListData location)
        {
            TransferOrderItemId = item.OfflineTransferOrderItemId;
            imasterid = item.ItemId;
            polvitemno = item.Sku;
            poldesc = item.Description;
            polqty = item.PickedQuantity;
            OriginalDelivered = item.DeliveredQuantity;
            polocation = location.RowText;
            LocationId = location.Id;
        }

        /// <summary>
        /// Split line of other holding the given quantity.
        /// </summary>
        public ReceivePOViewModel(ReceivePOViewModel other, double delivered)
        {
            polid = other.polid;
            imasterid = other.imasterid;
            polqty = other.polqty;
            OriginalDelivered = other.OriginalDelivered;
            Lot = other.Lot;
            ExpiryDate = other.ExpiryDate;
            unitcost = other.unitcost;
            LocationId = other.LocationId;
            polocation = other.polocation;
            this.delivered = delivered;
        }

        private void OnQuantityChanged(string propertyName)
        {
            OnPropertyChanged(propertyName);
            OnPropertyChanged(nameof(Completed));
            OnPropertyChanged(nameof(PercentageComplete));
            OnPropertyChanged(nameof(GridOpacity));
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
