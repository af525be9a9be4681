/*
 * Builds a page that lists the inventory locations of one item master and loads that list as soon
 * as the page is constructed. The constructor fills the localized strings first, because the
 * offline check uses them for its dialog. When there is no internet it asks to navigate to the
 * home page, but it still goes on to build and load the list. Row selection is cleared right after
 * it happens, so rows react to taps without staying highlighted.
 */
using Xamarin.Forms;
using Pelviria.Views.Elements.DataLists.Cells;
using Pelviria.Elements;
using Pelviria.Rest;
using Pelviria.Views;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Pelviria.Data;
using Pelviria.Classes;
using Xamarin.Essentials;

namespace Pelviria
{
    public class InventoryLocationPage : ContentPage
    {
        private string mInventory;
        private string offlineToRootTitle;
        private string offlineToRootMessage;
        private string offlineToRootAccept;

        InventoryLocationDataListLoadable InventoryLocationListView;

        public InventoryLocationPage(InventoryItem imaster)
        {           
            Title = App.GetString("Inventory");
            this.SetAppThemeColor(BackgroundColorProperty, ZenColor.PageBackground, ZenColor.PageBackgroundDark);

            InitLexicon();

            // Only NetworkAccess.Internet counts as online; any other state, such as constrained
            // or local-only access, takes the offline path.
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                GenericPageRefresh.NavigateToHomePageFromCurrentPage(this, offlineToRootTitle, offlineToRootMessage, offlineToRootAccept, "");
            }
            
            InventoryLocationListView = new InventoryLocationDataListLoadable(imaster.IMasterId);
            InventoryLocationListView.Table.ItemSelected += async (sender, e) =>
            {
                // Clearing SelectedItem below can raise ItemSelected again; that pass finds
                // SelectedItem null and returns, so clearing does not repeat.
                Device.BeginInvokeOnMainThread(async () =>
                {

                    //If an item selected happens or tapped out to deselect / nothing selected returns
                    if (InventoryLocationListView.Table.SelectedItem == null)
                    {
                        return;
                    }
                    else
                    {
                        InventoryLocationListView.Table.SelectedItem = null;
                    }
                });
            };

            StackLayout allContent = new StackLayout
            {
                Padding = new Thickness(20, 20, 20, 20),
                Children = {
                    InventoryLocationListView
                }
            };

            Content = allContent;
            InventoryLocationListView.LoadDataList();
                
        }

        private void InitLexicon()
        {
            mInventory = App.GetString("Inventory");
            offlineToRootTitle = App.GetString("OfflineCurrentPageToRootHeader");
            offlineToRootMessage = App.GetString("OfflineCurrentPageToRootBody");
            offlineToRootAccept = App.GetString("Ok");
        }
    }
}
