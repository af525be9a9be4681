/*
 * JSON shapes for cycle counts from two APIs. The full CycleCount carries its claimer, approval
 * details and location progress. ItemMaster is one row counted in a location, and it notifies
 * bound views only when its displayed count text changes. The new API returns a slimmer
 * CycleCountNewRest, which CCList wraps as its reply.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Newtonsoft.Json;

namespace Pelviria.Rest
{
    /// <summary>
    /// A cycle count with its claimer and progress. LocationListString, ColorIndex, MadeOffline and
    /// OfflineCycleCountId are the device's own and travel under their C# names.
    /// </summary>
    public class CycleCount
    {
        [JsonProperty("cyclecountid")]
        public int CycleCountId { get; set; }
        [JsonProperty("company")]
        public CompanyMini Company { get; set; }
        [JsonProperty("warehouse")]
        public WarehouseMini Warehouse { get; set; }
        [JsonProperty("user")]
        public UserMini User { get; set; }
        [JsonProperty("counter")]
        public UserMini Counter { get; set; }
        [JsonProperty("claimed")]
        public bool Claimed { get; set; }
        [JsonProperty("claimer")]
        public UserMini Claimer { get; set; }
        /// <summary>
        /// DateStarted is non-nullable. A JSON null fails deserialization, and an absent key leaves
        /// DateTime.MinValue. The later dates are nullable and simply stay null.
        /// </summary>
        [JsonProperty("datestarted")]
        public DateTime DateStarted { get; set; }
        [JsonProperty("inprogress")]
        public bool InProgress { get; set; }
        [JsonProperty("completed")]
        public bool Completed { get; set; }
        [JsonProperty("completedby")]
        public UserMini CompletedBy { get; set; }
        [JsonProperty("completeddate")]
        public DateTime? CompletedDate { get; set; }
        [JsonProperty("approved")]
        public bool Approved { get; set; }
        [JsonProperty("approvedby")]
        public UserMini ApprovedBy { get; set; }
        [JsonProperty("approveddate")]
        public DateTime? ApprovedDate { get; set; }
        [JsonProperty("accuracy")]
        public double Accuracy { get; set; }
        [JsonProperty("locationcount")]
        public int LocationCount { get; set; }
        /// <summary>
        /// Read together with LocationCount for progress, for example 3 of 10 locations completed.
        /// </summary>
        [JsonProperty("completedlocationcount")]
        public int CompletedLocationCount { get; set; }
        [JsonProperty("cyclecountlocations")]
        public List<CycleCountLocation> CycleCountLocations { get; set; }
        public string LocationListString { get; set; }
        public int ColorIndex { get; set; }
        public bool MadeOffline { get; set; }
        public int OfflineCycleCountId { get; set; }
    }

    /// <summary>
    /// One item, lot, serial and expiry in a cycle count location. FoundString shows "-" until
    /// the item is counted.
    /// </summary>
    public class ItemMaster : INotifyPropertyChanged
    {
        /// <summary>
        /// Starts as "-" and changes only through FoundString, so an uncounted row shows a dash.
        /// </summary>
        string foundString = "-";

        public event PropertyChangedEventHandler PropertyChanged;

        [JsonProperty("imasterid")]
        public int IMasterId { get; set; }
        [JsonProperty("sku")]
        public string SKU { get; set; }
        [JsonProperty("description")]
        public string Description { get; set; }
        [JsonProperty("uom")]
        public string UOM { get; set; }
        [JsonProperty("lotnumber")]
        public string LotNumber { get; set; }
        [JsonProperty("expirationdate")]
        public DateTime? ExpirationDate { get; set; }
        [JsonProperty("serial")]
        public string Serial { get; set; }
        [JsonProperty("expected")]
        public double Expected { get; set; }
        /// <summary>
        /// Setting Found raises no PropertyChanged. A view showing the count updates only when
        /// FoundString is set as well.
        /// </summary>
        [JsonProperty("found")]
        public int Found { get; set; }
        [JsonProperty("damaged")]
        public int Damaged { get; set; }
        [JsonProperty("anomaly")]
        public int Anomaly { get; set; }
        /// <summary>
        /// Device-side values with no JsonProperty, written under their C# names.
        /// </summary>
        public bool AccountedForInCycleCount { get; set; }
        public int ColorIndex { get; set; }

        public string FoundString
        {
            get { return foundString; }
            set
            {
                foundString = value;
                // Raised on every set, even when the text is unchanged.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(FoundString)));
            }
        }
    }

    /// <summary>
    /// The new API's cycle count: whether it is done and which locations it holds.
    /// </summary>
    public class CycleCountNewRest
    {
        [JsonProperty("completed")]
        public bool Completed { get; set; }
        /// <summary>
        /// Each entry wraps a LocationMini under "location", so a name is read as
        /// Locations[i].Location.Name.
        /// </summary>
        [JsonProperty("locations")]
        public List<LocationMiniNewRest> Locations { get; set; }
    }

    /// <summary>
    /// Top-level reply of the new API. Its only key, "cycleCounts", is camel case.
    /// </summary>
    public class CCList
    {
        [JsonProperty("cycleCounts")]
        public List<CycleCountNewRest> CycleCounts { get; set; }
    }
}
