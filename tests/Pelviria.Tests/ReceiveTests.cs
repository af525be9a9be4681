/*
 * End-to-end UI tests that drive the app's receiving screens against a test server through the
 * shared harness: they log in, open purchase orders or transfer orders from the receive list, fill
 * each line's dialog or scan items, and then check the phone's local tables and the server's stock
 * and delivery figures. Every test builds its own server, calls Start and then Login before
 * opening any menu, and relies on the seeded ids, item codes and locations. The helpers at the
 * bottom read the order list and the order page's cards, fill and save a line's dialog, and stand
 * in for a hardware scanner by setting a search bar's text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Headless;
using Pelviria.Classes;
using Pelviria.Data;
using Pelviria.Elements;
using Xamarin.Forms;
using Xunit;
using static Pelviria.Tests.Harness;

namespace Pelviria.Tests
{
	public class ReceiveTests
	{
		[Fact]
		public void ReceiveADeliveryAgainstAPurchaseOrderAndSynchronise()
		{
			// The using block disposes the server even when an assertion throws.
			using (var server = new Server())
			{
				Start(server);
				var home = Login("receiver", "receiver123");
				// Taken before anything is received, so the later check measures only this
				// delivery: 20 + 10 + 12 + 2 = 44.
				double stockBefore = server.Scalar<double>("select sum(quantity) from stock where whid = 1");
				OpenMenu(home, App.GetString("Receiving"));
				var receive = WaitFor<ReceivePage>();
				// A camera scan into the search bar filters the list to the order.
				ScanInto(receive, "PO-5001");
				// Polled until it holds, with Long as the limit, instead of read once after the
				// scan.
				Assert.True(Ui.WaitUntil(() => Orders().Count == 1, Long));
				var page = OpenOrder("PO-5001");
				Assert.Equal("Supplier: Acme Supply", Find<Label>(page).Text);
				// One received/expected figure per card. PO-5001 has four lines, expecting 20, 10,
				// 12 and 3.
				Assert.Equal("0/20 0/10 0/12 0/3", Shown(page));

				// Quick Receive takes the rest of the plain line, at the location its card shows.
				ToolbarItem(page, "Quick Receive");
				// The confirmation alert must be answered. Afterwards the first card reads 20/20,
				// as checked after the order is reopened.
				AnswerAlert(App.GetString("Ok"));
				Receive(page, 1, "10", lot: "LOT-Z9");
				// The invoice price differs from the order's for the perishable line.
				Receive(page, 2, "12", expiry: new DateTime(2031, 1, 31), cost: "1.10");
				// Two serials against three expected, which leaves that card at 2/3.
				Receive(page, 3, "2", serials: new[] { "SN-9001", "SN-9002" });
				Click(page, "Accept Delivery");
				WaitFor<ReceivePage>();
				// Local reads the phone's own database. The serials are already stored there
				// before any synchronise.
				Assert.Equal("SN-9001 SN-9002", string.Join(" ", Local<ReceivedSerial>("select * from receivedserial order by serialno").Select(r => r.serialno)));

				page = OpenOrder("PO-5001");
				Assert.Equal("20/20 10/10 12/12 2/3", Shown(page));
				Ui.Run(() => page.Navigation.PopToRootAsync());
				WaitFor<HomePage>();
				// Nothing is checked on the server until the admin page shows "All Done".
				var admin = Synchronise(home);
				Assert.True(Ui.WaitUntil(() => Descendants(admin).OfType<Label>().Any(l => l.Text == "All Done"), Long));

				Assert.Equal("20 10 12 2", string.Join(" ", server.Query<Num>("select delivered as n from poline where pohid = 5001 order by polid").Select(r => r.n)));
				Assert.Equal(stockBefore + 44, server.Scalar<double>("select sum(quantity) from stock where whid = 1"));
				// Stock rows are matched on location, lot, expiry and purchase price, so each line
				// is checked at its own location with its own attributes. The perishable line
				// carries the invoice cost 1.1.
				Assert.Equal(60, server.Scalar<double>("select quantity from stock where invlocationid = 3 and imasterid = 101"));
				Assert.Equal(10, server.Scalar<double>("select quantity from stock where invlocationid = 3 and imasterid = 102 and lotnumber = 'LOT-Z9' and purchasedprice = 19.99"));
				Assert.Equal(12, server.Scalar<double>("select quantity from stock where invlocationid = 4 and imasterid = 103 and expirydate = '2031-01-31' and purchasedprice = 1.1"));
				Assert.Equal(7, server.Scalar<double>("select quantity from stock where invlocationid = 6 and imasterid = 104"));
				Assert.Equal(2, server.Scalar<int>("select count(*) from serials where invlocationid = 6 and serialno in ('SN-9001', 'SN-9002')"));
			}
		}

		[Fact]
		public void ReceiveATransferOrderInTwoParts()
		{
			// Cables go to N-Aisle 1 (12) in this seed.
			using (var server = new Server(SeedWith("(105, 2, 5, 20, 'N-1-01', 13)", "(105, 2, 5, 20, 'N-Aisle 1', 12)")))
			{
				// The cable stock checked after the offline receipt is expected at location 12
				// because of this seed.
				Start(server);
				var home = Login("transfer", "transfer123");
				OpenMenu(home, App.GetString("Receiving"));
				var receive = WaitFor<ReceivePage>();
				// The open transfer orders are fetched by a synchronise.
				ToolbarItem(receive, App.GetString("SyncDatabase"));
				// The transfer orders appear only after the synchronise, so the test waits for
				// 9002 to be listed.
				Assert.True(Ui.WaitUntil(() => Orders().Any(o => o == "TO# 9002"), Long));

				// A line the origin warehouse has not shipped yet.
				var page = OpenOrder("TO# 9001");
				Ui.Run(() => Lines(page).NotifyRowTapped(0, null));
				// AnswerAlert returns the alert's text, which is trimmed before it is compared.
				Assert.Equal("This line is awaiting Shipment from the origin Warehouse.", AnswerAlert(App.GetString("Ok")).Trim());
				Ui.Run(() => page.Navigation.PopAsync());

				page = OpenOrder("TO# 9002");
				Assert.Equal("Warehouse: Main Warehouse", Find<Label>(page).Text);
				// TO# 9002 has three lines, expecting 4, 2 and 1.
				Assert.Equal("0/4 0/2 0/1", Shown(page));
				// Received offline, each line reaches its own location when the network comes back.
				Phone.NetworkAccess = Xamarin.Essentials.NetworkAccess.None;
				Receive(page, 0, "2");
				Receive(page, 1, "2");
				Click(page, "Accept Delivery");
				WaitFor<ReceivePage>();
				Phone.NetworkAccess = Xamarin.Essentials.NetworkAccess.Internet;
				// Delivered reads the server's delivered quantities. On failure the current value
				// is shown as the message.
				Assert.True(Ui.WaitUntil(() => Delivered(server) == "2 2 0", Long), Delivered(server));
				// The two lines were received together, yet each lands at its own location: 13 for
				// the lot item and 12 for the cables.
				Assert.Equal(2, server.Scalar<double>("select quantity from stock where invlocationid = 13 and imasterid = 102 and lotnumber = 'LOT-A1'"));
				Assert.Equal(2, server.Scalar<double>("select quantity from stock where invlocationid = 12 and imasterid = 105"));

				// A synchronise in between sends nothing again.
				Ui.Run(() => receive.Navigation.PopToRootAsync());
				var admin = Synchronise(home);
				Assert.True(Ui.WaitUntil(() => Descendants(admin).OfType<Label>().Any(l => l.Text == "All Done"), Long));
				Ui.WaitIdle();
				Ui.Run(() => admin.Navigation.PopToRootAsync());
				OpenMenu(home, App.GetString("Receiving"));
				page = OpenOrder("TO# 9002");
				// The figures stay at 2 2 0 and not 4 4 0, so the queued receipt was not sent a
				// second time by the synchronise.
				Assert.Equal("2/4 2/2 0/1", Shown(page));
				Assert.Equal("2 2 0", Delivered(server));
				Receive(page, 0, "2");
				Receive(page, 2, "1", serials: new[] { "SN-1006" });
				Click(page, "Accept Delivery");
				WaitFor<ReceivePage>();
				// Adding 2 to the earlier 2 fills the first line. With every line full, the order
				// is marked completed and drops out of the receive list (IndexOf gives -1).
				Assert.Equal("4 2 1", Delivered(server));
				Assert.Equal(1, server.Scalar<int>("select completed from transferorder where transferorderid = 9002"));
				Assert.Equal(4, server.Scalar<double>("select quantity from stock where invlocationid = 13 and imasterid = 102 and lotnumber = 'LOT-A1'"));
				Assert.Equal(3, server.Scalar<double>("select quantity from stock where invlocationid = 13 and imasterid = 104"));
				Assert.Equal(1, server.Scalar<int>("select count(*) from serials where serialno = 'SN-1006' and whid = 2 and invlocationid = 13"));
				Assert.Equal(-1, Orders().IndexOf("TO# 9002"));
			}
		}

		[Fact]
		public void PurchaseOrderSearchSerialsPutawayAndOneToOne()
		{
			using (var server = new Server())
			{
				// The receiver must specify the putaway location.
				server.Execute("update users set specifyputaway = 1 where userloginname = 'receiver'");
				Start(server);
				var home = Login("receiver", "receiver123");
				OpenMenu(home, App.GetString("Receiving"));
				WaitFor<ReceivePage>();
				// A narrower search and then a wider one that matches every order.
				Ui.Run(() => ReceivePage.purchaseOrderSearchBar.Text = "5001");
				Assert.Equal("PO # PO-5001", string.Join(" ", Orders()));
				Ui.Run(() => ReceivePage.purchaseOrderSearchBar.Text = "PO");
				Assert.Equal("PO # PO-5001 PO # PO-5002", string.Join(" ", Orders()));
				var page = OpenOrder("PO-5001");

				// An item that is not on this order opens nothing and stays in the search bar.
				ScanItem("CABLE-005");
				Ui.WaitIdle();
				// The scan matches no line, so the order page stays on top and the text is left in
				// the bar for the user.
				Assert.Same(page, Ui.Run(() => Top));
				Assert.Equal("CABLE-005", Ui.Run(() => ReceivePOPage.itemSearchBar.SearchBar.Text));
				Ui.Run(() => ReceivePOPage.itemSearchBar.SearchBar.Text = "");

				// The item list is usable again once the search bar has lost focus.
				Touch(ReceivePOPage.itemSearchBar.SearchBar, true);
				Assert.False(Ui.Run(() => Enabled(Lines(page))));
				Touch(ReceivePOPage.itemSearchBar.SearchBar, false);
				Assert.True(Ui.Run(() => Enabled(Lines(page))));

				// Serials: one scanned twice and one already on record are refused.
				Ui.Run(() => Lines(page).NotifyRowTapped(3, null));
				var dialog = WaitPage("PopupElement");
				Assert.Equal("Receiving", Ui.Run(() => Find<Picker>(dialog).SelectedItem));
				Ui.Run(() => Find<PickerEntry>(dialog).Text = "2");
				var panel = OpenSerials(dialog);
				// The lower-case serial is accepted, and the test then expects the upper-case one
				// to be refused as a duplicate.
				Type(panel, e => true, "sn-9001");
				Type(panel, e => true, "SN-9001");
				Assert.Equal("Serial Number already scanned.", SerialResult(panel));
				// SN-1001 is already on record, and the test expects the same message for it.
				Type(panel, e => true, "SN-1001");
				Assert.Equal("Serial Number already scanned.", SerialResult(panel));
				// Saved one short, the dialog asks for the rest.
				Click(panel, App.GetString("Close"));
				Assert.True(Ui.WaitUntil(() => Top == dialog, Long));
				Click(dialog, App.GetString("Save"));
				// Two were asked for and one was accepted, so the save is refused and the alert
				// asks for the remaining 1.
				Assert.Equal("Scan 1 Serial Number(s)", AnswerAlert(App.GetString("Ok")).Trim());
				panel = OpenSerials(dialog);
				Type(panel, e => true, "SN-9002");
				Assert.Equal("Serial Number: 2 of 2 Limit reached", SerialResult(panel));
				Click(panel, App.GetString("Close"));
				Assert.True(Ui.WaitUntil(() => Top == dialog, Long));
				Click(dialog, App.GetString("Save"));
				// On failure, the message lists the dialogs logged during the test.
				Assert.True(Ui.WaitUntil(() => Top == page, Long), string.Join(" | ", Dialogs.Log));

				// One-to-one: each scan receives one at once, at the putaway location.
				ToolbarItem(page, App.GetString("EnableOneToOneScanning"));
				ScanItem("012345678905");
				// One scan of this barcode raises the first card from 0/20 to 1/20 without opening
				// a dialog.
				Assert.True(Ui.WaitUntil(() => Cards(page)[0].PercentageComplete == "1/20", Long), string.Join(" | ", Dialogs.Log));
				// The phone's row records quantity 1, location 1 (the putaway location set above)
				// and price 4.5.
				Assert.Equal("1 1 4.5", string.Join(" ", Local<ReceivedItem>("select * from receiveditem").Select(r => $"{r.deliveredquantity} {r.invlocationid} {r.purchasedprice}")));

				Click(page, "Accept Delivery");
				WaitFor<ReceivePage>();
				// The test expects two rows of quantity 1 at location 1 for polid 4.
				Assert.Equal("1 1, 1 1", string.Join(", ", Local<ReceivedItem>("select * from receiveditem where polid = 4").Select(r => $"{r.deliveredquantity} {r.invlocationid}")));
				Assert.Equal("SN-9001 1 SN-9002 1", string.Join(" ", Local<ReceivedSerial>("select * from receivedserial order by serialno").Select(r => $"{r.serialno} {r.invlocationid}")));
			}
		}

		[Fact]
		public void TransferOrderOneToOneScans()
		{
			using (var server = new Server())
			{
				// Without 9001 the phone's row ids of 9002 (1-3) differ from the server's (3-5).
				server.Execute("update transferorder set deleted = 1 where transferorderid = 9001");
				Start(server);
				var home = Login("transfer", "transfer123");
				OpenMenu(home, App.GetString("Receiving"));
				var receive = WaitFor<ReceivePage>();
				ToolbarItem(receive, App.GetString("SyncDatabase"));
				Assert.True(Ui.WaitUntil(() => Orders().Any(o => o == "TO# 9002"), Long));
				var page = OpenOrder("TO# 9002");
				ToolbarItem(page, App.GetString("EnableOneToOneScanning"));

				// Each scan is received on the server at once, and only once, until the line is full.
				for (int n = 1; n <= 4; n++)
				{
					ScanItem("RESIN-002");
					Assert.True(Ui.WaitUntil(() => Shown(page) == n + "/4 0/2 0/1", Long), Shown(page));
					Assert.Equal(n + " 0 0", Delivered(server));
				}
				ScanItem("RESIN-002");
				// A fifth scan on the full line is refused with the FullyReceived alert.
				Assert.Equal(App.GetString("FullyReceived"), AnswerAlert(App.GetString("Ok")).Trim());
				Assert.Equal("4/4 0/2 0/1", Shown(page));
				Click(page, "Accept Delivery");
				// One-to-one scans were already sent, so Accept Delivery has nothing left to
				// receive and reports 0 items.
				Assert.Equal("0 items have been received", AnswerAlert(App.GetString("Ok")).Trim());
				Assert.Equal("4 0 0", Delivered(server));

				// One more saved in the dialog, then the order is deleted at the office: the scan
				// fails and the line keeps its count.
				Receive(page, 1, "1");
				// A dialog save only changes the card. The server still shows 4 0 0.
				Assert.Equal("4/4 1/2 0/1", Shown(page));
				server.Execute("update transferorder set deleted = 1 where transferorderid = 9002");
				ScanItem("CABLE-005");
				// After the order is deleted on the server, the scan's receipt fails with this
				// alert.
				Assert.Equal("this WHTO may not be shipped yet", AnswerAlert(App.GetString("Ok")).Trim());
				Assert.Equal("4/4 1/2 0/1", Shown(page));
				// The failed scan changes neither the card nor the server, and the unit saved in
				// the dialog has not been sent.
				Assert.Equal("4 0 0", Delivered(server));
			}
		}

		// ---- helpers

		public class Num { public double n { get; set; } }

		/// <summary>
		/// Ordered by transferorderitemid so the figures line up with the card order in Shown, for
		/// example "2 2 0".
		/// </summary>
		static string Delivered(Server server) =>
			string.Join(" ", server.Query<Num>("select deliveredquantity as n from transferorderitems where transferorderid = 9002 order by transferorderitemid").Select(r => r.n));

		/// <summary>The orders the receive list shows.</summary>
		static List<string> Orders() =>
			Ui.Run(() => ((IEnumerable)ReceivePage.PurchaseOrdersList.Table.ItemsSource).Cast<Receivable>().Select(r => r.AltId).ToList());

		/// <summary>
		/// Matches by suffix, so "PO-5001" finds "PO # PO-5001" and "TO# 9002" finds itself. It
		/// waits for the list page first, so it can be called right after a navigation.
		/// </summary>
		internal static ReceivePOPage OpenOrder(string altIdEnd)
		{
			WaitFor<ReceivePage>();
			TapRow(ReceivePage.PurchaseOrdersList.Table, (Receivable r) => r.AltId.EndsWith(altIdEnd));
			return WaitFor<ReceivePOPage>();
		}

		/// <summary>
		/// The line list is the ListView whose ItemsSource is a List of ReceivePOViewModel, which
		/// sets it apart from other list views on the page.
		/// </summary>
		static ListView Lines(ReceivePOPage page) =>
			Ui.Run(() => Descendants(page).OfType<ListView>().First(l => l.ItemsSource is List<ReceivePOViewModel>));

		static List<ReceivePOViewModel> Cards(ReceivePOPage page) =>
			Ui.Run(() => ((IEnumerable)Lines(page).ItemsSource).Cast<ReceivePOViewModel>().ToList());

		/// <summary>The received/expected figure of each card.</summary>
		static string Shown(ReceivePOPage page) => string.Join(" ", Cards(page).Select(c => c.PercentageComplete));

		/// <summary>Taps a card and fills and saves its dialog.</summary>
		internal static void Receive(ReceivePOPage page, int row, string qty, string lot = null, DateTime? expiry = null, string[] serials = null, string cost = null)
		{
			var lines = Lines(page);
			// A tap on a disabled list would open no dialog, so this is asserted first, with a
			// clear message.
			Assert.True(Ui.Run(() => Enabled(lines)), "the item list is disabled");
			Ui.Run(() => lines.NotifyRowTapped(row, null));
			var dialog = WaitPage("PopupElement");
			// The quantity is always set. Cost, lot, expiry and serials are filled only when they
			// are given.
			Ui.Run(() => Find<PickerEntry>(dialog).Text = qty);
			if (cost != null)
				Type(dialog, e => e.ClassId == "InputEntry", cost);
			if (lot != null)
				Type(dialog, e => e.ClassId == "Lot Number Entry", lot);
			if (expiry != null)
				Ui.Run(() => Find<DatePicker>(dialog).Date = expiry.Value);
			if (serials != null)
				ScanSerials(dialog, serials);
			Click(dialog, App.GetString("Save"));
			// If a rule refuses the save, the dialog stays on top. The message then includes the
			// dialog log.
			Assert.True(Ui.WaitUntil(() => Top == page, Long), "the dialog stays: " + string.Join(" | ", Dialogs.Log));
		}

		/// <summary>A hardware scanner fills the item search bar.</summary>
		static void ScanItem(string code) => Ui.Run(() => ReceivePOPage.itemSearchBar.SearchBar.Text = code);

		/// <summary>
		/// The result label is taken as the last label on the panel with non-empty text.
		/// </summary>
		static string SerialResult(Page panel) =>
			Ui.Run(() => Descendants(panel).OfType<Label>().Select(l => l.Text).Last(t => !string.IsNullOrEmpty(t)));

		static bool Enabled(VisualElement e)
		{
			// Walks from the element up through its parents, because a disabled ancestor also
			// makes the element unusable.
			for (Element el = e; el != null; el = el.Parent)
				if (el is VisualElement v && !v.IsEnabled)
					return false;
			return true;
		}
	}
}
