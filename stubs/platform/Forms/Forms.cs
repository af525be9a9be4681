// Stands in for the static Xamarin.Forms.Forms class of the Xamarin.Forms Android platform
// (Init, SetFlags, SetTitleBarVisibility, ViewInitialized) and its two small types. Init installs
// the headless platform: platform services, device info, phone idiom, system styles and the
// dialog answering.
using System;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
	public static class Forms
	{
		static string[] flags = new string[0];

		public static void Init(global::Android.Content.Context activity, global::Android.OS.Bundle bundle)
		{
			Device.PlatformServices = new Headless.PlatformServices();
			Device.Info = new Headless.PhoneDeviceInfo();
			Device.SetIdiom(TargetIdiom.Phone);
			Device.SetFlags(flags);
			DependencyService.Register<ISystemResourcesProvider, Headless.SystemResourcesProvider>();
			Headless.Dialogs.Install();
		}

		/// <summary>Must be called before Init, as on Android.</summary>
		public static void SetFlags(params string[] flags)
		{
			Forms.flags = flags;
		}

		/// <summary>There is no title bar to show or hide here.</summary>
		public static void SetTitleBarVisibility(AndroidTitleBarVisibility visibility)
		{
		}

		/// <summary>Raised on Android when a native view is made for an element. No native views
		/// exist here, so it never fires.</summary>
		public static event EventHandler<ViewInitializedEventArgs> ViewInitialized
		{
			add { }
			remove { }
		}
	}

	public enum AndroidTitleBarVisibility
	{
		Always,
		Never,
	}

	public class ViewInitializedEventArgs : EventArgs
	{
		internal ViewInitializedEventArgs()
		{
		}

		public VisualElement View { get; }

		public global::Android.Views.View NativeView { get; }
	}
}
