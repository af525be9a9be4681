/*
 * Records warehouse picks against customer orders and transfer orders in the inventory database,
 * and reads customer order rows. Each pick becomes one PickedItem row stamped with the logged-in
 * user's id and the UTC time. Every serial number listed on a pick is then marked as reserved on
 * its existing serials row. All work runs inside lock (locker) from the base class, so one call's
 * loops do not interleave with other calls that lock the same object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Pelviria.Rest;

namespace Pelviria.Data
{
    public class CustomerOrderDataAccess : InventoryDataAccess
    {
        public static List<CustomerOrder> GetCustomerOrders()
        {
            lock (locker)
            {
                return InventoryConn.Query<CustomerOrder>("select * from customerorder");
            }
        }

        /// <summary>
        /// Inserts one PickedItem per entry in items, all tied to customerOrderId. No transaction
        /// wraps the loop, so if a later insert or lookup throws, the rows already written remain.
        /// </summary>
        public static void SaveCustomerOrderPickFromRest(int customerOrderId, List<CustomerOrderItemPick> items)
        {
            lock (locker)
            {
                foreach (var item in items)
                {
                    var pickedItem = new PickedItem();
                    // App.LoggedInUser must be set before this runs, since its userid is read for
                    // every pick.
                    pickedItem.pickedby = App.LoggedInUser.userid;
                    pickedItem.customerorderid = customerOrderId;
                    pickedItem.customerorderitemid = item.CustomerOrderItemId;
                    pickedItem.pickedfromlocationid = item.LocationId;
                    pickedItem.lotnumber = item.LotNumber;
                    pickedItem.expirydate = item.ExpirationDate;
                    pickedItem.pickedquantity = item.Quantity;
                    pickedItem.pickeddate = DateTime.UtcNow;

                    InventoryConn.Insert(pickedItem);

                    // Serials must not be null; an empty list skips the reservation step.
                    if (item.Serials.Count > 0)
                    {
                        foreach (var serialno in item.Serials)
                        {
                            // First throws InvalidOperationException when no serials row has this
                            // number.
                            var serial = InventoryConn.Query<Serial>("select * from serials where serialno = ?", serialno).First();
                            // The reservation stores the order item id, not the order id.
                            serial.reservefororderid = item.CustomerOrderItemId;

                            InventoryConn.Update(serial);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same flow as the customer order version, but it fills the transfer order columns and
        /// sets reservefortransferid instead.
        /// </summary>
        public static void SaveTransferOrderPickFromRest(int transferOrderId, List<TransferOrderItemPick> items)
        {
            lock (locker)
            {
                foreach (var item in items)
                {
                    var pickedItem = new PickedItem();
                    pickedItem.pickedby = App.LoggedInUser.userid;
                    pickedItem.transferorderid = transferOrderId;
                    pickedItem.transferorderitemid = item.TransferOrderItemId;
                    pickedItem.pickedfromlocationid = item.LocationId;
                    pickedItem.lotnumber = item.LotNumber;
                    pickedItem.expirydate = item.ExpirationDate;
                    pickedItem.pickedquantity = item.Quantity;
                    pickedItem.pickeddate = DateTime.UtcNow;

                    InventoryConn.Insert(pickedItem);

                    if (item.Serials.Count > 0)
                    {
                        foreach (var serialno in item.Serials)
                        {
                            var serial = InventoryConn.Query<Serial>("select * from serials where serialno = ?", serialno).First();
                            serial.reservefortransferid = item.TransferOrderItemId;

                            InventoryConn.Update(serial);
                        }
                    }
                }
            }
        }
    }
}
