/*
 * Carries an error read from the JSON keys code, message and parameter.
 */
using Newtonsoft.Json;

namespace Pelviria.Rest
{
	public class ErrorResponse
	{
		[JsonProperty("code")]
		public string Code { get; set; }
		[JsonProperty("message")]
		public string Message { get; set; }
		[JsonProperty("parameter")]
		public string Parameter { get; set; }
	}
}
