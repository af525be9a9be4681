/*
 * Reads supplier rows from the suppliers table through CoreConn, holding the shared locker around
 * each query so these calls never run at the same time as other code that locks that object;
 * lookups by id or name return one row or null.
 */
using System.Collections.Generic;
using System.Linq;
using Pelviria.Data;

namespace Pelviria.Data
{
	public class SupplierDataAccess : CoreDataAccess
	{
		public static List<Supplier> GetSuppliers()
		{
			lock (locker)
			{
				return CoreConn.Query<Supplier>("select * from suppliers");
			}
		}

		/// <summary>
		/// Get a Supplier
		/// </summary>
		/// <param name="id"></param>
		/// <returns></returns>
		public static Supplier GetSupplier(int id)
		{
			// The id is bound to the ? placeholder; if several rows match, the first one returned
			// wins, and no match gives null instead of an exception.
			lock (locker)
			{
				var q = CoreConn.Query<Supplier>("select * from suppliers where supplierid = ?", id);
				if (q != null && q.Count > 0)
				{
					return q.First();
				}
				else
				{
					return null;
				}
			}
		}
		/// <summary>
		/// Get a Supplier
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		public static Supplier GetSupplier(string name)
		{
			lock (locker)
			{
				// Name lookup also takes the first matching row when names repeat, and returns
				// null when none match.
				var q = CoreConn.Query<Supplier>("select * from suppliers where suppliername = ?", name);
				if (q != null && q.Count > 0)
				{
					return q.First();
				}
				else
				{
					return null;
				}
			}
		}
	}
}
