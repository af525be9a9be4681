using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Headless;
using Pelviria.Rest;
using Pelviria.Views.Elements.DataLists.Cells;
using Xamarin.Forms;
using Xunit;
using static Pelviria.Tests.Harness;

namespace Pelviria.Tests
{
	public class InventoryTests
	{
		[Fact]
		public void BrowseSearchAndAdjustStock()
		{
			using (var server = new Server())
			{
				Start(server);
				var list = OpenInventory(Login("admin", "admin123"));
				var table = InventoryList.InventoryListView.Table;

				// 60 items in stock: the first 50, then the next page.
				Assert.True(Ui.WaitUntil(() => Shown(table).Count == 50, Long));
				Assert.Equal("BULK-001", Ui.Run(() => Shown(table)[0].SKU));
				Click(list, "Next 50");
				Assert.True(Ui.WaitUntil(() => Shown(table).Count == 10, Long));
				Assert.Equal(new[] { "BULK-051", "BULK-052", "BULK-053", "BULK-054", "BULK-055", "CABLE-005", "MILK-003", "RESIN-002", "SCAN-004", "WIDGET-001" },
					Ui.Run(() => Shown(table).Select(i => i.SKU).ToArray()));

				// A search for 55 shows their first 50; emptied, the list's first 50 show again.
				Ui.Run(() => Find<SearchBar>(list).Text = "bulk");
				Assert.True(Ui.WaitUntil(() => Shown(table).Count == 50, Long));
				Ui.Run(() => Find<SearchBar>(list).Text = "");
				Assert.True(Ui.WaitUntil(() => Shown(table).Count == 50, Long), "shown: " + Shown(table).Count);

				// Search one by SKU and open its stock per location, as the server holds it.
				Search(list, "BULK-007");
				Assert.Equal(10, Ui.Run(() => Shown(table)[0].InStock));
				Ui.Run(() => table.NotifyRowTapped(0, null));
				Assert.Equal(new[] { "Aisle A Qty: 10" }, Rows());

				// Adjust the row: found 7, damaged 1 leaves 6 on hand, at the server and on reopening.
				var adjust = OpenRow("Aisle A");
				Type(adjust, e => e.AutomationId == "foundEntry", "7");
				Type(adjust, e => e.AutomationId == "damagedEntry", "1");
				Loaded(adjust);
				SubmitAndSync(adjust);
				WaitPage("PopupElement");
				Assert.Equal(6, server.Scalar<double>("select quantity from stock where imasterid = 207 and invlocationid = 2"));
				Assert.Equal(new[] { "Aisle A Qty: 6" }, Rows());
				Assert.Equal(6, Ui.Run(() => Shown(table)[0].InStock));
				Click(Ui.Run(() => Top), "Close");
				WaitFor<InventoryList>();
				Ui.Run(() => table.NotifyRowTapped(0, null));
				Assert.Equal(new[] { "Aisle A Qty: 6" }, Rows());
				Click(Ui.Run(() => Top), "Close");

				// Add an unexpected lot-tracked item at a location.
				WaitFor<InventoryList>();
				Search(list, "RESIN-002");
				Ui.Run(() => table.NotifyRowTapped(0, null));
				Rows();
				Click(Ui.Run(() => Top), "Add Unexpected Item");
				var unexpected = WaitPage("StockAdjustPage");
				// Part of a name lists the locations that hold it.
				Type(unexpected, e => e.AutomationId == "locationSearchBar", "aisle");
				Assert.Equal("Aisle A Aisle B", Ui.Run(() => string.Join(" ", (Find<ListView>(unexpected, l => l.ItemsSource is IEnumerable<Data.InvLocation>).ItemsSource as IEnumerable<Data.InvLocation>).Select(l => l.ilname))));
				Type(unexpected, e => e.AutomationId == "locationSearchBar", "Aisle B");
				Type(unexpected, e => e.AutomationId == "lotOrSerialEntry", "LOT-NEW");
				Type(unexpected, e => e.AutomationId == "foundEntry", "4");
				Loaded(unexpected);
				SubmitAndSync(unexpected);
				WaitPage("PopupElement");
				Assert.Equal(4, server.Scalar<double>("select quantity from stock where imasterid = 102 and invlocationid = 5 and lotnumber = 'LOT-NEW'"));
				Assert.True(Rows().Any(r => r == "Aisle B Qty: 4"));
				// A second lot there is added once; adding it again is refused.
				Page AddLotTwo()
				{
					Click(Ui.Run(() => Top), "Add Unexpected Item");
					var page = WaitPage("StockAdjustPage");
					Type(page, e => e.AutomationId == "locationSearchBar", "Aisle B");
					Type(page, e => e.AutomationId == "lotOrSerialEntry", "LOT-TWO");
					Type(page, e => e.AutomationId == "foundEntry", "2");
					Loaded(page);
					return page;
				}
				SubmitAndSync(AddLotTwo());
				WaitPage("PopupElement");
				unexpected = AddLotTwo();
				Click(unexpected, App.GetString("Submit"));
				Assert.True(AnswerAlert("Ok").Contains("The item already exists."));
				Click(unexpected, App.GetString("Cancel"));
				WaitPage("PopupElement");
				Assert.Equal(2, server.Scalar<double>("select sum(quantity) from stock where imasterid = 102 and invlocationid = 5 and lotnumber = 'LOT-TWO'"));

				// Stock the server gained after the phone's download is held once on the phone, however
				// often the item's locations are opened.
				server.Execute("insert into stock (whid, invlocationid, imasterid, quantity) values (1, 5, 245, 6)");
				for (int i = 0; i < 2; i++)
				{
					Click(Ui.Run(() => Top), "Close");
					WaitFor<InventoryList>();
					Search(list, "BULK-045");
					Ui.Run(() => table.NotifyRowTapped(0, null));
					Assert.Equal(new[] { "Aisle A Qty: 10", "Aisle B Qty: 6" }, Rows());
				}
				Assert.Equal(16, Local<Data.InvItem>("select * from invitems where imasterid = 245").Sum(i => i.stockquantity));
			}
		}

