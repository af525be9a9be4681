// Stands in for Android.App (Mono.Android): Activity, Application, AlertDialog and the
// [Activity] / [IntentFilter] attributes, with the members Pelviria calls.
using System;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;

namespace Android.App
{
	/// <summary>
	/// Starting and finishing an activity go through Headless.Activities, OnCreate always receives
	/// a null bundle, and AlertDialog.Show puts its buttons to Headless.Dialogs, then runs the
	/// handler of the button whose text comes back.
	/// </summary>
	public class Activity : Context
	{
		public Application Application => Application.Instance;

		/// <summary>
		/// BaseContext is the one shared Application here, unlike Android, where an activity's base
		/// context is a separate context object and not the Application.
		/// </summary>
		public Context BaseContext => Application.Instance;

		protected virtual void OnCreate(Bundle savedInstanceState)
		{
		}

		protected virtual void OnNewIntent(Intent intent)
		{
		}

		public virtual void OnConfigurationChanged(Configuration newConfig)
		{
		}

		/// <summary>Android's default: the activity finishes.</summary>
		public virtual void OnBackPressed()
		{
			Finish();
		}

		public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
		{
		}

		public void StartActivity(Type type) => Headless.Activities.Start(type);

		public void Finish() => Headless.Activities.Finish(this);

		internal void PerformCreate() => OnCreate(null);

		internal void PerformNewIntent(Intent intent) => OnNewIntent(intent);

		internal virtual void PerformFinish()
		{
		}
	}

	public class Application : Context
	{
		internal static readonly Application Instance = new Application();

		Application()
		{
		}

		public static Context Context => Instance;
	}

	public class AlertDialog
	{
		string title;
		string message;
		string button1;
		string button2;
		EventHandler<DialogClickEventArgs> handler1;
		EventHandler<DialogClickEventArgs> handler2;

		AlertDialog()
		{
		}

		public void SetTitle(string title) => this.title = title;

		public void SetMessage(string message) => this.message = message;

		/// <summary>The positive button (BUTTON1).</summary>
		public void SetButton(string text, EventHandler<DialogClickEventArgs> handler)
		{
			button1 = text;
			handler1 = handler;
		}

		/// <summary>The negative button (BUTTON2).</summary>
		public void SetButton2(string text, EventHandler<DialogClickEventArgs> handler)
		{
			button2 = text;
			handler2 = handler;
		}

		/// <summary>Shows the dialog and returns at once; the chosen button's handler runs later on
		/// the main thread. No answer (dismissed) runs neither.</summary>
		public void Show()
		{
			var buttons = new System.Collections.Generic.List<string>();
			if (button1 != null) buttons.Add(button1);
			if (button2 != null) buttons.Add(button2);
			Headless.Dialogs.Ask("AlertDialog", title, message, buttons.ToArray(), answer =>
			{
				if (answer == null)
					return;
				if (answer == button1)
					handler1?.Invoke(this, new DialogClickEventArgs());
				else if (answer == button2)
					handler2?.Invoke(this, new DialogClickEventArgs());
			});
		}

		public class Builder
		{
			public Builder(Context context)
			{
			}

			public AlertDialog Create() => new AlertDialog();
		}
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ActivityAttribute : Attribute
	{
		public string Label { get; set; }
		public string Icon { get; set; }
		public string Theme { get; set; }
		public bool MainLauncher { get; set; }
		public ConfigChanges ConfigurationChanges { get; set; }
		public LaunchMode LaunchMode { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class IntentFilterAttribute : Attribute
	{
		public IntentFilterAttribute(string[] actions)
		{
		}

		public string[] Categories { get; set; }
		public string DataScheme { get; set; }
		public string DataHost { get; set; }
		public string DataPathPrefix { get; set; }
	}
}
