/*
 * Drives the app against a stub server through its login path. One test checks what a fresh start
 * writes to disk and to device settings. The other saves the server address through the app's own
 * pages, fails and then passes a password login, logs out, and restarts on the same data folder.
 */
using System;
using System.IO;
using System.Linq;
using Headless;
using Pelviria.Data;
using Xamarin.Forms;
using Xunit;
using static Pelviria.Tests.Harness;

namespace Pelviria.Tests
{
	public class LoginTests
	{
		[Fact]
		public void StartCreatesTheBaseDatabaseAndShowsTheLoginPage()
		{
			using (var server = new Server())
			{
				// The folder is created here, not inside Start, so the test knows where to look
				// for the base database.
				string data = NewFolder("data");
				Start(server, data);
				var login = WaitFor<LoginPage>();
				Assert.True(File.Exists(Path.Combine(data, "offlinestorage", "zen_base.sqlite")));
				DeviceSettings settings = DeviceSettingsDataAccess.GetDeviceSettings();
				Assert.Equal(1, settings.enablebarcodeapplication);
				Assert.Equal(0, settings.enableonetoonescanning);
				// The server answers the SSO lookup with no SSO for this address.
				Assert.False(Ui.Run(() => login.SSOAvailable));
			}
		}

		[Fact]
		public void PointTheAppAtTheServerAndLogInWithAPassword()
		{
			// SeedWith asserts that the text occurs in the seed, so this string must match it
			// exactly.
			using (var server = new Server(SeedWith("('127', 0,", "('127', 1,")))
			{
				// No server is passed, so the address is set only through WebServerPage below.
				Start(null);
				var login = WaitFor<LoginPage>();
				Click(login, App.GetString("WebServerURL"));
				var web = WaitFor<WebServerPage>();
				Type(web, e => true, server.Url);
				Click(web, App.GetString("Save"));
				AnswerAlert(App.GetString("Yes"));
				login = WaitFor<LoginPage>();
				Assert.Equal(server.Url, DeviceSettingsDataAccess.GetDeviceSettings().webserviceurl);

				Ui.Run(() => Find<Switch>(login).IsToggled = true);
				Type(login, e => !e.IsPassword, "receiver");
				Type(login, e => e.IsPassword, "wrong");
				Click(login, App.GetString("Login"));
				Assert.True(Ui.WaitUntil(() => Descendants(login).OfType<Label>().Any(l => (l.Text ?? "").Contains("Invalid username or password")), Long));
				Assert.IsType<LoginPage>(Ui.Run(() => Top));

				// The login reports no warning (the Insights stand-in writes to standard error).
				var errors = new StringWriter();
				// Standard error is captured only around the successful login, so output from the
				// failed attempt above is not checked.
				var standardError = Console.Error;
				Console.SetError(errors);
				var home = Login("receiver", "receiver123");
				Console.SetError(standardError);
				Assert.False(errors.ToString().Contains("[insights]"), errors.ToString());
				Assert.Equal("Main Warehouse", Ui.Run(() => HomePage.warehouseName.Text));
				Assert.Equal(12, App.Settings.lastcompanyid);
				// The company id, 12, names the folder that holds that company's core database.
				Assert.True(File.Exists(Path.Combine(Phone.AppDataDirectory, "12", "zen_core.sqlite")));

				// Logout from the side menu returns to the login page, with the saved server's single
				// sign-on, and the name is remembered at the next start.
				OpenMenu(home, App.GetString("Logout"));
				login = WaitFor<LoginPage>();
				Assert.True(Ui.Run(() => login.SSOAvailable));
				// Reusing the data folder mimics a second process run of the same install, which
				// is why the username is expected to come back.
				Start(null, Phone.AppDataDirectory);
				login = WaitFor<LoginPage>();
				Assert.Equal("receiver", Find<Entry>(login, e => !e.IsPassword).Text);
			}
		}
	}
}
