using System.Collections.Generic;
using System.ComponentModel;

using Pelviria.Data;

namespace Pelviria.Elements
{
    /// <summary>
    /// One item card of the receive-without-PO pages. polqty is the quantity received; it and
    /// polocation raise PropertyChanged because the pages change them after the card is bound.
    /// </summary>
    public class ReceiveNoPOViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public string polvitemno { get; set; }
        public string poldesc { get; set; }
        public int LocationId { get; set; }
        public int colorIndex { get; set; }
        public bool ItemLevelStatus { get; set; }
        public List<ReceivedNoPoSerial> poserials { get; set; } = new List<ReceivedNoPoSerial>();

        /// <summary>
        /// These cards never fade.
        /// </summary>
        public double GridOpacity { get; } = 1;

        private double _polqty;
        public double polqty
        {
            get { return _polqty; }
            set { _polqty = value; OnPropertyChanged(nameof(polqty)); }
        }

        private string _polocation;
        public string polocation
        {
            get { return _polocation; }
            set { _polocation = value; OnPropertyChanged(nameof(polocation)); }
        }

        public ReceiveNoPOViewModel(PurchaseOrderLine line)
        {
            polvitemno = line.polvitemno;
            poldesc = line.poldesc;
            polqty = line.polqty;
            polocation = line.location;
            LocationId = line.locationid;
            colorIndex = line.colorIndex;
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
