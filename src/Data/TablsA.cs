/*
 * Declares the SQLite-net row types that hold orders, order items and serial numbers offline: one
 * header table for both customer and transfer orders, an item table for each order kind, and a
 * serial table. Each row has its own auto-increment local key alongside the order, item and serial
 * ids it stores. CreateTables probes each table with key 1 and creates it when the probe throws.
 * It also adds newer columns to older offlineorder tables.
 */
using System;
using SQLite;

namespace Pelviria.Data
{
    [Table("offlineorder")]
    public class OfflineOrder
    {
        public OfflineOrder()
        {

        }

        [PrimaryKey, AutoIncrement]
        public int offlineorderid { get; set; }

        /// <summary>
        /// One table holds both order kinds, so every row carries both a CustomerOrderId and a
        /// TransferOrderId.
        /// </summary>
        public int CustomerOrderId { get; set; }
        public int TransferOrderId { get; set; }
        public string OrderNumber { get; set; }
        public string CustomerFullName { get; set; }
        public DateTime? OrderedDate { get; set; }
        public int PickClaimerId { get; set; }
        public int ColorIndex { get; set; }
        /// <summary>
        /// Older databases receive this column as a nullable BOOL with no default, so rows stored
        /// before it existed hold NULL there.
        /// </summary>
        public bool PartiallyAllocated { get; set; }
        /// <summary>
        /// PickedCount, DropShipCount, OrderedCount, WhId and CompanyId are added to older
        /// offlineorder tables as INT default 0.
        /// </summary>
        public int PickedCount { get; set; }
        public int DropShipCount { get; set; }
        public int OrderedCount { get; set; }
        public int WhId { get; set; }
        public int CompanyId { get; set; }
    }

    [Table("offlinecustomerorderitem")]
    public class OfflineCustomerOrderItem
    {
        public OfflineCustomerOrderItem()
        {
        }

        [PrimaryKey, AutoIncrement]
        public int offlinecustomerorderitemid { get; set; }

        public int CustomerOrderItemId { get; set; }
        public int CustomerOrderId { get; set; }
        public int CompanyId { get; set; }
        public int IMasterId { get; set; }
        public string SKU { get; set; }
        public string UPC { get; set; }
        public string Description { get; set; }
        public double OrderQuantity { get; set; }
        public string OrderUOM { get; set; }
        public double Quantity { get; set; }
        public double CustomerPrice { get; set; }
        public double DiscountPercentage { get; set; }
        public bool PartOfKit { get; set; }
        public int ColorIndex { get; set; }
        public int WarehouseId { get; set; }
        public string WarehouseName { get; set; }
        public int LocationId { get; set; }
        public string LocationName { get; set; }
        /// <summary>
        /// The allocated, picked and shipped quantities are doubles, like the order quantities, so
        /// fractional amounts are stored as they are.
        /// </summary>
        public double AllocatedQuantity { get; set; }
        public double PickedQuantity { get; set; }
        public double ShippedQuantity { get; set; }
        public string LotNumber { get; set; }
        public DateTime? ExpirationDate { get; set; }
        public bool Serialized { get; set; }
    }

    [Table("offlinetransferorderitem")]
    public class OfflineTransferOrderItem
    {
        public OfflineTransferOrderItem()
        {
        }

        /// <summary>
        /// This key has the same name as the OfflineOrder key, but it numbers item rows in
        /// offlinetransferorderitem.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int offlineorderid { get; set; }

        public int TransferOrderItemId { get; set; }
        public int TransferOrderId { get; set; }
        public int CompanyId { get; set; }
        public int IMasterId { get; set; }
        public string SKU { get; set; }
        public string UPC { get; set; }
        public string Description { get; set; }
        public double Quantity { get; set; }
        public string UOM { get; set; }
        public int ColorIndex { get; set; }
        public int WarehouseId { get; set; }
        public string WarehouseName { get; set; }
        public int LocationId { get; set; }
        public string LocationName { get; set; }
        public double AllocatedQuantity { get; set; }
        public double PickedQuantity { get; set; }
        public string LotNumber { get; set; }
        public DateTime? ExpirationDate { get; set; }
        public bool Serialized { get; set; }
    }

    [Table("offlineserial")]
    public class OfflineSerial
    {
        public OfflineSerial()
        {
        }

        [PrimaryKey, AutoIncrement]
        public int offlineserialid { get; set; }

        /// <summary>
        /// SerialId is stored separately from offlineserialid, the local auto-increment key.
        /// </summary>
        public int SerialId { get; set; }
        public string SerialNumber { get; set; }
        public int CompanyId { get; set; }
        public int IMasterId { get; set; }
        public string SKU { get; set; }
        public string UPC { get; set; }
        public string Description { get; set; }
        public int WarehouseId { get; set; }
        public string WarehouseName { get; set; }
        public int LocationId { get; set; }
        public string LocationName { get; set; }
        public int ClientId { get; set; }
        /// <summary>
        /// The two reservation ids and the two availability ids are plain integer columns with no
        /// relation declared in this mapping.
        /// </summary>
        public int ReserveForOrderId { get; set; }
        public int ReserveForTransferId { get; set; }
        public int AvailableForCustomerOrderId { get; set; }
        public int AvailableForTransferOrderId { get; set; }
    }
}
