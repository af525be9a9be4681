using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Headless;
using Pelviria;
using Pelviria.Data;
using Pelviria.Elements;
using SQLite;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Pelviria.Tests
{
	/// <summary>
	/// The server replacement (stubs/server) as a child process on a free loopback port, with its
	/// own state file, which the tests read to see what the server holds.
	/// </summary>
	public sealed class Server : IDisposable
	{
		public readonly string Url;
		public readonly string StatePath;
		readonly Process process;

		/// <summary>A new server, or with restartOf the same one started again (its address and state).</summary>
		public Server(string seedPath = null, Server restartOf = null)
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			Url = restartOf?.Url ?? "http://127.0.0.1:" + port;
			StatePath = restartOf?.StatePath ?? Path.Combine(Harness.NewFolder("server"), "state.sqlite");

			string dll = Path.Combine(Harness.RepoRoot, "stubs", "server", "bin", "Debug", "net10.0", "PelviriaServer.dll");
			string args = $"\"{dll}\" --urls {Url} --state \"{StatePath}\"" + (seedPath == null ? "" : $" --seed \"{seedPath}\"");
			process = Process.Start(new ProcessStartInfo("dotnet", args)
			{
				UseShellExecute = false,
				RedirectStandardOutput = true,
				RedirectStandardError = true,
			});
			var ready = new ManualResetEventSlim();
			process.OutputDataReceived += (s, e) => { if (e.Data != null && e.Data.Contains("Now listening")) ready.Set(); };
			process.ErrorDataReceived += (s, e) => { };
			process.BeginOutputReadLine();
			process.BeginErrorReadLine();
			Assert.True(ready.Wait(TimeSpan.FromSeconds(60)), "server replacement did not start");
		}

		/// <summary>Reads the server's state.</summary>
		public List<T> Query<T>(string sql, params object[] args) where T : new()
		{
			using (var db = new SQLiteConnection(StatePath, SQLiteOpenFlags.ReadOnly))
				return db.Query<T>(sql, args);
		}

		public T Scalar<T>(string sql, params object[] args)
		{
			using (var db = new SQLiteConnection(StatePath, SQLiteOpenFlags.ReadOnly))
				return db.ExecuteScalar<T>(sql, args);
		}

		/// <summary>Changes the server's state as its back office would.</summary>
		public void Execute(string sql, params object[] args)
		{
			using (var db = new SQLiteConnection(StatePath))
				db.Execute(sql, args);
		}

		/// <summary>The quantity of the item in stock at the location.</summary>
		public double Stock(int location, int item) =>
			Scalar<double>("select coalesce(sum(quantity), 0) from stock where invlocationid = ? and imasterid = ?", location, item);

		public void Dispose()
		{
			try { process.Kill(); process.WaitForExit(5000); } catch (InvalidOperationException) { }
		}
	}

	/// <summary>
	/// Starts the app through the launcher on a fresh phone, and drives its pages as touches would.
	/// </summary>
	public static class Harness
	{
		public static readonly TimeSpan Long = TimeSpan.FromSeconds(60);

		public static string RepoRoot
		{
			get
			{
				var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
				while (!Directory.Exists(Path.Combine(dir.FullName, "stubs", "server")))
					dir = dir.Parent;
				return dir.FullName;
			}
		}

		public static string NewFolder(string name)
		{
			string path = Path.Combine(Path.GetTempPath(), "pelviria-tests", name + "-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(path);
			return path;
		}

		/// <summary>
		/// Starts the app as a fresh install would be started, in a new data folder. With a server,
		/// the device setting points at it first, as WebServerPage would have saved it.
		/// </summary>
		public static void Start(Server server = null, string dataFolder = null, Func<Dialog, string> dialogs = null)
		{
			// What one process run of the app would start with.
			App.LoggedInUser = null;
			App.oldSession = null;
			App.restfulSession = null;
			App.SSOEnabled = false;
			App.status = null;
			App.auth0LoginResult = null;
			App.userPassForReconnectingSession = null;
			Dialogs.Handler = dialogs ?? (d => d.Buttons.FirstOrDefault());
			dataFolder = dataFolder ?? NewFolder("data");
			Phone.AppDataDirectory = dataFolder;
			BaseDataAccess.ResetConnection();
			BaseDataAccess.CreateTables();
			DeviceSettings settings = DeviceSettingsDataAccess.GetDeviceSettings();
			if (server != null)
			{
				settings.webserviceurl = server.Url;
				DeviceSettingsDataAccess.UpdateSettings(settings);
			}
			// RestManager reads the setting once per process run.
			Rest.RestManager.ServiceUrl = settings.webserviceurl;
			Rest.RestManager.FlushCache();
			Launcher.Start(dataFolder);
			Assert.True(Ui.WaitUntil(() => Top is LoginPage || Top is HomePage, Long), "the app did not start");
		}

		/// <summary>Logs in through the login page and waits for the home page.</summary>
		public static HomePage Login(string username, string password)
		{
			var page = WaitFor<LoginPage>();
			Type(page, e => e.IsPassword == false, username);
			Type(page, e => e.IsPassword, password);
			Click(page, App.GetString("Login"));
			return WaitFor<HomePage>();
		}

		/// <summary>The page on top: the last modal page, else the navigation stack's top.</summary>
		public static Page Top
		{
			get
			{
				INavigation navigation = Application.Current?.MainPage?.Navigation;
				return navigation == null ? null : navigation.ModalStack.LastOrDefault() ?? navigation.NavigationStack.LastOrDefault();
			}
		}

		public static T WaitFor<T>(TimeSpan? timeout = null) where T : Page
		{
			Assert.True(Ui.WaitUntil(() => Top is T, timeout ?? Long),
				$"waited for {typeof(T).Name}, the screen shows {Ui.Run(() => Top?.GetType().Name)}; dialogs: {string.Join(" | ", Dialogs.Log)}");
			return Ui.Run(() => (T)Top);
		}

		/// <summary>Every element under root, depth first.</summary>
		public static IEnumerable<Element> Descendants(Element root)
		{
			foreach (Element child in ((IElementController)root).LogicalChildren)
			{
				yield return child;
				foreach (Element e in Descendants(child))
					yield return e;
			}
		}

		public static T Find<T>(Element root, Func<T, bool> match = null) where T : Element
		{
			T found = Ui.Run(() => Descendants(root).OfType<T>().FirstOrDefault(e => (match == null || match(e)) && IsShown(e)));
			Assert.True(found != null, $"no {typeof(T).Name} found on {root.GetType().Name}");
			return found;
		}

		static bool IsShown(Element e)
		{
			for (Element el = e; el != null; el = el.Parent)
				if (el is VisualElement v && !v.IsVisible)
					return false;
			return true;
		}

		/// <summary>Types into the entry as a touch would: it gains focus, takes the text, loses
		/// focus, and Completed is sent.</summary>
		public static void Type(Element root, Func<Entry, bool> match, string text)
		{
			Entry entry = Find(root, match);
			Ui.Run(() =>
			{
				Touch(entry, true);
				entry.Text = text;
				Touch(entry, false);
				((IEntryController)entry).SendCompleted();
			});
		}

		/// <summary>The user touches the field (focus) or elsewhere (focus lost), as the renderer
		/// reports it (Entry.Focus/Unfocus do nothing without a renderer).</summary>
		public static void Touch(VisualElement element, bool focused) =>
			Ui.Run(() => ((IVisualElementController)element).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, focused));

		/// <summary>Taps the button as a finger does: Pressed, Released, then Clicked.</summary>
		public static void Click(Element root, string text)
		{
			Button button = Find<Button>(root, b => b.Text == text);
			Ui.Run(() =>
			{
				((IButtonController)button).SendPressed();
				((IButtonController)button).SendReleased();
				((IButtonController)button).SendClicked();
			});
		}

		/// <summary>Taps the view's tap gesture.</summary>
		public static void Tap(View view) =>
			Ui.Run(() => view.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(view));

		/// <summary>Taps the home page's tile that holds the view.</summary>
		public static void TapTile(View view) => Tap((View)view.Parent);

		/// <summary>Activates the page's toolbar item with this text.</summary>
		public static void ToolbarItem(Page page, string text)
		{
			var item = Ui.Run(() => page.ToolbarItems.First(i => i.Text == text));
			Ui.Run(() => ((IMenuItemController)item).Activate());
		}

		/// <summary>Taps the list's first row that matches, once it is listed.</summary>
		public static void TapRow<T>(ListView list, Func<T, bool> match)
		{
			int index = -1;
			Assert.True(Ui.WaitUntil(() => (index = list.ItemsSource.Cast<object>().ToList().FindIndex(o => o is T t && match(t))) >= 0, Long), "no such row");
			Ui.Run(() => list.NotifyRowTapped(index, null));
		}

		/// <summary>Taps the side menu's entry with this name.</summary>
		public static void OpenMenu(HomePage home, string name) =>
			TapRow(Find<ListView>(home), (NavigationMenuItem i) => i.Name == name);

		/// <summary>Waits until a page of this type is on top and returns it (for the app's internal
		/// pages: PopupElement, CountModal, StockAdjustPage, ZenAlert).</summary>
		public static Page WaitPage(string typeName)
		{
			Assert.True(Ui.WaitUntil(() => Top?.GetType().Name == typeName, Long), $"waited for {typeName}, the screen shows {Ui.Run(() => Top?.GetType().Name)}; dialogs: {string.Join(" | ", Dialogs.Log)}");
			return Ui.Run(() => Top);
		}

		/// <summary>Holds the barcode before the camera and taps the page's scan icon.</summary>
		public static void ScanInto(Page page, string barcode)
		{
			Phone.EnqueueBarcode(barcode);
			Tap(Find<Image>(page, i => (i.Source as FileImageSource)?.File == "BarcodeScan.png"));
		}

		/// <summary>Taps the dialog's serial scan button (the one with this caption, else whichever
		/// it has) and returns the serial panel it opens.</summary>
		public static Page OpenSerials(Page dialog, string caption = null)
		{
			Click(dialog, caption ?? Ui.Run(() => Find<SerialScanButton>(dialog).Text));
			Assert.True(Ui.WaitUntil(() => Top != dialog && Top.GetType().Name == "PopupElement", Long), "no serial panel");
			return Ui.Run(() => Top);
		}

		/// <summary>Scans the serials in the dialog's serial panel and closes it.</summary>
		public static void ScanSerials(Page dialog, params string[] serials)
		{
			var panel = OpenSerials(dialog);
			foreach (string serial in serials)
				Type(panel, e => true, serial);
			Click(panel, App.GetString("Close"));
			Assert.True(Ui.WaitUntil(() => Top == dialog, Long));
		}

		/// <summary>Synchronises from the Settings page and waits until it has ended there.</summary>
		public static AdminPage Synchronise(HomePage home)
		{
			OpenMenu(home, App.GetString("Settings"));
			var admin = WaitFor<AdminPage>();
			Click(admin, "Synchronize Database");
			Assert.True(Ui.WaitUntil(() => Descendants(admin).OfType<Label>().Any(l => l.Text == "All Done" || l.Text == "All Failed" || l.Text == "Upload Failed"), Long));
			return admin;
		}

		/// <summary>Reads the app's own inventory database, as last downloaded.</summary>
		public static List<T> Local<T>(string sql) where T : new()
		{
			string path = Path.Combine(Phone.AppDataDirectory, App.Settings.lastcompanyid.ToString(), "zen_inventory.sqlite");
			using (var db = new SQLiteConnection(path, SQLiteOpenFlags.ReadOnly))
				return db.Query<T>(sql);
		}

		/// <summary>A copy of the server's seed with one text replaced, for a server started with it.</summary>
		public static string SeedWith(string oldText, string newText)
		{
			string seed = File.ReadAllText(Path.Combine(RepoRoot, "stubs", "server", "seed.sql"));
			string changed = seed.Replace(oldText, newText);
			Assert.NotEqual(seed, changed);
			string path = Path.Combine(NewFolder("seed"), "seed.sql");
			File.WriteAllText(path, changed);
			return path;
		}

		/// <summary>Answers the app's own alert page (ZenAlert) with the button that has this text.</summary>
		public static string AnswerAlert(string buttonText)
		{
			var alert = WaitPage("ZenAlert");
			string text = Ui.Run(() => string.Join(" ", Descendants(alert).OfType<Label>().Select(l => l.Text)));
			Click(alert, buttonText);
			Assert.True(Ui.WaitUntil(() => Top != alert, Long));
			return text;
		}
	}
}
