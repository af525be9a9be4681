/*
 * Maps the supplier table for sqlite-net: one supplier with address, contacts, phone numbers,
 * website and account details, linked to a client through clientid.
 */
using SQLite;

namespace Pelviria.Data
{
    [Table("supplier")]
    public class Supplier
    {
        [PrimaryKey, AutoIncrement]
        public int supplierid { get; set; }
        /// <summary>
        /// MaxLength sets the declared column size when sqlite-net creates the table; SQLite itself
        /// does not reject longer text.
        /// </summary>
        [MaxLength(50)]
        public string suppliername { get; set; }
        [MaxLength(50)]
        public string supplieraddress1 { get; set; }
        [MaxLength(50)]
        public string supplieraddress2 { get; set; }
        [MaxLength(30)]
        public string suppliercity { get; set; }
        /// <summary>
        /// Sized for a two-letter state code.
        /// </summary>
        [MaxLength(2)]
        public string supplierstate { get; set; }
        [MaxLength(10)]
        public string supplierzip { get; set; }
        [MaxLength(50)]
        public string suppliercontact1 { get; set; }
        [MaxLength(12)]
        public string supplierphone1 { get; set; }
        [MaxLength(50)]
        public string suppliercontact2 { get; set; }
        [MaxLength(12)]
        public string supplierphone2 { get; set; }
        [MaxLength(12)]
        public string supplierofcphone { get; set; }
        [MaxLength(12)]
        public string supplierfax { get; set; }
        [MaxLength(50)]
        public string supplieremail1 { get; set; }
        [MaxLength(50)]
        public string supplieremail2 { get; set; }
        [MaxLength(100)]
        public string supplierwebsite { get; set; }
        [MaxLength(50)]
        public string supplieraccountno { get; set; }
        [MaxLength(20)]
        public string supplieraccountterms { get; set; }
        public int clientid { get; set; }
    }
}
