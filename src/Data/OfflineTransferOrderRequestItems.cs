/*
 * Maps one item line of an offline transfer order request, with stock figures and an image file
 * name. Read-only properties turn these into display labels and an image address.
 */
using SQLite;

namespace Pelviria.Data
{
	[Table("offlinetransferorderrequestitems")]
	public class OfflineTransferOrderRequestItems
	{
		[PrimaryKey, AutoIncrement]
		public int offlineTransferOrderRequestItemId { get; set; }
		/// <summary>
		/// Holds the key of the OfflineTransferOrderRequest row this line belongs to.
		/// </summary>
		public int offlineTransferOrderRequestId { get; set; }
		public int companyId { get; set; }

		public string sku { get; set; }

		public int imasterid { get; set; }

		public string description { get; set; }

		public double stock { get; set; }

		public double parLevel { get; set; }

		public double requestCount { get; set; }

		public double stockAtRequestedWarehouse { get; set; }

		public string inStockString
		{
			get
			{
				// For example, a stock of 4 and a parLevel of 10 give "IN STOCK: 4/10".
				return $"IN STOCK: {stock}/{parLevel}";
			}
		}

		public string atWarehouseString
		{
			get
			{
				return $"AVAILABLE: {stockAtRequestedWarehouse}";
			}
		}

		public string iMasterImage { get; set; }

		public string itemImageSource
		{
			get
			{
				// Built from App.Settings on every read, so it follows the current web service URL
				// and lastcompanyid, not this row's companyId.
				return $"{App.Settings.webserviceurl}/customer/{App.Settings.lastcompanyid}/images/items/{iMasterImage}";
			}
		}

		public int transferOrderItemId { get; set; }
	}
}
