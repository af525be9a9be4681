/*
 * Reads the itemmasterwh table through the inherited ReferenceConn. Each query runs while holding
 * the inherited locker, so it is serialized with other code that locks the same object.
 */
using SQLite;
using System;
using System.Collections.Generic;
using Xamarin.Essentials;

namespace Pelviria.Data
{
    public  class ItemMasterWarehouseDataAccess : ReferenceDataAccess
    {
        public static int GetItemsWarehouseLocationID(int itemmasterid, int whid)
        {

			lock (locker)
			{
				try
				{
					// Takes the first matching row. If no row matches, the indexer throws and the
					// catch returns 0. Any other query error also returns 0, so callers cannot
					// tell the two apart.
					return ReferenceConn.Query<ItemMasterWh>("select * from itemmasterwh where imasterid = ? and warehouseid = ?", itemmasterid, whid)[0].imasterwhilid;
				}
				catch (Exception)
				{
					return 0;
				}
			}
        }

		public static List<ItemMasterWh> GetItemMasterWhByWarehouseId(int whid)
		{
			lock (locker)
			{
				// Returns a list of every row for the warehouse, which is empty if none match.
				return ReferenceConn.Query<ItemMasterWh>("select * from itemmasterwh where warehouseid = ?", whid);
			}
		}
    }
}
