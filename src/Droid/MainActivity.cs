/*
 * Android activity that starts the Forms app and links page messages to native behaviour. OnCreate
 * initializes the platform libraries, subscribes to MessagingCenter messages that toggle the title
 * bar or set the rotation flags, and then loads the App. The rotation flags are applied in
 * OnConfigurationChanged, which also maps the system night mode onto the app theme. Sign-in
 * redirects arrive through OnNewIntent, and the back button asks for confirmation while the
 * receive page flag is set.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms;
using Pelviria.Data;
using Xamarin.Essentials;
using System;
using Android.Content.Res;
using ZXing.Mobile;
using Pelviria;

namespace Pelviria.Droid
{
	/// <summary>
	/// SingleTop launch mode makes a sign-in redirect that matches the intent filters reach the
	/// running activity through OnNewIntent. Declaring screen size and orientation changes sends
	/// them to OnConfigurationChanged instead of recreating the activity.
	/// </summary>
	[Activity (Label = "Pelviria", Icon = "@drawable/icon", Theme = "@style/CustomTheme", MainLauncher = false, LaunchMode = LaunchMode.SingleTop, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
	[IntentFilter(new[] { Android.Content.Intent.ActionView },
			  Categories = new[] { Android.Content.Intent.CategoryDefault, Android.Content.Intent.CategoryBrowsable },
			  DataScheme = "com.pelviria.pelviriadroid",
			  DataHost = "signin-one.example",
			  DataPathPrefix = "/android/com.pelviria.pelviriadroid/callback")]
    [IntentFilter(new[] { Android.Content.Intent.ActionView },
              Categories = new[] { Android.Content.Intent.CategoryDefault, Android.Content.Intent.CategoryBrowsable },
              DataScheme = "com.pelviria.pelviriadroid",
              DataHost = "signin-two.example",
              DataPathPrefix = "/android/com.pelviria.pelviriadroid/callback")]

	public class MainActivity : FormsApplicationActivity
	{
        // Both flags start false, so a configuration change that arrives before any lock or unlock
        // message takes the portrait branch.
        private bool _allowLandscape;
        private bool _allowPortrait;

		protected override void OnCreate(Bundle bundle)
		{
			Xamarin.Insights.Initialize("YOUR_INSIGHTS_API_KEY", this);
			base.OnCreate(bundle);

			Xamarin.Essentials.Platform.Init(this, bundle);

            // The title bar messages are accepted only from HomePage senders.
            MessagingCenter.Subscribe<HomePage>(this, "HideActionBar", (sender) => {
                Forms.SetTitleBarVisibility(AndroidTitleBarVisibility.Never);       
            });

            MessagingCenter.Subscribe<HomePage>(this, "ShowActionBar", (sender) => {
                Forms.SetTitleBarVisibility(AndroidTitleBarVisibility.Always);
            });

            // Rotation messages only set the flags and reapply them by calling
            // OnConfigurationChanged with an empty Configuration. Subscriptions are filtered by
            // sender type, so PortraitPage and LandscapePage each need their own UnlockRotation
            // subscription.
            MessagingCenter.Subscribe<PortraitPage>(this, "LockPortraitMode", (sender) => {               
                this._allowLandscape = false;
                this._allowPortrait = true;
                this.OnConfigurationChanged(new Configuration());
            });

            MessagingCenter.Subscribe<PortraitPage>(this, "UnlockRotation", (sender) => {
                this._allowLandscape = true;
                this._allowPortrait = true;
                this.OnConfigurationChanged(new Configuration());
            });

            MessagingCenter.Subscribe<LandscapePage>(this, "LockLandscapeMode", (sender) => {                
                this._allowLandscape = true;
                this._allowPortrait = false;
                this.OnConfigurationChanged(new Configuration());
            });

            MessagingCenter.Subscribe<LandscapePage>(this, "UnlockRotation", (sender) => {
                this._allowLandscape = true;
                this._allowPortrait = true;
                this.OnConfigurationChanged(new Configuration());
            });

            // The experimental flags have to be set before Forms.Init for the SwipeView and
            // RadioButton controls to be available.
            Forms.SetFlags(new[] { "SwipeView_Experimental", "RadioButton_Experimental" });
            Forms.Init(this, bundle);
            ZXing.Net.Mobile.Forms.Android.Platform.Init();


			MobileBarcodeScanner.Initialize(Application);
            
            // Copies each view's ClassId into the native ContentDescription, giving accessibility
            // services and UI test tools an identifier; views without a ClassId are left
            // unchanged.
            Forms.ViewInitialized += (sender, e) =>
            {
                if(!string.IsNullOrWhiteSpace(e.View.ClassId))
                {
                    e.NativeView.ContentDescription = e.View.ClassId;
                }
            };



            // These App statics are set before the App instance is created; the version shown is
            // the package's version name.
            App.BaseContext = BaseContext;
            App.QuaralixMode = false;
            Context context = Android.App.Application.Context;
            App.VersionNumber = context.PackageManager.GetPackageInfo(context.PackageName, 0).VersionName;
            LoadApplication(new App());
        }

        protected override async void OnNewIntent(Android.Content.Intent intent)
        {
            base.OnNewIntent(intent);
            // Passes the redirect URI to the OIDC client's mediator, which completes the pending
            // browser sign-in.
            Auth0.OidcClient.ActivityMediator.Instance.Send(intent.DataString);
         }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            // Forwards the results to Essentials so that its pending permission requests complete.
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        public override void OnConfigurationChanged(Android.Content.Res.Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);

            // When both flags are true rotation is unlocked; otherwise the disallowed orientation
            // decides which lock applies.
            if (_allowLandscape && _allowPortrait)
            {
                UnlockRotation();
            }
            else if (!_allowLandscape)
            {
                LockPortraitRotation();
            }
            else if (!_allowPortrait)
            {
                LockLandscapeRotation();
            }
            else
            {
                UnlockRotation();
            }

            try
            {

                // The app theme follows the system night mode flags, and any exception raised here
                // is swallowed.
                if (newConfig.UiMode.HasFlag(UiMode.NightYes)) // Dark theme
                {
                    App.Current.UserAppTheme = OSAppTheme.Dark;
                }
                else if (newConfig.UiMode.HasFlag(UiMode.NightNo)) // Light theme 
                {
                    App.Current.UserAppTheme = OSAppTheme.Light;
                }
            }
            catch (Exception){
            }
          
        }

        private void LockPortraitRotation()
        {
        }

        private void LockLandscapeRotation()
        {

        }

        private void UnlockRotation()
        {
        }

        public override void OnBackPressed()
        {
            // While the receive page flag is set, the back button first asks the user to confirm
            // losing scanned data: OK performs the normal back navigation, and Cancel closes the
            // dialog and stays on the page.
            var receiveReceiptPageOn = ReceiveWithoutPOPage.receivePageOn;
            if (receiveReceiptPageOn)
            {
                var ad = new Android.App.AlertDialog.Builder(this).Create();
                ad.SetTitle("Leave Screen?");
                ad.SetMessage("If you leave you will lose all scanned delivery data. Do you want to lose unsaved data?");
                ad.SetButton2("OK", delegate {
                    base.OnBackPressed();                        
                });
                ad.SetButton("Cancel", delegate
                {
                });                                  
                ad.Show();

            }
            else
            {
                base.OnBackPressed();
            }
        }
        

    }
}
