/*
 * JSON model of one transfer order line: summaries of its order, company and item, plus quantity
 * and unit. TransferOrderItemAllocation extends it with allocation details.
 */
using Newtonsoft.Json;

namespace Pelviria.Rest
{
    public class TransferOrderItem
    {
        [JsonProperty("transferorderitemid")]
        public int TransferOrderItemId { get; set; }
        [JsonProperty("transferorder")]
        public TransferOrderMini TransferOrder { get; set; }
        [JsonProperty("company")]
        public CompanyMini Company { get; set; }
        [JsonProperty("itemmaster")]
        public ItemMasterMini ItemMaster { get; set; }
        [JsonProperty("quantity")]
        public double Quantity { get; set; }
        [JsonProperty("uom")]
        public string UOM { get; set; }
        /// <summary>
        /// ColorIndex has no JsonProperty mapping.
        /// </summary>
        public int ColorIndex { get; set; }

        public TransferOrderItem()
        {
        }
    }
}
