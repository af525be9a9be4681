/*
 * Renders one order row of a pick list as a six-column grid with these columns: order number
 * (optionally with a partial-allocation icon), date, customer name, ordered count, picked count
 * and a progress bar. The three middle columns are shown, or collapsed to zero width, from
 * PickingPage.ScreenMode when the cell is built. Later PickListLandscape and PickListPortrait
 * messages change them again. Counts and progress come either from the bound Order in OnAppearing
 * or from the _AsyncAction task in LoadItemDataListAsync. Both paths record a fully progressed
 * order in one of PickingPage's completion lists.
 */
using Pelviria.Rest;
using Xamarin.Forms;
using System;
using Pelviria.Data;
using System.Threading.Tasks;
using System.Runtime;

namespace Pelviria.Elements
{
    public class PickDataListCell : ViewCell
    {
        /// <summary>
        /// Supplies the counts read by LoadItemDataListAsync and must be assigned before that
        /// method runs; awaiting a null task throws, and the catch there reports it.
        /// </summary>
        protected Task<OrderCount> _AsyncAction;
        public DataListCellLabel colOne;
        public DataListCellLabel colTwo;
        public DataListCellLabel colThree;
        public DataListCellLabel colFour;
        public DataListCellLabel colFive;
        /// <summary>
        /// Partial-allocation icon; it is placed beside colOne only when partial orders are
        /// enabled, and its visibility comes from Order.PartiallyAllocated in OnAppearing.
        /// </summary>
        public Image colSeven;
        public ColorProgressBar colSix;
        /// <summary>
        /// Wraps column 0 so it can carry its own padding; cvTwo does the same for the progress bar
        /// in column 5.
        /// </summary>
        public ContentView cv;
        public ContentView cvTwo;

