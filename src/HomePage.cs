/*
 * Builds the main signed-in screen: a side menu and a two-by-two grid of tiles showing the user's
 * warehouse, the expected deliveries count, the available cycle counts and the orders ready to
 * pick. Everything is assembled in the constructor, which reads the logged-in user, the local
 * database and the REST counts, so `App.LoggedInUser` must be set before the page is created.
 * Tapping a tile reloads its count: deliveries come from local data, while cycle counts and orders
 * come from tasks handed to loadable labels. The side menu list is built from the user's roles and
 * handles navigation and logout, including ending an SSO session.
 */
using System;
using System.Linq;
using Android.OS;
using Auth0.OidcClient;
using Xamarin.Essentials;
using Xamarin.Forms;
using Pelviria.Data;
using Pelviria.Elements;
using Pelviria.Droid;
using Pelviria.Lang;
using Pelviria.Rest;
using Pelviria.Views.Elements;

namespace Pelviria
{
    /// <summary>
    /// Master-detail page whose master is the side menu and whose detail is the tile grid with a
    /// floating button that opens the menu.
    /// </summary>
    public class HomePage : MasterDetailPage
    {

        /// <summary>
        /// Localized strings filled in by InitLexicon, which runs before any of them are read in
        /// the constructor.
        /// </summary>
        private string mPelviria;
        private string mExpectedDeliveries, mAvailableCycleCounts, mOrdersReadyToPick, mSideMenu, mCycleCountSection, mAreYouSureHeader, mLogoutBody, mYes, mNo;
        /// <summary>
        /// Guards the admin toolbar action against repeated taps; it is set on the first tap and
        /// cleared only in OnDisappearing, so the button works again once the user has left this
        /// page.
        /// </summary>
        private bool menupressed;

        public Label cycleCountValue, ordersReadyValue;
        /// <summary>
        /// Static, so these labels are shared by every HomePage instance, and each new construction
        /// replaces them with its own controls.
        /// </summary>
        public static Label deliveriesValue, warehouseName, warehouseInitials, warehouseSubHeader;
        /// <summary>
        /// Loadable wrappers around cycleCountValue and ordersReadyValue, filled from a count task
        /// rather than by setting Text directly.
        /// </summary>
        public static LabelLoadable cycleCountLabel,ordersReadyLabel;

        private ScrollView scroll;
        private Warehouse userWarehouse;
        private Image menuButton;

        public HomePage() {
            this.SetAppThemeColor(BackgroundColorProperty, ZenColor.PageBackground, ZenColor.PageBackgroundDark);
            IPhoneManager.SetSafeZoneArea(this);
            // Must run before Title and the tiles are built, since both read the m-prefixed
            // strings it sets.
            InitLexicon();

            Title = mPelviria;

            // Toolbar command that opens the admin page once per visit; the menupressed flag
            // blocks further pushes until OnDisappearing clears it.
            var actionMenu = new Command<Type>(pageType =>
            {
                if (!menupressed)
                {
                    menupressed = true;
                    // The push only happens while a user is logged in.
                    if (App.LoggedInUser != null && !Navigation.NavigationStack.Contains(new AdminPage()))
                    {
                        // Navigation is marshalled onto the UI thread before pushing the page.
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await Navigation.PushAsync(new AdminPage());
                        });
                    }
                }
            });

            var tileActionItem = new ToolbarItem
            {
                ClassId = "admin",
                Icon = "AdminWhite.png",
                Command = actionMenu,
                CommandParameter = typeof(AdminPage),
                Text = "admin"
            };
            ToolbarItems.Add(tileActionItem);
       

            menuButton = new Image
            {
                ClassId = mSideMenu,
                Source = "SideMenuGrabber.png"
            };
            // Toggles the side menu: a tap opens it when closed and closes it when open.
            menuButton.GestureRecognizers.Add(new TapGestureRecognizer((view, args) =>
            {
                if (IsPresented)
                    IsPresented = false;
                else
                    IsPresented = true;

            }));

            // Two equal rows and two equal columns, filled below with tiles at (0,0), (1,0), (0,1)
            // and (1,1) as column, row.
            Grid homeLayout = new Grid
            {
                RowSpacing = 3,
                ColumnSpacing = 3,
                BackgroundColor = ZenColor.HomePageBackground,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                RowDefinitions = {
                    new RowDefinition{ Height   = new GridLength(1, GridUnitType.Star)},
                    new RowDefinition{ Height = new GridLength(1, GridUnitType.Star)}
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition{ Width = new GridLength(1, GridUnitType.Star)},
                    new ColumnDefinition{ Width = new GridLength(1, GridUnitType.Star)}
                }
            };



