/*
 * Signs a user in and then replaces itself with the home page. The password path, when the device
 * reports Internet access, opens a SOAP session, saves the remembered-username choice and
 * refreshes the local databases on a worker thread. In every case it then looks the user up in
 * local data. The SSO path trades an identity-provider login for a REST session, fetches the
 * database list and downloads it the same way. Both paths share the loggingIn flag and both end in
 * ShowHomePage, which drops this page's message subscriptions before navigating.
 */
using System;
using System.Threading.Tasks;
using Pelviria.Data;
using Pelviria.Droid.com.pelviria.app;
using Pelviria.Elements;
using Pelviria.Lang;
using Pelviria.Rest;
using Xamarin.Essentials;
using Xamarin.Forms;
using User = Pelviria.Data.User;

namespace Pelviria
{
	/// <summary>
	/// The first screen: signs in with a username and password (SOAP session, then the three
	/// databases), or through single sign-on while SSOAvailable. Offline, the password is checked
	/// against the last company's downloaded users and no session is made.
	/// </summary>
	public class LoginPage : ContentPage
	{
		Entry UsernameEntry;
		Entry PasswordEntry;
		Switch RememberUsernameSwitch;
		Label ErrorLabel;
		DialogButton LoginButton;
		DialogButton SSOButton;
		/// <summary>
		/// Backing value for SSOAvailable, whose setter also shows or hides SSOButton.
		/// </summary>
		bool ssoAvailable;
		/// <summary>
		/// True for the whole of either login. A second tap that arrives meanwhile returns at once,
		/// so two sessions are never started together.
		/// </summary>
		bool loggingIn;

		/// <summary>
		/// Localized texts. InitLexicon fills them before any control is built, because the
		/// constructor uses them for placeholders and captions.
		/// </summary>
		string mPelviria;
		string mUsername;
		string mPassword;
		string mRememberUsername;
		string mLogin;
		string mLoginError;
		string mInvalidUsernameOrPassword;
		string mFailedToGetUser;
		string mContinueWithSSO;
		string mWebServerURL;

		/// <summary>
		/// The setter touches SSOButton, so it must not run before the constructor has built the
		/// button. The subscriptions that call it are registered after that.
		/// </summary>
		public bool SSOAvailable
		{
			get { return ssoAvailable; }
			set
			{
				ssoAvailable = value;
				SSOButton.IsVisible = value;
			}
		}

		public LoginPage()
		{
			InitLexicon();
			Title = mPelviria;

			this.SetAppThemeColor(BackgroundColorProperty, ZenColor.PageBackground, ZenColor.PageBackgroundDark);

			UsernameEntry = new Entry { Placeholder = mUsername, ClassId = mUsername + " Field" };
			PasswordEntry = new Entry { Placeholder = mPassword, IsPassword = true, ClassId = mPassword + " Field" };
			UsernameEntry.SetAppThemeColor(Entry.TextColorProperty, Color.Black, Color.White);
			PasswordEntry.SetAppThemeColor(Entry.TextColorProperty, Color.Black, Color.White);

			// The setting is stored as byte 1 or 0 by SaveUsername. The last username is prefilled
			// only when it is 1.
			RememberUsernameSwitch = new Switch { IsToggled = App.Settings.rememberusername == 1 };
			if (RememberUsernameSwitch.IsToggled)
			{
				UsernameEntry.Text = App.Settings.lastusername;
			}
			Label rememberLabel = new Label { Text = mRememberUsername, VerticalTextAlignment = TextAlignment.Center };
			rememberLabel.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);

			ErrorLabel = new Label { TextColor = Color.Red, HorizontalTextAlignment = TextAlignment.Center };

			LoginButton = new DialogButton(mLogin)
			{
				BackgroundColor = ZenColor.SaveButtonBackground,
				TextColor = ZenColor.SaveButtonText,
			};
			LoginButton.Clicked += async (sender, e) => { await Login(); };

			SSOButton = new DialogButton(mContinueWithSSO)
			{
				BackgroundColor = ZenColor.SaveButtonBackground,
				TextColor = ZenColor.SaveButtonText,
				IsVisible = false,
			};
			SSOButton.Clicked += async (sender, e) => { await LoginWithSSO(); };

