/*
 * Keeps a local table of claims on customer orders, transfer orders and cycle counts, each row
 * scoped to the current company. The three list methods return every claim of one kind.
 * SaveClaimOffline works as an upsert: GetOfflineClaim looks for an existing row, and then either
 * SaveClaim inserts a new row or only the user id of the found row is rewritten. All methods take
 * the shared locker, and C# locks are reentrant on the same thread, so the nested locks in
 * GetOfflineClaim and SaveClaim do not block SaveClaimOffline.
 */
using System.Linq;
using Pelviria.Rest;

namespace Pelviria.Data {
	public class ClaimDataAccess:BaseDataAccess {
			public ClaimDataAccess():base() {}
			public static System.Collections.Generic.List<OfflineClaims> GetOfflineCustomerOrderClaims() {
				System.Collections.Generic.List<OfflineClaims> arr;
				lock(locker) {
					arr = BaseConn.Query<OfflineClaims>("select * from offlineclaims where companyid = " + App.Settings.lastcompanyid + " and customerorderid > 0");
				}
				return arr;
			}
			public static System.Collections.Generic.List<OfflineClaims> GetOfflineTansferOrderClaims() {
				System.Collections.Generic.List<OfflineClaims> arr;
				lock(locker) {
					arr = BaseConn.Query<OfflineClaims>("select * from offlineclaims where companyid = " + App.Settings.lastcompanyid + " and transferorderid > 0");
				}
				return arr;
			}
			public static System.Collections.Generic.List<OfflineClaims> GetOfflineCycleCountClaims() {
				System.Collections.Generic.List<OfflineClaims> arr;
				lock(locker) {
					// A cycle count claim can carry a server id or an offline id, so either being
					// positive makes the row count.
					arr = BaseConn.Query<OfflineClaims>("select * from offlineclaims where companyid = " + App.Settings.lastcompanyid + " and (cyclecountid > 0 or offlinecyclecountid > 0)");
				}
				return arr;
			}
			/// <summary>
			/// Only the first positive id is used, in the order customer order, transfer order,
			/// cycle count; if none is positive it falls back to the offline cycle count id. For
			/// example, coid 0 and toid 7 match transferorderid = 7, and any ccid is ignored.
			/// </summary>
			static OfflineClaims GetOfflineClaim(int coid = 0, int toid = 0, int ccid = 0, int offccid = 0) {
				lock(locker) {
					if (coid > 0) {
						try {
							// First throws when the query returns no rows, and the catch turns
							// that into null, which SaveClaimOffline reads as "no claim yet".
							return BaseConn.Query<OfflineClaims>("select * from offlineclaims where companyid = " + App.Settings.lastcompanyid + " and customerorderid = " + coid).First();
						} catch (System.Exception) {
							return null;
						}
					}
					if (toid > 0) {
						try {
							return BaseConn.Query<OfflineClaims>("select * from offlineclaims where companyid = " + App.Settings.lastcompanyid + " and transferorderid = " + toid).First();
						} catch (System.Exception) {
							return null;
						}
					}
					if (ccid > 0) {
						try {
							return BaseConn.Query<OfflineClaims>("select * from offlineclaims where companyid = " + App.Settings.lastcompanyid + " and cyclecountid = " + ccid).First();
						} catch (System.Exception) {
							return null;
						}
					}
					try {
						return BaseConn.Query<OfflineClaims>("select * from offlineclaims where companyid = " + App.Settings.lastcompanyid + " and offlinecyclecountid = " + offccid).First();
					} catch (System.Exception) {
						return null;
					}
				}
			}
			/// <summary>
			/// Ids that are not given stay 0, which the list queries treat as "not this kind"
			/// because they test for values above 0.
			/// </summary>
			static void SaveClaim(int userid, int coid = 0, int toid = 0, int ccid = 0, int offccid = 0) {
				lock(locker) {
					OfflineClaims claims = new OfflineClaims();
					claims.userid = userid;
					claims.transferorderid = toid;
					claims.customerorderid = coid;
					claims.cyclecountid = ccid;
					claims.offlinecyclecountid = offccid;
					claims.companyid = App.Settings.lastcompanyid;
					try {
						BaseConn.Insert(claims);
					} catch (System.Exception ex) {
						// A failed insert is reported and swallowed, so the caller gets no signal
						// that the claim was not stored.
						App.ReportException(ex);
					}
				}
			}
			/// <summary>
			/// Removes a claim once it has reached the server.
			/// </summary>
			public static void DeleteOfflineClaim(OfflineClaims claim) {
				lock(locker) {
					BaseConn.Delete(claim);
				}
			}
			public static void SaveClaimOffline(int userid, int coid = 0, int toid = 0, int ccid = 0, int offccId = 0) {
				lock(locker) {
					OfflineClaims claims = GetOfflineClaim(coid, toid, ccid, offccId);
					if (claims == null) {
						SaveClaim(userid, coid, toid, ccid, offccId);
						return;
					}
					// An existing claim keeps its ids and company and only changes owner to the
					// new user.
					claims.userid = userid;
					try {
						BaseConn.Update(claims);
					} catch (System.Exception ex) {
						App.ReportException(ex);
					}
				}
			}
	}
}
