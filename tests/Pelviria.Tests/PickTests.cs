using System;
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
				Assert.True(Ui.WaitUntil(() => home.ordersReadyValue.Text == "4", Long));
				var list = OpenOrders(home);
				// SO-7003 is claimed by the manager, SO-7005 only partly allocated, SO-7004 in the other warehouse.
				Assert.Equal(new[] { "9001", "SO-7001", "SO-7002" }, Ui.Run(() => list.ItemsSource.Cast<Order>().Select(o => o.OrderNumber).OrderBy(n => n).ToArray()));

				var page = OpenOrder<PickCOPage>(list, "SO-7002");
				Assert.False(Ui.Run(() => Find<Button>(page, b => b.Text == App.GetString("ConfirmPick")).IsEnabled));
				Click(page, App.GetString("Claim"));
				Assert.True(Ui.WaitUntil(() => page.Title == App.GetString("CurrentlyPicking"), Long));
				Assert.Equal(3, server.Scalar<int>("select pickclaimerid from customerorder where customerorderid = 7002"));

				// A widget is not on this order: the scan opens nothing.
				ScanInto(page, "WIDGET-001");
				Ui.WaitIdle();
				Assert.Same(page, Ui.Run(() => Top));

				// One of the three litres of milk, by its UPC; then both scanners with their serials.
				ScanInto(page, "012345678929");
				PickInDialog(page, "1");
				TapLine(page, i => i.Serialized);
				var dialog = Showing<ContentPage>(p => p != page);
				Click(dialog, Ui.Run(() => Descendants(dialog).OfType<Button>().First(b => b.Text.StartsWith("Scan")).Text));
				var serials = Showing<ContentPage>(p => p != dialog);
				Type(serials, e => true, "SN-1001");
				Type(serials, e => true, "sn-1002");
				Click(serials, App.GetString("Close"));
				Assert.True(Ui.WaitUntil(() => Top == dialog, Long));
				Click(dialog, App.GetString("PickAll"));
				Assert.True(Ui.WaitUntil(() => Top == page, Long));
				Click(page, App.GetString("ConfirmPick"));
				WaitFor<PickingPage>();

				Assert.True(Ui.WaitUntil(() => server.Scalar<double>("select allocatedquantity from customerorderallocation where allocationid = 3") == 0, Long));
				Assert.Equal("0 2, 2 1", Rows(server, "select allocatedquantity as a, pickedquantity as b from customerorderallocation where allocationid in (3, 4) order by allocationid"));
				Assert.Equal("2 0, 1 0", Rows(server, "select pickedquantity as a from customerorderitems where customerorderid = 7002 order by customerorderitemid"));
				Assert.Equal(19, server.Scalar<double>("select quantity from stock where stockid = 5"));
				Assert.Equal(3, server.Scalar<double>("select quantity from stock where stockid = 6"));
				Assert.Equal("0 0 SN-1001, 0 0 SN-1002", Rows(server, "select serialno as s from serials where picked = 1 and reservefororderid = 7002 order by serialno"));

				// The rest of the milk: 9 typed is held to the 2 still allocated, and confirmed.
				page = OpenOrder<PickCOPage>(list, "SO-7002");
				Assert.Equal(App.GetString("CurrentlyPicking"), Ui.Run(() => page.Title));
				TapLine(page, i => !i.Serialized);
				dialog = Showing<ContentPage>(p => p != page);
				Type(dialog, e => e is PickerEntry, "9");
				Assert.Equal("2", Ui.Run(() => Find<PickerEntry>(dialog).Text));
				Click(dialog, App.GetString("Pick"));
				string confirmation = AnswerAlert(App.GetString("Yes"));
				Assert.True(confirmation.Contains("2 out of 2?"), confirmation);
				Assert.True(Ui.WaitUntil(() => Top == page, Long));
				Click(page, App.GetString("ConfirmPick"));
				WaitFor<PickingPage>();
				Assert.True(Ui.WaitUntil(() => server.Scalar<string>("select status from customerorder where customerorderid = 7002") == "picked", Long));
				Assert.Equal(17, server.Scalar<double>("select quantity from stock where stockid = 5"));

				// Home: the tile counts one order fewer after a tap; the list (cached for a minute) no longer has it.
				Ui.Run(() => Application.Current.MainPage.SendBackButtonPressed());
				WaitFor<HomePage>();
				var tile = (View)HomePage.ordersReadyLabel.Parent;
				Ui.Run(() => tile.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(tile));
				Assert.True(Ui.WaitUntil(() => home.ordersReadyValue.Text == "3", Long));
				RestManager.FlushCache();
				list = OpenOrders(home);
				Assert.False(Ui.Run(() => list.ItemsSource.Cast<Order>().Any(o => o.OrderNumber == "SO-7002")));
			}
		}

		static void PickInDialog(PickCOPage page, string quantity)
		{
			var dialog = Showing<ContentPage>(p => p != page);
			Type(dialog, e => e is PickerEntry, quantity);
			Click(dialog, App.GetString("Pick"));
			Assert.True(Ui.WaitUntil(() => Top == page, Long));
		}

		static void TapLine(Page page, Func<CustomerOrderItemAllocation, bool> match)
		{
			var items = Find<ListView>(page);
			Ui.Run(() => items.NotifyRowTapped(items.ItemsSource.Cast<CustomerOrderItemAllocation>().ToList().FindIndex(i => match(i)), null));
		}

		static T Showing<T>(Func<T, bool> match) where T : Page
		{
			Assert.True(Ui.WaitUntil(() => Top is T t && match(t), Long), $"the screen shows {Ui.Run(() => Top?.GetType().Name)}; dialogs: {string.Join(" | ", Dialogs.Log)}");
			return Ui.Run(() => (T)Top);
		}

		static ListView OpenOrders(HomePage home)
		{
			var menu = Find<ListView>(home);
			int orders = Ui.Run(() => menu.ItemsSource.Cast<NavigationMenuItem>().ToList().FindIndex(i => i.Name == App.GetString("Orders")));
			Ui.Run(() => menu.NotifyRowTapped(orders, null));
			var list = Find<ListView>(WaitFor<PickingPage>());
			Assert.True(Ui.WaitUntil(() => list.ItemsSource is List<Order> l && l.Count > 0, Long), "no orders listed");
			return list;
		}

		static T OpenOrder<T>(ListView list, string number) where T : Page
		{
			Ui.Run(() => list.NotifyRowTapped(list.ItemsSource.Cast<Order>().ToList().FindIndex(o => o.OrderNumber == number), null));
			var page = WaitFor<T>();
			var items = Find<ListView>(page);
			Assert.True(Ui.WaitUntil(() => items.ItemsSource is System.Collections.IList l && l.Count > 0, Long), "no lines listed");
			return page;
		}

		/// <summary>Holds the barcode before the camera and taps the page's scan icon.</summary>
		static void ScanInto(Page page, string barcode)
		{
			Phone.EnqueueBarcode(barcode);
			var icon = Find<Image>(page, i => (i.Source as FileImageSource)?.File == "BarcodeScan.png");
			Ui.Run(() => icon.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(icon));
		}

		/// <summary>The rows as "a b s" joined by ", " (rounded numbers).</summary>
		static string Rows(Server server, string sql) =>
			string.Join(", ", server.Query<Row>(sql).Select(r => $"{r.a:0.##} {r.b:0.##}" + (r.s == null ? "" : " " + r.s)));

		class Row { public double a { get; set; } public double b { get; set; } public string s { get; set; } }
	}
}
