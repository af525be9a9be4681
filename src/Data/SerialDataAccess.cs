/*
 * Looks up an item's serial numbers in the serials and receivedserial tables and records newly
 * received serials, with each call inside lock (locker).
 */
using System.Linq;

namespace Pelviria.Data
{
    public class SerialDataAccess : InventoryDataAccess
    {
        /// <summary>
        /// Returns null when no row matches both the item and the serial number.
        /// </summary>
        public static Serial GetSerialForItemMaster(string serialNo, int imasterId)
        {
            lock (locker)
            {
                return InventoryConn.Query<Serial>("select * from serials where imasterid = ? and serialno = ?", imasterId, serialNo).FirstOrDefault();
            }
        }

        public static ReceivedSerial GetReceivedSerialForItemMaster(string serialNo, int imasterId)
        {
            lock (locker)
            {
                return InventoryConn.Query<ReceivedSerial>("select * from receivedserial where imasterid = ? and serialno = ?", imasterId, serialNo).FirstOrDefault();
            }
        }

        /// <summary>
        /// Creates one receivedserial row linking the serial to the purchase order line, item and
        /// location, and returns the Insert result.
        /// </summary>
        public static int SaveReceivedSerial(string serialNo, int polId, int imasterId, int locationId)
        {
            lock (locker)
            {
                var receivedSerial = new ReceivedSerial();
                receivedSerial.serialno = serialNo;
                receivedSerial.polid = polId;
                receivedSerial.imasterid = imasterId;
                receivedSerial.invlocationid = locationId;

                return InventoryConn.Insert(receivedSerial);
            }
        }

        public static int SaveReceivedNoPoSerial(ReceivedNoPoSerial receivedSerial)
        {
            lock (locker)
            {
                return InventoryConn.Insert(receivedSerial);
            }
        }
    }
}
