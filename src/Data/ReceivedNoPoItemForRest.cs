namespace Pelviria.Data
{
	/// <summary>
	/// A received item together with its serial number, as sent to the service.
	/// </summary>
	public class ReceivedNoPoItemForRest : ReceivedNoPoItem
	{
		/// <summary>
		/// The serial number
		/// </summary>
		public string serialno { get; set; }
		/// <summary>
		/// Location in inventory of the serial number
		/// </summary>
		public int serialinvlocationid { get; set; }
	}
}
