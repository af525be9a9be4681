/*
 * Combines a numeric entry with + and - labels beneath it that step the value by one when tapped;
 * both labels share one tap recognizer, and the handler tells them apart by their Text. Widths are
 * set from the display's pixel size and orientation each time the view is sized, with smaller
 * values for a 1280 × 720 display. Because the entry's own text-changed check clamps values,
 * stepping above its Max is cut back to Max and flags the amount, while decrementing stops at
 * zero.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Pelviria.Elements;

namespace Pelviria.Views
{
    public class ItemPicker : ContentView
    {
        //Variables
        PickerEntry pickerEntry;
        Label incrementer, decrementer;
        double deviceHeight, deviceWidth;
        StackLayout pickerStack;

        //Public methods
        public PickerEntry PickerEntry
        {
            get
            {
                return pickerEntry;
            }
        }
        public Label IncrementButton
        {
            get
            {
                return incrementer;
            }
        }
        public Label DecrementButton
        {
            get
            {
                return decrementer;
            }
        }
        
        /// <summary>
        /// includeDecimals is passed to PickerEntry, which uses it to choose the numeric keyboard.
        /// </summary>
        public ItemPicker(bool includeDecimals = false)
        {
            pickerEntry = new PickerEntry(useDecimal: includeDecimals);
            incrementer = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End,
                HeightRequest = 35,
                Text = "+",
                FontSize = 20,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
            };
            incrementer.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);
            incrementer.SetAppThemeColor(Label.BackgroundColorProperty, ZenColor.CancelButtonBackground, ZenColor.PopupCancelBackgroundDark);
            decrementer = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                HeightRequest = 35,
                Text = "-",
                FontSize = 20,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
            };
            decrementer.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);
            decrementer.SetAppThemeColor(Label.BackgroundColorProperty, ZenColor.CancelButtonBackground, ZenColor.PopupCancelBackgroundDark);
            pickerStack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 2,
                Children =
                {
                    pickerEntry,
                    new StackLayout
                    {
                        VerticalOptions = LayoutOptions.Center,
                        HorizontalOptions = LayoutOptions.Center,
                        Orientation = StackOrientation.Horizontal,
                        Children =
                        {
                            incrementer,
                            decrementer,
                        }
                    }
                }
            };
            // One recognizer serves both labels, and Picker_Modifier reads the sender's Text to
            // choose + or -, so changing either label's Text changes what it does.
            TapGestureRecognizer picker_Modifier = new TapGestureRecognizer();
            picker_Modifier.Tapped += Picker_Modifier;
            incrementer.GestureRecognizers.Add(picker_Modifier);
            decrementer.GestureRecognizers.Add(picker_Modifier);
            Content = pickerStack;
        }
        /// <summary>
        /// Runs on every size allocation and reads MainDisplayInfo in pixels, not this view's width
        /// and height. Portrait means height &gt; width: a display 1280 high and 720 wide gets
        /// entry 195 and buttons 55, while one 1920 high and 1080 wide gets 225 and 80. In
        /// landscape the widths are 300/55 or 375/80. Portrait aligns the stack to the start;
        /// landscape centres it.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            Device.BeginInvokeOnMainThread(() =>
            {
                deviceHeight = DeviceDisplay.MainDisplayInfo.Height;
                deviceWidth = DeviceDisplay.MainDisplayInfo.Width;
                if(deviceHeight > deviceWidth)
                {
                    pickerEntry.WidthRequest = deviceHeight == 1280 && deviceWidth == 720 ? 195 : 225;
                    incrementer.WidthRequest = deviceHeight == 1280 && deviceWidth == 720 ? 55 : 80;
                    decrementer.WidthRequest = deviceHeight == 1280 && deviceWidth == 720 ? 55 : 80;
                    pickerStack.HorizontalOptions = LayoutOptions.Start;
                }
                else
                {
                    pickerEntry.WidthRequest = deviceHeight == 720 && deviceWidth == 1280 ? 300 : 375;
                    incrementer.WidthRequest = deviceHeight == 720 && deviceWidth == 1280 ? 55 : 80;
                    decrementer.WidthRequest = deviceHeight == 720 && deviceWidth == 1280 ? 55 : 80;
                    pickerStack.HorizontalOptions = LayoutOptions.Center;
                }
            });
        }
        /// <summary>
        /// Fades the tapped label to 75% opacity and back, 50 ms each way, before changing the
        /// value.
        /// </summary>
        async void Picker_Modifier(object sender, EventArgs e)
        {
            Label button = (Label)sender;
            await button.FadeTo(0.75, 50, Easing.Linear);
            await button.FadeTo(1, 50, Easing.Linear);
            double resultNum = 0.0;
            if (button.Text == "+")
            {
                try
                {
                    // Blank text counts as zero, so + writes 1.
                    if (string.IsNullOrEmpty(pickerEntry.Text) || string.IsNullOrWhiteSpace(pickerEntry.Text))
                    {
                        resultNum = 1;
                        pickerEntry.Text = resultNum.ToString();
                        return;
                    }
                    resultNum = Convert.ToDouble(pickerEntry.Text);
                    resultNum++;
                    pickerEntry.Text = resultNum.ToString();
                }
                catch (Exception ex)
                {

                }
            }
            else
            {
                // Blank text is written back as 0 without subtracting.
                if (string.IsNullOrEmpty(pickerEntry.Text) || string.IsNullOrWhiteSpace(pickerEntry.Text))
                {
                    pickerEntry.Text = resultNum.ToString();
                    return;
                }
                resultNum = Convert.ToDouble(pickerEntry.Text);
                resultNum--;
                // Negative results are not written: "0" stays 0, and "0.5" stays 0.5 instead of
                // becoming -0.5.
                if (resultNum >= 0)
                {
                    pickerEntry.Text = resultNum.ToString();
                }
            }
        }
    }
}
