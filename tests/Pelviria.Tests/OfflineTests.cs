using System;
using System.Collections.Generic;
using System.Linq;
using Headless;
using Pelviria.Lang;
using Pelviria.Rest;
using Pelviria.Views.Elements.DataLists.Cells;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;
using static Pelviria.Tests.Harness;

namespace Pelviria.Tests
{
	public class OfflineTests
	{
		[Fact]
		public void WorkOfflineAndCatchUp()
		{
			var server = new Server();
			try
			{
				// SN-1001 is reserved for an order at the office.
				server.Execute("update serials set reservefororderid = 7002 where serialno = 'SN-1001'");
				Start(server);
				var home = Login("admin", "admin123");

				// The server can't be reached while the phone has a network: the inventory comes
				// from the phone, and the stock adjustment is kept for later.
				server.Dispose();
				var inventory = InventoryTests.OpenInventory(home);
				InventoryTests.Search(inventory, "BULK-007");
				Assert.Equal(10, Ui.Run(() => InventoryTests.Shown(InventoryList.InventoryListView.Table)[0].InStock));
				Ui.Run(() => InventoryList.InventoryListView.Table.NotifyRowTapped(0, null));
				Assert.Equal(new[] { "Aisle A Qty: 10" }, InventoryTests.Rows());
				var adjust = InventoryTests.OpenRow("Aisle A");
				InventoryTests.Loaded(adjust);
				Type(adjust, e => e.AutomationId == "foundEntry", "7");
				Type(adjust, e => e.AutomationId == "damagedEntry", "1");
				Click(adjust, App.GetString("Submit"));
				WaitPage("PopupElement");
				Click(Ui.Run(() => Top), "Close");
				WaitFor<InventoryList>();
				// The phone offers the scanner's serials in stock, not the reserved one.
				InventoryTests.Search(inventory, "SCAN-004");
				Ui.Run(() => InventoryList.InventoryListView.Table.NotifyRowTapped(0, null));
				var serials = Find<ListView>(WaitPage("PopupElement"));
				Assert.Equal("S/N:SN-1002 S/N:SN-1003 S/N:SN-1004 S/N:SN-1005", Ui.Run(() => string.Join(" ", ((IEnumerable<StockAdjustItem>)serials.ItemsSource).Select(r => r.SerialNo))));
				Click(Ui.Run(() => Top), "Close");
				Ui.Run(() => Application.Current.MainPage.SendBackButtonPressed());
				WaitFor<HomePage>();

				// Claim and pick part of an order while the server can't be reached.
				server = new Server(restartOf: server);
				var orders = PickTests.OpenOrders(home);
				var pick = PickTests.OpenOrder<PickCOPage>(orders, "SO-7001");
				server.Dispose();
				Click(pick, App.GetString("Claim"));
				Assert.True(Ui.WaitUntil(() => pick.Title == App.GetString("CurrentlyPicking"), Long));
				TapRow(Find<ListView>(pick), (CustomerOrderItemAllocation i) => i.ItemMaster.SKU == "WIDGET-001");
				PickTests.PickInDialog(pick, "3");
				Click(pick, App.GetString("ConfirmPick"));
				WaitFor<PickingPage>();
				Ui.Run(() => Application.Current.MainPage.SendBackButtonPressed());
				WaitFor<HomePage>();

				// The phone's network goes off: remove a cycle-count location, finalise another (its
				// save tries the queues while still offline) and request a transfer.
				server = new Server(restartOf: server);
				Phone.NetworkAccess = NetworkAccess.None;
				OpenMenu(home, Ui.Run(() => Lexicon.GetConcept("CYCLECOUNT")));
				var counts = WaitFor<CycleCountPage>();
				TapRow(CycleCountPage.CycleCountList.Table, (CycleCount c) => c.CycleCountId == 8001);
				AnswerAlert(App.GetString("Yes"));
				// B-01 is removed with the menu's red cross.
				var detail = CycleCountTests.OpenLocation(counts, "B-01", false);
				Ui.Run(() => ((IMenuItemController)detail.ToolbarItems.First(t => t.ClassId == "Menu")).Activate());
				Tap(Find<Image>(WaitPage("PopupElement"), i => i.Source is FileImageSource f && f.File == "RedX.png"));
				AnswerAlert(App.GetString("Yes"));
				detail = CycleCountTests.OpenLocation(WaitFor<CycleCountPage>(), "A-02", true);
				CycleCountTests.Count(detail, "WIDGET-001", "9", null);
				CycleCountTests.Count(detail, "MILK-003", "20", null);
				CycleCountTests.Finalise(detail, null);
				WaitFor<CycleCountPage>();
				Ui.Run(() => Application.Current.MainPage.SendBackButtonPressed());
				WaitFor<HomePage>();

				OpenMenu(home, "Request Warehouse Transfer");
				var requests = WaitFor<TransferOrderRequestPage>();
				// No transfer order comes into this warehouse, so the list shows its empty view.
				Click(Ui.Run(() => (View)Find<CollectionView>(requests).EmptyView), App.GetString("RequestTransfer"));
				var popup = WaitPage("PopupElement");
				Click(popup, App.GetString("Manually"));
				var warehouses = Find<CollectionView>(popup);
				Ui.Run(() => warehouses.SelectedItem = warehouses.ItemsSource.Cast<Data.Warehouse>().Single(w => w.whname == "North Warehouse"));
				Click(popup, App.GetString("Submit"));
				var request = WaitFor<Views.TransferOrderRequestDetailPage>();
				Ui.Run(() => Find<SearchBar>(request, b => b is Elements.ComboBoxEntry).Text = "WIDGET-001");
				NoPOAndTransferRequestTests.SetRequestCount(request, "WIDGET-001", "4");
				Click(request, App.GetString("Submit"));
				WaitFor<TransferOrderRequestPage>();

				// Nothing has reached the server yet.
				Assert.Equal(10, server.Stock(2, 207));
				Assert.Equal(0, server.Scalar<int>("select pickclaimerid from customerorder where customerorderid = 7001"));

				// The network comes back: each reaches the server once and the queues empty.
				Phone.NetworkAccess = NetworkAccess.Internet;
				Assert.True(Ui.WaitUntil(() => server.Stock(2, 207) == 6 && server.Stock(3, 101) == 37
					&& server.Scalar<int>("select completed from cyclecountlocation where cyclecountid = 8001 and invlocationid = 4") == 1
					&& server.Scalar<int>("select removed from cyclecountlocation where cyclecountlocationid = 3") == 1
					&& server.Scalar<int>("select count(*) from transferorder where originwhid = 2 and destinationwhid = 1") == 1, Long),
					$"{server.Stock(2, 207)} {server.Stock(3, 101)}");
				Assert.Equal(1, server.Scalar<int>("select pickclaimerid from customerorder where customerorderid = 7001"));
				Assert.Equal(9, server.Stock(4, 101));
				Assert.True(Ui.WaitUntil(() => Queued() == 0, Long), "still queued: " + Queued());

				Phone.NetworkAccess = NetworkAccess.None;
				Phone.NetworkAccess = NetworkAccess.Internet;
				Ui.WaitIdle();
				Assert.Equal(6, server.Stock(2, 207));
				Assert.Equal(37, server.Stock(3, 101));
				Assert.Equal(1, server.Scalar<int>("select count(*) from transferorder where originwhid = 2 and destinationwhid = 1"));

				// Logged in offline, a delivery received on the phone reaches the server when the network
				// comes back; one received after that and kept through a logout reaches it at the next login.
				Phone.NetworkAccess = NetworkAccess.None;
				OpenMenu(home, App.GetString("Logout"));
				home = Login("admin", "admin123");
				ReceiveCables(home, "20");
				Phone.NetworkAccess = NetworkAccess.Internet;
				Assert.True(Ui.WaitUntil(() => server.Stock(6, 105) == 23, Long), "stock " + server.Stock(6, 105));
				Phone.NetworkAccess = NetworkAccess.None;
				ReceiveCables(home, "5");
				OpenMenu(home, App.GetString("Logout"));
				WaitFor<LoginPage>();
				Phone.NetworkAccess = NetworkAccess.Internet;
				Login("admin", "admin123");
				Assert.Equal(28, server.Stock(6, 105));
			}
			finally
			{
				server.Dispose();
			}
		}

		/// <summary>Receives cables on PO-5002 and returns to the home page.</summary>
		static void ReceiveCables(HomePage home, string qty)
		{
			OpenMenu(home, App.GetString("Receiving"));
			var page = ReceiveTests.OpenOrder("PO-5002");
			ReceiveTests.Receive(page, 0, qty);
			Click(page, "Accept Delivery");
			WaitFor<ReceivePage>();
			Ui.Run(() => Application.Current.MainPage.SendBackButtonPressed());
			WaitFor<HomePage>();
		}

		/// <summary>The rows left in the phone's upload queues.</summary>
		static int Queued() => Ui.Run(() =>
		{
			var db = new SQLite.SQLiteConnection(Data.BaseDataAccess.GetDatabasePath());
			return new[] { "offlineclaims", "customerorderpick", "offlinestockadjustment", "offlinecyclecountitemcount", "cyclecountlocationcomplete", "offlinetransferorderrequest" }
				.Sum(t => db.ExecuteScalar<int>("select count(*) from " + t));
		});
	}
}
