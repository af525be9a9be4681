/*
 * Models transfer orders for receiving as JSON. A wrapper holds the orders under the
 * transferOrders key. Each order carries its origin and destination warehouses, draft, completed,
 * deleted and cancelled flags with who and when, tags and item lines. The constructors start every
 * list empty, so code can add to them without checking for null.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Pelviria.Rest
{
	public class TransferOrderReceiveList
	{
		[JsonProperty("transferOrders")]
		public List<TransferOrderReceive> TransferOrderReceives { get; set; }

		public TransferOrderReceiveList()
		{
			TransferOrderReceives = new List<TransferOrderReceive>();
		}
	}

	public class TransferOrderReceive
	{
		[JsonProperty("id")]
		public int TransferOrderId { get; set; }
		[JsonProperty("originWarehouse")]
		public WarehouseMiniNewRest OriginWarehouse { get; set; }
		[JsonProperty("destinationWarehouse")]
		public WarehouseMiniNewRest DestinationWarehouse { get; set; }
		[JsonProperty("draft")]
		public bool Draft { get; set; }
		[JsonProperty("completed")]
		public bool Completed { get; set; }
		/// <summary>
		/// Dates are nullable, so a missing or null JSON value gives null rather than
		/// DateTime.MinValue.
		/// </summary>
		[JsonProperty("requiredBy")]
		public DateTime? RequiredBy { get; set; }
		[JsonProperty("createdDate")]
		public DateTime? CreatedDate { get; set; }
		[JsonProperty("preparedBy")]
		public UserMiniNewRest PreparedBy { get; set; }
		[JsonProperty("preparedDate")]
		public DateTime? PreparedDate { get; set; }
		[JsonProperty("shipVia")]
		public string ShipVia { get; set; }
		[JsonProperty("deleted")]
		public bool Deleted { get; set; }
		[JsonProperty("deletedBy")]
		public UserMiniNewRest DeletedBy { get; set; }
		/// <summary>
		/// Deleted and cancelled flags are plain bools, but the related user and date can still be
		/// null when the JSON leaves them out.
		/// </summary>
		[JsonProperty("deletedDate")]
		public DateTime? DeletedDate { get; set; }
		[JsonProperty("cancelled")]
		public bool Cancelled { get; set; }
		[JsonProperty("cancelledBy")]
		public UserMiniNewRest CancelledBy { get; set; }
		[JsonProperty("cancelledDate")]
		public DateTime? CancelledDate { get; set; }
		[JsonProperty("cancelledReason")]
		public string CancelledReason { get; set; }
		[JsonProperty("notes")]
		public string Notes { get; set; }
		[JsonProperty("tags")]
		public List<Tag> Tags { get; set; }
		[JsonProperty("items")]
		public List<TransferOrderItemReceive> Items { get; set; }
		/// <summary>
		/// This offline id has no JsonProperty attribute and is serialized under its own property
		/// name.
		/// </summary>
		public int OfflineTransferOrderReceiveId { get; set; }

		public TransferOrderReceive()
		{
			Tags = new List<Tag>();
			Items = new List<TransferOrderItemReceive>();
		}
	}

	/// <summary>
	/// For a tag, the JSON key tag fills Name and id fills TagId.
	/// </summary>
	public class Tag
	{
		[JsonProperty("id")]
		public int TagId { get; set; }
		[JsonProperty("tag")]
		public string Name { get; set; }
		[JsonProperty("note")]
		public string Note { get; set; }
	}

}
