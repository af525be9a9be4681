/*
 * Maps one item line of a transfer order received offline. It holds the ordered, allocated,
 * picked, delivered and received quantities as floats, plus the serial numbers in a single string
 * and a location id.
 */
using SQLite;

namespace Pelviria.Data
{
	[Table("transferorderitemreceiveoffline")]
	public class TransferOrderItemReceiveOffline
	{
		/// <summary>
		/// The local key is assigned by SQLite; TransferOrderItemId is a separate column and is not
		/// the key.
		/// </summary>
		[PrimaryKey, AutoIncrement]
		public int OfflineTransferOrderItemId { get; set; }
		public int TransferOrderItemId { get; set; }
		public int ItemId { get; set; }
		public string Sku { get; set; }
		public string Description { get; set; }

		public float Quantity { get; set; }
		public string UOM { get; set; }

		public float AllocatedQuantity { get; set; }
		public float PickedQuantity { get; set; }
		public float DeliveredQuantity { get; set; }

		public int CompanyId { get; set; }

		public int OfflineTransferOrderReceiveId { get; set; }

		public float ReceivedQuantity { get; set; }

		public string SerialNumbers { get; set; }

		public int LocationId { get; set; }
	}
}
