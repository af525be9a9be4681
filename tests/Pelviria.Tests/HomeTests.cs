/*
 * End-to-end tests of the home page, its side menu, the settings page and database
 * synchronisation. Each test starts a new server replacement process and starts the app pointed at
 * it through Harness.Start, then logs in and drives pages as touches would. The results are
 * checked on screen, in the server's state file and in the phone's local database. Tests change
 * the server's state with SQL to act as its back office or to make its requests fail, and dispose
 * the server to make it unreachable. The helpers at the end record receipts, read switches and
 * wait for the synchronisation stage labels.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Headless;
using Pelviria.Data;
using Xamarin.Forms;
using Xunit;
using static Pelviria.Tests.Harness;

namespace Pelviria.Tests
{
	/// <summary>
	/// Every test relies on Harness.Start resetting the App statics, and the assembly attribute in
	/// Harness stops the tests from running in parallel.
	/// </summary>
	public class HomeTests
	{
		[Fact]
		public void AdministratorSeesTheCountsAndEveryFeatureInTheMenu()
		{
			using (var server = new Server())
			{
				Start(server);
				var home = Login("admin", "admin123");
				Assert.Equal("Main Warehouse", Ui.Run(() => HomePage.warehouseName.Text));
				Assert.Equal("MW", Ui.Run(() => HomePage.warehouseInitials.Text));
				// Open POs PO-5001 and PO-5002; cycle count 8001; SO-7001 to SO-7003 and transfer order
				// 9001 (SO-7005 is only partly allocated).
				Assert.Equal("2", Ui.Run(() => HomePage.deliveriesValue.Text));
				// These two tiles are waited for rather than read at once, and on failure the
				// message shows the value that was last seen.
				Assert.True(Ui.WaitUntil(() => home.cycleCountValue.Text == "1", Long), Ui.Run(() => home.cycleCountValue.Text));
				Assert.True(Ui.WaitUntil(() => home.ordersReadyValue.Text == "4", Long), Ui.Run(() => home.ordersReadyValue.Text));

				// The administrator gets seven menu entries in this order, and the last one is
				// Logout.
				Assert.Equal(new[] { "Request Warehouse Transfer", App.GetString("ViewInventory"), Lang.Lexicon.GetConcept("CYCLECOUNT"),
					App.GetString("Orders"), App.GetString("Receiving"), App.GetString("Settings"), App.GetString("Logout") }, MenuNames(home));
				// The pages match the first six menu entries by position, so Logout is never
				// opened in this loop.
				var pages = new[] { typeof(TransferOrderRequestPage), typeof(InventoryList), typeof(CycleCountPage), typeof(PickingPage), typeof(ReceivePage), typeof(AdminPage) };
				for (int i = 0; i < pages.Length; i++)
				{
					// The menu names are read again on each pass, and entry i must open pages[i].
					OpenMenu(home, MenuNames(home)[i]);
					Assert.True(Ui.WaitUntil(() => Top.GetType() == pages[i], Long), $"{pages[i].Name}: the screen shows {Ui.Run(() => Top.GetType().Name)}");
					// The page is popped and HomePage is waited for, so that the next entry is
					// tapped on the home page and not on the page that was just opened.
					Ui.Await(() => home.Navigation.PopAsync());
					WaitFor<HomePage>();
				}

				// The server's data changes: a new cycle count, and order SO-7005 is now fully allocated.
				server.Execute("insert into cyclecount (cyclecountid, whid, createdby, datestarted) values (8002, 1, 1, '2024-06-21 07:00:00')");
				// This links the new cycle count 8002 to location 7 so that it counts for
				// warehouse 1.
				server.Execute("insert into cyclecountlocation (cyclecountid, invlocationid) values (8002, 7)");
				server.Execute("update customerorderallocation set allocatedquantity = 10 where allocationid = 7");
				// Tapping a tile makes the home page count again, so the expected values rise by
				// one, from 1 to 2 and from 4 to 5.
				TapTile(HomePage.cycleCountLabel);
				TapTile(HomePage.ordersReadyLabel);
				Assert.True(Ui.WaitUntil(() => home.cycleCountValue.Text == "2", Long), Ui.Run(() => home.cycleCountValue.Text));
				Assert.True(Ui.WaitUntil(() => home.ordersReadyValue.Text == "5", Long), Ui.Run(() => home.ordersReadyValue.Text));

				// The server fails its requests (a server that can't be reached at all is the
				// offline case, where the tiles count what the phone holds): the count tiles show "-".
				server.Execute("drop table cyclecount");
				// With these tables gone, the server's count requests fail.
				server.Execute("drop table customerorder");
				TapTile(HomePage.cycleCountLabel);
				TapTile(HomePage.ordersReadyLabel);
				Assert.True(Ui.WaitUntil(() => home.cycleCountValue.Text == "-" && home.ordersReadyValue.Text == "-", Long));
				// A failed count leaves the app on the home page with no error recorded, and the
				// failure shows only as "-".
				Assert.IsType<HomePage>(Ui.Run(() => Top));
				Assert.Empty(Ui.Errors);
			}
		}

		[Fact]
		public void APickerSeesOnlyWhatThePickerRoleAllowsAndLogsOut()
		{
			using (var server = new Server())
			{
				Start(server);
				var home = Login("picker", "picker123");
				// The picker gets only four entries, so transfer, cycle count and receiving are
				// missing.
				Assert.Equal(new[] { App.GetString("ViewInventory"), App.GetString("Orders"), App.GetString("Settings"), App.GetString("Logout") }, MenuNames(home));
				// Logout returns to the login page and clears App.LoggedInUser.
				OpenMenu(home, App.GetString("Logout"));
				WaitFor<LoginPage>();
				Assert.Null(App.LoggedInUser);
			}
		}

		[Fact]
		public void ChangeWarehouseMovesTheTilesAndListsToTheOtherWarehouse()
		{
			using (var server = new Server())
			{
				// An action sheet is answered with "North Warehouse" and every other dialog with
				// its first button.
				Start(server, dialogs: d => d.Kind == "ActionSheet" ? "North Warehouse" : d.Buttons.FirstOrDefault());
				var home = Login("admin", "admin123");
				Assert.True(Ui.WaitUntil(() => home.ordersReadyValue.Text == "4", Long));
				OpenMenu(home, App.GetString("Receiving"));
				var receive = WaitFor<ReceivePage>();
				ToolbarItem(receive, "Change Warehouse");

				Assert.True(Ui.WaitUntil(() => HomePage.warehouseName.Text == "North Warehouse", Long), string.Join(" | ", Dialogs.Log));
				// The warehouse change is checked in three places: the server's users row,
				// App.LoggedInUser and the phone's own user table.
				Assert.Equal(2, server.Scalar<int>("select whid from users where userid = 1"));
				Assert.Equal(2, App.LoggedInUser.whid);
				Assert.Equal(2, UserDataAccess.GetUser(1).whid);
				Assert.Equal("NW", Ui.Run(() => HomePage.warehouseInitials.Text));
				// Warehouse 2 expects PO-5004 and the two transfer orders into it; it has no cycle
				// count, and one order ready to pick (SO-7004).
				Assert.True(Ui.WaitUntil(() => HomePage.deliveriesValue.Text == "3" && home.cycleCountValue.Text == "0" && home.ordersReadyValue.Text == "1", Long),
					Ui.Run(() => HomePage.deliveriesValue.Text + " " + home.cycleCountValue.Text + " " + home.ordersReadyValue.Text));
				// The receive page must list exactly one row that starts with "PO # ", and that
				// row is PO-5004.
				Assert.True(Ui.WaitUntil(() => ReceivePage.PurchaseOrdersList.Table.ItemsSource.Cast<Classes.Receivable>().Count(r => r.AltId.StartsWith("PO # ")) == 1
					&& ReceivePage.PurchaseOrdersList.Table.ItemsSource.Cast<Classes.Receivable>().Any(r => r.AltId == "PO # PO-5004"), Long));
			}
		}

		[Fact]
		public void TheSettingsAreKeptWhenLeftAndAfterARestart()
		{
			using (var server = new Server())
			{
				Start(server);
				string data = Phone.AppDataDirectory;
				var home = Login("admin", "admin123");
				OpenMenu(home, App.GetString("Settings"));
				var admin = WaitFor<AdminPage>();
				// Only visible switches are compared, in element order.
				Assert.Equal(new[] { true, false, false }, Switches(admin));
				// Every visible switch is flipped, which turns the defaults true, false, false
				// into false, true, true.
				Ui.Run(() => { foreach (var s in Descendants(admin).OfType<Switch>()) s.IsToggled = !s.IsToggled; });
				// The partial orders switch saves once the orders for offline picking are stored.
				Assert.True(Ui.WaitUntil(() => DeviceSettingsDataAccess.GetDeviceSettings().enablepartialorders == 1, Long));
				DeviceSettings saved = DeviceSettingsDataAccess.GetDeviceSettings();
				Assert.Equal(new[] { 0, 1 }, new[] { (int)saved.enablebarcodeapplication, (int)saved.enableonetoonescanning });
				// Back, and in again through the toolbar's admin icon.
				Ui.Await(() => home.Navigation.PopAsync());
				// The admin page is reopened through the home toolbar's item whose ClassId is
				// "admin", to check that the page reads the saved values.
				Ui.Run(() => ((IMenuItemController)home.ToolbarItems.Single(t => t.ClassId == "admin")).Activate());
				Assert.Equal(new[] { false, true, true }, Switches(WaitFor<AdminPage>()));

				// Starting again with the same data folder acts as a restart: the App statics are
				// reset but the device database is kept.
				Start(server, data);
				home = Login("admin", "admin123");
				OpenMenu(home, App.GetString("Settings"));
				Assert.Equal(new[] { false, true, true }, Switches(WaitFor<AdminPage>()));
			}
		}

		[Fact]
		public void AReceiptGoesUpWithTheNextSynchronisationOnce()
		{
			using (var server = new Server())
			{
				Start(server);
				var home = Login("admin", "admin123");
				Receive(5);
				// The receipt is only saved on the phone, so the server still holds 40 until a
				// sync runs.
				Assert.Equal(40.0, server.Stock(3, 101));
				// The sync uploads the receipt, so the stock becomes 40 + 5 = 45.
				WaitForLabels(Synchronise(home), "Upload Done", "Reference Done", "Core Done", "Inventory Done", "All Done");
				Assert.Equal(45.0, server.Stock(3, 101));
				Assert.Equal(5.0, server.Scalar<double>("select delivered from poline where polid = 1"));
				// The next download holds the delivery.
				Assert.Equal(5.0, PurchaseOrderDataAccess.GetPurchaseOrder(5001).Items.Single(l => l.polid == 1).delivered);

				// Two more are received, and the receiving page's toolbar synchronises: only they go up.
				Receive(2);
				Ui.Await(() => home.Navigation.PopAsync());
				OpenMenu(home, App.GetString("Receiving"));
				var receive = WaitFor<ReceivePage>();
				// The sync time is noted before the toolbar sync so that a later lastsync shows
				// that this sync has finished.
				DateTime lastsync = App.Settings.lastsync;
				ToolbarItem(receive, App.GetString("SyncDatabase"));
				Assert.True(Ui.WaitUntil(() => DeviceSettingsDataAccess.GetDeviceSettings().lastsync > lastsync, Long));
				// 45 + 2 = 47 proves that the earlier 5 was not uploaded a second time.
				Assert.Equal(47.0, server.Stock(3, 101));
				Assert.Equal(7.0, server.Scalar<double>("select delivered from poline where polid = 1"));
				Assert.Equal(7.0, PurchaseOrderDataAccess.GetPurchaseOrder(5001).Items.Single(l => l.polid == 1).delivered);
			}
		}

		[Fact]
		public void WithTheServerStoppedTheSynchronisationFails()
		{
			using (var server = new Server())
			{
				Start(server);
				var home = Login("admin", "admin123");
				OpenMenu(home, App.GetString("Settings"));
				var admin = WaitFor<AdminPage>();
				// The server is killed before the sync, so the sync finds it unreachable.
				server.Dispose();
				Click(admin, "Synchronize Database");
				Assert.True(AnswerAlert(App.GetString("Ok")).Contains(App.GetString("ConnectionError")));
				ShowsFailed(admin);

				// A receipt waiting to go up fails to upload, and is kept for the next synchronisation.
				Receive(5);
				Click(admin, "Synchronize Database");
				WaitForLabels(admin, "Upload Failed");
				// The unsent receipt is still counted as one pending change.
				Assert.Equal(1, InventoryDataAccess.GetChangesCount());
			}
		}

		[Fact]
		public void ASingleSignOnSessionSynchronisesThroughRest()
		{
			// The server starts from a copy of the seed with one text replaced, and after that the
			// test expects the login page to offer SSO.
			using (var server = new Server(SeedWith("('127', 0,", "('127', 1,")))
			{
				// The SignIn dialog is answered with "admin".
				Start(server, dialogs: d => d.Kind == "SignIn" ? "admin" : d.Buttons.FirstOrDefault());
				var login = WaitFor<LoginPage>();
				Assert.True(Ui.WaitUntil(() => login.SSOAvailable, Long));
				Click(login, App.GetString("ContinueWithSSO"));
				var home = WaitFor<HomePage>();
				Receive(5);
				OpenMenu(home, App.GetString("Settings"));
				var admin = WaitFor<AdminPage>();

				// The receipt goes up; the new inventory database cannot be saved on the phone.
				string blocked = Path.Combine(Phone.AppDataDirectory, "12", "zen_inventory_new.gz");
				// A directory is put at the path where the downloaded database file would be
				// written, so only the inventory stage can fail.
				File.Delete(blocked);
				Directory.CreateDirectory(blocked);
				Click(admin, "Synchronize Database");
				WaitForLabels(admin, "Upload Done", "Reference Done", "Core Done", "Inventory Failed", "All Failed");
				Assert.Equal(45.0, server.Stock(3, 101));
				// The upload stage had succeeded, so no change is left pending even though the
				// inventory stage failed.
				Assert.Equal(0, InventoryDataAccess.GetChangesCount());

				Directory.Delete(blocked);
				Click(admin, "Synchronize Database");
				WaitForLabels(admin, "Upload Done", "Reference Done", "Core Done", "Inventory Done", "All Done");
				// The stock stays at 45 on the retry, so the receipt was not sent again.
				Assert.Equal(45.0, server.Stock(3, 101));
				Assert.Equal(5.0, server.Scalar<double>("select delivered from poline where polid = 1"));
				Assert.Equal(5.0, PurchaseOrderDataAccess.GetPurchaseOrder(5001).Items.Single(l => l.polid == 1).delivered);

				// The same offline check is repeated in this session: the receipt recorded after
				// the failed sync stays pending.
				server.Dispose();
				Click(admin, "Synchronize Database");
				Assert.True(AnswerAlert(App.GetString("Ok")).Contains(App.GetString("ConnectionError")));
				ShowsFailed(admin);
				Receive(2);
				Click(admin, "Synchronize Database");
				WaitForLabels(admin, "Upload Failed");
				Assert.Equal(1, InventoryDataAccess.GetChangesCount());
			}
		}

		// ---------------------------------------------------------------- helpers

		/// <summary>Blue Widgets received on PO-5001 into A-01, saved as the receive page saves them.</summary>
		static void Receive(double quantity)
		{
			// The line is fetched again on every call before it is saved.
			var line = PurchaseOrderDataAccess.GetPurchaseOrder(5001).Items.Single(l => l.polid == 1);
			PurchaseOrderDataAccess.SaveReceivedItem(line, quantity, 4.50m, 3);
		}

		/// <summary>
		/// Hidden switches are left out, so the array lines up with the three switches compared in
		/// the tests.
		/// </summary>
		static bool[] Switches(AdminPage admin) =>
			Ui.Run(() => Descendants(admin).OfType<Switch>().Where(s => s.IsVisible).Select(s => s.IsToggled).ToArray());

		/// <summary>
		/// The wait succeeds only when every text is on some visible label, and on timeout the
		/// message lists the visible labels.
		/// </summary>
		static void WaitForLabels(Page page, params string[] texts) =>
			Assert.True(Ui.WaitUntil(() => texts.All(t => Descendants(page).OfType<Label>().Any(l => l.IsVisible && l.Text == t)), Long),
				string.Join(", ", Ui.Run(() => Descendants(page).OfType<Label>().Where(l => l.IsVisible).Select(l => l.Text))));

		/// <summary>The stages after the upload show Failed and none shows Done. (The reference
		/// failure's alert covers the page, which then drops the messages of the stages that end
		/// while it is up, so those may stay at Waiting.)</summary>
		static void ShowsFailed(AdminPage admin)
		{
			WaitForLabels(admin, "Upload Done", "Reference Failed");
			var labels = Ui.Run(() => Descendants(admin).OfType<Label>().Select(l => l.Text).ToList());
			// Apart from the upload stage, any label that ends in "Done" fails the check.
			Assert.False(labels.Any(t => t != "Upload Done" && t.EndsWith("Done")), string.Join(", ", labels));
		}

		/// <summary>
		/// The names come from the first shown ListView on the home page, in list order.
		/// </summary>
		static List<string> MenuNames(HomePage home) =>
			Ui.Run(() => Find<ListView>(home).ItemsSource.Cast<NavigationMenuItem>().Select(i => i.Name).ToList());
	}
}