            StackLayout tileOne = new StackLayout
            {
                Padding = new Thickness(0,5,0,0),
                BackgroundColor = ZenColor.HomeTileBackgroundOne,
                Children =
                {
                    new StackLayout{
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        BackgroundColor= ZenColor.HomeTileBackgroundOne,
                        Children = {
                            new Image{
                                Source = "WarehouseIcon.png",
                                HeightRequest = 100
                            },
                            (warehouseName = new Label
                            {
                                Text = "",
                                FontSize = 14,
                                HorizontalOptions = LayoutOptions.Center,
                                TextColor= ZenColor.HomeTileText
                            }),
                            (warehouseInitials = new Label
                            {
                                Text = "",
                                FontSize = 30,
                                HorizontalOptions = LayoutOptions.Center,
                                TextColor= ZenColor.HomeTileText
                            })
                        }
                    }
                }
            };


            StackLayout tileTwo = new StackLayout
            {
                Padding = new Thickness(0, 5, 0, 0),
                BackgroundColor = ZenColor.HomeTileBackgroundTwo,
                Children =
                {
                    new StackLayout{
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        BackgroundColor = ZenColor.HomeTileBackgroundTwo,
                        Children = {
                            new Image{
                                Source = "DeliveriesIcon.png",
                                HeightRequest = 100
                            },
                            new Label
                            {
                                Text = mExpectedDeliveries,
                                FontSize = 14,
                                HorizontalOptions = LayoutOptions.Center,
                                TextColor = ZenColor.HomeTileText
                            },
                            (deliveriesValue = new Label
                            {
                                Text = "",
                                FontSize = 30,
                                HorizontalOptions = LayoutOptions.Center,
                                TextColor = ZenColor.HomeTileText
                            })
                        }
                    }
                }
            };
            // Refreshes the deliveries count synchronously from local purchase-order data each
            // time the tile is tapped.
            GestureRecognizer deliveryTap = new TapGestureRecognizer((view, args) =>
            {
                deliveriesValue.Text = PurchaseOrderDataAccess.GetReceivableCounts();
            });
            tileTwo.GestureRecognizers.Add(deliveryTap);
            // Also attached to the inner stack, so a tap on the centred content refreshes the
            // count as well as a tap on the tile background.
            tileTwo.Children[0].GestureRecognizers.Add(deliveryTap);

            cycleCountValue = new Label 
            {
                Text = "",
                FontSize = 30,
                HorizontalOptions = LayoutOptions.Center,
                TextColor = ZenColor.HomeTileText
            };

            // Starts the cycle-count request immediately; LoadLabel further down displays its
            // result.
            var cycleCountTask = RestManager.GetCycleCountsCountAsync();

            cycleCountLabel = new LabelLoadable(cycleCountValue, cycleCountTask);


            var cycleCountTap = new TapGestureRecognizer((view, args) =>
            {
                // Each tap starts a new request and hands the new task to the label, so the shown
                // value follows the latest request.
                cycleCountTask = RestManager.GetCycleCountsCountAsync();
                cycleCountLabel.ReLoadLabel(cycleCountTask);
            });

            StackLayout tileThree = new StackLayout
            {
                Padding = new Thickness(0, 5, 0, 0),
                BackgroundColor = ZenColor.HomeTileBackgroundThree,
                Children =
                {
                    new StackLayout{
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        BackgroundColor = ZenColor.HomeTileBackgroundThree,
                        Children = {
                            new Image{
                                Source = "CycleCountIcon.png",
                                HeightRequest = 100
                            },
                            new Label
                            {
                                Text = mAvailableCycleCounts,
                                FontSize = 14,
                                HorizontalOptions = LayoutOptions.Center,
                                TextColor = ZenColor.HomeTileText
                            },
                            cycleCountLabel
                        }
                    }
                }
            };

            tileThree.GestureRecognizers.Add(cycleCountTap);
            tileThree.Children[0].GestureRecognizers.Add(cycleCountTap);

            // Starts at "0" until its loadable wrapper is loaded.
            ordersReadyValue = new Label
            {
                Text = "0",
                FontSize = 30,
                HorizontalOptions = LayoutOptions.Center,
                TextColor = ZenColor.HomeTileText
            };

