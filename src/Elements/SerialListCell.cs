/*
 * Displays one serial number per row, with an X button that runs the row's remove command and
 * passes the serial number as its parameter; the row's values come from a SerialViewModelContainer
 * set as the binding context.
 */
using Xamarin.Forms;

namespace Pelviria.Elements
{
    public class SerialListCell : ViewCell
    {
        DataListCellLabel serialCol;
        DialogButton removeBtn;

        public SerialListCell()
        {
            // Four fifths of the width go to the serial, one fifth to the button.
            var grid = new DataListCellGrid
            {
                ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                    }
            };

            serialCol = new DataListCellLabel();
            serialCol.SetAppThemeColor(VisualElement.BackgroundColorProperty, ZenColor.PageBackground, ZenColor.PageBackgroundDark);
            serialCol.SetBinding(ClassIdProperty, "SVM.SerialNumber");
            grid.Children.Add(serialCol, 0, 0);

            removeBtn = new DialogButton("X");
            grid.Children.Add(removeBtn, 1, 0);
            View = grid;
        }

        /// <summary>
        /// Values are copied whenever the binding context changes, including when a recycled cell
        /// receives a new item; a null context leaves the previous values in place.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            var serialItem = (SerialViewModelContainer)BindingContext;

            if (serialItem != null)
            {
                serialCol.Text = serialItem.SVM.SerialNumber;
                removeBtn.CommandParameter = serialItem.SVM.SerialNumber;
                removeBtn.Command = serialItem.SVM.RemoveSerialCommand;
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }
    }
}
