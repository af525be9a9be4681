/*
 * Maps one SQLite row that stores a claim by a user in a company, with ids for a customer order,
 * transfer order, cycle count and offline cycle count.
 */
using SQLite;

namespace Pelviria.Data
{
	[Table("offlineclaims")]
	public class OfflineClaims
	{
		[PrimaryKey, AutoIncrement]
		public int claimId { get; set; }
		public int companyid { get; set; }
		public int userid { get; set; }
		public int customerorderid { get; set; }
		public int transferorderid { get; set; }
		public int cyclecountid { get; set; }
		public int offlinecyclecountid { get; set; }
	}
}
