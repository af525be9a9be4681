/*
 * Models for cycle counting, mapped to JSON keys by Newtonsoft attributes: a location being
 * counted with its items, and the expected, found and damaged quantities for one item.
 * CycleCountItemCount can also be built by copying a stored Data.CycleCountLocationCount row.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Pelviria.Rest
{
    public class CycleCountLocation
    {
        [JsonProperty("cyclecountlocationid")]
        public int CycleCountLocationId { get; set; }
        [JsonProperty("cyclecountid")]
        public int CycleCountId { get; set; }
        [JsonProperty("completed")]
        public bool Completed { get; set; }
        [JsonProperty("location")]
        public LocationMini Location { get; set; }
        [JsonProperty("items")]
        public List<ItemMaster> Items { get; set; }
        /// <summary>
        /// OfflineCycleCountId, OfflineCycleCountLocationId and ColorIndex carry no JsonProperty
        /// mapping.
        /// </summary>
        public int OfflineCycleCountId { get; set; }
        public int OfflineCycleCountLocationId { get; set; }
        public int ColorIndex { get; set; }
    }

    public class CycleCountItemCount
    {
        [JsonProperty("imasterid")]
        public int IMasterId { get; set; }
        [JsonProperty("lotnumber")]
        public string LotNumber { get; set; }
        [JsonProperty("expirationdate")]
        public DateTime? ExpirationDate { get; set; }
        [JsonProperty("serial")]
        public string Serial { get; set; }
        [JsonProperty("expected")]
        public double Expected { get; set; }
        [JsonProperty("found")]
        public double Found { get; set; }
        [JsonProperty("damaged")]
        public double Damaged { get; set; }

        public CycleCountItemCount()
        {
        }

        /// <summary>
        /// Copies each field of the stored row one to one, so count must not be null; a null row
        /// throws NullReferenceException on the first read.
        /// </summary>
        public CycleCountItemCount(Pelviria.Data.CycleCountLocationCount count)
        {
            IMasterId = count.imasterid;
            LotNumber = count.lotnumber;
            ExpirationDate = count.expirationdate;
            Serial = count.serial;
            Expected = count.expected;
            Found = count.found;
            Damaged = count.damaged;
        }
    }
}
