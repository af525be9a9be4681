/*
 * Shows the active warehouse transfers in one swipeable list, combining offline transfer order
 * receives with locally saved transfer order requests, and opens a modal popup to start a new
 * transfer or edit an existing one. OnAppearing calls LoadDataList, which merges both sources into
 * ExistingRequests. The ItemsSource binding on that property refreshes the list, and each row's
 * SwipeView is recorded in swipeViewList so that selecting a row can open its actions. The request
 * buttons and the edit swipe action lead to RequestTransfer_Clicked, whose popup collects the
 * warehouse, the auto or manual option and the required-by time and hands them to
 * TransferOrderRequestDetailPage. The cancel swipe action deletes a saved request, or marks a
 * receive cancelled and sends the cancellation through RestManager, storing it locally when
 * offline.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using SQLite;
using Xamarin.Forms;
using Pelviria;
using Pelviria.Data;
using Pelviria.Elements;
using Pelviria.Rest;
using Pelviria.Views;
using Pelviria.Views.Elements;

namespace Pelviria
{
    public class TransferOrderRequestPage : ContentPage, INotifyPropertyChanged
    {
        // Views
        CollectionView requests;
        /// <summary>
        /// Rebuilt by every popup that RequestTransfer_Clicked opens; the search handler swaps its
        /// ItemsSource between the full warehouse list and a filtered one.
        /// </summary>
        CollectionView warehousesView;
        // Buttons
        EnhancedButton requestTransfer;
        EnhancedButton requestTransferInEmptyList;
        EnhancedButton autoAdjust;
        EnhancedButton manuallyAdust;
        /// <summary>
        /// Backing list for ExistingRequests. It stays null until the first LoadDataList, which is
        /// why the Clear call in OnAppearing is wrapped in a try.
        /// </summary>
        private List<TransferOrderRequest> existingRequests;

        /// <summary>
        /// Hides the base class's event. Because the class lists INotifyPropertyChanged in its own
        /// base list, that interface maps to this event, so bindings that subscribe through the
        /// interface, such as the list's ItemsSource binding, are notified by it.
        /// </summary>
        public new event PropertyChangedEventHandler PropertyChanged;

        public List<TransferOrderRequest> ExistingRequests
        {
            get
            {
                return existingRequests;
            }
            // Assigning the property rather than the field raises PropertyChanged for
            // ExistingRequests, which the requests CollectionView follows to refresh its rows.
            set
            {
                existingRequests = value;
                OnPropertyChanged(nameof(ExistingRequests));
            }
        }
        // Labels
        Label headerLabel;
        StackLayout headerStack;
        // Search Bar
        ZenSearchBar warehouseSearchBar;

        /// <summary>
        /// True means auto and false means manual. It starts true to match the initial colors, with
        /// autoAdjust in the save color and manuallyAdust in the cancel color. It persists across
        /// popups, so the edit popup, which does not show the option, passes on whatever value was
        /// last chosen.
        /// </summary>
        bool autoSelected = true;

        /// <summary>
        /// Warehouse picked in the popup's list, where 0 means none. A zero value blocks the submit
        /// button for a new request. It is reset to 0 each time a popup is built and taken from the
        /// record's origin warehouse when editing.
        /// </summary>
        int selectedWarehouseId;

        /// <summary>
        /// All warehouses except the logged-in user's own, reloaded for each popup. The search
        /// handler filters this list and goes back to it when the text is cleared.
        /// </summary>
        private List<Warehouse> warehouseListData;

        /// <summary>
        /// Created by each popup and read by its submit handler, together with timePicker, to build
        /// the required-by moment.
        /// </summary>
        DatePicker datePicker;

        TimePicker timePicker;

        /// <summary>
        /// Two-row page grid: row 0 holds the requests list and the 50-unit row 1 holds
        /// requestTransfer. It becomes the page Content only inside LoadDataList.
        /// </summary>
        private Grid content;
        /// <summary>
        /// Blocks a second popup when the request button is tapped repeatedly. It is set in
        /// RequestTransfer_Clicked and cleared only in OnAppearing, so one popup can be opened per
        /// appearance of the page.
        /// </summary>
        private bool buttonPressed;
        /// <summary>
        /// Localized texts filled by InitLexicon. The button, label and swipe-item builders read
        /// them, so InitLexicon has to run before Setup.
        /// </summary>
        private string mNoTransfersInProgress;
        private string mRequestWarehouseTransfer;
        private string mAuto;
        private string mManually;
        private string mRequestTransfer;
        private string mSelecteWarehouse;
        private string mSelectReplenishmentOption;
        private string mOk;
        private string mCancel;
        private string mSubmit;
        private string mYes;
        private string mNo;
        private string mRequiredBy;
        private string mOrigin;
        private string mActiveRequests;
        private string mEdit;
        private string mCancelWarehouseTransferRequestHeader;
        private string mCancelWarehouseTransferRequestBody;
        private string mTransferOrderRequestErrorHeader;
        private string mTransferOrderRequestErrorBody;

        /// <summary>
        /// Every SwipeView the item template creates is added here. Its AutomationId is the row's
        /// offline id, so a row selection can find and open the matching view. LoadDataList starts
        /// a new list before rebinding.
        /// </summary>
        List<SwipeView> swipeViewList = new List<SwipeView>();
        public TransferOrderRequestPage()
        {
            // Runs first because the Title below and every view built by Setup take their text
            // from the lexicon fields; in the opposite order those texts would be null.
            InitLexicon();
            Title = mRequestWarehouseTransfer;
            new SettingsToolBarMenu().AddSettingsToolBar(this);
            this.SetAppThemeColor(BackgroundColorProperty, ZenColor.PageBackground, ZenColor.PageBackgroundDark);
            // The grid is built here but not yet shown; LoadDataList places the list and the
            // button in its rows and assigns it as the page Content.
            content = new Grid
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                RowSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition(),
                    new RowDefinition { Height = new GridLength(50)}
                }
            };

            // Only builds views; no data is loaded until OnAppearing calls LoadDataList.
            Setup();
        }

        /// <summary>
        /// Raises the page's own PropertyChanged event with the given name. The ExistingRequests
        /// setter calls this so the bound list refreshes.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Order matters here. SetupStacks wraps the header label made by SetupLabels, and
        /// SetupCollectionView uses that header stack and the empty-list button made by
        /// SetupButtons.
        /// </summary>
        private void Setup()
        {
            SetupButtons();
            SetupLabels();
            SetupStacks();
            SetupCollectionView();
        }

        /// <summary>
        /// Each text comes from App.GetString by key. Several pass a term from
        /// Lang.Lexicon.GetConcept through string.Format, so the configured word for a warehouse
        /// transfer, warehouse or transfer order fills the placeholder.
        /// </summary>
        private void InitLexicon()
        {
            mOk = App.GetString("Ok");
            mSubmit = App.GetString("Submit");
            mCancel = App.GetString("Cancel");
            mYes = App.GetString("Yes");
            mNo = App.GetString("No");
            mRequestWarehouseTransfer = string.Format(App.GetString("RequestWarehouseTransfer"), Lang.Lexicon.GetConcept("WAREHOUSETRANSFER"));
            mAuto = App.GetString("Auto");
            mManually = App.GetString("Manually");
            mNoTransfersInProgress = App.GetString("NoTransfersInProgress");
            mRequestTransfer = App.GetString("RequestTransfer");
            mRequiredBy = App.GetString("RequiredBy");
            mOrigin = App.GetString("Origin");
            mSelecteWarehouse = string.Format(App.GetString("SelectWarehouse"), Lang.Lexicon.GetConcept("WAREHOUSE"));
            mSelectReplenishmentOption = App.GetString("SelectReplenishmentOption");
            mActiveRequests = App.GetString("ActiveRequests");
            mEdit = App.GetString("Edit");
            mCancelWarehouseTransferRequestHeader = string.Format(App.GetString("CancelWarehouseTransferRequestHeader"), Lang.Lexicon.GetConcept("WAREHOUSETRANSFER"));
            mCancelWarehouseTransferRequestBody = App.GetString("CancelWarehouseTransferRequestBody");
            mTransferOrderRequestErrorHeader = string.Format(App.GetString("TransferOrderRequestErrorHeader"), Lang.Lexicon.GetConcept("TRANSFERORDER"));
            // Same pattern as above, except that the concept text is lowercased before it is
            // inserted into the body.
            mTransferOrderRequestErrorBody = string.Format(App.GetString("TransferOrderRequestErrorBody"), Lang.Lexicon.GetConcept("TRANSFERORDER").ToLower());
        }

        /// <summary>
        /// The two request buttons share RequestTransfer_Clicked: requestTransfer sits under a
        /// non-empty list and requestTransferInEmptyList sits inside the list's EmptyView. The auto
        /// and manual buttons are created once here and reused by every popup.
        /// </summary>
        private void SetupButtons()
        {
            requestTransferInEmptyList = new EnhancedButton
            {
                TextColor = Color.White,
                Text = mRequestTransfer,
                BackgroundColor = ZenColor.SaveButtonBackground
            };
            requestTransfer = new EnhancedButton
            {
                TextColor = Color.White,
                Text = mRequestTransfer,
                BackgroundColor = ZenColor.SaveButtonBackground
            };
            // AutomationId tells AdjustmentType_Clicked which option was tapped. The starting
            // colors, with auto in the save color and manual in the cancel color, match
            // autoSelected's initial value of true.
            autoAdjust = new EnhancedButton
            {
                AutomationId = "auto",
                Text = mAuto,
                TextColor = Color.White,
                BackgroundColor = ZenColor.SaveButtonBackground
            };
            manuallyAdust = new EnhancedButton
            {
                AutomationId = "manual",
                Text = mManually,
                TextColor = Color.White,
                BackgroundColor = ZenColor.CancelButtonBackground
            };

            requestTransfer.Clicked += RequestTransfer_Clicked;
            requestTransferInEmptyList.Clicked += RequestTransfer_Clicked;

            // Both options share one handler, which tells them apart by AutomationId.
            autoAdjust.Clicked += AdjustmentType_Clicked;
            manuallyAdust.Clicked += AdjustmentType_Clicked;
        }

        /// <summary>
        /// Works as a two-way toggle. The tapped button takes the save color and the other takes
        /// the cancel color, and autoSelected records the choice for the submit handler. Any
        /// AutomationId other than "manual" counts as auto.
        /// </summary>
        private async void AdjustmentType_Clicked(object sender, EventArgs e)
        {
            EnhancedButton source = (EnhancedButton)sender;
            if (source.AutomationId == "manual")
            {
                autoSelected = false;
                source.BackgroundColor = ZenColor.SaveButtonBackground;
                autoAdjust.BackgroundColor = ZenColor.CancelButtonBackground;
            }
            else
            {
                autoSelected = true;
                source.BackgroundColor = ZenColor.SaveButtonBackground;
                manuallyAdust.BackgroundColor = ZenColor.CancelButtonBackground;
            }
        }

        /// <summary>
        /// Opens the popup for a new request or for editing an entry. The edit swipe item and both
        /// request buttons raise this handler, but only the swipe item is a SwipeItemView. For a
        /// button the cast throws, the empty catch absorbs it, and both edit records stay null,
        /// which gives the new-request layout. For the swipe item, CommandParameter holds the row's
        /// TransferOrderRequestOrReceive, and isRequest chooses between saved requests and offline
        /// receives. The submit button pushes TransferOrderRequestDetailPage.
        /// </summary>
        private async void RequestTransfer_Clicked(object sender, EventArgs e)
        {
            TransferOrderReceive editReceive = null;
            TransferOrderRequest editRequest = null;
            try
            {
                SwipeItemView senderSwipeItem = (SwipeItemView)sender;
                TransferOrderRequestOrReceive editObject = (TransferOrderRequestOrReceive)senderSwipeItem.CommandParameter;
                if (editObject.isRequest)
                {
                    // Saved requests are matched on OfflineRequestId. Find returns null when no
                    // request matches, and the entry is then treated as a new request.
                    editRequest = TransferOrderRequestDataAccess.GetTransferOrderRequests().Find(o => o.OfflineRequestId == editObject.offlineId);
                }
                else
                {
                    // Receives are read through OfflineManager by the last company id and the
                    // offline id, with 0 as the first argument.
                    editReceive = OfflineManager.GetTransferOrderReceive(0, App.Settings.lastcompanyid, editObject.offlineId);
                }
            }
            catch (Exception) { };
            // Edit mode needs a record that was actually found; a swipe on an entry that can't be
            // found opens the new-request popup instead.
            bool isEdit = editReceive != null || editRequest != null;

            // This check runs after the lookup, so any sender is ignored while buttonPressed is
            // set, until OnAppearing clears it.
            if (buttonPressed)
            {
                return;
            }
            buttonPressed = true;

            Grid popUpInside = new Grid();

            // The edit layout has five rows: header, line, required-by, line, and a star row for
            // the buttons. The option, search and warehouse list are left out because the
            // warehouse comes from the record.
            if (isEdit)
            {
                popUpInside.RowDefinitions = new RowDefinitionCollection
               {
                    new RowDefinition { Height = new GridLength(50) },
                    new RowDefinition { Height = new GridLength(2)},
                    new RowDefinition { Height = new GridLength(50)},
                    new RowDefinition { Height = new GridLength(2)},
                    new RowDefinition()
               };
            }
            else
            {
                popUpInside.RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition { Height = new GridLength(50) },
                    new RowDefinition { Height = new GridLength(2)},
                    new RowDefinition { Height = new GridLength(100)},
                    new RowDefinition { Height = new GridLength(2) },
                    new RowDefinition { Height = new GridLength(50) },
                    new RowDefinition { Height = new GridLength(2) },
                    new RowDefinition { Height = new GridLength(50) },
                    new RowDefinition { Height = new GridLength(2) },
                    new RowDefinition { Height =  new GridLength(200)},
                    new RowDefinition()
                };
            }
            Label selectawh = new Label
            {
                Text = mSelecteWarehouse,
                FontSize = 25,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.StartAndExpand
            };
            selectawh.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);

            BoxView headerBottomLine = new BoxView
            {
                Color = ZenColor.PopupLineSeperator,
                HeightRequest = 1,
                WidthRequest = 800
            };

            Label selectAdjustButton = new Label
            {
                Text = mSelectReplenishmentOption,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.StartAndExpand
            }; 
            selectAdjustButton.SetAppThemeColor(BackgroundColorProperty, ZenColor.PageBackground, ZenColor.PageBackgroundDark);
            selectAdjustButton.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);

            // The shared autoAdjust and manuallyAdust fields go into this new stack, so their
            // colors and autoSelected carry over from the last popup.
            StackLayout autoManualStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { autoAdjust, manuallyAdust },
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand
            };

            StackLayout adjustTypeStack = new StackLayout
            {
                Children = { selectAdjustButton, autoManualStack },
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            BoxView mainContentTopLine = new BoxView
            {
                Color = ZenColor.PopupLineSeperator,
                HeightRequest = 1,
                WidthRequest = 800
            };
            BoxView mainContentThirdLine = new BoxView
            {
                Color = ZenColor.PopupLineSeperator,
                HeightRequest = 1,
                WidthRequest = 800
            };
            BoxView mainContentFourthLine = new BoxView
            {
                Color = ZenColor.PopupLineSeperator,
                HeightRequest = 1,
                WidthRequest = 800
            };

            Grid searchBarGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition
                    {
                        Height = new GridLength(50, GridUnitType.Auto)
                    }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition()
                },
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0)
            };
            warehouseSearchBar = new ZenSearchBar
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            // The handler filters warehouseListData, which is loaded just below. It only fires
            // once the user types, and by then the list exists.
            warehouseSearchBar.TextChanged += WarehouseSearchBar_SearchChanged;
            searchBarGrid.Children.Add(warehouseSearchBar, 0, 0);

            // Get all warehouses
            warehouseListData = WarehouseDataAccess.GetWarehouses();
            // Remove current warehouse
            warehouseListData.RemoveAll(wh => wh.whid == App.LoggedInUser.whid);

            // Each row is a single label bound to whname. The source list no longer holds the
            // logged-in user's warehouse, so that warehouse can't be picked.
            warehousesView = new CollectionView
            {
                ItemsSource = warehouseListData,
                ItemTemplate = new DataTemplate(() =>
                {
                    Label warehouseLabel = new Label
                    {
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        HeightRequest = 50,
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalTextAlignment = TextAlignment.Center
                    };
                    warehouseLabel.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);
                    warehouseLabel.SetBinding(Label.TextProperty, "whname");
                    return warehouseLabel;
                })
            };

            // Shared by both popup buttons. The first tap on either one sets it, so a double tap,
            // or a tap on the other button, can't close the modal twice.
            bool cancelPressed = false;

            EnhancedButton cancelButton = new EnhancedButton
            {
                BackgroundColor = ZenColor.CancelButtonBackground,
                TextColor = Color.Black,
                Text = mCancel,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End
            };
            cancelButton.Clicked += async (buttonSender, buttonEvent) =>
            {
                if (cancelPressed)
                {
                    return;
                }

                cancelPressed = true;

                await Navigation.PopModalAsync();
            };

            EnhancedButton okButton = new EnhancedButton
            {
                BackgroundColor = ZenColor.SaveButtonBackground,
                TextColor = Color.White,
                Text = mSubmit,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End
            };
            okButton.Clicked += async (buttonSender, buttonEvent) =>
            {
                // A new request needs a selected warehouse; without one the tap is ignored and the
                // popup stays open. Edit mode skips the check because the warehouse comes from the
                // record.
                if (cancelPressed || (selectedWarehouseId == 0 && !isEdit))
                {
                    return;
                }
                if(isEdit)
                {
                    // Uses the receive's origin when the entry is a receive and the request's
                    // origin otherwise; isEdit guarantees that one of them is set.
                    selectedWarehouseId = editReceive != null ? editReceive.OriginWarehouse.WarehouseId : editRequest.OriginWarehouse.WarehouseId;
                }
                cancelPressed = true;
                // The date and time pickers are joined as text and parsed back, e.g. "03/14/2025
                // 14:30:00", both in the invariant culture, which reads month first.
                string datetime = string.Format("{0} {1}", datePicker.Date.ToString("MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture), timePicker.Time.ToString());
                DateTime requiredByDateTime = DateTime.Parse(datetime, System.Globalization.CultureInfo.InvariantCulture);

                // Closes the popup first, then pushes the detail page with the warehouse, the auto
                // or manual choice, the required-by moment and whichever edit record was found.
                // Both records are null for a new request.
                await Navigation.PopModalAsync();
                await Navigation.PushAsync(new TransferOrderRequestDetailPage(selectedWarehouseId, autoSelected, requiredByDateTime, editReceive, editRequest));
            };

            // In edit mode the buttons sit at the top of the last, star-sized row; in new mode
            // they sit at its bottom.
            StackLayout buttonStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = isEdit ? LayoutOptions.Start : LayoutOptions.End,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = { cancelButton, okButton }
            };

            Label requiredByLabel = new Label
            {
                Text = mRequiredBy,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.StartAndExpand
            }; 

            requiredByLabel.SetAppThemeColor(BackgroundColorProperty, ZenColor.PageBackground, ZenColor.PageBackgroundDark);
            requiredByLabel.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);

            // A new request starts on today's date. An edit starts from the record's RequiredBy,
            // and a receive's value is converted through its text form first. MinimumDate stops a
            // date before today from being chosen.
            datePicker = new DatePicker
            {
                Date = isEdit? editRequest != null? editRequest.RequiredBy : DateTime.Parse(editReceive.RequiredBy.ToString()): DateTime.Today,
                MinimumDate = DateTime.Today,
                Format = "MM/dd/yyyy",
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            datePicker.SetAppThemeColor(DatePicker.TextColorProperty, Color.Black, Color.White);

            // The h:mm tt format only changes what is displayed; the submit handler reads Time as
            // a TimeSpan.
            timePicker = new TimePicker
            {
                Format = "h:mm tt",
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            timePicker.SetAppThemeColor(DatePicker.TextColorProperty, Color.Black, Color.White);
            if (isEdit)
            {
                DateTime editReceiveDateTime = DateTime.Today;
                if(editReceive != null)
                {
                    editReceiveDateTime = DateTime.Parse(editReceive.RequiredBy.ToString());
                }
                // Only the time of day is kept: RequiredBy is printed as HH:mm:ss and parsed back
                // as a TimeSpan, so 14:30:00 becomes 14 hours 30 minutes. A request reads its own
                // RequiredBy, while a receive goes through editReceiveDateTime parsed above.
                timePicker.Time = editRequest != null ? TimeSpan.Parse(editRequest.RequiredBy.ToString("HH:mm:ss")) : TimeSpan.Parse(editReceiveDateTime.ToString("HH:mm:ss"));
            }

            StackLayout requiredByStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { requiredByLabel, datePicker, timePicker },
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            // Element placement
            // New
            if(!isEdit)
            {
                // Each Add uses column 0 and the row index of the ten-row layout above.
                popUpInside.Children.Add(selectawh, 0, 0);
                popUpInside.Children.Add(headerBottomLine, 0, 1);
                popUpInside.Children.Add(adjustTypeStack, 0, 2);
                popUpInside.Children.Add(mainContentTopLine, 0, 3);
                popUpInside.Children.Add(requiredByStack, 0, 4);
                popUpInside.Children.Add(mainContentThirdLine, 0, 5);
                popUpInside.Children.Add(searchBarGrid, 0, 6);
                popUpInside.Children.Add(mainContentFourthLine, 0, 7);
                popUpInside.Children.Add(warehousesView, 0, 8);
                popUpInside.Children.Add(buttonStack, 0, 9);
            }
            // Edit
            else
            {
                // The five-row edit layout reuses the same header, line BoxViews and button stack,
                // placed at rows 0 to 4.
                popUpInside.Children.Add(selectawh, 0, 0);
                popUpInside.Children.Add(mainContentTopLine, 0, 1);
                popUpInside.Children.Add(requiredByStack, 0, 2);
                popUpInside.Children.Add(mainContentThirdLine, 0, 3);
                popUpInside.Children.Add(buttonStack, 0, 4);
            }

            //Selection Changed
            warehousesView.SelectionMode = SelectionMode.Single;
            // Cleared before the popup is shown, so a warehouse picked in an earlier popup can't
            // be submitted from this one.
            selectedWarehouseId = 0;
            // With single selection, the first item of CurrentSelection is the tapped warehouse,
            // and its whid becomes the value that the submit button passes on.
            warehousesView.SelectionChanged += async (wh, selectionEvent) =>
            {
                Warehouse currentSelection = (Warehouse)selectionEvent.CurrentSelection.ToList().First();
                selectedWarehouseId = currentSelection.whid;
            };

            // The grid is wrapped in a ScrollView so the tall new-request layout can scroll, then
            // shown as a modal popup with the background disabled. The cancel and submit handlers
            // close it with PopModalAsync.
            PopupElement popup = new PopupElement(new ScrollView { Content = popUpInside}, null, isModal: true, disableBackground: true);
            await Navigation.PushModalAsync(popup);
        }

        /// <summary>
        /// Filters the popup's warehouse list. Empty or null text restores the full list. Otherwise
        /// a warehouse stays when its name, or its id written as text, contains the search text,
        /// ignoring case. For example, "12" keeps a warehouse with whid 112 and one whose name
        /// contains "12".
        /// </summary>
        private void WarehouseSearchBar_SearchChanged(object sender, TextChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(e.NewTextValue))
            {
                warehousesView.ItemsSource = warehouseListData;
            }
            else
            {
                List<Warehouse> filteredWarehouses = warehouseListData.FindAll(wh => wh.whname.Contains(e.NewTextValue, StringComparison.OrdinalIgnoreCase) || wh.whid.ToString().Contains(e.NewTextValue, StringComparison.OrdinalIgnoreCase));
                warehousesView.ItemsSource = filteredWarehouses;
            }
        }

        private void SetupLabels()
        {
            headerLabel = new Label
            {
                Text = mActiveRequests,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontAttributes = FontAttributes.Bold,
                FontSize = 20,
            };
            headerLabel.SetAppThemeColor(BackgroundColorProperty, ZenColor.ListHeaderBackground, ZenColor.ListHeaderBackgroundDark);
            headerLabel.SetAppThemeColor(Label.TextColorProperty, ZenColor.ListHeaderText, ZenColor.ListHeaderTextDark);
        }

        private void SetupStacks()
        {
            headerStack = new StackLayout
            {
                Children = { headerLabel },
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
            };
            headerStack.SetAppThemeColor(BackgroundColorProperty, ZenColor.ListHeaderBackground, ZenColor.ListHeaderBackgroundDark);
        }
        /// <summary>
        /// Builds a row's two left swipe actions, cancel and edit, each a 75 by 75 tile with an
        /// icon label above an uppercased caption. bindingPath is resolved against the row's item,
        /// and the result lands in CommandParameter, which Delete_Invoked and
        /// RequestTransfer_Clicked cast to TransferOrderRequestOrReceive.
        /// </summary>
        private SwipeItems SetupSwipeItems(string bindingPath)
        {
            StackLayout editCancelDeleteButtons = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Children =
                {
                    new Grid
                    {
                        RowDefinitions =
                        {
                            new RowDefinition()
                            {
                                Height = new GridLength(75, GridUnitType.Absolute)
                            }
                        },
                        ColumnDefinitions =
                        {
                            new ColumnDefinition()
                            {
                                Width = new GridLength(75, GridUnitType.Absolute )
                            }
                        },
                        Children =
                        {
                            new Label
                            {
                                FontFamily ="GoogleIcons",
                                Text = "\ue3c9",
                                HorizontalOptions = LayoutOptions.CenterAndExpand,
                                VerticalOptions = LayoutOptions.CenterAndExpand,
                                FontSize = 30,
                                BackgroundColor = ZenColor.SaveButtonBackground,
                                TextColor = Color.White
                            },
                             new Label
                            {
                                Text = mEdit.ToUpper(),
                                HorizontalOptions = LayoutOptions.CenterAndExpand,
                                VerticalOptions = LayoutOptions.EndAndExpand,
                                FontAttributes = FontAttributes.Bold,
                                FontSize = 15,
                                BackgroundColor = ZenColor.SaveButtonBackground,
                                TextColor = Color.White
                            }
                        },
                        BackgroundColor = ZenColor.SaveButtonBackground,
                        Margin = new Thickness(0, 5, 5, 0),
                        Padding = 10
                    }
                }
            };
            editCancelDeleteButtons.SetAppThemeColor(BackgroundColorProperty, ZenColor.GridCellBackground, ZenColor.GridCellBackgroundDark);

            StackLayout cancelDeleteButtons = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Children =
                {
                    new Grid
                    {
                        RowDefinitions =
                        {
                            new RowDefinition()
                            {
                                Height = new GridLength(75, GridUnitType.Absolute)
                            }
                        },
                        ColumnDefinitions =
                        {
                            new ColumnDefinition()
                            {
                                Width = new GridLength(75, GridUnitType.Absolute )
                            }
                        },
                        Children =
                        {
                            new Label
                            {
                                FontFamily ="GoogleIcons",
                                Text = "\ue5c9",
                                HorizontalOptions = LayoutOptions.CenterAndExpand,
                                VerticalOptions = LayoutOptions.CenterAndExpand,
                                FontSize = 30,
                                BackgroundColor = ZenColor.CancelButtonBackground,
                                TextColor = Color.White
                            },
                            new Label
                            {
                                Text = mCancel.ToUpper(),
                                HorizontalOptions = LayoutOptions.CenterAndExpand,
                                VerticalOptions = LayoutOptions.EndAndExpand,
                                FontAttributes = FontAttributes.Bold,
                                FontSize = 15,
                                BackgroundColor = ZenColor.CancelButtonBackground,
                                TextColor = Color.White
                            }
                        },
                        BackgroundColor = ZenColor.CancelButtonBackground,
                        Margin = new Thickness(0, 5, 5, 0),
                        Padding = 10
                    }
                }
            };
            cancelDeleteButtons.SetAppThemeColor(BackgroundColorProperty, ZenColor.GridCellBackground, ZenColor.GridCellBackgroundDark);


            SwipeItemView editView = new SwipeItemView
            {
                Content = editCancelDeleteButtons
            };
            // Edit reuses the request buttons' handler; there, a SwipeItemView sender is what
            // switches the popup into edit mode.
            editView.Invoked += RequestTransfer_Clicked;

            SwipeItemView deleteView = new SwipeItemView
            {
                Content = cancelDeleteButtons
            };
            deleteView.Invoked += Delete_Invoked;
            // Both actions bind the same path, so each one carries the row's
            // TransferOrderRequestOrReceive.
            editView.SetBinding(SwipeItemView.CommandParameterProperty, bindingPath);
            deleteView.SetBinding(SwipeItemView.CommandParameterProperty, bindingPath);

            // Cancel comes first in the collection, then edit.
            SwipeItems editSwipeItem = new SwipeItems
            {
                deleteView, editView
            };
            return editSwipeItem;
        }

        /// <summary>
        /// Cancels an entry after a yes/no confirmation. A saved request exists only locally, so it
        /// is deleted by offline id. A receive is marked cancelled with the current time and user,
        /// and the cancellation is sent to the server. When that call raises OfflineException, the
        /// updated record and the cancel edit are stored locally instead. After a confirmed cancel
        /// the list is reloaded, whatever the outcome.
        /// </summary>
        private async void Delete_Invoked(object sender, EventArgs e)
        {
            SwipeItemView senderSwipeItem = (SwipeItemView)sender;
            TransferOrderRequestOrReceive sentRequestOrReceive = (TransferOrderRequestOrReceive)senderSwipeItem.CommandParameter;

            ZenAlert result = new ZenAlert(mCancelWarehouseTransferRequestHeader, mCancelWarehouseTransferRequestBody, mYes, mNo, isModal: true);
            await result.DisplayZenAlert();
            // Only a true Result goes ahead; any other answer leaves the entry untouched.
            if (result.Result == true)
            {
                TransferOrderReceiveOffline editOrder = null;
                if (sentRequestOrReceive.isRequest)
                {
                    TransferOrderRequestDataAccess.DeleteTransferOrderRequestById(sentRequestOrReceive.offlineId);
                }
                else
                {
                    editOrder = TransferOrderReceiveDataAccess.GetOfflineTransferOrderReceive(0, App.Settings.lastcompanyid, sentRequestOrReceive.offlineId);
                    editOrder.Cancelled = true;
                    editOrder.CancelledDate = DateTime.Now;
                    editOrder.CancelledByUserId = App.LoggedInUser.userid;
                    editOrder.CancelledByUserName = App.LoggedInUser.userloginname;

                    // isCancelEdit marks this edit as a cancellation. The same object is either
                    // sent with the REST call or saved for later when there is no connection.
                    EditedOfflineTransferOrderRequest editRequest = new EditedOfflineTransferOrderRequest
                    {
                        companyId = editOrder.CompanyId,
                        offlineTransferOrderId = editOrder.OfflineTransferOrderReceiveId,
                        isCancelEdit = true,
                        userId = App.LoggedInUser.userid,
                        userName = App.LoggedInUser.userloginname
                    };
                    try
                    {
                        if (editOrder != null)
                        {
                            // Once the server call returns, the offline receives are saved again
                            // through OfflineManager.
                            await RestManager.CancelTransferOrders(editOrder.TransferOrderId, editRequest);
                            await OfflineManager.SaveTransferOrderReceivesOffline();
                        }
                    }
                    catch (OfflineException)
                    {
                        // With no connection, the record keeps its cancelled fields in local
                        // storage and the edit is kept through SaveEditedTransferOrderRequest.
                        TransferOrderReceiveDataAccess.UpdateTransferOrderReceive(editOrder);
                        TransferOrderRequestDataAccess.SaveEditedTransferOrderRequest(editRequest);
                    }
                    catch (ApiException ex)
                    {
                        // Shows the API's error code and message as the alert's header and body,
                        // with only an OK button.
                        await new ZenAlert(ex.Code, ex.Message, mOk, "", true).DisplayZenAlert();
                    }
                    catch (Exception)
                    {
                        await new ZenAlert("Cancel Error", "There was an error cancelling the transfer order", mOk, "", true).DisplayZenAlert();
                    }
                }
                // Rebuilds the list from storage so that it shows the result of the cancel.
                LoadDataList();
            }
        }
        /// <summary>
        /// Builds the main list: a header with the active-requests title, an EmptyView holding a
        /// message and requestTransferInEmptyList, and an item template that wraps each entry in a
        /// SwipeView with the cancel and edit actions on its left.
        /// </summary>
        private void SetupCollectionView()
        {
            Label noRequestsLabel = new Label
            {
                Text = mNoTransfersInProgress
            };
            noRequestsLabel.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);

            requests = new CollectionView
            {
                Header = headerStack,
                EmptyView = new ContentView
                {
                    Content = new StackLayout
                    {
                        Children =
                        {
                            noRequestsLabel,
                            requestTransferInEmptyList
                        },
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        Spacing = 10
                    }
                }
            };

            // The template runs once for each realized row, so every call creates its own
            // SwipeView and its own swipe items.
            requests.ItemTemplate = new DataTemplate(() =>
            {
                SwipeView mainSwipeView = new SwipeView
                {
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                // The offline id becomes the AutomationId, so Requests_SelectionChanged can find
                // this view in swipeViewList by comparing it with offlineId.ToString().
                mainSwipeView.SetBinding(SwipeView.AutomationIdProperty, "RequestOrReceive.offlineId");
                swipeViewList.Add(mainSwipeView);
                var editSwipeItem = SetupSwipeItems("RequestOrReceive");
                // Reveal mode slides the row aside to show the actions, and Close snaps it back
                // once an action is invoked.
                editSwipeItem.Mode = SwipeMode.Reveal;
                editSwipeItem.SwipeBehaviorOnInvoked = SwipeBehaviorOnInvoked.Close;

                mainSwipeView.LeftItems = editSwipeItem;

                // Three 25-unit rows hold the transfer number, the required-by date and the
                // origin. The columns are a half-star caption column, a one-star value column and
                // a 30-unit column for the indicator.
                Grid content = new Grid
                {
                    RowDefinitions =
                    {
                        new RowDefinition() {Height = new GridLength(25, GridUnitType.Absolute)},
                        new RowDefinition() {Height = new GridLength(25, GridUnitType.Absolute)},
                        new RowDefinition() {Height = new GridLength(25, GridUnitType.Absolute)},
                    },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition() {Width = new GridLength(0.5, GridUnitType.Star)},
                        new ColumnDefinition(),
                        new ColumnDefinition() {Width = new GridLength(30, GridUnitType.Absolute)}
                    },
                    Padding = 5
                };

                Label transferOrderDateLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    MaxLines = 1,
                    Text = mRequiredBy
                };
                transferOrderDateLabel.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);
                transferOrderDateLabel.SetAppThemeColor(BackgroundColorProperty, ZenColor.PageBackground, ZenColor.PageBackgroundDark);
                Label transferOrderDate = new Label
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center
                };
                transferOrderDate.SetBinding(Label.TextProperty, "RequiredBy");
                transferOrderDate.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);
                transferOrderDate.SetAppThemeColor(BackgroundColorProperty, ZenColor.PageBackground, ZenColor.PageBackgroundDark);

                Label originWarehouseLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center,
                    Text = mOrigin
                };
                originWarehouseLabel.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);
                originWarehouseLabel.SetAppThemeColor(BackgroundColorProperty, ZenColor.PageBackground, ZenColor.PageBackgroundDark);

                Label originWarehouse = new Label
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    MaxLines = 1
                };
                originWarehouse.SetBinding(Label.TextProperty, "OriginWarehouse.WarehouseName");
                originWarehouse.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);
                originWarehouse.SetAppThemeColor(BackgroundColorProperty, ZenColor.PageBackground, ZenColor.PageBackgroundDark);

                // The caption is the lexicon's field text for the transfer number with a colon
                // appended.
                Label transferOrderIdTagLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center,
                    Text = $"{Lang.Lexicon.GetField("TRANSFERORDER", "COFTRANSFERNO")}:"
                };
                transferOrderIdTagLabel.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);
                transferOrderIdTagLabel.SetAppThemeColor(BackgroundColorProperty, ZenColor.PageBackground, ZenColor.PageBackgroundDark);

                Label transferOrderIdTag = new Label
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center
                };
                transferOrderIdTag.SetBinding(Label.TextProperty, "TransferOrderId");
                transferOrderIdTag.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);
                transferOrderIdTag.SetAppThemeColor(BackgroundColorProperty, ZenColor.PageBackground, ZenColor.PageBackgroundDark);

                Label indicatorLabel = new Label
                {
                    FontFamily = "GoogleIcons",
                    Text = "\ue315",
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    FontSize = 40,
                    TextColor = ZenColor.SaveButtonBackground
                };
                indicatorLabel.SetAppThemeColor(BackgroundColorProperty, ZenColor.PageBackground, ZenColor.PageBackgroundDark);

                content.Children.Add(transferOrderIdTagLabel, 0, 0);
                content.Children.Add(transferOrderIdTag, 1, 0);
                content.Children.Add(transferOrderDateLabel, 0, 1);
                content.Children.Add(transferOrderDate, 1, 1);
                content.Children.Add(originWarehouseLabel, 0, 2);
                content.Children.Add(originWarehouse, 1, 2);
                // Add(view, left, right, top, bottom) places the indicator in column 2 and spans
                // it over rows 0 to 2.
                content.Children.Add(indicatorLabel, 2, 3, 0, 3);
                content.SetAppThemeColor(BackgroundColorProperty, ZenColor.PageBackground, ZenColor.PageBackgroundDark);
                content.Margin = new Thickness(5, 5, 5, 0);
                StackLayout requestContainer = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Children = { content }
                };
                requestContainer.SetAppThemeColor(BackgroundColorProperty, ZenColor.GridCellBackground, ZenColor.GridCellBackgroundDark);
                indicatorLabel.BindingContext = mainSwipeView;
                mainSwipeView.Content = requestContainer;
                return mainSwipeView;
            });

            requests.SetAppThemeColor(BackgroundColorProperty, ZenColor.PageBackground, ZenColor.PageBackgroundDark);

            // Data binding for list
            requests.BindingContext = this;
            // BindingContext is the page, so ItemsSource follows ExistingRequests and refreshes
            // whenever that setter raises PropertyChanged.
            requests.SetBinding(CollectionView.ItemsSourceProperty, "ExistingRequests");
            requests.SelectionMode = SelectionMode.Single;
            // Selecting a row opens its swipe actions; it does not navigate anywhere.
            requests.SelectionChanged += Requests_SelectionChanged;
        }

        /// <summary>
        /// Opens the left actions of the newly selected row and closes those of the previous one,
        /// matching views by offline id through swipeViewList. Find returns the first view whose id
        /// matches. When the selection is cleared the current item is null, so the lookup throws
        /// inside the try and is caught.
        /// </summary>
        private void Requests_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Items are TransferOrderRequest objects because LoadDataList converts receives into
            // that type.
            TransferOrderRequest oldSelection = (TransferOrderRequest)e.PreviousSelection.FirstOrDefault();
            TransferOrderRequest currentSelection = (TransferOrderRequest)e.CurrentSelection.FirstOrDefault();
            try
            {
                // reset view
                SwipeView oldOrder = oldSelection == null ? null : swipeViewList.Find(sv => sv.AutomationId == oldSelection.RequestOrReceive.offlineId.ToString());
                SwipeView requestView = swipeViewList.Find(sv => sv.AutomationId == currentSelection.RequestOrReceive.offlineId.ToString());
                if(oldOrder != null)
                {
                    oldOrder.Close();
                }
                requestView.Open(OpenSwipeItem.LeftItems);
            }
            catch(Exception ex)
            {
                string err = ex.Message;
            }
        }

        /// <summary>
        /// Rebuilds the list from two local sources. Offline transfer order receives come first,
        /// converted into TransferOrderRequest items marked isRequest false, followed by saved
        /// requests marked isRequest true. Assigning ExistingRequests notifies the bound list, then
        /// the list and the request button are put back into the page grid, which becomes the
        /// Content. Called on every appearance and after a cancel.
        /// </summary>
        public async void LoadDataList()
        {
            // The item template fills this list again as rows are realized for the new data.
            swipeViewList = new List<SwipeView>();
            // Assigned to the field, not the property, so no change notice fires until the list is
            // filled; the page content is re-added below.
            existingRequests = new List<TransferOrderRequest>();

            try
            {
                // Each receive is flattened into a TransferOrderRequest so both kinds share one
                // item template; the receive's offline id travels in RequestOrReceive for the
                // swipe actions.
                foreach(TransferOrderReceive order in OfflineManager.GetTransferOrderReceives())
                {
                    existingRequests.Add(new TransferOrderRequest
                    {
                        originWarehouseId = order.OriginWarehouse.WarehouseId,
                        originWarehouseName = order.OriginWarehouse.WarehouseName,
                        destinationWarehouseId = order.DestinationWarehouse.WarehouseId,
                        destinationWarehouseName = order.DestinationWarehouse.WarehouseName,
                        requiredBy = DateTime.Parse(order.RequiredBy.ToString()),
                        TransferOrderId = order.TransferOrderId.ToString(),
                        RequestOrReceive = new TransferOrderRequestOrReceive
                        {
                            offlineId = order.OfflineTransferOrderReceiveId,
                            isRequest = false
                        }
                    });
                }

                // Saved requests already have the item type; they only need the RequestOrReceive
                // marker added below.
                List<TransferOrderRequest> savedRequests = TransferOrderRequestDataAccess.GetTransferOrderRequests();
                foreach (TransferOrderRequest request in savedRequests)
                {
                    // The marker uses OfflineRequestId, which RequestTransfer_Clicked and
                    // Delete_Invoked later use to find and delete the request.
                    request.RequestOrReceive = new TransferOrderRequestOrReceive
                    {
                        offlineId = request.OfflineRequestId,
                        isRequest = true
                    };
                }
                existingRequests.AddRange(savedRequests);
                // Passing the field through the setter raises the change notice, so the bound list
                // picks up the new items.
                ExistingRequests = existingRequests;
                // The bottom button is shown only when there are entries; with none, the list's
                // EmptyView supplies its own request button.
                requestTransfer.IsVisible = existingRequests.Count() > 0;
                // Both views are removed before being added again below, so repeated loads don't
                // place them twice.
                content.Children.Remove(requests);
                content.Children.Remove(requestTransfer);
            }
            catch (Exception)
            {
                // When loading fails, the bottom button is hidden, and the list and button are
                // still added below.
                requestTransfer.IsVisible = false;
            }
            content.Children.Add(requests, 0, 0);
            content.Children.Add(requestTransfer, 0, 1);
            // The same grid object is assigned as the page content on every load.
            base.Content = content;
        }

        /// <summary>
        /// Runs on every appearance: it lets the request popup open again and reloads the list.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // This is the only place the popup guard is cleared.
            buttonPressed = false;
            try
            {
                // On the first appearance existingRequests is still null, so Clear throws and the
                // empty catch moves on.
                existingRequests.Clear();
            }
            catch (Exception) { }

            LoadDataList();
        }
    }
}
