/*
 * Maps one SQLite row that records an edit to an offline transfer order request, with the company,
 * the user and a cancel flag.
 */
using SQLite;

namespace Pelviria.Data
{
	[Table("editedofflinetransferorderrequest")]
	public class EditedOfflineTransferOrderRequest
	{
		[PrimaryKey, AutoIncrement]
		public int editedId { get; set; }

		public int offlineTransferOrderId { get; set; }

		public int companyId { get; set; }

		public bool isCancelEdit { get; set; }

		public int userId { get; set; }

		public string userName { get; set; }
	}
}
