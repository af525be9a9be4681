/*
 * Reads and updates cycle count data in the inventory database through InventoryConn, running each
 * query while holding locker. GetCycleCounts turns local cycle count rows into Rest.CycleCount
 * objects through ConvertOfflineCycleCountToRest. The other lookups return local rows, id sets or
 * a yes/no answer.
 */
using SQLite;
using System.Linq;
using System.Collections.Generic;
using Pelviria.Rest;

namespace Pelviria.Data
{
    public class CycleCountDataAccess : InventoryDataAccess
    {
        public static List<Rest.CycleCount> GetCycleCounts()
        {
            List<Rest.CycleCount> cycleCounts = new List<Rest.CycleCount>();
            lock (locker)
            {
                var list = InventoryConn.Query<CycleCount>("select * from cyclecount");
                foreach (var item in list)
                {
                    cycleCounts.Add(ConvertOfflineCycleCountToRest(item));
                }
                return cycleCounts;
            }
        }

        /// <summary>
        /// Only invlocid is selected, so the mapped rows carry nothing else. The set drops
        /// duplicates, so rows with 4, 4 and 9 give {4, 9}, and no match gives an empty set.
        /// </summary>
        public static HashSet<int> GetCycleCountLocations(int ccid)
        {
            lock (locker)
            {
                var list = InventoryConn.Query<CycleCountLocation>("select invlocid from cyclecountlocation where ccid = ?", ccid);
                var set = new HashSet<int>();
                foreach (var item in list)
                {
                    set.Add(item.invlocid);
                }
                return set;
            }
        }

        /// <summary>
        /// Any cyclecountlocation row for locid returns true. Nothing about the cycle count that
        /// row belongs to is checked.
        /// </summary>
        public static bool CheckIfLocationIsInActiveCycleCount(int locid)
        {
            lock (locker)
            {
                var cccounts = InventoryConn.Query<CycleCountLocation>("select * from cyclecountlocation where invlocid = ?", locid);
                if (cccounts != null && cccounts.Count > 0)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// SQLite-net's Get throws when no row has this key, so callers must handle a missing ccid.
        /// </summary>
        public static CycleCount GetCycleCountById(int ccid)
        {
            lock (locker)
            {
                return InventoryConn.Get<CycleCount>(ccid);
            }
        }

        public static void UpdateCycleCount(CycleCount cc)
        {
            lock (locker)
            {
                InventoryConn.Update(cc);
            }
        }

        /// <summary>
        /// Only the ids and the start date carry over. Claimed is derived from claimerid, so 0
        /// gives false and 12 gives true. A Claimer object with UserId 0 is still created when the
        /// count is unclaimed.
        /// </summary>
        public static Rest.CycleCount ConvertOfflineCycleCountToRest(CycleCount cycleCount)
        {
            var cc = new Rest.CycleCount
            {
                CycleCountId = cycleCount.ccid,
                User = new UserMini
                {
                    UserId = cycleCount.userid
                },
                Claimer = new UserMini
                {
                    UserId = cycleCount.claimerid
                },
                DateStarted = cycleCount.datestarted,
                Claimed = cycleCount.claimerid > 0
            };
            return cc;
        }

        /// <summary>
        /// Returns local rows unconverted, unlike GetCycleCounts.
        /// </summary>
        public static List<CycleCount> GetCycleCountsForWarehouse(int whid)
        {
            lock (locker)
            {
                return InventoryConn.Query<CycleCount>("select * from cyclecount where whid = ?", whid);
            }
        }
    }
}