            // The order status sent to the server depends on the partial-orders setting: 1
            // requests "open" orders, any other value requests "pick".
            var ordersReadyTask = RestManager.GetOrdersCountAsync((App.Settings.enablepartialorders == 1) ? "open" : "pick");
            
            // With partial orders enabled (setting equals 1), the label shows the count of
            // allocated orders from PartialOrderManagement; otherwise it shows the server count
            // for "pick" orders.
            ordersReadyLabel = new LabelLoadable(ordersReadyValue, (App.Settings.enablepartialorders == 1) ? PartialOrderManagement.GetNumberOfAllocatedOrders() : ordersReadyTask);
         

            GestureRecognizer ordersReadyTap = new TapGestureRecognizer(async (view, args) =>
            {
                // Same choice as at construction, made again on every tap so a change to the
                // setting takes effect on the next refresh.
                ordersReadyTask = RestManager.GetOrdersCountAsync((App.Settings.enablepartialorders == 1) ? "open" : "pick");
                ordersReadyLabel.ReLoadLabel((App.Settings.enablepartialorders == 1) ? PartialOrderManagement.GetNumberOfAllocatedOrders() : ordersReadyTask);
            });

            StackLayout tileFour = new StackLayout
            {
                Padding = new Thickness(0, 5, 0, 0),
                BackgroundColor = ZenColor.HomeTileBackgroundFour,
                Children =
                {
                    new StackLayout{
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        BackgroundColor = ZenColor.HomeTileBackgroundFour,
                        Children = {
                            new Image
                            {
                                Source = "PickingIcon.png",
                                HeightRequest = 100
                            },
                            new Label
                            {
                                Text = mOrdersReadyToPick,
                                FontSize = 14,
                                HorizontalOptions = LayoutOptions.Center,
                                TextColor = ZenColor.HomeTileText
                            },
                            ordersReadyLabel
                        }
                    }
                }
            };
            tileFour.GestureRecognizers.Add(ordersReadyTap);
            tileFour.Children[0].GestureRecognizers.Add(ordersReadyTap);

            //Sync deliveries count from DB(for offline Functionality)
            try
            {
                // Reads the deliveries count from the local database so the tile has a value even
                // without a connection.
                deliveriesValue.Text = PurchaseOrderDataAccess.GetReceivableCounts();
                PurchaseOrderDataAccess.GetPurchaseOrderHeadersForWarehouse(App.LoggedInUser.whid);
            }
            catch (Exception) {
                // Any failure while reading local purchase orders is handled by creating the
                // inventory tables, and the deliveries tile keeps its empty text.
                InventoryDataAccess.CreateTables();
            }
            // Both loadable labels are loaded only after their tasks and wrappers exist.
            cycleCountLabel.LoadLabel();
            ordersReadyLabel.LoadLabel();
            

            homeLayout.Children.Add(tileOne, 0, 0);
            homeLayout.Children.Add(tileTwo, 1, 0);
            homeLayout.Children.Add(tileThree, 0, 1);
            homeLayout.Children.Add(tileFour, 1, 1);

            //end grid

            Label titleLabel = new Label
            {
                Text = App.LoggedInUser.userloginname,
                FontSize = 20,
                FontAttributes = FontAttributes.Bold,
                TextColor = ZenColor.MenuText
            };

            // Stays null when the user has no warehouse id greater than zero, and then the
            // warehouse labels stay empty.
            userWarehouse = null;

            if(App.LoggedInUser.whid > 0)
            {
                userWarehouse = WarehouseDataAccess.GetWarehouse(App.LoggedInUser.whid);
            }

            warehouseSubHeader = new Label
            {
                FontSize = 12,
                FontAttributes = FontAttributes.Bold,
                TextColor = ZenColor.MenuText
            };

            if(userWarehouse != null && userWarehouse.whname != null)
            {
                warehouseSubHeader.Text = userWarehouse.whname;
                warehouseName.Text = userWarehouse.whname;
                // Takes the first character of each space-separated word, so "North Dock" gives
                // "ND"; empty pieces from repeated or trailing spaces throw on index 0 and are
                // skipped by the empty catch.
                string initials = "";
                var splitName = userWarehouse.whname.Split(' ');
                foreach(var word in splitName)
                {
                    try
                    {
                        initials += word[0].ToString();
                    }
                    catch { }
                }
                warehouseInitials.Text = initials;
            }
            // Two role lookups feed the checks below: the role names and count are used for
            // receive, stock-take and view-inventory, and the separate list is used only for the
            // transfer check.
            string[] currentUserRoles = UserDataAccess.GetUserRoles(App.LoggedInUser.userid);
            var tranferRoles = UserDataAccess.GetRolesForUser(App.LoggedInUser.userid);
            int numRoles = UserDataAccess.GetNumberOfUserRoles(App.LoggedInUser.userid);

