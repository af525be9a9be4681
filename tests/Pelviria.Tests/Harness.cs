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

		public Server(string seedPath = null)
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			Url = "http://127.0.0.1:" + port;
			StatePath = Path.Combine(Harness.NewFolder("server"), "state.sqlite");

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

		public static void Type(Element root, Func<Entry, bool> match, string text)
		{
			Entry entry = Find(root, match);
			Ui.Run(() =>
			{
				entry.Focus();
				entry.Text = text;
				entry.Unfocus();
				((IEntryController)entry).SendCompleted();
			});
		}

		public static void Click(Element root, string text)
		{
			Button button = Find<Button>(root, b => b.Text == text);
			Ui.Run(() => ((IButtonController)button).SendClicked());
		}

		/// <summary>Answers the app's own alert page (ZenAlert) with the button that has this text.</summary>
		public static string AnswerAlert(string buttonText)
		{
			Assert.True(Ui.WaitUntil(() => Top?.GetType().Name == "ZenAlert", Long), "no alert was shown");
			var alert = Ui.Run(() => Top);
			string text = Ui.Run(() => string.Join(" ", Descendants(alert).OfType<Label>().Select(l => l.Text)));
			Click(alert, buttonText);
			Assert.True(Ui.WaitUntil(() => Top != alert, Long));
			return text;
		}
	}
}
