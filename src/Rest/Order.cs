/*
 * Puts customer orders and transfer orders into one shape for order lists and picking. Each
 * conversion constructor copies shared counts and serial lists, sets the other kind's id to 0, and
 * fills only its own item list, COItems or TOItems, leaving the other null.
 */
using System.Collections.Generic;
using System;

namespace Pelviria.Rest
{
    public class Order
    {
        public int CustomerOrderId { get; set; }

        public int TransferOrderId { get; set; }

        public string OrderNumber { get; set; }

        public string CustomerFullName { get; set; }

        public DateTime? OrderedDate { get; set; }

        public int PickClaimerId { get; set; }

        public int ColorIndex { get; set; }

        public bool PartiallyAllocated { get; set; }

        public int PickedCount { get; set; }

        public int DropShipCount { get; set; }

        public int OrderedCount { get; set; }

        public Order()
        {
        }

        /// <summary>
        /// order, order.Customer and order.PickClaimer must be non-null, or this throws
        /// NullReferenceException. WhId takes the order's preferred warehouse id.
        /// </summary>
        public Order(CustomerOrder order)
        {
            CustomerOrderId = order.CustomerOrderId;
            TransferOrderId = 0;
            OrderNumber = order.OrderNumber;
            CustomerFullName = order.Customer.FullName;
            OrderedDate = order.OrderedDate;
            PickClaimerId = order.PickClaimer.UserId;
            PartiallyAllocated = order.PartiallyAllocated;
            PickedCount = order.PickedCount;
            DropShipCount = order.DropShippedCount;
            OrderedCount = order.OrderedCount;
            COItems = order.Items;
            AvailableSerials = order.AvailableSerials;
            WhId = order.PreferWhId;
        }

        /// <summary>
        /// A transfer order has no order number or customer of its own. Transfer id 42 gives
        /// OrderNumber "42", and CustomerFullName is empty. PickClaimer and OriginWarehouse must be
        /// non-null.
        /// </summary>
        public Order(TransferOrder order)
        {
            CustomerOrderId = 0;
            TransferOrderId = order.TransferOrderId;
            OrderNumber = order.TransferOrderId.ToString();
            CustomerFullName = "";
            OrderedDate = order.PreparedDate;
            PickClaimerId = order.PickClaimer.UserId;
            PartiallyAllocated = order.PartiallyAllocated;
            PickedCount = order.PickedCount;
            DropShipCount = order.DropShippedCount;
            OrderedCount = order.OrderedCount;
            TOItems = order.Items;
            AvailableSerials = order.AvailableSerials;
            WhId = order.OriginWarehouse.WarehouseId;
        }

        /// <summary>
        /// The constructors set either COItems or TOItems, never both.
        /// </summary>
        public List<CustomerOrderItemAllocation> COItems { get; set; }
        public List<AvailableSerials> AvailableSerials { get; set; }
        public List<TransferOrderItemAllocation> TOItems { get; set; }
        public int WhId { get; set; }

    }
}
