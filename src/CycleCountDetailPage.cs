/*
 * Shows the count sheet for one cycle-count location and lets the user complete it, remove it or
 * add items that were not expected there. The constructor builds the pop-up menu (complete, add
 * unexpected item, remove location), the item list, the Cancel and Save buttons and an item dialog
 * with its Done and Cancel handlers. OnAppearing builds a new search bar and lays out the page
 * each time the page appears. Tapping a row, scanning a barcode or typing a match in the search
 * bar opens a CountModal that gets the item and the list by reference. Completing goes through
 * ProcessCycleCountLocation, which snapshots every row into ItemsToSave, asks for confirmation,
 * posts the counts and stores them offline when an OfflineException is thrown; removal follows a
 * similar online/offline path. All of these share the savePressed flag, which blocks a second save
 * or removal while one is under way and is cleared only when the user backs out or the request
 * fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using Xamarin.Forms;
using XLabs.Forms.Controls;
using Pelviria.Elements;
using ZXing.Mobile;
using Android.Content;
using Android.App;
using Pelviria.Rest;
using Pelviria.Data;
using Pelviria.Views.Elements;
using ItemMaster = Pelviria.Rest.ItemMaster;
using CycleCountLocation = Pelviria.Rest.CycleCountLocation;

namespace Pelviria
{
    /// <summary>
    /// Each instance works on the single CycleCountLocation given to its constructor. The static
    /// fields (ItemsToSave, SelectedItemStatic, itemSearchBar and the SKU markers) are shared by
    /// every instance, so the constructor and OnAppearing reset or recreate them for the page being
    /// shown.
    /// </summary>
    public class CycleCountDetailPage : ContentPage
    {
        CycleItemListLoadable CycleCountItemList;
        CycleCountLocation CycleCountLocation;
        EnhancedButton cancelButton;
        EnhancedButton saveButton;
        /// <summary>
        /// Set on the first Cancel press and never cleared, so a second tap cannot queue a second
        /// PopAsync for the same page.
        /// </summary>
        bool cancelPressed = false;
        /// <summary>
        /// True only while a confirmation alert holds the notification email entry. Each flow reads
        /// it to decide whether to send the email and then clears it, so the next alert starts
        /// without the entry.
        /// </summary>
        bool notifyEmailAdded;
        /// <summary>
        /// Guard shared by Save, Complete, the green check, Remove and the red X.
        /// ProcessCycleCountLocation clears it when the user backs out or an error occurs, and the
        /// removal handlers clear it only after an error alert.
        /// </summary>
        bool savePressed = false;
        /// <summary>
        /// Cleared whenever the search bar gains focus and set by the first selection handled, so
        /// ItemMasterComboBox_ItemSelected does its work once per focus.
        /// </summary>
        bool comboBoxPressed = false;
        string mCancel = App.GetString("Cancel");
        string mSave = App.GetString("SaveMyEdits");
        string mSKU = App.GetString("SKU");
        string mDescription = App.GetString("Description");
        string mLot = App.GetString("LotNumber");
        string mExpiration = App.GetString("Exp");
        string mSerial = App.GetString("SerialNumber");
        string mFound = App.GetString("Found");
        string mDamaged = App.GetString("Damaged");
        string mDone = App.GetString("Done");
        string mComplete = App.GetString("CompleteLocation");
        string mAdd = App.GetString("AddUnexpectedItem");
        string mRemove = App.GetString("RemoveLocation");
        string mRemoveLocationConfirmTitle = App.GetString("RemoveLocationConfirmTitle");
        string mRemoveLocationConfirmMessage = App.GetString("RemoveLocationConfirmMessage");
        string mCompleteLocationConfirmTitle = App.GetString("CompleteLocationConfirmTitle");
        string mCompleteLocationConfirmMessage = App.GetString("CompleteLocationConfirmMessage");
        string mYes = App.GetString("Yes");
        string mNo = App.GetString("No");
        string mOk = App.GetString("Ok");
        string mError = App.GetString("Error");
        string mConnectionError = App.GetString("ConnectionError");
        string mConfirmAllItemsTitle = App.GetString("ConfirmItems");
        /// <summary>
        /// Formatted once at construction with the lexicon word for LOCATION in lower case, so a
        /// language change after the page is built is not picked up.
        /// </summary>
        string mConfirmAllItemsMessage = String.Format(App.GetString("ConfirmItemsMessage"), Lang.Lexicon.GetConcept("LOCATION").ToLower());
        string mFailedToScan = App.GetString("FailedToScan");
        /// <summary>
        /// Written by the dialog's Done and Cancel handlers just before they send a message whose
        /// name ends in the same SKU. Because the field is static, the value outlives this page and
        /// is shared by every instance.
        /// </summary>
        public static string currentMessageSKU = "";
        /// <summary>
        /// Set to the dialog's SKU text by the Done handler, next to the CycleDataShowCheckbox
        /// message.
        /// </summary>
        public static string LastCompletedSku = "";
        /// <summary>
        /// Set to the dialog's SKU text by the inside Cancel handler, next to the
        /// CycleDataHideCheckbox message.
        /// </summary>
        public static string LastCancelledSku = "";

        //Dialog
        PopupLayout Popup;
        /// <summary>
        /// Cancel button inside the item dialog. It discards the pending entries for the item shown
        /// and sends the hide-checkbox message.
        /// </summary>
        DialogButton CancelInsideButton;
        /// <summary>
        /// Cancel button at the bottom of the pop-up menu built by GoToSettings. It only closes the
        /// menu.
        /// </summary>
        DialogButton CancelMenuButton;
        /// <summary>
        /// Done button inside the item dialog. It turns the Found and Damaged entries into a
        /// CycleCountItemCount and merges it into ItemsToSave.
        /// </summary>
        DialogButton DoneInsideButton;
        DataListCellLabel SkuHeader;
        DataListCellLabel DescriptionHeader;
        DataListCellLabel LotHeader;
        DataListCellLabel ExpirationHeader;
        DataListCellLabel SerialHeader;
        DataListCellLabel FoundHeader;
        DataListCellLabel DamagedHeader;
        DataListCellLabel Sku;
        DataListCellLabel Description;
        DataListCellLabel Lot;
        DataListCellLabel Expiration;
        DataListCellLabel Serial;
        /// <summary>
        /// Numeric entry whose text the Done handler parses into the Found count.
        /// </summary>
        DataListCellEntry Found;
        /// <summary>
        /// Numeric entry whose text the Done handler parses into the Damaged count.
        /// </summary>
        DataListCellEntry Damaged;
        Label Complete;
        Label Add;
        Label Remove;

        Image GreenCheck;
        Image BluePlus;
        Image RedX;

        /// <summary>
        /// Set from the selected item master in ItemMasterComboBox_ItemSelected.
        /// </summary>
        int ItemIMasterId;
        int ItemExpected;
        DateTime? ExpirationValue;

        ContentView RowZeroWrapper;
        ContentView RowOneWrapper;
        ContentView RowSixWrapper;
        ContentView RowSevenWrapper;

        /// <summary>
        /// Pending per-item counts. The constructor starts a new list, the dialog's Done handler
        /// inserts or replaces entries, and the inside Cancel handler removes them by IMasterId.
        /// ProcessCycleCountLocation replaces the whole list with a snapshot of every row just
        /// before posting.
        /// </summary>
        public static List<CycleCountItemCount> ItemsToSave;
        /// <summary>
        /// Cleared by the dialog's inside Cancel handler.
        /// </summary>
        List<CycleCountItemCount> ItemsChangedToSave;

        /// <summary>
        /// Item being edited in the dialog. The Done handler records counts only while this is
        /// non-null and then sets it back to null.
        /// </summary>
        ItemMaster selectedDialogItem;

        /// <summary>
        /// Detail list for one SKU. The inside Cancel handler casts its Table.ItemsSource to
        /// List&lt;ItemMaster&gt; and reads the first row's IMasterId.
        /// </summary>
        CycleItemListMiniLoadable SKUItemDetailsListLoadable;

        /// <summary>
        /// Static selected item. It is set to null when a page is constructed and again by the
        /// dialog's Done handler.
        /// </summary>
        public static ItemMaster SelectedItemStatic;
        List<ItemMaster> unexpectedSkuItems;
        /// <summary>
        /// Blank or prefilled item handed by reference to CountModal for counts that are not on the
        /// expected list.
        /// </summary>
        ItemMaster unexpectedItem;
        /// <summary>
        /// Static search bar that OnAppearing recreates every time the page appears. The Scan
        /// command and the search handlers write to whichever instance is current.
        /// </summary>
        public static SearchBar itemSearchBar;

        Pelviria.Views.Elements.PopupElement popupElement;
        /// <summary>
        /// Popup layout whose DismissPopup CloseDialog calls together with closing popupElement.
        /// </summary>
        StackLayout pop;

        InputGrid lotGrid;
        InputGrid expiryGrid;
        InputGrid serialGrid;
        /// <summary>
        /// Read in ItemMasterComboBox_ItemSelected to decide whether a new unexpected ItemMaster is
        /// built from the selected item master.
        /// </summary>
        bool unexpectedOpen;

        /// <summary>
        /// Row last tapped in the list. OnAppearing scrolls back to it once the count modal closes
        /// and the page shows again, then clears it.
        /// </summary>
        ItemMaster itemToScrollTo;

        /// <summary>
        /// Single email entry reused by every confirmation alert that offers a notification email,
        /// so text typed in one alert is still there in the next.
        /// </summary>
        Entry emailNotificationEntry;

        /// <summary>
        /// The getter builds a new Command each time it is read. A successful scan writes the code
        /// into the search bar, which raises TextChanged, so scanned codes go through the same
        /// lookup as typed text.
        /// </summary>
        public Command Scan
        {
            get
            {
                return new Command(async () =>
                {
                    var scanner = new MobileBarcodeScanner();
                    // Autofocus is requested before Scan opens the camera view.
                    scanner.AutoFocus();
                    var result = await scanner.Scan();
                    // A null result covers both a cancelled scan and a failed one; either way the
                    // user sees the FailedToScan alert and the search text is left unchanged.
                    if (result != null)
                    {
                        itemSearchBar.Text = result.Text;
                    }
                    else
                    {
                        ZenAlert alert = new ZenAlert("", mFailedToScan, mOk, "", true);

                        await alert.DisplayZenAlert();
                    }
                });
            }
        }

        /// <summary>
        /// Builds every control and handler, but the page Content is assigned in OnAppearing. The
        /// item list loaded here for ccl is reused for every layout.
        /// </summary>
        public CycleCountDetailPage(CycleCountLocation ccl)
        {
            IPhoneManager.SetSafeZoneArea(this);

            Pelviria.Views.SettingsToolBarMenu toolBarMenu = new Pelviria.Views.SettingsToolBarMenu();
            toolBarMenu.AddSettingsToolBar(this);

            // New lists for each page. ItemsToSave is static, so without this it would still hold
            // entries from the previously opened location.
            ItemsToSave = new List<CycleCountItemCount>();
            ItemsChangedToSave = new List<CycleCountItemCount>();

            // Clears any selection left over from another instance of the page.
            SelectedItemStatic = null;

            this.SetAppThemeColor(BackgroundColorProperty, ZenColor.PageBackground, ZenColor.PageBackgroundDark);

            //Completed
            emailNotificationEntry = new Entry { Placeholder = "Add Notification Email (Optional)", Keyboard = Keyboard.Email, ClearButtonVisibility = ClearButtonVisibility.WhileEditing, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.Center, MaxLength = 80 };
            emailNotificationEntry.SetAppThemeColor(BackgroundColorProperty, ZenColor.EntryBackground, ZenColor.EntryBackgroundDark);
            emailNotificationEntry.SetAppThemeColor(Entry.TextColorProperty, Color.Black, Color.White);
            emailNotificationEntry.SetAppThemeColor(Entry.PlaceholderColorProperty, ZenColor.SearchBarPlaceholder, ZenColor.SearchBarPlaceholderDark);
            emailNotificationEntry.Margin = new Thickness(20, 0, 20, 0);
            // ClassId is set to the same localized text shown on the label.
            Complete = new Label { Text = mComplete, ClassId = mComplete, VerticalTextAlignment = TextAlignment.Center };
            Complete.SetAppThemeColor(Label.TextColorProperty, ZenColor.LabelText, ZenColor.LabelTextDark);
            Complete.SetAppThemeColor(BackgroundColorProperty, Color.White, ZenColor.ListCellBackgroundEvenDark);
            //Add
            Add = new Label { Text = mAdd, ClassId = mAdd, VerticalTextAlignment = TextAlignment.Center };
            Add.SetAppThemeColor(Label.TextColorProperty, ZenColor.LabelText, ZenColor.LabelTextDark);
            Add.SetAppThemeColor(BackgroundColorProperty, Color.White, ZenColor.ListCellBackgroundEvenDark);
            //Remove
            Remove = new Label { Text = mRemove, ClassId = mRemove, VerticalTextAlignment = TextAlignment.Center };
            Remove.SetAppThemeColor(Label.TextColorProperty, ZenColor.LabelText, ZenColor.LabelTextDark);
            Remove.SetAppThemeColor(BackgroundColorProperty, Color.White, ZenColor.ListCellBackgroundEvenDark);

            //Images
            GreenCheck = new Image { Source = "GreenCheckmark.png", WidthRequest = 30 };
            GreenCheck.SetAppThemeColor(BackgroundColorProperty, Color.White, ZenColor.ListCellBackgroundEvenDark);
            BluePlus = new Image { Source = "BluePlusSign.png", WidthRequest = 30 };
            BluePlus.SetAppThemeColor(BackgroundColorProperty, Color.White, ZenColor.ListCellBackgroundEvenDark);
            RedX = new Image { Source = "RedX.png", WidthRequest = 30 };
            RedX.SetAppThemeColor(BackgroundColorProperty, Color.White, ZenColor.ListCellBackgroundEvenDark);

            CancelMenuButton = new DialogButton(mCancel);
            CancelMenuButton.BackgroundColor = ZenColor.ZenCharcoalGray;
            CancelMenuButton.TextColor = Color.White;
            CancelMenuButton.HorizontalOptions = LayoutOptions.FillAndExpand;
            CancelMenuButton.VerticalOptions = LayoutOptions.End;
            // Closes the menu through CloseDialog, which dismisses popupElement on the main
            // thread.
            CancelMenuButton.Clicked += (sender, e) =>
            {
                CloseDialog();
            };

            // Complete runs the same path as Save. savePressed is set before the awaited work, so
            // a second tap during the confirmation alert does nothing. The NavigationStack check
            // keeps completion from running when this page is no longer on the stack.
            Complete.GestureRecognizers.Add(new TapGestureRecognizer
            {
                NumberOfTapsRequired = 1,
                Command = new Command(async () =>
                {
                    if (!savePressed)
                    {
                        savePressed = true;
                        if (Navigation.NavigationStack.Contains(this))
                        {
                            await ProcessCycleCountLocation();
                        }
                    }
                })
            });

            // The blue plus icon and the Add label both open the blank unexpected-item modal on
            // the main thread.
            BluePlus.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        UnexpectedItemPopup();
                    });
                })
            });

            // The green check icon is a second tap target for Complete and follows the same guard
            // and path.
            GreenCheck.GestureRecognizers.Add(new TapGestureRecognizer
            {
                NumberOfTapsRequired = 1,
                Command = new Command(async () =>
                {
                    if (!savePressed)
                    {
                        savePressed = true;
                        if (Navigation.NavigationStack.Contains(this))
                        {
                            await ProcessCycleCountLocation();
                        }
                    }
                })
            });

            // Same action as the blue plus icon, for taps on the label text.
            Add.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        UnexpectedItemPopup();
                    });
                })
            });

            // Remove asks for confirmation, deletes the location on the server or queues the
            // deletion offline, and leaves the page. savePressed is checked here but set only
            // after the user confirms, so declining leaves Save and Complete usable.
            Remove.GestureRecognizers.Add(new TapGestureRecognizer
            {
                NumberOfTapsRequired = 1,
                Command = new Command(async () =>
                {
                    if (!savePressed)
                    {
                        ZenAlert answer = new ZenAlert(mRemoveLocationConfirmTitle, mRemoveLocationConfirmMessage, mYes, mNo, true);

                        // Random placeholder id. It is replaced by the id that AddView returns
                        // when the email entry is placed in the alert.
                        Guid idForNotifyEmail = Guid.NewGuid();
                        // The email entry replaces the alert body only when this is the last
                        // location of the cycle count. In every other case notifyEmailAdded stays
                        // false and no email is sent.
                        if (CycleCountLocationCountDataAccess.LastLocationInCycleCount(CycleCountLocation.CycleCountId, CycleCountLocation.OfflineCycleCountId))
                        {
                            answer.RemoveBody();
                            idForNotifyEmail = answer.AddView(emailNotificationEntry, 75, GridUnitType.Star);
                            notifyEmailAdded = true;
                        }

                        await answer.DisplayZenAlert();

                        // Result is true when the user picks the Yes button.
                        if (answer.Result)
                        {
                            savePressed = true;

                            bool error = false;

                            // Looked up by the id kept above. Its Text is read only when
                            // notifyEmailAdded is true, which is the only case where the entry was
                            // added to this alert.
                            var foundView = (Entry)answer.GetElementById(idForNotifyEmail);

                            try
                            {
                                // The location is removed first and the email is sent second. An
                                // OfflineException from either call sends control to the offline
                                // branch.
                                await RestManager.RemoveCycleCountLocationAsync(CycleCountLocation.CycleCountId, CycleCountLocation.CycleCountLocationId);
                                if (notifyEmailAdded && !String.IsNullOrEmpty(foundView.Text))
                                {
                                    await RestManager.UpdateNotifyEmailAsync(CycleCountLocation.CycleCountId, foundView.Text);
                                }

                                //Remove Locations loaded while Offline
                                if (CycleCountLocationCountDataAccess.IsCycleCountLocationSavedOffline(CycleCountLocation.CycleCountLocationId, 0))
                                {
                                    // On the online path the copy of this location stored while
                                    // offline is looked up and deleted with offline ids of 0,
                                    // using the server ids alone.
                                    CycleCountLocationCountDataAccess.DeleteClaimedCycleCountLocationOfflineById(CycleCountLocation.CycleCountId, CycleCountLocation.CycleCountLocationId, 0, 0);
                                }
                            }
                            catch (OfflineException)
                            {
                                // Offline: the removal is queued locally with both server and
                                // offline ids, any locally claimed copy is deleted, and the email
                                // is stored against the offline cycle count.
                                CycleCountLocationCountDataAccess.AddRemoveCycleCountLocation(CycleCountLocation.CycleCountId, CycleCountLocation.CycleCountLocationId, CycleCountLocation.OfflineCycleCountId, CycleCountLocation.OfflineCycleCountLocationId);

                                if (CycleCountLocationCountDataAccess.IsCycleCountLocationSavedOffline(CycleCountLocation.CycleCountLocationId, CycleCountLocation.OfflineCycleCountLocationId))
                                {
                                    CycleCountLocationCountDataAccess.DeleteClaimedCycleCountLocationOfflineById(CycleCountLocation.CycleCountId, CycleCountLocation.CycleCountLocationId, CycleCountLocation.OfflineCycleCountId, CycleCountLocation.OfflineCycleCountLocationId);
                                }
                                if (notifyEmailAdded && !String.IsNullOrEmpty(foundView.Text))
                                {
                                    CycleCountLocationCountDataAccess.UpdateNotifyEmail(foundView.Text, CycleCountLocation.OfflineCycleCountId);
                                }
                            }
                            catch (Exception e)
                            {
                                // Any other failure is reported and marks the attempt as failed,
                                // which shows the connection error alert and clears savePressed so
                                // the user can retry.
                                error = true;
                                App.ReportException(e);
                            }

                            if (!error)
                            {
                                // On success the menu is closed, the page is popped and the list
                                // page is told to reload, in that order, on the main thread.
                                Device.BeginInvokeOnMainThread(async () =>
                                {
                                    CloseDialog();
                                    await Navigation.PopAsync();
                                    MessagingCenter.Send<CycleCountDetailPage>(this, "CycleDataListReload");
                                });
                            }
                            else
                            {
                                Device.BeginInvokeOnMainThread(async () =>
                                {
                                    ZenAlert alert = new ZenAlert(mError, mConnectionError, mOk, "", true);

                                    await alert.DisplayZenAlert();
                                    savePressed = false;
                                });
                            }

                            // Sent whether or not the removal failed, and before the queued
                            // main-thread work runs, so listeners may receive it before the page
                            // is popped.
                            MessagingCenter.Send<CycleCountDetailPage>(this, "updateLocationList");
                        }
                    }
                    // Cleared on every path, including a declined alert and a tap ignored by the
                    // savePressed guard.
                    notifyEmailAdded = false;
                })
            });

            // Same as Remove: the offline path queues the removal, deletes the locally claimed
            // copy and saves the email.
            RedX.GestureRecognizers.Add(new TapGestureRecognizer
            {
                NumberOfTapsRequired = 1,
                Command = new Command(async () =>
                {
                    // Unlike Remove, a successful online removal here does not look up or delete
                    // the copy of the location saved while offline.
                    Guid idForNotifyEmail = Guid.NewGuid();

                    if (!savePressed)
                    {
                        ZenAlert answer = new ZenAlert(mRemoveLocationConfirmTitle, mRemoveLocationConfirmMessage, mYes, mNo, true);

                        // Same rule as Remove: the email entry is offered only when this is the
                        // last location in the cycle count.
                        if (CycleCountLocationCountDataAccess.LastLocationInCycleCount(CycleCountLocation.CycleCountId, CycleCountLocation.OfflineCycleCountId))
                        {
                            answer.RemoveBody();
                            idForNotifyEmail = answer.AddView(emailNotificationEntry, 75, GridUnitType.Star);
                            notifyEmailAdded = true;
                        }

                        await answer.DisplayZenAlert();

                        if (answer.Result)
                        {
                            // Set only after confirmation, matching the Remove handler.
                            savePressed = true;

                            bool error = false;

                            var foundView = (Entry)answer.GetElementById(idForNotifyEmail);

                            try
                            {
                                await RestManager.RemoveCycleCountLocationAsync(CycleCountLocation.CycleCountId, CycleCountLocation.CycleCountLocationId);
                                if (notifyEmailAdded && !String.IsNullOrEmpty(foundView.Text))
                                {
                                    await RestManager.UpdateNotifyEmailAsync(CycleCountLocation.CycleCountId, foundView.Text);
                                }
                            }
                            catch (OfflineException)
                            {
                                CycleCountLocationCountDataAccess.AddRemoveCycleCountLocation(CycleCountLocation.CycleCountId, CycleCountLocation.CycleCountLocationId, CycleCountLocation.OfflineCycleCountId, CycleCountLocation.OfflineCycleCountLocationId);

                                if (CycleCountLocationCountDataAccess.IsCycleCountLocationSavedOffline(CycleCountLocation.CycleCountLocationId, CycleCountLocation.OfflineCycleCountLocationId))
                                {
                                    CycleCountLocationCountDataAccess.DeleteClaimedCycleCountLocationOfflineById(CycleCountLocation.CycleCountId, CycleCountLocation.CycleCountLocationId, CycleCountLocation.OfflineCycleCountId, CycleCountLocation.OfflineCycleCountLocationId);
                                }
                                if (notifyEmailAdded && !String.IsNullOrEmpty(foundView.Text))
                                {
                                    CycleCountLocationCountDataAccess.UpdateNotifyEmail(foundView.Text, CycleCountLocation.OfflineCycleCountId);
                                }
                            }
                            catch (Exception e)
                            {
                                error = true;
                                App.ReportException(e);
                            }

                            // On success the page closes and the list reload is requested, as in
                            // the Remove handler.
                            if (!error)
                            {
                                Device.BeginInvokeOnMainThread(async () =>
                                {
                                    CloseDialog();
                                    await Navigation.PopAsync();
                                    MessagingCenter.Send<CycleCountDetailPage>(this, "CycleDataListReload");
                                });
                            }
                            else
                            {
                                // On failure the connection error is shown and savePressed is
                                // cleared, so the red X or Remove can be tapped again.
                                Device.BeginInvokeOnMainThread(async () =>
                                {
                                    ZenAlert alert = new ZenAlert(mError, mConnectionError, mOk, "", true);

                                    await alert.DisplayZenAlert();
                                    savePressed = false;
                                });
                            }

                            // Sent right after the main-thread work is queued, whether or not the
                            // removal failed.
                            MessagingCenter.Send<CycleCountDetailPage>(this, "updateLocationList");
                        }
                    }

                    // Cleared on every path so the next alert starts without the email entry.
                    notifyEmailAdded = false;
                })
            });

            // Builds a new menu layout every time the toolbar item is tapped, reusing the same
            // icon, label and Cancel button instances. The pageType argument is not read by the
            // lambda.
            Command<Type> GoToSettings = new Command<Type>((pageType) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    StackLayout SettingsOptions = new StackLayout();
                    SettingsOptions.SetAppThemeColor(BackgroundColorProperty, Color.White, ZenColor.ListCellBackgroundEvenDark);
                    DataListCellGrid menuGrid = new DataListCellGrid();
                    menuGrid.SetAppThemeColor(BackgroundColorProperty, Color.White, ZenColor.ListCellBackgroundEvenDark);
                    // Column widths 1 and 3 star give the icon a quarter of the row and the text
                    // three quarters.
                    menuGrid.ColumnDefinitions = new ColumnDefinitionCollection {
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) }
                    };
                    menuGrid.RowDefinitions = new RowDefinitionCollection {
                        new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                        new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                        new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }
                    };
                    // Each icon sits in column 0 and its label in column 1 of the same row, so
                    // either one can be tapped for the same action.
                    menuGrid.Children.Add(GreenCheck, 0, 0);
                    menuGrid.Children.Add(Complete, 1, 0);
                    menuGrid.Children.Add(BluePlus, 0, 1);
                    menuGrid.Children.Add(Add, 1, 1);
                    menuGrid.Children.Add(RedX, 0, 2);
                    menuGrid.Children.Add(Remove, 1, 2);
                    menuGrid.ColumnSpacing = 0;
                    menuGrid.RowSpacing = 75;
                    menuGrid.Padding = 10;
                    SettingsOptions.Children.Add(menuGrid);
                    CancelMenuButton.Padding = 10;
                    SettingsOptions.Children.Add(CancelMenuButton);
                    SettingsOptions.Spacing = 30;
                    // Kept in a field so CloseDialog can close it later from any handler.
                    popupElement = new Pelviria.Views.Elements.PopupElement(null, SettingsOptions, true, true);

                    // The push is not awaited; the lambda returns once it is started.
                    Navigation.PushModalAsync(popupElement);
                });
            });

            ToolbarItem Action = new ToolbarItem()
            {
                ClassId = "Menu",
                Icon = "menuIconSmall.png",
                Command = GoToSettings,
                CommandParameter = typeof(HomePage),
                Text = App.GetString("Menu")
            };
            ToolbarItems.Add(Action);

            // The handlers above read this field only when they run, so setting it after they are
            // attached is enough for them.
            CycleCountLocation = ccl;

            // The title is set only when both the location and its Location are present. Otherwise
            // the page keeps no title.
            if (ccl != null && ccl.Location != null)
            {
                Title = ccl.Location.Name;
            }

            // The pageType argument is ignored. cancelPressed lets only the first press pop the
            // page.
            Command<Type> cancelClick = new Command<Type>((pageType) =>
            {
                if (!cancelPressed)
                {
                    cancelPressed = true;

                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await Navigation.PopAsync();
                    });
                }
            });

            // Same guard and path as the Complete menu entry, so Save and Complete behave the
            // same.
            Command<Type> saveClick = new Command<Type>(async (pageType) =>
            {
                if (!savePressed)
                {
                    savePressed = true;
                    if (Navigation.NavigationStack.Contains(this))
                    {
                        await ProcessCycleCountLocation();
                    }
                }
            });

            cancelButton = new EnhancedButton
            {
                Text = mCancel,
                BackgroundColor = ZenColor.ZenCharcoalGray,
                TextColor = ZenColor.ButtonText,
                HorizontalOptions = LayoutOptions.Start
            };
            cancelButton.BackgroundColor = ZenColor.ZenCharcoalGray;
            cancelButton.TextColor = Color.White;
            cancelButton.Command = cancelClick;

            saveButton = new EnhancedButton
            {
                Text = mSave,
                BackgroundColor = ZenColor.PickerLabelBackground,
                TextColor = ZenColor.ButtonText,
                HorizontalOptions = LayoutOptions.End
            };
            saveButton.Command = saveClick;

            // Loads the rows for this location. The same instance is passed by reference to every
            // CountModal so the modal can update it.
            CycleCountItemList = new CycleItemListLoadable(CycleCountLocation);
            // ItemSelected is raised again when the selection is set back to null, so the null
            // check skips that second call.
            CycleCountItemList.Table.ItemSelected += async (sender, e) =>
            {
                if (CycleCountItemList.Table.SelectedItem != null)
                {
                    // Remembered so OnAppearing can scroll back to this row after the modal
                    // closes.
                    itemToScrollTo = (ItemMaster)e.SelectedItem;
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        // Item and list are passed by reference; the two false flags match those
                        // used for the existing-item path in the search handler.
                        CountModal counterModal = new CountModal(ref itemToScrollTo, CycleCountLocation.Location.Id, ref CycleCountItemList, false, false);
                        await Navigation.PushModalAsync(counterModal);
                        // Clearing the selection after the push lets the same row be tapped again
                        // later.
                        CycleCountItemList.Table.SelectedItem = null;
                    });
                }
            };

            Popup = new PopupLayout(true);
            Popup.SetAppThemeColor(BackgroundColorProperty, Color.White, ZenColor.ListCellBackgroundEvenDark);

            SkuHeader = new DataListCellLabel();
            SkuHeader.SetAppThemeColor(BackgroundColorProperty, ZenColor.PageBackground, ZenColor.ListCellBackgroundEvenDark);
            SkuHeader.Text = mSKU;
            SkuHeader.FontAttributes = FontAttributes.Bold;
            DescriptionHeader = new DataListCellLabel();
            DescriptionHeader.SetAppThemeColor(BackgroundColorProperty, ZenColor.PageBackground, ZenColor.ListCellBackgroundEvenDark);
            DescriptionHeader.Text = mDescription;
            DescriptionHeader.FontAttributes = FontAttributes.Bold;
            LotHeader = new DataListCellLabel();
            LotHeader.Text = mLot;
            LotHeader.SetAppThemeColor(BackgroundColorProperty, ZenColor.PageBackground, ZenColor.ListCellBackgroundEvenDark);
            LotHeader.FontAttributes = FontAttributes.Bold;
            ExpirationHeader = new DataListCellLabel();
            ExpirationHeader.Text = mExpiration;
            ExpirationHeader.SetAppThemeColor(BackgroundColorProperty, ZenColor.PageBackground, ZenColor.ListCellBackgroundEvenDark);
            ExpirationHeader.FontAttributes = FontAttributes.Bold;
            SerialHeader = new DataListCellLabel();
            SerialHeader.Text = mSerial;
            SerialHeader.SetAppThemeColor(BackgroundColorProperty, ZenColor.PageBackground, ZenColor.ListCellBackgroundEvenDark);
            SerialHeader.FontAttributes = FontAttributes.Bold;
            FoundHeader = new DataListCellLabel();
            FoundHeader.Text = mFound;
            FoundHeader.SetAppThemeColor(BackgroundColorProperty, ZenColor.PageBackground, ZenColor.ListCellBackgroundEvenDark);
            FoundHeader.HorizontalOptions = LayoutOptions.Center;
            FoundHeader.FontAttributes = FontAttributes.Bold;
            DamagedHeader = new DataListCellLabel();
            DamagedHeader.Text = mDamaged;
            DamagedHeader.SetAppThemeColor(BackgroundColorProperty, ZenColor.PageBackground, ZenColor.ListCellBackgroundEvenDark);
            DamagedHeader.HorizontalOptions = LayoutOptions.Center;
            DamagedHeader.FontAttributes = FontAttributes.Bold;

            Sku = new DataListCellLabel();
            Sku.SetAppThemeColor(BackgroundColorProperty, ZenColor.PageBackground, ZenColor.ListCellBackgroundEvenDark);
            Description = new DataListCellLabel();
            Description.SetAppThemeColor(BackgroundColorProperty, ZenColor.PageBackground, ZenColor.ListCellBackgroundEvenDark);
            Lot = new DataListCellLabel();
            Lot.SetAppThemeColor(BackgroundColorProperty, ZenColor.PageBackground, ZenColor.ListCellBackgroundEvenDark);
            Expiration = new DataListCellLabel();
            Expiration.SetAppThemeColor(BackgroundColorProperty, ZenColor.PageBackground, ZenColor.ListCellBackgroundEvenDark);
            Serial = new DataListCellLabel();
            Serial.SetAppThemeColor(BackgroundColorProperty, ZenColor.PageBackground, ZenColor.ListCellBackgroundEvenDark);
            // Found and Damaged use a numeric keyboard, but their text is still parsed by the Done
            // handler and non-numeric input becomes 0.
            Found = new DataListCellEntry { ClassId = "FoundEntry" };
            Found.Keyboard = Keyboard.Numeric;
            Found.SetAppThemeColor(BackgroundColorProperty, ZenColor.EntryBackground, ZenColor.ListCellBackgroundOddDark);
            Found.HorizontalOptions = LayoutOptions.Center;
            Found.WidthRequest = 60;

            Damaged = new DataListCellEntry { ClassId = "DamagedEntry" };
            Damaged.Keyboard = Keyboard.Numeric;
            Damaged.SetAppThemeColor(BackgroundColorProperty, ZenColor.EntryBackground, ZenColor.ListCellBackgroundOddDark);
            Damaged.HorizontalOptions = LayoutOptions.Center;
            Damaged.WidthRequest = 60;

            CancelInsideButton = new DialogButton(mCancel);
            CancelInsideButton.BackgroundColor = ZenColor.ZenCharcoalGray;
            CancelInsideButton.TextColor = Color.White;
            CancelInsideButton.HorizontalOptions = LayoutOptions.End;
            CancelInsideButton.VerticalOptions = LayoutOptions.End;
            // Discards every pending entry whose IMasterId matches the first row of the detail
            // list, whatever its lot, expiration or serial. An empty detail list discards nothing
            // but still closes the dialog.
            CancelInsideButton.Clicked += (sender, e) =>
            {
                var detailItems = (List<ItemMaster>)SKUItemDetailsListLoadable.Table.ItemsSource;
                if (detailItems.Count > 0)
                {
                    int tempIMasterId = detailItems[0].IMasterId;
                    ItemsToSave.RemoveAll(item => item.IMasterId == tempIMasterId);
                }

                selectedDialogItem = null;
                ItemsChangedToSave.Clear();

                // The SKU is stored before sending so listeners can read which row the hide
                // message applies to.
                currentMessageSKU = Sku.Text;
                LastCancelledSku = Sku.Text;
                // The message name ends in the SKU text, for example CycleDataHideCheckboxABC for
                // SKU ABC, so only listeners registered for that SKU receive it.
                MessagingCenter.Send<CycleCountDetailPage>(this, "CycleDataHideCheckbox" + Sku.Text);
                CloseDialog();
            };

            DoneInsideButton = new DialogButton(mDone);
            DoneInsideButton.BackgroundColor = ZenColor.PopupSaveBackground;
            DoneInsideButton.TextColor = ZenColor.ButtonText;
            DoneInsideButton.HorizontalOptions = LayoutOptions.End;
            DoneInsideButton.VerticalOptions = LayoutOptions.End;
            // Records the dialog's counts only when an item is selected, then closes the dialog
            // either way.
            DoneInsideButton.Clicked += (sender, e) =>
            {
                if (selectedDialogItem != null)
                {
                    CycleCountItemCount itemChangedToSave = new CycleCountItemCount();

                    try
                    {
                        itemChangedToSave.Damaged = Convert.ToDouble(Damaged.Text);
                        selectedDialogItem.Damaged = (int)itemChangedToSave.Damaged;
                    }
                    catch (FormatException)
                    {
                        // On a FormatException the saved count is 0 and the item's own Damaged
                        // value is left unchanged.
                        itemChangedToSave.Damaged = 0;
                    }

                    try
                    {
                        itemChangedToSave.Found = Convert.ToDouble(Found.Text);
                        selectedDialogItem.Found = (int)itemChangedToSave.Found;
                    }
                    catch (FormatException)
                    {
                        // Same rule as Damaged: unparsable text saves 0 and leaves the item's
                        // Found value untouched.
                        itemChangedToSave.Found = 0;
                    }

                    // The identity fields copied here are the ones the merge below compares.
                    itemChangedToSave.ExpirationDate = selectedDialogItem.ExpirationDate;
                    itemChangedToSave.IMasterId = selectedDialogItem.IMasterId;
                    itemChangedToSave.Expected = selectedDialogItem.Expected;
                    itemChangedToSave.LotNumber = selectedDialogItem.LotNumber;
                    itemChangedToSave.Serial = selectedDialogItem.Serial;


                    // Look to see if there is an existing CCLC item in the list
                    // We want to update the existing item if it exists, instead of adding to our list of final
                    //    items to save every time. We want only the most recent update.
                    int savedItemIndex = -1;

                    // Merge key is IMasterId, ExpirationDate, LotNumber and Serial. Saving item 7
                    // lot A twice replaces the first entry, while item 7 lot B adds a second one.
                    if (ItemsToSave.Count > 0)
                    {
                        savedItemIndex = ItemsToSave.FindIndex(item =>
                                             (item.IMasterId == itemChangedToSave.IMasterId &&
                                              item.ExpirationDate == itemChangedToSave.ExpirationDate &&
                                              item.LotNumber == itemChangedToSave.LotNumber &&
                                              item.Serial == itemChangedToSave.Serial)
                                             );

                        if (savedItemIndex != -1)
                        {
                            ItemsToSave[savedItemIndex] = itemChangedToSave;
                        }
                        else
                        {
                            ItemsToSave.Add(itemChangedToSave);
                        }
                    }
                    else
                    {
                        ItemsToSave.Add(itemChangedToSave);
                    }
                }

                // Both the dialog item and the static selection are cleared before the dialog
                // closes.
                selectedDialogItem = null;
                SelectedItemStatic = null;

                currentMessageSKU = Sku.Text;
                LastCompletedSku = Sku.Text;
                // Sent with the SKU appended to the name, mirroring the hide message sent by the
                // inside Cancel handler.
                MessagingCenter.Send<CycleCountDetailPage>(this, "CycleDataShowCheckbox" + Sku.Text);
                CloseDialog();
            };

            // Ends any refresh indicator the list started while loading.
            CycleCountItemList.Table.EndRefresh();
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
        }

        /// <summary>
        /// Opens a CountModal for an item the user will choose, with the fourth and fifth flags
        /// false and true, unlike the search paths that pass true and false for an item already
        /// found.
        /// </summary>
        async void UnexpectedItemPopup()
        {
            unexpectedItem = new ItemMaster();
            await Navigation.PushModalAsync(new CountModal(ref unexpectedItem, CycleCountLocation.Location.Id, ref CycleCountItemList, false, true));
        }

        /// <summary>
        /// Used for both TextChanged and Unfocused. Blank text restores the full list, text
        /// starting with "IM+" is looked up by item master id, and any other text is matched
        /// against SKU, UPC and user fields: by substring while typing, or by exact match once
        /// focus is gone, as after a scan.
        /// </summary>
        async void ItemMasterComboBox_TextChanged(object sender, EventArgs e)
        {
            var searchBar = (SearchBar)sender;
            if (String.IsNullOrWhiteSpace(searchBar.Text))
            {
                // Restores the unfiltered rows that a focused search replaced.
                CycleCountItemList.Table.ItemsSource = CycleCountItemList.GroupedItems;
            }
            else if (searchBar.Text.StartsWith("IM+"))
            {
                // Strips the three-character prefix, so "IM+1234" becomes "1234" and is then
                // converted to item master id 1234.
                var parsedInputText = searchBar.Text.Substring(3, searchBar.Text.Length - 3);
                int num = 0;

                try
                {
                    // Looks the id up in the local item master data. A null result does nothing
                    // and shows no alert.
                    var matchingItem = ItemMasterDataAccess.GetItemMasterById(Convert.ToInt32(parsedInputText));

                    ItemMaster currentItem = null;
                    if (matchingItem != null)
                    {
                        var itemList = (List<ItemMaster>)CycleCountItemList.Table.ItemsSource;
                        var isInMyList = false;

                        // The loop does not stop early, so when several rows share the id the last
                        // one is used.
                        foreach (var item in itemList)
                        {
                            if (item.IMasterId == matchingItem.imasterid)
                            {
                                currentItem = item;
                                isInMyList = true;
                            }
                        }

                        // Items not on the list, and serialized, lot-tracked or perishable items
                        // even when listed, open as a new unexpected entry with Expected 0 instead
                        // of opening the existing row.
                        if (!isInMyList || matchingItem.serialized == 1 || matchingItem.tracklot == 1 || matchingItem.perishable == 1)
                        {
                            unexpectedItem = new ItemMaster();

                            unexpectedItem.Description = matchingItem.imasterdesc;
                            unexpectedItem.IMasterId = matchingItem.imasterid;
                            unexpectedItem.UOM = matchingItem.imasteruom;
                            unexpectedItem.SKU = matchingItem.imastersku;
                            unexpectedItem.Expected = 0;

                            await Navigation.PushModalAsync(new CountModal(ref unexpectedItem, CycleCountLocation.Location.Id, ref CycleCountItemList, true, false));
                        }
                        else
                        {
                            await Navigation.PushModalAsync(new CountModal(ref currentItem, CycleCountLocation.Location.Id, ref CycleCountItemList, false, false));
                            // Only the existing-row path clears the search text here.
                            itemSearchBar.Text = "";
                        }
                    }

                }
                catch (Exception)
                {
                    // Any exception in the block above sets this flag, not only a non-numeric id.
                    num = 1; //Not a number
                }
                //check for if num is equal to 1 so this only happens when an invalid IM+ is entered
                if (num == 1 && !searchBar.IsFocused)
                {
                    //Finished scan but the IM+ was invalid
                    //Report to the user
                    //Erase the string
                    ZenAlert alert = new ZenAlert("", String.Format(App.GetString("SerialNotFound"), App.GetString("SKU")), mOk, "", true);

                    await alert.DisplayZenAlert();
                    itemSearchBar.Text = "";
                }
            }
            else
            {
                // Lower-cased once so every comparison below is case-insensitive.
                string textToLower = searchBar.Text.ToLower();
                if (searchBar.IsFocused)
                {
                    // Substring filter over SKU, UPC and user fields 1 to 5. Each row costs one
                    // item master lookup, and this runs on every keystroke.
                    var result = CycleCountItemList.GroupedItems.FindAll(im =>
                    {
                        var possibleResult = ItemMasterDataAccess.GetItemMasterById(im.IMasterId);

                        return possibleResult.imastersku.ToLower().Contains(textToLower) || possibleResult.imasterupc.ToLower().Contains(textToLower)
                                                                                      || possibleResult.userfield1.ToLower().Contains(textToLower) || possibleResult.userfield2.ToLower().Contains(textToLower) || possibleResult.userfield3.ToLower().Contains(textToLower) || possibleResult.userfield4.ToLower().Contains(textToLower) || possibleResult.userfield5.ToLower().Contains(textToLower);
                    });

                    // The list shows only the matches, which may be none.
                    CycleCountItemList.Table.ItemsSource = result;
                    if (result.Count > 0)
                    {
                        // Scrolls to the first match when there is one.
                        CycleCountItemList.Table.ScrollTo(result[0], ScrollToPosition.Start, false);
                    }
                }
                else
                {
                    // Once focus is gone the text is treated as a complete code and must match a
                    // field exactly.
                    var currentItemGroup = CycleCountItemList.GroupedItems;

                    var masterList = new List<Data.ItemMaster>();
                    foreach (var groupItem in currentItemGroup)
                    {
                        masterList.Add(ItemMasterDataAccess.GetItemMasterById(groupItem.IMasterId));
                    }

                    // The first listed item whose SKU, UPC or user field equals the text is used.
                    var result = masterList.Find(im =>
                    {
                        return im.imastersku.ToLower().Equals(textToLower) || im.imasterupc.ToLower().Equals(textToLower)
                                                                        || im.userfield1.ToLower().Equals(textToLower) || im.userfield2.ToLower().Equals(textToLower) || im.userfield3.ToLower().Equals(textToLower) || im.userfield4.ToLower().Equals(textToLower) || im.userfield5.ToLower().Equals(textToLower);
                    });

                    // With no exact match on the list, or a serialized, lot-tracked or perishable
                    // match, all local item masters are searched and a hit opens as a new
                    // unexpected entry. Text found nowhere does nothing.
                    if (result == null || result.serialized == 1 || result.tracklot == 1 || result.perishable == 1)
                    {
                        var notFoundLocalMaster = ItemMasterDataAccess.GetItemMasters().Find(im => im.imastersku.ToLower().Equals(textToLower) || im.imasterupc.ToLower().Equals(textToLower) || im.userfield1.ToLower().Equals(textToLower) || im.userfield2.ToLower().Equals(textToLower) || im.userfield3.ToLower().Equals(textToLower) || im.userfield4.ToLower().Equals(textToLower) || im.userfield5.ToLower().Equals(textToLower));

                        if (notFoundLocalMaster != null)
                        {
                            unexpectedItem = new ItemMaster();
                            unexpectedItem.Description = notFoundLocalMaster.imasterdesc;
                            unexpectedItem.IMasterId = notFoundLocalMaster.imasterid;
                            unexpectedItem.UOM = notFoundLocalMaster.imasteruom;
                            unexpectedItem.SKU = notFoundLocalMaster.imastersku;
                            unexpectedItem.Expected = 0;

                            await Navigation.PushModalAsync(new CountModal(ref unexpectedItem, CycleCountLocation.Location.Id, ref CycleCountItemList, true, false));
                        }
                    }
                    else if (result != null)
                    {
                        // Opens the existing row for the item master matched on the list.
                        var myItem = currentItemGroup.Find(im =>
                        {
                            return im.IMasterId == result.imasterid;
                        });
                        await Navigation.PushModalAsync(new CountModal(ref myItem, CycleCountLocation.Location.Id, ref CycleCountItemList, false, false));
                    }
                }
            }
        }

        /// <summary>
        /// Clears the selection guard and disables the list while the search bar has focus. With
        /// empty text the bar is unfocused and refocused on the main thread.
        /// </summary>
        void ItemMasterComboBox_GainedFocus(object sender, EventArgs e)
        {
            comboBoxPressed = false;
            CycleCountItemList.IsEnabled = false;
            var entry = (ComboBoxEntry)sender;
            if (String.IsNullOrEmpty(entry.Text) || String.IsNullOrWhiteSpace(entry.Text))
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    itemSearchBar.Unfocus();
                    itemSearchBar.Focus();
                });
            }
        }

        /// <summary>
        /// comboBoxPressed makes the body run once until the search bar gains focus again. Any
        /// exception inside is swallowed, which also leaves the list disabled.
        /// </summary>
        async void ItemMasterComboBox_ItemSelected(object sender, EventArgs e)
        {
            if (!comboBoxPressed)
            {
                comboBoxPressed = true;
                try
                {
                    Data.ItemMaster matchingItem = null;

                    ItemMaster currentItem = null;
                    if (matchingItem != null)
                    {
                        var itemList = (List<ItemMaster>)CycleCountItemList.Table.ItemsSource;
                        var isInMyList = false;

                        foreach (var item in itemList)
                        {
                            if (item.IMasterId == matchingItem.imasterid)
                            {
                                currentItem = item;
                                isInMyList = true;
                            }
                        }

                        if (!isInMyList || matchingItem.serialized == 1)
                        {
                            //This popup is for adding an unexpected item to the counting grid
                            if (unexpectedOpen)
                            {
                                unexpectedItem = new ItemMaster();

                                unexpectedItem.Description = matchingItem.imasterdesc;
                                unexpectedItem.IMasterId = matchingItem.imasterid;
                                unexpectedItem.UOM = matchingItem.imasteruom;
                                unexpectedItem.SKU = matchingItem.imastersku;
                                unexpectedItem.Expected = 0;
                                unexpectedItem.Found = 1;
                            }

                            Description.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);
                            ItemIMasterId = matchingItem.imasterid;
                            Sku.Text = matchingItem.imastersku;
                            Sku.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);
                        }
                        else
                        {
                            await Navigation.PushModalAsync(new CountModal(ref currentItem, CycleCountLocation.Location.Id, ref CycleCountItemList, false, false));
                            itemSearchBar.Text = "";
                        }
                    }
                    else
                    {
                        ZenAlert alert = new ZenAlert("", String.Format(App.GetString("SerialNotFound"), App.GetString("SKU")), mOk, "", true);

                        await alert.DisplayZenAlert();
                        itemSearchBar.Text = "";
                    }

                    // Clears the search text, drops focus on the main thread and re-enables the
                    // list that GainedFocus disabled.
                    itemSearchBar.Text = String.Empty;
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        itemSearchBar.Unfocus();
                    });
                    CycleCountItemList.IsEnabled = true;
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Rebuilds the search bar and the whole Content each time the page appears, including when
        /// a CountModal closes. The static itemSearchBar then points at the new bar.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            itemSearchBar = new SearchBar();
            itemSearchBar.SetAppThemeColor(BackgroundColorProperty, ZenColor.EntryBackground, ZenColor.EntryBackgroundDark);
            itemSearchBar.SetAppThemeColor(SearchBar.TextColorProperty, ZenColor.LabelText, ZenColor.LabelTextDark);
            itemSearchBar.Placeholder = App.GetString("ScanOrSearchItems");
            itemSearchBar.SetAppThemeColor(SearchBar.PlaceholderColorProperty, ZenColor.SearchBarPlaceholder, ZenColor.SearchBarPlaceholderDark);
            // Both events go to the same handler. Unfocused reaches it with focus already lost, so
            // it takes the exact-match branch.
            itemSearchBar.TextChanged += ItemMasterComboBox_TextChanged;
            itemSearchBar.Unfocused += ItemMasterComboBox_TextChanged;
            itemSearchBar.HorizontalOptions = LayoutOptions.FillAndExpand;
            itemSearchBar.VerticalOptions = LayoutOptions.StartAndExpand;


            var barcodeScan = new Image
            {
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.End,
                Source = "BarcodeScan.png"
            };
            // The tap runs the Scan command, which writes its result into this bar.
            barcodeScan.GestureRecognizers.Add(new TapGestureRecognizer { Command = Scan });
            var stack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Fill,
                Children = { itemSearchBar },
                Padding = new Thickness(0),
            };
            //Checks any flag for business rules
            if (App.Settings.enablebarcodeapplication == 1)
            {
                //If it is enabled then add the barcode to the aps
                stack.Children.Add(barcodeScan);
                //Set the width of the search bar
                itemSearchBar.WidthRequest = itemSearchBar.Width - 100;
            }
            // Layout from top to bottom: search row, item list, then Cancel and Save aligned
            // right.
            var content = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Fill,
                Padding = new Thickness(20, 20, 20, 20),

                Children = {
                    stack,
                    CycleCountItemList,
                    new StackLayout {
                        Orientation = StackOrientation.Horizontal,
                        HorizontalOptions = LayoutOptions.End,
                        Children = { cancelButton, saveButton }
                    },
                }
            };
            content.SetAppThemeColor(BackgroundColorProperty, ZenColor.PageBackground, ZenColor.PageBackgroundDark);


            Content = content;

            // Scrolls back to the row last opened from the list. If scrolling throws, the
            // exception is ignored and itemToScrollTo keeps its value.
            try
            {
                CycleCountItemList.Table.ScrollTo(itemToScrollTo, ScrollToPosition.Start, false);
                itemToScrollTo = null;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Called with savePressed already set. It clears the flag when the user backs out or the
        /// request fails, and on success closes the page.
        /// </summary>
        async Task ProcessCycleCountLocation()
        {
            // Snapshot of every row's counts; earlier entries from the item dialog are replaced by
            // this list.
            ItemsToSave = new List<CycleCountItemCount>();

            foreach (var groupItem in CycleCountItemList.GroupedItems)
            {
                CycleCountItemCount ccic = new CycleCountItemCount();
                ccic.Serial = groupItem.Serial;
                ccic.IMasterId = groupItem.IMasterId;
                ccic.ExpirationDate = groupItem.ExpirationDate;
                ccic.LotNumber = groupItem.LotNumber;
                ccic.Expected = groupItem.Expected;
                ccic.Found = groupItem.Found;
                ccic.Damaged = groupItem.Damaged;
                ItemsToSave.Add(ccic);
            }

            bool continueSave = false;
            // A row counts as missing when its FoundString is "-", it has Expected above 0 and
            // Anomaly 0. For rows (expected 5, found "-") and (expected 0, found 2) this gives 1
            // missing, 0 matched and 1 unexpected, so the missing-items confirmation is shown.
            var missingItems = CycleCountItemList.GroupedItems.FindAll(groupItem => groupItem.FoundString == "-" && groupItem.Expected > 0 && groupItem.Anomaly == 0);
            var matchedItems = CycleCountItemList.GroupedItems.FindAll(groupItem => groupItem.FoundString != "-" && groupItem.Expected > 0);
            var unexpectedItems = CycleCountItemList.GroupedItems.FindAll(groupItem => groupItem.FoundString != "-" && groupItem.Expected == 0);

            // Created even when another alert is shown instead, because foundView is read from it
            // below. Its buttons use fixed, unlocalized text.
            Pelviria.Views.Elements.ZenAlert answer = new ZenAlert(mCompleteLocationConfirmTitle, mCompleteLocationConfirmMessage, "Finalize", "Back", true);
            Guid idForNotifyEmail = Guid.NewGuid();

            // Nothing counted at all is checked first and takes precedence over the missing-items
            // prompt.
            if ((matchedItems.Count + unexpectedItems.Count) == 0)
            {
                Pelviria.Views.Elements.ZenAlert noItemsSavedAlert = new ZenAlert(mConfirmAllItemsTitle, mConfirmAllItemsMessage, mOk, mCancel, true);
                await noItemsSavedAlert.DisplayZenAlert();

                continueSave = (noItemsSavedAlert.Result);
            }
            else if (missingItems.Count > 0)
            {
                ZenAlert noItemsSavedAlert = new ZenAlert(mConfirmAllItemsTitle, string.Format(App.GetString("MissingItemsConfirmation"), Lang.Lexicon.GetConcept("CYCLECOUNT").ToLower()), mOk, mCancel, true);
                await noItemsSavedAlert.DisplayZenAlert();
                continueSave = (noItemsSavedAlert.Result);
            }
            else
            {
                // Only this final confirmation can offer the email entry, and only for the last
                // location. In the two branches above no email entry is shown and notifyEmailAdded
                // stays false.
                if (CycleCountLocationCountDataAccess.LastLocationInCycleCount(CycleCountLocation.CycleCountId, CycleCountLocation.OfflineCycleCountId))
                {
                    answer.RemoveBody();
                    idForNotifyEmail = answer.AddView(emailNotificationEntry, 75, GridUnitType.Star);
                    notifyEmailAdded = true;
                }
                await answer.DisplayZenAlert();

                continueSave = answer.Result;
            }

            // Backing out clears both flags so the user can try again.
            if (!continueSave)
            {
                savePressed = false;
                notifyEmailAdded = false;
                return;
            }

            // Replays stored requests before posting; the call is not awaited.
            RestRecoveryManager.ProcessSavedRequests();

            bool error = false;

            // Its Text is read only when notifyEmailAdded is true.
            var foundView = (Entry)answer.GetElementById(idForNotifyEmail);

            try
            {
                // Posts every row for this location. An OfflineException here or in the email
                // update moves to the offline branch.
                await RestManager.ProcessCycleCountLocationAsync(CycleCountLocation.CycleCountId, CycleCountLocation.CycleCountLocationId, ItemsToSave);

                //Remove Locations loaded while Offline
                if (CycleCountLocationCountDataAccess.IsCycleCountLocationSavedOffline(CycleCountLocation.CycleCountLocationId, 0))
                {
                    // On the online path any copy saved while offline is deleted with offline ids
                    // of 0.
                    CycleCountLocationCountDataAccess.DeleteClaimedCycleCountLocationOfflineById(CycleCountLocation.CycleCountId, CycleCountLocation.CycleCountLocationId, 0, 0);
                }

                if (notifyEmailAdded && !String.IsNullOrEmpty(foundView.Text))
                {
                    await RestManager.UpdateNotifyEmailAsync(CycleCountLocation.CycleCountId, foundView.Text);
                }
            }
            catch (OfflineException)
            {
                //Save Cycle Count Location Offline
                CycleCountLocationCountDataAccess.SaveCycleCountLocationCountFromRest(CycleCountLocation, ItemsToSave);

                //Update Cycle Count Offline to reflect the Location being "Completed"
                OfflineCycleCount offlineCycleCount = CycleCountLocationCountDataAccess.GetOfflineCycleCount(CycleCountLocation.CycleCountId, CycleCountLocation.OfflineCycleCountId);
                // The offline cycle count is marked with one more completed location before it is
                // written back.
                offlineCycleCount.CompletedLocationCount += 1;

                OfflineManager.UpdateCycleCount(offlineCycleCount);

                if (notifyEmailAdded && !String.IsNullOrEmpty(foundView.Text))
                {
                    //send notification email to offlinecycle count
                    CycleCountLocationCountDataAccess.UpdateNotifyEmail(foundView.Text, offlineCycleCount.offlinecyclecountid);
                }

                //Remove Locations loaded while Offline
                if (CycleCountLocationCountDataAccess.IsCycleCountLocationSavedOffline(CycleCountLocation.CycleCountLocationId, CycleCountLocation.OfflineCycleCountLocationId))
                {
                    CycleCountLocationCountDataAccess.DeleteClaimedCycleCountLocationOfflineById(CycleCountLocation.CycleCountId, CycleCountLocation.CycleCountLocationId, CycleCountLocation.OfflineCycleCountId, CycleCountLocation.OfflineCycleCountLocationId);
                }
            }
            catch (Exception e)
            {
                // Other failures are reported and lead to the connection error alert, which clears
                // savePressed for a retry.
                error = true;
                App.ReportException(e);
            }


            if (!error)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    CloseDialog();
                    // The home page count label is given the task for the new cycle-count total
                    // before the page is popped.
                    var cycleCountTask = RestManager.GetCycleCountsCountAsync();
                    HomePage.cycleCountLabel.ReLoadLabel(cycleCountTask);

                    await Navigation.PopAsync();
                    // The list reload is requested after PopAsync completes.
                    MessagingCenter.Send<CycleCountDetailPage>(this, "CycleDataListReload");
                });
            }
            else
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    ZenAlert alert = new ZenAlert(mError, mConnectionError, mOk, "", true);

                    await alert.DisplayZenAlert();
                    savePressed = false;
                });
            }
            // Runs while the alert or navigation above may still be queued on the main thread.
            notifyEmailAdded = false;
        }

        /// <summary>
        /// Does nothing until the menu has been opened at least once and popupElement is set.
        /// Otherwise it dismisses both the Popup layout and the menu element on the main thread.
        /// </summary>
        void CloseDialog()
        {
            if (popupElement != null)
            {
                Device.BeginInvokeOnMainThread(() =>
                        {
                            Popup.DismissPopup();
                            popupElement.ClosePopupElement();
                        });
            }
        }
    }
}
