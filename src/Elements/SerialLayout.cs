/*
 * Builds Xamarin.Forms views for scanning serial numbers up to a delivered quantity, and for
 * showing values that a task loads. SerialLayout lays out an entry, an optional camera-scan image,
 * a result label, a list and a close button. Both the entry's Completed event and a camera result
 * go to the subclass's AddSerial. The two receive layouts share an ObservableList of serial
 * containers with their caller and reject duplicates and serials that SerialDataAccess already
 * knows. They refresh the count label after every add or remove. LabelLoadable and
 * DataListLoadable show a spinner or a refreshing list until a supplied task finishes, then show
 * its result.
 */
using System;

using Xamarin.Forms;
using System.Collections.Generic;
using Pelviria.Data;
using System.Threading.Tasks;
using Pelviria.Lang;
using Pelviria.Rest;
using ItemMaster = Pelviria.Data.ItemMaster;

namespace Pelviria.Elements
{
    /// <summary>
    /// Abstract dialog body for serial entry; subclasses supply AddSerial and RemoveSerial and
    /// attach an ItemsSource to SerialListView, which this base constructor creates empty.
    /// </summary>
    public abstract class SerialLayout : StackLayout
    {
        private static double _DefaultWidth = 520;
        /// <summary>
        /// Exposes the fixed dialog width through a getter only; DefaultHeight below works the same
        /// way.
        /// </summary>
        public static double DefaultWidth { get { return _DefaultWidth; } }

        private static double _DefaultHeight = 440;
        public static double DefaultHeight { get { return _DefaultHeight; } }

        private Image Barcode;

        protected InputEntry SerialScan;
        protected Label ResultLabel;
        protected DialogButton _CloseButton;
        public DialogButton CloseButton { get { return _CloseButton; } }
        protected ListView SerialListView;

        protected string mClose;
        protected string mCancel;
        protected string mScanSerial;
        protected string mScannedSerial;
        protected string mLimitReached;
        protected string mAlreadyScanned;
        protected string mResults;
        protected string mSerialNumber;
        protected string mSerialNotFound;
        protected string mFailedToScan;

        /// <summary>
        /// Each read builds a new Command; the constructor reads it once for the tap recognizer. A
        /// null result from the camera leaves everything unchanged; otherwise the text goes into
        /// the entry and AddSerial runs, so camera scans get the same trimming, upper-casing and
        /// duplicate checks as typed ones.
        /// </summary>
        public Command Scan
        {
            get
            {
                return new Command(async () =>
                {
                    var scanner = new ZXing.Mobile.MobileBarcodeScanner();
                    scanner.AutoFocus();
                    var scanResult = await scanner.Scan();
                    if (scanResult != null)
                    {
                        SerialScan.Text = scanResult.Text;
                        AddSerial();
                    }
                });
            }
        }

