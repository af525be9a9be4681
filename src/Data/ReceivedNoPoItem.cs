using SQLite;

namespace Pelviria.Data
{
	/// <summary>
	/// An item that is being received through a <see cref="Receipt"/>. 
	/// </summary>
	[Table("receivednopoitem")]
	public class ReceivedNoPoItem
	{
		/// <summary>
		/// The item received
		/// </summary>
		[PrimaryKey, AutoIncrement]
		public int receiveditemid { get; set; }
		/// <summary>
		/// Receipt ID this is a part of
		/// </summary>
		public int receiptid { get; set; }
		/// <summary>
		/// The item ID
		/// </summary>
		public int imasterid { get; set; }
		/// <summary>
		/// The P.O Number if applicable
		/// </summary>
		[MaxLength(30)]
		public string ponumber { get; set; }
		/// <summary>
		/// Location in inventory
		/// </summary>
		public int invlocationid { get; set; }
		/// <summary>
		/// The quantity delivered
		/// </summary>
		public double deliveredquantity { get; set; }
		/// <summary>
		/// Unit of Measure
		/// </summary>
		[MaxLength(15)]
		public string delivereduom { get; set; }
		/// <summary>
		/// Original purchase price
		/// </summary>
		public decimal purchasedprice { get; set; }
		/// <summary>
		/// The date received
		/// </summary>
		public string datedelivered { get; set; }
		/// <summary>
		/// The Lot Number
		/// </summary>
		[MaxLength(25)]
		public string lotnumber { get; set; }
		/// <summary>
		/// The expiry date.
		/// </summary>
		public string expirydate { get; set; }
	}
}
