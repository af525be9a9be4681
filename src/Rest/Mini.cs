/*
 * Small reference types nested in order and count replies. The older API keys ids by entity name,
 * such as userid and warehouseid. The newer types map their camel case keys onto the same C#
 * property names, so code can read either API the same way. RestCount covers replies that carry
 * only a number.
 */
using Newtonsoft.Json;

namespace Pelviria.Rest
{
    /// <summary>
    /// Short references to a user, company, warehouse, location, item or order, as the server nests
    /// them inside its replies.
    /// </summary>
    public class UserMini
    {
        [JsonProperty("userid")]
        public int UserId { get; set; }
        [JsonProperty("username")]
        public string UserName { get; set; }
    }

    public class CompanyMini
    {
        [JsonProperty("companyid")]
        public int CompanyId { get; set; }
    }

    public class WarehouseMini
    {
        [JsonProperty("warehouseid")]
        public int WarehouseId { get; set; }
        [JsonProperty("warehousename")]
        public string WarehouseName { get; set; }
    }

    public class LocationMini
    {
        /// <summary>
        /// Unlike its siblings, LocationMini uses the plain keys "id" and "name". The new API's
        /// LocationMiniNewRest nests it unchanged.
        /// </summary>
        [JsonProperty("id")]
        public int Id { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
    }

    public class ItemMasterMini
    {
        [JsonProperty("imasterid")]
        public int IMasterId { get; set; }
        [JsonProperty("sku")]
        public string SKU { get; set; }
        [JsonProperty("upc")]
        public string UPC { get; set; }
        [JsonProperty("description")]
        public string Description { get; set; }
    }

    public class TransferOrderMini
    {
        [JsonProperty("transferorderid")]
        public int TransferOrderId { get; set; }
    }

    public class CustomerOrderMini
    {
        [JsonProperty("customerorderid")]
        public int CustomerOrderId { get; set; }
    }

    public class CustomerMini
    {
        [JsonProperty("fullname")]
        public string FullName { get; set; }
    }

    /// <summary>
    /// The new API's references: camel case names, with "id" for the key.
    /// </summary>
    public class UserMiniNewRest
    {
        /// <summary>
        /// The new user reference keeps an entity-named key, "userId", rather than "id".
        /// </summary>
        [JsonProperty("userId")]
        public int UserId { get; set; }
        [JsonProperty("userName")]
        public string UserName { get; set; }
    }

    public class WarehouseMiniNewRest
    {
        /// <summary>
        /// "id" and "name" land in WarehouseId and WarehouseName, the same C# names that
        /// WarehouseMini uses.
        /// </summary>
        [JsonProperty("id")]
        public int WarehouseId { get; set; }
        [JsonProperty("name")]
        public string WarehouseName { get; set; }
    }

    public class LocationMiniNewRest
    {
        [JsonProperty("location")]
        public LocationMini Location { get; set; }
    }

    public class RestCount
    {
        /// <summary>
        /// A reply holding only a number under "count".
        /// </summary>
        [JsonProperty("count")]
        public int Count { get; set; }
    }
}
