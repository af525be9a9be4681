/*
 * Finds how many base units one named unit of measure holds for an item, for example 12 when the
 * item's row for that unit has quantity 12. Returns 1 when the unit name or that row is unknown.
 */
using System.Linq;

namespace Pelviria.Data
{
    public class ItemMasterUOMDataAccess : ReferenceDataAccess
    {
        public static int GetMultiplerForBaseUOM(int imasterId, string uomName)
        {
            lock (locker)
            {
                var uom = UnitOfMeasurementDataAccess.GetByName(uomName);

                if(uom == null)
                {
                    return 1;
                }

                var imasterUom = ReferenceConn.Query<ItemMasterUom>("select * from itemmasteruom where imasterid = ? and uomid = ?", imasterId, uom.uomid).FirstOrDefault();

                return imasterUom == null ? 1 : imasterUom.quantity;
            }
        }
    }
}
