// Stands in for Android.Content, Android.Content.PM and Android.Content.Res (Mono.Android): Context
// with the app's resources, package name and package manager, Intent, the dialog click arguments,
// and the configuration types Pelviria's MainActivity uses.
using System;

namespace Android.Content
{
	public class Context
	{
		public Res.Resources Resources { get; } = new Res.Resources();

		public string PackageName => Headless.AppPackage.Current.PackageName;

		public PM.PackageManager PackageManager { get; } = new PM.PackageManager();
	}

	public class Intent
	{
		public const string ActionView = "android.intent.action.VIEW";
		public const string CategoryDefault = "android.intent.category.DEFAULT";
		public const string CategoryBrowsable = "android.intent.category.BROWSABLE";

		internal Intent(string dataString)
		{
			DataString = dataString;
		}

		public string DataString { get; }
	}

	public class DialogClickEventArgs : EventArgs
	{
		internal DialogClickEventArgs()
		{
		}
	}
}

namespace Android.Content.PM
{
	public class PackageManager
	{
		internal PackageManager()
		{
		}

		/// <summary>Only the app's own package is installed here.</summary>
		public PackageInfo GetPackageInfo(string packageName, int flags)
		{
			Headless.AppPackage package = Headless.AppPackage.Current;
			if (packageName != package.PackageName)
				throw new ArgumentException("PackageManager.NameNotFoundException: " + packageName);
			return new PackageInfo(package.VersionName);
		}
	}

	public class PackageInfo
	{
		internal PackageInfo(string versionName)
		{
			VersionName = versionName;
		}

		public string VersionName { get; }
	}

	[Flags]
	public enum ConfigChanges
	{
		Orientation = 0x80,
		ScreenSize = 0x400,
	}

	public enum LaunchMode
	{
		Multiple = 0,
		SingleTop = 1,
		SingleTask = 2,
	}

	public enum Permission
	{
		Denied = -1,
		Granted = 0,
	}
}

namespace Android.Content.Res
{
	public class Resources
	{
		internal Resources()
		{
		}

		/// <summary>The value strings.xml holds for the name the Resource designer gives this id.</summary>
		public string GetString(int id) => Headless.AppPackage.Current.GetString(id);
	}

	public class Configuration
	{
		public UiMode UiMode { get; set; }
	}

	[Flags]
	public enum UiMode
	{
		NightNo = 0x10,
		NightYes = 0x20,
	}
}
