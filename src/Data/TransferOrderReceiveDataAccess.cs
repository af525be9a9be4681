/*
 * Converts transfer order receipts, their tags and their items between the REST models and local
 * SQLite rows, and stores, reads, updates and deletes those rows by company. A receipt row gets
 * its OfflineTransferOrderReceiveId on insert. SaveTransferOrderReceive returns that id, and tags
 * and items are then saved with it as their link, so the receipt has to be stored first. Lookups
 * use the server id when it is non-zero and the offline id otherwise. Every database call runs
 * under the shared locker.
 */
using System.Collections.Generic;
using System.Linq;

using SQLite;
using Pelviria.Rest;

namespace Pelviria.Data
{
    public class TransferOrderReceiveDataAccess : BaseDataAccess
    {
        public TransferOrderReceiveDataAccess() : base() { }

        /// <summary>
        /// When an existing row is passed in, its CompanyId and offline id are kept and only the
        /// order fields are overwritten. A new row takes the current company. Both warehouses are
        /// read without a null check.
        /// </summary>
        public static TransferOrderReceiveOffline ConvertTransferOrderReceiveToOffline (TransferOrderReceive order, TransferOrderReceiveOffline offlineOrder = null)
        {
            if (offlineOrder == null)
            {
                offlineOrder = new TransferOrderReceiveOffline();
                offlineOrder.CompanyId = App.Settings.lastcompanyid;
            }

            offlineOrder.TransferOrderId = order.TransferOrderId;
            offlineOrder.OriginWarehouseId = order.OriginWarehouse.WarehouseId;
            offlineOrder.OriginWarehouseName = order.OriginWarehouse.WarehouseName ;
            offlineOrder.DestinationWarehouseId = order.DestinationWarehouse.WarehouseId;
            offlineOrder.DestinationWarehouseName = order.DestinationWarehouse.WarehouseName;
            offlineOrder.Draft = order.Draft;
            offlineOrder.Completed = order.Completed;
            offlineOrder.RequiredBy = order.RequiredBy;
            offlineOrder.CreatedDate = order.CreatedDate;
            // A missing user reference is stored as id 0 with an empty name, because the row holds
            // flat columns and not nested objects.
            offlineOrder.PreparedByUserId = order.PreparedBy == null ? 0 : order.PreparedBy.UserId;
            offlineOrder.PreparedByUserName = order.PreparedBy == null ? "" : order.PreparedBy.UserName;
            offlineOrder.PreparedDate = order.PreparedDate;
            offlineOrder.ShipVia = order.ShipVia;
            offlineOrder.Deleted = order.Deleted;
            offlineOrder.DeletedByUserId = order.DeletedBy == null ? 0 :  order.DeletedBy.UserId;
            offlineOrder.DeletedByUserName = order.DeletedBy == null ? "" : order.DeletedBy.UserName;
            offlineOrder.DeletedDate = order.DeletedDate;
            offlineOrder.Cancelled = order.Cancelled;
            offlineOrder.CancelledByUserId = order.CancelledBy == null ? 0 : order.CancelledBy.UserId;
            offlineOrder.CancelledByUserName = order.CancelledBy == null ? "" : order.CancelledBy.UserName;
            offlineOrder.CancelledDate = order.CancelledDate;
            offlineOrder.CancelledReason = order.CancelledReason;
            offlineOrder.Notes = order.Notes;

            return offlineOrder;
		}

		/// <summary>
		/// User objects are always built, so a user stored as 0 comes back as a UserMiniNewRest
		/// with UserId 0 rather than null. The offline id is carried over so that later updates can
		/// find the row.
		/// </summary>
		public static TransferOrderReceive ConvertOfflineTransferOrderReceiveToRest(TransferOrderReceiveOffline order) {
			return new TransferOrderReceive {
				TransferOrderId = order.TransferOrderId,
				OriginWarehouse = new WarehouseMiniNewRest { WarehouseId = order.OriginWarehouseId, WarehouseName = order.OriginWarehouseName },
				DestinationWarehouse = new WarehouseMiniNewRest { WarehouseId = order.DestinationWarehouseId, WarehouseName = order.DestinationWarehouseName },
				Draft = order.Draft,
				Completed = order.Completed,
				RequiredBy = order.RequiredBy,
				CreatedDate = order.CreatedDate,
				PreparedBy = new UserMiniNewRest { UserId = order.PreparedByUserId, UserName = order.PreparedByUserName },
				PreparedDate = order.PreparedDate,
				ShipVia = order.ShipVia,
				Deleted = order.Deleted,
				DeletedBy = new UserMiniNewRest { UserId = order.DeletedByUserId, UserName = order.DeletedByUserName },
				DeletedDate = order.DeletedDate,
				Cancelled = order.Cancelled,
				CancelledBy = new UserMiniNewRest { UserId = order.CancelledByUserId, UserName = order.CancelledByUserName },
				CancelledDate = order.CancelledDate,
				CancelledReason = order.CancelledReason,
				Notes = order.Notes,
				OfflineTransferOrderReceiveId = order.OfflineTransferOrderReceiveId
			};
		}

