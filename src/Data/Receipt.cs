using System;
using SQLite;

namespace Pelviria.Data
{
	/// <summary>
	/// A single receipt of an item, maybe against a purchase order.
	/// </summary>
	[Table("receipt")]
	public class Receipt
	{
		/// <summary>
		/// ID of the Receipt
		/// </summary>
		[PrimaryKey, AutoIncrement]
		public int receiptid { get; set; }
		/// <summary>
		/// The P.O Number if applicable
		/// </summary>
		[MaxLength(30)]
		public string ponumber { get; set; }
		/// <summary>
		/// The location in inventory.
		/// </summary>
		public int invlocationid { get; set; }
		/// <summary>
		/// The supplier ID.
		/// </summary>
		public int supplierid { get; set; }
		/// <summary>
		/// The warehouse where this is received
		/// </summary>
		public int warehouseid { get; set; }
		/// <summary>
		/// The date the item was delivered
		/// </summary>
		public DateTime datedelivered { get; set; }
	}
}
