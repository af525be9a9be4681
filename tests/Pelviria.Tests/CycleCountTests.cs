using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Headless;
using Pelviria.Elements;
using Pelviria.Lang;
using Xamarin.Forms;
using Xunit;
using static Pelviria.Tests.Harness;
using CycleCount = Pelviria.Rest.CycleCount;
using CycleCountLocation = Pelviria.Rest.CycleCountLocation;
using InvLocation = Pelviria.Data.InvLocation;
using ItemMaster = Pelviria.Rest.ItemMaster;

namespace Pelviria.Tests
{
	public class CycleCountTests
	{
		[Fact]
		public void ClaimCountFinaliseTheCountAndCreateANewOne()
		{
			using (var server = new Server())
			{
				var list = OpenCycleCounts(server);
				TapRow(CycleCountPage.CycleCountList.Table, (CycleCount c) => c.CycleCountId == 8001);
				Assert.True(AnswerAlert(App.GetString("Yes")).Contains("claim"));
				Assert.True(Ui.WaitUntil(() => server.Scalar<int>("select claimerid from cyclecount where cyclecountid = 8001") == 4, Long));

				// one item short, one damaged, one unexpected item.
				var detail = OpenLocation(list, "A-01", false);
				Count(detail, "WIDGET-001", "38", null);
				Count(detail, "RESIN-002", null, "2");
				Search(detail, "CABLE-005");
				Type(WaitPage("CountModal"), e => e.AutomationId == "foundEntry", "4");
				Submit();
				var rows = Rows(detail);
				Assert.Equal("38 25 4", string.Join(" ", rows.Select(r => r.FoundString)));
				Assert.Equal("40 25 0", string.Join(" ", rows.Select(r => r.Expected)));
				Finalise(detail, null);
				Assert.True(Ui.WaitUntil(() => server.Scalar<int>("select completed from cyclecountlocation where cyclecountlocationid = 1") == 1, Long));
				Assert.Equal(38, server.Stock(3, 101));
				Assert.Equal(23, server.Stock(3, 102));
				Assert.Equal(4, server.Stock(3, 105));
				Assert.Equal(2, server.Scalar<int>("select damaged from cyclecountitem where cyclecountlocationid = 1 and imasterid = 102"));

				// B-01 is removed; A-02, the last location, is finalised with the notify e-mail.
				detail = OpenLocation(WaitFor<CycleCountPage>(), "B-01", true);
				Ui.Run(() => ((IMenuItemController)detail.ToolbarItems.First(t => t.ClassId == "Menu")).Activate());
				Tap(Find<Label>(WaitPage("PopupElement"), l => l.Text == App.GetString("RemoveLocation")));
				AnswerAlert(App.GetString("Yes"));
				Assert.True(Ui.WaitUntil(() => server.Scalar<int>("select removed from cyclecountlocation where cyclecountlocationid = 3") == 1, Long));
				detail = OpenLocation(WaitFor<CycleCountPage>(), "A-02", true);
				Count(detail, "WIDGET-001", null, null);
				Count(detail, "MILK-003", "19", null);
				Finalise(detail, "boss@pelviria.example");
				Assert.True(Ui.WaitUntil(() => server.Scalar<int>("select completed from cyclecount where cyclecountid = 8001") == 1, Long));
				Assert.True(Ui.WaitUntil(() => server.Scalar<string>("select notifyemail from cyclecount where cyclecountid = 8001") == "boss@pelviria.example", Long));
				Assert.Equal(19, server.Stock(4, 103));
				list = WaitFor<CycleCountPage>();
				Assert.True(Ui.WaitUntil(() => CycleCountPage.CycleCountList.Table.ItemsSource is List<CycleCount> l && l.Count == 0
					&& Descendants(list).OfType<Label>().Any(x => x.Text == string.Format(App.GetString("NoCycleCountsInProgress"), Lexicon.GetConcept("CYCLECOUNT", false))), Long));

				// A new count for A-01 and B-01; Save with nothing chosen asks for a location first.
				Click(list, string.Format(App.GetString("AddNewCycleCount"), Ui.Run(() => Lexicon.GetConcept("CYCLECOUNT"))));
				var create = WaitFor<CreateNewCycleCountPage>();
				Click(create, App.GetString("Save"));
				Assert.True(Ui.WaitUntil(() => Dialogs.Log.Any(d => d.Message.StartsWith("Select at least one valid")), Long));
				var locations = Find<ListView>(create);
				// Searching locations: a shorter text lists again what the longer one left out.
				Click(create, Ui.Run(() => Lexicon.GetConcept("LOCATION")));
				var bar = Find<SearchBar>(create, b => b is ComboBoxEntry);
				Ui.Run(() => bar.Text = "A-01");
				Ui.Run(() => bar.Text = "A-0");
				Assert.Equal("A-01 A-02", Ui.Run(() => string.Join(" ", ((IEnumerable<InvLocation>)locations.ItemsSource).Select(l => l.ilname))));
				Ui.Run(() => bar.Text = "");
				foreach (string name in new[] { "A-01", "B-01" })
					Ui.Run(() => Find<Switch>(CellOf(locations, (InvLocation l) => l.ilname == name).View).IsToggled = true);
				Click(create, App.GetString("Save"));
				WaitFor<CycleCountPage>();
				Assert.Equal("3 6", string.Join(" ", server.Query<Loc>("select l.invlocationid as Id from cyclecountlocation l join cyclecount c on c.cyclecountid = l.cyclecountid where c.completed = 0 order by 1").Select(l => l.Id)));
				int created = server.Scalar<int>("select max(cyclecountid) from cyclecount");
				Assert.True(Ui.WaitUntil(() => CycleCountPage.CycleCountList.Table.ItemsSource is List<CycleCount> l && l.Any(c => c.CycleCountId == created), Long));
			}
		}