        public static TransferOrderReceiveOffline GetOfflineTransferOrderReceive(int transferOrderId, int companyId, int offlineTransferOrderid = 0)
        {
			// A transfer order id of 0 means the receipt has no server id yet, so the offline id
			// selects it instead. For example, (0, 5, 12) filters on OfflineTransferOrderReceiveId
			// = 12, while (40, 5) filters on TransferOrderId = 40.
			var idCheck = transferOrderId == 0 ? $"OfflineTransferOrderReceiveId = {offlineTransferOrderid}" : $"TransferOrderId = {transferOrderId}";
            lock(locker)
            {
					// First throws InvalidOperationException when no row matches.
					return BaseConn.Query<TransferOrderReceiveOffline>($"select * from transferorderreceiveoffline where {idCheck} and CompanyId = {companyId}").First();
            }
        }

		public static List<TransferOrderReceiveOffline> GetOfflineTransferOrderReceives(int companyId) {
			lock (locker) {
				return BaseConn.Query<TransferOrderReceiveOffline>($"select * from transferorderreceiveoffline where CompanyId = {companyId}");
			}
		}
        
        /// <summary>
        /// Only receipts headed for the given destination warehouse are returned, converted to REST
        /// objects.
        /// </summary>
        public static List<TransferOrderReceive> GetTransferOrderReceives(int companyId, int destinationWarehouseId)
        {
            List<TransferOrderReceive> orders = new List<TransferOrderReceive>();

            lock(locker)
            {
                foreach (TransferOrderReceiveOffline order in BaseConn.Query<TransferOrderReceiveOffline>($"select * from transferorderreceiveoffline where CompanyId = {companyId} and DestinationWarehouseId = {destinationWarehouseId}")) {
                    orders.Add(ConvertOfflineTransferOrderReceiveToRest(order));
				}
            }

            return orders;
        }

        public static int SaveTransferOrderReceive(TransferOrderReceive order)
        {
            lock(locker)
            {
                TransferOrderReceiveOffline offlineOrder = ConvertTransferOrderReceiveToOffline(order);

                BaseConn.Insert(offlineOrder);
				// The new id is read back as the row with the highest rowid. The insert and this
				// read share one lock, so no other insert through this class can come between
				// them.
				return BaseConn.Query<TransferOrderReceiveOffline>($"select OfflineTransferOrderReceiveId from transferorderreceiveoffline order by rowid desc limit 1").First().OfflineTransferOrderReceiveId;
            }
        }

        public static void UpdateTransferOrderReceive (TransferOrderReceiveOffline transferOrderReceiveOffline)
        {
            lock(locker)
            {
                BaseConn.Update(transferOrderReceiveOffline);
            }
        }

        public static Tag ConvertOfflineTagToRest (TagOffline tagOffline)
        {
            Tag restTag = new Tag();
            restTag.TagId = tagOffline.TagId;
            restTag.Name = tagOffline.Name;
            restTag.Note = tagOffline.Note;

            return restTag;
        }

        /// <summary>
        /// The TagId filter is always applied. When tagId is 0 the offline tag id is added as well,
        /// so tags that are not yet on the server are told apart by their local id. For example,
        /// tagId 0 and offlineTagId 4 match TagId = 0 and OfflineTagId = 4.
        /// </summary>
        public static TagOffline GetOfflineTag(int tagId, int companyId, int offlineTransferOrderReceiveId, int offlineTagId = 0)
        {
			var offlineIdCheck = tagId == 0 ? $"and OfflineTagId = {offlineTagId}" : "";
            lock(locker)
            {
                return BaseConn.Query<TagOffline>($"select * from tagoffline where TagId = {tagId} and CompanyId = {companyId} and OfflineTransferOrderReceiveId = {offlineTransferOrderReceiveId} {offlineIdCheck}").First();
            }
        }

        /// <summary>
        /// Returns all tags linked to one receipt row, converted to REST tags. An empty list means
        /// there are none.
        /// </summary>
        public static List<Tag> GetTagsForTransferOrderReceive(int companyId, int offlineTransferOrderReceiveId)
        {
            List<Tag> tags = new List<Tag>();

            lock(locker)
            {
                foreach (TagOffline tag in BaseConn.Query<TagOffline>("select * from tagoffline " +
                    $"where CompanyId = {companyId} and OfflineTransferOrderReceiveId = {offlineTransferOrderReceiveId}"))
                {
                    tags.Add(ConvertOfflineTagToRest(tag));
                }

                return tags;
            }
        }

