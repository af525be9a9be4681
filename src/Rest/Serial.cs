/*
 * JSON models for serial numbers. A Serial carries summaries of its company, item, warehouse and
 * location, plus ids of the order or transfer it is reserved for. AvailableSerials groups the
 * Serial entries for one item at one location; Order copies lists of these from customer and
 * transfer orders.
 */
using Newtonsoft.Json;

namespace Pelviria.Rest
{
    public class Serial
    {
        [JsonProperty("serialid")]
        public int SerialId { get; set; }
        [JsonProperty("serialno")]
        public string SerialNumber { get; set; }
        [JsonProperty("company")]
        public CompanyMini Company { get; set; }
        [JsonProperty("item")]
        public ItemMasterMini Item { get; set; }
        [JsonProperty("warehouse")]
        public WarehouseMini Warehouse { get; set; }
        [JsonProperty("location")]
        public LocationMini Location { get; set; }
        [JsonProperty("clientid")]
        public int ClientId { get; set; }
        /// <summary>
        /// Reservation ids are plain ints, and nothing here checks whether both are set.
        /// </summary>
        [JsonProperty("reservefororderid")]
        public int ReserveForOrderId { get; set; }
        [JsonProperty("reservefortransferid")]
        public int ReserveForTransferId { get; set; }

        public Serial()
        {
        }
    }

    public class AvailableSerials
    {
        [JsonProperty("imasterid")]
        public int ItemMasterId { get; set; }
        [JsonProperty("locationid")]
        public int LocationId { get; set; }
        /// <summary>
        /// A JSON payload without the serials key leaves this null rather than an empty list.
        /// </summary>
        [JsonProperty("serials")]
        public System.Collections.Generic.List<Serial> Serials { get; set; }

        public AvailableSerials()
        {
        }
    }
}
