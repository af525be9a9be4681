/*
 * JSON shapes for customer orders. An order carries its lines as allocations, which extend the
 * plain order line with warehouse, location, lot and pick counts. A CustomerOrderItemPick is built
 * on the device, either from an allocation or from a stored record, to report what was picked.
 * Members with JsonProperty map to lowercase keys. The rest travel under their C# names, as
 * Newtonsoft does by default.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Pelviria.Rest
{
    /// <summary>
    /// A customer order as the order lists send it. Customer and PickClaimer are always sent; an
    /// unclaimed order has a PickClaimer with UserId 0.
    /// </summary>
    public class CustomerOrder
    {
        [JsonProperty("customerorderid")]
        public int CustomerOrderId { get; set; }
        [JsonProperty("ordernumber")]
        public string OrderNumber { get; set; }
        [JsonProperty("customer")]
        public CustomerMini Customer { get; set; }
        [JsonProperty("ordereddate")]
        public DateTime? OrderedDate { get; set; }
        [JsonProperty("pickclaimer")]
        public UserMini PickClaimer { get; set; }
        [JsonProperty("partiallyallocated")]
        public bool PartiallyAllocated { get; set; }
        [JsonProperty("pickedcount")]
        public int PickedCount { get; set; }
        [JsonProperty("dropshippedcount")]
        public int DropShippedCount { get; set; }
        [JsonProperty("orderedcount")]
        public int OrderedCount { get; set; }
        [JsonProperty("preferwhid")]
        public int PreferWhId { get; set; }
        /// <summary>
        /// Typed as allocations, so each line arrives with its warehouse, location, lot and picked
        /// and shipped quantities.
        /// </summary>
        [JsonProperty("items")]
        public List<CustomerOrderItemAllocation> Items { get; set; }
        [JsonProperty("availableserials")]
        public List<AvailableSerials> AvailableSerials { get; set; }
    }

    /// <summary>
    /// One customer order line. Quantity is in the unit named by OrderUOM.
    /// </summary>
    public class CustomerOrderItem
    {
        [JsonProperty("customerorderitemid")]
        public int CustomerOrderItemId { get; set; }
        [JsonProperty("customerorder")]
        public CustomerOrderMini CustomerOrder { get; set; }
        [JsonProperty("company")]
        public CompanyMini Company { get; set; }
        [JsonProperty("itemmaster")]
        public ItemMasterMini ItemMaster { get; set; }
        [JsonProperty("orderquantity")]
        public double OrderQuantity { get; set; }
        [JsonProperty("orderuom")]
        public string OrderUOM { get; set; }
        [JsonProperty("quantity")]
        public double Quantity { get; set; }
        [JsonProperty("customerprice")]
        public double CustomerPrice { get; set; }
        [JsonProperty("discountpercentage")]
        public double DiscountPercentage { get; set; }
        [JsonProperty("partofkit")]
        public bool PartOfKit { get; set; }
        /// <summary>
        /// No JsonProperty, so it is written under the key ColorIndex.
        /// </summary>
        public int ColorIndex { get; set; }
    }

    /// <summary>
    /// Where a line's stock is allocated and how much of it is picked, per location and lot.
    /// </summary>
    public class CustomerOrderItemAllocation : CustomerOrderItem
    {
        [JsonProperty("warehouse")]
        public WarehouseMini Warehouse { get; set; }
        [JsonProperty("location")]
        public LocationMini Location { get; set; }
        [JsonProperty("allocatedquantity")]
        public double AllocatedQuantity { get; set; }
        [JsonProperty("pickedquantity")]
        public double PickedQuantity { get; set; }
        [JsonProperty("shippedquantity")]
        public double ShippedQuantity { get; set; }
        [JsonProperty("lotnumber")]
        public string LotNumber { get; set; }
        [JsonProperty("expirationdate")]
        public DateTime? ExpirationDate { get; set; }
        [JsonProperty("serialized")]
        public bool Serialized { get; set; }
        /// <summary>
        /// No attribute and no default, so these stay null whenever the reply lacks them.
        /// </summary>
        public string Userfield1 { get; set; }
        public string Userfield2 { get; set; }
        public string Userfield3 { get; set; }
        public string Userfield4 { get; set; }
        public string Userfield5 { get; set; }
        /// <summary>
        /// Also sent under its C# name.
        /// </summary>
        public double LineItemQuantity { get; set; }
    }

    /// <summary>
    /// A pick to send back, holding one line's quantity at one location and lot, with any serials.
    /// </summary>
    public class CustomerOrderItemPick
    {
        /// <summary>
        /// Starts a pick at the allocation's location with nothing picked yet.
        /// </summary>
        public CustomerOrderItemPick(CustomerOrderItemAllocation item)
        {
            CustomerOrderItemId = item.CustomerOrderItemId;
            // item.Location must not be null here, or this constructor throws a
            // NullReferenceException.
            LocationId = item.Location.Id;
            LotNumber = item.LotNumber;
            ExpirationDate = item.ExpirationDate;
            // Both constructors start Serials empty rather than null, so callers can add to it
            // without a check. The stored record's serials are not copied over.
            Serials = new List<string>();
            Quantity = 0;
        }

        /// <summary>
        /// Rebuilds a pick from a device-stored record and keeps its quantity.
        /// </summary>
        public CustomerOrderItemPick(Data.CustomerOrderPick item)
        {
            CustomerOrderItemId = item.customerorderitemid;
            LocationId = item.locationid;
            LotNumber = item.lotnumber;
            ExpirationDate = item.expirationdate;
            Serials = new List<string>();
            Quantity = item.quantity;
        }

        [JsonProperty("customerorderitemid")]
        public int CustomerOrderItemId { get; set; }
        [JsonProperty("locationid")]
        public int LocationId { get; set; }
        [JsonProperty("lotnumber")]
        public string LotNumber { get; set; }
        [JsonProperty("expirationdate")]
        public DateTime? ExpirationDate { get; set; }
        [JsonProperty("serials")]
        public List<string> Serials { get; set; }
        [JsonProperty("quantity")]
        public double Quantity { get; set; }
    }
}
