/*
 * Shows the final confirmation step of receiving goods without a purchase order, then saves the
 * receipt. It runs as a child of a carousel page and reads its inputs from static members of
 * ReceiveWithoutPOGeneralPage (receipt text, selected supplier, location id, received items and
 * serials) and of ReceiveWithoutPOItemsPage. Its own labels, item list and screen mode are static
 * as well, so they are shared across instances. Saving checks the items first, then stores the
 * receipt, then stores the items and serials that carry its new id, and finally pops the page.
 * Size changes broadcast the orientation through MessagingCenter.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Pelviria.Data;
using Pelviria.Elements;
using Pelviria.Lang;
using Pelviria.Views;
using Pelviria.Views.Elements;
using Pelviria.Views.Elements.DataLists.Cells;

namespace Pelviria
{
    public class ReceiveWithoutPOConfirmPage : ContentPage
    {
        private string mAcceptDelivery;
        private string mPrevious;
        private string mSupplier;
        private string mReceiptNo;
        private string mLocation;
        private string mOk;
        private string mSaveItem;
        private string mSaveItemMessage;
        /// <summary>
        /// These are static, so each new instance of this page replaces the labels that other code
        /// reads through these fields.
        /// </summary>
        public static DialogInputLabel SupplierLabel;
        public static DialogInputLabel ReceiptLabel;
        public static DialogInputLabel LocationLabel;
        public static DialogInputLabel Supplier;
        public static DialogInputLabel Receipt;
        public static DialogInputLabel Location;

        private List<ReceiveNoPOViewModel> ItemsModelList;
        public static DataList<ReceiveNoPOViewModel> ItemsList;
        /// <summary>
        /// Starts as portrait; OnSizeAllocated rewrites it on each layout pass and broadcasts the
        /// new value.
        /// </summary>
        public static string ScreenMode = "ReceivePortrait";

        StackLayout allContent;

        public ReceiveWithoutPOConfirmPage()
        {
            IPhoneManager.SetSafeZoneArea(this);
            SettingsToolBarMenu settingsToolBar = new SettingsToolBarMenu();
            settingsToolBar.AddSettingsToolBar(this);
            // Must run before Title and the labels below are set, because they read the strings it
            // fills.
            InitLexicon();
            Title = mAcceptDelivery;
            this.SetAppThemeColor(BackgroundColorProperty, ZenColor.PageBackground, ZenColor.PageBackgroundDark);
            // Steps the parent carousel back by one child. This needs the parent to be a
            // CarouselPage and a child to exist before this one, since index 0 would become -1.
            var backCommand = new Command<System.Type>((Type pageType) =>
            {
                var parentPage = (CarouselPage)this.Parent;
                int currentPage = parentPage.Children.IndexOf(parentPage.CurrentPage);
                currentPage -= 1;

                parentPage.CurrentPage = parentPage.Children[currentPage];
            });
            EnhancedButton previousButton = new EnhancedButton
            {
                Text = mPrevious,
                BackgroundColor = ZenColor.PickerLabelBackground,
                TextColor = ZenColor.ButtonText,
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.Start,
                WidthRequest = 125
            };
            previousButton.Command = backCommand;

            ReceiptLabel = new DialogInputLabel(mReceiptNo + ":")
            {
                MinimumWidthRequest = 200
            };
            // The receipt number and supplier are read from the general page once, when this page
            // is constructed. A supplier must already be selected there, because the SelectedItem
            // cast is used directly.
            Receipt = new DialogInputLabel(ReceiveWithoutPOGeneralPage.Receipt.Text);
            ReceiptLabel.SetAppThemeColor(BackgroundColorProperty, this.BackgroundColor, ZenColor.PageBackgroundDark);

            SupplierLabel = new DialogInputLabel(mSupplier + ":");
            Supplier = new DialogInputLabel(((SupplierListData)ReceiveWithoutPOGeneralPage.Supplier.SelectedItem).SupplierName);
            SupplierLabel.SetAppThemeColor(BackgroundColorProperty, this.BackgroundColor, ZenColor.PageBackgroundDark);
            Supplier.SetAppThemeColor(BackgroundColorProperty, this.BackgroundColor, ZenColor.PageBackgroundDark);

            LocationLabel = new DialogInputLabel(mLocation);
            LocationLabel.SetAppThemeColor(BackgroundColorProperty, this.BackgroundColor, ZenColor.PageBackgroundDark);
            LocationLabel.MinimumWidthRequest = 200;
            Location.SetAppThemeColor(BackgroundColorProperty, this.BackgroundColor, ZenColor.PageBackgroundDark);

            EnhancedButton acceptButton = new EnhancedButton
            {
                Text = mAcceptDelivery,
                BackgroundColor = ZenColor.PickerLabelBackground,
                TextColor = ZenColor.ButtonText,
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.End,
                WidthRequest = 175
            };
            acceptButton.Clicked += SaveReceivedItems;

            // The model list starts empty; the DataList is bound to it and exposed statically as
            // ItemsList, whose ItemsSource the save step walks.
            ItemsModelList = new List<ReceiveNoPOViewModel>();

            ItemsList = new DataList<ReceiveNoPOViewModel>(ItemsModelList, DataListType.ReceiveNoPODataList);

            StackLayout labelContents = new StackLayout
            {
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(5, 5, 5, 5),
                Children =
                    {
                        ReceiptLabel,
                        Receipt
                    }
            };
            labelContents.SetAppThemeColor(BackgroundColorProperty, ZenColor.PageBackground, ZenColor.PageBackgroundDark);

            StackLayout SupplierLabelContents = new StackLayout
            {
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(5, 5, 5, 5),
                Children =
                    {
                        SupplierLabel,
                        Supplier
                    }
            };
            SupplierLabelContents.SetAppThemeColor(BackgroundColorProperty, ZenColor.PageBackground, ZenColor.PageBackgroundDark);

            StackLayout labelContents1 = new StackLayout
            {
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(5, 5, 5, 5),
                Children =
                    {
                        LocationLabel,
                        Location
                    }
            };
            labelContents1.SetAppThemeColor(BackgroundColorProperty, ZenColor.PageBackground, ZenColor.PageBackgroundDark);

            allContent = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = Device.RuntimePlatform == "iOS" ? new Thickness(10, 40, 10, 10) : new Thickness(10, 10, 10, 10),
                Children =
                {                
                    labelContents,
                    SupplierLabelContents,
                    labelContents1,
                    ItemsList,
					new StackLayout
					{
                        VerticalOptions = LayoutOptions.End,
						HorizontalOptions = LayoutOptions.FillAndExpand,
						Orientation = StackOrientation.Horizontal,
                        Children =
                        {
                            previousButton,
                            acceptButton,
                        }
					}
                }
            };
            allContent.SetAppThemeColor(BackgroundColorProperty, Color.White, ZenColor.PageBackgroundDark);

            Content = allContent;
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();
        }

        private async void SaveReceivedItems(object sender, EventArgs e)
        {
            // While the items page reports an open popup, saving is refused with an alert and
            // nothing is stored.
            if (ReceiveWithoutPOItemsPage.popupDisplayed)
            {
                await new ZenAlert(mSaveItem, mSaveItemMessage, mOk, "", true).DisplayZenAlert();
            }
            else
            {
                SupplierListData supplier = (SupplierListData)ReceiveWithoutPOGeneralPage.Supplier.SelectedItem;
                // The delivery is stamped in UTC; the location comes from the general page and the
                // warehouse from the logged-in user.
                Receipt newReceipt = new Receipt
                {
                    datedelivered = DateTime.UtcNow,
                    invlocationid = ReceiveWithoutPOGeneralPage.ReceiveLocationId,
                    supplierid = supplier.SupplierID,
                    warehouseid = App.LoggedInUser.whid,
                    ponumber = ReceiveWithoutPOGeneralPage.Receipt.Text
                };

                // A missing receipt number is stored as an empty string rather than null.
                if (newReceipt.ponumber == null)
                {
                    newReceipt.ponumber = "";
                }

                List<ReceivedNoPoItem> itemsToAdd = new List<ReceivedNoPoItem>();
                List<ReceivedNoPoSerial> serialsToAdd = new List<ReceivedNoPoSerial>();

                // Checks and normalizes each received item before anything is saved. The defaults
                // written below go onto the shared item objects, so they remain even if a later
                // item ends the save.
                foreach (ReceivedNoPoItem receivedItem in ReceiveWithoutPOGeneralPage.receivedItems)
                {
                    // Lot-tracked items (tracklot 1) need a lot number. The first one without it
                    // shows an alert, moves the carousel to its second-to-last child and ends the
                    // save. Example: with four children, Count - 2 selects index 2.
                    if (string.IsNullOrEmpty(receivedItem.lotnumber) && ItemMasterDataAccess.GetItemMasterById(receivedItem.imasterid).tracklot == 1)
                    {
                        await new ZenAlert("Item Incomplete", "Item SKU " + ItemMasterDataAccess.GetItemMasterById(receivedItem.imasterid).imastersku + " is missing required detail(s).", mOk, "", true).DisplayZenAlert();
                        ReceiveWithoutPOPage parentPage = (ReceiveWithoutPOPage)this.Parent;
                        parentPage.CurrentPage = parentPage.Children[parentPage.Children.Count - 2];
                        return;
                    }
                    else if (ItemMasterDataAccess.GetItemMasterById(receivedItem.imasterid).tracklot == 0 && receivedItem.lotnumber == null)
                    {
                        receivedItem.lotnumber = "";
                    }
                    // A missing expiry date becomes this fixed minimum date text.
                    if (receivedItem.expirydate == null)
                    {
                        receivedItem.expirydate = "0001-01-01 00:00:00";
                    }
                        
                    itemsToAdd.Add(receivedItem);
                }

                // Serialized items (serialized 1, looked up by SKU using the first match) need at
                // least as many serials as their quantity. Example: polqty 3 with two serials ends
                // the save the same way a missing lot number does.
                foreach (ReceiveNoPOViewModel itemView in ItemsList.Table.ItemsSource)
                {
                    if (ItemMasterDataAccess.GetItemMasterBySKU(itemView.polvitemno)[0].serialized == 1)
                    {
                        if(itemView.poserials.Count < itemView.polqty)
                        {
                            await new ZenAlert("Item Incomplete", "Item SKU " + itemView.polvitemno + " is missing required detail(s).", mOk, "", true).DisplayZenAlert();
                            ReceiveWithoutPOPage parentPage = (ReceiveWithoutPOPage)this.Parent;
                            parentPage.CurrentPage = parentPage.Children[parentPage.Children.Count - 2];
                            return;
                        }
                    }
                }

                // The save assigns receiptid on this object. Items and serials read it afterwards
                // to link to the receipt, so this call comes after the checks above and before the
                // loops below.
                PurchaseOrderDataAccess.SaveReceivedReceiptNoPo(newReceipt);
                // Read after the save, because that call sets receiptid on the receipt object.
                int newReceiptId = newReceipt.receiptid;

                // Every serial collected on the general page gets the new receipt id before any
                // item is saved.
                foreach (ReceivedNoPoSerial serial in ReceiveWithoutPOGeneralPage.receivedSerials)
                {
                    serial.receiptid = newReceiptId;
                    serialsToAdd.Add(serial);
                }

                // Items are saved before serials, and null entries are skipped.
                foreach (ReceivedNoPoItem item in itemsToAdd)
                {
                    if (item != null)
                    {
                        item.receiptid = newReceiptId;
                        PurchaseOrderDataAccess.SaveReceivedNoPoItem(item);
                    }
                }

                foreach (ReceivedNoPoSerial serial in serialsToAdd)
                {
                    if (serial != null)
                        SerialDataAccess.SaveReceivedNoPoSerial(serial);
                }

                // Runs only after every item and serial save call has returned.
                NavBack(sender, e);
            }
        }

        /// <summary>
        /// Pops the top page of the navigation stack.
        /// </summary>
        private async void NavBack(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        /// <summary>
        /// Mixes app strings with lexicon concept and field lookups; the receipt label uses the
        /// DFRECEIPTNO field text under DELIVERY.
        /// </summary>
        private void InitLexicon()
        {
            mAcceptDelivery = App.GetString("AcceptDelivery");
            mPrevious = App.GetString("Previous");
            mSupplier = Lexicon.GetConcept("SUPPLIER");
            mReceiptNo = Lexicon.GetField("DELIVERY", "DFRECEIPTNO");
            mLocation = App.GetString("Location");
            mOk = App.GetString("Ok");
            mSaveItem = App.GetString("SaveItem");
            mSaveItemMessage = App.GetString("SaveItemMessage");
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height); //must be called

            // A width equal to the height counts as portrait.
            if (width > height)
            {
                ReceiveWithoutPOConfirmPage.ScreenMode = "ReceiveLandscape";
            }
            else
            {
                ReceiveWithoutPOConfirmPage.ScreenMode = "ReceivePortrait";
            }

            // The message name is the mode string itself, so subscribers listen for
            // "ReceiveLandscape" or "ReceivePortrait" with this page as the sender.
            MessagingCenter.Send(this, ReceiveWithoutPOConfirmPage.ScreenMode);
        }
    }
}