        /// <summary>
        /// The receipt link and company are set only on new rows, so reusing an existing row keeps
        /// its original link.
        /// </summary>
        public static TagOffline ConvertTagToOffline (Tag tag, int offlineTransferOrderReceiveId, TagOffline offlineTag = null)
        {
            if (offlineTag == null)
            {
                offlineTag = new TagOffline();
                offlineTag.OfflineTransferOrderReceiveId = offlineTransferOrderReceiveId;
                offlineTag.CompanyId = App.Settings.lastcompanyid;
            }

            offlineTag.TagId = tag.TagId;
            offlineTag.Name = tag.Name;
            offlineTag.Note = tag.Note;

            return offlineTag;
        }

        /// <summary>
        /// The conversion runs outside the lock because it only builds an object and reads
        /// settings.
        /// </summary>
        public static void SaveTagOffline (Tag tag, int offlineTransferOrderReceiveId)
        {
            TagOffline offlineTag = ConvertTagToOffline(tag, offlineTransferOrderReceiveId);

            lock (locker)
            {
                BaseConn.Insert(offlineTag);
            }
        }

        public static void UpdateTag (TagOffline tag)
        {
            lock (locker)
            {
                BaseConn.Update(tag);
            }
        }

        /// <summary>
        /// Null or empty serial numbers become "", so callers never see null. The offline item id
        /// is copied into both differently cased properties, and the receipt's offline id goes into
        /// OfflineTransferOrderId.
        /// </summary>
        public static TransferOrderItemReceiveExtra ConvertOfflineTransferOrderItemReceiveToRest (TransferOrderItemReceiveOffline order)
        {
            return new TransferOrderItemReceiveExtra(null) {
                TransferOrderItemId = order.TransferOrderItemId,
                ItemId = order.ItemId,
                Sku = order.Sku,
                Description = order.Description,
                Quantity = order.Quantity,
                UOM = order.UOM,
                AllocatedQuantity = order.AllocatedQuantity,
				PickedQuantity = order.PickedQuantity,
				DeliveredQuantity = order.DeliveredQuantity,
                ReceivedQuantity = order.ReceivedQuantity,
                SerialNumbers = string.IsNullOrEmpty(order.SerialNumbers) ? "" : order.SerialNumbers,
                OfflineTransferOrderItemId = order.OfflineTransferOrderItemId,
                OfflineTransferOrderId = order.OfflineTransferOrderReceiveId,
                LocationId = order.LocationId,
                offlineTransferOrderItemId = order.OfflineTransferOrderItemId
            };
        }
        
        public static TransferOrderItemReceiveOffline GetTransferOrderItemReceive(int transferOrderItemId, int companyId, int offlineTransferOrderReceiveId, int offlineTransferOrderItemId = 0)
        {
            // Like the receipt lookup, a server item id of 0 switches the filter to the offline
            // item id. The receipt's offline id always narrows the search, so equal item ids under
            // different receipts do not collide.
            string idCheck = transferOrderItemId == 0 ? $"OfflineTransferOrderItemId = {offlineTransferOrderItemId}" : $"TransferOrderItemId = {transferOrderItemId}";

            lock(locker)
            {
                return BaseConn.Query<TransferOrderItemReceiveOffline>("select * from transferorderitemreceiveoffline " +
                    $"where {idCheck} and CompanyId = {companyId} and OfflineTransferOrderReceiveId = {offlineTransferOrderReceiveId}").First();
            }
        }

		public static List<TransferOrderItemReceiveOffline> GetOfflineTransferOrderItemReceives(int companyId, int offlineTransferOrderReceiveId) {
			lock (locker) {
				return BaseConn.Query<TransferOrderItemReceiveOffline>("select * from transferorderitemreceiveoffline " +
				$"where CompanyId = {companyId} and OfflineTransferOrderReceiveId = {offlineTransferOrderReceiveId}");
			}
		}

        /// <summary>
        /// The extended item objects are added to a list of their base type, so callers of this
        /// method see only the base fields.
        /// </summary>
        public static List<TransferOrderItemReceive> GetTransferOrderItemReceives(int companyId, int offlineTransferOrderReceiveId)
        {
            lock(locker)
            {
                List<TransferOrderItemReceive> items = new List<TransferOrderItemReceive>();
                foreach (TransferOrderItemReceiveOffline item in BaseConn.Query<TransferOrderItemReceiveOffline>("select * from transferorderitemreceiveoffline " +
                    $"where CompanyId = {companyId} and OfflineTransferOrderReceiveId = {offlineTransferOrderReceiveId}"))
                {
                    items.Add(ConvertOfflineTransferOrderItemReceiveToRest(item));
                }

                return items;
            }
        }

