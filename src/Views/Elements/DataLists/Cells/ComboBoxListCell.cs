/*
 * Row model and list cell for a selectable text list. Each ComboBoxListData item supplies RowText
 * and a BackgroundColor. ComboBoxListCell shows both in one centered label through bindings by
 * property name, so changing an item's BackgroundColor recolors its row.
 */
using Xamarin.Forms;

namespace Pelviria.Views.Elements.DataLists.Cells
{
    public class ComboBoxListData : System.ComponentModel.INotifyPropertyChanged
    {
        private Color bgColor;
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        public string RowText { get; set; }
        public int Id { get; set; }
               
        public Color BackgroundColor { 
            get { return bgColor; }

            set
            {
                // Returns early on an equal color, so setting the same color again raises no
                // PropertyChanged and bound labels are not updated.
                if (bgColor == value) return;
                bgColor = value;
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(BackgroundColor)));
            }
        
        }
    }

    class ComboBoxListCell : ViewCell
    {
        Grid _Grid;
        Label label;
        public ComboBoxListCell()
        {
            _Grid = new Grid();
            label = new Label();
            // Binding paths are plain strings resolved against the cell's BindingContext, so
            // renaming the model properties breaks them without a compile error.
            label.SetBinding(Label.TextProperty,"RowText");
            label.SetAppThemeColor(
                  Label.TextColorProperty,
                  Color.Black, 
                  Color.White);
            
            label.SetBinding(Label.BackgroundColorProperty, "BackgroundColor");
            
            label.SetValue(Label.HorizontalTextAlignmentProperty, TextAlignment.Center);
            label.SetValue(Label.VerticalTextAlignmentProperty, TextAlignment.Center);
            label.SetValue(Label.FontSizeProperty, 16);
                        
            _Grid.Children.Add(label);
            View = _Grid;
        }
    }
}
