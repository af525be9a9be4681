/*
 * Defines the JSON shapes of a login session response and related bodies. A response holds status
 * and error text and a session, which has an id and a user with roles and warehouse and customer
 * ids. The single sign-on settings arrive under a body key. Core, reference and inventory data
 * each have a descriptor class with the same fields: status, error, database name, its MD5
 * checksum and a changesonly flag.
 */
using Newtonsoft.Json;

namespace Pelviria.Rest
{
	/// <summary>
	/// Login query response can be accessed through this class
	/// </summary>
	public class ZenSessionResponse
	{
		[JsonProperty("error")]
		public string Error { get; set; }
		[JsonProperty("status")]
		public string Status { get; set; }
		[JsonProperty("session")]
		public ZenSession Session { get; set; }
	}

	/// <summary>
	/// The three descriptors are grouped under the keys coredata, referencedata and invdata.
	/// </summary>
	public class ZenDatabases
	{
		[JsonProperty("coredata")]
		public ZenSessionCoreData CoreData { get; set; }
		[JsonProperty("referencedata")]
		public ZenSessionReferenceData ReferenceData { get; set; }
		[JsonProperty("invdata")]
		public ZenSessionInvData InvData { get; set; }
	}

	public class ZenSession
	{
		[JsonProperty("id")]
		public string id { get; set; }
		[JsonProperty("user")]
		public ZenSessionUser user { get; set; }
	}

    public class SSOStatusResponse
    {
		/// <summary>
		/// The settings are nested under body, so Status maps that object and not a status string.
		/// </summary>
		[JsonProperty("body")]
		public SSOStatus Status { get; set; }
	}

	public class SSOStatus
	{
		[JsonProperty("domain")]
		public string Domain { get; set; }
		[JsonProperty("clientid")]
		public string ClientId { get; set; }
		[JsonProperty("organizationid")]
		public string OrganizationId { get; set; }
	}

	public class ZenSessionUser
	{
		[JsonProperty("userid")]
		public string userid { get; set; }
		[JsonProperty("roles")]
		public System.Collections.Generic.List<Roles> Roles { get; set; }

		[JsonProperty("username")]
		public string username { get; set; }
		/// <summary>
		/// whid and customerid are typed as strings, while RoleId in Roles is an int.
		/// </summary>
		[JsonProperty("whid")]
		public string whid { get; set; }
		[JsonProperty("customerid")]
		public string customerid { get; set; }
		/// <summary>
		/// Roles starts as an empty list, so code can loop over it even when the JSON has no roles
		/// key.
		/// </summary>
		public ZenSessionUser()
		{
			this.Roles = new System.Collections.Generic.List<Roles>();
		}
	}

	public class Roles
	{
		[JsonProperty("roleid")]
		public int RoleId { get; set; }
		[JsonProperty("rolecode")]
		public string RoleCode { get; set; }
		[JsonProperty("rolename")]
		public string RoleName { get; set; }
	}

	/// <summary>
	/// Login query response can be accessed through this class
	/// </summary>
	public class ZenSessionCoreData
	{
		[JsonProperty("error")]
		public string Error { get; set; }
		[JsonProperty("status")]
		public string Status { get; set; }
		[JsonProperty("database")]
		public string Database { get; set; }
		/// <summary>
		/// MD5 reads the databaseMD5 key as plain text, and nothing here compares it with a file.
		/// </summary>
		[JsonProperty("databaseMD5")]
		public string MD5 { get; set; }
		/// <summary>
		/// ChangesOnly maps the changesonly flag as a bool, and it is false when the key is absent.
		/// </summary>
		[JsonProperty("changesonly")]
		public bool ChangesOnly { get; set; }
	}
	public class ZenSessionReferenceData
	{
		[JsonProperty("error")]
		public string Error { get; set; }
		[JsonProperty("status")]
		public string Status { get; set; }
		/// <summary>
		/// The reference-data descriptor uses the same keys as the core-data one.
		/// </summary>
		[JsonProperty("database")]
		public string Database { get; set; }
		[JsonProperty("databaseMD5")]
		public string MD5 { get; set; }
		[JsonProperty("changesonly")]
		public bool ChangesOnly { get; set; }
	}
	public class ZenSessionInvData
	{
		[JsonProperty("error")]
		public string Error { get; set; }
		[JsonProperty("status")]
		public string Status { get; set; }
		/// <summary>
		/// The inventory-data descriptor also repeats the same five keys.
		/// </summary>
		[JsonProperty("database")]
		public string Database { get; set; }
		[JsonProperty("databaseMD5")]
		public string MD5 { get; set; }
		[JsonProperty("changesonly")]
		public bool ChangesOnly { get; set; }
	}

}
