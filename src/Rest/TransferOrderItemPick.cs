/*
 * Pick record for one transfer order line, sent under lower-case JSON keys. It is built either
 * from an allocation, starting at quantity 0, or from a stored Data.TransferOrderPick row, keeping
 * that row's quantity.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Pelviria.Rest
{
    public class TransferOrderItemPick
    {
        /// <summary>
        /// item and item.Location must be non-null. Quantity starts at 0 because nothing has been
        /// picked yet.
        /// </summary>
        public TransferOrderItemPick(TransferOrderItemAllocation item)
        {
            TransferOrderItemId = item.TransferOrderItemId;
            LocationId = item.Location.Id;
            LotNumber = item.LotNumber;
            ExpirationDate = item.ExpirationDate;
            // Each constructor creates its own empty list, so serials are added after
            // construction. Serials are not restored from a stored row.
            Serials = new List<string>();
            Quantity = 0;
        }

        public TransferOrderItemPick(Data.TransferOrderPick item)
        {
            TransferOrderItemId = item.transferorderitemid;
            LocationId = item.locationid;
            LotNumber = item.lotnumber;
            ExpirationDate = item.expirationdate;
            Serials = new List<string>();
            // Copies the stored row's quantity, so a pick rebuilt from storage keeps its progress.
            Quantity = item.quantity;
        }

        [JsonProperty("transferorderitemid")]
        public int TransferOrderItemId { get; set; }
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
