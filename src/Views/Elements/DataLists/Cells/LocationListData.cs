using Xamarin.Forms;

namespace Pelviria.Views.Elements.DataLists.Cells
{
    /// <summary>
    /// Row model for the location combo box. Only BackgroundColor raises PropertyChanged, so it is
    /// the one property a bound row updates live.
    /// </summary>
    public class LocationListData : System.ComponentModel.INotifyPropertyChanged
    {
        private Color bgColor;
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        public int LocationID { get; set; }
        public string LocationName { get; set; }
        public Color TextColor { get; set; }

        public Color BackgroundColor {
            get { return bgColor; }

            set
            {
                if (bgColor == value) return;
                bgColor = value;
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(BackgroundColor)));
            }
        }
    }
}
