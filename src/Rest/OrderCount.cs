/*
 * Holds an order's item counts at each stage, from ordered through drop-shipped and non-material,
 * read from JSON keys. The counts are doubles, so fractional quantities come through unchanged.
 */
using Newtonsoft.Json;

namespace Pelviria.Rest
{
    public class OrderCount
    {
        [JsonProperty("orderedcount")]
        public double OrderedCount { get; set; }
        [JsonProperty("allocatedcount")]
        public double AllocatedCount { get; set; }
        [JsonProperty("pickedcount")]
        public double PickedCount { get; set; }
        [JsonProperty("shippedcount")]
        public double ShippedCount { get; set; }
        [JsonProperty("dropshipcount")]
        public double DropShipCount { get; set; }
        [JsonProperty("nonmaterialcount")]
        public double NonMaterialCount { get; set; }

        public OrderCount()
        {
        }
    }
}
