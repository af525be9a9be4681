/*
 * Inventory models that Newtonsoft fills from JSON keys. InventoryItem implements
 * INotifyPropertyChanged, but only InStock and Children raise the event when set, so bound views
 * refresh on those two alone. InventoryItemNewRest and InventoryItemLocation are plain mapped
 * records. InventoryStockAdjustItem keeps the raw expiry text and turns it into a DateTime at the
 * moment the text is set.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using Newtonsoft.Json;
using System;

namespace Pelviria.Rest
{
    /// <summary>
    /// Every property except InStock and Children is an auto-property, so changing it raises no
    /// PropertyChanged event.
    /// </summary>
    public class InventoryItem : INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field for InStock, so that its setter can raise the notification.
        /// </summary>
        private double inStock;
        [JsonProperty("imasterid")]
        public int IMasterId { get; set; }
        [JsonProperty("sku")]
        public string SKU { get; set; }
        [JsonProperty("description")]
        public string Description { get; set; }
        [JsonProperty("category")]
        public string Category { get; set; }
        [JsonProperty("uom")]
        public string UOM { get; set; }
        [JsonProperty("userfield1")]
        public string Userfield1 { get; set; }
        [JsonProperty("userfield2")]
        public string Userfield2 { get; set; }
        [JsonProperty("userfield3")]
        public string Userfield3 { get; set; }
        [JsonProperty("userfield4")]
        public string Userfield4 { get; set; }
        [JsonProperty("userfield5")]
        public string Userfield5 { get; set; }
        [JsonProperty("userfield6")]
        public DateTime? Userfield6 { get; set; }
        [JsonProperty("locationid")]
        public int LocationId { get; set; }
        [JsonProperty("targetlocationid")]
        public int TargetLocationId { get; set; }
        [JsonProperty("expirationdate")]
        public DateTime? ExpirationDate { get; set; }
        [JsonProperty("lotnumber")]
        public string LotNumber { get; set; }
        [JsonProperty("reorderlevel")]
        public double ReorderLevel { get; set; }
        [JsonProperty("instock")]
        public double InStock {
            get {
                return inStock;
            }
            // Raises PropertyChanged on every set, even when the value is unchanged.
            set
            {
                inStock = value;
                OnPropertyChanged("InStock");
            }
        }
        [JsonProperty("allocated")]
        public double Allocated { get; set; }
        [JsonProperty("onorder")]
        public double OnOrder { get; set; }
        [JsonProperty("parlevel")]
        public double ParLevel { get; set; }
        [JsonProperty("serialno")]
        public string Serial { get; set; }
        /// <summary>
        /// ColorIndex and UPC have no JsonProperty mapping.
        /// </summary>
        public int ColorIndex { get; set; }
        public string UPC { get; set; }

        /// <summary>
        /// Holds the StockAdjustItem view cells shown under this item; they are swapped as a whole
        /// list through Children.
        /// </summary>
        List<Views.Elements.DataLists.Cells.StockAdjustItem> saiList;
        public List<Views.Elements.DataLists.Cells.StockAdjustItem> Children
        {
            get
            {
                return saiList;
            }
            // Only replacing the whole list notifies listeners; adding to or removing from the
            // existing list raises nothing.
            set
            {
                saiList = value;
                OnPropertyChanged("Children");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The null-conditional call makes this a no-op when nothing is subscribed. Callers pass
        /// the property name as a literal string, so renaming a property also means changing that
        /// string.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public InventoryItem()
        {
        }
    }

    /// <summary>
    /// Property names are lower-case here, while several JSON keys are camelCase, for example
    /// locationName and serialNumber.
    /// </summary>
    public class InventoryItemNewRest
    {
        public InventoryItemNewRest()
        {
        }
        [JsonProperty("locationid")]
        public int locationId { get; set; }
        [JsonProperty("locationName")]
        public string locationName { get; set; }
        [JsonProperty("found")]
        public int found { get; set; }
        [JsonProperty("damaged")]
        public int damaged { get; set; }
        [JsonProperty("serialNumber")]
        public string serialNumber { get; set; }
        [JsonProperty("lotNumber")]
        public string lotNumber { get; set; }
        /// <summary>
        /// Not nullable, so JSON that omits this key leaves it at default(DateTime).
        /// </summary>
        [JsonProperty("expirationDate")]
        public DateTime expirationDate { get; set; }
    }

    /// <summary>
    /// LocationId and ExpiryDate stay as text, and nothing here parses them.
    /// </summary>
    public class InventoryItemLocation
    {
        [JsonProperty("imasterid")]
        public int IMasterId { get; set; }
        [JsonProperty("locationid")]
        public string LocationId { get; set; }
        [JsonProperty("location")]
        public string Location { get; set; }
        [JsonProperty("quantity")]
        public int Quantity { get; set; }
        [JsonProperty("expirydate")]
        public string ExpiryDate { get; set; }
        public int ColorIndex { get; set; }

        public InventoryItemLocation()
        {
        }
    }

    /// <summary>
    /// Quantities arrive as ints. LocationId is read from the invlocationid key.
    /// </summary>
    public class InventoryStockAdjustItem
    {
        [JsonProperty("invitemid")]
        public int InvItemId { get; set; }
        [JsonProperty("imasterid")]
        public int IMasterId { get; set; }
        [JsonProperty("invlocationid")]
        public string LocationId { get; set; }
        [JsonProperty("targetlocationid")]
        public string TargetLocationId { get; set; }
        [JsonProperty("locationname")]
        public string Location { get; set; }
        /// <summary>
        /// The instock key is stored in Expected.
        /// </summary>
        [JsonProperty("instock")]
        public int Expected { get; set; }
        [JsonProperty("lotnumber")]
        public string LotNumber { get; set; }
        /// <summary>
        /// Setting this parses ExpiryDate at once, using the invariant culture. Null, empty text or
        /// text containing "0000-00-00" gives DateTime.MinValue, and unparseable text
        /// throws FormatException.
        /// </summary>
        [JsonProperty("expirydate")]
        public string DateTimeString
        {
            get
            {
                return dateTimeStr;
            }
            set
            {
                dateTimeStr = value;
                // ExpiryDate is set only here, so setting ExpiryDate directly does not change
                // DateTimeString, and the two can then disagree.
                ExpiryDate = string.IsNullOrEmpty(dateTimeStr) || dateTimeStr.Contains("0000-00-00") ? DateTime.MinValue : DateTime.Parse(dateTimeStr, CultureInfo.InvariantCulture);
            }
        }
        /// <summary>
        /// Starts as empty text, which matches ExpiryDate's initial default(DateTime), equal to
        /// DateTime.MinValue, the value the setter gives for empty text.
        /// </summary>
        private string dateTimeStr = "";
        public DateTime ExpiryDate { get; set; }
        [JsonProperty("serialized")]
        public bool Serialized { get; set; }
        [JsonProperty("serialno")]
        public string SerialNo { get; set; }
        [JsonProperty("clientid")]
        public string ClientId { get; set; }
        [JsonProperty("clientname")]
        public string ClientName { get; set; }
        /// <summary>
        /// Has no JsonProperty mapping.
        /// </summary>
        public int OfflineInvItemId { get; set; }
    }
}
