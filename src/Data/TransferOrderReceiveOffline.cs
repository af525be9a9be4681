/*
 * Maps the header of a transfer order receive that is kept in local SQLite storage. It holds the
 * origin and destination warehouses, the draft and completed flags, and the user id, name and date
 * for preparing, deleting and cancelling. The date columns are nullable, so a row can be saved
 * without them.
 */
using System;
using SQLite;

namespace Pelviria.Data
{
	[Table("transferorderreceiveoffline")]
	public class TransferOrderReceiveOffline
	{
		/// <summary>
		/// The local key is generated on insert and differs from TransferOrderId. TagOffline and
		/// TransferOrderItemReceiveOffline rows hold this value.
		/// </summary>
		[PrimaryKey, AutoIncrement]
		public int OfflineTransferOrderReceiveId { get; set; }
		public int TransferOrderId { get; set; }
		public int OriginWarehouseId { get; set; }
		public string OriginWarehouseName { get; set; }
		public int DestinationWarehouseId { get; set; }
		public string DestinationWarehouseName { get; set; }
		public bool Draft { get; set; }
		public bool Completed { get; set; }

		public DateTime? RequiredBy { get; set; }
		public DateTime? CreatedDate { get; set; }
		public int PreparedByUserId { get; set; }
		public string PreparedByUserName { get; set; }
		public DateTime? PreparedDate { get; set; }
		public string ShipVia { get; set; }

		/// <summary>
		/// The deleted and cancelled groups each pair a flag with the user id, user name and date;
		/// cancellation also stores a reason.
		/// </summary>
		public bool Deleted { get; set; }
		public int DeletedByUserId { get; set; }
		public string DeletedByUserName { get; set; }
		public DateTime? DeletedDate { get; set; }

		public bool Cancelled { get; set; }
		public int CancelledByUserId { get; set; }
		public string CancelledByUserName { get; set; }
		public DateTime? CancelledDate { get; set; }
		public string CancelledReason { get; set; }

		public string Notes { get; set; }

		public int CompanyId { get; set; }
	}
}
