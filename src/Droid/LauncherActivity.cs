using Android.App;
using Android.OS;

namespace Pelviria.Droid
{
	/// <summary>
	/// The activity Android starts from the launcher. It hands over to MainActivity and ends.
	/// </summary>
	[Activity(Label = "Pelviria", Icon = "@drawable/icon", Theme = "@style/CustomTheme", MainLauncher = true)]
	public class LauncherActivity : Activity
	{
		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
			StartActivity(typeof(MainActivity));
			Finish();
		}
	}
}
