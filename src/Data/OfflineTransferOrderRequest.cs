/*
 * Maps a transfer order request that is kept in local SQLite storage. The origin and destination
 * warehouses are stored as flat id and name columns. The two WarehouseMini properties build
 * objects from those columns on every read.
 */
using System;
using SQLite;
using Pelviria.Rest;

namespace Pelviria.Data
{
	[Table("offlinetransferorderrequest")]
	public class OfflineTransferOrderRequest
	{
		/// <summary>
		/// The local key is assigned by SQLite on insert and is separate from the string
		/// transferOrderId.
		/// </summary>
		[PrimaryKey, AutoIncrement]
		public int offlineTransferOrderRequestId { get; set; }
		public string transferOrderId { get; set; }
		public DateTime RequiredBy { get; set; }

		public string originWarehouseName { get; set; }
		public int originWarehouseId { get; set; }
		public string destinationWarehouseName { get; set; }
		public int destinationWarehouseId { get; set; }

		/// <summary>
		/// A new object is built on each get, so changing its fields does not change
		/// originWarehouseId or originWarehouseName.
		/// </summary>
		public WarehouseMini OriginWarehouse
		{
			get
			{
				return new WarehouseMini
				{
					WarehouseId = originWarehouseId,
					WarehouseName = originWarehouseName
				};
			}
		}


		public WarehouseMini DestinationWarehouse
		{
			get
			{
				return new WarehouseMini
				{
					WarehouseId = destinationWarehouseId,
					WarehouseName = destinationWarehouseName
				};
			}
		}

		public int companyId { get; set; }
	}
}
