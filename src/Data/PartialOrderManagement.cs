/*
 * Counts and lists the open customer and transfer orders from the server, and falls back to
 * locally stored orders when an OfflineException is thrown.
 */
using System;
using Pelviria.Rest;
using System.Threading.Tasks;
using System.Collections.Generic;

using Data = Pelviria.Data;

namespace Pelviria.Data {
	static class PartialOrderManagement {
		public static async Task<int> GetNumberOfAllocatedOrders() {
			int count = 0;
			try {
				// With partial orders enabled (setting equal to 1) it counts "open" orders,
				// otherwise "pick" orders. The customer and transfer totals are added, so 3 and 2
				// give 5.
				var COorders = await RestManager.GetCustomerOrdersCountAsync(App.Settings.enablepartialorders == 1 ? "open" : "pick", true);
				var TOorders = await RestManager.GetTransferOrdersCountAysnc(App.Settings.enablepartialorders == 1 ? "open" : "pick", true);
				count = COorders + TOorders;
			} catch (OfflineException) {
				// Only OfflineException is caught here, so any other failure reaches the caller.
				count = OfflineManager.GetOrdersCount();
			}
			return count;
		}

		public static async Task<int> UpdateHomePageCount() {
			return await GetNumberOfAllocatedOrders();
		}

		public static async Task<List<Order>> RemoveUnallocatedOrders(bool includeItems = false, bool includeAllWarehouses = false) {
			List<Rest.CustomerOrder> customerOrders = new List<Rest.CustomerOrder>();
			List<TransferOrder> transferOrders = new List<TransferOrder>();
			List<Order> orders = new List<Order>();
			// Both requests start before either is awaited, so they run at the same time.
			var customerOrdersTask = RestManager.GetCustomerOrdersAsync("open", true, includeItems, includeAllWarehouses);
			var transferOrdersTask = RestManager.GetTransferOrdersAsync("open", true, includeItems, includeAllWarehouses);
			try {
				customerOrders = await customerOrdersTask.ConfigureAwait(false);
				transferOrders = await transferOrdersTask.ConfigureAwait(false);
				// Transfer orders are added before customer orders, and a null list counts as
				// empty.
				foreach (var to in transferOrders ?? new List<TransferOrder>()) {
					orders.Add(new Order(to));
				}
				foreach (var co in customerOrders ?? new List<Rest.CustomerOrder>()) {
					orders.Add(new Order(co));
				}
			} catch (OfflineException) {
				orders = OfflineManager.GetOfflineOrders(false);
			} catch (Exception ex) {
				// On any other error the orders added so far are still returned, which may be
				// none.
				App.ReportException(ex);
			}
			return orders;
		}

	}
}
