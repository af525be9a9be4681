/*
 * Drives the app headlessly through receiving without a purchase order and through warehouse
 * transfer requests, checking both the messages the UI shows and the rows that reach the server's
 * and the phone's databases. Each test starts its own Server, logs in, opens a menu entry and then
 * walks pages, with the receiving tests moving through a carousel of general, items and confirm
 * pages. On the general page a supplier must be chosen before Next, and items are then added
 * through a search that opens a quantity popup before Accept Delivery. Every UI access goes
 * through Ui.Run, and every step that waits for the app polls with Ui.WaitUntil up to Long.
 * SetRequestCount and Requests are internal so that other test classes can reuse them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Headless;
using Pelviria.Data;
using Pelviria.Elements;
using Pelviria.Views.Elements.DataLists.Cells;
using Xamarin.Forms;
using Xunit;
using static Pelviria.Tests.Harness;

namespace Pelviria.Tests
{
	/// <summary>
	/// Each Fact opens its own Server in a using block, so the server is disposed even when an
	/// assertion fails.
	/// </summary>
	public class NoPOAndTransferRequestTests
	{
		[Fact]
		public void ReceiveThreeItemsWithoutAPurchaseOrderAndSynchronise()
		{
			// CABLE-005 is serialized in this seed.
			using (var server = new Server(SeedWith("'cable.png', 0, 0, 1, 0, 0, 0, 0,", "'cable.png', 0, 0, 1, 0, 0, 0, 1,")))
			{
				Start(server);
				var home = Login("receiver", "receiver123");
				var carousel = OpenReceiveWithoutPO(home);
				// The carousel opens on its general page, where the receipt number and supplier
				// are entered.
				var general = Ui.Run(() => (ContentPage)carousel.CurrentPage);

				// Next without a supplier shows the page's own message.
				Click(general, App.GetString("Next"));
				// AnswerAlert dismisses the alert with the given button and returns its text, so
				// the message can still be checked afterwards.
				string alert = AnswerAlert(App.GetString("Ok"));
				Assert.True(alert.Contains("Please select a Supplier"), alert);

				// The items page is returned only after the carousel has moved to it.
				var items = ChooseSupplierAndGoOn(carousel, "RCPT-77", "Northwind Parts");

				// A plain item: an item count of 0 shows the page's message, then 3 units.
				SearchItem(items, "WIDGET-001");
				var dialog = WaitPage("PopupElement");
				TypeQuantity(dialog, "0");
				Click(dialog, App.GetString("Save"));
				// Trim lets the exact message be compared whatever whitespace surrounds it.
				Assert.Equal("Item Count is empty or 0", AnswerAlert(App.GetString("Ok")).Trim());
				TypeQuantity(dialog, "3");
				Click(dialog, App.GetString("Save"));
				// Saving closes the popup; waiting for the carousel to be on top again keeps the
				// next search from running against the closing dialog.
				Assert.True(Ui.WaitUntil(() => Top == carousel, Long));

				// A serialized item: 2 units with their serials.
				SearchItem(items, "SCAN-004");
				dialog = WaitPage("PopupElement");
				TypeQuantity(dialog, "2");
				// The serials button is found by a caption built from the same resources the app
				// uses, plus a plural "s".
				var serials = OpenSerials(dialog, string.Format(App.GetString("ScanSerial"), "Serial Number") + "s");
				// The serials are typed in lowercase, and the server check below expects SN-9001
				// and SN-9002, so they reach the server uppercased.
				Type(serials, e => true, "sn-9001");
				Type(serials, e => true, "sn-9002");
				Click(serials, App.GetString("Close"));
				// Closing the serials page returns to the item popup, which still has to be saved.
				Assert.True(Ui.WaitUntil(() => Top == dialog, Long));
				Click(dialog, App.GetString("Save"));
				Assert.True(Ui.WaitUntil(() => Top == carousel, Long));

				// The list of cards is the ListView whose ItemsSource is a
				// List<ReceiveNoPOViewModel>, which sets it apart from the page's other lists.
				var cards = Ui.Run(() => Find<ListView>(items, l => l.ItemsSource is List<ReceiveNoPOViewModel>).ItemsSource.Cast<ReceiveNoPOViewModel>().ToList());
				// Each card reads as "SKU quantity location". The locations A-01 and B-01 come
				// from the app, since the test never chooses one.
				Assert.Equal(new[] { "WIDGET-001 3 A-01", "SCAN-004 2 B-01" }, cards.Select(c => $"{c.polvitemno} {c.polqty} {c.polocation}"));

				// Another serialized item saved without its serial: the scanner's serials do not
				// count for it, and Accept stops.
				SearchItem(items, "CABLE-005");
				dialog = WaitPage("PopupElement");
				TypeQuantity(dialog, "1");
				Click(dialog, App.GetString("Save"));
				Assert.True(Ui.WaitUntil(() => Top == carousel, Long));
				Click(items, App.GetString("Next"));
				// Next leads to the confirm page, where Accept checks each card before anything is
				// written.
				Assert.True(Ui.WaitUntil(() => carousel.CurrentPage is ReceiveWithoutPOConfirmPage, Long));
				var confirm = Ui.Run(() => carousel.CurrentPage);
				Click(confirm, App.GetString("AcceptDelivery"));
				alert = AnswerAlert(App.GetString("Ok"));
				Assert.True(alert.Contains("Item Incomplete") && alert.Contains("CABLE-005"), alert);
				// After the incomplete-item alert the carousel returns to the items page, so the
				// card can be fixed there.
				Assert.True(Ui.WaitUntil(() => carousel.CurrentPage == items, Long));
				// Index 2 is the third card, CABLE-005, which was added last.
				Ui.Run(() => Find<ListView>(items, l => l.ItemsSource is List<ReceiveNoPOViewModel>).NotifyRowTapped(2, null));
				dialog = WaitPage("PopupElement");
				ScanSerials(dialog, "SN-7001");
				Click(dialog, App.GetString("Save"));
				Assert.True(Ui.WaitUntil(() => Top == carousel, Long));
				Click(items, App.GetString("Next"));
				// The confirm page is the same instance as before, so it is compared by reference.
				Assert.True(Ui.WaitUntil(() => carousel.CurrentPage == confirm, Long));
				Click(confirm, App.GetString("AcceptDelivery"));
				WaitFor<ReceivePage>();

				// Stock is read before Synchronise, so the checks add 3 and 2 to whatever the seed
				// held.
				double widgets = server.Stock(3, 101), scanners = server.Stock(6, 104);
				// Synchronise returns the page whose labels report the upload state.
				var admin = Synchronise(home);
				string states = Ui.Run(() => string.Join(", ", Descendants(admin).OfType<Label>().Select(l => l.Text)));
				Assert.True(states.Contains("Upload Done"), states);
				Assert.Equal(widgets + 3, server.Stock(3, 101));
				Assert.Equal(scanners + 2, server.Stock(6, 104));
				// Exactly one serial row must exist, so the serial was stored once and at the
				// received location.
				Assert.Equal(1, server.Scalar<int>("select count(*) from serials where imasterid = 105 and serialno = 'SN-7001' and invlocationid = 6"));
				Assert.Equal(new[] { "SN-9001", "SN-9002" }, server.Query<SerialRow>("select serialno from serials where imasterid = 104 and whid = 1 and invlocationid = 6 and serialno like 'SN-900%' order by serialno").Select(s => s.serialno));
				// The custom receipt number typed on the general page is stored as the receipt's
				// ponumber.
				Assert.Equal("RCPT-77", server.Scalar<string>("select ponumber from receipt where supplierid = 2"));
			}
		}

		[Fact]
		public void ChangingTheSupplierAndAFailedCheckAtAcceptLeaveOneReceipt()
		{
			using (var server = new Server())
			{
				Start(server);
				var home = Login("receiver", "receiver123");
				var carousel = OpenReceiveWithoutPO(home);
				// The supplier popup opens again to change the supplier.
				PickSupplier(carousel, "Fresh Farms");
				var items = ChooseSupplierAndGoOn(carousel, "RCPT-78", "Acme Supply");

				// A lot-tracked item saved without its lot.
				SearchItem(items, "RESIN-002");
				var dialog = WaitPage("PopupElement");
				TypeQuantity(dialog, "4");
				Click(dialog, App.GetString("Save"));
				Assert.True(Ui.WaitUntil(() => Top == carousel, Long));
				Click(items, App.GetString("Next"));
				Assert.True(Ui.WaitUntil(() => carousel.CurrentPage is ReceiveWithoutPOConfirmPage, Long));
				var confirm = Ui.Run(() => carousel.CurrentPage);
				Click(confirm, App.GetString("AcceptDelivery"));
				string alert = AnswerAlert(App.GetString("Ok"));
				Assert.True(alert.Contains("Item Incomplete") && alert.Contains("RESIN-002"), alert);
				Assert.True(Ui.WaitUntil(() => carousel.CurrentPage == items, Long));
				// A failed check at Accept writes no receipt on the phone.
				Assert.Empty(PurchaseOrderDataAccess.GetReceipts());

				// The lot is filled in from the card, and Accept then writes one receipt.
				var list = Find<ListView>(items, l => l.ItemsSource is List<ReceiveNoPOViewModel>);
				Ui.Run(() => list.NotifyRowTapped(0, null));
				dialog = WaitPage("PopupElement");
				// The lot entry on the dialog is found by its ClassId.
				Type(dialog, e => e.ClassId == "Lot Number Entry", "LOT-R9");
				Click(dialog, App.GetString("Save"));
				Assert.True(Ui.WaitUntil(() => Top == carousel, Long));
				Click(items, App.GetString("Next"));
				Assert.True(Ui.WaitUntil(() => carousel.CurrentPage == confirm, Long));
				Click(confirm, App.GetString("AcceptDelivery"));
				WaitFor<ReceivePage>();
				// Assert.Single both returns the receipt and proves that the supplier change and
				// the failed Accept left no extra one.
				var receipt = Assert.Single(PurchaseOrderDataAccess.GetReceipts());
				// The receipt carries the supplier chosen last (Acme Supply), not Fresh Farms.
				Assert.Equal(1, receipt.supplierid);
				// The phone's item row points at that receipt with the typed quantity 4 and lot
				// LOT-R9.
				Assert.Equal(new[] { $"{receipt.receiptid} 4 LOT-R9" }, Local<ReceivedNoPoItem>("select * from receivednopoitem").Select(r => $"{r.receiptid} {r.deliveredquantity} {r.lotnumber}"));
			}
		}

		[Fact]
		public void AnAdministratorWhoSpecifiesPutawayPutsItemsAwayInTheWarehouseTheyChoose()
		{
			using (var server = new Server(SeedWith("'ADMIN-KEY-0001', 0,", "'ADMIN-KEY-0001', 1,")))
			{
				Start(server);
				var home = Login("admin", "admin123");
				var carousel = OpenReceiveWithoutPO(home);
				// An administrator chooses the warehouse.
				var warehouse = Find<Picker>(Ui.Run(() => carousel.Children[0]), p => p.Items.Contains("North Warehouse"));
				Ui.Run(() => warehouse.SelectedIndex = warehouse.Items.IndexOf("North Warehouse"));
				var items = ChooseSupplierAndGoOn(carousel, "RCPT-79", "Acme Supply");
				SearchItem(items, "WIDGET-001");
				var dialog = WaitPage("PopupElement");
				var putawayPicker = Find<Picker>(dialog, p => p.Title == "Select Location");
				// The picker offers the locations of the chosen warehouse.
				Assert.Equal(new[] { "N-1-01", "N-Aisle 1", "N-Receiving", "N-Shipping" }, Ui.Run(() => putawayPicker.Items.OrderBy(i => i, StringComparer.Ordinal).ToArray()));
				Ui.Run(() => putawayPicker.SelectedIndex = putawayPicker.Items.IndexOf("N-1-01"));
				TypeQuantity(dialog, "2");
				Click(dialog, App.GetString("Save"));
				Assert.True(Ui.WaitUntil(() => Top == carousel, Long));
				Click(items, App.GetString("Next"));
				Assert.True(Ui.WaitUntil(() => carousel.CurrentPage is ReceiveWithoutPOConfirmPage, Long));
				Click(Ui.Run(() => carousel.CurrentPage), App.GetString("AcceptDelivery"));
				WaitFor<ReceivePage>();
				// The phone's row reads item 101, quantity 2, location 13, where location 13 is
				// the N-1-01 location picked above.
				Assert.Equal(new[] { "101 2 13" }, Local<ReceivedNoPoItem>("select * from receivednopoitem").Select(r => $"{r.imasterid} {r.deliveredquantity} {r.invlocationid}"));
				// Coalesce gives 0 when no stock row exists yet at that location, so the before
				// and after values can still be compared.
				double widgets = server.Scalar<double>("select coalesce(sum(quantity), 0) from stock where whid = 2 and invlocationid = 13 and imasterid = 101");
				Synchronise(home);
				Assert.Equal(widgets + 2, server.Scalar<double>("select coalesce(sum(quantity), 0) from stock where whid = 2 and invlocationid = 13 and imasterid = 101"));
			}
		}

		[Fact]
		public void RequestEditAndCancelAWarehouseTransfer()
		{
			using (var server = new Server())
			{
				Start(server);
				var home = Login("transfer", "transfer123");
				// A phone set to British English (day before month).
				var culture = Ui.Run(() => CultureInfo.CurrentCulture);
				// The culture is set inside Ui.Run because a current culture belongs to a single
				// thread, and this is the thread the app's pickers run on.
				Ui.Run(() => CultureInfo.CurrentCulture = new CultureInfo("en-GB"));
				try
				{
					OpenMenu(home, "Request Warehouse Transfer");
					var page = WaitFor<TransferOrderRequestPage>();
					// The open transfer orders into this warehouse are listed.
					Assert.True(Ui.WaitUntil(() => Requests(page).Select(r => r.TransferOrderId).OrderBy(i => i).SequenceEqual(new[] { "9001", "9002" }), Long));
					Click(page, App.GetString("RequestTransfer"));
					var popup = WaitPage("PopupElement");
					Click(popup, App.GetString("Manually"));

					// Submit with no warehouse chosen does nothing.
					Click(popup, App.GetString("Submit"));
					// WaitIdle lets any reaction to the Submit finish; the popup still being on
					// top shows that Submit was ignored.
					Assert.True(Ui.WaitIdle());
					Assert.Same(popup, Ui.Run(() => Top));

					var warehouses = Find<CollectionView>(popup);
					Ui.Run(() => warehouses.SelectedItem = warehouses.ItemsSource.Cast<Warehouse>().Single(w => w.whname == "Main Warehouse"));
					// A time such as 14:30 must come back from the server as "…14:30:00" in the
					// invariant format checked below, whatever the phone's en-GB culture.
					DateTime requiredBy = DateTime.Today.AddDays(40).AddHours(14).AddMinutes(30);
					Ui.Run(() => Find<DatePicker>(popup).Date = requiredBy.Date);
					// The date and time pickers are set separately, from the date part and from
					// the time of day.
					Ui.Run(() => Find<TimePicker>(popup).Time = requiredBy.TimeOfDay);
					Click(popup, App.GetString("Submit"));
					var detail = WaitFor<Views.TransferOrderRequestDetailPage>();
					var search = Find<SearchBar>(detail, b => b is ComboBoxEntry);
					// Each SKU typed into the combo search bar adds that item as a row, and
					// SetRequestCount then finds the row by its SKU.
					Ui.Run(() => search.Text = "WIDGET-001");
					Ui.Run(() => search.Text = "CABLE-005");
					SetRequestCount(detail, "WIDGET-001", "4");
					SetRequestCount(detail, "CABLE-005", "6");
					Click(detail, App.GetString("Submit"));
					WaitFor<TransferOrderRequestPage>();

					// The new order has the largest id, which must be above the seeded 9001 and
					// 9002.
					int id = server.Scalar<int>("select max(transferorderid) from transferorder");
					Assert.True(id > 9002);
					// The ? placeholders are filled in order with the id and the formatted
					// required-by time, and exactly one row must match every column.
					Assert.Equal(1, server.Scalar<int>("select count(*) from transferorder where transferorderid = ? and originwhid = 1 and destinationwhid = 2 and cancelled = 0 and requiredby = ?", id, requiredBy.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)));
					// Lines gives one "imasterid quantity" entry per item in id order, so 4
					// widgets and 6 cables appear as "101 4, 105 6".
					Assert.Equal("101 4, 105 6", Lines(server, id));
					Assert.True(Ui.WaitUntil(() => Requests(page).Any(r => r.TransferOrderId == id.ToString()), Long), "the request is not listed");

					// Swipe the row and edit: 7 widgets.
					SwipeAndInvoke(page, id, App.GetString("Edit").ToUpper());
					popup = WaitPage("PopupElement");
					Click(popup, App.GetString("Submit"));
					detail = WaitFor<Views.TransferOrderRequestDetailPage>();
					SetRequestCount(detail, "WIDGET-001", "7");
					Click(detail, App.GetString("Submit"));
					WaitFor<TransferOrderRequestPage>();
					Assert.Equal("101 7, 105 6", Lines(server, id));
					// Editing the counts leaves the required-by time unchanged.
					Assert.Equal(requiredBy.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture), server.Scalar<string>("select requiredby from transferorder where transferorderid = ?", id));

					// Swipe the row and cancel it.
					SwipeAndInvoke(page, id, App.GetString("Cancel").ToUpper());
					// Cancelling asks for confirmation before it is sent.
					AnswerAlert(App.GetString("Yes"));
					Assert.True(Ui.WaitUntil(() => !Requests(page).Any(r => r.TransferOrderId == id.ToString()), Long), "the cancelled request is still listed");
					// The order row is kept with its cancelled flag set, even though it no longer
					// appears in the list.
					Assert.Equal(1, server.Scalar<int>("select cancelled from transferorder where transferorderid = ?", id));

					// Auto asks for what each item lacks of its par level: 25 of 30 widgets, 20 cables.
					Click(page, App.GetString("RequestTransfer"));
					popup = WaitPage("PopupElement");
					Click(popup, App.GetString("Auto"));
					warehouses = Find<CollectionView>(popup);
					Ui.Run(() => warehouses.SelectedItem = warehouses.ItemsSource.Cast<Warehouse>().Single(w => w.whname == "Main Warehouse"));
					Click(popup, App.GetString("Submit"));
					// In Auto mode the counts are already filled in, so the detail page is
					// submitted without setting any.
					Click(WaitFor<Views.TransferOrderRequestDetailPage>(), App.GetString("Submit"));
					WaitFor<TransferOrderRequestPage>();
					Assert.Equal("101 25, 105 20", Lines(server, server.Scalar<int>("select max(transferorderid) from transferorder")));
				}
				finally
				{
					// The saved culture is restored even when an assertion inside the try fails.
					Ui.Run(() => CultureInfo.CurrentCulture = culture);
				}
			}
		}

		/// <summary>
		/// The property name matches the selected column, so that Query can fill it.
		/// </summary>
		public class SerialRow { public string serialno { get; set; } }

		static string Lines(Server server, int transferOrderId) =>
			string.Join(", ", server.Query<LineRow>("select imasterid, quantity from transferorderitems where transferorderid = ? order by imasterid", transferOrderId).Select(l => $"{l.imasterid} {l.quantity}"));

		public class LineRow { public int imasterid { get; set; } public double quantity { get; set; } }

		/// <summary>
		/// The result is an empty list while the ItemsSource is null or of another type, so waits
		/// can call Any and Select on it without throwing.
		/// </summary>
		internal static List<Rest.TransferOrderRequest> Requests(TransferOrderRequestPage page) =>
			(Find<CollectionView>(page).ItemsSource as IEnumerable<Rest.TransferOrderRequest>)?.ToList() ?? new List<Rest.TransferOrderRequest>();

		/// <summary>Taps the row of this item, types the count into the quantity popup and saves.</summary>
		internal static void SetRequestCount(Views.TransferOrderRequestDetailPage detail, string sku, string count)
		{
			// Selecting the row opens the quantity popup. Single throws if the SKU is in no row or
			// in more than one.
			var rows = Find<CollectionView>(detail);
			Ui.Run(() => rows.SelectedItem = rows.ItemsSource.Cast<OfflineTransferOrderRequestItems>().Single(i => i.sku == sku));
			var popup = WaitPage("PopupElement");
			TypeQuantity(popup, count);
			Click(popup, App.GetString("Save"));
			// Waiting for the detail page to be on top again ensures that the popup has closed
			// before the next row is set.
			Assert.True(Ui.WaitUntil(() => Top == detail, Long));
		}

		/// <summary>Swipes the list row of this transfer order open, as its cell shows it, and taps
		/// the swipe item with this caption.</summary>
		static void SwipeAndInvoke(TransferOrderRequestPage page, int transferOrderId, string caption)
		{
			var list = Find<CollectionView>(page);
			Ui.Run(() =>
			{
				// A cell is built from the list's own item template and bound to the order, so its
				// swipe items act on that order just as they would on a shown row.
				var row = (SwipeView)list.ItemTemplate.CreateContent();
				row.BindingContext = Requests(page).Single(r => r.TransferOrderId == transferOrderId.ToString());
				// Only the left swipe items are searched, and exactly one of them must have a
				// label with the caption.
				var item = row.LeftItems.OfType<SwipeItemView>().Single(v => Descendants(v).OfType<Label>().Any(l => l.Text == caption));
				item.OnInvoked();
			});
		}

		static ReceiveWithoutPOPage OpenReceiveWithoutPO(HomePage home)
		{
			OpenMenu(home, App.GetString("Receiving"));
			var receive = WaitFor<ReceivePage>();
			// The button caption is composed from the Receive and WithoutPO resources, with "PO"
			// filled into the latter.
			Click(receive, App.GetString("Receive") + " " + string.Format(App.GetString("WithoutPO"), "PO"));
			return WaitFor<ReceiveWithoutPOPage>();
		}

		/// <summary>General page: types the receipt number, picks the supplier, Next.</summary>
		static ReceiveWithoutPOItemsPage ChooseSupplierAndGoOn(ReceiveWithoutPOPage carousel, string receiptNo, string supplier)
		{
			var general = Ui.Run(() => carousel.Children[0]);
			// The receipt number entry is found by its placeholder text.
			Type(general, e => e.Placeholder == "Add Custom Receipt #", receiptNo);
			PickSupplier(carousel, supplier);
			Click(general, App.GetString("Next"));
			Assert.True(Ui.WaitUntil(() => carousel.CurrentPage is ReceiveWithoutPOItemsPage, Long));
			return Ui.Run(() => (ReceiveWithoutPOItemsPage)carousel.CurrentPage);
		}

		/// <summary>Taps the supplier field, picks the supplier in its popup list and confirms.</summary>
		static void PickSupplier(ReceiveWithoutPOPage carousel, string supplier)
		{
			// The supplier field is the general page's first label that has a gesture recognizer,
			// which is what makes it tappable.
			var field = Find<Label>(Ui.Run(() => carousel.Children[0]), l => l.GestureRecognizers.Count > 0);
			Tap(field);
			var popup = WaitPage("PopupElement");
			var suppliers = Find<ListView>(popup);
			// When several suppliers share a name, the first one is taken.
			Ui.Run(() => suppliers.SelectedItem = suppliers.ItemsSource.Cast<SupplierListData>().First(s => s.SupplierName == supplier));
			Click(popup, "OK");
			// Waiting for both the popup to close and the label to show the supplier keeps Next
			// from running before the choice has landed.
			Assert.True(Ui.WaitUntil(() => Top == carousel && field.Text == supplier, Long));
		}

		/// <summary>Types into the item search bar and leaves it, as a typed SKU is entered.</summary>
		static void SearchItem(ReceiveWithoutPOItemsPage items, string text)
		{
			// The item search bar is the ComboBoxEntry with the ScanOrSearchItems placeholder,
			// which sets it apart from other search bars on the page.
			var bar = Find<SearchBar>(items, b => b is ComboBoxEntry && b.Placeholder == App.GetString("ScanOrSearchItems"));
			Ui.Run(() => bar.Text = text);
		}

		/// <summary>
		/// The quantity is typed into the dialog's PickerEntry.
		/// </summary>
		static void TypeQuantity(Page dialog, string quantity) => Type(dialog, e => e is PickerEntry, quantity);
	}
}
