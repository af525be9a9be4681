/*
 * Gives transfer-order receives and purchase-order headers one read-only shape, so both can be
 * shown in one list of things to receive. Each constructor copies the values it needs once, and
 * the properties only read them back.
 */
using Pelviria.Lang;

namespace Pelviria.Classes
{
    public class Receivable
    {
        int id;
        int offlineId;
        bool isTransferOrder;
        string altId;
        string supplierOrWarehouse;
        string materialIcon;

        public int Id
        {
            get
            {
                return id;
            }
        }
        public int OfflineId
        {
            get
            {
                return offlineId;
            }
        }
        public bool IsTransferOrder
        {
            get
            {
                return isTransferOrder;
            }
        }
        public string AltId
        {
            get
            {
                return altId;
            }
        }
        public string SupplierOrWarehouse
        {
            get
            {
                return supplierOrWarehouse;
            }
        }
        public string MaterialIcon
        {
            get
            {
                return materialIcon;
            }
        }

        /// <summary>
        /// Built from a transfer order receive. The display id joins Lexicon's transfer-order
        /// concept with the server id, the offline receive id is kept, and the icon string is set.
        /// </summary>
        public Receivable(Pelviria.Rest.TransferOrderReceive transferOrder)
        {
            id = transferOrder.TransferOrderId;
            isTransferOrder = true;
            altId = $"{Lexicon.GetConcept("TRANSFERORDER", true, true)}# {id}";
            supplierOrWarehouse = transferOrder.OriginWarehouse.WarehouseName;
            offlineId = transferOrder.OfflineTransferOrderReceiveId;
            materialIcon = "\uebb8";
        }

        /// <summary>
        /// Built from a purchase order header. The display id joins Lexicon's PO number label with
        /// the header's alt id, the offline id is always 0 and the icon is empty.
        /// </summary>
        public Receivable(Pelviria.Data.PurchaseOrderHeader purchaseOrderHeader)
        {
            id = purchaseOrderHeader.pohid;
            isTransferOrder = false;
            altId = Lexicon.GetField("PURCHASEORDER", "POFPONUM", true) + " " + purchaseOrderHeader.pohaltid;
            supplierOrWarehouse = purchaseOrderHeader.suppliername;
            offlineId = 0;
            materialIcon = "";
        }
    }
}