			DialogButton webServerButton = new DialogButton(mWebServerURL)
			{
				BackgroundColor = ZenColor.DialogFrameBackground,
				TextColor = ZenColor.LabelText,
			};
			webServerButton.Clicked += async (sender, e) =>
			{
				await Navigation.PushAsync(new WebServerPage());
			};

			Content = new StackLayout
			{
				Padding = new Thickness(10, 20, 10, 5),
				Children = {
					UsernameEntry,
					PasswordEntry,
					new StackLayout { Orientation = StackOrientation.Horizontal, Children = { RememberUsernameSwitch, rememberLabel } },
					LoginButton,
					SSOButton,
					ErrorLabel,
					webServerButton,
				}
			};

			MessagingCenter.Subscribe<App, bool>(this, "updateSSOAvailable", (sender, available) => { SSOAvailable = available; });
			// A saved server's SSO status is the app's too, so the login page after a logout shows it.
			MessagingCenter.Subscribe<WebServerPage, bool>(this, "updateSSOAvailable", (sender, available) => { SSOAvailable = App.subdomainSSOEnabled = available; });
			MessagingCenter.Subscribe<WebServerPage>(this, "ServerChanged", (sender) => { ErrorLabel.Text = ""; });
		}

		async Task Login()
		{
			if (loggingIn)
			{
				return;
			}
			// Null entry text counts as empty, so an untouched field fails the check below.
			string username = UsernameEntry.Text ?? "";
			string password = PasswordEntry.Text ?? "";
			if (username == "" || password == "")
			{
				ErrorLabel.Text = mInvalidUsernameOrPassword;
				return;
			}

			// The flag is set and the button disabled before the first await. The finally block
			// restores both, even after an early return.
			loggingIn = true;
			LoginButton.IsEnabled = false;
			ErrorLabel.Text = "";
			try
			{
				// Any other NetworkAccess value, such as limited access, skips the session and
				// goes straight to the local user check.
				if (Connectivity.NetworkAccess == NetworkAccess.Internet)
				{
					pelviria zenSoap = new pelviria(App.WebServiceURL) { Timeout = 50000 };
					// GetSession runs off the UI thread. A non-empty result is shown as the error,
					// and the login stops.
					string error = await Task.Run(() => SyncManager.GetSession(zenSoap, username, password));
					if (error != "")
					{
						ErrorLabel.Text = mLoginError + ": " + error;
						return;
					}

					// Must be set before the download below, which stores the files under
					// lastcompanyid.
					App.Settings.lastcompanyid = App.oldSession.user.customerid;
					// Runs only after a session succeeds, so a failed online login leaves the
					// remembered username as it was.
					SaveUsername(username);
					await Task.Run(() => DownloadDatabases(null, zenSoap));
				}

				// Runs online and offline. Online, it reads the users that were just downloaded.
				User user = OfflineManager.GetUserByLoginCredentials(username, password);
				if (user == null)
				{
					// Online, the session already succeeded, so a missing user means the local
					// data lacks it. Offline, the credentials are reported as invalid.
					ErrorLabel.Text = Connectivity.NetworkAccess == NetworkAccess.Internet ? mFailedToGetUser : mInvalidUsernameOrPassword;
					return;
				}
				App.LoggedInUser = user;
				App.userPassForReconnectingSession = password;
				await ShowHomePage();
			}
			finally
			{
				loggingIn = false;
				LoginButton.IsEnabled = true;
			}
		}