		[Fact]
		public void CountModalRefusesDamagedOverFoundAndAsksForTheLotOfAScannedLotItem()
		{
			// CABLE-005 is lot-tracked and serialized in this seed.
			using (var server = new Server(SeedWith("'cable.png', 0, 0, 1, 0, 0, 0, 0,", "'cable.png', 0, 1, 1, 0, 0, 0, 1,")))
			{
				var list = OpenCycleCounts(server);
				TapRow(CycleCountPage.CycleCountList.Table, (CycleCount c) => c.CycleCountId == 8001);
				AnswerAlert(App.GetString("Yes"));
				var detail = OpenLocation(list, "A-01", false);

				// Damaged over found is put back to found.
				TapRow(Find<ListView>(detail), (ItemMaster i) => i.SKU == "WIDGET-001");
				var modal = WaitPage("CountModal");
				Type(modal, e => e.AutomationId == "foundEntry", "5");
				Type(modal, e => e.AutomationId == "damagedEntry", "9");
				Assert.Equal("5", Find<Entry>(modal, e => e.AutomationId == "damagedEntry").Text);
				Submit();

				// A scanned lot item needs its lot; three scans of lot LOT-A1 count 3.
				for (int scan = 0; scan < 3; scan++)
				{
					Search(detail, "RESIN-002");
					modal = WaitPage("CountModal");
					if (scan == 0)
					{
						Click(modal, App.GetString("Submit"));
						Assert.True(AnswerAlert(App.GetString("Ok")).Contains("Lot Number"));
					}
					Type(modal, e => e.AutomationId == "lotOrSerialEntry", "LOT-A1");
					Submit();
				}
				// An item both lot-tracked and serialized is taken with its serial alone.
				Search(detail, "CABLE-005");
				Type(WaitPage("CountModal"), e => e.AutomationId == "lotOrSerialEntry", "SN-7001");
				Submit();
				Assert.True(Ui.WaitUntil(() => Top == detail && Rows(detail).Any(r => r.Serial == "SN-7001"), Long), string.Join(" | ", Dialogs.Log));
				var rows = Rows(detail);
				Assert.Equal(5, rows.Single(r => r.SKU == "WIDGET-001").Damaged);
				Assert.Equal(3, rows.Single(r => r.SKU == "RESIN-002" && r.Expected == 0).Found);
				Click(detail, App.GetString("SaveMyEdits"));
				AnswerAlert(App.GetString("Ok"));
				Assert.True(Ui.WaitUntil(() => server.Scalar<int>("select completed from cyclecountlocation where cyclecountlocationid = 1") == 1, Long));
				Assert.Equal(0, server.Stock(3, 101));
				Assert.Equal(3, server.Stock(3, 102));
			}
		}

