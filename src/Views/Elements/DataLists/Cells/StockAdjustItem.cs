/*
 * Holds one line of a stock adjustment for binding to a list: item identity, location, expected
 * and found quantities, dates, lot and serial numbers and the owning InventoryItem. Location,
 * Expected, Date, LotNo and SerialNo raise PropertyChanged through OnPropertyChanged when set, so
 * bound cells refresh. Every other property, Sku included, is a plain value that raises no
 * notification.
 */
using System.ComponentModel;
using Pelviria.Rest;

namespace Pelviria.Views.Elements.DataLists.Cells
{
    public class StockAdjustItem : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        private string sku= "";
        public string Sku
        {
            get { return sku; }
            // Unlike the setters below, this one raises no PropertyChanged, so a bound view keeps
            // showing the old Sku until it rebinds.
            set { sku = value; }
        }
        private string location="";
        public string Location
        {
            get { return location; }
            set { location = value;  OnPropertyChanged(nameof(Location)); }
        }

        private string expected = "";
        public string Expected
        {
            get { return expected; }
            set {expected = value; OnPropertyChanged(nameof(Expected)); }
        }
        public double Found { set; get; }
        public double Damaged { set; get; }
        
        private string date = "";
        public string Date
        {
            get { return date; }
            set { date = value; OnPropertyChanged(nameof(Date));  }
        }

        /// <summary>
        /// A DateTime kept alongside the Date string; nothing in this class keeps the two in step,
        /// so code that sets one must also set the other.
        /// </summary>
        public System.DateTime ExactDate { get; set; }

        private string lotNo = "";
        public string LotNo
        {
            get { return lotNo; }
            set { lotNo = value; OnPropertyChanged(nameof(LotNo)); }
        }
        public InventoryItem Parent { set; get; }
        public int ItemId { set; get; }

        // this is if its a serialized item
        private string serialno = "";
        public string SerialNo
        {
            get { return serialno; }
            set { serialno = value;OnPropertyChanged(nameof(SerialNo)); }
        }
        public string Description { set; get; }       
        public string ItemImageSource { set; get; }
        public bool BasicItem { set; get; }
        public bool Serialized { set; get; }
        public bool Perishable { set; get; }
        public bool TrackLot { set; get; }
        public bool GridNeedsEditing { set; get; }
        public int InvId { get; set; }
        public string ClientId { get; set; }
        public string ClientName { get; set; }
        public bool ItemInStock { get; set; }
        public int OfflineInvItemId { get; set; }


        protected void OnPropertyChanged(string propertyName)
        {
            // Copies the handler to a local first, so a subscriber removed between the null check
            // and the call cannot cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