		[Fact]
		public void AdjustmentsAreRefusedUnderAnActiveCountAndWithoutTheRole()
		{
			using (var server = new Server())
			{
				// A-01 is in the open cycle count 8001: the adjustment is refused and nothing changes.
				Start(server);
				var home = Login("admin", "admin123");
				var list = OpenInventory(home);
				var table = InventoryList.InventoryListView.Table;
				Search(list, "WIDGET-001");
				Ui.Run(() => table.NotifyRowTapped(0, null));
				Assert.Equal(new[] { "A-01 Qty: 40", "A-02 Qty: 10" }, Rows());
				var adjust = OpenRow("A-01");
				Type(adjust, e => e.AutomationId == "foundEntry", "7");
				Loaded(adjust);
				Click(adjust, App.GetString("Submit"));
				string alert = AnswerAlert(App.GetString("Ok"));
				Assert.True(alert.Contains("The stock adjustment could not be saved.") && alert.Contains("This Location is in an active cycle count."), alert);
				Assert.Equal("StockAdjustPage", Ui.Run(() => Top.GetType().Name));
				Assert.Equal(40, server.Scalar<double>("select quantity from stock where stockid = 1"));
				Assert.Equal(0, server.Scalar<int>("select count(*) from stockadjustment"));

				// View Inventory only: the stock shows, but no row opens an adjustment and there is
				// no Add Unexpected Item.
				Start(server);
				list = OpenInventory(Login("viewer", "viewer123"));
				table = InventoryList.InventoryListView.Table;
				Search(list, "WIDGET-001");
				Ui.Run(() => table.NotifyRowTapped(0, null));
				Assert.Equal(new[] { "A-01 Qty: 40", "A-02 Qty: 10" }, Rows());
				var dialog = Ui.Run(() => Top);
				Assert.False(Ui.Run(() => Descendants(dialog).OfType<Button>().Any(b => b.Text == "Add Unexpected Item")));
				var stockList = Find<ListView>(dialog);
				Ui.Run(() => stockList.NotifyRowTapped(0, null));
				Ui.WaitIdle();
				Assert.Same(dialog, Ui.Run(() => Top));
			}
		}

		// ---- helpers

		internal static InventoryList OpenInventory(HomePage home)
		{
			OpenMenu(home, App.GetString("ViewInventory"));
			return WaitFor<InventoryList>();
		}

		internal static List<InventoryItem> Shown(ListView table) => (table.ItemsSource as IEnumerable<InventoryItem>)?.ToList() ?? new List<InventoryItem>();

		/// <summary>Types the SKU into the search bar once the list has loaded; one item matches.</summary>
		internal static void Search(InventoryList list, string sku)
		{
			var table = InventoryList.InventoryListView.Table;
			Assert.True(Ui.WaitUntil(() => Shown(table).Count > 0, Long), "the items did not load");
			Ui.Run(() => Find<SearchBar>(list).Text = sku);
			Assert.True(Ui.WaitUntil(() => Shown(table).Select(i => i.SKU).SequenceEqual(new[] { sku }), Long), "the search did not find " + sku);
		}

		/// <summary>The rows of the item's location dialog once it shows, as "location quantity".</summary>
		internal static string[] Rows()
		{
			var stockList = Find<ListView>(WaitPage("PopupElement"));
			return Ui.Run(() => ((IEnumerable<StockAdjustItem>)stockList.ItemsSource).Select(r => r.Location + " " + r.Expected).ToArray());
		}

		/// <summary>Submits the adjustment and waits for the download of the databases that a saved
		/// adjustment starts in the background (a row tapped while it replaces them opens nothing).</summary>
		static void SubmitAndSync(Page adjust)
		{
			var downloaded = new System.Threading.ManualResetEventSlim();
			MessagingCenter.Subscribe<SyncMessager>(downloaded, SyncMessager.DownloadDatabasesSuccess, sender => downloaded.Set());
			Click(adjust, App.GetString("Submit"));
			Assert.True(downloaded.Wait(Long), "the databases were not downloaded after the adjustment");
		}

		/// <summary>Taps the location's row in the open location dialog and waits for the adjustment page.</summary>
		internal static Page OpenRow(string location)
		{
			TapRow(Find<ListView>(Ui.Run(() => Top)), (StockAdjustItem r) => r.Location == location);
			return WaitPage("StockAdjustPage");
		}

		/// <summary>Waits until the adjustment page holds the item's stock and the cycle counts it
		/// asks for on opening, from the server or, offline, from the phone (a user takes longer
		/// than that to fill it in).</summary>
		internal static void Loaded(Page page)
		{
			var flags = BindingFlags.Instance | BindingFlags.NonPublic;
			object Field(string name) => page.GetType().GetField(name, flags).GetValue(page);
			Assert.True(Ui.WaitUntil(() => Field("splitLocations") != null
				&& (Field("cclList") != null || ((System.Collections.IList)Field("cycleCounts"))?.Count > 0), Long));
		}
	}
}
