/*
 * Holds string constants that name business concepts, each an upper-case word with no spaces or
 * separators. Being const, their values are copied into every caller at compile time, so changing
 * one means rebuilding the code that uses it.
 */
namespace Pelviria.Lang
{
    public static class Concepts
    {
        public const string PurchasingConcept = "PURCHASING";
        public const string ReceivingConcept = "RECEIVING";
        public const string InventoryConcept = "INVENTORY";
        public const string DeliveryConcept = "DELIVERY";
        public const string ReceiptsConcept = "RECEIPTS";
        public const string OrdersConcept = "ORDERS";
        public const string AddressConcept = "ADDRESS";
        /// <summary>
        /// The value is plural even though the constant name is singular.
        /// </summary>
        public const string WorkOrderConcept = "WORKORDERS";
        public const string CustomersConcept = "CUSTOMERS";
        public const string PurchaseOrderConcept = "PURCHASEORDER";
        public const string CustomerOrderConcept = "CUSTOMERORDER";
        public const string TransferOrderConcept = "TRANSFERORDER";
        public const string ClientConcept = "CLIENT";
        public const string CycleCountConcept = "CYCLECOUNT";
        /// <summary>
        /// The value is ITEMMASTER, which does not match the constant's name.
        /// </summary>
        public const string ItemsConcept = "ITEMMASTER";
        public const string SuppliersConcept = "SUPPLIER";
        public const string WarehouseConcept = "WAREHOUSE";
        public const string WarehouseTransferConcept = "WAREHOUSETRANSFER";
        public const string LocationConcept = "LOCATION";
        public const string ShipmentConcept = "SHIPMENT";
        public const string ReorderItemsConcept = "REORDERITEMS";
    }
}
