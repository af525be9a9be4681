/*
 * Loads purchase orders from the inventory database and records what is received against them,
 * along with receipts and received items not tied to a purchase order. GetPurchaseOrder builds a
 * PurchaseOrder by copying the header row into it, attaching its lines and filling each line's
 * user fields from the matching item master. SaveReceivedItem writes one receiveditem row per
 * delivery, with dates as text in yyyy-MM-dd HH:mm:ss form, and
 * GetUnSavedDeliveredForPurchaseOrderItem sums those rows for a line. GetReceivableCounts adds the
 * purchase order and transfer order counts for the logged-in user's warehouse.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Pelviria.Rest;

namespace Pelviria.Data
{
    /// <summary>
    /// A purchase order header plus its lines, built by GetPurchaseOrder.
    /// </summary>
    public class PurchaseOrder : PurchaseOrderHeader
    {
        public List<PurchaseOrderLine> Items { get; set; }

        /// <summary>
        /// Copies header fields one by one because Get returns a PurchaseOrderHeader rather than a
        /// PurchaseOrder. Any header property not assigned here stays at its default in the result.
        /// </summary>
        public void MapHeaderFields(PurchaseOrderHeader purchaseOrderHeader)
        {
            this.pohid = purchaseOrderHeader.pohid;
            this.pohaltid = purchaseOrderHeader.pohaltid;
            this.whid = purchaseOrderHeader.whid;
            this.pohrequiredby = purchaseOrderHeader.pohrequiredby;
            this.pohshipmethod = purchaseOrderHeader.pohshipmethod;
            this.pohterms = purchaseOrderHeader.pohterms;
            this.pohpreparedby = purchaseOrderHeader.pohpreparedby;
            this.pohprepareddate = purchaseOrderHeader.pohprepareddate;
            this.pohsupplierid = purchaseOrderHeader.pohsupplierid;
            this.clientid = purchaseOrderHeader.clientid;
            this.pohcreateddate = purchaseOrderHeader.pohcreateddate;
            this.purchasedforclient = purchaseOrderHeader.purchasedforclient;
            this.notes = purchaseOrderHeader.notes;
            this.suppliername = purchaseOrderHeader.suppliername;
            this.colorIndex = purchaseOrderHeader.colorIndex;
        }
    }

    public class PurchaseOrderDataAccess : InventoryDataAccess
    {
        public static List<PurchaseOrderHeader> GetPurchaseOrderHeaders()
        {
            lock (locker)
            {
                return InventoryConn.Query<PurchaseOrderHeader>("select * from poheader");
            }
        }

        public static List<PurchaseOrderHeader> GetPurchaseOrderHeadersForWarehouse(int whid)
        {
            lock (locker)
            {
                return InventoryConn.Query<PurchaseOrderHeader>("select * from poheader where whid = ?", whid);
            }
        }

        /// <summary>
        /// Get looks up the header by primary key, and sqlite-net's Get throws when no row has that
        /// key. Every item master is loaded once and matched to each line by polimasterid. Lines
        /// with no matching item master keep the user fields they were read with.
        /// </summary>
        public static PurchaseOrder GetPurchaseOrder(int pohid)
        {
            lock (locker)
            {
                var purchaseOrder = new PurchaseOrder();
                var purchaseOrderHeader = InventoryConn.Get<PurchaseOrderHeader>(pohid);
                purchaseOrder.MapHeaderFields(purchaseOrderHeader);
                var purchaseOrderLines = InventoryConn.Query<PurchaseOrderLine>("select * from poline where pohid = ?", pohid);

                var itemMasters = ItemMasterDataAccess.GetItemMasters();

                foreach (var item in purchaseOrderLines)
                {
                    var itemMaster = itemMasters.Find(x => x.imasterid == item.polimasterid);

                    if (itemMaster != null)
                    {
                        item.userfield1 = itemMaster.userfield1;
                        item.userfield2 = itemMaster.userfield2;
                        item.userfield3 = itemMaster.userfield3;
                        item.userfield4 = itemMaster.userfield4;
                        item.userfield5 = itemMaster.userfield5;
                    }
                }

                purchaseOrder.Items = purchaseOrderLines;
                return purchaseOrder;
            }
        }

        /// <summary>
        /// An aggregate without GROUP BY always yields exactly one row, so [0] exists even when the
        /// line has no received rows. For example, received rows of 2 and 3.5 for the line give
        /// 5.5.
        /// </summary>
        public static double GetUnSavedDeliveredForPurchaseOrderItem(int polid)
        {
            lock (locker)
            {
                var receivedItems = InventoryConn.Query<ReceivedItem>("select sum(deliveredquantity) as deliveredquantity from receiveditem where polid = ?", polid);

                return receivedItems[0].deliveredquantity;
            }
        }

        /// <summary>
        /// Records a delivery without an expiry date: expirydate is written as the text form of
        /// DateTime.MinValue in the same layout used for the other dates. The delivered unit of
        /// measure is copied from the line's poluom.
        /// </summary>
        public static int SaveReceivedItem(PurchaseOrderLine item, double deliveredQuantity, decimal unitCost, int locationId, string lotNumber = "")
        {
            lock (locker)
            {
                var receivedItem = new ReceivedItem();
                receivedItem.polid = item.polid;
                receivedItem.pohid = item.pohid;
                receivedItem.invlocationid = locationId;
                receivedItem.delivereduom = item.poluom;
                receivedItem.deliveredquantity = deliveredQuantity;
                receivedItem.purchasedprice = unitCost;
                // The delivery time is UTC, formatted with a 24-hour clock.
                receivedItem.datedelivered = String.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.UtcNow);
                receivedItem.lotnumber = lotNumber;
                receivedItem.expirydate = "0001-01-01 00:00:00";

                return InventoryConn.Insert(receivedItem);
            }
        }

        /// <summary>
        /// Same as the overload above, but writes expiryDate as given, formatted as text with no
        /// conversion to UTC.
        /// </summary>
        public static int SaveReceivedItem(PurchaseOrderLine item, double deliveredQuantity, decimal unitCost, int locationId, DateTime expiryDate, string lotNumber)
        {
            lock (locker)
            {
                var receivedItem = new ReceivedItem();
                receivedItem.polid = item.polid;
                receivedItem.pohid = item.pohid;
                receivedItem.invlocationid = locationId;
                receivedItem.delivereduom = item.poluom;
                receivedItem.deliveredquantity = deliveredQuantity;
                receivedItem.purchasedprice = unitCost;
                receivedItem.datedelivered = String.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.UtcNow);
                receivedItem.expirydate = String.Format("{0:yyyy-MM-dd HH:mm:ss}", expiryDate);
                receivedItem.lotnumber = lotNumber;

                return InventoryConn.Insert(receivedItem);
            }
        }

        /// <summary>
        /// Inserts the given row as is. In sqlite-net, Insert returns the number of rows added and,
        /// when the type has an AutoIncrement key, writes the new key back into the object passed
        /// in.
        /// </summary>
        public static int SaveReceivedNoPoItem(ReceivedNoPoItem receivedItem)
        {
            lock (locker)
            {
                return InventoryConn.Insert(receivedItem);
            }
        }

        public static int SaveReceivedReceiptNoPo(Receipt receipt)
        {
            lock (locker)
            {
                return InventoryConn.Insert(receipt);
            }
        }

        /// <summary>
        /// A failed lookup counts as zero rows, so the result is always a number; for example, 3
        /// purchase orders and 2 transfer receives give "5". App.LoggedInUser and App.Settings are
        /// read inside the try blocks, so a missing user also gives zero for that part.
        /// </summary>
        public static string GetReceivableCounts()
        {
            var pos = new List<PurchaseOrderHeader>();
            try
            {
                pos = GetPurchaseOrderHeadersForWarehouse(App.LoggedInUser.whid);
            }
            catch (Exception e)
            {
                pos = new List<PurchaseOrderHeader>();
            }

            var tos = new List<TransferOrderReceive>();
            try
            {
                tos = TransferOrderReceiveDataAccess.GetTransferOrderReceives(App.Settings.lastcompanyid, App.LoggedInUser.whid);
            }
            catch (Exception e)
            {
                tos = new List<TransferOrderReceive>();
            }

            return (pos.Count + tos.Count).ToString();
        }

        /// <summary>
        /// Left joins serials on polid only, so each received row repeats once per serial recorded
        /// for its line. Rows with no serial get an empty serialno and location 0. Any exception
        /// yields null instead of an empty list.
        /// </summary>
        public static List<ReceivedItemForRest> GetReceivedItems()
        {
            lock (locker)
            {
                try
                {
                    return InventoryConn.Query<ReceivedItemForRest>("select ri.*, ifnull(rs.serialno, '') as serialno, ifnull(rs.invlocationid, 0) as serialinvlocationid from receiveditem ri left join receivedserial rs on  ri.polid = rs.polid");
                }
                catch (Exception e)
                {
                    return null;
                }
            }
        }

        public static List<Receipt> GetReceipts()
        {
            lock (locker)
            {
                return InventoryConn.Query<Receipt>("select * from receipt");
            }
        }

        /// <summary>
        /// Reads the receiveditem and receivedserial tables filtered by receiptId. Unlike
        /// GetReceivedItems, missing serial values are not replaced, so serialno can come back
        /// null.
        /// </summary>
        public static List<ReceivedNoPoItemForRest> GetReceivedNoPoItemsForReceipt(int receiptId)
        {
            lock (locker)
            {
                return InventoryConn.Query<ReceivedNoPoItemForRest>("select rnpi.*, rnps.serialno, rnps.invlocationid as serialinvlocationid from receiveditem rnpi left join receivedserial rnps on rnpi.polid = rnps.polid where rnpi.receiptid = ?", receiptId);
            }
        }
    }
}
