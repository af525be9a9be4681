/*
 * Builds one NumberPicker column: an up-arrow image, a digit label and a down-arrow image, stacked
 * vertically and each 75 wide. The arrows get ClassIds built from the given prefix, while
 * NumberPicker attaches their tap handlers.
 */
using Xamarin.Forms;

namespace Pelviria.Elements
{
	public class NumberPickerDigit : StackLayout
	{
		public Image UpArrow;
		public NumberPickerLabel Digit;
		public Image DownArrow;

		/// <summary>
		/// NumberPicker passes "Arrow" plus the column index, so column 2 gets the ClassIds
		/// "Arrow2UpArrow" and "Arrow2DownArrow".
		/// </summary>
		public NumberPickerDigit(string classid = "Arrow0")
		{
			// Assign up arrow, digit, and down arrow
			var upArrowClassId = classid + "UpArrow";
			UpArrow = new Image
			{
				Source = "OrangeUpArrow.png",
				WidthRequest = 75,
				ClassId = upArrowClassId
			};
			Digit = new NumberPickerLabel();
			Digit.WidthRequest = 75;
			Digit.HeightRequest = 75;
			Digit.HorizontalTextAlignment = TextAlignment.Center;
			Digit.VerticalTextAlignment = TextAlignment.Center;
			var downArrowClassId = classid + "DownArrow";
			DownArrow = new Image
			{
				Source = "OrangeDownArrow.png",
				WidthRequest = 75,
				ClassId = downArrowClassId
			};

			// Stacklayout properties
			Orientation = StackOrientation.Vertical;
			HorizontalOptions = LayoutOptions.Center;
			Children.Add(UpArrow);
			Children.Add(Digit);
			Children.Add(DownArrow);
		}
	}
}
