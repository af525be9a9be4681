/*
 * Maps the local SQLite table itemmasterwh, linking an item and a warehouse id to reorder and par
 * levels and a default location of at most 30 characters.
 */
using SQLite;

namespace Pelviria
{
    [Table("itemmasterwh")]
    public class ItemMasterWh
    {
        [PrimaryKey,AutoIncrement]
        public int imasterwhid { get; set; }
        public int imasterid { get; set; }
        public int warehouseid { get; set; }
        public double reorderlvl { get; set; }
        public double parlevel { get; set; }
        [MaxLength(30)]
        public string defaultloc { get; set; }
        public int imasterwhilid { get; set; }
    }
}
