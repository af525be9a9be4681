/*
 * Maps one SQLite row for a tag with a name and a note, carrying the OfflineTransferOrderReceiveId
 * of the receive it belongs to.
 */
using SQLite;

namespace Pelviria.Data
{
	[Table("tagoffline")]
	public class TagOffline
	{
		[PrimaryKey, AutoIncrement]
		public int OfflineTagId { get; set; }

		public int TagId { get; set; }

		public string Name { get; set; }

		public string Note { get; set; }

		public int CompanyId { get; set; }

		public int OfflineTransferOrderReceiveId { get; set; }
	}
}
