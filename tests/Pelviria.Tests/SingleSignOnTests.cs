/*
 * Tests signing in through SSO: the seed is changed by one text substitution so that the login
 * page offers SSO, a sign-in answered with an unknown user is refused, and answering with the
 * picker signs in and opens exactly one session.
 */
using System.Linq;
using Headless;
using Xamarin.Forms;
using Xunit;
using static Pelviria.Tests.Harness;

namespace Pelviria.Tests
{
	public class SingleSignOnTests
	{
		[Fact]
		public void LogInThroughSingleSignOn()
		{
			using (var server = new Server(SeedWith("('127', 0,", "('127', 1,")))
			{
				string signIn = "nobody";
				// The lambda reads signIn each time a sign-in dialog appears, so reassigning the
				// variable later changes the answer; all other dialogs get their first button.
				Start(server, dialogs: d => d.Kind == "SignIn" ? signIn : d.Buttons.FirstOrDefault());
				var login = WaitFor<LoginPage>();
				Assert.True(Ui.Run(() => login.SSOAvailable));

				// A user the server does not know: the sign-in is refused and the login page stays.
				Click(login, App.GetString("ContinueWithSSO"));
				Assert.True(Ui.WaitUntil(() => Descendants(login).OfType<Label>().Any(l => (l.Text ?? "").StartsWith(App.GetString("LoginError"))), Long));
				Assert.IsType<LoginPage>(Ui.Run(() => Top));

				// The same button now signs in as a user the server knows.
				signIn = "picker";
				Click(login, App.GetString("ContinueWithSSO"));
				WaitFor<HomePage>();
				Assert.True(App.SSOEnabled);
				Assert.Equal("picker", App.LoggedInUser.userloginname);
				Assert.Equal(1, server.Scalar<int>("select count(*) from sessions where userid = 3"));
			}
		}
	}
}
