/*
 * Finds a unit of measure by exact name in the core database and returns null when none matches;
 * ItemMasterUOMDataAccess relies on that null.
 */
using System.Linq;

namespace Pelviria.Data
{
    public class UnitOfMeasurementDataAccess : CoreDataAccess
    {
        public static UnitOfMeasurement GetByName(string uomName)
        {
            lock(locker)
            {
                return CoreConn.Query<UnitOfMeasurement>("select * from unitofmeasurement where uomname = ?", uomName).FirstOrDefault();
            }
        }
    }
}
