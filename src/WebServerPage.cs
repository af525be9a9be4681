/*
 * Lets the user view and change the base address of the web service the device talks to. The entry
 * is prefilled from stored DeviceSettings. Cancel simply pops the page. Save asks for
 * confirmation, then writes the address back to settings, repoints App and RestManager at it,
 * derives the subdomain, refreshes the single sign-on status, pushes that status to any LoginPage
 * through MessagingCenter and pops. A savePressed latch shared by both buttons lets only the first
 * completed action take effect, and leaving the page always broadcasts "ServerChanged".
 */
using System;
using Pelviria.Data;
using Pelviria.Lang;
using Xamarin.Forms;
using Pelviria.Elements;

using System.Linq;
using Pelviria.Views.Elements;
using Pelviria.Rest;
using Xamarin.Essentials;

namespace Pelviria
{
	public class WebServerPage : ContentPage
	{
        public Label WebServerLabel;
        public Entry WebServerURL;

        string mPelviria;
        string mWebServerURL;
        string mCancel;
        string mSave;
        string mYes;
        string mNo;
        /// <summary>
        /// Once Cancel or a confirmed Save sets this, both buttons do nothing further on this page
        /// instance.
        /// </summary>
        bool savePressed;

        public WebServerPage ()
		{
            InitLexicon();
            Title = mPelviria;

            // Light or dark background is chosen by the system appearance.
            this.SetAppThemeColor(BackgroundColorProperty, ZenColor.PageBackground, ZenColor.PageBackgroundDark);

            WebServerLabel = new Label
            {
                Text = mWebServerURL,
                VerticalTextAlignment = TextAlignment.Center,
            };
            WebServerLabel.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);
            

            // ClassId is the localized label text followed by " Field".
            WebServerURL = new Entry { ClassId = mWebServerURL + " Field" };
            WebServerURL.SetAppThemeColor(Entry.TextColorProperty, Color.Black, Color.White);
            WebServerURL.SetAppThemeColor(Entry.BackgroundColorProperty, ZenColor.DialogFrameBackground, ZenColor.DialogFrameBackgroundDark);


            DeviceSettings settings = DeviceSettingsDataAccess.GetDeviceSettings();
            // Shows the stored address when one exists.
            if(settings != null && settings.webserviceurl != null && !settings.webserviceurl.Equals("")){
                WebServerURL.Text = settings.webserviceurl;
            } else {
                WebServerURL.Text = settings.webserviceurl;
            }

            DialogButton CancelButton = new DialogButton(mCancel)
            {
                BackgroundColor = ZenColor.DialogFrameBackground,
                TextColor =  ZenColor.LabelText,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.End,
            };

            // Marked async but awaits nothing; it just calls CloseDialog.
            CancelButton.Clicked += async (sender, e) =>
            {
                CloseDialog();
            };

            DialogButton SaveButton = new DialogButton(mSave)
            {
                BackgroundColor = ZenColor.SaveButtonBackground,
                TextColor = ZenColor.SaveButtonText,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.End,
            };

            SaveButton.Clicked += async (sender, e) =>
            {
                SaveServerName();
            };
           


            StackLayout stackLayout = new StackLayout();
            StackLayout serverStack = new StackLayout()
            {
                Padding = new Thickness(10, 20, 5, 5),
                Orientation = StackOrientation.Vertical,
                Children ={
                                WebServerLabel,
                                WebServerURL,
                          }
                        
            };
            StackLayout buttonStack = new StackLayout()
            {
                Padding = new Thickness(10, 5, 5, 5),
                Orientation = StackOrientation.Horizontal,
                Children ={
                                SaveButton,
                                CancelButton,
                          }

            };
            stackLayout.Children.Add(serverStack);
            stackLayout.Children.Add(buttonStack);
            Content = stackLayout;


        }

        void CloseDialog()
        {

            if (!savePressed)
            {
                savePressed = true;

                // Pops only if this page is still on its navigation stack, and does the pop on the
                // main thread.
                if (Navigation.NavigationStack.Contains(this))
                {
                    Device.BeginInvokeOnMainThread(async () =>
                                                   {
                                                       await Navigation.PopAsync();
                                                   });
                }
            }
        }



