// Stands in for the Xamarin.Forms Android platform's services (IPlatformServices, the animation
// Ticker, Device.Info and the system styles), headless: the main thread is Headless.MainLoop,
// timers fire on it, animations finish at once, and the screen is a portrait phone.
using System;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Headless
{
	internal sealed class PlatformServices : IPlatformServices
	{
		public bool IsInvokeRequired => !MainLoop.IsMainThread;

		public string RuntimePlatform => Device.Android;

		public OSAppTheme RequestedTheme => OSAppTheme.Light;

		public void BeginInvokeOnMainThread(Action action) => MainLoop.Post(action);

		public Ticker CreateTicker() => new InstantTicker();

		public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

		public string GetHash(string input) => GetMD5Hash(input);

		public string GetMD5Hash(string input)
		{
			using (MD5 md5 = MD5.Create())
			{
				var hex = new StringBuilder();
				foreach (byte b in md5.ComputeHash(Encoding.UTF8.GetBytes(input)))
					hex.Append(b.ToString("x2"));
				return hex.ToString();
			}
		}

		public Color GetNamedColor(string name) => Color.Default;

		/// <summary>Android's sizes in scaled pixels.</summary>
		public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
		{
			switch (size)
			{
				case NamedSize.Micro: return 10;
				case NamedSize.Small: return 14;
				case NamedSize.Medium: return 17;
				case NamedSize.Large: return 22;
				case NamedSize.Body: return 16;
				case NamedSize.Header: return 96;
				case NamedSize.Title: return 24;
				case NamedSize.Subtitle: return 16;
				case NamedSize.Caption: return 12;
				default: return 14;
			}
		}

		/// <summary>Only pages are platform-enabled here, and nothing native has a size.</summary>
		public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) =>
			new SizeRequest(new Size(0, 0));

		public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
		{
			using (var client = new HttpClient())
			{
				HttpResponseMessage response = await client.GetAsync(uri, cancellationToken).ConfigureAwait(false);
				if (!response.IsSuccessStatusCode)
					return null;
				return await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
			}
		}

		/// <summary>The app's private store; UriImageSource keeps its image cache there.</summary>
		public IIsolatedStorageFile GetUserStoreForApplication() => new IsolatedStore();

		public void OpenUriAction(Uri uri) => Console.WriteLine("[open] " + uri);

		public void QuitApplication() => MainLoop.Post(Ui.Quit);

		/// <summary>Fires on the main thread after each interval while the callback returns true
		/// (like Android's Handler.PostDelayed). A reset of the device stops it.</summary>
		public void StartTimer(TimeSpan interval, Func<bool> callback)
		{
			int generation = Ui.Generation;
			Timer timer = null;
			timer = new Timer(_ => MainLoop.Post(() =>
			{
				if (generation == Ui.Generation && callback())
					timer.Change(interval, Timeout.InfiniteTimeSpan);
				else
					timer.Dispose();
			}), null, interval, Timeout.InfiniteTimeSpan);
		}

		/// <summary>Animations run as if the system had them turned off: each ends at once at its
		/// final value, and awaiting it completes.</summary>
		sealed class InstantTicker : Ticker
		{
			public override bool SystemEnabled => false;

			protected override void EnableTimer()
			{
			}

			protected override void DisableTimer()
			{
			}
		}
	}

	/// <summary>A portrait phone: 1080 x 1920 pixels at 2.625 pixels per unit.</summary>
	internal sealed class PhoneDeviceInfo : Xamarin.Forms.Internals.DeviceInfo
	{
		public const double PixelWidth = 1080;
		public const double PixelHeight = 1920;
		public const double Density = 2.625;

		public PhoneDeviceInfo()
		{
			CurrentOrientation = DeviceOrientation.Portrait;
		}

		public override Size PixelScreenSize => new Size(PixelWidth, PixelHeight);

		public override Size ScaledScreenSize => new Size(PixelWidth / Density, PixelHeight / Density);

		public override double ScalingFactor => Density;
	}

	/// <summary>The styles behind Device.Styles (TitleStyle, BodyStyle, ...).</summary>
	internal sealed class SystemResourcesProvider : ISystemResourcesProvider
	{
		public IResourceDictionary GetSystemResources()
		{
			var resources = new ResourceDictionary();
			resources[Device.Styles.TitleStyleKey] = LabelStyle(24);
			resources[Device.Styles.SubtitleStyleKey] = LabelStyle(16);
			resources[Device.Styles.BodyStyleKey] = LabelStyle(14);
			resources[Device.Styles.CaptionStyleKey] = LabelStyle(12);
			resources[Device.Styles.ListItemTextStyleKey] = LabelStyle(17);
			resources[Device.Styles.ListItemDetailTextStyleKey] = LabelStyle(14);
			return resources;
		}

		static Style LabelStyle(double fontSize)
		{
			var style = new Style(typeof(Label));
			style.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = fontSize });
			return style;
		}
	}

	/// <summary>Android's isolated storage for the app: a folder in the app's data folder.</summary>
	internal sealed class IsolatedStore : IIsolatedStorageFile
	{
		static string Full(string path) => Path.Combine(Xamarin.Essentials.FileSystem.AppDataDirectory, "isolatedstorage", path);

		public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Full(path)));

		public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

		public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

		public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTime(Full(path))));

		public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => Task.FromResult<Stream>(File.Open(Full(path), mode, access));

		public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(File.Open(Full(path), mode, access, share));
	}
}
