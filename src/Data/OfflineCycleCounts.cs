/*
 * SQLite row classes that keep cycle count and stock adjustment work on the device. Each class
 * maps to the table named in its Table attribute and has an auto-increment integer key. Rows point
 * to each other by plain id fields: counted items and removed locations carry both server ids and
 * the local keys of OfflineCycleCount and OfflineCycleCountLocation, and an adjustment's lines
 * carry the adjustment's local key. The classes hold no behaviour, so keeping these ids consistent
 * and scoped by company is left to the code that reads and writes them.
 */
using System;
using SQLite;

namespace Pelviria.Data
{
    /// <summary>
    /// One counted item of a finalised cycle count location, kept until the count reaches the
    /// server.
    /// </summary>
    [Table("cyclecountlocationcomplete")]
    public class CycleCountLocationCount
    {
        /// <summary>
        /// SQLite assigns this key on insert, so a new row leaves it at 0 and sqlite-net writes the
        /// assigned value back after Insert.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int cyclecountlocationcompleteid { get; set; }
        public int userid { get; set; }
        public int companyid { get; set; }
        public int cyclecountid { get; set; }
        public int cyclecountlocationid { get; set; }
        /// <summary>
        /// The local keys of the parent OfflineCycleCount and OfflineCycleCountLocation rows sit
        /// beside the server ids above, so a counted item can be matched to either.
        /// </summary>
        public int offlinecyclecountid { get; set; }
        public int offlinecyclecountlocationid { get; set; }
        public int locationid { get; set; }
        public int imasterid { get; set; }
        public string lotnumber { get; set; }
        /// <summary>
        /// Nullable, so an item with no expiration date is stored as NULL rather than as a default
        /// date.
        /// </summary>
        public DateTime? expirationdate { get; set; }
        public string serial { get; set; }
        /// <summary>
        /// Quantities are doubles here, so fractional counts survive, unlike the int Found and
        /// Damaged of OfflineCycleCountItemCount.
        /// </summary>
        public double expected { get; set; }
        public double found { get; set; }
        public double damaged { get; set; }
    }

    /// <summary>
    /// A claimed or offline-made cycle count, with each user reference flattened to an id and a
    /// name.
    /// </summary>
    [Table("offlinecyclecount")]
    public class OfflineCycleCount
    {
        [PrimaryKey, AutoIncrement]
        public int offlinecyclecountid { get; set; }
        public int CycleCountId { get; set; }
        public int CompanyId { get; set; }
        public int WarehouseId { get; set; }
        public string WarehouseName { get; set; }
        public int UserId { get; set; }
        public string UserName { get; set; }
        public int CounterUserId { get; set; }
        public string CounterUserName { get; set; }
        public bool Claimed { get; set; }
        public int ClaimerUserId { get; set; }
        public string ClaimerUserName { get; set; }
        /// <summary>
        /// DateStarted always holds a value, while CompletedDate and ApprovedDate below are
        /// nullable and can be stored as NULL.
        /// </summary>
        public DateTime DateStarted { get; set; }
        public bool InProgress { get; set; }
        public bool Completed { get; set; }
        public int CompletedByUserId { get; set; }
        public string CompletedByUserName { get; set; }
        public DateTime? CompletedDate { get; set; }
        public bool Approved { get; set; }
        public int ApprovedByUserId { get; set; }
        public string ApprovedByUserName { get; set; }
        public DateTime? ApprovedDate { get; set; }
        public double Accuracy { get; set; }
        /// <summary>
        /// Both counts are stored as plain numbers, and nothing in this class derives them from the
        /// OfflineCycleCountLocation rows.
        /// </summary>
        public int LocationCount { get; set; }
        public int CompletedLocationCount { get; set; }
        public int ColorIndex { get; set; }
        public bool MadeOffline { get; set; }
        public string NotifyEmail { get; set; }
    }

