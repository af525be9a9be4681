using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Pelviria.Rest
{
    /// <summary>
    /// A transfer order as the pick lists send it. PickClaimer and OriginWarehouse are always
    /// sent.
    /// </summary>
    public class TransferOrder
    {
        [JsonProperty("transferorderid")]
        public int TransferOrderId { get; set; }
        [JsonProperty("prepareddate")]
        public DateTime? PreparedDate { get; set; }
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
        [JsonProperty("originwarehouse")]
        public WarehouseMini OriginWarehouse { get; set; }
        [JsonProperty("completed")]
        public bool Completed { get; set; }
        [JsonProperty("items")]
        public List<TransferOrderItemAllocation> Items { get; set; }
        [JsonProperty("availableserials")]
        public List<AvailableSerials> AvailableSerials { get; set; }
    }

    /// <summary>
    /// The new API's answer to a created, edited or cancelled transfer order. An id of 0 means the
    /// body was an error.
    /// </summary>
    public class TransferOrderResponse
    {
        [JsonProperty("id")]
        public int TransferOrderId { get; set; }
    }
}
