/*
 * Builds and submits a request for stock that the logged-in user's warehouse asks from another
 * warehouse. The constructor loads non-kit item masters and par-level data for the user's
 * warehouse, then builds a search combo box with a barcode scanner and a list of request rows.
 * Rows come from items below par (a new request with auto replenish), from an existing receive, or
 * from a stored offline request. Search text, scans and dropdown picks add rows to the shared
 * toRequestItems list, and tapping a row opens a popup that sets its request count. Submit takes
 * one of three branches: a new request is posted or saved offline with a "--" id, a receive edit
 * is posted or applied locally, and an offline request edit replaces the stored request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Pelviria.Data;
using Pelviria.Elements;
using Pelviria.Lang;
using Pelviria.Rest;
using Pelviria.Views.Elements;
using Pelviria.Views.Elements.DataLists.Cells;
using ZXing.Mobile;
using ItemMaster = Pelviria.Data.ItemMaster;

namespace Pelviria.Views
{
    /// <summary>
    /// Every loader and search handler appends to the same toRequestItems list that the collection
    /// view shows and that submit later turns into request items.
    /// </summary>
    public class TransferOrderRequestDetailPage : ContentPage, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Wraps toRequestItems and raises a change notification when set; the constructor and
        /// handlers write the field directly, and OnAppearing rebinds the view through this
        /// property.
        /// </summary>
        public List<OfflineTransferOrderRequestItems> TransferRequestItems
        {
            get { return toRequestItems; }
            set
            {
                toRequestItems = value;
                OnPropertyChanged(nameof(TransferRequestItems));
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Id of the warehouse being asked for stock: a new request uses it as the origin, with the
        /// logged-in user's warehouse as the destination.
        /// </summary>
        private int warehouseId;
        private bool autoReplenish;

        /// <summary>
        /// Set by the first tap on Cancel or Submit so that later taps return early; only the
        /// submit error paths that stay on the page reset it.
        /// </summary>
        bool pageButtonTapped;

        /// <summary>
        /// Per-item rows for the logged-in user's warehouse, searched for par levels; an item with
        /// no row gets a par level of 0.
        /// </summary>
        List<ItemMasterWh> itemMasterWhs;
        /// <summary>
        /// Inventory rows below par for the user's warehouse; they feed GetItemsUnderPar and supply
        /// par levels when loading a receive.
        /// </summary>
        List<InvItem> itemsToReplenish;
        /// <summary>
        /// Dropdown entries for every non-kit item master; the text handler restores this full list
        /// whenever the search text is blank.
        /// </summary>
        private List<ComboBoxListData> comboBoxListData;
        private ComboBox<ComboBoxListData> comboBox;
        private Image barcode;
        private Grid searchGrid;
        private CollectionView ReplenishItemsView;
        /// <summary>
        /// Non-kit item masters, loaded once; free-text search and exact-match lookup both scan
        /// this list.
        /// </summary>
        private List<ItemMaster> itemMasters;
        private List<OfflineTransferOrderRequestItems> toRequestItems;
        /// <summary>
        /// At most one of toRequest and toReceive is expected; if both are set, GetItems and submit
        /// both check toReceive first.
        /// </summary>
        private TransferOrderRequest toRequest;
        private TransferOrderReceive toReceive;

        /// <summary>
        /// Copied into whichever request or receive record the submit path writes.
        /// </summary>
        private DateTime requiredBy;

        EnhancedButton pageCancelButton;
        EnhancedButton pageSaveButton;

        /// <summary>
        /// Localized strings filled by InitLexicon, which must run before any of them is read.
        /// </summary>
        string mSubmit, mWarehouseTransferOrder, mOk, mCancel, mFailedToScan, mPermissionDenied, mDenied, mTransferOrderRequestErrorHeader, mTransferOrderRequestErrorBody, mSave, mAdjustExpectedValueForSku, mRequest;

        /// <summary>
        /// A new Command is built on each get. It checks the camera permission, asks for it only
        /// when it is not already granted, and shows an alert if it is still refused.
        /// </summary>
        public Command Scan
        {
            get
            {
                return new Command(async () =>
                {
                    var status = await Permissions.CheckStatusAsync<Permissions.Camera>();
                    if (status != PermissionStatus.Granted)
                    {
                        status = await Permissions.RequestAsync<Permissions.Camera>();
                    }

                    if (status == PermissionStatus.Granted)
                    {
                        // Scanner with autofocus; a null result is reported as a failed scan and
                        // leaves the search text unchanged.
                        var scanner = new MobileBarcodeScanner();
                        scanner.AutoFocus();
                        var result = await scanner.Scan();

                        if (result != null)
                        {
                            // The scanned text goes into the same search bar the user types into,
                            // so a code like "IM+42" is handled by the text-changed logic.
                            comboBox.SearchBar.Text = result.Text;
                        }
                        else
                        {
                            await new ZenAlert("", mFailedToScan, mOk).DisplayZenAlert();
                        }
                    }
                    else
                    {
                        await new ZenAlert(mPermissionDenied, mDenied, mOk).DisplayZenAlert();
                    }
                });
            }
        }

        /// <summary>
        /// whid is the warehouse to request from. Passing toReceive or toRequest opens the page in
        /// edit mode, and passing neither starts a new request.
        /// </summary>
        public TransferOrderRequestDetailPage(int whid, bool autoReplenish, DateTime requiredByDate, TransferOrderReceive toReceive = null, TransferOrderRequest toRequest = null)
        {
            // Runs first because Title, button texts and the row template read the localized
            // fields.
            InitLexicon();

            Title = mWarehouseTransferOrder;
            this.SetAppThemeColor(BackgroundColorProperty, ZenColor.PageBackground, ZenColor.PageBackgroundDark);
            warehouseId = whid;
            this.autoReplenish = autoReplenish;
            this.toRequest = toRequest;
            this.toReceive = toReceive;

            toRequestItems = new List<OfflineTransferOrderRequestItems>();
            requiredBy = requiredByDate;
            // Par data is read for the logged-in user's warehouse, the destination, not for whid.
            itemMasterWhs = ItemMasterWarehouseDataAccess.GetItemMasterWhByWarehouseId(App.LoggedInUser.whid);
            itemsToReplenish = InventoryDataAccess.GetInventoryBelowParLevelForWarhouse(itemMasterWhs);

            // One row: the combo box fills the first column and the scan icon takes a fixed
            // 75-unit column.
            searchGrid = new Grid()
            {
                RowDefinitions = new RowDefinitionCollection()
                {
                    new RowDefinition{ Height = new GridLength(50,GridUnitType.Auto)}
                },
                ColumnDefinitions = new ColumnDefinitionCollection()
                {
                    new ColumnDefinition {} ,
                    new ColumnDefinition {Width = new GridLength(75,GridUnitType.Absolute)}
                },

                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0, 0, 0, 0)
            };

            barcode = new Image
            {
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Source = "BarcodeScan.png"
            };


            // A tap on the barcode icon runs the Scan command.
            TapGestureRecognizer onclickScan = new TapGestureRecognizer
            {
                Command = Scan
            };
            barcode.GestureRecognizers.Add(onclickScan);

            comboBoxListData = new List<ComboBoxListData>();

            itemMasters = ItemMasterDataAccess.GetItemMasters();

            // Kits are excluded from search and the dropdown; GetItemsUnderPar filters kits out
            // separately.
            itemMasters.RemoveAll(im => im.imasterkit == 1);

            foreach (var item in itemMasters)
            {
                comboBoxListData.Add(new ComboBoxListData
                {
                    RowText = item.imastersku,
                    Id = item.imasterid
                });
            }

            // The same text handler is passed for both of the first two callbacks.
            comboBox = new ComboBox<ComboBoxListData>(comboBoxListData, ItemMasterComboBox_TextChanged, ItemMasterComboBox_TextChanged,
                    ItemMasterComboBox_GainedFocus, ItemMasterComboBox_ItemSelected, false, false);

            searchGrid.Children.Add(comboBox, 0, 0);
            searchGrid.Children.Add(barcode, 1, 0);

            // Single selection: selecting a row opens the count popup in
            // ReplenishItemsView_SelectionChanged.
            ReplenishItemsView = new CollectionView
            {
                SelectionMode = SelectionMode.Single
            };
            ReplenishItemsView.SelectionChanged += ReplenishItemsView_SelectionChanged;

            // Each row is a 3x3 grid: the image spans rows 0–1 of column 0, column 1 holds sku,
            // description and stock, and column 2 holds the "Request" caption, the count and the
            // stock at the other warehouse.
            ReplenishItemsView.ItemTemplate = new DataTemplate(() =>
            {
                // item is used only inside nameof for the bindings below, so its value is never
                // read.
                var item = (OfflineTransferOrderRequestItems)BindingContext;
                var grid = new Grid
                {
                    ColumnDefinitions = new ColumnDefinitionCollection()
                    {
                        new ColumnDefinition(){Width = new GridLength(100, GridUnitType.Absolute)},
                        new ColumnDefinition(){Width = new GridLength(1, GridUnitType.Star)},
                        new ColumnDefinition(){Width = new GridLength(1, GridUnitType.Star)},
                    },
                    RowDefinitions = new RowDefinitionCollection
                    {
                        new RowDefinition(),
                        new RowDefinition(),
                        new RowDefinition()
                    },
                    Padding = 5,
                };

                grid.SetAppThemeColor(BackgroundColorProperty, ZenColor.PageBackground, ZenColor.PageBackgroundDark);

                var itemImage = new Image
                {
                    MinimumHeightRequest = 65,
                    MinimumWidthRequest = 65,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                };
                // Bindings resolve against each row's OfflineTransferOrderRequestItems object,
                // which the collection view sets as the cell's context.
                itemImage.SetBinding(Image.SourceProperty, nameof(item.itemImageSource));

                var imageStack = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    Children = { itemImage }
                };

                var sku = new Label();
                sku.SetAppThemeColor(BackgroundColorProperty, ZenColor.PageBackground, ZenColor.PageBackgroundDark);
                sku.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);
                sku.SetBinding(Label.TextProperty, nameof(item.sku));

                var description = new Label { MaxLines = 2, LineBreakMode = LineBreakMode.TailTruncation };
                description.SetAppThemeColor(BackgroundColorProperty, ZenColor.PageBackground, ZenColor.PageBackgroundDark);
                description.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);
                description.SetBinding(Label.TextProperty, nameof(item.description));


                var infoGrid = new Grid
                {
                    ColumnDefinitions =
                    {
                        new ColumnDefinition(),
                        new ColumnDefinition(),
                        new ColumnDefinition(),
                        new ColumnDefinition()
                    }
                };
                var inStockLabel = new Label();
                inStockLabel.SetAppThemeColor(BackgroundColorProperty, ZenColor.PageBackground, ZenColor.PageBackgroundDark);
                inStockLabel.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);
                inStockLabel.HorizontalOptions = LayoutOptions.StartAndExpand;
                // Bound by string name, so renaming the property on the row type breaks this
                // binding without a compile error.
                inStockLabel.SetBinding(Label.TextProperty, "inStockString");

                var atWarehouseLabel = new Label();
                atWarehouseLabel.SetAppThemeColor(BackgroundColorProperty, ZenColor.PageBackground, ZenColor.PageBackgroundDark);
                atWarehouseLabel.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);
                atWarehouseLabel.HorizontalOptions = LayoutOptions.CenterAndExpand;
                atWarehouseLabel.SetBinding(Label.TextProperty, "atWarehouseString");

                var requestLabel = new Label();
                requestLabel.SetAppThemeColor(BackgroundColorProperty, ZenColor.PageBackground, ZenColor.PageBackgroundDark);
                requestLabel.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);
                requestLabel.HorizontalOptions = LayoutOptions.CenterAndExpand;
                // Fixed caption, the same for every row; the count beside it is bound.
                requestLabel.Text = mRequest;

                var requestCount = new Label();
                requestCount.SetAppThemeColor(BackgroundColorProperty, ZenColor.PageBackground, ZenColor.PageBackgroundDark);
                requestCount.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);
                requestCount.HorizontalOptions = LayoutOptions.CenterAndExpand;
                requestCount.SetBinding(Label.TextProperty, "requestCount");

                // Arguments are left, right, top and bottom, so the image covers column 0, rows 0
                // and 1.
                grid.Children.Add(imageStack, 0, 1, 0, 2);
                grid.Children.Add(sku, 1, 0);
                grid.Children.Add(requestLabel, 2, 0);
                grid.Children.Add(description, 1, 1);
                grid.Children.Add(requestCount, 2, 1);
                grid.Children.Add(inStockLabel, 1, 2);
                grid.Children.Add(atWarehouseLabel, 2, 2);
                grid.Margin = new Thickness(0, 0, 0, 5);

                var stack = new StackLayout();
                stack.Children.Add(grid);
                stack.SetAppThemeColor(BackgroundColorProperty, ZenColor.GridCellBackground, ZenColor.GridCellBackgroundDark);
                return stack;
            });

            // Binds by property name; the loaders below also assign ItemsSource directly.
            ReplenishItemsView.SetBinding(ItemsView.ItemsSourceProperty, nameof(TransferRequestItems));

            // Replenish inventory if the environment setting allows it.
            if (autoReplenish && toReceive == null && toRequest == null)
            {
                // Prefills rows only for a brand new request; edits load the stored items instead.
                GetItemsUnderPar();
            }

            if (toReceive != null || toRequest != null)
            {
                // Edit mode loads the existing items from the receive or the offline request.
                GetItems();
            }

            pageSaveButton = new EnhancedButton
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Text = mSubmit,
                BackgroundColor = ZenColor.SaveButtonBackground,
                TextColor = Color.White
            };

            pageSaveButton.Clicked += PageSaveButton_Clicked;

            pageCancelButton = new EnhancedButton
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Text = mCancel,
                BackgroundColor = ZenColor.CancelButtonBackground,
            };
            // Cancel shares pageButtonTapped with Submit, so once either starts, the other is
            // ignored.
            pageCancelButton.Clicked += async (object sender, EventArgs e) =>
            {
                if (pageButtonTapped)
                {
                    return;
                }
                pageButtonTapped = true;

                await Navigation.PopAsync();
            };

            var buttonStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    pageCancelButton,
                    pageSaveButton
                }
            };

            // Vertical layout: search grid, request list, then the Cancel/Submit row.
            var stackLayout = new StackLayout
            {
                Children =
                {
                    searchGrid,
                    ReplenishItemsView,
                    buttonStack
                },
                Margin = 10
            };

            Content = stackLayout;
        }

        /// <summary>
        /// The error header and title insert the configured concept name into the format string;
        /// the error body inserts it in lower case.
        /// </summary>
        public void InitLexicon()
        {
            mFailedToScan = App.GetString("FailedToScan");
            mOk = App.GetString("Ok");
            mPermissionDenied = App.GetString("PermissionDeniedHeader");
            mDenied = App.GetString("CameraPermissionBody");
            mSubmit = App.GetString("Submit");
            mCancel = App.GetString("Cancel");
            mSave = App.GetString("Save");
            mTransferOrderRequestErrorHeader = string.Format(App.GetString("TransferOrderRequestErrorHeader"), Lexicon.GetConcept("TRANSFERORDER"));
            mTransferOrderRequestErrorBody = string.Format(App.GetString("TransferOrderRequestErrorBody"), Lexicon.GetConcept("TRANSFERORDER").ToLower());
            mWarehouseTransferOrder = string.Format(App.GetString("RequestWarehouseTransfer"), Lexicon.GetConcept("WAREHOUSETRANSFER"));
            mAdjustExpectedValueForSku = App.GetString("AdjustExpectedValueForSku");
            mRequest = App.GetString("Request");
        }

        /// <summary>
        /// Submit flow: a new request builds items from rows with a nonzero count and posts them,
        /// and an edit updates the receive or replaces the offline request. On success and on the
        /// offline paths it pops the page.
        /// </summary>
        async void PageSaveButton_Clicked(object sender, EventArgs e)
        {
            if (pageButtonTapped)
            {
                return;
            }
            pageButtonTapped = true;
            pageButtonTapped = true;

            // Edit mode means the page was opened with a receive or a stored offline request.
            bool editPage = false;
            if (toRequest != null || toReceive != null)
            {
                editPage = true;
            }

            var request = new List<TransferOrderRequestItem>();

            if (!editPage)
            {
                // Zero-count rows are removed from the shared list itself. For example, rows with
                // counts 2, 0 and 5 leave two items to send.
                toRequestItems.RemoveAll(i => i.requestCount == 0);

                //get origin and destination warehouse
                var wh = WarehouseDataAccess.GetWarehouse(warehouseId); //requested warehouse
                var mywh = WarehouseDataAccess.GetWarehouse(App.LoggedInUser.whid);
                foreach (var item in toRequestItems)
                {
                    // New-request items carry stock, par and origin stock snapshots along with the
                    // quantity.
                    request.Add(new TransferOrderRequestItem
                    {
                        itemId = item.imasterid,
                        sku = item.sku,
                        quantity = item.requestCount,
                        instock = item.stock,
                        parlevel = item.parLevel,
                        originwarehousestock = item.stockAtRequestedWarehouse
                    });
                }

                var woReq = new TransferOrderRequest
                {
                    originWarehouseId = wh.whid,
                    originWarehouseName = wh.whname,
                    destinationWarehouseId = mywh.whid,
                    destinationWarehouseName = mywh.whname,
                    requiredBy = requiredBy,
                    items = request
                };

                // If every row was zero, nothing is posted or saved, and the page still closes.
                if (request.Count > 0)
                {
                    try
                    {
                        // After a successful post, the offline receive store is refreshed from the
                        // server.
                        await RestManager.CreateTransferOrderRequest(woReq);
                        await OfflineManager.SaveTransferOrderReceivesOffline();
                    }
                    catch (OfflineException)
                    {
                        if (request.Count > 0)
                        {
                            // With no connection the request is stored locally with "--" as its
                            // transfer order id, and the page then closes as on success.
                            woReq.TransferOrderId = "--";
                            TransferOrderRequestDataAccess.SaveTransferOrderRequest(woReq);
                        }
                    }
                    catch (ApiException ex)
                    {
                        // After an API error alert the method goes on to close the page, and the
                        // button guard stays set.
                        await new ZenAlert(ex.Code, ex.Message, mOk).DisplayZenAlert();
                    }
                    catch (Exception)
                    {
                        // Any other error keeps the page open and re-enables the buttons so the
                        // user can retry.
                        await new ZenAlert(mTransferOrderRequestErrorHeader, mTransferOrderRequestErrorBody, mOk).DisplayZenAlert();
                        pageButtonTapped = false;
                        return;
                    }
                }
            }
            else
            {
                // Editing a receive sends only the item id, sku and quantity for each row.
                if (toReceive != null)
                {
                    foreach (var item in toRequestItems)
                    {

                        var toRequestItem = new TransferOrderRequestItem
                        {
                            itemId = item.imasterid,
                            sku = item.sku,
                            quantity = item.requestCount
                        };

                        // A zero server item id is left unset on the request item.
                        if (item.transferOrderItemId != 0)
                        {
                            toRequestItem.id = item.transferOrderItemId;
                        }

                        request.Add(toRequestItem);
                    }

                    // Reloads the stored offline receive by its offline id (transfer order id 0)
                    // and overwrites its required-by date with the page's date.
                    var offlineReceive = TransferOrderReceiveDataAccess.GetOfflineTransferOrderReceive(transferOrderId: 0, companyId: App.Settings.lastcompanyid, offlineTransferOrderid: toReceive.OfflineTransferOrderReceiveId);
                    offlineReceive.RequiredBy = requiredBy;

                    try
                    {
                        // On success, the offline receive store is refreshed from the server, as
                        // in the create path.
                        await RestManager.EditTransferOrderRequest(offlineReceive, request);
                        await OfflineManager.SaveTransferOrderReceivesOffline();

                    }
                    catch (ApiException ex)
                    {
                        // Unlike the create path, an API error here keeps the page open and
                        // re-enables the buttons.
                        await new ZenAlert(ex.Code, ex.Message, mOk).DisplayZenAlert();
                        pageButtonTapped = false;
                        return;
                    }
                    catch (OfflineException)
                    {
                        //updates the requested to receive locallay
                        var currentItemReceives = TransferOrderReceiveDataAccess.GetExtendedTransferOrderItemReceives(App.Settings.lastcompanyid, offlineReceive.OfflineTransferOrderReceiveId);

                        //edit at offline transfer order receive at offlinereceiveid, and companyid
                        TransferOrderReceiveDataAccess.UpdateTransferOrderReceive(offlineReceive);

                        foreach (var item in toRequestItems)
                        {
                            // Rows are matched to stored receive items by offline item id; a row
                            // from an online request has no match and is inserted as a new item.
                            var receiveItem = currentItemReceives.Find(i => i.OfflineTransferOrderItemId == item.offlineTransferOrderRequestItemId);
                            if (receiveItem != null)
                            {
                                var offlineReceiveItem = TransferOrderReceiveDataAccess.GetTransferOrderItemReceive(transferOrderItemId: 0, companyId: App.Settings.lastcompanyid, offlineTransferOrderReceiveId: toReceive.OfflineTransferOrderReceiveId, offlineTransferOrderItemId: receiveItem.OfflineTransferOrderItemId);
                                // Request counts are doubles on the row and are narrowed to float
                                // in the stored receive item.
                                offlineReceiveItem.Quantity = (float)item.requestCount;
                                TransferOrderReceiveDataAccess.UpdateTransferOrderItemReceive(offlineReceiveItem);
                            }
                            else /*i.e., editing an online request for which there is no offline reference*/
                            { 
                                TransferOrderReceiveDataAccess.SaveTransferOrderItemReceive(new Rest.TransferOrderItemReceiveExtra
                                {
                                    Quantity = (float)item.requestCount,
                                    ItemId = item.imasterid,
                                    Sku = item.sku
                                }, offlineReceive.OfflineTransferOrderReceiveId);
                            }
                        }

                        //keep track of what was edited
                        TransferOrderRequestDataAccess.SaveEditedTransferOrderRequest(new EditedOfflineTransferOrderRequest
                        {
                            companyId = App.Settings.lastcompanyid,
                            offlineTransferOrderId = toReceive.OfflineTransferOrderReceiveId,
                            isCancelEdit = false
                        });
                    }
                    catch (Exception)
                    {
                        // Other errors keep the page open and re-enable the buttons.
                        await new ZenAlert(mTransferOrderRequestErrorHeader, mTransferOrderRequestErrorBody, mOk).DisplayZenAlert();
                        pageButtonTapped = false;
                        return;
                    }
                }
                else
                {
                    // Editing a stored offline request never calls the server; the request is
                    // rebuilt from the current rows.
                    foreach (var item in toRequestItems)
                    {
                        request.Add(new TransferOrderRequestItem
                        {
                            itemId = item.imasterid,
                            sku = item.sku,
                            quantity = item.requestCount,
                            instock = item.stock,
                            originwarehousestock = item.stockAtRequestedWarehouse,
                            parlevel = item.parLevel
                        });
                    }

                    /*
                     * This next block of code creates a new (temporary) offline transfer order request
                     * to replace the one that is currently being edited, which it deletes.
                     */
                    var woReq = new TransferOrderRequest
                    {
                        requiredBy = requiredBy,
                        TransferOrderId = "--",
                        originWarehouseId = toRequest.OriginWarehouse.WarehouseId,
                        originWarehouseName = toRequest.OriginWarehouse.WarehouseName,
                        destinationWarehouseId = toRequest.DestinationWarehouse.WarehouseId,
                        destinationWarehouseName = toRequest.DestinationWarehouse.WarehouseName,
                        items = request
                    };

                    // The old offline request is deleted before the rebuilt one is saved, so
                    // exactly one copy stays, again with a "--" id.
                    TransferOrderRequestDataAccess.DeleteTransferOrderRequestById(toRequest.OfflineRequestId);
                    TransferOrderRequestDataAccess.SaveTransferOrderRequest(woReq);

                }
            }
            // Reached on success, on the offline paths, and after an API error while creating a
            // request.
            await Navigation.PopAsync();
        }

        /// <summary>
        /// Opens a modal popup that edits the selected row's request count in place.
        /// </summary>
        async void ReplenishItemsView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            //Prompt for amount
            if (e.CurrentSelection.Count == 0)
                return;

            var item = (OfflineTransferOrderRequestItems)e.CurrentSelection[0];

            // Per-popup guard so that Cancel and Save together close the modal only once.
            bool buttonPressed = false;

            Label description = new Label
            {
                Text = string.Format(mAdjustExpectedValueForSku, item.sku),
                FontSize = 20,
                HorizontalOptions = LayoutOptions.Center
            };
            description.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);

            ItemPicker itemPicker = new ItemPicker(false);

            // The entry is capped at one million and prefilled with the row's current count.
            itemPicker.PickerEntry.Max = 1000000;
            itemPicker.PickerEntry.Text = item.requestCount.ToString();

            EnhancedButton requestCancelButton = new EnhancedButton
            {
                BackgroundColor = ZenColor.CancelButtonBackground,
                Text = mCancel,
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            requestCancelButton.Clicked += async (s, requestCancelEvent) =>
            {
                //close modal, cancel action
                if (buttonPressed)
                    return;
                else
                    buttonPressed = true;

                await Navigation.PopModalAsync();
            };

            EnhancedButton requestSaveButton = new EnhancedButton
            {
                BackgroundColor = ZenColor.SaveButtonBackground,
                Text = mSave,
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            requestSaveButton.Clicked += async (s, requestSaveEvent) =>
            {
                //save amount, close modal
                if (buttonPressed)
                    return;
                else
                    buttonPressed = true;

                // Writes straight into the row object held in toRequestItems, so submit sends the
                // new count. For example, text "12" sets requestCount to 12.
                item.requestCount = Convert.ToDouble(itemPicker.PickerEntry.Text);

                await Navigation.PopModalAsync();
            };

            var buttonStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    requestCancelButton,
                    requestSaveButton
                }
            };

            var stackLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Children =
                {
                    description,
                    itemPicker,
                    buttonStack
                }
            };

            // The popup wraps the caption, picker and buttons and is pushed modally above this
            // page.
            PopupElement popup = new PopupElement(null, stackLayout, true, true);
            await Navigation.PushModalAsync(popup);
        }

        /// <summary>
        /// Handles three kinds of text: blank restores the full dropdown and list, an "IM+" code is
        /// resolved to its sku, and anything else either filters the dropdown while the entry is
        /// focused or, when it is not focused, adds or shows an exact match.
        /// </summary>
        void ItemMasterComboBox_TextChanged(object sender, EventArgs e)
        {
            var comboBoxEntry = (ComboBoxEntry)sender;

            // The dropdown shows only while the entry has focus.
            comboBox.DropDown.IsVisible = ((comboBoxEntry.IsFocused) ? true : false);

            if (string.IsNullOrWhiteSpace(comboBoxEntry.Text))
            {
                comboBox.DropDown.ItemsSource = comboBoxListData;
                // Height fits at most three rows: 2 entries give 2 row heights, and 10 entries
                // give 3.
                comboBox.DropDown.HeightRequest = ((comboBoxListData.Count < 3)
                    ? comboBox.DropDown.RowHeight * comboBoxListData.Count
                    : comboBox.DropDown.RowHeight * 3);

                // Restores the full row list after a search narrowed the view to one row.
                ReplenishItemsView.ItemsSource = toRequestItems;
            }
            else if (comboBoxEntry.Text.StartsWith("IM+"))
            {
                //QR Code was scanned item entry.  Extract item id.
                var id = comboBoxEntry.Text.Substring(3, comboBoxEntry.Text.Length - 3);
                // For example, "IM+42" gives id "42" and the text becomes item 42's sku. A
                // non-numeric or unknown id throws, the exception is swallowed and the text stays
                // as scanned.
                try
                {
                    var imaster = ItemMasterDataAccess.GetItemMasterById(Convert.ToInt32(id));
                    comboBoxEntry.Text = imaster.imastersku;
                }
                catch (Exception)
                {
                }
            }
            else
            {
                // Matching is case-insensitive because both sides are lower-cased.
                var textToLower = comboBoxEntry.Text.ToLower();
                if (comboBoxEntry.IsFocused)
                {
                    var comboBoxItemMasters = new List<ComboBoxListData>();
                    // A substring match on sku, UPC or any of the five user fields; for example,
                    // "ab" matches sku "XAB1".
                    var itemMastersMatchingSearchCriteria = itemMasters.FindAll(im => im.imastersku.ToLower().Contains(textToLower) || im.imasterupc.ToLower().Contains(textToLower) || im.userfield1.ToLower().Contains(textToLower) || im.userfield2.ToLower().Contains(textToLower) || im.userfield3.ToLower().Contains(textToLower) || im.userfield4.ToLower().Contains(textToLower) || im.userfield5.ToLower().Contains(textToLower));

                    foreach (var item in itemMastersMatchingSearchCriteria)
                    {
                        comboBoxItemMasters.Add(new ComboBoxListData
                        {
                            RowText = item.imastersku,
                            Id = item.imasterid
                        });
                    }

                    comboBox.DropDown.ItemsSource = comboBoxItemMasters;
                    // The same three-row cap as the blank case, counted from the matches.
                    comboBox.DropDown.HeightRequest = ((itemMastersMatchingSearchCriteria.Count < 3)
                        ? comboBox.DropDown.RowHeight * itemMastersMatchingSearchCriteria.Count
                        : comboBox.DropDown.RowHeight * 3);

                    if (comboBoxItemMasters.Count > 0)
                    {
                        // Scrolls the dropdown back to its first match without animation.
                        comboBox.DropDown.ScrollTo(comboBoxItemMasters[0], ScrollToPosition.Start, false);
                    }
                }
                else
                {
                    // Without focus, the text must equal a field exactly, ignoring case; the first
                    // matching item master wins.
                    var itemMaster = itemMasters.Find(im => im.imastersku.ToLower().Equals(textToLower) || im.imasterupc.ToLower().Equals(textToLower) || im.userfield1.ToLower().Equals(textToLower) || im.userfield2.ToLower().Equals(textToLower) || im.userfield3.ToLower().Equals(textToLower) || im.userfield4.ToLower().Equals(textToLower) || im.userfield5.ToLower().Equals(textToLower));

                    if (itemMaster != null)
                    {
                        // The loop stops at the entry that is the matched object itself, then
                        // breaks after handling it.
                        foreach (var item in itemMasters)
                        {
                            if (item == itemMaster)
                            {
                                List<OfflineTransferOrderRequestItems> offTOIs = new List<OfflineTransferOrderRequestItems>();

                                // An item already in the list is shown alone rather than added
                                // twice.
                                var matchItemInList = toRequestItems.Find(im => im.imasterid == item.imasterid);
                                if (matchItemInList != null)
                                {
                                    offTOIs.Add(matchItemInList);
                                    ReplenishItemsView.ItemsSource = offTOIs;
                                    break;
                                }
                                else
                                {
                                    // A new row gets current stock at both warehouses; its request
                                    // count is left at its default.
                                    var stock = InventoryDataAccess.GetInventoryFromWarehouse(App.LoggedInUser.whid, item.imasterid);
                                    var stockAtRequestedWarehouse = InventoryDataAccess.GetInventoryFromWarehouse(warehouseId, item.imasterid);

                                    var itemMasterWh = itemMasterWhs.Find(imwh => imwh.imasterid == item.imasterid);
                                    // Par level falls back to 0 when the user's warehouse has no
                                    // row for the item.
                                    double parlevel = (itemMasterWh != null) ? itemMasterWh.parlevel : 0;

                                    toRequestItems.Add(new OfflineTransferOrderRequestItems
                                    {
                                        imasterid = item.imasterid,
                                        description = item.imasterdesc,
                                        sku = item.imastersku,
                                        parLevel = parlevel,
                                        stock = stock,
                                        stockAtRequestedWarehouse = stockAtRequestedWarehouse,
                                        iMasterImage = item.imasterimage
                                    });

                                    // Clearing first makes the view re-read the same list
                                    // instance, which now has the new row.
                                    ReplenishItemsView.ItemsSource = null;
                                    ReplenishItemsView.ItemsSource = toRequestItems;
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        // No exact match leaves the list and view unchanged.
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Clearing the previous dropdown selection lets a later pick of the same row count as a
        /// new selection.
        /// </summary>
        void ItemMasterComboBox_GainedFocus(object sender, EventArgs e)
        {
            if (comboBox.DropDown.SelectedItem != null)
            {
                comboBox.DropDown.SelectedItem = null;
            }

            var comboBoxEntry = (ComboBoxEntry)sender;

            // With blank text, focus is moved off the combo box and its dropdown and back to the
            // search bar, on the main thread.
            if (string.IsNullOrEmpty(comboBoxEntry.Text) || string.IsNullOrWhiteSpace(comboBoxEntry.Text))
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    comboBox.Unfocus();
                    comboBox.DropDown.Unfocus();
                    comboBox.SearchBar.Focus();
                });
            }
        }

        /// <summary>
        /// Adds the picked item as a row, or shows its existing row alone, using the same logic as
        /// the exact-match branch. If SelectedItem is null, reading item.Id throws and the empty
        /// catch ends the handler quietly.
        /// </summary>
        void ItemMasterComboBox_ItemSelected(object sender, EventArgs e)
        {
            try
            {
                var item = (ComboBoxListData)comboBox.DropDown.SelectedItem;

                // Reloads the item master by id rather than from the cached list.
                var itemMaster = ItemMasterDataAccess.GetItemMasterById(item.Id);

                List<OfflineTransferOrderRequestItems> offTOIs = new List<OfflineTransferOrderRequestItems>();

                /*
                *if the replenish list has the item already by ID
                * just display that same item again
                * else make an item from the found item and display it
                */

                var matchItemInList = toRequestItems.Find(im => im.imasterid == itemMaster.imasterid);
                // Keeps one row per item id: a repeat pick only narrows the view to the existing
                // row.
                if (matchItemInList != null)
                {
                    offTOIs.Add(matchItemInList);
                    ReplenishItemsView.ItemsSource = offTOIs;
                }
                else
                {
                    var stock = InventoryDataAccess.GetInventoryFromWarehouse(App.LoggedInUser.whid, itemMaster.imasterid);
                    var stockAtRequestedWarehouse = InventoryDataAccess.GetInventoryFromWarehouse(warehouseId, itemMaster.imasterid);

                    var itemMasterWh = itemMasterWhs.Find(imwh => imwh.imasterid == itemMaster.imasterid);
                    double parlevel = (itemMasterWh != null) ? itemMasterWh.parlevel : 0;

                    var newTOI = new OfflineTransferOrderRequestItems
                    {
                        imasterid = itemMaster.imasterid,
                        description = itemMaster.imasterdesc,
                        sku = itemMaster.imastersku,
                        parLevel = parlevel,
                        stock = stock,
                        stockAtRequestedWarehouse = stockAtRequestedWarehouse,
                        iMasterImage = itemMaster.imasterimage
                    };

                    toRequestItems.Add(newTOI);

                    // Null then reassign forces the view to refresh the same list instance.
                    ReplenishItemsView.ItemsSource = null;
                    ReplenishItemsView.ItemsSource = toRequestItems;
                }

                // Dropping focus after a pick hides the dropdown through the text handler's focus
                // check.
                Device.BeginInvokeOnMainThread(() =>
                {
                    comboBox.Unfocus();
                });
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Adds a row for each below-par inventory item that is not a kit and whose current stock
        /// is under its par level. For example, par 10 and stock 4 add a row with the inventory
        /// row's request count; stock 10 is skipped.
        /// </summary>
        private void GetItemsUnderPar()
        {
            foreach (var item in itemsToReplenish)
            {
                // Stock is read for both the user's warehouse and the requested one, so each row
                // can show both.
                var stock = InventoryDataAccess.GetInventoryFromWarehouse(App.LoggedInUser.whid, item.imasterid);
                var stockAtRequestedWarehouse = InventoryDataAccess.GetInventoryFromWarehouse(warehouseId, item.imasterid);

                var iMaster = ItemMasterDataAccess.GetItemMasterById(item.imasterid);

                if (!(iMaster.imasterkit == 1) && (stock < item.parlevel))
                {
                    toRequestItems.Add(new OfflineTransferOrderRequestItems
                    {
                        imasterid = item.imasterid,
                        sku = iMaster.imastersku,
                        description = iMaster.imasterdesc,
                        stock = stock,
                        requestCount = item.requestCount,
                        parLevel = item.parlevel,
                        stockAtRequestedWarehouse = stockAtRequestedWarehouse,
                        iMasterImage = iMaster.imasterimage
                    });
                }

            }

            ReplenishItemsView.ItemsSource = toRequestItems;
        }

        /// <summary>
        /// Fills rows from the receive if one is set, otherwise from the stored offline request.
        /// </summary>
        private void GetItems()
        {
            if (toReceive != null)
            {
                foreach (var item in toReceive.Items)
                {
                    // For a receive, stock comes from its own destination and origin warehouses,
                    // not from the page's warehouse fields.
                    var stock = InventoryDataAccess.GetInventoryFromWarehouse(toReceive.DestinationWarehouse.WarehouseId, item.ItemId);
                    var stockAtRequestedWarehouse = InventoryDataAccess.GetInventoryFromWarehouse(toReceive.OriginWarehouse.WarehouseId, item.ItemId);
                    var itemMaster = ItemMasterDataAccess.GetItemMasterById(item.ItemId);
                    // Par level comes from the below-par list if the item is there, otherwise from
                    // the warehouse item rows, otherwise 0.
                    var itemToReplenish = itemsToReplenish.Find(im => im.imasterid == item.ItemId);

                    var offTOR = new OfflineTransferOrderRequestItems
                    {
                        imasterid = item.ItemId,
                        sku = itemMaster.imastersku,
                        description = itemMaster.imasterdesc,
                        requestCount = item.Quantity,
                        stockAtRequestedWarehouse = stockAtRequestedWarehouse,
                        iMasterImage = itemMaster.imasterimage,
                        transferOrderItemId = item.TransferOrderItemId,
                        offlineTransferOrderRequestItemId = item.offlineTransferOrderItemId
                    };

                    if (itemToReplenish != null)
                    {
                        //this item is below par level for destination warehouse
                        offTOR.stock = stock;
                        offTOR.parLevel = itemToReplenish.parlevel;
                    }
                    else
                    {
                        //this item is not below par level for destination warehouse
                        offTOR.stock = stock;
                        var itemMasterWh = itemMasterWhs.Find(imwh => imwh.imasterid == item.ItemId);
                        offTOR.parLevel = (itemMasterWh != null) ? itemMasterWh.parlevel : 0;
                    }

                    toRequestItems.Add(offTOR);
                } 
            }
            else
            {
                // The stored request's origin warehouse is the requested warehouse for the stock
                // refresh.
                int requestedWarehouseId = toRequest.OriginWarehouse.WarehouseId;

                var requestItems = TransferOrderRequestDataAccess.GetOfflineTransferOrderRequestItems(toRequest.OfflineRequestId);

                foreach (var item in requestItems)
                {
                    var iMaster = ItemMasterDataAccess.GetItemMasterById(item.imasterid);

                    // The stored row is reused as is: its stock at the requested warehouse, image
                    // and description are refreshed, and its count, stock and par level keep their
                    // stored values.
                    item.stockAtRequestedWarehouse = InventoryDataAccess.GetInventoryFromWarehouse(requestedWarehouseId, item.imasterid);
                    item.iMasterImage = iMaster.imasterimage;
                    item.description = iMaster.imasterdesc;

                    toRequestItems.Add(item);
                }
            }

            ReplenishItemsView.ItemsSource = toRequestItems;
        }

        /// <summary>
        /// Runs when the page shows, including after the count popup closes.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Clearing the selection lets the same row be tapped again, and the empty-selection
            // event returns early.
            ReplenishItemsView.SelectedItem = null;
            // Rebinding through null redraws rows so that counts changed in the popup show.
            ReplenishItemsView.ItemsSource = null;
            ReplenishItemsView.ItemsSource = TransferRequestItems;
        }
    }
}
