/*
 * Boots the app and keeps it reacting to device events. Construction, or GetMainPage, creates
 * local tables and loads device settings. It then moves a stored plain-http service address to its
 * https form, builds WebServiceURL and picks the first page. That page is the login page, offering
 * SSO only if the subdomain's SSO lookup succeeds, or the home page when a session already exists.
 * Static fields hold the session, user, SSO and settings state the rest of the app reads.
 * Lifecycle hooks subscribe to theme and connectivity events, and a certificate callback adds a
 * live REST probe to the platform's TLS check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Pelviria.Classes;
using Pelviria.Data;
using Pelviria.Droid.com.pelviria.app;
using Pelviria.Rest;
using User = Pelviria.Data.User;
using CycleCount = Pelviria.Rest.CycleCount;
using NetworkAccess = Xamarin.Essentials.NetworkAccess;

namespace Pelviria {
	public class App : Application {
		public static String WebServiceURL;
		public static String subDomain;                         // Contains the subdomain user logged in with
		/// <summary>
		/// If either this or restfulSession is non-null, the login page is skipped and the home
		/// page is shown first.
		/// </summary>
		public static Session oldSession = null;
		public static ZenSession restfulSession = null;
		public static User LoggedInUser = null;
		/// <summary>
		/// Chooses the warehouse host pair for address migration and the blue accent used when
		/// recolouring the receive pages.
		/// </summary>
		public static bool QuaralixMode = false;
		/// <summary>
		/// Non-null only while CheckCertValidationAsync runs its probe; the code only tests it
		/// against null.
		/// </summary>
		public static String GainAccessToRest;
		public static string VersionNumber;

		public static DeviceSettings Settings { get; set; }

		/// <summary>
		/// Used to open a SOAP session when connectivity returns after an offline login.
		/// </summary>
		public static string userPassForReconnectingSession = null;
		public static string auth0nonce;
		public static bool SSOEnabled = false;
		public static bool subdomainSSOEnabled = false;
		/// <summary>
		/// Null means SSO is unavailable for the subdomain; otherwise it supplies the Auth0 domain
		/// and client id.
		/// </summary>
		public static SSOStatus status = null;
		public static Auth0.OidcClient.Auth0Client _auth0Client;
		public static IdentityModel.OidcClient.LoginResult auth0LoginResult = null;
		/// <summary>
		/// Must be set before GetString is called.
		/// </summary>
		public static Android.Content.Context BaseContext;

		public App() {
			// Woo hoo, it's code on startup code yeah.
			// This will start with the login page, once logged in, navigate to the main page.
			BaseDataAccess.CreateTables();

			// Check that we're using the newest URL rather than the old one.
			// Does this the first time the app gets run after an upgrade.
			Settings = DeviceSettingsDataAccess.GetDeviceSettings();
			auth0LoginResult = null;
			string oldUrl = "http://app.stockhost.example";
			string newUrl = "https://app.stockhost.example";

			// Runs on each construction of App, so every instance adds one more handler to the
			// process-wide callback.
			ServicePointManager.ServerCertificateValidationCallback += CheckCert;

			if (QuaralixMode) {
				oldUrl = "http://app.warehousehost.example";
				newUrl = "https://app.warehousehost.example";
			}

			// For example, a stored value equal to oldUrl is replaced by newUrl and saved, and
			// WebServiceURL becomes newUrl plus "/services/pelviria.php"; any other non-empty
			// value is kept as is.
			if (Settings != null && Settings.webserviceurl != null && Settings.webserviceurl != "") {
				if (Settings.webserviceurl.Equals(oldUrl)) {
					Settings.webserviceurl = newUrl;
					DeviceSettingsDataAccess.UpdateSettings(Settings);
				}

				WebServiceURL = Settings.webserviceurl + "/services/pelviria.php";
			}
			else if (Settings != null) {
				Settings.webserviceurl = newUrl;
				WebServiceURL = Settings.webserviceurl + "/services/pelviria.php";
				DeviceSettingsDataAccess.UpdateSettings(Settings);
			}
			else {
				WebServiceURL = newUrl + "/services/pelviria.php";
			}

			if (restfulSession == null && oldSession == null) {
				status = null;
				try {
					// Blocks the constructor until the lookup ends; a failure surfaces from Wait
					// as an AggregateException, is swallowed below and leaves status null, so SSO
					// is not offered.
					Task.Run(async () => {
						status = await RestManager.GetSSOStatusForSubdomain();
					}).Wait();
					if (status != null)
					{
						_auth0Client = new Auth0.OidcClient.Auth0Client(new Auth0.OidcClient.Auth0ClientOptions
						{
							Domain = status.Domain,
							ClientId = status.ClientId
						});
					}
				}
				catch (Exception) {

				}

				subdomainSSOEnabled = status == null ? false : true;
				MainPage = new NavigationPage(new LoginPage {
					SSOAvailable = subdomainSSOEnabled
				}); // This will be the login page.

				MainPage.SetValue(NavigationPage.BarTextColorProperty, ZenColor.NavBarText);
				MainPage.SetValue(NavigationPage.BarBackgroundColorProperty, ZenColor.NavBarBackground);
			}
			else {
				MainPage = new NavigationPage(new HomePage()); // There's a previous session logged in, skip login page.

				MainPage.SetValue(NavigationPage.BarTextColorProperty, ZenColor.NavBarText);
				MainPage.SetValue(NavigationPage.BarBackgroundColorProperty, ZenColor.NavBarBackground);
			}
		}

		/// <summary>
		/// Rejects any certificate the platform flagged; otherwise the answer comes from the REST
		/// probe, run synchronously on this thread.
		/// </summary>
		private bool CheckCert(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors) {
			if (sslPolicyErrors != SslPolicyErrors.None) {
				return false;
			}
		    // This blocks the validating thread on an async REST call. That call makes HTTPS
		    // requests of its own; while it runs, they are accepted on the platform checks alone.
			if (GainAccessToRest != null) {
				return true;
			}
		    // While this blocks on Result, the probe's own HTTPS requests re-enter CheckCert and
		    // take the early return above.
		    return CheckCertValidationAsync(sender, certificate, chain, sslPolicyErrors).Result;
        }

		/// <summary>
		/// Marks the probe as running, then accepts only if a cycle count request returns a list.
		/// No internet, a reported exception or a null result all give false, and GainAccessToRest
		/// is cleared on each of these paths.
		/// </summary>
		private async Task<bool> CheckCertValidationAsync(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors) {
			GainAccessToRest = "-12345";

			if(Connectivity.NetworkAccess == NetworkAccess.Internet) {
				List<CycleCount> testlist = null;

				try
				{
					testlist = await RestManager.GetCycleCountsAsync(true, false);
				}
				catch (Exception ex)
				{
					ReportException(ex);
				}

				GainAccessToRest = null;

				return testlist != null;
			}

			GainAccessToRest = null;

			return false;
		}

		/// <summary>
		/// Turns a resource name into its Android id by reflecting over the generated
		/// Droid.Resource.String constants; an unknown name makes GetField return null and the
		/// GetValue call throw.
		/// </summary>
		public static string GetString(string id) {
			return BaseContext.Resources.GetString((int)typeof(Droid.Resource.String).GetField(id).GetValue(null));
		}

		/// <summary>
		/// Repeats the constructor's startup steps but returns the page instead of setting
		/// MainPage, and registers no certificate callback.
		/// </summary>
		public static Page GetMainPage() {
			BaseDataAccess.CreateTables();

			// Check that we're using the newest URL rather than the old one.
			// Does this the first time the app gets run after an upgrade.
			Settings = DeviceSettingsDataAccess.GetDeviceSettings();
			auth0LoginResult = null;
			string oldUrl = "http://app.stockhost.example";
			string newUrl = "https://app.stockhost.example";

			if (QuaralixMode) {
				oldUrl = "http://app.warehousehost.example";
				newUrl = "https://app.warehousehost.example";
			}

			if (Settings != null && Settings.webserviceurl != null && Settings.webserviceurl != "") {
				if (Settings.webserviceurl.Equals(oldUrl)) {
					Settings.webserviceurl = newUrl;
					DeviceSettingsDataAccess.UpdateSettings(Settings);
				}

				WebServiceURL = Settings.webserviceurl + "/services/pelviria.php";
			}
			else if (Settings != null) {
				Settings.webserviceurl = newUrl;
				WebServiceURL = Settings.webserviceurl + "/services/pelviria.php";
				DeviceSettingsDataAccess.UpdateSettings(Settings);
			}
			else {
				WebServiceURL = newUrl + "/services/pelviria.php";
			}

			NavigationPage retval = null;

			if (restfulSession == null && oldSession == null) {
				status = null;
				try {
					Task.Run(async () => {
						status = await RestManager.GetSSOStatusForSubdomain();
					}).Wait();
					if (status != null)
					{
						_auth0Client = new Auth0.OidcClient.Auth0Client(new Auth0.OidcClient.Auth0ClientOptions
						{
							Domain = status.Domain,
							ClientId = status.ClientId
						});
					}
				}
				catch (Exception) {

				}

				subdomainSSOEnabled = status == null ? false : true;
				retval =  new NavigationPage(new LoginPage {
					SSOAvailable = subdomainSSOEnabled
				}); // This will be the login page.

				retval.SetValue(NavigationPage.BarTextColorProperty, ZenColor.NavBarText);
				retval.SetValue(NavigationPage.BarBackgroundColorProperty, ZenColor.NavBarBackground);
			}
			else {
				retval = new NavigationPage(new HomePage()); // There's a previous session logged in, skip login page.

				retval.SetValue(NavigationPage.BarTextColorProperty, ZenColor.NavBarText);
				retval.SetValue(NavigationPage.BarBackgroundColorProperty, ZenColor.NavBarBackground);
			}
			return retval;
		}

		/// <summary>
		/// Sends the exception to Xamarin Insights as a warning, tagged with the local and UTC time
		/// of the report.
		/// </summary>
		public static void ReportException(Exception e) {
			var logValues = new Dictionary<String, String>();
			logValues.Add("error-local-time", DateTime.Now.ToString());
			logValues.Add("error-utc-time", DateTime.UtcNow.ToString());
			Xamarin.Insights.Report(e, logValues, Xamarin.Insights.Severity.Warning);
		}

		/// <summary>
		/// Keeps subscription in one place; OnSleep removes the same handlers, so each stays
		/// subscribed once per foreground period.
		/// </summary>
		protected override void OnStart() {
			OnResume();
		}

		protected override void OnSleep() {
			Current.RequestedThemeChanged -= Current_RequestedThemeChanged;
			Connectivity.ConnectivityChanged -= Connectivity_ConnectivityChanged;
        }

		protected override void OnResume() {
			Current.RequestedThemeChanged += Current_RequestedThemeChanged;
			Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;
		}

		/// <summary>
		/// Reads the top page before moving to the main thread, then handles one of four cases:
		/// online or offline with a user logged in, and online or offline on the login page with no
		/// user.
		/// </summary>
		void Connectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e) {
			Page mainPage = Current.MainPage.Navigation.NavigationStack.Last();
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (e.NetworkAccess == NetworkAccess.Internet && LoggedInUser != null) {
					pelviria zenSoap = null;

					// With SSO, the Auth0 result and nonce kept from login yield a new REST
					// session; otherwise a SOAP client is built.
					if (status != null && SSOEnabled) {
						restfulSession = await RestManager.ssoMobileLogin(auth0LoginResult, auth0nonce);
					} else {
						zenSoap = new pelviria(WebServiceURL);
						zenSoap.Timeout = 50000;
						// After an offline login there is no session yet: one is opened for the upload.
						if (oldSession == null) { SyncManager.GetSession(zenSoap, LoggedInUser.userloginname, userPassForReconnectingSession); }
					}

					// Connections are reset before the offline queue is replayed and inventory
					// uploaded. zenSoap reaches the upload only when status is null, so if status
					// exists the upload gets null even after the SOAP branch ran.
					BaseDataAccess.ResetConnection();
					CoreDataAccess.ResetConnection();
					InventoryDataAccess.ResetConnection();
					ReferenceDataAccess.ResetConnection();
                    await OfflineManager.AttemptRestServices();
                    SyncManager.ProcessInventoryData((status != null) ? null : zenSoap);
					GenericPageRefresh.RefreshPage();
				}
				else if (e.NetworkAccess != NetworkAccess.Internet && LoggedInUser != null) {
					GenericPageRefresh.RefreshPage();
				}
				else if (e.NetworkAccess == NetworkAccess.Internet && LoggedInUser == null && typeof(LoginPage) == mainPage.GetType()) {
					if (!subdomainSSOEnabled) {
						try {
							status = await RestManager.GetSSOStatusForSubdomain();
							if (status != null)
							{
								_auth0Client = new Auth0.OidcClient.Auth0Client(new Auth0.OidcClient.Auth0ClientOptions
								{
									Domain = status.Domain,
									ClientId = status.ClientId
								});
							}
						}
						catch (Exception) {

						}

						subdomainSSOEnabled = status == null ? false : true;
					}
					MessagingCenter.Send(this, "updateSSOAvailable", subdomainSSOEnabled ? true : false);
				}
				else if (e.NetworkAccess != NetworkAccess.Internet && LoggedInUser == null && typeof(LoginPage) == mainPage.GetType()) {
					// Without internet, the login page is sent false for SSO availability.
					MessagingCenter.Send(this, "updateSSOAvailable", false);
				}
			});
		}

		/// <summary>
		/// Applies the new theme app-wide. If the receive-without-PO page is on top, it then
		/// recolours its list rows and re-highlights the previous supplier and location picks for
		/// the new theme.
		/// </summary>
		private void Current_RequestedThemeChanged(object sender, AppThemeChangedEventArgs e) {
			Device.BeginInvokeOnMainThread(() => {
				Application.Current.UserAppTheme = e.RequestedTheme;

				//This fixes some SupplierList stuff not rendering with the right color on Android only.
				Page mainPage = Current.MainPage.Navigation.NavigationStack.Last();
				if (mainPage.GetType() == typeof(ReceiveWithoutPOPage)) {
					ReceiveWithoutPOPage page = (ReceiveWithoutPOPage)mainPage;
					Color color = QuaralixMode ? ZenColor.QuaralixBlue : ZenColor.ZenBlueGray;

					foreach (ContentPage subpage in page.Children) {
						if (subpage.GetType() == typeof(ReceiveWithoutPOGeneralPage)) {
							var generalPage = (ReceiveWithoutPOGeneralPage)subpage;

							// Rows are first reset to the theme's background, then the previous
							// supplier gets the accent colour, so only that row stands out.
							if (generalPage.PrevSupp != null) {
								foreach (Views.Elements.DataLists.Cells.SupplierListData item in generalPage.SuppList.ItemsSource) {
									item.BackgroundColor = (e.RequestedTheme == OSAppTheme.Dark) ? ZenColor.PageBackgroundDark : ZenColor.PageBackground;
								}

								generalPage.PrevSupp.BackgroundColor = color;
							}

							if (generalPage.PrevLoc != null) {
								foreach (Views.Elements.DataLists.Cells.ComboBoxListData item in generalPage.LocationComboBox.DropDown.ItemsSource) {
									item.BackgroundColor = (e.RequestedTheme == OSAppTheme.Dark) ? ZenColor.EntryBackgroundDark : ZenColor.EntryBackground;
								}

								generalPage.PrevLoc.BackgroundColor = color;
							}
						}

						// The items tab has only a location combo box, recoloured the same way.
						if (subpage.GetType() == typeof(ReceiveWithoutPOItemsPage)) {
							var itemsListPage = (ReceiveWithoutPOItemsPage)subpage;

							if (itemsListPage.PrevLoc != null) {
								foreach (Views.Elements.DataLists.Cells.ComboBoxListData item in itemsListPage.ItemLevelLocationComboBox.DropDown.ItemsSource) {
									item.BackgroundColor = (e.RequestedTheme == OSAppTheme.Dark) ? ZenColor.EntryBackgroundDark : ZenColor.EntryBackground;
								}

								itemsListPage.PrevLoc.BackgroundColor = color;
							}
						}
					}
				}
			});
		}
    }
}
