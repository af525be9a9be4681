/*
 * Reads inventory locations from the core database for a warehouse: all of them, the goods-in
 * ones, the default one, one by id, and whole subtrees for a list of ids. Each query runs inside
 * lock (locker).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Pelviria.Rest;

namespace Pelviria.Data
{
    public class LocationDataAccess : CoreDataAccess
    {
        public static List<InvLocation> GetGoodsInLocationsForWarehouse(int whid)
        {
            lock (locker)
            {
                return CoreConn.Query<InvLocation>("select * from invlocations where warehouseid = ? and ilgoodsin = 1", whid);
            }
        }

        public static List<InvLocation> GetLocationsForWarehouse(int whid)
        {
            lock (locker)
            {
                return CoreConn.Query<InvLocation>("select * from invlocations where warehouseid = ? ", whid);
            }
        }

        public static InvLocation GetInvLocation(int locationId)
        {
            lock (locker)
            {
                return CoreConn.Get<InvLocation>(locationId);
            }
        }

        /// <summary>
        /// Returns the first location flagged ildefault for the warehouse. When none exists,
        /// indexing [0] throws and the catch returns null, as it does for any other error.
        /// </summary>
        public static InvLocation GetDefaultLocation(int whid)
        {
            lock (locker)
            {
                try
                {
                    return CoreConn.Query<InvLocation>("select * from invlocations where ildefault = 1 and warehouseid = ?", whid).ToArray()[0];
                }
                catch (Exception e)
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Joins the ids into text for the IN clause; for example, [3, 7] becomes "3, 7". The join
        /// treats lft and rgt as nested-set bounds: each listed location is returned along with
        /// every location in the same warehouse whose lft lies in its range, ordered by lft. A
        /// location under two listed ones appears once per listed ancestor.
        /// </summary>
        public static List<InvLocation> GetTreeListForIdList(List<int> locations)
        {
            var locationIds = "";

            for (var i = 0; i < locations.Count; i++)
            {
                if(i == 0)
                {
                    locationIds += locations[i].ToString();
                }
                else
                {
                    locationIds += ", " + locations[i].ToString();
                }
            }

            var locationsList = new List<InvLocation>();
            lock (locker)
            {
                locationsList = CoreConn.Query<InvLocation>("select i2.* from invlocations i inner join invlocations i2 on i2.ilid = i.ilid or (i2.lft between i.lft and i.rgt and i2.warehouseid = i.warehouseid) where i.ilid in (" + locationIds + ") order by i2.lft asc");
            }

            return locationsList;
        }
    }
}