        public static List<TransferOrderItemReceiveExtra> GetExtendedTransferOrderItemReceives(int companyId, int offlineTransferOrderReceiveId)
        {
            lock(locker)
            {
                List<TransferOrderItemReceiveExtra> items = new List<TransferOrderItemReceiveExtra>();
                foreach (TransferOrderItemReceiveOffline item in BaseConn.Query<TransferOrderItemReceiveOffline>("select * from transferorderitemreceiveoffline " +
                    $"where CompanyId = {companyId} and OfflineTransferOrderReceiveId = {offlineTransferOrderReceiveId}")) {
                    items.Add(ConvertOfflineTransferOrderItemReceiveToRest(item));
				}

                return items;
            }
        }

        /// <summary>
        /// SerialNumbers is copied as it is, so a null stays null in the row, and the reverse
        /// conversion later turns it into "".
        /// </summary>
        public static TransferOrderItemReceiveOffline ConvertTransferOrderItemReceiveToOffline (TransferOrderItemReceiveExtra item, int offlineTransferOrderReceiveId, TransferOrderItemReceiveOffline offlineItem = null)
        {
            if (offlineItem == null)
            {
                offlineItem = new TransferOrderItemReceiveOffline();
                offlineItem.OfflineTransferOrderReceiveId = offlineTransferOrderReceiveId;
                offlineItem.CompanyId = App.Settings.lastcompanyid;
            }

            offlineItem.TransferOrderItemId = item.TransferOrderItemId;
            offlineItem.ItemId = item.ItemId;
            offlineItem.Sku = item.Sku;
            offlineItem.Description = item.Description;
            offlineItem.Quantity = item.Quantity;
            offlineItem.UOM = item.UOM;
            offlineItem.AllocatedQuantity = item.AllocatedQuantity;
            offlineItem.PickedQuantity = item.PickedQuantity;
            offlineItem.DeliveredQuantity = item.DeliveredQuantity;
            offlineItem.ReceivedQuantity = item.ReceivedQuantity;
            offlineItem.SerialNumbers = item.SerialNumbers;
            offlineItem.LocationId = item.LocationId;

            return offlineItem;
        }

        /// <summary>
        /// Inserts a new row each time and does not look for an existing item first, so to change
        /// an item you get its row and call UpdateTransferOrderItemReceive.
        /// </summary>
        public static void SaveTransferOrderItemReceive (TransferOrderItemReceiveExtra item, int offlineTransferOrderReceiveId)
        {
            TransferOrderItemReceiveOffline offlineItem = ConvertTransferOrderItemReceiveToOffline(item, offlineTransferOrderReceiveId);

            lock (locker)
            {
                BaseConn.Insert(offlineItem);
            }
        }

        public static void UpdateTransferOrderItemReceive (TransferOrderItemReceiveOffline item)
        {
            lock (locker)
            {
                BaseConn.Update(item);
            }
        }

        /// <summary>
        /// Removes the receipt row together with all its tags and items under one lock. Query is
        /// used only to run the delete statements, and the rows it returns are ignored.
        /// </summary>
        public static void DeleteTransferOrderReceiveData(int companyId, int offlineTransferOrderReceiveId)
        {
            lock(locker)
            {
                BaseConn.Query<TransferOrderReceiveOffline>($"delete from transferorderreceiveoffline where CompanyId = {companyId} and OfflineTransferOrderReceiveId = {offlineTransferOrderReceiveId}");
                BaseConn.Query<TagOffline>($"delete from tagoffline where CompanyId = {companyId} and OfflineTransferOrderReceiveId = {offlineTransferOrderReceiveId}");
                BaseConn.Query<TransferOrderItemReceiveOffline>($"delete from transferorderitemreceiveoffline where CompanyId = {companyId} and OfflineTransferOrderReceiveId = {offlineTransferOrderReceiveId}");
            }
        }

        /// <summary>
        /// Deletes a single item of the receipt and leaves the receipt row and its tags in place.
        /// </summary>
        public static void DeleteTransferOrderItemReceiveData(int companyId, int offlineTransferOrderReceiveId, int OfflineTransferOrderItemId)
        {
            lock(locker)
            {
                BaseConn.Query<TransferOrderItemReceiveOffline>($"delete from transferorderitemreceiveoffline where CompanyId = {companyId} and OfflineTransferOrderReceiveId = {offlineTransferOrderReceiveId} and OfflineTransferOrderItemId = {OfflineTransferOrderItemId}");
            }
        }

    }
}
