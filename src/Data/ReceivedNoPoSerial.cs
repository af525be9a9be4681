using SQLite;

namespace Pelviria.Data
{
	/// <summary>
	/// A serial number for an item within a receipt
	/// </summary>
	[Table("receivednoposerial")]
	public class ReceivedNoPoSerial
	{
		/// <summary>
		/// ID of the serial number
		/// </summary>
		[PrimaryKey, AutoIncrement]
		public int receivedserialid { get; set; }
		/// <summary>
		/// Receipt it is attached to
		/// </summary>
		public int receiptid { get; set; }
		/// <summary>
		/// Relevant item
		/// </summary>
		public int receiveditemid { get; set; }
		/// <summary>
		/// The related P.O Number if applicable.
		/// </summary>
		[MaxLength(30)]
		public string ponumber { get; set; }
		/// <summary>
		/// ID of the item
		/// </summary>
		public int imasterid { get; set; }
		/// <summary>
		/// The actual serial number
		/// </summary>
		[MaxLength(200)]
		public string serialno { get; set; }
		/// <summary>
		/// The location in inventory.
		/// </summary>
		public int invlocationid { get; set; }
    }
}