        /// <summary>
        /// InitLexicon must run first because mScanSerial, mScannedSerial and mClose are read while
        /// the controls are built. Subclass constructors run after this one, so their list setup
        /// and first count come later.
        /// </summary>
        public SerialLayout()
        {
            InitLexicon();
            this.SetAppThemeColor(BackgroundColorProperty, ZenColor.DialogFrameBackground, ZenColor.ListCellBackgroundEvenDark);
            VerticalOptions = LayoutOptions.FillAndExpand;
            HorizontalOptions = LayoutOptions.FillAndExpand;
            Padding = new Thickness(5, 5, 5, 5);
            SerialScan = new InputEntry("Serial Scan");
            // Pressing return in the entry submits the typed serial.
            SerialScan.Completed += (object sender, EventArgs e) => { AddSerial(); };

            Barcode = new Image { HorizontalOptions = LayoutOptions.Start, Source = "BarcodeScan.png" };
            Barcode.GestureRecognizers.Add(new TapGestureRecognizer { Command = Scan, });

            var inputLabel = new DialogInputLabel(mScanSerial);
            inputLabel.SetAppThemeColor(BackgroundColorProperty, ZenColor.DialogFrameBackground, ZenColor.ListCellBackgroundEvenDark);
            List<View> views;
            // Only a setting value of exactly 1 adds the camera image; any other value leaves the
            // camera path unreachable.
            if (App.Settings.enablebarcodeapplication == 1)
            {
                // Adding barcode functionality
                views = new List<View> { inputLabel, SerialScan, Barcode };
            }
            else
            {
                views = new List<View> { inputLabel, SerialScan };
            }

            var serialResultLabel = new Label { Text = mScannedSerial };
            serialResultLabel.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);
            ResultLabel = new Label();
            ResultLabel.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);
            SerialListView = new ListView();
            SerialListView.SetAppThemeColor(BackgroundColorProperty, ZenColor.DialogFrameBackground, ZenColor.ListCellBackgroundEvenDark);
            _CloseButton = new DialogButton(mClose);
            // The width list has one entry per view, so it has to change together with the views
            // list chosen above.
            if (App.Settings.enablebarcodeapplication == 1)
            {
                // Adding barcode functionality
                Children.Add(new InputGrid(views, new List<int> { 4, 6, 2 }));
            }
            else
            {
                Children.Add(new InputGrid(views, new List<int> { 4, 6}));
            }
            // Child order sets the vertical order: input row, caption, count label, list, close
            // button.
            Children.Add(serialResultLabel);
            Children.Add(ResultLabel);
            Children.Add(SerialListView);
            Children.Add(_CloseButton);
        }

        /// <summary>
        /// Templates that take a field name are formatted once here with the localized
        /// serial-number field; mResults stays unformatted because UpdateCount fills it on every
        /// change.
        /// </summary>
        private void InitLexicon()
        {
            mClose = App.GetString("Close");
            mCancel = App.GetString("Cancel");
            mScanSerial = String.Format(App.GetString("ScanSerial"), Lexicon.GetField("ITEMMASTER", "IMFSERIALNO", true));
            mScannedSerial = String.Format(App.GetString("ScannedSerial"), Lexicon.GetField("ITEMMASTER", "IMFSERIALNO"));
            mLimitReached = App.GetString("LimitReached");
            mAlreadyScanned = String.Format(App.GetString("SerialAlreadyScanned"), Lexicon.GetField("ITEMMASTER", "IMFSERIALNO"));
            mSerialNotFound = String.Format(App.GetString("SerialNotFound"), Lexicon.GetField("ITEMMASTER", "IMFSERIALNO"));
            mResults = App.GetString("SerialResult");
            mSerialNumber = Lexicon.GetField("ITEMMASTER", "IMFSERIALNO");
            mFailedToScan = App.GetString("FailedToScan");
        }

        protected abstract void AddSerial();
        protected abstract void RemoveSerial(string serialNo);
    }

    /// <summary>
    /// Receives serials for either a purchase order line or a transfer order item; each constructor
    /// sets only one of SerialItem or SerialItemToi, and AddSerial checks SerialItem to tell the
    /// two cases apart.
    /// </summary>
    public class ReceivePOSerialLayout : SerialLayout
    {
        PurchaseOrderLine SerialItem;
        TransferOrderItemReceive SerialItemToi;
        double DeliveredQuantity;
        int itemmasterid;
        string uom;

        /// <summary>
        /// The same list object the caller passed in, so every add and remove here is visible to
        /// the caller without copying.
        /// </summary>
        public ObservableList<SerialViewModelContainer> Serials;

        public ReceivePOSerialLayout(PurchaseOrderLine item, double delivered, ObservableList<SerialViewModelContainer> serials)
        {
            Serials = serials;
            SerialListView.ItemsSource = Serials;
            SerialListView.ItemTemplate = new DataTemplate(typeof(SerialListCell));
            SerialItem = item;
            itemmasterid = SerialItem.polimasterid;
            uom = SerialItem.poluom;
            // The expected serial count is the delivered quantity times the unit multiplier; for
            // example, 2 delivered in a unit with multiplier 12 gives 24.
            DeliveredQuantity = delivered * ItemMasterUOMDataAccess.GetMultiplerForBaseUOM(itemmasterid, uom);
            // Shows the count right away, including serials the caller's list already holds.
            UpdateCount();
        }

        public ReceivePOSerialLayout(TransferOrderItemReceive item, double delivered, ObservableList<SerialViewModelContainer> serials)
        {
            Serials = serials;
            SerialListView.ItemsSource = Serials;
            SerialListView.ItemTemplate = new DataTemplate(typeof(SerialListCell));
            SerialItemToi = item;
            itemmasterid = SerialItemToi.ItemId;
            uom = SerialItemToi.UOM;
            DeliveredQuantity = delivered * ItemMasterUOMDataAccess.GetMultiplerForBaseUOM(itemmasterid, uom);
            UpdateCount();
        }

        /// <summary>
        /// Trims and upper-cases the entry text, so " ab12 " becomes "AB12". The entry is cleared
        /// before any check, so every attempt empties the field, even a rejected one.
        /// </summary>
        protected override void AddSerial()
        {
            if (!String.IsNullOrEmpty(SerialScan.Text))
            {
                SerialScan.Text = SerialScan.Text.Trim();
            }
            string SerialNo = (SerialScan.Text ?? "").ToUpper();
            SerialScan.Text = "";
            if (String.IsNullOrEmpty(SerialNo)) return;
            // Comparison is exact: with 24 expected and 24 in the list, further scans are ignored
            // without changing the label, which already shows the limit text.
            if (Serials.Count == DeliveredQuantity) return;
            var exists = false;
            // The local duplicate check compares against stored numbers that were upper-cased the
            // same way.
            foreach (SerialViewModelContainer item in Serials)
            {
                if (item.SVM.SerialNumber == SerialNo)
                {
                    ResultLabel.Text = mAlreadyScanned;
                    exists = true;
                    break;
                }
            }
            if (!exists)
            {
                // Rejects a serial that has already been received for this item.
                if (SerialDataAccess.GetReceivedSerialForItemMaster(SerialNo, itemmasterid) != null)
                {
                    ResultLabel.Text = mAlreadyScanned;
                }
                else
                {
                    // A serial already known for the item is rejected only on the purchase order
                    // path; with a transfer order item (SerialItem null), such a serial is
                    // accepted.
                    if (SerialDataAccess.GetSerialForItemMaster(SerialNo, itemmasterid) != null && SerialItem != null)
                    {
                        ResultLabel.Text = mAlreadyScanned;
                    }
                    else
                    {
                        SerialViewModel SVM = new SerialViewModel(SerialNo, new Command<string>((s) => { RemoveSerial(s); }));
                        // Inserting at index 0 puts the newest scan at the top; the command hands
                        // the serial string back to RemoveSerial when the cell asks for removal.
                        Serials.Insert(0, new SerialViewModelContainer(SerialNo, SVM));
                        UpdateCount();
                    }
                }
            }
            // Focus returns to the entry after every outcome, so the next scanner input lands
            // there.
            SerialScan.Focus();
        }

        /// <summary>
        /// Removes the first container whose number matches; an unknown number changes nothing, and
        /// the count is refreshed only after a successful removal.
        /// </summary>
        protected override void RemoveSerial(string serialNo)
        {
            SerialViewModelContainer cont = null;
            foreach (SerialViewModelContainer vm in Serials)
            {
                if (vm.SVM.SerialNumber == serialNo)
                {
                    cont = vm;
                    break;
                }
            }
            if (cont != null)
            {
                if (Serials.Remove(cont))
                {
                    UpdateCount();
                }
            }
        }

        /// <summary>
        /// Passes the field name, current count and expected quantity to the template as format
        /// arguments 0, 1 and 2, then adds the limit text once they are equal, for example at 24 of
        /// 24.
        /// </summary>
        void UpdateCount()
        {
            ResultLabel.Text = String.Format(mResults, mSerialNumber, Serials.Count, DeliveredQuantity);
            if (Serials.Count == DeliveredQuantity)
            {
                ResultLabel.Text += " " + mLimitReached;
            }
        }
    }

    /// <summary>
    /// Receives serials for an item master given only by id; ReceivedSerial is used here just to
    /// hold that id for the lookups.
    /// </summary>
    public class ReceiveNoPOSerialLayout : SerialLayout
    {
        ItemMaster ItemMaster;
        ReceivedSerial ReceivedSerial;
        double DeliveredQuantity;

        public ObservableList<SerialViewModelContainer> Serials;

        public ReceiveNoPOSerialLayout(int imasterid, double delivered, ObservableList<SerialViewModelContainer> serials)
        {
            Serials = serials;
            SerialListView.ItemsSource = Serials;
            SerialListView.ItemTemplate = new DataTemplate(typeof(SerialListCell));
            ItemMaster = ItemMasterDataAccess.GetItemMasterById(imasterid);
            // The multiplier is taken for the item master's own unit, since there is no order line
            // to supply one.
            DeliveredQuantity = delivered * ItemMasterUOMDataAccess.GetMultiplerForBaseUOM(imasterid, ItemMaster.imasteruom);
            ReceivedSerial = new ReceivedSerial();
            ReceivedSerial.imasterid = imasterid;

            UpdateCount();
            // Refreshes the count label whenever ReceiveWithoutPOItemsPage sends "updateSerials",
            // so changes that page makes to the shared list show up here.
            MessagingCenter.Subscribe<ReceiveWithoutPOItemsPage>(this, "updateSerials", (sender) =>
            {
                UpdateCount();
            });
        }

        protected override void AddSerial()
        {
            if (!String.IsNullOrEmpty(SerialScan.Text))
            {
                SerialScan.Text = SerialScan.Text.Trim();
            }
            string SerialNo = (SerialScan.Text ?? "").ToUpper();
            SerialScan.Text = "";
            if (String.IsNullOrEmpty(SerialNo)) return;
            if (Serials.Count == DeliveredQuantity) return;
            var exists = false;
            foreach (SerialViewModelContainer item in Serials)
            {
                if (item.SVM.SerialNumber == SerialNo)
                {
                    ResultLabel.Text = mAlreadyScanned;
                    exists = true;
                    break;
                }
            }
            if (!exists)
            {
                if (SerialDataAccess.GetReceivedSerialForItemMaster(SerialNo, ReceivedSerial.imasterid) != null)
                {
                    ResultLabel.Text = mAlreadyScanned;
                }
                else
                {
                    // Unlike the purchase order layout, any serial already known for the item is
                    // rejected here, with no extra condition.
                    if (SerialDataAccess.GetSerialForItemMaster(SerialNo, ReceivedSerial.imasterid) != null)
                    {
                        ResultLabel.Text = mAlreadyScanned;
                    }
                    else
                    {
                        SerialViewModel SVM = new SerialViewModel(SerialNo, new Command<string>((s) => { RemoveSerial(s); }));
                        Serials.Insert(0, new SerialViewModelContainer(SerialNo, SVM));
                        UpdateCount();
                    }
                }
            }
            SerialScan.Focus();
        }

        protected override void RemoveSerial(string serialNo)
        {
            SerialViewModelContainer cont = null;
            foreach (SerialViewModelContainer vm in Serials)
            {
                if (vm.SVM.SerialNumber == serialNo)
                {
                    cont = vm;
                    break;
                }
            }
            if (cont != null)
            {
                if (Serials.Remove(cont))
                {
                    UpdateCount();
                }
            }
        }

        /// <summary>
        /// Public entry point for a serial supplied by the caller rather than typed. It trims the
        /// value but does not upper-case it, unlike the entry path, so "ab12" is stored as given.
        /// It still clears the entry and follows the same limit and duplicate rules.
        /// </summary>
        public void AddSerial(string serialNumber)
        {
            if (!String.IsNullOrEmpty(serialNumber))
            {
                serialNumber = serialNumber.Trim();
            }
            string SerialNo = serialNumber;
            SerialScan.Text = "";
            if (String.IsNullOrEmpty(SerialNo)) return;
            if (Serials.Count == DeliveredQuantity) return;
            var exists = false;
            foreach (SerialViewModelContainer item in Serials)
            {
                if (item.SVM.SerialNumber == SerialNo)
                {
                    ResultLabel.Text = mAlreadyScanned;
                    exists = true;
                    break;
                }
            }
            if (!exists)
            {
                if (SerialDataAccess.GetReceivedSerialForItemMaster(SerialNo, ReceivedSerial.imasterid) != null)
                {
                    ResultLabel.Text = mAlreadyScanned;
                }
                else
                {
                    if (SerialDataAccess.GetSerialForItemMaster(SerialNo, ReceivedSerial.imasterid) != null)
                    {
                        ResultLabel.Text = mAlreadyScanned;
                    }
                    else
                    {
                        SerialViewModel SVM = new SerialViewModel(SerialNo, new Command<string>((s) => { RemoveSerial(s); }));
                        Serials.Insert(0, new SerialViewModelContainer(SerialNo, SVM));
                        UpdateCount();
                    }
                }
            }
            SerialScan.Focus();
        }

        /// <summary>
        /// Same count text and limit suffix as the purchase order layout.
        /// </summary>
        void UpdateCount()
        {
            ResultLabel.Text = String.Format(mResults, mSerialNumber, Serials.Count, DeliveredQuantity);
            if (Serials.Count == DeliveredQuantity)
            {
                ResultLabel.Text += " " + mLimitReached;
            }
        }
    }

    /// <summary>
    /// Shows a spinner until a Task&lt;int&gt; completes, then shows the number in the supplied
    /// label. Both views sit at the origin of a RelativeLayout and overlap, so only their
    /// visibility decides which one is seen.
    /// </summary>
    public class LabelLoadable : ContentView
    {
        private readonly RelativeLayout _Layout;

        private Label _Content;
        private ActivityIndicator _Spinner;

        /// <summary>
        /// Stored, not started here; awaiting the same finished task again just returns its earlier
        /// result.
        /// </summary>
        private Task<int> _AsyncAction;

        public LabelLoadable(Label content, Task<int> action)
        {
            Content = _Layout = new RelativeLayout();
            HorizontalOptions = LayoutOptions.Center;
            _Spinner = new ActivityIndicator
            {
                IsRunning = true,
            };
            _Content = content;
            _Spinner.HorizontalOptions = LayoutOptions.Center;
            _Content.HorizontalOptions = LayoutOptions.Center;

            // The label stays hidden until loading finishes, so only the spinner shows at first.
            _Content.IsVisible = false;
            _Content.HeightRequest = 40;
            _Content.MinimumWidthRequest = 100;
            _Content.HorizontalTextAlignment = TextAlignment.Center;

            _Layout.Children.Add(_Content, Constraint.Constant(0), Constraint.Constant(0));
            _Layout.Children.Add(_Spinner,
                    Constraint.Constant(0),
                    Constraint.Constant(0));
            _Layout.HorizontalOptions = LayoutOptions.Center;

            _AsyncAction = action;
        }

        /// <summary>
        /// Fire-and-forget on the thread pool; failures are caught inside LoadLabelAsync, so the
        /// returned task is not observed.
        /// </summary>
        public void LoadLabel()
        {
            Task.Run(() => LoadLabelAsync());
        }

        public async Task LoadLabelAsync()
        {
            // "-" is what the label shows if the task throws.
            string count = "-";
            try
            {
                var result = await _AsyncAction;
                count = result.ToString();
            } catch (Exception e)
            {
                App.ReportException(e);
            }
            
            // The UI changes are posted to the main thread because this method can run on a pool
            // thread via LoadLabel. The left padding of 12 is added only once the label is
            // visible.
            Device.BeginInvokeOnMainThread(() =>
            {
                _Content.Text = count;
                _Spinner.IsVisible = false;
                _Content.IsVisible = true;
                Padding = new Thickness(12, 0, 0, 0);
            });
        }

        /// <summary>
        /// Swaps in a new task and queues the reset to spinner state before starting the load.
        /// Because of that order, the load's final update lands after the reset on the main thread.
        /// </summary>
        public void ReLoadLabel(Task<int> action)
        {
            _AsyncAction = action;
            Device.BeginInvokeOnMainThread(() =>
            {
                _Content.IsVisible = false;
                _Spinner.IsVisible = true;
                Padding = new Thickness(0, 0, 0, 0);
            });
            LoadLabel();
        }
    }

    /// <summary>
    /// A header grid above a ListView filled from a Task&lt;List&lt;T&gt;&gt;. Nothing here assigns
    /// _AsyncAction, so a subclass must set it before loading; otherwise awaiting null throws, the
    /// exception is reported and the list stays empty.
    /// </summary>
    public class DataListLoadable<T> : StackLayout
    {
        protected Task<List<T>> _AsyncAction;
        protected ListView _Table;
        public ListView Table { get { return _Table; } }

        protected DataListCellGrid _Header = new DataListCellGrid();

        public DataListLoadable(ListViewCachingStrategy strategy = ListViewCachingStrategy.RecycleElement)
        {
            _Table = new ListView(strategy);
            // Starts the refresh indicator at construction; it stays on until the first load
            // reaches EndRefresh.
            _Table.BeginRefresh();
            _Table.SeparatorVisibility = SeparatorVisibility.Default;
            _Table.SetAppThemeColor(ListView.SeparatorColorProperty, ZenColor.ListSeperator, ZenColor.ListSeperatorDark);
            _Table.SetAppThemeColor(BackgroundColorProperty, ZenColor.ListCellBackgroundEven, ZenColor.ListCellBackgroundEvenDark);
            _Header.SetAppThemeColor(BackgroundColorProperty, ZenColor.ListHeaderBackground, ZenColor.ListHeaderBackgroundDark);
            this.SetAppThemeColor(BackgroundColorProperty, ZenColor.PageBackground, ZenColor.PageBackgroundDark);
            
            _Header.MinimumHeightRequest = 35;
            Spacing = 0;
            Children.Add(_Header);
            Children.Add(_Table);
            HorizontalOptions = LayoutOptions.FillAndExpand;
            VerticalOptions = LayoutOptions.FillAndExpand;
        }

        /// <summary>
        /// Posts the load to the main thread so ItemsSource and EndRefresh are only changed there.
        /// </summary>
        public virtual void LoadDataList()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // The load starts on the main thread, so the list view is only changed there.
                LoadDataListAsync();
            });
        }

        public virtual async Task LoadDataListAsync()
        {
            // An empty list is set first so old rows disappear during the wait; if the task fails,
            // the list stays empty.
            _Table.ItemsSource = new List<T>();
            try
            {
                _Table.ItemsSource = await _AsyncAction;
            } catch (Exception e)
            {
                App.ReportException(e);
            }
            
    
            // Runs after both success and failure, so the refresh indicator always stops.
            _Table.EndRefresh();
        }

        /// <summary>
        /// Shows the refresh indicator again and reruns the load; unless _AsyncAction was replaced,
        /// awaiting the same completed task gives back the same list.
        /// </summary>
        public virtual void ReloadDataList()
        {
            _Table.BeginRefresh();
            LoadDataList();
        }
    }
}
