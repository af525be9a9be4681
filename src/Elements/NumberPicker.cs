/*
 * Lets the user enter a number through a horizontal row of digit columns, one column per decimal
 * digit of the maximum. The value is the digit labels read left to right and parsed. Each arrow
 * tap moves one digit within 0 to 9, with no carry or borrow into the next digit. The value is
 * then clamped down to the maximum if it went over.
 */
using System;

using Xamarin.Forms;

namespace Pelviria.Elements
{
	public class NumberPicker : StackLayout
    {
		private int _MaxValue;
		private NumberPickerDigit[] _Digits;

		public int Value
		{
			get {
				return GetValue();
			}
			set {
				SetValue(value);
			}
		}

		public int MaxValue {
			get {
				return _MaxValue;
			}
		}

		public NumberPicker(int maxValue)
		{
			_MaxValue = maxValue;
			// The digit count is the length of the maximum's decimal text; for example, 250 gives
			// three columns.
			int numCharacters = maxValue.ToString().Length;

			_Digits = new NumberPickerDigit[numCharacters];

			for(int i = 0; i < numCharacters; i++) {
				// The columns get ClassIds "Arrow0", "Arrow1" and so on, and NumberPickerDigit
				// adds the UpArrow or DownArrow suffix to each.
				var arrowClassId = "Arrow" + i.ToString();

				var digit = new NumberPickerDigit(arrowClassId);

				// Add UpArrow gesture recognizer to increment digit
				digit.UpArrow.GestureRecognizers.Add(new TapGestureRecognizer
				{
					NumberOfTapsRequired = 1,
					Command = new Command(() =>
					{
						// An up tap stops at 9. For example, with a maximum of 250, raising the
						// middle digit of 249 gives 259, and AdjustValue then resets the value to
						// 250.
						var num = int.Parse(digit.Digit.Text);
						if (num != 9)
						{
							digit.Digit.Text = (num + 1).ToString();
							AdjustValue();
						}
					}),
				});
				// Add DownArrow gesture recognzier to decrement digit
				digit.DownArrow.GestureRecognizers.Add(new TapGestureRecognizer
				{
					NumberOfTapsRequired = 1,
					Command = new Command(() =>
					{
						// A down tap stops at 0 and does not borrow from the digit to its left.
						var num = int.Parse(digit.Digit.Text);
						if (num != 0)
						{
							digit.Digit.Text = (num - 1).ToString();
							AdjustValue();
						}
					}),
				});

				Children.Add(digit);
			}

			Orientation = StackOrientation.Horizontal;
			HorizontalOptions = LayoutOptions.Center;
			VerticalOptions = LayoutOptions.Center;
		}

		int GetValue()
		{
			// The value is the concatenated text of every digit label, parsed as one integer, so
			// each label must hold a single digit.
			string valueString = "";
			for(int i = 0; i < Children.Count; i++) {
				NumberPickerDigit digit = (NumberPickerDigit)Children[i];
				valueString = valueString + digit.Digit.Text;
			}
			return int.Parse(valueString);
		}

		/// <summary>
		/// Left-pads to the number of digits, e.g. 7 becomes "007" on a three-digit picker.
		/// </summary>
		void SetValue(int value)
		{
			string valueString = value.ToString().PadLeft(Children.Count, '0');

			// If the value is wider than the picker, only its leading digits are kept; for
			// example, 1234 on three digits shows 123.
			for(int i = 0; i < Children.Count; i++) {
				NumberPickerDigit digit = (NumberPickerDigit)Children[i];
				try {
					digit.Digit.Text = valueString[i].ToString();
				} catch(IndexOutOfRangeException) {
					digit.Digit.Text = "0";
				}
			}
		}

		/// <summary>
		/// Only a value above the maximum is corrected; the digit arrows already keep each digit at
		/// 0 or more.
		/// </summary>
		void AdjustValue() {
			if(GetValue() > _MaxValue) {
				SetValue(_MaxValue);
			}
		}
	}
}
