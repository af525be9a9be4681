// Stands in for Xamarin.Essentials (the package's own net48 build throws): Connectivity (switched
// by Headless.Phone.NetworkAccess), Permissions (the camera is granted), Vibration (silent),
// DeviceDisplay and DeviceInfo (a portrait phone), FileSystem (a folder on this machine, set by
// Headless.Phone.AppDataDirectory), MainThread and Platform, with the members Pelviria calls.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
	public enum NetworkAccess
	{
		Unknown,
		None,
		Local,
		ConstrainedInternet,
		Internet,
	}

	public class ConnectivityChangedEventArgs : EventArgs
	{
		internal ConnectivityChangedEventArgs(NetworkAccess access)
		{
			NetworkAccess = access;
		}

		public NetworkAccess NetworkAccess { get; }
	}

	public static class Connectivity
	{
		static volatile NetworkAccess access = NetworkAccess.Internet;

		public static NetworkAccess NetworkAccess => access;

		public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

		/// <summary>On the main thread, as Android's connectivity broadcast.</summary>
		internal static void Change(NetworkAccess value)
		{
			access = value;
			ConnectivityChanged?.Invoke(null, new ConnectivityChangedEventArgs(value));
		}

		/// <summary>Back on the Internet, with no handlers from an earlier app.</summary>
		internal static void Reset()
		{
			access = NetworkAccess.Internet;
			ConnectivityChanged = null;
		}
	}

	public enum PermissionStatus
	{
		Unknown,
		Denied,
		Granted,
	}

	public static class Permissions
	{
		public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new() =>
			new TPermission().CheckStatusAsync();

		public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new() =>
			new TPermission().RequestAsync();

		public abstract class BasePermission
		{
			public abstract Task<PermissionStatus> CheckStatusAsync();

			public abstract Task<PermissionStatus> RequestAsync();
		}

		/// <summary>The user has granted the camera.</summary>
		public class Camera : BasePermission
		{
			public override Task<PermissionStatus> CheckStatusAsync() => Task.FromResult(PermissionStatus.Granted);

			public override Task<PermissionStatus> RequestAsync() => Task.FromResult(PermissionStatus.Granted);
		}
	}

	public static class Vibration
	{
		/// <summary>No motor here.</summary>
		public static void Vibrate()
		{
		}
	}

	public enum DisplayOrientation
	{
		Unknown,
		Portrait,
		Landscape,
	}

	public readonly struct DisplayInfo
	{
		public DisplayInfo(double width, double height, DisplayOrientation orientation)
		{
			Width = width;
			Height = height;
			Orientation = orientation;
		}

		/// <summary>In pixels.</summary>
		public double Width { get; }

		/// <summary>In pixels.</summary>
		public double Height { get; }

		public DisplayOrientation Orientation { get; }
	}

	public static class DeviceDisplay
	{
		public static DisplayInfo MainDisplayInfo { get; } = new DisplayInfo(
			Headless.PhoneDeviceInfo.PixelWidth, Headless.PhoneDeviceInfo.PixelHeight, DisplayOrientation.Portrait);
	}

	public static class DeviceInfo
	{
		public static string Model => "Headless phone";
	}

	public static class FileSystem
	{
		static string appDataDirectory;

		public static string AppDataDirectory =>
			appDataDirectory ?? throw new InvalidOperationException("No data folder: set Headless.Phone.AppDataDirectory (Launcher.Start does).");

		internal static void SetAppDataDirectory(string folder) => appDataDirectory = folder;
	}

	public static class MainThread
	{
		public static void BeginInvokeOnMainThread(Action action) => Headless.MainLoop.Post(action);
	}

	public static class Platform
	{
		public static void Init(global::Android.App.Activity activity, global::Android.OS.Bundle bundle)
		{
		}

		/// <summary>No permission request is ever pending here.</summary>
		public static void OnRequestPermissionsResult(int requestCode, string[] permissions, global::Android.Content.PM.Permission[] grantResults)
		{
		}
	}
}
