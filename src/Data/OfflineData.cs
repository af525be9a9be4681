/*
 * Maps three tables of the inventory database that record local work: stock changes by mode and
 * quantity, picked order or transfer lines, and sync entries naming a table, record and
 * one-character operation. InventoryDataAccess creates these tables and includes them in
 * GetChangesCount and PurgeChanges.
 */
using System;
using SQLite;

namespace Pelviria.Data
{
    #region "ItemStockChange"
    [Table("itemstockchanges")]
    public class ItemStockChange
    {
        [PrimaryKey, AutoIncrement]
        public int changeid { get; set; }
        public int imasterid { get; set; }
        public int uomid { get; set; }
        public int warehouseid { get; set; }
        public int locationid { get; set; }
        [MaxLength(50)]
        public string mode { get; set; }
        public int quantity { get; set; }
        public DateTime timescanned { get; set; }
        public int userid { get; set; }
    }
    #endregion

    #region "PickedItem"
    [Table("pickeditem")]
    public class PickedItem
    {
        [PrimaryKey, AutoIncrement]
        public int pickeditemid { get; set; }
        public int customerorderitemid { get; set; }
        public int customerorderid { get; set; }
        public int transferorderitemid { get; set; }
        public int transferorderid { get; set; }
        public double pickedquantity { get; set; }
        public int pickedfromlocationid { get; set; }
        public int imasterid { get; set; }
        public string lotnumber { get; set; }
        /// <summary>
        /// Nullable, so a pick can be stored with no expiry or pick date.
        /// </summary>
        public DateTime? expirydate { get; set; }
        public DateTime? pickeddate { get; set; }
        public int ismissing { get; set; }
        public int isoffline { get; set; }
        public int pickedby { get; set; }
    }
    #endregion

    #region "SyncItem"
    [Table("syncitem")]
    public class SyncItem
    {
        [PrimaryKey, AutoIncrement]
        public int syncitemid { get; set; }

        [MaxLength(20)]
        public string tablename { get; set; }

        public int recordid { get; set; }

        /// <summary>
        /// At most one character is declared.
        /// </summary>
        [MaxLength(1)]
        public string operation { get; set; }

        public int userid { get; set; }
    }
    #endregion
}
