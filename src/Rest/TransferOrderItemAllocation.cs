/*
 * Adds where a transfer order line is allocated, its allocated and picked quantities, lot, expiry
 * and serialized flag. TransferOrderItemPick reads Location.Id from this, so Location must be set
 * before a pick is built from it.
 */
using Newtonsoft.Json;
using System;
namespace Pelviria.Rest
{
    public class TransferOrderItemAllocation : TransferOrderItem
    {
        [JsonProperty("warehouse")]
        public WarehouseMini Warehouse { get; set; }
        [JsonProperty("location")]
        public LocationMini Location { get; set; }
        [JsonProperty("allocatedquantity")]
        public double AllocatedQuantity { get; set; }
        [JsonProperty("pickedquantity")]
        public double PickedQuantity { get; set; }
        [JsonProperty("lotnumber")]
        public string LotNumber { get; set; }
        [JsonProperty("expirationdate")]
        public DateTime? ExpirationDate { get; set; }
        [JsonProperty("serialized")]
        public bool Serialized { get; set; }
        /// <summary>
        /// The user fields and LineItemQuantity have no JsonProperty mapping.
        /// </summary>
        public string Userfield1 { get; set; }
        public string Userfield2 { get; set; }
        public string Userfield3 { get; set; }
        public string Userfield4 { get; set; }
        public string Userfield5 { get; set; }
        public double LineItemQuantity { get; set; }

        public TransferOrderItemAllocation()
        {
        }
    }
}
