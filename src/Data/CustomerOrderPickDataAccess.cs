/*
 * Keeps a local SQLite copy of picking work so it can continue without a connection. Pick rows
 * (customerorderpick and their serial rows) are written from REST items, read back grouped per
 * customer order for sending, and removed per order. Claimed customer and transfer orders are
 * copied into offline order, item and serial tables through paired Convert methods that map
 * between nested REST types and flat rows. Every query filters on App.Settings.lastcompanyid, many
 * also on the logged-in user or warehouse, and most methods hold BaseDataAccess.locker around
 * BaseConn. Update methods load the stored row, overwrite it through a Convert call, then write it
 * back.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using SQLite;
using System.Linq.Expressions;
using System.Linq;

using Pelviria.Rest;

namespace Pelviria.Data
{
    /// <summary>
    /// Static helpers over the shared BaseConn connection; the instance constructor holds no state.
    /// </summary>
    public class CustomerOrderPickDataAccess : BaseDataAccess
    {

        public CustomerOrderPickDataAccess()
        {
        }

        /// <summary>
        /// Builds the locally saved picks of the logged-in user in the current company, keyed by
        /// customer order id, one CustomerOrderItemPick per pick row with its serials attached.
        /// Example: rows for orders 7, 7 and 9 give key 7 with two items and key 9 with one.
        /// </summary>
        public static Dictionary<int,List<CustomerOrderItemPick>> GetCustomerOrderPicksForRest()
        {
			List<CustomerOrderPick> customerOrderPicks = new List<CustomerOrderPick>();
			// Only the query runs under the lock; grouping then works on the in-memory list, and
			// each serial lookup takes the lock again itself.
			lock (BaseDataAccess.locker)
			{

				customerOrderPicks = BaseConn
										   .Query<CustomerOrderPick>("select * from customerorderpick where userid = ? and companyid = ? order by customerorderid", App.LoggedInUser.userid, App.Settings.lastcompanyid);
			}

			Dictionary<int,List<CustomerOrderItemPick>> customerOrderPickDict = new Dictionary<int,List<CustomerOrderItemPick>>();
			foreach (CustomerOrderPick pick in customerOrderPicks)
			{
				// The list for an order id is created the first time that id appears, so grouping
				// does not rely on the sort order of the query.
				if (!customerOrderPickDict.ContainsKey(pick.customerorderid))
				{
					customerOrderPickDict.Add(pick.customerorderid, new List<CustomerOrderItemPick>());
				}

				CustomerOrderItemPick itemPick = new CustomerOrderItemPick(pick);
				// Serials are matched by item id and location id within the current company, not
				// by customer order id; with no matching rows an empty list is assigned.
				List<string> serials = GetSerialsForCustomerOrderPickItem(itemPick.CustomerOrderItemId, itemPick.LocationId);
				if (serials != null)
				{
					itemPick.Serials = serials;
				}

				customerOrderPickDict[pick.customerorderid].Add(itemPick);
			}

			return customerOrderPickDict;
		}

		/// <summary>
		/// Returns the serial strings recorded for one item at one location in the current company,
		/// or an empty list when none exist.
		/// </summary>
		public static List<string> GetSerialsForCustomerOrderPickItem(int customerOrderItemId, int locationId)
		{
			lock (BaseDataAccess.locker)
			{
				// Only the serial column is selected, so the other properties of each
				// CustomerOrderPickSerial stay at their defaults and only serial is read below.
				var customerOrderPickSerials = BaseConn.Query<CustomerOrderPickSerial>("select serial from customerorderpickserial where customerorderitemid = ? and locationid = ? and companyid = ?", customerOrderItemId, locationId, App.Settings.lastcompanyid);
				List<string> serials = new List<string>();
				foreach (CustomerOrderPickSerial serial in customerOrderPickSerials)
				{
					serials.Add(serial.serial);
				}

				return serials;
			}
		}


		/// <summary>
		/// Inserts one customerorderpick row per item, stamped with the logged-in user and current
		/// company, plus one customerorderpickserial row per serial. It only inserts and never
		/// looks for rows already stored for the order; RemoveCustomerOrderPickById clears them.
		/// </summary>
		public static void SaveCustomerOrderPickFromRest(int customerOrderId, List<CustomerOrderItemPick> items)
		{
			
			lock (BaseDataAccess.locker)
			{
				foreach (CustomerOrderItemPick item in items)
				{
					CustomerOrderPick customerOrderPick = new CustomerOrderPick();
					customerOrderPick.userid = App.LoggedInUser.userid;
					customerOrderPick.customerorderid = customerOrderId;
					customerOrderPick.customerorderitemid = item.CustomerOrderItemId;
					customerOrderPick.locationid = item.LocationId;
					customerOrderPick.lotnumber = item.LotNumber;
					customerOrderPick.expirationdate = item.ExpirationDate;
					customerOrderPick.quantity = item.Quantity;
					customerOrderPick.companyid = App.Settings.lastcompanyid;

					BaseConn.Insert(customerOrderPick);

					// Serials must not be null because Count is read; an empty list writes only
					// the pick row.
					if (item.Serials.Count > 0)
					{
						foreach (string serial in item.Serials)
						{
							CustomerOrderPickSerial s = new CustomerOrderPickSerial();
							s.customerorderid = customerOrderId;
							s.customerorderitemid = item.CustomerOrderItemId;
							s.locationid = item.LocationId;
							s.serial = serial;
							// The serial row takes its company from the pick row, so both share
							// the company id that RemoveCustomerOrderPickById later filters on.
							s.companyid = customerOrderPick.companyid;
							BaseConn.Insert(s);
						}
					}
				}
			}
		}

		/// <summary>
		/// Copies a claimed customer order, its allocated items and any serials into the offline
		/// tables under one lock. Serials are tagged with the customer order id and a transfer id
		/// of 0, which is how GetAvailableOfflineCustomerOrderSerials and
		/// DeleteClaimedCustomerOrderOfflineById find them.
		/// </summary>
		public static void SaveClaimedCustomerOrderOffline(Order order, List<CustomerOrderItemAllocation> items, List<Rest.Serial> serials = null)
		{
			// Conversion only builds an object, so it runs before the lock; the row's CompanyId
			// comes from settings.
			OfflineOrder c = ConvertOrderToOffline(order);

			lock (BaseDataAccess.locker)
			{
				BaseConn.Insert(c);

				// A null item or serial list skips that part; the order row is inserted in every
				// case.
				if (items != null)
				{
					foreach (CustomerOrderItemAllocation item in items)
					{
						OfflineCustomerOrderItem i = ConvertCustomerOrderItemToOffline(item);
						BaseConn.Insert(i);
					}
				}

				if (serials != null)
				{
					foreach (Rest.Serial serial in serials)
					{
						OfflineSerial s = ConvertSerialToOfflineSerial(serial);
						s.AvailableForCustomerOrderId = order.CustomerOrderId;
						s.AvailableForTransferOrderId = 0;
						BaseConn.Insert(s);
					}
				}
			}
		}

		/// <summary>
		/// Transfer-order counterpart of SaveClaimedCustomerOrderOffline: serials are tagged with
		/// the transfer order id and a customer order id of 0.
		/// </summary>
		public static void SaveClaimedTransferOrderOffline(Order order, List<TransferOrderItemAllocation> items, List<Rest.Serial> serials = null)
		{
			OfflineOrder c = ConvertOrderToOffline(order);

			lock (BaseDataAccess.locker)
			{
				BaseConn.Insert(c);

				if (items != null)
				{
					foreach (TransferOrderItemAllocation item in items)
					{
						OfflineTransferOrderItem i = ConvertTransferOrderItemToOffline(item);
						BaseConn.Insert(i);
					}
				}

				if (serials != null)
				{
					foreach (Rest.Serial serial in serials)
					{
						OfflineSerial s = ConvertSerialToOfflineSerial(serial);
						s.AvailableForCustomerOrderId = 0;
						s.AvailableForTransferOrderId = order.TransferOrderId;
						BaseConn.Insert(s);
					}
				}
			}
		}
		
		/// <summary>
		/// Removes the order row and the given item rows by rebuilding them through the Convert
		/// methods; sqlite-net deletes by primary key, so this matches only when the rebuilt
		/// objects carry the key values of the stored rows. Serial rows are left in place, and
		/// items must not be null.
		/// </summary>
		public static void DeleteClaimedCustomerOrderOffline(Order order, List<CustomerOrderItemAllocation> items)
		{
			OfflineOrder c = ConvertOrderToOffline(order);

			lock (BaseDataAccess.locker)
			{
				BaseConn.Delete(c);

				foreach (CustomerOrderItemAllocation item in items)
				{
					OfflineCustomerOrderItem i = ConvertCustomerOrderItemToOffline(item);
					BaseConn.Delete(i);
				}

			}
		}

		/// <summary>
		/// Transfer-order counterpart of DeleteClaimedCustomerOrderOffline, with the same
		/// primary-key requirement on the rebuilt objects and items not null.
		/// </summary>
		public static void DeleteClaimedTransferOrderOffline(Order order, List<TransferOrderItemAllocation> items)
		{
			OfflineOrder c = ConvertOrderToOffline(order);

			lock (BaseDataAccess.locker)
			{
				BaseConn.Delete(c);

				foreach (TransferOrderItemAllocation item in items)
				{
					OfflineTransferOrderItem i = ConvertTransferOrderItemToOffline(item);
					BaseConn.Delete(i);
				}

			}
		}

		/// <summary>
		/// Removes the order, item and serial rows of one customer order in the current company. An
		/// id of 0 or less does nothing, which keeps the call from matching transfer orders, whose
		/// rows store CustomerOrderId 0.
		/// </summary>
		public static void DeleteClaimedCustomerOrderOfflineById(int customerOrderId)
		{
			lock (BaseDataAccess.locker)
			{
				if (customerOrderId > 0)
				{
					// Query runs the delete statement; the returned list holds no rows and is
					// ignored.
					BaseConn
						.Query<OfflineOrder>("delete from offlineorder where CustomerOrderId = ? and CompanyId = ?", customerOrderId, App.Settings.lastcompanyid);

					BaseConn
						.Query<OfflineCustomerOrderItem>("delete from offlinecustomerorderitem where CustomerOrderId = ? and CompanyId = ?", customerOrderId, App.Settings.lastcompanyid);

					BaseConn
						.Query<OfflineSerial>("delete from offlineserial where AvailableForCustomerOrderId = ? and CompanyId = ?", customerOrderId, App.Settings.lastcompanyid);
				}
			}
		}

		/// <summary>
		/// Mirror of the customer-order delete; the guard keeps an id of 0 from matching
		/// customer-order rows, which store TransferOrderId 0.
		/// </summary>
		public static void DeleteClaimedTransferOrderOfflineById(int transferOrderId)
		{
			lock (BaseDataAccess.locker)
			{
				if (transferOrderId > 0)
				{
					BaseConn
						.Query<OfflineOrder>("delete from offlineorder where TransferOrderId = ? and CompanyId = ?", transferOrderId, App.Settings.lastcompanyid);

					BaseConn
						.Query<OfflineTransferOrderItem>("delete from offlinetransferorderitem where TransferOrderId = ? and CompanyId = ?", transferOrderId, App.Settings.lastcompanyid);

					BaseConn
						.Query<OfflineSerial>("delete from offlineserial where AvailableForTransferOrderId = ? and CompanyId = ?", transferOrderId, App.Settings.lastcompanyid);
				}
			}
		}

		/// <summary>
		/// Empties all four offline tables for every company and user, unlike the ById deletes that
		/// filter by company; the pick tables are not touched.
		/// </summary>
		public static void DeleteAllOfflineOrders()
		{
			lock (BaseDataAccess.locker)
			{
				BaseConn
					.DeleteAll<OfflineOrder>();

				BaseConn
					.DeleteAll<OfflineCustomerOrderItem>();

				BaseConn
					.DeleteAll<OfflineTransferOrderItem>();

				BaseConn
					.DeleteAll<OfflineSerial>();
			}
			
		}
		
		/// <summary>
		/// Returns the stored offline orders of the current company and the logged-in user's
		/// warehouse as Order objects. With the default true only rows with PartiallyAllocated
		/// equal to 0 are included.
		/// </summary>
		public static List<Order> GetOfflineOrders(bool fullyAllocatedOnly = true)
		{
			List<OfflineOrder> offlineOrders = new List<OfflineOrder>();
			List<Order> orders = new List<Order>();

			lock (BaseDataAccess.locker)
			{
				String query = "";

                if (fullyAllocatedOnly)
                {
                    query = string.Format("select * from offlineorder where CompanyId = {0} and WhId = {1} and PartiallyAllocated = 0 order by customerorderid", App.Settings.lastcompanyid, App.LoggedInUser.whid);
                }
                else
                {
                    // Sorting by customerorderid puts rows stored with CustomerOrderId 0, as
                    // transfer orders are, ahead of positive customer order ids.
                    query = string.Format("select * from offlineorder where CompanyId = {0} and WhId = {1} order by customerorderid", App.Settings.lastcompanyid, App.LoggedInUser.whid);
                }


				offlineOrders = BaseConn
					.Query<OfflineOrder>(query);
			}

			if (offlineOrders != null)
			{
				foreach (var o in offlineOrders)
				{
					// Each row is mapped field by field into a new Order, so changes to the
					// returned objects do not reach the database until UpdateOfflineOrder is
					// called.
					Order order = ConvertOfflineToOrder(o);
					orders.Add(order);
				}
			}

			return orders;
		}

		/// <summary>
		/// Finds the stored row for an order: a CustomerOrderId of 0 or less means a transfer order
		/// and selects by TransferOrderId, otherwise by CustomerOrderId. First throws
		/// InvalidOperationException when no row matches, so the order must already be saved; the
		/// method takes no lock itself and its shown callers hold it.
		/// </summary>
		public static OfflineOrder GetOfflineOrder(Order order)
		{
			if(order.CustomerOrderId <= 0)
			{
				return BaseConn
									.Query<OfflineOrder>("select * from offlineorder where transferorderid = ? and CompanyId = ?", order.TransferOrderId, App.Settings.lastcompanyid).First();
			}

			return BaseConn
				.Query<OfflineOrder>("select * from offlineorder where customerorderid = ? and CompanyId = ?", order.CustomerOrderId, App.Settings.lastcompanyid).First();
		}

		/// <summary>
		/// Reloads the stored row and changes only PickClaimerId, so other columns keep their
		/// stored values. Example: a claimerId of 0 makes TransferOrderIsClaimed return false for
		/// that transfer order.
		/// </summary>
		public static void UpdateClaimOnOrder(Order order, int claimerId)
		{
			lock (BaseDataAccess.locker)
			{
				OfflineOrder c = GetOfflineOrder(order);
				c.PickClaimerId = claimerId;
				BaseConn.Update(c);
			}
		}
		
		/// <summary>
		/// Reloads the stored row and overwrites every mapped field from the order; reusing the
		/// loaded object keeps its primary key, so Update writes to the same row rather than
		/// needing a new one.
		/// </summary>
		public static void UpdateOfflineOrder(Order order)
		{
			lock (BaseDataAccess.locker)
			{
				OfflineOrder c = GetOfflineOrder(order);
				c = ConvertOrderToOffline(order, c);
				BaseConn.Update(c);

			}
		}

		/// <summary>
		/// Stores a serial as available to one customer order; the transfer id is set to 0 so
		/// transfer-order lookups skip it.
		/// </summary>
		public static void AddOfflineCustomerOrderSerial(Rest.Serial serial, int coId)
		{
			lock (BaseDataAccess.locker)
			{
				OfflineSerial c = ConvertSerialToOfflineSerial(serial);
				c.AvailableForCustomerOrderId = coId;
				c.AvailableForTransferOrderId = 0;
				BaseConn.Insert(c);
			}
		}

		/// <summary>
		/// Looks up a stored serial by SerialId in the current company; First throws when none
		/// exists.
		/// </summary>
		public static OfflineSerial GetOfflineSerial(int serialId)
		{
			lock (BaseDataAccess.locker)
			{
				return BaseConn
					.Query<OfflineSerial>(string.Format("select * from offlineserial where SerialId = {0} and CompanyId = {1}", serialId, App.Settings.lastcompanyid)).First();
			}
		}

		/// <summary>
		/// Overwrites the stored serial with REST values and reassigns it. With both ids left at
		/// the default 0 the serial matches neither GetAvailableOfflineCustomerOrderSerials nor
		/// GetAvailableOfflineTransferOrderSerials for any positive order id.
		/// </summary>
		public static void UpdateOfflineOrderSerial(Rest.Serial serial, int coId = 0, int toId = 0)
		{
			lock (BaseDataAccess.locker)
			{
				OfflineSerial c = GetOfflineSerial(serial.SerialId);
				c = ConvertSerialToOfflineSerial(serial, c);
				c.AvailableForCustomerOrderId = coId;
				c.AvailableForTransferOrderId = toId;

				BaseConn.Update(c);
			}
		}

		/// <summary>
		/// Stores a serial as available to one transfer order; the customer order id is set to 0 so
		/// customer-order lookups skip it.
		/// </summary>
		public static void AddOfflineTransferOrderSerial(Rest.Serial serial, int toId)
		{
			lock (BaseDataAccess.locker)
			{
				OfflineSerial c = ConvertSerialToOfflineSerial(serial);
				c.AvailableForCustomerOrderId = 0;
				c.AvailableForTransferOrderId = toId;
				BaseConn.Insert(c);
			}
		}

		/// <summary>
		/// Inserts one item row; its CompanyId comes from item.Company rather than settings, and
		/// the read methods filter on the settings company, so the row is read back only when the
		/// two agree.
		/// </summary>
		public static void AddOfflineCustomerOrderItem(CustomerOrderItemAllocation item)
		{
			lock (BaseDataAccess.locker)
			{
				OfflineCustomerOrderItem c = ConvertCustomerOrderItemToOffline(item);
				BaseConn.Insert(c);
			}
		}

		/// <summary>
		/// Looks up one stored customer order item in the current company; First throws when none
		/// exists.
		/// </summary>
		public static OfflineCustomerOrderItem GetOfflineCustomerOrderItemById(int customerOrderItemId)
		{
			lock (BaseDataAccess.locker)
			{
				return BaseConn
					.Query<OfflineCustomerOrderItem>(string.Format("select * from offlinecustomerorderitem where CustomerOrderItemId = {0} and CompanyId = {1}", customerOrderItemId, App.Settings.lastcompanyid)).First();
			}
		}

		/// <summary>
		/// Looks up one stored transfer order item in the current company; First throws when none
		/// exists.
		/// </summary>
		public static OfflineTransferOrderItem GetOfflineTransferOrderItemById(int transferOrderItemId)
		{
			lock (BaseDataAccess.locker)
			{
				return BaseConn
					.Query<OfflineTransferOrderItem>(string.Format("select * from offlinetransferorderitem where TransferOrderItemId = {0} and CompanyId = {1}", transferOrderItemId, App.Settings.lastcompanyid)).First();
			}
		}

		/// <summary>
		/// Loads the stored row by item id, overwrites it in place so its key is kept, then updates
		/// it; the item must already be stored.
		/// </summary>
		public static void UpdateOfflineCustomerOrderItem(CustomerOrderItemAllocation item)
        {
			lock (BaseDataAccess.locker)
			{
				OfflineCustomerOrderItem c = GetOfflineCustomerOrderItemById(item.CustomerOrderItemId);
				c = ConvertCustomerOrderItemToOffline(item, c);
				BaseConn.Update(c);
			}
		}

		/// <summary>
		/// Inserts one transfer order item row, taking CompanyId from item.Company.
		/// </summary>
		public static void AddOfflineTransferOrderItem(TransferOrderItemAllocation item)
		{
			lock (BaseDataAccess.locker)
			{
				OfflineTransferOrderItem c = ConvertTransferOrderItemToOffline(item);
				BaseConn.Insert(c);
			}
		}

		/// <summary>
		/// Loads the stored transfer item by id, overwrites it in place and updates it; the item
		/// must already be stored.
		/// </summary>
		public static void UpdateOfflineTransferOrderItem(TransferOrderItemAllocation item)
		{
			lock (BaseDataAccess.locker)
			{
				OfflineTransferOrderItem c = GetOfflineTransferOrderItemById(item.TransferOrderItemId);
				c = ConvertTransferOrderItemToOffline(item, c);
				BaseConn.Update(c);
			}
		}

		/// <summary>
		/// True when at least one offline order row in the current company has this customer order
		/// id, whoever claimed it.
		/// </summary>
		public static bool IsCustomerOrderSavedOffline(int CustomerOrderId)
		{
			List<OfflineOrder> offlineOrders = new List<OfflineOrder>();
			lock (BaseDataAccess.locker)
			{
				offlineOrders = BaseConn
					.Query<OfflineOrder>("select * from offlineorder where CustomerOrderId = ? and CompanyId = ?", CustomerOrderId, App.Settings.lastcompanyid);
			}

			if (offlineOrders != null && offlineOrders.Count > 0)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// True when at least one offline order row in the current company has this transfer order
		/// id, whoever claimed it.
		/// </summary>
		public static bool IsTransferOrderSavedOffline(int TransferOrderId)
		{
			List<OfflineOrder> offlineOrders = new List<OfflineOrder>();
			lock (BaseDataAccess.locker)
			{
				offlineOrders = BaseConn
					.Query<OfflineOrder>("select * from offlineorder where TransferOrderId = ? and CompanyId = ?", TransferOrderId, App.Settings.lastcompanyid);
			}

			if (offlineOrders != null && offlineOrders.Count > 0)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// A transfer order counts as claimed when its stored PickClaimerId is not 0;
		/// FirstOrDefault makes a missing row return false instead of throwing.
		/// </summary>
		public static bool TransferOrderIsClaimed(int transferOrderId)
		{

			lock (BaseDataAccess.locker)
			{
				OfflineOrder order = BaseConn
					.Query<OfflineOrder>("select * from offlineorder where CompanyId = ? and TransferOrderId = ?", App.Settings.lastcompanyid, transferOrderId)
					.FirstOrDefault();

				if (order != null)
					return order.PickClaimerId != 0;

				return false;
			}
		}

		/// <summary>
		/// Returns orders claimed by the logged-in user in the current company; unlike
		/// GetOfflineOrders there is no warehouse filter.
		/// </summary>
		public static List<Order> GetOfflineClaimedOrders()
		{
			List<OfflineOrder> offlineOrders = new List<OfflineOrder>();
			List<Order> orders = new List<Order>();

			lock (BaseDataAccess.locker)
			{
				offlineOrders = BaseConn
					.Query<OfflineOrder>("select * from offlineorder where PickClaimerId = ? and CompanyId = ? order by customerorderid", App.LoggedInUser.userid, App.Settings.lastcompanyid);
			}

			if (offlineOrders != null)
			{
				foreach (var o in offlineOrders)
				{
					Order order = ConvertOfflineToOrder(o);
					orders.Add(order);
				}
			}

			return orders;
		}

		/// <summary>
		/// Returns stored items of one customer order for the current company and the logged-in
		/// user's warehouse, ordered by location name.
		/// </summary>
		public static List<CustomerOrderItemAllocation> GetOfflineCustomerOrderItems(int customerOrderId)
		{
			List<OfflineCustomerOrderItem> offlineItems = new List<OfflineCustomerOrderItem>();
			List<CustomerOrderItemAllocation> items = new List<CustomerOrderItemAllocation>();

			lock (BaseDataAccess.locker)
			{
				offlineItems = BaseConn
					.Query<OfflineCustomerOrderItem>("select * from offlinecustomerorderitem where CustomerOrderId = ? and CompanyId = ? and WarehouseId = ? order by LocationName ASC", customerOrderId, App.Settings.lastcompanyid, App.LoggedInUser.whid);
			}

			if (offlineItems != null)
			{
				foreach (var i in offlineItems)
				{
					// The converter does not set LineItemQuantity and no column stores it, so it
					// is rebuilt below; for example allocated 3 and picked 2 give 5.
					CustomerOrderItemAllocation item = ConvertOfflineItemToCustomerOrderItem(i);

					// This needs to be set here for offline order inventory
					item.LineItemQuantity = item.AllocatedQuantity + item.PickedQuantity;
					items.Add(item);
				}
			}

			return items;
		}

		/// <summary>
		/// Returns stored items of one transfer order for the current company ordered by location
		/// name; unlike the customer-order version there is no warehouse filter.
		/// </summary>
		public static List<TransferOrderItemAllocation> GetOfflineTransferOrderItems(int transferOrderId)
		{
			List<OfflineTransferOrderItem> offlineItems = new List<OfflineTransferOrderItem>();
			List<TransferOrderItemAllocation> items = new List<TransferOrderItemAllocation>();

			lock (BaseDataAccess.locker)
			{
				offlineItems = BaseConn
					.Query<OfflineTransferOrderItem>("select * from offlinetransferorderitem where TransferOrderId = ? and CompanyId = ? order by LocationName ASC", transferOrderId, App.Settings.lastcompanyid);
			}

			if (offlineItems != null)
			{
				foreach (var i in offlineItems)
				{
					// As for customer items, LineItemQuantity is rebuilt from allocated plus
					// picked quantity because the converter leaves it unset.
					TransferOrderItemAllocation item = ConvertOfflineItemToTransferOrderItem(i);

					// This needs to be set here for offline order inventory
					item.LineItemQuantity = item.AllocatedQuantity + item.PickedQuantity;
					items.Add(item);
				}
			}

			return items;
		}

		/// <summary>
		/// Groups the serials available to one customer order, in the current company and the
		/// logged-in user's warehouse, by item master id and location id. Example: serials A and B
		/// for item 5 at location 2 and C for item 5 at location 3 give (5,2) with A and B and
		/// (5,3) with C.
		/// </summary>
		public static Dictionary<Tuple<int, int>, List<Rest.Serial>> GetAvailableOfflineCustomerOrderSerials(int customerOrderId)
		{
			List<OfflineSerial> offlineSerials = new List<OfflineSerial>();
			List<Rest.Serial> serials = new List<Rest.Serial>();
			Dictionary<Tuple<int, int>, List<Rest.Serial>> serialDictionary = new Dictionary<Tuple<int, int>, List<Rest.Serial>>();

			lock (BaseDataAccess.locker)
			{
				offlineSerials = BaseConn
					.Query<OfflineSerial>("select * from offlineserial where AvailableForCustomerOrderId = ? and CompanyId = ? and WarehouseId = ?", customerOrderId, App.Settings.lastcompanyid, App.LoggedInUser.whid);
			}

			if (offlineSerials != null)
			{
				foreach (var s in offlineSerials)
				{
					Rest.Serial serial = ConvertOfflineSerialToSerial(s);
					serials.Add(serial);
				}

				foreach (var serial in serials)
				{
					// Tuple keys compare by value, so serials with the same item and location pair
					// land in the same list.
					Tuple<int, int> dictionaryKey = new Tuple<int, int>(serial.Item.IMasterId, serial.Location.Id);

					// A one-element list is built on every pass but only stored when the key is
					// new; otherwise the serial is appended to the existing list.
					List<Rest.Serial> serialsPerDictionaryKey = new List<Rest.Serial>();
					serialsPerDictionaryKey.Add(serial);
					if (serialDictionary.ContainsKey(dictionaryKey))
					{
						serialDictionary[dictionaryKey].Add(serial);
					}
					else
					{
						serialDictionary.Add(dictionaryKey, serialsPerDictionaryKey);
					}

				}
			}

			return serialDictionary;
		}

		/// <summary>
		/// Same grouping as the customer-order version for one transfer order, filtered only by
		/// company with no warehouse filter.
		/// </summary>
		public static Dictionary<Tuple<int, int>, List<Rest.Serial>> GetAvailableOfflineTransferOrderSerials(int transferOrderId)
		{
			List<OfflineSerial> offlineSerials = new List<OfflineSerial>();
			List<Rest.Serial> serials = new List<Rest.Serial>();
			Dictionary<Tuple<int, int>, List<Rest.Serial>> serialDictionary = new Dictionary<Tuple<int, int>, List<Rest.Serial>>();

			lock (BaseDataAccess.locker)
			{
				offlineSerials = BaseConn
					.Query<OfflineSerial>("select * from offlineserial where AvailableForTransferOrderId = ? and CompanyId = ?", transferOrderId, App.Settings.lastcompanyid);
			}

			if (offlineSerials != null)
			{
				foreach (var s in offlineSerials)
				{
					Rest.Serial serial = ConvertOfflineSerialToSerial(s);
					serials.Add(serial);
				}

				foreach (var serial in serials)
				{
					Tuple<int, int> dictionaryKey = new Tuple<int, int>(serial.Item.IMasterId, serial.Location.Id);

					List<Rest.Serial> serialsPerDictionaryKey = new List<Rest.Serial>();
					serialsPerDictionaryKey.Add(serial);
					if (serialDictionary.ContainsKey(dictionaryKey))
					{
						serialDictionary[dictionaryKey].Add(serial);
					}
					else
					{
						serialDictionary.Add(dictionaryKey, serialsPerDictionaryKey);
					}

				}
			}

			return serialDictionary;
		}
		
		/// <summary>
		/// Copies order fields into an offline row: pass a loaded row to update it in place and
		/// keep its key, or null to get a new row. CompanyId always comes from settings, not from
		/// the order.
		/// </summary>
		public static OfflineOrder ConvertOrderToOffline(Order order, OfflineOrder offlineOrder = null)
		{
			if (offlineOrder == null)
			{
				offlineOrder = new OfflineOrder();
			}

			offlineOrder.CustomerOrderId        = order.CustomerOrderId;
			offlineOrder.TransferOrderId        = order.TransferOrderId;
			offlineOrder.OrderNumber            = order.OrderNumber;
			offlineOrder.CustomerFullName       = order.CustomerFullName;
			offlineOrder.OrderedDate            = order.OrderedDate;
			offlineOrder.PickClaimerId          = order.PickClaimerId;
			offlineOrder.ColorIndex             = order.ColorIndex;
			offlineOrder.PartiallyAllocated     = order.PartiallyAllocated;
			offlineOrder.CompanyId              = App.Settings.lastcompanyid;
			offlineOrder.PickedCount            = order.PickedCount;
			offlineOrder.DropShipCount          = order.DropShipCount;
			offlineOrder.OrderedCount           = order.OrderedCount;
			offlineOrder.WhId                   = order.WhId;

			return offlineOrder;
		}

		/// <summary>
		/// Inverse of ConvertOrderToOffline, mapping the same fields one to one into a new Order.
		/// </summary>
		public static Order ConvertOfflineToOrder(OfflineOrder offlineOrder)
		{
			Order order = new Order();
			order.CustomerOrderId = offlineOrder.CustomerOrderId;
			order.TransferOrderId = offlineOrder.TransferOrderId;
			order.OrderNumber = offlineOrder.OrderNumber;
			order.CustomerFullName = offlineOrder.CustomerFullName;
			order.OrderedDate = offlineOrder.OrderedDate;
			order.PickClaimerId = offlineOrder.PickClaimerId;
			order.ColorIndex = offlineOrder.ColorIndex;
			order.PartiallyAllocated = offlineOrder.PartiallyAllocated;
			order.PickedCount = offlineOrder.PickedCount;
			order.DropShipCount = offlineOrder.DropShipCount;
			order.OrderedCount = offlineOrder.OrderedCount;
			order.WhId = offlineOrder.WhId;
			return order;
		}

		/// <summary>
		/// Flattens the nested CustomerOrder, Company, ItemMaster, Warehouse and Location objects
		/// into columns, so none of them may be null; a passed row is updated in place and keeps
		/// its key.
		/// </summary>
		public static OfflineCustomerOrderItem ConvertCustomerOrderItemToOffline(CustomerOrderItemAllocation item, OfflineCustomerOrderItem offlineitem = null)
		{
			if (offlineitem == null)
			{
				offlineitem = new OfflineCustomerOrderItem();
			}

			offlineitem.CustomerOrderItemId = item.CustomerOrderItemId;
			offlineitem.CustomerOrderId = item.CustomerOrder.CustomerOrderId;
			offlineitem.CompanyId = item.Company.CompanyId;
			offlineitem.IMasterId = item.ItemMaster.IMasterId;
			offlineitem.SKU = item.ItemMaster.SKU;
			offlineitem.UPC = item.ItemMaster.UPC;
			offlineitem.Description = item.ItemMaster.Description;
			offlineitem.OrderQuantity = item.OrderQuantity;
			offlineitem.OrderUOM = item.OrderUOM;
			offlineitem.Quantity = item.Quantity;
			offlineitem.CustomerPrice = item.CustomerPrice;
			offlineitem.DiscountPercentage = item.DiscountPercentage;
			offlineitem.PartOfKit = item.PartOfKit;
			offlineitem.ColorIndex = item.ColorIndex;
			offlineitem.WarehouseId = item.Warehouse.WarehouseId;
			offlineitem.WarehouseName = item.Warehouse.WarehouseName;
			offlineitem.LocationId = item.Location.Id;
			offlineitem.LocationName = item.Location.Name;
			offlineitem.AllocatedQuantity = item.AllocatedQuantity;
			offlineitem.PickedQuantity = item.PickedQuantity;
			offlineitem.ShippedQuantity = item.ShippedQuantity;
			offlineitem.LotNumber = item.LotNumber;
			offlineitem.ExpirationDate = item.ExpirationDate;
			offlineitem.Serialized = item.Serialized;

			return offlineitem;
        }

		/// <summary>
		/// Rebuilds the nested mini objects holding only the stored fields; LineItemQuantity is
		/// left for the caller to set.
		/// </summary>
		public static CustomerOrderItemAllocation ConvertOfflineItemToCustomerOrderItem(OfflineCustomerOrderItem offlineItem)
        {
			CustomerOrderItemAllocation item = new CustomerOrderItemAllocation();
			CustomerOrderMini customerOrder = new CustomerOrderMini();
			customerOrder.CustomerOrderId = offlineItem.CustomerOrderId; 
			CompanyMini company = new CompanyMini();
			company.CompanyId = offlineItem.CompanyId; 
			ItemMasterMini itemMaster = new ItemMasterMini();
			itemMaster.IMasterId = offlineItem.IMasterId;
			itemMaster.Description = offlineItem.Description;
			itemMaster.SKU = offlineItem.SKU;
			itemMaster.UPC = offlineItem.UPC;
			WarehouseMini warehouse = new WarehouseMini();
			warehouse.WarehouseId = offlineItem.WarehouseId;
			warehouse.WarehouseName = offlineItem.WarehouseName;
			LocationMini location = new LocationMini();
			item.CustomerOrderItemId = offlineItem.CustomerOrderItemId;
			item.CustomerOrder = customerOrder;
			item.Company = company;
			item.ItemMaster = itemMaster;
			item.OrderQuantity = offlineItem.OrderQuantity;
			item.OrderUOM = offlineItem.OrderUOM;
			item.Quantity = offlineItem.Quantity;
			item.CustomerPrice = offlineItem.CustomerPrice;
			item.DiscountPercentage = offlineItem.DiscountPercentage;
			item.PartOfKit = offlineItem.PartOfKit;
			item.ColorIndex = offlineItem.ColorIndex;
			location.Id = offlineItem.LocationId;
			location.Name = offlineItem.LocationName;

			item.Warehouse = warehouse;
			item.Location = location;
			item.AllocatedQuantity = offlineItem.AllocatedQuantity;
			item.PickedQuantity = offlineItem.PickedQuantity;	
			item.ShippedQuantity = offlineItem.ShippedQuantity;	
			item.LotNumber = offlineItem.LotNumber;
			item.ExpirationDate = offlineItem.ExpirationDate;
			item.Serialized = offlineItem.Serialized;
			return item;

        } 
		
		/// <summary>
		/// Transfer counterpart of ConvertCustomerOrderItemToOffline: nested TransferOrder,
		/// Company, ItemMaster, Warehouse and Location must not be null, and a passed row is
		/// updated in place.
		/// </summary>
		public static OfflineTransferOrderItem ConvertTransferOrderItemToOffline(TransferOrderItemAllocation item, OfflineTransferOrderItem offlineitem = null)
		{
			if (offlineitem == null)
			{
				offlineitem = new OfflineTransferOrderItem();
			}

			offlineitem.TransferOrderItemId = item.TransferOrderItemId;
			offlineitem.TransferOrderId = item.TransferOrder.TransferOrderId;
			offlineitem.CompanyId = item.Company.CompanyId;
			offlineitem.IMasterId = item.ItemMaster.IMasterId;
			offlineitem.SKU = item.ItemMaster.SKU;
			offlineitem.UPC = item.ItemMaster.UPC;
			offlineitem.Description = item.ItemMaster.Description;
			offlineitem.Quantity = item.Quantity;
			offlineitem.UOM = item.UOM;	
			offlineitem.ColorIndex = item.ColorIndex;
			offlineitem.WarehouseId = item.Warehouse.WarehouseId;
			offlineitem.WarehouseName = item.Warehouse.WarehouseName;
			offlineitem.LocationId = item.Location.Id;
			offlineitem.LocationName = item.Location.Name;
			offlineitem.AllocatedQuantity = item.AllocatedQuantity;
			offlineitem.PickedQuantity = item.PickedQuantity;
			offlineitem.LotNumber = item.LotNumber;
			offlineitem.ExpirationDate = item.ExpirationDate;
			offlineitem.Serialized = item.Serialized;

			return offlineitem;
		}

		/// <summary>
		/// Rebuilds a transfer allocation with nested mini objects from the stored columns;
		/// LineItemQuantity is left for the caller.
		/// </summary>
		public static TransferOrderItemAllocation ConvertOfflineItemToTransferOrderItem(OfflineTransferOrderItem offlineItem)
        {
			TransferOrderItemAllocation item = new TransferOrderItemAllocation();
			TransferOrderMini transferOrder = new TransferOrderMini();
			transferOrder.TransferOrderId = offlineItem.TransferOrderId;
			CompanyMini company = new CompanyMini();
			company.CompanyId = offlineItem.CompanyId;
			ItemMasterMini itemMaster = new ItemMasterMini();
			itemMaster.IMasterId = offlineItem.IMasterId;
			itemMaster.Description = offlineItem.Description;
			itemMaster.SKU = offlineItem.SKU;
			itemMaster.UPC = offlineItem.UPC;
			WarehouseMini warehouse = new WarehouseMini();
			warehouse.WarehouseId = offlineItem.WarehouseId;
			warehouse.WarehouseName = offlineItem.WarehouseName;
			LocationMini location = new LocationMini();
			location.Id = offlineItem.LocationId;
			location.Name = offlineItem.LocationName;
			item.TransferOrderItemId = offlineItem.TransferOrderItemId;
			item.TransferOrder = transferOrder;
			item.Company = company;
			item.ItemMaster = itemMaster;
			item.UOM = offlineItem.UOM;
			item.Quantity = offlineItem.Quantity;
			item.ColorIndex = offlineItem.ColorIndex;
			item.Warehouse = warehouse;
			item.Location = location;
			item.AllocatedQuantity = offlineItem.AllocatedQuantity;
			item.PickedQuantity = offlineItem.PickedQuantity;
			item.LotNumber = offlineItem.LotNumber;
			item.ExpirationDate = offlineItem.ExpirationDate;
			item.Serialized = offlineItem.Serialized;
			return item;

        }

		/// <summary>
		/// Flattens a REST serial into an offline row; Company, Item, Warehouse and Location must
		/// not be null, and the availability ids are left for the caller to assign.
		/// </summary>
		public static OfflineSerial ConvertSerialToOfflineSerial(Rest.Serial serial, OfflineSerial offlineSerial = null)
		{
			if (offlineSerial == null)
            {
				offlineSerial = new OfflineSerial();
            }

			offlineSerial.SerialId = serial.SerialId;
			offlineSerial.SerialNumber = serial.SerialNumber;
			offlineSerial.ClientId = serial.ClientId;
			offlineSerial.ReserveForOrderId = serial.ReserveForOrderId;
			offlineSerial.ReserveForTransferId = serial.ReserveForTransferId;
			offlineSerial.CompanyId = serial.Company.CompanyId;
			offlineSerial.IMasterId = serial.Item.IMasterId;
			offlineSerial.SKU = serial.Item.SKU;
			offlineSerial.UPC = serial.Item.UPC;
			offlineSerial.Description = serial.Item.Description;
			offlineSerial.WarehouseId = serial.Warehouse.WarehouseId;
			offlineSerial.WarehouseName = serial.Warehouse.WarehouseName;
			offlineSerial.LocationId = serial.Location.Id;
			offlineSerial.LocationName = serial.Location.Name;

			return offlineSerial;
        }

		/// <summary>
		/// Rebuilds a REST serial with nested mini objects; the Available ids are not mapped, since
		/// they live only on the offline row.
		/// </summary>
		public static Rest.Serial ConvertOfflineSerialToSerial(OfflineSerial offlineSerial)
		{
			Rest.Serial serial = new Rest.Serial();
			CompanyMini company = new CompanyMini();
			ItemMasterMini itemMaster = new ItemMasterMini();
			WarehouseMini warehouse = new WarehouseMini();
			LocationMini location = new LocationMini();

			serial.SerialId = offlineSerial.SerialId;
			serial.SerialNumber = offlineSerial.SerialNumber;
			serial.ClientId = offlineSerial.ClientId;
			serial.ReserveForOrderId = offlineSerial.ReserveForOrderId;
			serial.ReserveForTransferId = offlineSerial.ReserveForTransferId;
			company.CompanyId = offlineSerial.CompanyId;
			serial.Company = company;
			itemMaster.IMasterId = offlineSerial.IMasterId;
			itemMaster.SKU = offlineSerial.SKU;
			itemMaster.UPC = offlineSerial.UPC;
			serial.Item = itemMaster;
			serial.Item.Description = offlineSerial.Description;
			warehouse.WarehouseId = offlineSerial.WarehouseId;
			warehouse.WarehouseName = offlineSerial.WarehouseName;
			serial.Warehouse = warehouse;
			location.Id = offlineSerial.LocationId;
			location.Name = offlineSerial.LocationName;
			serial.Location = location;

			return serial;
		}
		
		/// <summary>
		/// Returns the distinct customer order ids with saved picks for the logged-in user in the
		/// current company; only the customerorderid column is selected, so that is the only
		/// property read.
		/// </summary>
		public static HashSet<int> GetPickedCustomerOrderIds()
		{
			lock (BaseDataAccess.locker)
			{
				var customerOrderPicks = BaseConn.Query<CustomerOrderPick>("select distinct customerorderid from customerorderpick where userid = ? and companyid = ?", App.LoggedInUser.userid, App.Settings.lastcompanyid);

                HashSet<int> customerOrderIds = new HashSet<int>();
                foreach (var pick in customerOrderPicks)
                {
                    customerOrderIds.Add(pick.customerorderid);
                }

				return customerOrderIds;
			}
		}

		/// <summary>
		/// True when the serial is recorded on any pick in the current company, regardless of user
		/// or order.
		/// </summary>
		public static bool IsSerialScanned(string serial)
		{
			lock (BaseDataAccess.locker)
			{
				List <CustomerOrderPickSerial> pickSerials = BaseConn.Query<CustomerOrderPickSerial>("select * from customerorderpickserial where serial = ? and companyid = ?", serial, App.Settings.lastcompanyid);
                return (pickSerials.Count != 0);
			}
		}

		/// <summary>
		/// Pick rows are deleted only for the logged-in user, while serial rows are deleted by
		/// order and company alone, so serial rows of that order saved under another user are
		/// removed too.
		/// </summary>
		public static void RemoveCustomerOrderPickById(int customerOrderId)
		{
			lock (BaseDataAccess.locker)
			{
				BaseConn.Execute("delete from customerorderpick where customerorderid = ? and userid = ? and companyid = ?", customerOrderId, App.LoggedInUser.userid, App.Settings.lastcompanyid);
				BaseConn.Execute("delete from customerorderpickserial where customerorderid = ? and companyid = ?", customerOrderId, App.Settings.lastcompanyid);
			}
		}

        
    }
}
