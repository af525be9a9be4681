// Stands in for Xamarin.Forms.Platform.Android.FormsApplicationActivity: LoadApplication makes the
// app Application.Current, starts it and shows its MainPage (Headless.Screen); the back button goes
// to the page on top, and the activity finishes when no page takes it.
using Xamarin.Forms;

namespace Xamarin.Forms.Platform.Android
{
	public class FormsApplicationActivity : global::Android.App.Activity
	{
		Application application;

		protected void LoadApplication(Application application)
		{
			this.application = application;
			global::Xamarin.Forms.Application.SetCurrentApplication(application);
			// Android's onStart comes after onCreate, and the first layout after that.
			Headless.MainLoop.Post(application.SendStart);
			Headless.Screen.Show(application);
		}

		public override void OnBackPressed()
		{
			var modals = application?.NavigationProxy.ModalStack;
			Page top = modals != null && modals.Count > 0 ? modals[modals.Count - 1] : application?.MainPage;
			if (top != null && top.SendBackButtonPressed())
				return;
			base.OnBackPressed();
		}

		/// <summary>The activity goes away: the app is sent to sleep.</summary>
		internal override void PerformFinish()
		{
			application?.SendSleep();
		}
	}
}
