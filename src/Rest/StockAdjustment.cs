/*
 * Describes a stock adjustment for one item, warehouse and client, mapped to camelCase JSON keys,
 * with its inventory lines kept in a list.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Pelviria.Rest
{
	public class StockAdjustment
	{
        [JsonProperty("itemId")]
        public int itemId { get; set; }
        [JsonProperty("itemSku")]
        public string itemSku { get; set; }
        [JsonProperty("warehouseId")]
        public int warehouseId { get; set; }
        [JsonProperty("warehouseName")]
        public string warehouseName { get; set; }
        [JsonProperty("clientId")]
        public int clientId { get; set; }
        [JsonProperty("clientName")]
        public string clientName { get; set; }
        [JsonProperty("note")]
        public string note { get; set; }
        [JsonProperty("inventory")]
        public List<InventoryItemNewRest> inventory { get; set; }
		/// <summary>
		/// This property has no JsonProperty attribute, so Json.NET serializes it under its own
		/// property name.
		/// </summary>
		public int offlinestockadjustmentid { get; set; }

		/// <summary>
		/// The inventory list starts empty instead of null, so lines can be added at once.
		/// </summary>
		public StockAdjustment()
		{
			inventory = new List<InventoryItemNewRest>();
		}
    }
}