		// ---------------------------------------------------------------- helpers

		public class Loc { public int Id { get; set; } }

		static CycleCountPage OpenCycleCounts(Server server)
		{
			Start(server);
			var home = Login("stocktaker", "stocktaker123");
			OpenMenu(home, Ui.Run(() => Lexicon.GetConcept("CYCLECOUNT")));
			var page = WaitFor<CycleCountPage>();
			Assert.True(Ui.WaitUntil(() => CycleCountPage.CycleCountList.Table.ItemsSource is List<CycleCount> l && l.Count > 0, Long));
			return page;
		}

		internal static CycleCountDetailPage OpenLocation(CycleCountPage page, string name, bool tapCount)
		{
			if (tapCount)
				TapRow(CycleCountPage.CycleCountList.Table, (CycleCount c) => c.CycleCountId == 8001);
			WaitPage("PopupElement");
			Assert.True(Ui.WaitUntil(() => page.locationList.Table.ItemsSource is List<CycleCountLocation> l && l.Any(x => x.Location.Name == name), Long));
			TapRow(page.locationList.Table, (CycleCountLocation l) => l.Location.Name == name);
			var detail = WaitFor<CycleCountDetailPage>();
			Assert.Equal(name, detail.Title);
			return detail;
		}

		/// <summary>Taps the item's row and types the found and damaged counts (null keeps the default).</summary>
		internal static void Count(CycleCountDetailPage detail, string sku, string found, string damaged)
		{
			TapRow(Find<ListView>(detail), (ItemMaster i) => i.SKU == sku);
			var modal = WaitPage("CountModal");
			if (found != null) Type(modal, e => e.AutomationId == "foundEntry", found);
			if (damaged != null) Type(modal, e => e.AutomationId == "damagedEntry", damaged);
			Submit();
		}

		static void Submit()
		{
			Click(WaitPage("CountModal"), App.GetString("Submit"));
			Assert.True(Ui.WaitUntil(() => Top?.GetType().Name != "CountModal", Long), "the count was not taken: " + string.Join(" | ", Dialogs.Log));
		}

		/// <summary>Types (or a scanner types) into the page's item search and leaves the field.</summary>
		static void Search(CycleCountDetailPage detail, string text)
		{
			SearchBar bar = Find<SearchBar>(detail);
			Ui.Run(() => bar.Text = text);
		}

		internal static void Finalise(CycleCountDetailPage detail, string email)
		{
			Click(detail, App.GetString("SaveMyEdits"));
			var alert = WaitPage("ZenAlert");
			if (email != null)
				Type(alert, e => e.Keyboard == Keyboard.Email, email);
			AnswerAlert("Finalize");
		}

		static List<ItemMaster> Rows(CycleCountDetailPage detail) =>
			Ui.Run(() => ((IEnumerable)Find<ListView>(detail).ItemsSource).Cast<ItemMaster>().ToList());

		static ViewCell CellOf<T>(ListView list, Func<T, bool> match)
		{
			int index = ((IEnumerable)list.ItemsSource).Cast<object>().ToList().FindIndex(o => o is T t && match(t));
			return (ViewCell)((ITemplatedItemsView<Cell>)list).TemplatedItems[index];
		}
	}
}
