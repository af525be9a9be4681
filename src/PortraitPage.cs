using Xamarin.Forms;

namespace Pelviria
{
	/// <summary>
	/// Base page that asks for portrait lock as soon as it is constructed, and again each time it appears.
	/// </summary>
	public class PortraitPage : ContentPage
	{
		public PortraitPage ()
		{
			MessagingCenter.Send(this, "LockPortraitMode");
			// The green background covers any page that does not set its own colour.
			BackgroundColor = Color.Green;
		}
		
		protected override void OnAppearing ()
		{
			base.OnAppearing ();
			MessagingCenter.Send(this, "LockPortraitMode");
		}
		
		protected override void OnDisappearing ()
		{
			base.OnDisappearing ();
			// The lock is released on every disappearance, including when another page is pushed
			// over this one.
			MessagingCenter.Send(this, "UnlockRotation");
		}
	}
}