    /// <summary>
    /// A location of a stored cycle count; ItemMasterIds lists its item ids separated by commas.
    /// </summary>
    [Table("offlinecyclecountlocation")]
    public class OfflineCycleCountLocation
    {
        [PrimaryKey, AutoIncrement]
        public int offlinecyclecountlocationid { get; set; }
        public int CycleCountLocationId { get; set; }
        public int CycleCountId { get; set; }
        public int OfflineCycleCountId { get; set; }
        public bool Completed { get; set; }
        public int LocationId { get; set; }
        public string LocationName { get; set; }
        /// <summary>
        /// For example "4,17,23" names three items, and splitting the text back into ids is left to
        /// the code that reads it.
        /// </summary>
        public string ItemMasterIds { get; set; }
        public int ColorIndex { get; set; }
        public int CompanyId { get; set; }
    }

    /// <summary>
    /// An item expected in a stored cycle count location.
    /// </summary>
    [Table("offlineitemmaster")]
    public class OfflineItemMaster
    {
        [PrimaryKey, AutoIncrement]
        public int offlineitemmasterid { get; set; }
        public int IMasterId { get; set; }
        public int CycleCountId { get; set; }
        public int CycleCountLocationId { get; set; }
        public int OfflineCycleCountId { get; set; }
        /// <summary>
        /// The local keys of the parent count and location, alongside the server ids CycleCountId
        /// and CycleCountLocationId.
        /// </summary>
        public int OfflineCycleCountLocationId { get; set; }
        public string SKU { get; set; }
        public string Description { get; set; }
        public string UOM { get; set; }
        public string LotNumber { get; set; }
        public DateTime? ExpirationDate { get; set; }
        public string Serial { get; set; }
        public double Expected { get; set; }
        public int CompanyId { get; set; }
    }

    /// <summary>
    /// A stock adjustment made offline; its inventory lines are OfflineCycleCountItemCount rows.
    /// </summary>
    [Table("offlinestockadjustment")]
    public class OfflineStockAdjustment
    {
        [PrimaryKey, AutoIncrement]
        public int offlinestockadjustmentid { get; set; }
        public int IMasterId { get; set; }
        public string IMasterSku { get; set; }
        public int WarehouseId { get; set; }
        public string WarehouseName { get; set; }
        public int ClientId { get; set; }
        public string ClientName { get; set; }
        public string Note { get; set; }
        public int CompanyId { get; set; }
        public int OfflineInvItemId { get; set; }
    }

    /// <summary>
    /// One inventory line of an offline stock adjustment.
    /// </summary>
    [Table("offlinecyclecountitemcount")]
    public class OfflineCycleCountItemCount
    {
        [PrimaryKey, AutoIncrement]
        public int offlinecyclecountitemcountid { get; set; }
        /// <summary>
        /// Holds the offlinestockadjustmentid of the owning OfflineStockAdjustment row, which links
        /// the line to its adjustment.
        /// </summary>
        public int OfflineStockAdjustementId { get; set; }
        public int LocationId { get; set; }
        public string LocationName { get; set; }
        public string LotNumber { get; set; }
        /// <summary>
        /// Unlike the nullable expiration dates in the other classes, this is a plain DateTime, so
        /// every line stores some date.
        /// </summary>
        public DateTime ExpirationDate { get; set; }
        public string Serial { get; set; }
        /// <summary>
        /// Whole numbers only, so a fractional count cannot be kept on an adjustment line.
        /// </summary>
        public int Found { get; set; }
        public int Damaged { get; set; }
        public int CompanyId { get; set; }
    }

    /// <summary>
    /// A cycle count location the user removed, kept until the removal reaches the server.
    /// </summary>
    [Table("offlineremovedcyclecountlocation")]
    public class OfflineRemovedCycleCountLocation
    {
        [PrimaryKey, AutoIncrement]
        public int offlineremovedcyclecountlocationid { get; set; }
        /// <summary>
        /// Both the server ids and the local keys of the removed location are kept, so the removal
        /// can be matched whether or not the count came from the server.
        /// </summary>
        public int cycleCountId { get; set; }
        public int cycleCountLocationId { get; set; }
        public int offlineCycleCountId { get; set; }
        public int offlineCycleCountLocationId { get; set; }
        public int companyId { get; set; }
    }
}
