/*
 * Base page that asks for landscape lock through MessagingCenter when built and on each
 * appearance, and asks to unlock rotation when it disappears.
 */
using Xamarin.Forms;

namespace Pelviria
{
	public class LandscapePage : ContentPage
	{
		public LandscapePage ()
		{
			MessagingCenter.Send(this, "LockLandscapeMode");
		}

		protected override void OnAppearing ()
		{
			base.OnAppearing ();
			MessagingCenter.Send(this, "LockLandscapeMode");
		}

		protected override void OnDisappearing ()
		{
			base.OnDisappearing ();
			MessagingCenter.Send(this, "UnlockRotation");
		}
	}
}
