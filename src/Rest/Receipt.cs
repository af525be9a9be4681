using System;
using System.Collections.Generic;

namespace Pelviria.Rest
{
	/// <summary>
	/// An incoming receipt for an item, usually against a purchase order.
	/// </summary>
	public class Receipt
	{
		/// <summary>
		/// ID of the Receipt
		/// </summary>
		public int receiptid { get; set; }
		/// <summary>
		/// The P.O Number if applicable
		/// </summary>
		public string ponumber { get; set; }
		/// <summary>
		/// Location in inventory
		/// </summary>
		public int invlocationid { get; set; }
		/// <summary>
		/// The supplier ID
		/// </summary>
		public int supplierid { get; set; }
		/// <summary>
		/// The warehouse where it is received
		/// </summary>
		public int warehouseid { get; set; }
		/// <summary>
		/// The date it is delivered
		/// </summary>
		public DateTime datedelivered { get; set; }
		/// <summary>
		/// The list of items contained in it.
		/// </summary>
		public List<Data.ReceivedNoPoItemForRest> items { get; set; }

		/// <summary>
		/// Kept for the JSON serializer, which needs a constructor without arguments.
		/// </summary>
		public Receipt()
		{
		}

		/// <summary>
		/// Copies only the header fields; items always starts empty and the caller fills it with
		/// the receipt's item and serial rows.
		/// </summary>
		public Receipt(Data.Receipt recipt)
		{
			receiptid = recipt.receiptid;
			ponumber = recipt.ponumber;
			invlocationid = recipt.invlocationid;
			supplierid = recipt.supplierid;
			warehouseid = recipt.warehouseid;
			datedelivered = recipt.datedelivered;
			items = new List<Data.ReceivedNoPoItemForRest>();
		}
	}
}
