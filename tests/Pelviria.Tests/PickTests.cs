/*
 * Drives the app headlessly against a seeded server to test order picking. Each test starts its
 * own Server, logs in, and works through the home tile, the orders list and a pick page by taps,
 * scans and popup dialogs. It then checks the outcome both on screen and by querying the database
 * directly. The private helpers wrap the recurring steps (open the list, open an order, pick in
 * the popup, claim as another user), and each one waits for the UI before returning. Steps must
 * therefore run in the order shown: a dialog helper expects its popup to be opening, and the list
 * helpers expect the picking page to be on top.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Headless;
using Pelviria.Elements;
using Pelviria.Rest;
using Xamarin.Forms;
using Xunit;
using static Pelviria.Tests.Harness;

namespace Pelviria.Tests
{
	public class PickTests
	{
		[Fact]
		public void PickACustomerOrder()
		{
			using (var server = new Server())
			{
				Start(server);
				var home = Login("picker", "picker123");
				// The tile fills in asynchronously, so its count is polled; 4 ready orders are
				// expected before anything is picked.
				Assert.True(Ui.WaitUntil(() => home.ordersReadyValue.Text == "4", Long));
				var list = OpenOrders(home);
				// SO-7003 is claimed by the manager, SO-7005 only partly allocated, SO-7004 in the other warehouse.
				Assert.Equal(new[] { "9001", "SO-7001", "SO-7002" }, Ui.Run(() => list.ItemsSource.Cast<Order>().Select(o => o.OrderNumber).OrderBy(n => n).ToArray()));

				var page = OpenOrder<PickCOPage>(list, "SO-7002");
				// Confirming must not be possible before this device holds a claim.
				Assert.False(Ui.Run(() => Find<Button>(page, b => b.Text == App.GetString("ConfirmPick")).IsEnabled));
				Click(page, App.GetString("Claim"));
				Assert.True(Ui.WaitUntil(() => page.Title == App.GetString("CurrentlyPicking"), Long));
				// The claim is stored on the order row as the claiming user's id; 3 is the user id
				// whose session the sign-on test counts after logging in as the picker.
				Assert.Equal(3, server.Scalar<int>("select pickclaimerid from customerorder where customerorderid = 7002"));
				// Removing the claim releases it; claim again.
				Click(page, App.GetString("RemoveClaim"));
				Assert.True(Ui.WaitUntil(() => page.Title == App.GetString("ClaimOrder"), Long));
				// After the release the column reads 0 and confirming is disabled again, so
				// releasing fully reverts the claim state.
				Assert.Equal(0, server.Scalar<int>("select pickclaimerid from customerorder where customerorderid = 7002"));
				Assert.False(Ui.Run(() => Find<Button>(page, b => b.Text == App.GetString("ConfirmPick")).IsEnabled));
				Click(page, App.GetString("Claim"));
				Assert.True(Ui.WaitUntil(() => page.Title == App.GetString("CurrentlyPicking"), Long));

				// A widget is not on this order: the scan opens nothing.
				ScanRefused(page, "WIDGET-001");

				// 2.6 of the three litres of milk, by its UPC; then both scanners with their serials.
				ScanInto(page, "012345678929");
				// The UPC scan opened the pick popup for the milk line; 2.6 is picked, leaving 0.4
				// of the 3 allocated.
				PickInDialog(page, "2.6");
				// The serialized row is the scanner line; tapping it opens the popup where serials
				// are scanned.
				TapRow(Find<ListView>(page), (CustomerOrderItemAllocation i) => i.Serialized);
				// The second serial is given in lower case, yet it later reads back as SN-1002
				// among the picked serials, so matching does not depend on case.
				PickAllWithSerials(page, "SN-1001", "sn-1002");
				Click(page, App.GetString("ConfirmPick"));
				// Confirming sends the picks and returns to the orders list.
				WaitFor<PickingPage>();

				// The server applies the pick after the UI returns, so the allocation is polled
				// until it empties before the other columns are read.
				Assert.True(Ui.WaitUntil(() => server.Scalar<double>("select allocatedquantity from customerorderallocation where allocationid = 3") == 0, Long));
				// Allocation 3 (the scanners) has 0 allocated and 2 picked; allocation 4 (the
				// milk) keeps 3 − 2.6 = 0.4 allocated, with 2.6 picked.
				Assert.Equal("0 2, 0.4 2.6", Rows(server, "select allocatedquantity as a, pickedquantity as b from customerorderallocation where allocationid in (3, 4) order by allocationid"));
				// Only column a is selected, so b reads 0 in every row; the items show 2 scanners
				// and 2.6 litres picked.
				Assert.Equal("2 0, 2.6 0", Rows(server, "select pickedquantity as a from customerorderitems where customerorderid = 7002 order by customerorderitemid"));
				// Precision 6 rounds both sides before comparing, because 17.4 reached by
				// subtracting 2.6 need not be exact in floating point.
				Assert.Equal(17.4, server.Scalar<double>("select quantity from stock where stockid = 5"), 6);
				Assert.Equal(3, server.Scalar<double>("select quantity from stock where stockid = 6"));
				// Only s is selected, so each row prints "0 0" before its serial; both serials are
				// marked picked and reserved for order 7002.
				Assert.Equal("0 0 SN-1001, 0 0 SN-1002", Rows(server, "select serialno as s from serials where picked = 1 and reservefororderid = 7002 order by serialno"));
				// The list row is polled until it reflects the confirmed pick.
				Assert.True(Ui.WaitUntil(() => list.ItemsSource.Cast<Order>().Single(o => o.OrderNumber == "SO-7002").PickedCount == 4, Long));

				// The rest of the milk: 9 typed is held to the 0.4 still allocated, and confirmed.
				page = OpenOrder<PickCOPage>(list, "SO-7002");
				// The claim survives the partial confirm, so the order reopens in the picking
				// state.
				Assert.Equal(App.GetString("CurrentlyPicking"), Ui.Run(() => page.Title));
				TapRow(Find<ListView>(page), (CustomerOrderItemAllocation i) => !i.Serialized);
				var dialog = WaitPage("PopupElement");
				Type(dialog, e => e is PickerEntry, "9");
				// The entry holds the typed 9 to the 0.4 still allocated on the milk line.
				Assert.Equal("0.4", Ui.Run(() => Find<PickerEntry>(dialog).Text));
				Click(dialog, App.GetString("Pick"));
				// The pick asks for confirmation; the alert is answered Yes, and its text, which
				// quotes the picked and allocated amounts, is kept to check.
				string confirmation = AnswerAlert(App.GetString("Yes"));
				Assert.True(confirmation.Contains("0.4 out of 0.4?"), confirmation);
				Assert.True(Ui.WaitUntil(() => Top == page, Long));
				Click(page, App.GetString("ConfirmPick"));
				WaitFor<PickingPage>();
				// Once every allocation is picked, the order's status becomes picked.
				Assert.True(Ui.WaitUntil(() => server.Scalar<string>("select status from customerorder where customerorderid = 7002") == "picked", Long));
				// 17.4 − 0.4 = 17 in the milk's stock row.
				Assert.Equal(17, server.Scalar<double>("select quantity from stock where stockid = 5"), 6);

				// Home: the tile counts one order fewer after a tap; the list (cached for a minute) no longer has it.
				Ui.Run(() => Application.Current.MainPage.SendBackButtonPressed());
				WaitFor<HomePage>();
				TapTile(HomePage.ordersReadyLabel);
				// Tapping the tile reloads it; it shows one order fewer than the 4 at the start.
				Assert.True(Ui.WaitUntil(() => home.ordersReadyValue.Text == "3", Long));
				// Without the flush the list would come from the cache and still show SO-7002.
				RestManager.FlushCache();
				list = OpenOrders(home);
				Assert.False(Ui.Run(() => list.ItemsSource.Cast<Order>().Any(o => o.OrderNumber == "SO-7002")));
			}
		}

		[Fact]
		public void PickATransferOrder()
		{
			using (var server = new Server())
			{
				Start(server);
				var home = Login("picker", "picker123");
				var list = OpenOrders(home);
				var page = OpenOrder<PickTOPage>(list, "9001");
				Click(page, App.GetString("Claim"));
				Assert.True(Ui.WaitUntil(() => page.Title == App.GetString("CurrentlyPicking"), Long));
				// The transfer order records its claimer the same way as the customer order.
				Assert.Equal(3, server.Scalar<int>("select pickclaimerid from transferorder where transferorderid = 9001"));

				// The resin is not on this order: the scan opens nothing.
				ScanRefused(page, "012345678912");

				// First go: 4 of the 6 widgets by their typed SKU, and the scanner with its serial.
				var search = Find<SearchBar>(page);
				// Setting the search text as if typed finds the line by its SKU and opens its pick
				// popup, as a scan does.
				Ui.Run(() => search.Text = "WIDGET-001");
				PickInDialog(page, "4");
				TapRow(Find<ListView>(page), (TransferOrderItemAllocation i) => i.Serialized);
				PickAllWithSerials(page, "SN-1003");
				Click(page, App.GetString("ConfirmPick"));
				WaitFor<PickingPage>();
				// Polled as in the customer test, because the server applies the pick after the
				// page returns.
				Assert.True(Ui.WaitUntil(() => server.Scalar<double>("select allocatedquantity from transferorderallocation where allocationid = 2") == 0, Long));
				// Allocation 1 (the widgets) keeps 6 − 4 = 2 with 4 picked; allocation 2 (the
				// scanner) is fully picked at 1.
				Assert.Equal("2 4, 0 1", Rows(server, "select allocatedquantity as a, pickedquantity as b from transferorderallocation where allocationid in (1, 2) order by allocationid"));
				Assert.Equal("4 0, 1 0", Rows(server, "select pickedquantity as a from transferorderitems where transferorderid = 9001 order by transferorderitemid"));
				// Stock rows 1 and 6 now hold 36 and 4.
				Assert.Equal("36 0, 4 0", Rows(server, "select quantity as a from stock where stockid in (1, 6) order by stockid"));
				Assert.Equal("0 0 SN-1003", Rows(server, "select serialno as s from serials where picked = 1 and reservefortransferid = 9001"));

				// Second go: the other 2 widgets.
				page = OpenOrder<PickTOPage>(list, "9001");
				// The widget line is the only non-serialized row.
				TapRow(Find<ListView>(page), (TransferOrderItemAllocation i) => !i.Serialized);
				var dialog = WaitPage("PopupElement");
				// Pick all takes the remaining 2 widgets without a typed quantity.
				Click(dialog, App.GetString("PickAll"));
				Assert.True(Ui.WaitUntil(() => Top == page, Long));
				Click(page, App.GetString("ConfirmPick"));
				WaitFor<PickingPage>();
				Assert.True(Ui.WaitUntil(() => server.Scalar<double>("select allocatedquantity from transferorderallocation where allocationid = 1") == 0, Long));
				Assert.Equal("6 0, 1 0", Rows(server, "select pickedquantity as a from transferorderitems where transferorderid = 9001 order by transferorderitemid"));
				// 36 − 2 = 34.
				Assert.Equal(34, server.Scalar<double>("select quantity from stock where stockid = 1"));

				// Its row is still shown until the list is fetched again; it opens no more.
				TapOrder(list, "9001");
				// The stale row still opens nothing: the server reports the order unallocated, the
				// alert is acknowledged, and the list stays on top.
				string unallocated = AnswerAlert(App.GetString("Ok"));
				Assert.True(unallocated.Contains(App.GetString("OrderUnallocatedBody")), unallocated);
				Assert.IsType<PickingPage>(Ui.Run(() => Top));
				Ui.Run(() => Application.Current.MainPage.SendBackButtonPressed());
				WaitFor<HomePage>();
				RestManager.FlushCache();
				list = OpenOrders(home);
				// The row is matched by TransferOrderId rather than by its number.
				Assert.False(Ui.Run(() => list.ItemsSource.Cast<Order>().Any(o => o.TransferOrderId == 9001)));
			}
		}

		[Fact]
		public void AnOrderClaimedByAnotherUserIsShownAsClaimed()
		{
			using (var server = new Server())
			{
				Start(server);
				// The list is loaded before the manager's claims, so its rows still offer the
				// orders.
				var list = OpenOrders(Login("picker", "picker123"));
				// The manager claims the orders on another device after the list was loaded.
				ClaimAs(server, "MANAGER-KEY-0007", "customerorders/7001");
				TapOrder(list, "SO-7001");
				string claimed = AnswerAlert(App.GetString("Ok"));
				// A stale row is refused when it is tapped, with the server's message, and no pick
				// page opens.
				Assert.True(claimed.Contains("already been claimed by another user"), claimed);
				Assert.IsType<PickingPage>(Ui.Run(() => Top));

				var page = OpenOrder<PickCOPage>(list, "SO-7002");
				// This claim lands after the page opened, so the page still offers Claim.
				ClaimAs(server, "MANAGER-KEY-0007", "customerorders/7002");
				Click(page, App.GetString("Claim"));
				claimed = AnswerAlert(App.GetString("Ok"));
				Assert.True(claimed.Contains(App.GetString("AlreadyClaimed")), claimed);
				// The failed claim leaves the page unclaimed, and the row still holds 7, the id
				// behind the manager's key.
				Assert.Equal(App.GetString("ClaimOrder"), Ui.Run(() => page.Title));
				Assert.False(Ui.Run(() => Find<Button>(page, b => b.Text == App.GetString("ConfirmPick")).IsEnabled));
				Assert.Equal(7, server.Scalar<int>("select pickclaimerid from customerorder where customerorderid = 7002"));

				Click(page, App.GetString("Cancel"));
				WaitFor<PickingPage>();
				var transfer = OpenOrder<PickTOPage>(list, "9001");
				// The same race, this time on a transfer order.
				ClaimAs(server, "MANAGER-KEY-0007", "transferorders/9001");
				Click(transfer, App.GetString("Claim"));
				claimed = AnswerAlert(App.GetString("Ok"));
				Assert.True(claimed.Contains(App.GetString("AlreadyClaimed")), claimed);
				Assert.False(Ui.Run(() => Find<Button>(transfer, b => b.Text == App.GetString("ConfirmPick")).IsEnabled));
			}
		}

		/// <summary>
		/// Expects the pick popup to be opening over the page; it types the quantity into its
		/// PickerEntry, picks, and returns once the popup has closed and the page is on top again.
		/// </summary>
		internal static void PickInDialog(Page page, string quantity)
		{
			var dialog = WaitPage("PopupElement");
			Type(dialog, e => e is PickerEntry, quantity);
			Click(dialog, App.GetString("Pick"));
			Assert.True(Ui.WaitUntil(() => Top == page, Long));
		}

		/// <summary>In the open pick dialog: scans the serials, closes the serial panel and picks all.</summary>
		static void PickAllWithSerials(Page page, params string[] serialNumbers)
		{
			var dialog = WaitPage("PopupElement");
			ScanSerials(dialog, serialNumbers);
			Click(dialog, App.GetString("PickAll"));
			Assert.True(Ui.WaitUntil(() => Top == page, Long));
		}

		/// <summary>
		/// Opens the orders list from the home menu and returns it once at least one order has
		/// loaded; the check passes only when ItemsSource is a List&lt;Order&gt;.
		/// </summary>
		internal static ListView OpenOrders(HomePage home)
		{
			OpenMenu(home, App.GetString("Orders"));
			var list = Find<ListView>(WaitFor<PickingPage>());
			Assert.True(Ui.WaitUntil(() => list.ItemsSource is List<Order> l && l.Count > 0, Long), "no orders listed");
			return list;
		}

		static void TapOrder(ListView list, string number)
		{
			// Waiting for idle first lets pending UI work finish before the row is searched and
			// tapped.
			Ui.WaitIdle();
			TapRow(list, (Order o) => o.OrderNumber == number);
		}

		/// <summary>
		/// Opens the page of type T for the numbered order and waits until its line list has rows;
		/// T must match the order's kind (PickCOPage or PickTOPage), or the wait fails.
		/// </summary>
		internal static T OpenOrder<T>(ListView list, string number) where T : Page
		{
			TapOrder(list, number);
			var page = WaitFor<T>();
			var items = Find<ListView>(page);
			Assert.True(Ui.WaitUntil(() => items.ItemsSource is System.Collections.IList l && l.Count > 0, Long), "no lines listed");
			return page;
		}

		/// <summary>Scans a barcode that the page refuses: it stays in the search bar and no dialog opens.</summary>
		static void ScanRefused(Page page, string barcode)
		{
			ScanInto(page, barcode);
			var search = Find<SearchBar>(page);
			// The barcode staying in the search bar shows that no line matched it.
			Assert.True(Ui.WaitUntil(() => search.Text == barcode, Long));
			// The idle wait gives any dialog time to appear before the check that the page is
			// still on top.
			Ui.WaitIdle();
			Assert.Same(page, Ui.Run(() => Top));
		}

		/// <summary>Another user claims the order through the server (PUT .../claim).</summary>
		static void ClaimAs(Server server, string secureKey, string order)
		{
			// The request goes straight to the server's REST endpoint, authenticated by the
			// SecureKey header; blocking on Result ensures the claim is in place before the test
			// goes on.
			using (var http = new HttpClient())
			{
				var request = new HttpRequestMessage(HttpMethod.Put, server.Url + "/services/rest/" + order + "/claim");
				request.Headers.Add("SecureKey", secureKey);
				Assert.True(http.SendAsync(request).Result.IsSuccessStatusCode);
			}
		}

		/// <summary>The rows as "a b s" joined by ", " (rounded numbers).</summary>
		static string Rows(Server server, string sql) =>
			string.Join(", ", server.Query<Row>(sql).Select(r => $"{r.a:0.##} {r.b:0.##}" + (r.s == null ? "" : " " + r.s)));

		/// <summary>
		/// The property names match the column aliases a, b and s used in the queries; columns not
		/// selected keep their default of 0 or null, and a null s is left out of the text.
		/// </summary>
		class Row { public double a { get; set; } public double b { get; set; } public string s { get; set; } }
	}
}
