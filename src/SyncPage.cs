/*
 * Offers a sync button and five status labels that track one upload-then-download run. A click
 * checks for Internet access, resets the labels and uploads local inventory changes through
 * SyncManager. The ProcessInventorySuccess message then starts Download, which runs
 * DownloadDatabases and saves the offline table data. Label updates come only from SyncMessager
 * messages and are moved to the main thread. The subscriptions are made once in the constructor
 * and removed in OnDisappearing, so a page instance shown again no longer reacts to messages.
 */
using System;
using System.Net;
using System.Security.Cryptography;
using System.IO.Compression;
using Xamarin.Forms;
using Xamarin.Essentials;
using Pelviria.Elements;
using Pelviria.Rest;
using System.Threading.Tasks;
using NetworkAccess = Xamarin.Essentials.NetworkAccess;

namespace Pelviria
{
    public  class SyncPage : ContentPage
    {
        EnhancedButton SyncButton;
        /// <summary>
        /// Set when a sync starts and cleared when the upload fails or Download finishes, so a
        /// second click during a run does nothing.
        /// </summary>
        bool isSyncing;

        Label Process;
        Label Ref;
        Label Core;
        Label Inv;
        Label All;

        Droid.com.pelviria.app.pelviria zenSoap;

        public SyncPage()
        {
            // The SOAP client is created even when the REST path is used, and the download still
            // receives it.
            zenSoap = new Pelviria.Droid.com.pelviria.app.pelviria(App.WebServiceURL);
            zenSoap.Timeout = 50000; //50 Seconds

            SyncButton = new EnhancedButton();
            SyncButton.Text = "Click to Sync!";
            SyncButton.BackgroundColor = Color.FromHex("3D3D3D");
            SyncButton.TextColor = Color.FromHex("F3F3F3");

            SyncButton.Clicked += StartSync;

            Process = new Label();
            Ref = new Label();
            Core = new Label();
            Inv = new Label();
            All = new Label();

            StackLayout layout = new StackLayout();

            layout.Children.Add(SyncButton);
            layout.Children.Add(Process);
            layout.Children.Add(Ref);
            layout.Children.Add(Core);
            layout.Children.Add(Inv);
            layout.Children.Add(All);

            this.Content = layout;

            // Upload success starts the download step, so an upload that fails never reaches
            // Download.
            MessagingCenter.Subscribe<SyncMessager>(this, SyncMessager.ProcessInventorySuccess, (sender) =>
            {
                // Messages can arrive from worker threads running SyncManager code, so UI changes
                // are queued onto the main thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    Process.Text = "Upload Done";
                    Ref.IsVisible = true;
                    Core.IsVisible = true;
                    Inv.IsVisible = true;
                    All.IsVisible = true;
                    Download();
                });
            });

            MessagingCenter.Subscribe<SyncMessager>(this, SyncMessager.DownloadReferenceSuccess, (sender) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    Ref.Text = "Reference Done";
                });
            });

            MessagingCenter.Subscribe<SyncMessager>(this, SyncMessager.DownloadCoreSuccess, (sender) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    Core.Text = "Core Done";
                });
            });

            MessagingCenter.Subscribe<SyncMessager>(this, SyncMessager.DownloadInventorySuccess, (sender) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    Inv.Text = "InventoryDone";
                });
            });

            MessagingCenter.Subscribe<SyncMessager>(this, SyncMessager.DownloadDatabasesSuccess, (sender) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    All.Text = "All Done";
                });
            });

            // On an upload failure only the flag is cleared; the download labels stay hidden and
            // no download starts.
            MessagingCenter.Subscribe<SyncMessager, string>(this, SyncMessager.ProcessInventoryFailure, (sender, error) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    Process.Text = "Upload Failed";
                    isSyncing = false;
                });
            });

            MessagingCenter.Subscribe<SyncMessager, string>(this, SyncMessager.DownloadReferenceFailure, (sender, error) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    Ref.Text = "Reference Failed";
                });
            });

            MessagingCenter.Subscribe<SyncMessager, string>(this, SyncMessager.DownloadCoreFailure, (sender, error) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    Core.Text = "Core Failed";
                });
            });

            MessagingCenter.Subscribe<SyncMessager, string>(this, SyncMessager.DownloadInventoryFailure, (sender, error) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    Inv.Text = "Inventory Failed";
                });
            });

            // The failure handlers ignore the error text and show a fixed label.
            MessagingCenter.Subscribe<SyncMessager, string>(this, SyncMessager.DownloadDatabasesFailure, (sender, error) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    All.Text = "All Failed";
                });
            });
        }

        async void StartSync(object sender, EventArgs e)
        { 
            if (isSyncing)
                return;

            // Only full Internet access is accepted; any other access level stops the sync.
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                await DisplayAlert("No Connection", "Please sync when you have a network connection", "Ok");
                return;
            }

            isSyncing = true;
            Process.Text = "Upload Waiting";

            Ref.Text = "Reference Waiting";
            // The download labels stay hidden until the upload succeeds.
            Ref.IsVisible = false;

            Core.Text = "Core Waiting";
            Core.IsVisible = false;

            Inv.Text = "Inventory Waiting";
            Inv.IsVisible = false;

            All.Text = "All Waiting";
            All.IsVisible = false;

            ProcessInv();
        }

        void ProcessInv()
        {
            // A non-null App.status passes a null client, which makes ProcessInventoryData upload
            // over REST.
            SyncManager.ProcessInventoryData(App.status != null ? null : zenSoap);
        }

        async void Download()
        {
            try
            {
                ZenDatabases dbs = null;

                if (App.restfulSession != null)
                {
                    dbs = await RestManager.GetZenDatabases();
                }
                // dbs stays null without a REST session, which makes DownloadDatabases use the
                // SOAP client.
                await Task.Run(() => { SyncManager.DownloadDatabases(dbs, zenSoap); });
                await OfflineManager.SaveOfflineTableData(false);
            }
            finally
            {
                // The flag is cleared even if fetching the database list, downloading or saving
                // the offline data throws.
                isSyncing = false;
            }
        }

        /// <summary>
        /// Each key is unsubscribed with the same generic signature it was subscribed with, since
        /// the signature is part of the subscription.
        /// </summary>
        protected override void OnDisappearing()
        {
            MessagingCenter.Unsubscribe<SyncMessager>(this, SyncMessager.ProcessInventorySuccess);
            MessagingCenter.Unsubscribe<SyncMessager>(this, SyncMessager.DownloadReferenceSuccess);
            MessagingCenter.Unsubscribe<SyncMessager>(this, SyncMessager.DownloadCoreSuccess);
            MessagingCenter.Unsubscribe<SyncMessager>(this, SyncMessager.DownloadInventorySuccess);
            MessagingCenter.Unsubscribe<SyncMessager>(this, SyncMessager.DownloadDatabasesSuccess);
            MessagingCenter.Unsubscribe<SyncMessager, string>(this, SyncMessager.ProcessInventoryFailure);
            MessagingCenter.Unsubscribe<SyncMessager, string>(this, SyncMessager.DownloadReferenceFailure);
            MessagingCenter.Unsubscribe<SyncMessager, string>(this, SyncMessager.DownloadCoreFailure);
            MessagingCenter.Unsubscribe<SyncMessager, string>(this, SyncMessager.DownloadInventoryFailure);
            MessagingCenter.Unsubscribe<SyncMessager, string>(this, SyncMessager.DownloadDatabasesFailure);
        }
    }
}
