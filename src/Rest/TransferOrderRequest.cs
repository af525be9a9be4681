using System;
using System.Collections.Generic;

namespace Pelviria.Rest
{
	/// <summary>
	/// A Transfer Request that can be sent to the TransferOrder Controller
	/// </summary>
	public class TransferOrderRequest
	{
		/// <summary>
		/// The Originating Warehouse
		/// </summary>
		public int originWarehouseId { get; set; }
		/// <summary>
		/// The Name of the warehouse that is originating the request
		/// </summary>
		public string originWarehouseName { get; set; }
		/// <summary>
		/// The Destination Warehouse
		/// </summary>
		public int destinationWarehouseId { get; set; }
		/// <summary>
		/// The name of the destination warehouse
		/// </summary>
		public string destinationWarehouseName { get; set; }
		/// <summary>
		/// The date the transfer is required by
		/// </summary>
		public DateTime requiredBy { get; set; }
		/// <summary>
		/// Custom notes for a request
		/// </summary>
		public string notes { get; set; }
		/// <summary>
		/// The ID of the transfer order
		/// </summary>
		public string TransferOrderId { get; set; }
		/// <summary>
		/// Items that are being requested
		/// </summary>
		public List<TransferOrderRequestItem> items { get; set; }
		/// <summary>
		/// These two ids have no JSON name and tie the request to its offline records.
		/// </summary>
		public int OfflineTransferOrderId { get; set; }
		public int OfflineRequestId { get; set; }

		/// <summary>
		/// RequiredBy and the two warehouse properties are read-only views over the plain fields,
		/// so setting them is not possible.
		/// </summary>
		public DateTime RequiredBy
		{
			get { return requiredBy; }
		}
		public WarehouseMini OriginWarehouse
		{
			// A new WarehouseMini is built on each read, so changes to it are not kept in this
			// request.
			get { return new WarehouseMini() { WarehouseId = originWarehouseId, WarehouseName = originWarehouseName }; }
		}
		public WarehouseMini DestinationWarehouse
		{
			get { return new WarehouseMini() { WarehouseId = destinationWarehouseId, WarehouseName = destinationWarehouseName }; }
		}
		/// <summary>
		/// Marks whether the offline record is a request or a receive, with its offline id.
		/// </summary>
		public TransferOrderRequestOrReceive RequestOrReceive { get; set; }
	}
	public class TransferOrderRequestOrReceive
	{
		public int offlineId { get; set; }
		public bool isRequest { get; set; }

	}
	/// <summary>
	/// An item that is part of a <see cref="TransferOrderRequest" />
	/// </summary>
	public class TransferOrderRequestItem
	{
		/// <summary>
		/// The item ID
		/// </summary>
		public int itemId { get; set; }
		/// <summary>
		/// The SKU of the Item
		/// </summary>
		public string sku { get; set; }
		/// <summary>
		/// The quantity being requested
		/// </summary>
		public double quantity { get; set; }
		/// <summary>
		/// The Par Level for this Item
		/// </summary>
		public double parlevel { get; set; }
		/// <summary>
		/// The amount in stock
		/// </summary>
		public double instock { get; set; }
		/// <summary>
		/// The quantity in stock at the originating warehouse location.
		/// </summary>
		public double originwarehousestock { get; set; }
		/// <summary>
		/// The ID of the <see cref="TransferOrderRequestItem" />
		/// </summary>
		public int id { get; set; }
	}
}