            // Base menu of Settings then Logout; each role check below puts its item in front of
            // the current items.
            NavigationMenuItem[] menuItems = new NavigationMenuItem[] {
                new NavigationMenuItem(App.GetString("Settings"), typeof(AdminPage), "Admin.png"),
                new NavigationMenuItem(App.GetString("Logout"), typeof(HomePage), "Logout.png"),
                
            };

            // Because InsertAtIndexOfArray always puts the new item first, the last check that
            // passes shows at the top: with every role the order is Transfer, View Inventory,
            // Cycle Count, Orders, Receiving, Settings, Logout.
            if (UserRoleManager.CheckReceiveRole(numRoles, currentUserRoles))
            {
                menuItems = InsertAtIndexOfArray(menuItems, new NavigationMenuItem(App.GetString("Receiving"), typeof(ReceivePage), "Receive.png"));
            }

            // The picker check takes no arguments, unlike the other role checks.
            if (UserRoleManager.CheckPickerRole())
            {
                menuItems = InsertAtIndexOfArray(menuItems, new NavigationMenuItem(App.GetString("Orders"), typeof(PickingPage), "Cart.png"));
            }

            if (UserRoleManager.CheckStockTakerRole(numRoles, currentUserRoles))
            {
                // Uses the lexicon concept for the cycle-count section name rather than a fixed
                // resource string.
                menuItems = InsertAtIndexOfArray(menuItems, new NavigationMenuItem(mCycleCountSection, typeof(CycleCountPage), "Clipboard.png"));
            }

            if (UserRoleManager.CheckViewInventoryRole(numRoles, currentUserRoles))
            {
                menuItems = InsertAtIndexOfArray(menuItems, new NavigationMenuItem(App.GetString("ViewInventory"), typeof(InventoryList), "Box.png"));
            }

            if (UserRoleManager.CheckTransferRole(tranferRoles))
            {
                menuItems = InsertAtIndexOfArray(menuItems, new NavigationMenuItem("Request Warehouse Transfer", typeof(TransferOrderRequestPage), "Box.png"));
            }


            ListView listView = new ListView
            {
                BackgroundColor = ZenColor.MenuBackground,
                ItemsSource = menuItems,
                ItemTemplate = new DataTemplate(typeof(MenuItemCell))
            };


