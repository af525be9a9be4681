using System;
using Xamarin.Forms;

namespace Pelviria.Elements
{
    public class PickerEntry : Entry
    {
        /// <summary>
        /// The largest amount allowed. Typed text above it is cut back to Max, and the cut sets
        /// ShowAlertForAmountPicked so the dialog asks to confirm the amount before saving; the
        /// dialogs clear the flag once they have asked.
        /// </summary>
        public double Max { get; set; }
        public bool ShowAlertForAmountPicked { get; set; }

        /// <summary>
        /// Only useDecimal selects the numeric keyboard; otherwise the default keyboard is used, so
        /// the format check below is what keeps text numeric.
        /// </summary>
        public PickerEntry(bool useDecimal = false)
        {
            if(useDecimal)
                Keyboard = Keyboard.Numeric;
            else
                Keyboard = Keyboard.Create(KeyboardFlags.None);
            // Five characters caps the quantity at 99999 for whole numbers.
            MaxLength = 5;
            Text = "0";
            TextChanged += CheckFormat;
        }

        private void CheckFormat(object sender, TextChangedEventArgs e)
        {
            PickerEntry entry = (PickerEntry)sender;
            double result;
            try
            {
                // Empty or whitespace text is reset to "0", so the field never stays blank.
                if (!string.IsNullOrWhiteSpace(entry.Text) && !string.IsNullOrEmpty(entry.Text))
                {
                    result = Convert.ToDouble(entry.Text);
                    if (result < 0)
                    {
                        Text = "0";
                    }
                    else if (result > Max)
                    {
                        Text = Max.ToString();
                        ShowAlertForAmountPicked = true;
                    }
                }
                else
                {
                    Text = "0";
                }
            }
            catch (Exception ex)
            {
                // Text that cannot be parsed reverts to the previous value when a character was
                // removed; on a typed character, a lone "-" or ".", or no previous text, it resets
                // to "0".
                if (e.OldTextValue == null || e.NewTextValue.Length > e.OldTextValue.Length || e.NewTextValue == "-" || e.NewTextValue == ".")
                {
                    Text = "0";
                }
                else
                {
                    Text = e.OldTextValue;
                }
            }
        }
    }
}
