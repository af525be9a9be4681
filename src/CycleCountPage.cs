/*
 * Lists the cycle counts for the logged-in user's warehouse. A tapped count can be claimed, or
 * reopened if the user already holds it. A modal popup then lists the count's locations, with a
 * search bar and an optional barcode scanner for picking one, and the pick pushes a
 * CycleCountDetailPage. MessagingCenter messages from CycleDataListLoadable and
 * CycleCountDetailPage rebuild the page content or reload either list. The flags itemClicked,
 * locationClicked and addCycleCountOpened stop repeated taps, and OnAppearing or the cancel button
 * clear them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using ZXing.Mobile;
using Pelviria.Data;
using Pelviria.Elements;
using Pelviria.Lang;
using Pelviria.Rest;
using Pelviria.Views;
using Pelviria.Views.Elements;
using XLabs.Forms.Controls;
using Plugin.SimpleAudioPlayer;
using CycleCountLocation = Pelviria.Rest.CycleCountLocation;
using CycleCount = Pelviria.Rest.CycleCount;

namespace Pelviria
{
    public class CycleCountPage : ContentPage
    {
        /// <summary>
        /// Static, so every page instance shares it; each constructor replaces it with a new
        /// instance and hooks its table to that page's ShowLocationDialog.
        /// </summary>
        public static CycleDataListLoadable CycleCountList;
        string mTitle;
        string mCancel;
        string mOk;
        string mYes;
        string mNo;
        string mCycleClaimConfirmMessage;
        string mAlreadyClaimed;
        string mAlreadyClaimedMessage;
        string mError;
        string mConnectionError;
        string mLocationNotFound;
        string mSearchLocation;
        string mFailedToScan;
        string mPermissionDenied;
        string mCameraOptional;
        string mAddNewCycleCount;
        string mNoCycleCountsInProgress;
        PopupLayout Popup;
        Pelviria.Elements.DialogButton CancelBtn;
        protected Task<List<CycleCountLocation>> _AsyncAction;
        public CycleLocationListLoadable locationList;
        /// <summary>
        /// Set when ShowLocationDialog begins handling a tapped cycle count; later taps are ignored
        /// until the cancel button or OnAppearing clears it, and ShowLocationDialog itself never
        /// clears it.
        /// </summary>
        bool itemClicked;
        /// <summary>
        /// True from opening CreateNewCycleCountPage until the next OnAppearing, which reloads the
        /// cycle count list and clears it; it also blocks a second open from a double tap.
        /// </summary>
        private bool addCycleCountOpened;
        /// <summary>
        /// Guards location selection so that one pick pushes at most one detail page. It is cleared
        /// after the push, when a detail page is already on the stack, on cancel and in
        /// OnAppearing.
        /// </summary>
        bool locationClicked;

        /// <summary>
        /// Static and shared; OnSizeAllocated sets it and then sends it as a MessagingCenter
        /// message name.
        /// </summary>
        public static string ScreenMode = "CycleListPortrait";

        private Pelviria.Views.Elements.PopupElement popupPage;
        private Image Barcode;
        private PermissionStatus camAccess;
        public bool cameraScanned;

        /// <summary>
        /// Requests the camera permission only when the check does not already report Granted. It
        /// returns the final status, which may still be denied, and the caller decides what to do
        /// with it.
        /// </summary>
        public async Task<PermissionStatus> CameraPermissionAtRuntime()
        {
            var status = await Permissions.CheckStatusAsync<Permissions.Camera>();

            if (status != PermissionStatus.Granted)
            {
                status = await Permissions.RequestAsync<Permissions.Camera>();
            }
            return status;

        }

        /// <summary>
        /// The getter builds a new Command on each read; the constructor reads it once, for the
        /// barcode image's tap gesture.
        /// </summary>
        public Command Scan
        {
            get => new Command(async () =>
            {
                camAccess = await CameraPermissionAtRuntime();

                if (camAccess == PermissionStatus.Granted)
                {
                    var scanner = new MobileBarcodeScanner();
                    scanner.AutoFocus();
                    var result = await scanner.Scan();
                    if (result != null)
                    {
                        // Setting Text raises TextChanged, so a scanned value runs through
                        // SearchCycleCountLocations. The bar is not focused at that moment, so a
                        // "LOC+" code takes the exact-id branch, which can open a detail page
                        // straight away.
                        cycleCountLocationSearchBar.Text = result.Text;
                    }
                    else
                    {
                        // A null result, such as a cancelled or unread scan, shows the failed-scan
                        // alert and leaves the search text unchanged.
                        ZenAlert failedScanAlert = new ZenAlert("", mFailedToScan, mOk);
                        await failedScanAlert.DisplayZenAlert();
                    }
                }
                else
                    {
                        ZenAlert permissionDenied = new ZenAlert(mPermissionDenied, mCameraOptional, mOk);
                        await permissionDenied.DisplayZenAlert();
                    }
                
            });
        }

        public static Classes.EntryKeyboardToggle locationSearchBar;
        public CycleLocationListLoadable adjustedLocations;
        List<InvLocation> warehouseLocations;
        List<CycleCountLocation> searchBarCycleCountLocationsList;
        List<CycleCountLocation> filteredCCLocationList;
        InvLocation DefaultLocation;
        SearchBar cycleCountLocationSearchBar;
        public StackLayout searchStack;
        public StackLayout content;
        bool _Modified;
        int invLocationId;
        string _PreviousSearch;

        Pelviria.Elements.EnhancedButton addCycleCountBtn;
        Label noCycleCounts;
        List<CycleCount> ccList;
        Grid addCycleCountGrid;

        public CycleCountPage()
        {
            new SettingsToolBarMenu().AddSettingsToolBar(this);
            IPhoneManager.SetSafeZoneArea(this);
            // Must run first, because Title and setupAddCycleView read the m* strings that it
            // fills; before it runs they are null.
            InitLexicon();
            Title = mTitle;
            this.SetAppThemeColor(VisualElement.BackgroundColorProperty, ZenColor.PageBackground, ZenColor.PageBackgroundDark);
            // ccList is still null here, so setupAddCycleView builds the one-row layout that holds
            // only the add button.
            setupAddCycleView();

            CycleCountList = new CycleDataListLoadable();

            cycleCountLocationSearchBar = new SearchBar();
            cycleCountLocationSearchBar.SetAppThemeColor(SearchBar.BackgroundColorProperty, ZenColor.EntryBackground, ZenColor.EntryBackgroundDark);
            cycleCountLocationSearchBar.SetAppThemeColor(SearchBar.TextColorProperty, ZenColor.SearchBarText, ZenColor.SearchBarTextDark);
            cycleCountLocationSearchBar.SetAppThemeColor(SearchBar.PlaceholderColorProperty, ZenColor.SearchBarPlaceholder, ZenColor.SearchBarPlaceholderDark);
            cycleCountLocationSearchBar.TextChanged += (sender, arg) => SearchCycleCountLocations(sender, arg);
            cycleCountLocationSearchBar.Unfocused += (sender, arg) => SearchBar_Unfocused(sender, arg);
            cycleCountLocationSearchBar.HorizontalOptions = LayoutOptions.FillAndExpand;
            cycleCountLocationSearchBar.HorizontalTextAlignment = TextAlignment.Start;

            cycleCountLocationSearchBar.HeightRequest = 43;
            Barcode = new Image { HorizontalOptions = LayoutOptions.End, Source = "BarcodeScan.png" };
            Barcode.GestureRecognizers.Add(new TapGestureRecognizer { Command = Scan });
            cycleCountLocationSearchBar.WidthRequest = cycleCountLocationSearchBar.Width - Barcode.Width;      

            searchStack = new StackLayout();
            // The barcode image is added beside the search bar only when the
            // enablebarcodeapplication setting equals 1; the StackLayout built just above is
            // replaced either way.
            searchStack = App.Settings.enablebarcodeapplication == 1 ? new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.Fill, Padding = new Thickness(0), Children = { cycleCountLocationSearchBar, Barcode } } : new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.Fill, Padding = new Thickness(0), Children = { cycleCountLocationSearchBar } };

            // The first load runs off the UI thread. The "SetCycleCountContent" subscription below
            // rebuilds the content from whatever the table then holds.
            Task.Run(() => CycleCountList.LoadDataList());

            // Each tap on a cycle count row goes to ShowLocationDialog, whatever the state of the
            // guard flags, and that method checks them itself.
            CycleCountList.Table.ItemTapped += ShowLocationDialog;

            //Rechecks for updates to cycle counts.
            MessagingCenter.Subscribe<CycleCountDetailPage>(this, "CycleDataListReload", (sender) =>
            {
                // Runs on the main thread because it closes the popup layout and reloads the
                // visible list, both of which are UI work.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    CloseLocationDialog();
                    CycleCountList.LoadDataList();
                });
            });

            MessagingCenter.Subscribe<CycleDataListLoadable>(this, "SetCycleCountContent", (sender) =>
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // ItemsSource is read as the cycle count list so that setupAddCycleView can
                    // choose its layout from the current count.
                    ccList = (List<CycleCount>)CycleCountList.Table.ItemsSource;
                    setupAddCycleView();

                    // A null or empty list hides the table. For example, with zero counts the grid
                    // shows the "no cycle counts" label in row 0 and the add button in row 2.
                    CycleCountList.IsVisible = ccList != null && ccList.Count > 0;

                    // A new PopupLayout and StackLayout are built on each message, and both
                    // Popup.Content and the page Content point at the new stack.
                    Popup = new PopupLayout(true);

                    content = new StackLayout
                    {
                        HorizontalOptions = LayoutOptions.Fill,
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        Padding = new Thickness(20, 10, 20, 20),
                        Children =
                        {
                            CycleCountList,
                            addCycleCountGrid
                        }
                    };

                    Popup.Content = content;
                    Content = content;
                });
            }, null);

            // This initial layout has the same shape as the one rebuilt in the
            // "SetCycleCountContent" handler, so the page shows the list area and add button
            // before any data arrives.
            Popup = new PopupLayout(true);
            content = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Padding = new Thickness(20, 10, 20, 20),
                Children =
                {
                    CycleCountList,
                    addCycleCountGrid
                }
            };
            Popup.Content = content;

            Content = content;

            // The location list inside the popup. Its ItemSelected handler turns a pick into a
            // CycleCountDetailPage push.
            locationList = new CycleLocationListLoadable();
            locationList.Table.ItemSelected += async (sender2, e2) =>
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // Setting SelectedItem to null raises ItemSelected again; this check ignores
                    // that second event.
                    if (locationList.Table.SelectedItem != null)
                    {
                        if (!locationClicked)
                        {
                            locationClicked = true;
                            // don't allow to add more than one instance of the cycleCountDetailPage to the nav stack, or else if the user goes back
                            // then there will be the data of the previous cyclecountdetailpage instance
                            if (Navigation.NavigationStack.OfType<CycleCountDetailPage>().ToList().Count <= 0)
                            {
                                Device.BeginInvokeOnMainThread(async () =>
                                {
                                    // The tapped item is read from the event args, because the
                                    // table's SelectedItem is cleared on the next line.
                                    CycleCountLocation tempInv = (CycleCountLocation)e2.SelectedItem; 

                                    locationList.Table.SelectedItem = null;
                                    popupPage.ClosePopupElement();
                                    // Cleared before the push so that a location can be picked
                                    // again once the user comes back from the detail page.
                                    locationClicked = false;

                                    await this.Navigation.PushAsync(new CycleCountDetailPage(tempInv));
                                });
                            }
                            else
                            {
                                locationClicked = false;
                                locationList.Table.SelectedItem = null;
                            }
                        }
                        else
                        {
                            locationList.Table.SelectedItem = null;
                        }
                    }
                });
            };

            // Runs when a detail page reports a change: the shown items are dropped and the
            // location list loads again for the cycle count ids it was last given.
            MessagingCenter.Subscribe<CycleCountDetailPage>(this, "updateLocationList", (sender) =>
            {
                locationList.Table.ItemsSource = null;
                locationList.LoadDataList();
            });

            CancelBtn = new DialogButton(mCancel);
            CancelBtn.BackgroundColor = ZenColor.ZenCharcoalGray;

            CancelBtn.TextColor = ZenColor.ButtonText;
            CancelBtn.VerticalOptions = LayoutOptions.End;
            // Clears both guard flags so the next tap on a cycle count or a location is handled.
            // It then closes the popup layout and the modal popupPage that ShowLocationDialog
            // pushed.
            CancelBtn.Clicked += async (sender, e) =>
            {
                locationClicked = false;
                itemClicked = false;
                CloseLocationDialog();
                popupPage.ClosePopupElement();
            };


        }

        /// <summary>
        /// Picks the layout from ccList. When ccList is null or has items, the grid has one 50-unit
        /// row holding the add button. When ccList is empty, two star rows and a 50-unit row hold
        /// the label at the top and the button at the bottom. Each call makes a new button and
        /// label and hooks Clicked on the new button.
        /// </summary>
        private void setupAddCycleView()
        {
            addCycleCountGrid = new Grid()
            {
                RowDefinitions = (ccList == null || ccList.Count > 0
                                ? new RowDefinitionCollection
                                {
                                new RowDefinition
                                {
                                    Height=new GridLength(50, GridUnitType.Absolute)
                                }
                                }
                                : new RowDefinitionCollection
                                {
                                new RowDefinition(),
                                new RowDefinition(),
                                new RowDefinition
                                {
                                    Height = new GridLength(50, GridUnitType.Absolute)
                                }
                                }),
            };

            addCycleCountBtn = new Elements.EnhancedButton();
            addCycleCountBtn.Text = mAddNewCycleCount;
            addCycleCountBtn.BackgroundColor = ZenColor.SaveButtonBackground;
            addCycleCountBtn.TextColor = Color.White;
            addCycleCountBtn.Clicked += AddCycleCountBtn_Clicked;

            noCycleCounts = new Label
            {
                Text = mNoCycleCountsInProgress,
                HorizontalOptions = LayoutOptions.Center,
                FontAttributes = FontAttributes.Bold,
                FontSize = 20
            };
            noCycleCounts.SetAppThemeColor(VisualElement.BackgroundColorProperty, ZenColor.PageBackground, ZenColor.PageBackgroundDark);
            noCycleCounts.SetAppThemeColor(Label.TextColorProperty, ZenColor.LabelText, ZenColor.LabelTextDark);


            // Uses the same condition as the row definitions above, so the children go into rows
            // that exist; the two conditions must change together.
            if (ccList == null || ccList.Count > 0)
            {
                addCycleCountGrid.Children.Add(addCycleCountBtn, 0, 0);
            }
            else
            {
                addCycleCountGrid.Children.Add(noCycleCounts, 0, 0);
                addCycleCountGrid.Children.Add(addCycleCountBtn, 0, 2);
            }

        }

        /// <summary>
        /// Loads the locations of the user's warehouse, marks those already used by an offline
        /// cycle count, and opens CreateNewCycleCountPage modally with them. The flag stays set
        /// until OnAppearing, so a second click before then does nothing.
        /// </summary>
        private void AddCycleCountBtn_Clicked(object sender, EventArgs e)
        {
            if (!addCycleCountOpened)
            {
                addCycleCountOpened = true;

                List<InvLocation> locations = LocationDataAccess.GetLocationsForWarehouse(App.LoggedInUser.whid);

                foreach (InvLocation location in locations)
                {
                    // A location is marked when an offline cycle-count location has Location.Id
                    // equal to its ilid. For example, offline entries with Ids 5 and 9 mark the
                    // locations whose ilid is 5 or 9.
                    if (CycleCountLocationCountDataAccess.GetOfflineCycleCountLocations(0, 0, true).Find(l => l.Location.Id == location.ilid) != null)
                    {
                        location.AlreadyInCycleCount = true;
                    }
                }

                Device.BeginInvokeOnMainThread(async () => await Navigation.PushModalAsync(new CreateNewCycleCountPage(locations)));
            }

        }

        private void InitLexicon()
        {
            // Resolves every user-visible string once. Several are format strings filled with
            // Lexicon concept names, lower-cased where the name sits inside a sentence.
            mTitle = string.Format(App.GetString("AvailableCycleCounts"), Lexicon.GetConcept("CYCLECOUNT", false));
            mCancel = App.GetString("Cancel");
            mOk = App.GetString("Ok");
            mYes = App.GetString("Yes");
            mNo = App.GetString("No");
            mCycleClaimConfirmMessage = string.Format(App.GetString("CycleClaimConfirmMessage"), Lexicon.GetConcept("CYCLECOUNT").ToLower());
            mAlreadyClaimed = App.GetString("AlreadyClaimed");
            mAlreadyClaimedMessage = string.Format(App.GetString("AlreadyClaimedMessage"), Lexicon.GetConcept("CYCLECOUNT").ToLower());
            mError = App.GetString("Error");
            mConnectionError = App.GetString("ConnectionError");
            mLocationNotFound = App.GetString("LocationNotFound");
            mSearchLocation = string.Format(App.GetString("SearchCycleCountLocation"), Lexicon.GetConcept("CYCLECOUNT").ToLower(), Lexicon.GetConcept("LOCATION", false).ToLower());
            mFailedToScan = App.GetString("FailedToScan");
            mCameraOptional = App.GetString("CameraOptional");
            mPermissionDenied = App.GetString("PermissionDenied");
            mAddNewCycleCount = string.Format(App.GetString("AddNewCycleCount"), Lexicon.GetConcept("CYCLECOUNT"));
            mNoCycleCountsInProgress = string.Format(App.GetString("NoCycleCountsInProgress"), Lexicon.GetConcept("CYCLECOUNT", false));

    }

        // Handle screen orientation changes
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height); // must be called

            // Landscape mode
            if (width > height)
            {
                ScreenMode = "CycleListLandscape";
            }

            // Portrait mode
            else
            {
                ScreenMode = "CycleListPortrait";
            }

            // Sends on every size allocation, even when the mode has not changed. For example, an
            // 800 by 400 allocation sends "CycleListLandscape" with this page as sender.
            MessagingCenter.Send(this, ScreenMode);
        }

        protected override void OnAppearing()
        {
            // Resets the tap guards whenever the page shows again, such as after returning from a
            // detail page, so taps are handled again.
            locationClicked = false;
            itemClicked = false;
            _Modified = false;
            // The cycle count list is reloaded here only when returning from the add page.
            if (addCycleCountOpened)
            {
                try
                {
                    Task.Run(() => CycleCountList.LoadDataList());
                }
                catch (Exception) { }
                addCycleCountOpened = false;
            }
        }

        /// <summary>
        /// Handles a tap on a cycle count. A count the current user already claimed opens its
        /// location popup; an unclaimed count, or one whose claimer id is 0, asks for confirmation
        /// and then claims it; a count claimed by anyone else shows the already-claimed alert.
        /// </summary>
        async void ShowLocationDialog(object sender, EventArgs e)
        {
            // Clearing the text raises TextChanged, whose empty-text branch sets the location list
            // back to the full _CycleCountLocations.
            cycleCountLocationSearchBar.Text = "";

            if (!itemClicked)
            {
                itemClicked = true;

                CycleCount tempcc = null;
                if (CycleCountList.Table != null)
                {
                    if (CycleCountList.Table.SelectedItem != null)
                    {
                        tempcc = (CycleCount)CycleCountList.Table.SelectedItem;
                    }
                }

                if (tempcc != null)
                {
                    // Because of &&, Claimer is only read when Claimed is true. The else-if below
                    // also only reaches Claimer when Claimed is true, since !Claimed comes first.
                    if (tempcc.Claimed && tempcc.Claimer.UserId == App.LoggedInUser.userid)
                    {
                        // Both the online id and the offline id are set before loading, so
                        // locationList loads the locations of this count.
                        locationList.CycleCountId = tempcc.CycleCountId;
                        locationList.OfflineCycleCountId = tempcc.OfflineCycleCountId;
                        try
                        {
                            // Awaited, so the popup below is built only after the location data
                            // has loaded.
                            await locationList.LoadDataListAsync();

                            if (locationList != null)
                            {
                                foreach (CycleCountLocation location in locationList._CycleCountLocations)
                                {
                                    searchBarCycleCountLocationsList.Add(location);

                                    warehouseLocations = LocationDataAccess.GetLocationsForWarehouse(App.LoggedInUser.whid);
                                    try
                                    {
                                        DefaultLocation = LocationDataAccess.GetDefaultLocation(App.LoggedInUser.whid);
                                        _ = DefaultLocation.ilid;
                                    }
                                    catch (Exception)
                                    {
                                        _ = warehouseLocations[0].ilid;
                                    }
                                }
                            }
                        }
                        catch (Exception) { }

                        // The popup is built on the main thread. searchStack and CancelBtn are
                        // single shared instances, placed into a new layout each time the popup
                        // opens.
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            var layout = new StackLayout
                            {
                                Children =
                                {
                                    searchStack,
                                    locationList,
                                }
                            };

                            CancelBtn.HorizontalOptions = LayoutOptions.Center;
                            
                            CancelBtn.TextColor = ZenColor.ButtonText;

                            layout.Children.Add(CancelBtn);

                            layout.SetAppThemeColor(VisualElement.BackgroundColorProperty, ZenColor.PageBackground, ZenColor.PageBackgroundDark);
                            popupPage = new PopupElement(null, layout);
                            popupPage.SetBackgroundFade = false;
                            await this.Navigation.PushModalAsync(popupPage);
                        });

                    }
                    else if ((!tempcc.Claimed) || (tempcc.Claimer.UserId == 0))
                    {
                        ZenAlert answer = new ZenAlert("", mCycleClaimConfirmMessage, mYes, mNo);
                        await answer.DisplayZenAlert();

                        if (answer.Result)
                        {
                            // Saved requests are processed before the claim request is sent.
                            RestRecoveryManager.ProcessSavedRequests();
                            Task<UserMini> asyncUserResponse = RestManager.ClaimCycleCountAsync(tempcc.CycleCountId);
                            UserMini userResponse = null;
                            try
                            {
                                userResponse = await asyncUserResponse;
                            }
                            catch (OfflineException)
                            {
                                // When offline, the claim is recorded locally with the current
                                // user's id, and the returned user is checked just like a server
                                // response.
                                userResponse = OfflineManager.UpdateCycleCountClaim(tempcc.CycleCountId, App.LoggedInUser.userid, tempcc.OfflineCycleCountId);
                            }
                            catch (Exception err)
                            {
                                // Any other error is reported and leaves userResponse null, which
                                // leads to the connection-error alert below.
                                App.ReportException(err);
                            }

                            //claimed
                            if (userResponse != null && userResponse.UserId == App.LoggedInUser.userid)
                            {
                                // The tapped item is updated in place, so a later tap on it goes
                                // straight to the claimed-by-me branch.
                                tempcc.Claimer = userResponse;
                                tempcc.Claimed = true;
                                locationList.CycleCountId = tempcc.CycleCountId;
                                locationList.OfflineCycleCountId = tempcc.OfflineCycleCountId;
                                try
                                {
                                    await locationList.LoadDataListAsync();

                                    foreach (CycleCountLocation location in locationList._CycleCountLocations)
                                    {
                                        searchBarCycleCountLocationsList.Add(location);

                                        warehouseLocations = LocationDataAccess.GetLocationsForWarehouse(App.LoggedInUser.whid);
                                        try
                                        {
                                            DefaultLocation = LocationDataAccess.GetDefaultLocation(App.LoggedInUser.whid);
                                            _ = DefaultLocation.ilid;
                                        }
                                        catch (Exception)
                                        {
                                            _ = warehouseLocations[0].ilid;
                                        }
                                    }
                                }
                                catch (Exception) { }
                                // The claimed count is saved offline only when it is not stored
                                // yet, so repeat claims add no second copy.
                                if (!CycleCountLocationCountDataAccess.IsCycleCountSavedOffline(tempcc.CycleCountId, tempcc.OfflineCycleCountId))
                                {
                                    CycleCountLocationCountDataAccess.SaveClaimedCycleCountOffline(tempcc);
                                }
                                Device.BeginInvokeOnMainThread(async () =>
                                {
                                    var layout = new StackLayout
                                    {
                                        Children =
                                        {
                                            searchStack,
                                            locationList,
                                        }
                                    };
                                    CancelBtn.HorizontalOptions = LayoutOptions.Center;

                                    layout.Children.Add(CancelBtn);

                                    popupPage = new PopupElement(null, layout);
                                    popupPage.SetBackgroundFade = false;
                                    // Queues a further LoadDataList on the main thread before the
                                    // popup is pushed.
                                    await Task.Run(() =>
                                    {
                                        Device.BeginInvokeOnMainThread(() =>
                                        {
                                            locationList.LoadDataList();
                                        });
                                    });
                                    await this.Navigation.PushModalAsync(popupPage);
                                });

                            }
                            else if (userResponse == null)
                            {
                                ZenAlert connectionError = new ZenAlert(mError, mConnectionError, mOk);
                                await connectionError.DisplayZenAlert();
                            }
                            else
                            {
                                ZenAlert AlreadyClaimedZenAlert = new ZenAlert(mAlreadyClaimed, mAlreadyClaimedMessage, mOk);
                                await AlreadyClaimedZenAlert.DisplayZenAlert();
                            }
                        }
                        // Runs after the confirmation, whatever its outcome, including a "No"
                        // answer, and clears the location list's selection.
                        Device.BeginInvokeOnMainThread(() => locationList.Table.SelectedItem = null);
                    }
                    else
                    {
                        ZenAlert AlreadyClaimedZenAlert = new ZenAlert(mAlreadyClaimed, mAlreadyClaimedMessage, mOk);
                        await AlreadyClaimedZenAlert.DisplayZenAlert();
                    }
                }
            }
            else
            {
                // A tap while itemClicked is set opens nothing; only the location list's selection
                // is cleared.
                locationList.Table.SelectedItem = null;
            }
        }

        /// <summary>
        /// Filters the popup's locations in four ways. Empty text restores the full list. "LOC+"
        /// text while the bar is not focused opens the location whose id matches exactly, and
        /// otherwise shows the id matches. "LOC+" text while the bar is focused filters by id.
        /// Plain text filters by name without regard to case, and when the bar is not focused an
        /// exact name match opens that location.
        /// </summary>
        async void SearchCycleCountLocations(object sender, EventArgs args)
        {
            SearchBar bar = (SearchBar)sender;

            if (String.IsNullOrWhiteSpace(bar.Text) || bar.Text == "")
            {
                locationList.Table.ItemsSource = locationList._CycleCountLocations;
            }
            else
            {
                if (bar.Text.StartsWith("LOC+") && !(bar.IsFocused))
                {
                    // Strips the four-character prefix. For example, "LOC+123" gives "123", which
                    // matches ids 123 and 1234 by Contains, while Equals picks out only 123.
                    string searchString = (bar.Text).Substring(4, ((bar.Text).Length) - 4);

                    try
                    {
                        List<CycleCountLocation> filteredInventoryLocations = locationList._CycleCountLocations.FindAll(loc => loc.Location.Id.ToString().Contains(searchString));

                        if (filteredInventoryLocations != null)
                        {
                            try
                            {
                                //find all resets if user just select from filtered list, causing inventory location detail page to appear a second time
                                CycleCountLocation selectedInvLocation = locationList._CycleCountLocations.Find(loc => loc.Location.Id.ToString().Equals(searchString));
                                // An exact id match closes the popup and opens its detail page.
                                // Otherwise the partial matches, which may be none, become the
                                // list.
                                if (selectedInvLocation != null)
                                {
                                    popupPage.ClosePopupElement();
                                    await this.Navigation.PushAsync(new CycleCountDetailPage(selectedInvLocation));
                                }
                                else
                                {
                                    locationList.Table.ItemsSource = filteredInventoryLocations;
                                }
                                return;
                            }
                            catch (Exception)
                            {
                                _Modified = false;
                                ShowLocationNotFoundAlert(bar);
                                return;
                            }
                        }
                        else
                        {
                            ShowLocationNotFoundAlert(bar);
                            return;
                        }
                    }
                    catch (Exception) //if filtering yields no results then show invalid QR code AND reset search results
                    {
                        if (!(bar.IsFocused))
                        {
                            _Modified = false;
                            cycleCountLocationSearchBar.Text = "";
                            locationList.Table.ItemsSource = locationList._CycleCountLocations;
                            ShowLocationNotFoundAlert(bar);
                            return;
                        }
                    }
                }
                else if (bar.Text.StartsWith("LOC+") && (bar.IsFocused))
                {
                    string searchString = (bar.Text).Substring(4, ((bar.Text).Length) - 4);
                    // Just "LOC+" leaves an empty id, so the list shows nothing until a digit
                    // follows.
                    if (searchString.Length > 0)
                    {
                        List<CycleCountLocation> filteredInventoryLocations = locationList._CycleCountLocations.FindAll(loc => loc.Location.Id.ToString().Contains(searchString));
                        locationList.Table.ItemsSource = filteredInventoryLocations;
                    }
                    else
                    {
                        locationList.Table.ItemsSource = null;
                    }
                }
                else if (bar.IsFocused)
                {
                    // Both sides are lower-cased, so "aisle" matches "Aisle 3" and "AISLE 10".
                    List<CycleCountLocation> filteredInventoryLocations = locationList._CycleCountLocations.FindAll(loc => loc.Location.Name.ToLower().Contains(bar.Text.ToLower()));
                    locationList.Table.ItemsSource = filteredInventoryLocations;
                }
                else
                {
                    List<CycleCountLocation> filteredInventoryLocations = locationList._CycleCountLocations.FindAll(loc => loc.Location.Name.ToLower().Contains(bar.Text.ToLower()));
                    if (filteredInventoryLocations != null)
                    {
                        // An exact name match, ignoring case, closes the popup and opens that
                        // location. Otherwise the partial matches become the list.
                        CycleCountLocation selectedInvLocation = locationList._CycleCountLocations.Find(loc => loc.Location.Name.ToLower().Equals(bar.Text.ToLower()));
                        if (selectedInvLocation != null)
                        {
                            popupPage.ClosePopupElement();
                            await this.Navigation.PushAsync(new CycleCountDetailPage(selectedInvLocation));
                        }
                        else
                        {
                            locationList.Table.ItemsSource = filteredInventoryLocations;
                        }
                    }
                    else
                    {
                        ShowLocationNotFoundAlert(bar);
                    }
                }
            }
        }

        /// <summary>
        /// Runs the search again when focus leaves, so typed text now takes the not-focused
        /// branches that open an exact match.
        /// </summary>
        public void SearchBar_Unfocused(object sender, EventArgs args)
        {
            _Modified = false;
            SearchBar bar = (SearchBar)sender;
            SearchCycleCountLocations(bar, args);
        }

        /// <summary>
        /// Signals a failed lookup by playing a sound, vibrating and showing an alert. It then
        /// clears the bar and restores the full list, and clearing the text raises TextChanged,
        /// which takes the empty-text branch.
        /// </summary>
        private async void ShowLocationNotFoundAlert(SearchBar bar)
        {
            // Play warning sound
            var player = CrossSimpleAudioPlayer.Current;
            player.Load("AlertSound.wav");
            // Play runs on a background task; the 150 ms delay sets how long the sound plays
            // before Stop.
            Task.Run(() => player.Play());

            await Task.Delay(150);
            player.Stop();

            try
            {
                // Errors from vibration are ignored, so the alert still shows when the device
                // cannot vibrate.
                Vibration.Vibrate();
            }
            catch (Exception)
            { }

            ZenAlert invalidLocationAlert = new ZenAlert("", mLocationNotFound, mOk);
            await invalidLocationAlert.DisplayZenAlert();

            bar.Text = string.Empty;
            locationList.Table.ItemsSource = locationList._CycleCountLocations;
        }

        /// <summary>
        /// Used on "CycleDataListReload" and by the cancel button. On the main thread it clears the
        /// location list's selection and items and dismisses the popup layout.
        /// </summary>
        void CloseLocationDialog()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                locationList.ClearValue(ListView.SelectedItemProperty);
                locationList.Table.ItemsSource = null;
                Popup.DismissPopup();
            });

        }
    }
}