        public PickDataListCell() : base()
        {
            // Six equal star columns: 0 order number, 1 date, 2 customer, 3 ordered count, 4
            // picked count, 5 progress; indices 2 to 4 are the ones collapsed in portrait.
            var cellMainGrid = new DataListCellGrid
            {
                ColumnDefinitions = new ColumnDefinitionCollection()
        {
            new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)},
            new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)},
            new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)},
            new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)},
            new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)},
            new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)}
        }
            };
            cellMainGrid.SetAppThemeColor(VisualElement.BackgroundColorProperty, ZenColor.ListCellBackgroundEven, ZenColor.ListCellBackgroundEvenDark);
            colOne = new DataListCellLabel();
            colTwo = new DataListCellLabel();
            colThree = new DataListCellLabel();
            colFour = new DataListCellLabel();
            colFive = new DataListCellLabel();
            colSeven = new Image { IsVisible = false, Source = "PartialAllocationErrorOrange.png" };
            colSix = new ColorProgressBar { BarColor = ZenColor.ListProgressBar };
            colOne.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);
            colTwo.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);
            colThree.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);
            colFour.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);
            colFive.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);
            colOne.SetAppThemeColor(VisualElement.BackgroundColorProperty, ZenColor.ListCellBackgroundEven, ZenColor.ListCellBackgroundEvenDark);
            colTwo.SetAppThemeColor(VisualElement.BackgroundColorProperty, ZenColor.ListCellBackgroundEven, ZenColor.ListCellBackgroundEvenDark);
            colThree.SetAppThemeColor(VisualElement.BackgroundColorProperty, ZenColor.ListCellBackgroundEven, ZenColor.ListCellBackgroundEvenDark);
            colFour.SetAppThemeColor(VisualElement.BackgroundColorProperty, ZenColor.ListCellBackgroundEven, ZenColor.ListCellBackgroundEvenDark);
            colFive.SetAppThemeColor(VisualElement.BackgroundColorProperty, ZenColor.ListCellBackgroundEven, ZenColor.ListCellBackgroundEvenDark);
            // Any ScreenMode other than PickListPortrait, including null, shows all six columns. A
            // zero star width gives a column no space, so in portrait the three remaining columns
            // each take a third of the row.
            if (PickingPage.ScreenMode != null && PickingPage.ScreenMode == "PickListPortrait")
            {
                colThree.IsVisible = false;
                colFour.IsVisible = false;
                colFive.IsVisible = false;
                cellMainGrid.ColumnDefinitions[2].Width = new GridLength(0, GridUnitType.Star);
                cellMainGrid.ColumnDefinitions[3].Width = new GridLength(0, GridUnitType.Star);
                cellMainGrid.ColumnDefinitions[4].Width = new GridLength(0, GridUnitType.Star);
            }
            else
            {
                colThree.IsVisible = true;
                colFour.IsVisible = true;
                colFive.IsVisible = true;
                cellMainGrid.ColumnDefinitions[2].Width = new GridLength(1, GridUnitType.Star);
                cellMainGrid.ColumnDefinitions[3].Width = new GridLength(1, GridUnitType.Star);
                cellMainGrid.ColumnDefinitions[4].Width = new GridLength(1, GridUnitType.Star);
            }

            var prioritystack = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center };
            prioritystack.Children.Add(colOne);
            prioritystack.Children.Add(colSeven);
            cv = new ContentView();
            // With partial orders enabled, the icon sits to the right of the order number in a
            // horizontal stack. Otherwise colOne alone fills the cell and colSeven is never on
            // screen, though OnAppearing still sets its visibility.
            if (App.Settings.enablepartialorders == 1)
            {
                cv.Content = prioritystack;
            }
            else
            {
                cv.Content = colOne;
            }
            cv.Padding = new Thickness(10, 0, -2, 0);
            cellMainGrid.ColumnSpacing = 0;
            cellMainGrid.RowSpacing = 0;


            cvTwo = new ContentView();
            colSix.VerticalOptions = LayoutOptions.Center;
            cvTwo.Content = colSix;
            cvTwo.Padding = new Thickness(0, 0, 5, 0);

            colOne.SetBinding(Label.TextProperty, "OrderNumber");
            colTwo.SetBinding(Label.TextProperty, $"{"OrderedDate":MM/dd/yyyy}");
            colThree.SetBinding(Label.TextProperty, "CustomerFullName");
            cellMainGrid.Children.Add(cv, 0, 0);
            cellMainGrid.Children.Add(colTwo, 1, 0);
            cellMainGrid.Children.Add(colThree, 2, 0);
            cellMainGrid.Children.Add(colFour, 3, 0);
            cellMainGrid.Children.Add(colFive, 4, 0);
            cellMainGrid.Children.Add(cvTwo, 5, 0);
            View = cellMainGrid;


            // These handlers repeat the constructor's show/hide and width changes, so cells that
            // already exist switch layout when PickingPage sends an orientation message.
            MessagingCenter.Subscribe<PickingPage>(this, "PickListLandscape", (sender) =>
            {
                colThree.IsVisible = true;
                colFour.IsVisible = true;
                colFive.IsVisible = true;
                cellMainGrid.ColumnDefinitions[2].Width = new GridLength(1, GridUnitType.Star);
                cellMainGrid.ColumnDefinitions[3].Width = new GridLength(1, GridUnitType.Star);
                cellMainGrid.ColumnDefinitions[4].Width = new GridLength(1, GridUnitType.Star);
            });
            MessagingCenter.Subscribe<PickingPage>(this, "PickListPortrait", (sender) =>
            {
                colThree.IsVisible = false;
                colFour.IsVisible = false;
                colFive.IsVisible = false;
                cellMainGrid.ColumnDefinitions[2].Width = new GridLength(0, GridUnitType.Star);
                cellMainGrid.ColumnDefinitions[3].Width = new GridLength(0, GridUnitType.Star);
                cellMainGrid.ColumnDefinitions[4].Width = new GridLength(0, GridUnitType.Star);
            });

        }
        protected override void OnAppearing()
        {
            base.OnAppearing();

            Order order = (Order)this.BindingContext;
            colSeven.IsVisible = order.PartiallyAllocated;
            double shipped = order.PickedCount;
            double dropShip = order.DropShipCount;
            double DataCount = order.OrderedCount;
            colFour.Text = DataCount.ToString();
            colFive.Text = shipped.ToString();
            // The guard tests picked alone, so drop-ship units count only once at least one unit
            // is picked. Example: picked 3, drop-ship 1, ordered 8 gives 4 / 8 = 0.5; picked 0
            // with drop-ship 5 gives 0. An ordered count of 0 with picked above 0 divides by zero
            // in double arithmetic, giving infinity rather than an exception.
            if (shipped > 0)
            {
                colSix.Progress = (shipped + dropShip) / DataCount;
            }
            else
            {
                colSix.Progress = 0;
            }

            // Only exact equality with 1 counts as complete. A customer order (CustomerOrderId >
            // 0) goes to percentComplete; any other order is treated as a transfer and goes to
            // transferPercentComplete under its TransferOrderId.
            if (colSix.Progress == 1)
            {
                OrderProgress progress = new OrderProgress();
                if (order.CustomerOrderId > 0)
                {
                    progress.OrderId = order.CustomerOrderId;
                    progress.IsCompleted = 1;
                    PickingPage.percentComplete.Add(progress);
                }
                else
                {
                    progress.OrderId = order.TransferOrderId;
                    progress.IsCompleted = 1;
                    PickingPage.transferPercentComplete.Add(progress);
                }
            }
            }
        public async Task LoadItemDataListAsync()
        {
            try
            {
                // ConfigureAwait(false) lets the continuation run off the UI thread, which is why
                // every control update below is queued onto the main thread.
                var counts = await _AsyncAction.ConfigureAwait(false);

                // Code in this queued lambda runs later on the main thread, outside the
                // surrounding try; only a faulted or missing _AsyncAction reaches the catch.
                Device.BeginInvokeOnMainThread(() =>
                {
                    // A null result is shown as an empty order: both counts display 0 and progress
                    // stays 0.
                    if (counts == null)
                        counts = new OrderCount() { AllocatedCount = 0, DropShipCount = 0, NonMaterialCount = 0, OrderedCount = 0, PickedCount = 0, ShippedCount = 0 };

                    colFour.Text = counts.OrderedCount.ToString();
                    colFive.Text = counts.PickedCount.ToString();
                    if (counts.PickedCount != 0)
                    {
                        colSix.Progress = (counts.PickedCount + counts.DropShipCount) / counts.OrderedCount;
                    }
                    else
                    {
                        colSix.Progress = 0;
                    }

                    if (colSix.Progress == 1)
                    {
                        Order order = (Order)this.BindingContext;
                        OrderProgress progress = new OrderProgress();
                        // Unlike OnAppearing, a missing Order is tolerated here: the bar still
                        // shows complete, but no progress entry is recorded.
                        if (order != null)
                        {
                            if (order.CustomerOrderId > 0)
                            {
                                progress.OrderId = order.CustomerOrderId;
                                progress.IsCompleted = 1;
                                PickingPage.percentComplete.Add(progress);
                            }
                            else
                            {
                                progress.OrderId = order.TransferOrderId;
                                progress.IsCompleted = 1;
                                PickingPage.transferPercentComplete.Add(progress);
                            }
                        }
                    }
                });


            }
            catch (Exception ex)
            {
                
                // On failure the cell keeps whatever counts and progress OnAppearing last set.
                App.ReportException(ex);
            }

        }
    }
}