        /// <summary>
        /// Runs as async void from the Save handler; the latch is set only after the user answers
        /// yes, so declining leaves both buttons usable.
        /// </summary>
        async void SaveServerName()
        {
            if (!savePressed)
            {

                // The prompt title and message are fixed English text; only the button captions
                // come from the lexicon.
                var answer = new ZenAlert("Change Server?", "Are you sure you want to change the server URL this device points to?", mYes, mNo, true);
                await answer.DisplayZenAlert();
                if (answer.Result)
                {



                    savePressed = true;
                    if (Navigation.NavigationStack.Contains(this))
                    {
                        DeviceSettings settings = DeviceSettingsDataAccess.GetDeviceSettings();
                        // An exact, case-sensitive match: entering precisely the http form of the
                        // default host stores its https form instead, and QuaralixMode picks which
                        // host pair applies; anything else, even the same address with a trailing
                        // slash, is stored as typed.
                        string oldURL = "http://app.stockroom.example";
                        string newURL = "https://app.stockroom.example";
                        if(App.QuaralixMode)
                        {
                            oldURL = "http://app.warehouse.example";
                            newURL = "https://app.warehouse.example";


                        }
                        if (settings != null)
                        {
                            if (oldURL.Equals(WebServerURL.Text))
                            {
                                settings.webserviceurl = newURL;


                            }
                            else
                            {
                                // A null entry text is stored as an empty string.
                                settings.webserviceurl = WebServerURL.Text ?? "";

                            }
                            DeviceSettingsDataAccess.UpdateSettings(settings);
                            // The service endpoint is the base address plus a fixed PHP path;
                            // RestManager keeps the bare base address, and its cache is flushed so
                            // nothing fetched from the old server is reused.
                            App.WebServiceURL = settings.webserviceurl + "/services/pelviria.php";

                            Pelviria.Rest.RestManager.ServiceUrl = settings.webserviceurl;
                            Pelviria.Rest.RestManager.FlushCache();
                            App.Settings = settings;

                            // The subdomain is the last slash-separated piece of the text before
                            // the first dot, so a scheme, two slashes and a first host label yield
                            // just that label; a value with no dot or slash is kept whole.
                            string[] hostParts = settings.webserviceurl.Split('.')[0].Split('/');
                            App.subDomain = hostParts[hostParts.Length - 1];
                            // Cleared first so a failed lookup, whose exception is swallowed,
                            // leaves status null and single sign-on is reported unavailable.
                            App.status = null;
                            try
                            {
                                App.status = await RestManager.GetSSOStatusForSubdomain();
                            }
                            catch (Exception e)
                            { }
                            // Every LoginPage found on the main page's navigation stack triggers a
                            // notification that reports single sign-on available only when the
                            // device has internet access and a status came back.
                            foreach (Page p in Xamarin.Forms.Application.Current.MainPage.Navigation.NavigationStack)
                            {
                                if (typeof(LoginPage) == p.GetType())
                                {
                                    if (Xamarin.Essentials.Connectivity.NetworkAccess == NetworkAccess.Internet)
                                    {


                                        MessagingCenter.Send<WebServerPage, bool>(this, "updateSSOAvailable", App.status != null);

                                    }
                                    else
                                    {
                                        MessagingCenter.Send<WebServerPage, bool>(this, "updateSSOAvailable", false);

                                    }
                                    // A new Auth0 client is built from the returned domain and
                                    // client ID; without a status the previous client is left in
                                    // place.
                                    if (App.status != null)
                                    {
                                        App._auth0Client = new Auth0.OidcClient.Auth0Client(new Auth0.OidcClient.Auth0ClientOptions
                                        {
                                            Domain = App.status.Domain,
                                            ClientId = App.status.ClientId
                                        });
                                    }



                                }
                            }

                        }
                        


                        // The page is popped after a confirmed save even when no settings record
                        // existed.
                        Device.BeginInvokeOnMainThread(async () =>
                                                       {
                                                           await Navigation.PopAsync();
                                                       });
                    }
                }

            }
        }
        /// <summary>
        /// Must run before the constructor uses these strings for the title, label and buttons.
        /// </summary>
        void InitLexicon()
        {
            mPelviria = App.GetString("Pelviria");
            mWebServerURL = App.GetString("WebServerURL");
            mCancel = App.GetString("Cancel");
            mSave = App.GetString("Save");


            mYes = App.GetString("Yes");
            mNo = App.GetString("No");
        }


        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Sent on every disappearance, including after Cancel or when another page is pushed
            // over this one, so it does not by itself mean the address changed.
            MessagingCenter.Send<WebServerPage>(this, "ServerChanged");
        }

    }
}
