// Stands in for Auth0.OidcClient (Android): the sign-in page is a dialog (kind "SignIn") asking
// which user signs in; the login yields the real IdentityModel.OidcClient LoginResult whose
// IdentityToken is an unsigned JWT "base64url(header).base64url(payload)." with the payload
// {"sub": login name, "nonce": the nonce passed in extraParameters, "aud": ClientId,
// "iss": "https://<Domain>/"}. Cancelling gives a LoginResult with the error "UserCancel".
using System;
using System.Collections;
using System.Text;
using System.Threading.Tasks;
using IdentityModel.OidcClient;

namespace Auth0.OidcClient
{
	public class Auth0ClientOptions
	{
		public string Domain { get; set; }
		public string ClientId { get; set; }
	}

	public class Auth0Client
	{
		readonly Auth0ClientOptions options;

		public Auth0Client(Auth0ClientOptions options)
		{
			this.options = options;
		}

		/// <summary>extraParameters: a dictionary or an object with properties; its "nonce" goes
		/// into the token.</summary>
		public Task<LoginResult> LoginAsync(object extraParameters = null)
		{
			string nonce = Parameter(extraParameters, "nonce");
			string issuer = options.Domain != null && options.Domain.Contains("://")
				? options.Domain.TrimEnd('/') + "/"
				: "https://" + options.Domain + "/";
			var login = new TaskCompletionSource<LoginResult>();
			Headless.Dialogs.Ask("SignIn", issuer, "which user signs in?", new string[0], user =>
			{
				if (string.IsNullOrEmpty(user))
				{
					login.SetResult(new LoginResult("UserCancel"));
					return;
				}
				var payload = new StringBuilder("{");
				payload.Append("\"sub\":").Append(Json(user));
				if (nonce != null)
					payload.Append(",\"nonce\":").Append(Json(nonce));
				payload.Append(",\"aud\":").Append(Json(options.ClientId));
				payload.Append(",\"iss\":").Append(Json(issuer));
				payload.Append("}");
				string token = Base64Url("{\"alg\":\"none\",\"typ\":\"JWT\"}") + "." + Base64Url(payload.ToString()) + ".";
				login.SetResult(new SignedIn(token));
			});
			return login.Task;
		}

		/// <summary>The browser session ends; nothing is kept here.</summary>
		public Task LogoutAsync() => Task.FromResult(0);

		static string Parameter(object parameters, string name)
		{
			if (parameters == null)
				return null;
			if (parameters is IDictionary dictionary)
				return dictionary.Contains(name) ? dictionary[name]?.ToString() : null;
			return parameters.GetType().GetProperty(name)?.GetValue(parameters)?.ToString();
		}

		static string Base64Url(string text) =>
			Convert.ToBase64String(Encoding.UTF8.GetBytes(text)).TrimEnd('=').Replace('+', '-').Replace('/', '_');

		static string Json(string value)
		{
			if (value == null)
				return "null";
			var json = new StringBuilder("\"");
			foreach (char c in value)
			{
				if (c == '"' || c == '\\') json.Append('\\').Append(c);
				else if (c < ' ') json.Append("\\u").Append(((int)c).ToString("x4"));
				else json.Append(c);
			}
			return json.Append('"').ToString();
		}

		sealed class SignedIn : LoginResult
		{
			readonly string identityToken;

			public SignedIn(string identityToken)
			{
				this.identityToken = identityToken;
			}

			public override string IdentityToken => identityToken;
		}
	}

	/// <summary>Hands the browser's callback to the pending login. The sign-in here is a dialog
	/// with no browser, so no login waits for a callback.</summary>
	public class ActivityMediator
	{
		public static ActivityMediator Instance { get; } = new ActivityMediator();

		ActivityMediator()
		{
		}

		public void Send(string response)
		{
		}
	}
}