		async Task LoginWithSSO()
		{
			if (loggingIn)
			{
				return;
			}
			loggingIn = true;
			ErrorLabel.Text = "";
			try
			{
				// A fresh nonce for each attempt. The same value goes to LoginAsync and to
				// ssoMobileLogin.
				App.auth0nonce = Guid.NewGuid().ToString("N");
				App.auth0LoginResult = await App._auth0Client.LoginAsync(new { nonce = App.auth0nonce });
				if (App.auth0LoginResult.IsError)
				{
					ErrorLabel.Text = mLoginError + ": " + App.auth0LoginResult.Error;
					return;
				}

				App.restfulSession = await RestManager.ssoMobileLogin(App.auth0LoginResult, App.auth0nonce);
				if (App.restfulSession == null)
				{
					ErrorLabel.Text = mLoginError;
					return;
				}
				// customerid and userid arrive as strings. If either is not numeric, int.Parse
				// throws, and the catch below clears the session and the SSO flag.
				App.SSOEnabled = true;
				App.Settings.lastcompanyid = int.Parse(App.restfulSession.user.customerid);
				DeviceSettingsDataAccess.UpdateSettings(App.Settings);

				ZenDatabases dbs = await RestManager.GetZenDatabases();
				// A missing database list undoes the session and the SSO flag, just as the catch
				// does.
				if (dbs == null)
				{
					App.restfulSession = null;
					App.SSOEnabled = false;
					ErrorLabel.Text = mLoginError;
					return;
				}
				// A null SOAP client makes DownloadDatabases take the REST path, using dbs.
				await Task.Run(() => DownloadDatabases(dbs, null));

				App.LoggedInUser = UserDataAccess.GetUser(int.Parse(App.restfulSession.user.userid));
				if (App.LoggedInUser == null)
				{
					ErrorLabel.Text = mFailedToGetUser;
					return;
				}
				await ShowHomePage();
			}
			catch (Exception ex)
			{
				App.restfulSession = null;
				App.SSOEnabled = false;
				ErrorLabel.Text = mLoginError;
				App.ReportException(ex);
			}
			finally
			{
				loggingIn = false;
			}
		}

		/// <summary>
		/// Uploads what the phone holds (over SOAP, or REST without zenSoap); once it is sent, downloads
		/// the company's three databases into the folder of lastcompanyid. Then creates what each needs.
		/// </summary>
		static void DownloadDatabases(ZenDatabases dbs, pelviria zenSoap)
		{
			CoreDataAccess.ResetConnection();
			InventoryDataAccess.ResetConnection();
			ReferenceDataAccess.ResetConnection();
			// A fresh phone's empty database gets its tables first, so that it has nothing to send.
			InventoryDataAccess.CreateTables();
			// If ProcessInventoryData returns anything but an empty string, nothing is downloaded
			// and the phone keeps its current files. The CreateTables calls below run either way.
			if (SyncManager.ProcessInventoryData(zenSoap) == "") { SyncManager.DownloadDatabases(dbs, zenSoap); }
			CoreDataAccess.CreateTables();
			InventoryDataAccess.CreateTables();
			ReferenceDataAccess.CreateTables();
		}

		void SaveUsername(string username)
		{
			// An unchecked switch also blanks lastusername, so the next launch prefills nothing.
			App.Settings.rememberusername = (byte)(RememberUsernameSwitch.IsToggled ? 1 : 0);
			App.Settings.lastusername = RememberUsernameSwitch.IsToggled ? username : "";
			DeviceSettingsDataAccess.UpdateSettings(App.Settings);
		}

		async Task ShowHomePage()
		{
			if (Connectivity.NetworkAccess == NetworkAccess.Internet)
			{
				// The work saved on the phone is replayed now that the user is known. As after every
				// download, the orders, claimed counts and transfer orders are kept for offline work.
				RestRecoveryManager.ProcessSavedRequests();
				await OfflineManager.SaveOfflineTableData();
			}
			Lexicon.Build();
			// The topics and sender types must match the Subscribe calls exactly, or this removed
			// page would go on receiving the messages.
			MessagingCenter.Unsubscribe<App, bool>(this, "updateSSOAvailable");
			MessagingCenter.Unsubscribe<WebServerPage, bool>(this, "updateSSOAvailable");
			MessagingCenter.Unsubscribe<WebServerPage>(this, "ServerChanged");
			// The home page is pushed before this page is removed, so back navigation cannot
			// return to the login screen.
			await Navigation.PushAsync(new HomePage());
			Navigation.RemovePage(this);
		}

		void InitLexicon()
		{
			mPelviria = App.GetString("Pelviria");
			mUsername = App.GetString("Username");
			mPassword = App.GetString("Password");
			mRememberUsername = App.GetString("RememberUsername");
			mLogin = App.GetString("Login");
			mLoginError = App.GetString("LoginError");
			mInvalidUsernameOrPassword = App.GetString("InvalidUsernameOrPassword");
			mFailedToGetUser = App.GetString("FailedToGetUser");
			mContinueWithSSO = App.GetString("ContinueWithSSO");
			mWebServerURL = App.GetString("WebServerURL");
		}
	}
}
