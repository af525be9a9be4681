/*
 * Drives a modal page that edits one stock adjustment item held in `sai`. The user sets found and
 * damaged quantities and a note; for an unexpected item they also pick a location and enter a lot
 * or serial number and an expiry date. The constructor builds the controls through setup methods
 * whose order matters, because later steps read fields filled by earlier ones. It then loads split
 * item locations and cycle counts in the background. Entry, stepper, picker and search handlers
 * write into `sai` as the user edits. Saving checks required fields, duplicates and locations in
 * active cycle counts, then sends the change online or queues it offline, updates the parent
 * item's cards and closes the page.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Essentials;

using Pelviria.Data;
using Pelviria.Rest;
using Pelviria.Lang;
using Pelviria.Elements;
using Pelviria.Classes;
using Pelviria.Views.Elements;
using Pelviria.Views.Elements.DataLists.Cells;

using ZXing;

using ZXing.Mobile;
using CycleCountLocation = Pelviria.Rest.CycleCountLocation;
using ItemMaster = Pelviria.Data.ItemMaster;

namespace Pelviria
{
    /// <summary>
    /// Several labels use this page as their BindingContext and bind through paths such as
    /// `StockAdjustItem.Location`, so the page's own properties must raise change notifications for
    /// those labels to refresh.
    /// </summary>
    class StockAdjustPage : ContentPage
    {
        Grid grid;
        Grid editorContent;
        Grid SAYTGrid;
        Grid lotOrSerialGrid;
        Grid dateGrid;
        Grid locationLabelGrid;

        /// <summary>
        /// `sayt` is the location search box. `foundEntry` and `damagedEntry` mirror the two
        /// steppers through bindings on `Value`.
        /// </summary>
        Entry foundEntry, damagedEntry, lotOrSerialEntry, sayt;

        Stepper foundStepper, damagedStepper;

        Label skuLabel, expectedLabel, foundLabel, damagedLabel, lotLabel, expiryLabel,
              serialLabel, editorLabel, header, locationLabel;

        /// <summary>
        /// The backing text always starts with the `LOCATION: ` prefix; the `Location` setter
        /// rebuilds it from the selected location's name.
        /// </summary>
        string locationName = "LOCATION: ";
        string mDamaged, mSku, mFound, mNotes, mOk, mStockAdjustmentError, mLocationInActiveCycleCount;

        EnhancedButton saveBtn, cancelBtn;

        Editor noteEditor;

        StackLayout capsule;

        ScrollView contents;

        /// <summary>
        /// Created as a field initializer, so the `LotOrSerialStr` setter can toggle its visibility
        /// even before `LotOrSerialSetup` has placed it in a grid.
        /// </summary>
        Image removeLotOrSerial = new Image { Source = "RedX.png" };

        /// <summary>
        /// `savePressed` and `cancelPressed` absorb repeated taps while an async save or pop is in
        /// flight. `locationTapped` stops an emptied search box from resetting the placeholder
        /// after a list pick.
        /// </summary>
        bool unexpectedItemAdded = false, saytVisibility=false, locationTapped=false, savePressed=false, cancelPressed=false;

        /// <summary>
        /// Holds the displayed lot or serial text: the prefix `Lot # ` or `SN: `, followed by the
        /// committed value if there is one.
        /// </summary>
        string lotNoStr;

        /// <summary>
        /// Starts empty rather than null, so the online cycle-count check in Save can run `FindAll`
        /// even if loading has not finished or threw a non-offline error.
        /// </summary>
        List<CycleCountNewRest> cycleCounts = new List<CycleCountNewRest>();

        string offlineToRootTitle, offlineToRootMessage, offlineToRootAccept;

        StockAdjustItem sai;

        List<InvLocation> allLocsForWarehouse;
        List<InvLocation> saytLocs;

        InvLocation selectedLocation;

        DatePicker datePicker;

        /// <summary>
        /// Stays null if the background load fails with a non-offline exception; Save then iterates
        /// an empty list in its place.
        /// </summary>
        List<InventoryStockAdjustItem> splitLocations;

        /// <summary>
        /// Assigned only when cycle counts could not be fetched because the device was offline; a
        /// non-null value switches Save to checking this local list instead of `cycleCounts`.
        /// </summary>
        List<CycleCountLocation> cclList;
       
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Calls the base notification first, which Xamarin.Forms bindings on this page listen to,
        /// and then raises this class's own `PropertyChanged` event for anything subscribed to it
        /// directly.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);
            if (PropertyChanged != null)
            {
                PropertyChanged(this,new PropertyChangedEventArgs(propertyName));
            }
        }


        public string LotOrSerialStr
        {
            get
            {
                return lotNoStr;
            }
            set
            {
                lotNoStr = value;
                // A bare prefix means no value is committed, so the remove X is hidden; any longer
                // text, e.g. `Lot # ABC`, shows it. The value must not be null, because `Equals`
                // is called on it.
                if(lotNoStr.Equals("Lot # ") || lotNoStr.Equals("SN: "))
                {
                    removeLotOrSerial.IsVisible = false;
                }
                else
                {
                    removeLotOrSerial.IsVisible = true;
                }
                OnPropertyChanged("LotOrSerialStr");
            }
        }

        public string LocationName
        {
            get
            {
                return locationName;
            }
            set
            {
                locationName = value;
                OnPropertyChanged("LocationName");
            }
        }

        public InvLocation Location
        {
            get
            {
                return selectedLocation;
            }
            set
            {
                selectedLocation = value;
                // A null location still produces the bare `LOCATION: ` prefix, so the bound text
                // never shows a stale name.
                LocationName = (value != null)? "LOCATION: " + selectedLocation.ilname : "LOCATION: ";

                // When `value` is null, reading `ilname` throws and the exception is swallowed
                // here. The page's selection is cleared, but `sai` keeps its previous `Location`
                // and `InvId`.
                try
                {
                    sai.Location = selectedLocation.ilname;
                    sai.InvId = selectedLocation.ilid;
                } catch (Exception) { }

                OnPropertyChanged("Location");
            }
        }

        public bool SAYTVisibility
        {
            get
            {
                return saytVisibility;
            }
            set
            {
                saytVisibility = value;
                // Row 1 holds the suggestion list. It gets a fixed 110 units while matches exist
                // and falls back to a star height when hidden. The list's `IsVisible` is bound to
                // this same property.
                SAYTGrid.RowDefinitions[1].Height = (value) ? new GridLength(110, GridUnitType.Absolute) : new GridLength(1, GridUnitType.Star);
                OnPropertyChanged("SAYTVisibility");
            }
        }

        public List<InvLocation> SaytLocs
        {
            get
            {
                return saytLocs;
            }
            set
            {
                // Replacing the list and raising the notification is what refreshes the ListView,
                // whose `ItemsSource` is bound to `SaytLocs`. Clearing the list in place raises no
                // notification.
                saytLocs = value;
                OnPropertyChanged("SaytLocs");
            }
        }

        /// <summary>
        /// Exposes `sai` so the lot, serial, expiry and location labels can bind to its properties
        /// through this page.
        /// </summary>
        public StockAdjustItem StockAdjustItem
        {
            get
            {
                return sai;
            }
        }

        public ScrollView Contents
        {
            get
            {
                return contents;
            }
        }

        /// <summary>
        /// Each read of this property builds a new Command. It is read once, when
        /// `LocationSAYTSetup` attaches it to the scan icon. The scanned text goes into the search
        /// box, which triggers filtering. A `LOC+` code is resolved only later, when the box loses
        /// focus.
        /// </summary>
        public Command Scan => new Command(async () =>
        {
            MobileBarcodeScanner scanner = new MobileBarcodeScanner();
            scanner.AutoFocus();

            Result result = await scanner.Scan();

            if (result != null)
            {
                sayt.Text = result.Text;
            }
            else
            {
                // A null result means no barcode was returned, so the failure alert is shown on
                // the UI thread.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    var currentPage = Application.Current.MainPage;
                    await new ZenAlert("", "Failed to scan", "Ok").DisplayZenAlert();
                });
            }
        });

        /// <summary>
        /// Puts the scanned value into the lot/serial entry only. It is committed to `sai` by
        /// `UnfocusEvents` when that entry loses focus, not here.
        /// </summary>
        public Command ScanSerialOrLot => new Command(async () =>
        {
            MobileBarcodeScanner scanner = new MobileBarcodeScanner();
            scanner.AutoFocus();

            Result result = await scanner.Scan();

            if (result != null)
            {
                lotOrSerialEntry.Text = result.Text;
            }
            else
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    var currentPage = Application.Current.MainPage;
                    await new ZenAlert("", "Failed to scan", "Ok").DisplayZenAlert();
                });
            }
        });

        public Command RemoveLotOrSerial => new Command(() =>
        {
            string lotOrSn = "";
            // The prefix is rebuilt from the first word of the current text. For example, `Lot #
            // ABC` gives `Lot`, which becomes `Lot # `, and `SN: XYZ` gives `SN:`, which becomes
            // `SN: `. The setter then hides the X because only the bare prefix remains.
            if (lotNoStr.Split(" ")[0].Equals("Lot"))
            {
                lotOrSn = "Lot # ";
            }
            else
            {
                lotOrSn = lotNoStr.Split(" ")[0] + " ";
            }
            LotOrSerialStr = lotOrSn;
            lotOrSerialEntry.Text = string.Empty;
            // Emptying the stored number makes Save treat the field as missing for tracked
            // unexpected items.
            if (sai.Serialized)
            {
                sai.SerialNo = "";
            }
            else
            {
                sai.LotNo = "";
            }
        });

        /// <summary>
        /// Setup order matters. `InitLexicon` fills the strings that `LabelSetup` uses.
        /// `StepperSetup` must run before `EntrySetup`, whose entries bind to the steppers.
        /// `LocationSAYTSetup` builds `SAYTGrid` before `AddChildren` places it.
        /// </summary>
        public StockAdjustPage(StockAdjustItem sai, bool unexpectedItemAdded = false)
        {
            this.sai = sai;
            this.unexpectedItemAdded = unexpectedItemAdded;

            InitLexicon();

            // Offline, it starts navigation back home, but construction still continues to the
            // end.
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                GenericPageRefresh.NavigateToHomePageFromCurrentPage(this, offlineToRootTitle, offlineToRootMessage, offlineToRootAccept);
            }

            GridSetup();

            LabelSetup();

            StepperSetup();

            EntrySetup();

            ButtonSetup();

            LocationSAYTSetup();

            AddChildren();

            capsule = new StackLayout();
            capsule.Children.Add(grid);

            // The lot/serial and expiry sections exist only for unexpected items. They are stacked
            // below the main grid and above the notes and buttons.
            if (unexpectedItemAdded)
            {
                if (sai.Serialized || sai.TrackLot)
                {
                    LotOrSerialSetup();
                    capsule.Children.Add(lotOrSerialGrid);
                }

                if (sai.Perishable)
                {
                    PerishableSetup();
                    capsule.Children.Add(dateGrid);
                }
            }

            capsule.Children.Add(editorContent);

            contents = new ScrollView
            {
                Content = capsule
            };

            // Loads the data that Save needs for its duplicate and cycle-count checks without
            // blocking construction. A Save tapped before this finishes sees null `splitLocations`
            // and an empty `cycleCounts`.
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    splitLocations = await RestManager.GetItemLocationsSplitAsync(sai.Parent.IMasterId);
                }
                catch (OfflineException)
                {
                    // An `OfflineException` falls back to the locally stored split records for the
                    // same item master. Any other failure leaves `splitLocations` null.
                    splitLocations = OfflineManager.GetSplitInventoryStockAdjustItems(sai.Parent.IMasterId);
                } catch (Exception)
                {

                }

                try
                {
                    cycleCounts = await RestManager.GetCycleCountsNewApiAsync(false, false);
                }
                catch (OfflineException)
                {
                    // Filling `cclList` only on this path is what later tells Save to use the
                    // offline cycle-count check.
                    cclList = OfflineManager.GetAllCycleCountLocations();
                }
                catch (Exception ex)
                {
                    // Other failures are reported and leave `cycleCounts` as the empty list, so
                    // the online check finds no conflicts.
                    App.ReportException(ex);
                }

            });

            contents.Padding = new Thickness(10);

            this.SetAppThemeColor(BackgroundColorProperty, ZenColor.PageBackground, ZenColor.PageBackgroundDark);

            Content = contents;
        }

        void InitLexicon()
        {
            mDamaged = App.GetString("DamagedWithColon");
            mFound = App.GetString("FoundWithColon");
            mSku = App.GetString("SkuWithColonAndTrailingSpace");
            mNotes = App.GetString("NotesWithColon");
            mOk = App.GetString("Ok");
            mStockAdjustmentError = App.GetString("StockAdjustmentError");
            // Builds the message by inserting the localized concept words for location and cycle
            // count into the format string.
            mLocationInActiveCycleCount = String.Format(App.GetString("LocationInActiveCycleCount"), Lexicon.GetConcept("LOCATION"), Lexicon.GetConcept("CYCLECOUNT").ToLower());
            offlineToRootTitle = App.GetString("OfflineCurrentPageToRootHeader");
            offlineToRootMessage = App.GetString("OfflineCurrentPageToRootBody");
            offlineToRootAccept = App.GetString("Ok");
        }

        /// <summary>
        /// Both layouts have ten rows, and `AddChildren` relies on those row indexes (0 to 9). The
        /// unexpected-item layout uses fixed heights plus one star row (3) for the location search.
        /// The regular layout sizes every row in proportion.
        /// </summary>
        private void GridSetup()
        {
            //creates grid based off of if it's an unexpected item or not

            if (unexpectedItemAdded)
            {
                grid = new Grid()
                {
                    ColumnDefinitions = {
                                    new ColumnDefinition(), new ColumnDefinition()},
                    RowDefinitions = {
                                    new RowDefinition() { Height = new GridLength(40, GridUnitType.Absolute) }, //header
                                    new RowDefinition() { Height = new GridLength(20, GridUnitType.Absolute) }, //sku
                                    new RowDefinition() { Height = new GridLength(1, GridUnitType.Absolute) }, //line divider one
                                    new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) }, //SAYT (location/serial/lot/expiry/)
                                    new RowDefinition() { Height = new GridLength(1, GridUnitType.Absolute) }, //line from SAYT to rest of content
                                    new RowDefinition() { Height = new GridLength(30, GridUnitType.Absolute) }, //found label 
                                    new RowDefinition() { Height = new GridLength(50, GridUnitType.Absolute) }, //found info section
                                    new RowDefinition() { Height = new GridLength(30, GridUnitType.Absolute) }, //damaged label
                                    new RowDefinition() { Height = new GridLength(50, GridUnitType.Absolute) }, //damaged info section
                                    new RowDefinition() { Height = new GridLength(1, GridUnitType.Absolute)} //line before just in case adding areas

                    }
                };

                grid.SetAppThemeColor(Grid.BackgroundColorProperty, ZenColor.PageBackground, ZenColor.PageBackgroundDark);
            }
            else
            {
                grid = new Grid()
                {
                    ColumnDefinitions = {
                                    new ColumnDefinition(), new ColumnDefinition()},
                    RowDefinitions = {
                                    new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) }, //header
                                    new RowDefinition() { Height = new GridLength(0.5, GridUnitType.Star) }, //sku
                                    new RowDefinition() { Height = new GridLength(0.75, GridUnitType.Star) }, //location/damaged
                                    new RowDefinition() { Height = new GridLength(0.75, GridUnitType.Star) }, //lot and serial on left/exp on right
                                    new RowDefinition() { Height = new GridLength(0.03, GridUnitType.Star) }, //line divider one
                                    new RowDefinition() { Height = new GridLength(0.5, GridUnitType.Star) }, //found label 
                                    new RowDefinition() { Height = new GridLength(1.5, GridUnitType.Star) }, //found info section
                                    new RowDefinition() { Height = new GridLength(0.5, GridUnitType.Star) }, //damaged label
                                    new RowDefinition() { Height = new GridLength(1.5, GridUnitType.Star) }, //damaged info section
                                    new RowDefinition() { Height = new GridLength(0.03, GridUnitType.Star)} //line before just in case adding areas

                    }
                };

                grid.SetAppThemeColor(Grid.BackgroundColorProperty, ZenColor.PageBackground, ZenColor.PageBackgroundDark);
            }

            // Below the main grid: row 0 holds the notes label, row 1 the editor, and row 2 the
            // Cancel and Submit buttons side by side.
            editorContent = new Grid()
            {
                ColumnDefinitions = {
                                    new ColumnDefinition(), new ColumnDefinition()},
                RowDefinitions = {
                                    new RowDefinition() { Height = new GridLength(0.3, GridUnitType.Star) }, //note editor label
                                    new RowDefinition() { Height = new GridLength(0.5, GridUnitType.Star) }, //note editor
                                    new RowDefinition() { Height = new GridLength(0.5, GridUnitType.Star) }, //Cancel and Save button 

                }
            };

            editorContent.SetAppThemeColor(Grid.BackgroundColorProperty, ZenColor.PageBackground, ZenColor.PageBackgroundDark);
        }

        private void LabelSetup()
        {
            // The heading depends on whether the page is adding an unexpected item or adjusting an
            // existing one.
            header = new Label
            {
                Text = (unexpectedItemAdded) ? "Add Unexpected Item" : "Stock Adjustment",
                FontSize = 25,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Start,
                FontAttributes = FontAttributes.Bold,

            };

            header.SetAppThemeColor(Label.TextColorProperty, ZenColor.LabelText, ZenColor.LabelTextDark);

            skuLabel = new Label
            {
                Text = mSku + sai.Sku
            };

            skuLabel.SetAppThemeColor(Label.TextColorProperty, ZenColor.LabelText, ZenColor.LabelTextDark);

            skuLabel.FontSize = 16;
            skuLabel.FontAttributes = FontAttributes.Bold;
            skuLabel.LineBreakMode = LineBreakMode.MiddleTruncation;
            skuLabel.HorizontalOptions = LayoutOptions.FillAndExpand;

            // The expected quantity and the location row appear only when adjusting an existing
            // item. Unexpected items use the search box instead.
            if (!unexpectedItemAdded)
            {

                // `sai.Expected` is expected to read like `QTY: 12`; `Split(" ")[1]` takes the
                // second word, `12`. `UpdateCards` writes back the same format.
                expectedLabel = new Label
                {
                    Text = App.GetString("QTYWithColonAndTrialingSpace") + sai.Expected.Split(" ")[1]
                };

                expectedLabel.SetAppThemeColor(Label.TextColorProperty, ZenColor.LabelText, ZenColor.LabelTextDark);

                expectedLabel.FontSize = 16;
                expectedLabel.FontAttributes = FontAttributes.Bold;
                expectedLabel.HorizontalOptions = LayoutOptions.EndAndExpand;

                // The first column is fixed at 25 units for the icon, and the label fills the
                // rest.
                locationLabelGrid = new Grid()
                {
                    ColumnDefinitions =
                    {
                        new ColumnDefinition() { Width = new GridLength(25, GridUnitType.Absolute)},
                        new ColumnDefinition { }
                    }
                };

                Image locationImage = new Image
                {
                    Source = "LocationIcon.png",
                    Scale = 0.5,
                    VerticalOptions = LayoutOptions.Start
                };

                locationLabel = new Label
                {
                    BindingContext = this
                };

                // Bound to `sai.Location` through the page, and shortened from the start when too
                // long, so the end of a long location name stays visible.
                locationLabel.SetBinding(Label.TextProperty, "StockAdjustItem.Location");

                locationLabel.SetAppThemeColor(Label.TextColorProperty, ZenColor.LabelText, ZenColor.LabelTextDark);

                locationLabel.FontSize = 16;
                locationLabel.MaxLines = 1;
                locationLabel.LineBreakMode = LineBreakMode.HeadTruncation;
                locationLabel.FontAttributes = FontAttributes.Bold;

                locationLabelGrid.Children.Add(locationImage, 0, 0);
                locationLabelGrid.Children.Add(locationLabel, 1, 0);
            }

            // The lot, serial and expiry labels are built in both modes, but `AddChildren` places
            // them only for existing items. The lot and serial labels share one cell.
            lotLabel = new Label
            {
                BindingContext = this
            };
            
            lotLabel.SetBinding(Label.TextProperty, "StockAdjustItem.LotNo");
            lotLabel.SetAppThemeColor(Label.TextColorProperty, ZenColor.LabelText, ZenColor.LabelTextDark);
            lotLabel.FontSize = 16;
            lotLabel.FontAttributes = FontAttributes.Bold;

            expiryLabel = new Label
            {
                BindingContext = this
            };

           expiryLabel.SetBinding(Label.TextProperty, "StockAdjustItem.Date");

            expiryLabel.SetAppThemeColor(Label.TextColorProperty, ZenColor.LabelText, ZenColor.LabelTextDark);

            expiryLabel.FontSize = 16;
            expiryLabel.FontAttributes = FontAttributes.Bold;
            expiryLabel.HorizontalOptions = LayoutOptions.EndAndExpand;

            serialLabel = new Label
            {
                BindingContext = this
            };

            serialLabel.SetBinding(Label.TextProperty, "StockAdjustItem.SerialNo");
            serialLabel.SetAppThemeColor(Label.TextColorProperty, ZenColor.LabelText, ZenColor.LabelTextDark);
            serialLabel.FontSize = 16;
            serialLabel.FontAttributes = FontAttributes.Bold;

            foundLabel = new Label
            {
                Text = mFound
            };

            foundLabel.SetAppThemeColor(Label.TextColorProperty, ZenColor.LabelText, ZenColor.LabelTextDark);

            foundLabel.FontSize = 20;

            damagedLabel = new Label
            {
                Text = mDamaged
            };

            damagedLabel.SetAppThemeColor(Label.TextColorProperty, ZenColor.LabelText, ZenColor.LabelTextDark);

            damagedLabel.FontSize = 20;

            editorLabel = new Label
            {
                Text = mNotes
            };

            editorLabel.SetAppThemeColor(Label.TextColorProperty, ZenColor.LabelText, ZenColor.LabelTextDark);

            editorLabel.FontSize = 20;
        }

        private void StepperSetup()
        {
            // An unexpected item starts at a found count of 1. An existing item starts at its
            // expected quantity, parsed from the second word of `sai.Expected`.
            double foundAmnt = (unexpectedItemAdded) ? 1 : Convert.ToDouble(sai.Expected.Split(" ")[1]);


            foundStepper = new Stepper
            {
                AutomationId = "foundStepper",
                Maximum = (sai.Serialized) ? 1 : 10000000,
                Minimum = 0,
                Value = foundAmnt,
                HorizontalOptions = LayoutOptions.EndAndExpand
            };

            damagedStepper = new Stepper
            {
                AutomationId = "damagedStepper",
                Maximum = (foundStepper.Value > 0) ? foundStepper.Value : 1,
                Minimum = 0,
                HorizontalOptions = LayoutOptions.EndAndExpand
            };

            // One handler serves both steppers and tells them apart by AutomationId.
            foundStepper.ValueChanged += Stepper_ValueChanged;
            damagedStepper.ValueChanged += Stepper_ValueChanged;
        }

        void Stepper_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            var stepper = (Stepper)sender;

            // Found changes are written to `sai.Found` and move the damaged limit. For example,
            // when found drops to 0, damaged is reset to 0 and both damaged controls are disabled;
            // any positive found re-enables them and caps damaged at that value.
            if (stepper.AutomationId == "foundStepper")
            {
                sai.Found = stepper.Value;

                if(stepper.Value > 0)
                {
                    damagedStepper.Maximum = stepper.Value;
                    damagedStepper.IsEnabled = true;
                    damagedEntry.IsEnabled = true;
                }
                else
                {
                    // Setting this raises `ValueChanged` again for the damaged stepper, which
                    // takes the else branch and records 0 in `sai.Damaged` when the value actually
                    // changed.
                    damagedStepper.Value = 0;
                    damagedStepper.IsEnabled = false;
                    damagedEntry.IsEnabled = false;
                }
                
            }
            else
            {
                // If damaged somehow passes found, the old value is put back. That assignment
                // re-enters this handler with a valid value, so `sai.Damaged` ends up holding the
                // old value.
                if(stepper.Value > foundStepper.Value)
                {
                    
                    stepper.Value = e.OldValue;
                }

                sai.Damaged = stepper.Value;
            }   
        }

        /// <summary>
        /// Runs during construction and copies the picker's initial date into `sai` straight away.
        /// As a result, `sai.Date` is never empty for a perishable unexpected item, and Save treats
        /// the default date as the chosen one.
        /// </summary>
        private void PerishableSetup()
        {
            dateGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition(), new ColumnDefinition()
                },

                RowDefinitions =
                {
                    new RowDefinition() { Height = new GridLength(50, GridUnitType.Absolute) }, //Label and Input
                    new RowDefinition() { Height = new GridLength(1, GridUnitType.Star)}, //Line
                    new RowDefinition() { }, //Blank space
                    new RowDefinition() { Height = new GridLength(15, GridUnitType.Absolute)}, //required fields text
                    new RowDefinition() { Height = new GridLength(0.1, GridUnitType.Absolute)} // Line before just in case
                }
            };

            dateGrid.SetAppThemeColor(Grid.BackgroundColorProperty, ZenColor.PageBackground, ZenColor.PageBackgroundDark);

            datePicker = new DatePicker();
            datePicker.SetAppThemeColor(DatePicker.TextColorProperty, Color.Black, Color.White);
            datePicker.SetAppThemeColor(DatePicker.BackgroundColorProperty, ZenColor.EntryBackground, ZenColor.EntryBackgroundDark);

            Label expiryDate = new Label
            {
                Text = "EXP: ",
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = 20
            };

            expiryDate.SetAppThemeColor(Label.TextColorProperty, ZenColor.LabelText, ZenColor.LabelTextDark);

            BoxView line2 = new BoxView { Color = ZenColor.PopupLineSeperator };
            line2.HeightRequest = 1;
            line2.WidthRequest = 800;
            line2.VerticalOptions = LayoutOptions.Start;

            dateGrid.Children.Add(expiryDate, 0, 0);
            dateGrid.Children.Add(datePicker, 1, 0);
            dateGrid.Children.Add(line2, 0, 4);
            Grid.SetColumnSpan(line2, 2);

            sai.ExactDate = datePicker.Date;
            // `sai.Date` keeps the form `EXP: ` followed by the date's default text. Save compares
            // its second word with the first word of the stored expiry dates.
            sai.Date = "EXP: " + sai.ExactDate.ToString();

            datePicker.DateSelected += DatePicker_DateSelected;
        }

        private void DatePicker_DateSelected(object sender, DateChangedEventArgs e)
        {
            // Keeps `ExactDate` and the display text in the same format as the initial values set
            // in `PerishableSetup`.
            sai.ExactDate = datePicker.Date;
            sai.Date = "EXP: " + sai.ExactDate.ToString();
        }

        /// <summary>
        /// Rows: 0 holds the prefix label and remove X, 1 holds the entry and scan icon, and 3
        /// holds the divider. The entry spans both columns, so the scan icon sits over its right
        /// end.
        /// </summary>
        private void LotOrSerialSetup()
        {
            lotOrSerialGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition(), new ColumnDefinition()
                },

                RowDefinitions =
                {
                    new RowDefinition() { Height = new GridLength(50, GridUnitType.Absolute) }, //Label and Input
                    new RowDefinition() { Height = new GridLength(50, GridUnitType.Absolute) }, //Line
                    new RowDefinition() { Height = new GridLength(15, GridUnitType.Absolute)}, //required fields text
                    new RowDefinition() { Height = new GridLength(1, GridUnitType.Absolute)} // Line before just in case
                }
            };

            lotOrSerialGrid.SetAppThemeColor(Grid.BackgroundColorProperty, ZenColor.PageBackground, ZenColor.PageBackgroundDark);

            lotOrSerialEntry = new Entry()
            {
                Placeholder = (sai.Serialized) ? "Enter/Scan Serial#" : "Enter/Scan Lot#",
                AutomationId = "lotOrSerialEntry"
            };

            lotOrSerialEntry.SetAppThemeColor(Entry.TextColorProperty, ZenColor.SearchBarText, ZenColor.SearchBarTextDark);
            lotOrSerialEntry.SetAppThemeColor(Entry.BackgroundColorProperty, ZenColor.EntryBackground, ZenColor.EntryBackgroundDark);
            lotOrSerialEntry.SetAppThemeColor(Entry.PlaceholderColorProperty, ZenColor.SearchBarPlaceholder, ZenColor.SearchBarPlaceholderDark);

            Image scanLotOrSerialImage = new Image
            {
                Source = "BarcodeScan.png",
                HorizontalOptions = LayoutOptions.End
            };

            scanLotOrSerialImage.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = ScanSerialOrLot
            });

            // Text typed or scanned into this entry is committed to `sai` only when the entry
            // loses focus.
            lotOrSerialEntry.Unfocused += UnfocusEvents;

            // Starts with the bare prefix, which also hides the remove X until a value is
            // committed.
            LotOrSerialStr = (sai.Serialized) ? "SN: " : "Lot # ";
            Label lotOrSerialLabel = new Label
            {
                BindingContext = this
            };

            lotOrSerialLabel.SetBinding(Label.TextProperty, "LotOrSerialStr");

            lotOrSerialLabel.HorizontalTextAlignment = TextAlignment.Start;
            lotOrSerialLabel.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);
            lotOrSerialLabel.VerticalTextAlignment = TextAlignment.Center;

            BoxView line2 = new BoxView { Color = ZenColor.PopupLineSeperator };
            line2.HeightRequest = 1;
            line2.WidthRequest = 800;
            line2.VerticalOptions = LayoutOptions.Start;

            //Create a remove x
            removeLotOrSerial.HeightRequest = 25;
            removeLotOrSerial.WidthRequest = 25;
            removeLotOrSerial.HorizontalOptions = LayoutOptions.End;
            removeLotOrSerial.VerticalOptions = LayoutOptions.Center;
            removeLotOrSerial.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = RemoveLotOrSerial
            });

            lotOrSerialGrid.Children.Add(lotOrSerialLabel, 0, 0);
            lotOrSerialGrid.Children.Add(removeLotOrSerial, 1, 0);
            lotOrSerialGrid.Children.Add(lotOrSerialEntry, 0, 1);
            lotOrSerialGrid.Children.Add(scanLotOrSerialImage, 1, 1);
            lotOrSerialGrid.Children.Add(line2, 0, 3);

            Grid.SetColumnSpan(lotOrSerialEntry, 2);
            Grid.SetColumnSpan(line2, 2);
        }

        /// <summary>
        /// Row 0 holds the location icon in a 10-unit column, the search entry spanning the other
        /// two columns, and the scan icon over the entry's right end. Row 1 holds the suggestion
        /// list across all three columns.
        /// </summary>
        private void LocationSAYTSetup()
        {
            SAYTGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(10, GridUnitType.Absolute)}, new ColumnDefinition(), new ColumnDefinition()
                },
                RowDefinitions = {
                        new RowDefinition { Height = new GridLength(40, GridUnitType.Absolute)},
                        new RowDefinition { Height = new GridLength(1, GridUnitType.Star)},
                 }
            };

            SAYTGrid.SetAppThemeColor(Grid.BackgroundColorProperty, ZenColor.PageBackground, ZenColor.PageBackgroundDark);

            Image scanImage = new Image
            {
                Source = "BarcodeScan.png",
                HorizontalOptions = LayoutOptions.End
            };

            scanImage.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = Scan
            });

            // Going through the `Location` setter also writes the looked-up name and id back into
            // `sai` when the lookup succeeds. The placeholder on the next lines therefore shows
            // the current location name.
            Location = LocationDataAccess.GetInvLocation(sai.InvId);

            sayt = new Entry
            {
                Placeholder = sai.Location,
                AutomationId = "locationSearchBar"
            };

            sayt.SetAppThemeColor(Entry.TextColorProperty, Color.Black, Color.White);
            sayt.SetAppThemeColor(Entry.BackgroundColorProperty, ZenColor.EntryBackground, ZenColor.EntryBackgroundDark);
            sayt.SetAppThemeColor(Entry.PlaceholderColorProperty, ZenColor.SearchBarPlaceholder, ZenColor.SearchBarPlaceholderDark);

            // `TextChanged` filters suggestions as the user types, while `Unfocused` tries to
            // resolve the finished text to one location.
            sayt.TextChanged += Sayt_TextChanged;
            sayt.Unfocused += UnfocusEvents;

            ListView locations = new ListView
            {
                ItemTemplate = new DataTemplate(() =>
                {
                    Grid grid = new Grid();

                    Label label = new Label();
                    label.SetAppThemeColor(Label.TextColorProperty, ZenColor.LabelText, ZenColor.LabelTextDark);

                    // Each suggestion row shows the location's `ilname`, and a tap hands the whole
                    // `InvLocation` to `Locations_ItemTapped`.
                    label.SetBinding(Label.TextProperty, "ilname");
                    label.VerticalTextAlignment = TextAlignment.Center;
                    label.HorizontalTextAlignment = TextAlignment.Center;
                    grid.Children.Add(label);

                    var cell = new ViewCell
                    {
                        View = grid
                    };

                    return cell;
                }),
            };

            // All locations of the logged-in user's warehouse are loaded once, and every search
            // filters this list in memory.
            allLocsForWarehouse = LocationDataAccess.GetLocationsForWarehouse(App.LoggedInUser.whid);

            locations.BindingContext = this;
            // `Label.IsVisibleProperty` is the inherited `VisualElement.IsVisibleProperty`, so it
            // applies to the ListView as well. The same holds for
            // `ItemsView<Cell>.ItemsSourceProperty`, which is the ListView's `ItemsSource`.
            locations.SetBinding(Label.IsVisibleProperty, "SAYTVisibility");
            locations.SetBinding(ItemsView<Cell>.ItemsSourceProperty, "SaytLocs");
            locations.SetAppThemeColor(ListView.BackgroundColorProperty, ZenColor.ListCellBackgroundEven, ZenColor.ListCellBackgroundEvenDark);
            locations.ItemTapped += Locations_ItemTapped;

            Image searchImage = new Image
            {
                Source = "LocationIcon.png"
            };

            SAYTGrid.Children.Add(searchImage, 0, 0);
            SAYTGrid.Children.Add(sayt, 1, 0);
            SAYTGrid.Children.Add(scanImage, 2, 0);
            SAYTGrid.Children.Add(locations, 0, 1);
            Grid.SetColumnSpan(locations, 3);
            Grid.SetColumnSpan(sayt, 2);
        }

        private void Locations_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            InvLocation newLocation = (InvLocation)e.Item;

            // Clearing the text fires `Sayt_TextChanged` at once, which empties and hides the list
            // and may set the generic placeholder. The next line then replaces that placeholder
            // with the tapped name.
            sayt.Text = string.Empty;
            sayt.Placeholder = newLocation.ilname;
            // Set before the selection, so later empty-text events do not reset the placeholder
            // while a location is chosen.
            locationTapped = true;

            Location = newLocation;
        }

        private void Sayt_TextChanged(object sender, TextChangedEventArgs e)
        {
            var entry = (Entry)sender;

            // Empty or blank text clears the suggestions. The `try` covers `SaytLocs` still being
            // null before any search has run.
            if (string.IsNullOrEmpty(e.NewTextValue) || string.IsNullOrWhiteSpace(e.NewTextValue))
            {
                try
                {
                    SaytLocs.Clear();
                }
                catch (Exception) { }

                // The generic prompt appears only when nothing has been chosen, either by tap or
                // by resolved text.
                if (!locationTapped && selectedLocation == null)
                {
                    sayt.Placeholder = "Scan/Search Location";
                }
            }
            else
            {
                // Matches are case-insensitive substring matches. For example, typing `a1` matches
                // both `A1-01` and `BA12`.
                SaytLocs = allLocsForWarehouse.FindAll((InvLocation locs) => { return locs.ilname.ToLower().Contains(e.NewTextValue.ToLower()); });

                locationTapped = false;
                // Any typing drops the current selection, so Save asks for a location again until
                // one is tapped, scanned or typed exactly.
                Location = null;
            }

            // The list shows only while at least one match exists. In-place `Clear()` calls rely
            // on this to hide the stale list.
            SAYTVisibility = (SaytLocs != null && SaytLocs.Count > 0) ? true : false;
        }

        /// <summary>
        /// Shared by the location search box and the lot/serial entry, and dispatched on the
        /// AutomationId of the element that lost focus.
        /// </summary>
        private void UnfocusEvents(object sender, FocusEventArgs e)
        {
            string autoId = e.VisualElement.AutomationId;

            switch (autoId)
            {
                case "locationSearchBar":
                    // Blank text is normalized to empty and nothing is resolved.
                    if (string.IsNullOrEmpty(sayt.Text) || string.IsNullOrWhiteSpace(sayt.Text))
                    {
                        sayt.Text = string.Empty;
                        return;
                    }

                    // A `LOC+` code carries a numeric location id after the first `+`; for
                    // example, `LOC+42` looks up id 42. A parse or lookup failure is swallowed and
                    // leaves the text in the box.
                    if (sayt.Text.StartsWith("LOC+"))
                    {
                        try
                        {
                            string idFromQR = sayt.Text.Split("+")[1];

                            // Parsing the id (`Split("+")[1]`) and converting it run inside the
                            // surrounding `try`, so malformed codes end there without a selection.
                            Location = LocationDataAccess.GetInvLocation(Convert.ToInt32(idFromQR));

                            if (selectedLocation != null)
                            {
                                sayt.Placeholder = selectedLocation.ilname;
                                sayt.Text = string.Empty;
                            }

                        }
                        catch (Exception) { }
                    }
                    else
                    {
                        //roll through the list and grab that location
                        Location = allLocsForWarehouse.Find((InvLocation loc) => { return loc.ilname.ToLower() == sayt.Text.ToLower(); });

                        // Only an exact, case-insensitive name match selects a location. Otherwise
                        // `Location` stays null and the typed text remains visible.
                        if (selectedLocation != null)
                        {
                            sayt.Placeholder = selectedLocation.ilname;
                            sayt.Text = string.Empty;
                        }
                    }
                    break;
                case "lotOrSerialEntry":
                    if (string.IsNullOrEmpty(lotOrSerialEntry.Text) || string.IsNullOrWhiteSpace(lotOrSerialEntry.Text))
                    {
                        lotOrSerialEntry.Text = string.Empty;
                        return;
                    }

                    // Rebuilds the bare prefix from the first word of the current label text, in
                    // the same way as `RemoveLotOrSerial`.
                    string lotOrSn = "";
                    if (lotNoStr.Split(" ")[0].Equals("Lot"))
                    {
                        lotOrSn = "Lot # ";
                    }
                    else
                    {
                        lotOrSn = lotNoStr.Split(" ")[0] + " ";
                    }

                    // For example, the prefix `Lot # ` and the entry `ABC` become `Lot # ABC`. The
                    // full prefixed string is stored in `sai`, and Save strips the prefix off
                    // again by splitting on spaces.
                    LotOrSerialStr = lotOrSn + lotOrSerialEntry.Text;
                    lotOrSerialEntry.Text = string.Empty;

                    if (sai.Serialized)
                    {
                        sai.SerialNo = LotOrSerialStr;
                    }
                    else
                    {
                        sai.LotNo = LotOrSerialStr;
                    }
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// The entries and steppers stay in sync in both directions: `Entry.Text` binds two-way by
        /// default, so typed numbers flow into the stepper's `Value`, and stepper taps appear in
        /// the entry.
        /// </summary>
        private void EntrySetup()
        {
            //These entry's correlate with the steppers

            foundEntry = new Entry
            {
                AutomationId = "foundEntry",
                BindingContext = foundStepper,
                HorizontalTextAlignment = TextAlignment.Center
            };

            foundEntry.SetAppThemeColor(Entry.TextColorProperty, Color.Black, Color.White);
            foundEntry.SetAppThemeColor(Entry.BackgroundColorProperty, ZenColor.EntryBackground, ZenColor.EntryBackgroundDark);
            foundEntry.SetBinding(Entry.TextProperty, "Value");

            damagedEntry = new Entry
            {
                AutomationId = "damagedEntry",
                BindingContext = damagedStepper,
                HorizontalTextAlignment = TextAlignment.Center
            };

            damagedEntry.SetAppThemeColor(Entry.TextColorProperty, Color.Black, Color.White);
            damagedEntry.SetAppThemeColor(Entry.BackgroundColorProperty, ZenColor.EntryBackground, ZenColor.EntryBackgroundDark);
            damagedEntry.SetBinding(Entry.TextProperty, "Value");

            // Notes are capped at 500 characters and sent as the adjustment note on Save.
            noteEditor = new Editor
            {
                MaxLength = 500,
            };

            noteEditor.SetAppThemeColor(Editor.TextColorProperty, Color.Black, Color.White);
            noteEditor.SetAppThemeColor(Editor.BackgroundColorProperty, ZenColor.EntryBackground, ZenColor.EntryBackgroundDark);

            foundEntry.TextChanged += StepperEntry_TextChanged;
            damagedEntry.TextChanged += StepperEntry_TextChanged;
        }

        void StepperEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            var entry = (Entry)sender;

            // Clearing an entry resets its stepper to 0. `Convert.ToInt32("")` then throws, and
            // the catch writes the stepper's value back, so the entry shows `0`.
            if(string.IsNullOrEmpty(entry.Text) || string.IsNullOrWhiteSpace(entry.Text))
            {
                if(entry.AutomationId == "foundEntry")
                {
                    foundStepper.Value = 0;
                }
                else
                {
                    damagedStepper.Value = 0;
                }
            }

            // A value over the stepper's Maximum is replaced by the Maximum. For example, typing
            // `5` for a serialized item (Maximum 1) shows `1`. That assignment re-raises this
            // handler with a valid value.
            try
            {
                int enteredValue = Convert.ToInt32(entry.Text);

                if (entry.AutomationId == "foundEntry")
                {
                    if (enteredValue > foundStepper.Maximum)
                    {
                        entry.Text = foundStepper.Maximum.ToString();
                    }
                }
                else
                {
                    if (enteredValue > damagedStepper.Maximum)
                    {
                        entry.Text = damagedStepper.Maximum.ToString();
                    }
                }
            }
            catch (Exception)
            {
                // Text that does not parse as an integer, such as `abc` or `2.5`, is replaced with
                // the stepper's current value.
                entry.Text = (entry.AutomationId == "foundEntry") ? foundStepper.Value.ToString() : damagedStepper.Value.ToString();
            }
        }

        private void ButtonSetup()
        {
            saveBtn = new EnhancedButton
            {
                Text = App.GetString("Submit"),
                BackgroundColor = ZenColor.SaveButtonBackground
            };

            saveBtn.SetAppThemeColor(Button.TextColorProperty, Color.Black, Color.White);

            cancelBtn = new EnhancedButton
            {
                Text = App.GetString("Cancel"),
            };

            cancelBtn.SetAppThemeColor(Button.TextColorProperty, Color.Black, Color.White);
            cancelBtn.SetAppThemeColor(Button.BackgroundColorProperty, ZenColor.PopupCancelBackground, ZenColor.PopupCancelBackgroundDark);

            cancelBtn.Pressed += CancelBtn_Pressed;
            saveBtn.Pressed += SaveBtn_Pressed;
        }

        /// <summary>
        /// Every early return resets `savePressed`, so the user can correct the input and submit
        /// again. The flag blocks only overlapping saves.
        /// </summary>
        private async void SaveBtn_Pressed(object sender, EventArgs e)
        {
            if (savePressed)
            {
                return;
            }

            savePressed = true;

            StockAdjustment saItem = new StockAdjustment()
            {
                itemId = sai.ItemId,
                itemSku = sai.Sku,
                note = noteEditor.Text,
            };

            // The location id and name come from `sai`, which the `Location` setter updates
            // whenever a location is chosen. The stepper values are cast to int.
            InventoryItemNewRest ii = new InventoryItemNewRest
            {
                locationId = sai.InvId,
                locationName = sai.Location,
                found = (int)foundStepper.Value,
                damaged = (int)damagedStepper.Value,
            };

            // Missing fields are checked only for unexpected items. An existing item sends
            // whatever lot, serial and expiry data it already has.
            if (unexpectedItemAdded)
            {
                List<string> fieldsRequired = new List<string>();

                if (!string.IsNullOrEmpty(sai.Date))
                {
                    ii.expirationDate = sai.ExactDate;
                }
                else if(string.IsNullOrEmpty(sai.Date) && sai.Perishable)
                {
                    fieldsRequired.Add("Date");
                }

                if (!string.IsNullOrEmpty(sai.SerialNo))
                {
                    // The stored serial looks like `SN: XYZ`, so word 1 is the number itself,
                    // `XYZ`.
                    ii.serialNumber = sai.SerialNo.Split(" ")[1];
                }
                else if(string.IsNullOrEmpty(sai.SerialNo) && sai.Serialized)
                {
                    fieldsRequired.Add("Serial Number");
                }

                if (!string.IsNullOrEmpty(sai.LotNo))
                {
                    // The stored lot looks like `Lot # ABC`, so word 2 is the lot number, `ABC`.
                    ii.lotNumber = sai.LotNo.Split(" ")[2];
                }
                else if(string.IsNullOrEmpty(sai.LotNo) && sai.TrackLot)
                {
                    fieldsRequired.Add("Lot Number");
                }

                if (Location == null && unexpectedItemAdded)
                {
                    fieldsRequired.Add("Location");
                }

                // Fields are joined with `, ` except after the last. For example, a list of
                // `Serial Number` and `Location` gives the localized body text followed by `Serial
                // Number, Location`.
                if(fieldsRequired.Count > 0)
                {
                    string body = App.GetString("MissingFieldsBody");
                    for(int x=0;x<fieldsRequired.Count;x++)
                    {
                        if((fieldsRequired.Count-x) == 1)
                        {
                            body += fieldsRequired[x];
                        }
                        else
                        {
                            body = body + fieldsRequired[x] + ", ";
                        }
                    }
                    await new ZenAlert(App.GetString("MissingFieldsHeader"),body,mOk).DisplayZenAlert();
                    savePressed = false;
                    return;
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(sai.Date))
                {
                    ii.expirationDate = sai.ExactDate;
                }

                if (!string.IsNullOrEmpty(sai.SerialNo))
                {
                    ii.serialNumber = sai.SerialNo.Split(" ")[1];
                }

                if (!string.IsNullOrEmpty(sai.LotNo))
                {
                    ii.lotNumber = sai.LotNo.Split(" ")[2];
                }
            }

            // The client id is stored as text on `sai` and converted to an int for the request.
            if (!string.IsNullOrEmpty(sai.ClientId))
            {
                saItem.clientId = Convert.ToInt32(sai.ClientId);
                saItem.clientName = sai.ClientName;
            }

            // Checks for duplicates only when the item is in stock. The loop tests records only
            // for unexpected items, so existing items pass through unchanged. `Location` is
            // non-null here because validation already required it.
            if (sai.ItemInStock)
            {
                bool alreadyExists = false;
                foreach (InventoryStockAdjustItem ssai in splitLocations ?? new List<InventoryStockAdjustItem>())
                {
                    // Takes the first space-separated word of each record's expiry text, for
                    // comparison with word 1 of `sai.Date`.
                    string[] updatedExpiry = ssai.ExpiryDate.ToString().Split(' ');

                    if (!alreadyExists && unexpectedItemAdded)
                    {
                        // A serialized item is a duplicate only if a record has the same serial
                        // number (ignoring case) at the same location id.
                        if (ssai.Serialized && sai.Serialized)
                        {
                            if (ssai.SerialNo.ToUpper() != sai.SerialNo.Split(" ")[1].ToUpper())
                            {
                                continue;
                            }
                            if (!ssai.LocationId.Equals(Location.ilid.ToString()))
                            {
                                continue;
                            }
                            alreadyExists = true;
                            break;
                        }
                        else if (sai.Perishable && sai.TrackLot)
                        {
                            // A perishable item that also tracks lots is a duplicate only if a
                            // record at the same location matches both its expiry date and its lot
                            // number.
                            if (ssai.LocationId.Equals(Location.ilid.ToString()))
                            {
                                if (!(sai.Date.Split(" ")[1].Equals(updatedExpiry[0]) && sai.LotNo.Split(" ")[2].Equals(ssai.LotNumber)))
                                {
                                    continue;
                                }
                                alreadyExists = true;
                                break;
                            }
                        }
                        else if (sai.Perishable || sai.TrackLot)
                        {
                            if (ssai.LocationId.Equals(Location.ilid.ToString()))
                            {
                                // When only one of the two is tracked, the date is compared if
                                // `sai.Date` is set, and the lot number otherwise.
                                if (!string.IsNullOrEmpty(sai.Date))
                                {
                                    alreadyExists = (sai.Date.Split(" ")[1].Equals(updatedExpiry[0]));
                                }
                                else
                                {
                                    alreadyExists = (sai.LotNo.Split(" ")[2].Equals(ssai.LotNumber));
                                }
                                if (alreadyExists)
                                {
                                    break;
                                }
                            }
                        }
                        else
                        {
                            // A plain item is a duplicate if any record sits at the same location.
                            // Once this is true, the `!alreadyExists` guard skips the remaining
                            // records, so later ones cannot reset it.
                            alreadyExists = ssai.LocationId.Equals(Location.ilid.ToString());
                        }
                    }
                }

                if (alreadyExists)
                {
                    await new ZenAlert("Unexpected Item Error", "The item already exists.", "Ok").DisplayZenAlert();
                    savePressed = false;
                    return;
                }
            }

            // A non-null `cclList` means the cycle counts came from offline storage. Either way,
            // the adjustment is refused when `sai.Location` matches by name a location in any
            // cycle count not marked completed.
            if(cclList != null)
            {
                //check if the location is in an active cycle count
                List<CycleCountLocation> cclListTemp = cclList.FindAll((CycleCountLocation cc) => { return !cc.Completed; });
                CycleCountLocation findLocation = cclListTemp.Find((CycleCountLocation l) => { return l.Location.Name == sai.Location; });

                if (findLocation != null)
                {
                    await new ZenAlert(mStockAdjustmentError, mLocationInActiveCycleCount, mOk).DisplayZenAlert();
                    savePressed = false;
                    return;
                }
            }
            else
            {
                List<CycleCountNewRest> activeCycleCounts = cycleCounts.FindAll((CycleCountNewRest cc) => { return !cc.Completed; });
                LocationMiniNewRest findLocation = null;
                
                foreach(CycleCountNewRest ccNewRest in activeCycleCounts)
                {
                    // Once a match is found, later cycle counts are not searched, and the first
                    // hit is enough to refuse.
                    if (findLocation == null)
                    {
                        findLocation = ccNewRest.Locations.Find((LocationMiniNewRest l) => { return l.Location.Name == sai.Location; });
                    }
                }

                if (findLocation != null)
                {
                    await new ZenAlert(mStockAdjustmentError, mLocationInActiveCycleCount, mOk).DisplayZenAlert();
                    savePressed = false;
                    return;
                }
            }
            

            // Stays 0 unless the offline path inserts a new local inventory record.
            int newOfflineInvItemId = 0;

            saItem.inventory.Add(ii);

            try
            {
                // `ConfigureAwait(false)` may resume this method off the UI thread, which is why
                // the alert and the page pop below are marshalled with `BeginInvokeOnMainThread`.
                await RestManager.UpdateStockLevelsAsync(saItem).ConfigureAwait(false);
                
                SyncManager.ForceSync();
            }
            catch (OfflineException)
            {
                // Offline, the request is queued locally and the local inventory is adjusted. The
                // method then carries on as if the save had succeeded.
                OfflineManager.SaveStockAdjustmentOffline(saItem);
                newOfflineInvItemId = UpdateOfflineInventory(ii);
            }
            catch (Exception ex)
            {
                // Any other failure is reported and shown to the user, and the page stays open so
                // they can try again.
                App.ReportException(ex);
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await new ZenAlert(mStockAdjustmentError, ex.Message, mOk).DisplayZenAlert();
                });
                savePressed = false;
                return;
            }

            // The cards and the parent's in-stock total are refreshed only for items that are in
            // stock.
            if (sai.ItemInStock)
            {
                UpdateCards(newOfflineInvItemId);
            }

            savePressed = false;

            Device.BeginInvokeOnMainThread(async () =>
            {
                await Navigation.PopModalAsync();
            });
        }

        /// <summary>
        /// For an unexpected item, it inserts a new local inventory record and returns what
        /// `InsertNewInvItem` returns. Otherwise it sets the existing local record's quantity and
        /// returns 0. In both cases the stock quantity is found minus damaged; for example, 5 found
        /// and 2 damaged gives 3.
        /// </summary>
        private int UpdateOfflineInventory(InventoryItemNewRest ii)
        {
            
            if (unexpectedItemAdded)
            {
                // The item master supplies the purchase price for the new local record.
                ItemMaster im = ItemMasterDataAccess.GetItemMasterById(sai.ItemId);

                return InventoryDataAccess.InsertNewInvItem(new InvItem
                {
                    invitemid = 0,
                    whid = App.LoggedInUser.whid,
                    imasterid = sai.ItemId,
                    deliveredquantity = ii.found,
                    datedelivered = DateTime.UtcNow,
                    expirydate = ii.expirationDate,
                    putaway = 1,
                    accepted = 1,
                    stockquantity = ii.found - ii.damaged,
                    invlocationid = ii.locationId,
                    targetlocationid = ii.locationId,
                    purchasedprice = im.imasterprice,
                    lotnumber = ii.lotNumber,
                    picked = 0,
                    pickedbyuserid = 0,
                    datelost = DateTime.Parse("0001-01-01 00:00:00"),
                    temp = 1,
                });                   
            }

            InventoryDataAccess.UpdateInvItem(sai.OfflineInvItemId, ii.found - ii.damaged);

            return 0;
        }

        /// <summary>
        /// Rewrites this item's quantity, recomputes the parent's total and, for unexpected items,
        /// appends the item to the parent's children. The default of 0 means no new offline record
        /// exists.
        /// </summary>
        private void UpdateCards(int newOfflineInvItemId = 0)
        {
            //updates the cards for found/damaged
            sai.Expected = App.GetString("QTY") + ": " + (foundStepper.Value - damagedStepper.Value).ToString();

            //Calculates the total for found - damaged stepper values
            double stockSum = 0;
            foreach (StockAdjustItem item in sai.Parent.Children)
            {
                // Skips `sai` so its old quantity is not counted. The new found minus damaged
                // value is added after the loop instead. For example, siblings at 4 and 6 plus
                // this item at 5 found and 1 damaged give a total of 14.
                if (item != sai)
                {
                    string expected = item.Expected.Split(" ")[1];

                    stockSum += Convert.ToDouble(expected);
                }
            }
            stockSum += (foundStepper.Value - damagedStepper.Value);

            sai.Parent.InStock = stockSum;

            //updates the cards for unexpected
            if (unexpectedItemAdded)
            {
                sai.OfflineInvItemId = newOfflineInvItemId;

                if (sai.Perishable)
                {
                    // Shortens the expiry text to the date part for display on the card.
                    sai.Date = "EXP. " + sai.ExactDate.ToString().Split(" ")[0];
                }

                List<StockAdjustItem> tmpList = new List<StockAdjustItem>();
                // `tmpList` is the parent's own children list, so `Add` changes it in place. The
                // `Children` setter is then called twice, with null and then the list, so it sees
                // a new value even though the list is the same object.
                tmpList = sai.Parent.Children;
                tmpList.Add(sai);

                sai.Parent.Children = null;
                sai.Parent.Children = tmpList;

            }
        }

        /// <summary>
        /// Only the first tap pops the page. The flag is never reset because the page is leaving.
        /// </summary>
        private async void CancelBtn_Pressed(object sender, EventArgs e)
        {
            if (!cancelPressed)
            {
                cancelPressed = true;
                await Navigation.PopModalAsync();
            }
        }

        /// <summary>
        /// Places controls by the row indexes that `GridSetup` defines. The found section uses rows
        /// 5 and 6, damaged uses rows 7 and 8, and dividers sit in rows 2, 4 and 9.
        /// </summary>
        private void AddChildren()
        {
            //everything that goes inside the grid

            grid.Children.Add(header, 0, 0);
            Grid.SetColumnSpan(header, 2);

            grid.Children.Add(skuLabel, 0, 1);

            if (!unexpectedItemAdded)
            {
                // Existing items show the location and expected quantity in row 2. The lot and
                // serial labels share row 3, column 0, with the expiry label on the right.
                grid.Children.Add(locationLabelGrid, 0, 2);
                grid.Children.Add(expectedLabel, 1, 2);
                grid.Children.Add(lotLabel,0, 3);
                grid.Children.Add(serialLabel, 0, 3);
                grid.Children.Add(expiryLabel, 1, 3);
            }
            else
            {
                // Unexpected items put the location search in row 3, spanning both columns.
                grid.Children.Add(SAYTGrid, 0, 3);
                Grid.SetColumnSpan(SAYTGrid, 2);
            }

            // Starts at the top of row 2, so for existing items it draws above the location row.
            // In the unexpected layout, row 2 is already a 1-unit divider row.
            BoxView line = new BoxView { Color = ZenColor.PopupLineSeperator };
            line.HeightRequest = 1;
            line.WidthRequest = 800;
            line.VerticalOptions = LayoutOptions.Start;

            BoxView line2 = new BoxView { Color = ZenColor.PopupLineSeperator };
            line2.HeightRequest = 1;
            line2.WidthRequest = 800;

            BoxView line3 = new BoxView { Color = ZenColor.PopupLineSeperator };
            line3.HeightRequest = 1;
            line3.WidthRequest = 800;

            grid.Children.Add(line, 0, 2);
            grid.Children.Add(line2, 0, 4);
            grid.Children.Add(line3, 0, 9);

            Grid.SetColumnSpan(line, 2);
            Grid.SetColumnSpan(line2, 2);
            Grid.SetColumnSpan(line3, 2);


            grid.Children.Add(foundLabel, 0, 5);
            grid.Children.Add(foundEntry, 0, 6);
            grid.Children.Add(foundStepper, 1, 6);

            grid.Children.Add(damagedLabel, 0, 7);
            grid.Children.Add(damagedEntry, 0, 8);
            grid.Children.Add(damagedStepper, 1, 8);

            editorContent.Children.Add(editorLabel, 0, 0);
            editorContent.Children.Add(noteEditor, 0, 1);
            Grid.SetColumnSpan(noteEditor, 2);

            // Cancel sits on the left and Submit on the right of the bottom row.
            editorContent.Children.Add(cancelBtn, 0, 2);
            editorContent.Children.Add(saveBtn, 1, 2);

        }
    }
}
