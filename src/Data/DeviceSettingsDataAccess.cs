/*
 * Reads and writes the single device settings row, key 1, in the shared base database while
 * holding locker, and defines that row's table mapping. CreateTables seeds the row in a fresh
 * database, and GetDeviceSettings throws if it is missing.
 */
using System;
using SQLite;

namespace Pelviria.Data
{
    public class DeviceSettingsDataAccess : BaseDataAccess
    {
        public DeviceSettingsDataAccess()
        {

        }

        public static DeviceSettings GetDeviceSettings()
        {
            lock (locker)
            {
                return BaseConn.Get<DeviceSettings>(1);
            }
        }

        /// <summary>
        /// Returns the number of rows updated, matched on devicesettinsid, so 0 means no row had
        /// that key.
        /// </summary>
        public static int UpdateSettings(DeviceSettings settings)
        {
            lock (locker)
            {
                int result = BaseConn.Update(settings);
                return result;
            }
        }
    }

    [Table("devicesettings")]
    public class DeviceSettings
    {
        [PrimaryKey, AutoIncrement]
        public int devicesettinsid { get; set; }
        public int lastcompanyid { get; set; }
        public string lastusername { get; set; }
        public string webserviceurl { get; set; }
        public DateTime lastsync { get; set; }
        /// <summary>
        /// The byte flags use 1 for on and 0 for off, matching the defaults CreateTables seeds.
        /// </summary>
        public byte rememberusername { get; set; }

        // these are for the barcode scanning application
        public byte enablebarcodeapplication { get; set; }
        public byte enableonetoonescanning { get; set; }

        // this is for the barcode scanning for transfer orders
        public byte enablepartialorders { get; set; }

        // this was added for the dark mode setting
        public byte enabledarkmode { get; set; }
    }
}