            // Reads the tapped entry from SelectedItem, then resets the selection and closes the
            // side menu before acting on the entry.
            listView.ItemTapped += async (object sender, ItemTappedEventArgs args) =>
            {
                var menuItem = (NavigationMenuItem)listView.SelectedItem;

                listView.SelectedItem = -1;
                IsPresented = false;

                if (menuItem != null)
                {

                    // Logout is detected by comparing the item name with the localized "Logout"
                    // string, not by its page type, which is HomePage.
                    if (menuItem.Name == App.GetString("Logout"))
                    {
                        // Only when SSO is on and there is no internet connection does the user
                        // have to confirm logging out; declining returns without changing the
                        // session.
                        if (App.SSOEnabled && Connectivity.NetworkAccess != NetworkAccess.Internet)
                        {
                            var zenAlert = new ZenAlert(mAreYouSureHeader, mLogoutBody, mYes, mNo, true);
                            await zenAlert.DisplayZenAlert();
                            if (!zenAlert.Result)
                            {
                                return;
                            }
                        }
                        // Clears every stored session and credential field before any navigation,
                        // so the login page starts with no user.
                        App.LoggedInUser = null;
                        App.oldSession = null;
                        App.restfulSession = null;
                        App.userPassForReconnectingSession = null;
                        if (App.SSOEnabled)
                        {
                            // The SSO flag is cleared before the Auth0 logout call, and any
                            // exception from that call, including OfflineException, is ignored so
                            // logout still goes on to the login page.
                            App.SSOEnabled = false;
                            try
                            {
                                await App._auth0Client.LogoutAsync();
                            }
                            catch (OfflineException) { }
                            catch (Exception) { }
                        }

                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            try
                            {
                                // Pushes the login page, then removes this page so going back from
                                // login cannot return to it.
                                await Navigation.PushAsync(new LoginPage() { SSOAvailable = App.subdomainSSOEnabled });
                                Navigation.RemovePage(this);
                            }
                            catch (NotSupportedException) { }
                            catch (OfflineException)
                            {
                                // If the push raises OfflineException, it retries with SSO turned
                                // off on the login page.
                                await Navigation.PushAsync(new LoginPage() { SSOAvailable = false });
                                Navigation.RemovePage(this);
                            }
                        });
                    }
                    else
                    {
                        // Entries whose page type is HomePage do nothing here; only Logout uses
                        // that type, and it is handled above.
                        if (!(menuItem.PageType == typeof(HomePage)))
                        {
                            if (menuItem.PageType == typeof(AdminPage))
                            {
                                // AdminPage and CycleCountPage are created directly with new.
                                await Navigation.PushAsync(new AdminPage());
                            }
                            else if (menuItem.PageType == typeof(CycleCountPage))
                            {
                                await Navigation.PushAsync(new CycleCountPage());
                            }
                            else
                            {
                                // Any other page type is created by reflection through its
                                // parameterless constructor and cast to Page.
                                Page page = (Page)Activator.CreateInstance(menuItem.PageType);
                                await Navigation.PushAsync(page);
                            }
                        }
                    }

                }
            };

            //Side Menu Code
            Master = new ContentPage
            {
                Padding = new Thickness(0, 20, 0, 0),
                BackgroundColor = ZenColor.MenuBackground,
                Title = mPelviria,
                Opacity = 0.9,
                Content = new StackLayout
                {
                    Spacing = 20,
                    Children = {
                new StackLayout {
                    Padding = new Thickness(5, 0, 0, 0),
                    Orientation = StackOrientation.Vertical,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    Children = {
                        titleLabel,
                        warehouseSubHeader
                    }
                },

                    listView}
                }
            };

            // Places the menu button at the left edge, half way down, at its natural size, over
            // the scroll view in the AbsoluteLayout.
            AbsoluteLayout.SetLayoutFlags(menuButton, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutBounds(menuButton, new Rectangle(0.0, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            scroll = new ScrollView
            {
                Content = homeLayout
            };

            // The detail page layers the scrolling tile grid with the menu button on top, since
            // later children of an AbsoluteLayout draw above earlier ones.
            Detail = new ContentPage
            {
                Title = mPelviria,
                BackgroundColor= ZenColor.NavBarBackground,

                Content = new AbsoluteLayout{
                    Children =
                    {
                        scroll,
                        menuButton
                    }
                }
            };
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // Sizes the scroll view to the full page area, because inside the AbsoluteLayout it
            // has no bounds of its own to fill the screen.
            scroll.HeightRequest = height;
            scroll.WidthRequest = width;
        }

        /// <summary>
        /// Returns a new array one longer than the input, with the item at index 0 and each old
        /// item moved up one place; for [Settings, Logout] plus Orders it returns [Orders,
        /// Settings, Logout].
        /// </summary>
        private NavigationMenuItem[] InsertAtIndexOfArray(NavigationMenuItem[] menuItems, NavigationMenuItem item)
        {
            int oldSize = menuItems.Count();
            int newSize = oldSize + 1;
            NavigationMenuItem[] returntMenuItems = new NavigationMenuItem[(newSize)];

            for (int i = 0; i < newSize; i++)
            {
                // newSize - oldSize is always 1, so this branch only fills index 0 and every later
                // index i copies menuItems[i - 1].
                if (i < (newSize - oldSize))
                {
                    returntMenuItems[i] = item;
                }
                else
                {
                    returntMenuItems[i] = menuItems[i - 1];
                }
            }
            return returntMenuItems;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        } 

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Re-enables the admin toolbar action after the page leaves the screen, for example
            // when AdminPage has been pushed over it.
            menupressed = false;
        }

        void InitLexicon()
        {
            // Section name comes from the lexicon, and the cycle-count tile caption inserts the
            // same concept into its format string.
            mCycleCountSection = Lexicon.GetConcept("CYCLECOUNT");
            mPelviria = App.GetString("Pelviria");
            mExpectedDeliveries = App.GetString("ExpectedDeliveries");
            mAvailableCycleCounts = string.Format(App.GetString("AvailableCycleCounts"), Lexicon.GetConcept("CYCLECOUNT"));
            mOrdersReadyToPick = App.GetString("OrdersReadyToPick");
            mSideMenu = App.GetString("SideMenu");
            mYes = App.GetString("Yes");
            mNo = App.GetString("No");
            mAreYouSureHeader = App.GetString("AreYouSureHeader");
            mLogoutBody = App.GetString("LogoutBody");
        }
    }
}
