using System;
using System.Collections.Generic;

using Pelviria.Rest;

namespace Pelviria.Data
{
    /// <summary>
    /// Static data access for a picker's saved transfer order picks and scanned serials, the
    /// transfer order twin of CustomerOrderPickDataAccess. Every read and write is scoped to
    /// App.Settings.lastcompanyid.
    /// </summary>
    public class TransferOrderPickDataAccess : BaseDataAccess
    {
        /// <summary>
        /// Groups the logged-in user's saved picks by transfer order id for sending to the server.
        /// </summary>
        public static Dictionary<int, List<TransferOrderItemPick>> GetTransferOrderPicksForRest()
        {
            List<TransferOrderPick> transferOrderPicks;
            lock (BaseDataAccess.locker)
            {
                transferOrderPicks = BaseConn.Query<TransferOrderPick>("select * from transferorderpick where userid = ? and companyid = ? order by transferorderid", App.LoggedInUser.userid, App.Settings.lastcompanyid);
            }

            Dictionary<int, List<TransferOrderItemPick>> transferOrderPickDict = new Dictionary<int, List<TransferOrderItemPick>>();
            foreach (TransferOrderPick pick in transferOrderPicks)
            {
                if (!transferOrderPickDict.ContainsKey(pick.transferorderid))
                {
                    transferOrderPickDict.Add(pick.transferorderid, new List<TransferOrderItemPick>());
                }

                TransferOrderItemPick itemPick = new TransferOrderItemPick(pick);
                itemPick.Serials = GetSerialsForTransferOrderPickItem(itemPick.TransferOrderItemId, itemPick.LocationId);

                transferOrderPickDict[pick.transferorderid].Add(itemPick);
            }

            return transferOrderPickDict;
        }

        /// <summary>
        /// Returns the scanned serials for one item at one location in the current company.
        /// </summary>
        public static List<string> GetSerialsForTransferOrderPickItem(int transferOrderItemId, int locationId)
        {
            lock (BaseDataAccess.locker)
            {
                var transferOrderPickSerials = BaseConn.Query<TransferOrderPickSerial>("select serial from transferorderpickserial where transferorderitemid = ? and locationid = ? and companyid = ?", transferOrderItemId, locationId, App.Settings.lastcompanyid);
                List<string> serials = new List<string>();
                foreach (TransferOrderPickSerial serial in transferOrderPickSerials)
                {
                    serials.Add(serial.serial);
                }

                return serials;
            }
        }

        /// <summary>
        /// Saves each pick line and its serials under the current user and company.
        /// </summary>
        public static void SaveTransferOrderPickFromRest(int transferOrderId, List<TransferOrderItemPick> items)
        {
            lock (BaseDataAccess.locker)
            {
                foreach (TransferOrderItemPick item in items)
                {
                    TransferOrderPick transferOrderPick = new TransferOrderPick();
                    transferOrderPick.userid = App.LoggedInUser.userid;
                    transferOrderPick.transferorderid = transferOrderId;
                    transferOrderPick.transferorderitemid = item.TransferOrderItemId;
                    transferOrderPick.locationid = item.LocationId;
                    transferOrderPick.lotnumber = item.LotNumber;
                    transferOrderPick.expirationdate = item.ExpirationDate;
                    transferOrderPick.quantity = item.Quantity;
                    transferOrderPick.companyid = App.Settings.lastcompanyid;

                    BaseConn.Insert(transferOrderPick);

                    foreach (string serial in item.Serials)
                    {
                        TransferOrderPickSerial s = new TransferOrderPickSerial();
                        s.transferorderid = transferOrderId;
                        s.transferorderitemid = item.TransferOrderItemId;
                        s.locationid = item.LocationId;
                        s.serial = serial;
                        s.companyid = transferOrderPick.companyid;
                        BaseConn.Insert(s);
                    }
                }
            }
        }

        /// <summary>
        /// Ids of transfer orders that have at least one saved pick for this user and company.
        /// </summary>
        public static HashSet<int> GetPickedTransferOrderIds()
        {
            lock (BaseDataAccess.locker)
            {
                var transferOrderPicks = BaseConn.Query<TransferOrderPick>("select distinct transferorderid from transferorderpick where userid = ? and companyid = ?", App.LoggedInUser.userid, App.Settings.lastcompanyid);

                HashSet<int> transferOrderIds = new HashSet<int>();
                foreach (var pick in transferOrderPicks)
                {
                    transferOrderIds.Add(pick.transferorderid);
                }

                return transferOrderIds;
            }
        }

        /// <summary>
        /// True when the serial is saved for any transfer order pick in the current company.
        /// </summary>
        public static bool IsSerialScanned(string serial)
        {
            lock (BaseDataAccess.locker)
            {
                List<TransferOrderPickSerial> pickSerials = BaseConn.Query<TransferOrderPickSerial>("select * from transferorderpickserial where serial = ? and companyid = ?", serial, App.Settings.lastcompanyid);
                return (pickSerials.Count != 0);
            }
        }

        public static void RemoveTransferOrderPickById(int transferOrderId)
        {
            lock (BaseDataAccess.locker)
            {
                BaseConn.Execute("delete from transferorderpick where transferorderid = ? and userid = ? and companyid = ?", transferOrderId, App.LoggedInUser.userid, App.Settings.lastcompanyid);
                BaseConn.Execute("delete from transferorderpickserial where transferorderid = ? and companyid = ?", transferOrderId, App.Settings.lastcompanyid);
            }
        }
    }
}
