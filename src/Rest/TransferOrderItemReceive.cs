/*
 * Models the receiving of transfer order lines. TransferOrderItemReceive maps a line from JSON.
 * TransferOrderItemReceiveExtra adds offline ids, the quantity received, comma-separated serial
 * text and a target location. TransferOrderReceiveItem turns an Extra into the line id, received
 * quantity and serial array. Quantities here are floats, unlike the double quantities in the other
 * transfer order models.
 */
using System;
using System.ComponentModel;
using Newtonsoft.Json;

namespace Pelviria.Rest
{
    public class TransferOrderItemReceive
    {
        [JsonProperty("id")]
        public int TransferOrderItemId { get; set; }

        [JsonProperty("itemId")]
        public int ItemId { get; set; }

        [JsonProperty("sku")]
        public string Sku { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("quantity")]
        public float Quantity { get; set; }

        [JsonProperty("uom")]
        public string UOM { get; set; }

        [JsonProperty("allocatedQuantity")]
        public float AllocatedQuantity { get; set; }

        [JsonProperty("pickedQuantity")]
        public float PickedQuantity { get; set; }

        [JsonProperty("deliveredQuantity")]
        public float DeliveredQuantity { get; set; }

        /// <summary>
        /// Lower-case offlineTransferOrderItemId has no JSON mapping. It is a separate property
        /// from OfflineTransferOrderItemId on the Extra class.
        /// </summary>
        public int offlineTransferOrderItemId { get; set; }
    }

    public class TransferOrderItemReceiveExtra : TransferOrderItemReceive
    {
        /// <summary>
        /// A null argument leaves every field at its default. Otherwise the nine mapped base fields
        /// are copied, but not offlineTransferOrderItemId, and the added fields start at their
        /// defaults.
        /// </summary>
        public TransferOrderItemReceiveExtra(TransferOrderItemReceive item = null)
        {
            if (item != null)
            {
                TransferOrderItemId = item.TransferOrderItemId;
                ItemId = item.ItemId;
                Sku = item.Sku;
                Description = item.Description;
                Quantity = item.Quantity;
                UOM = item.UOM;
                AllocatedQuantity = item.AllocatedQuantity;
                PickedQuantity = item.PickedQuantity;
                DeliveredQuantity = item.DeliveredQuantity;
            }
        }

        public int OfflineTransferOrderItemId { get; set; }
        public int OfflineTransferOrderId { get; set; }
        public float ReceivedQuantity { get; set; }
        /// <summary>
        /// Serials stored as one comma-separated string, which TransferOrderReceiveItem splits.
        /// </summary>
        public string SerialNumbers { get; set; }
        public int LocationId { get; set; }

    }

    /// <summary>
    /// Sends ReceivedQuantity, not the line's ordered Quantity, and has no JsonProperty mapping, so
    /// its property names are used as written.
    /// </summary>
    public class TransferOrderReceiveItem
    {
        public TransferOrderReceiveItem(TransferOrderItemReceiveExtra item)
        {
            id = item.TransferOrderItemId;
            quantity = item.ReceivedQuantity;
            // Null or empty serial text gives an empty array, never null.
            serialNumbers = new string[0];
            if (!string.IsNullOrEmpty(item.SerialNumbers))
            {
                // Split does no trimming: "A1,B2" gives ["A1","B2"], "A1, B2" gives ["A1"," B2"],
                // and a trailing comma adds an empty entry.
                serialNumbers = item.SerialNumbers.Split(',');
            }
        }

        public int id { get; set; }
        public float quantity { get; set; }
        public string[] serialNumbers { get; set; }
    }
}
