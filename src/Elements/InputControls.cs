using System.Collections.Generic;

using Xamarin.Forms;

namespace Pelviria.Elements
{
    /// <summary>
    /// Base of the app's buttons (DialogButton and the others in XmlColor.cs); callers set text and
    /// colours themselves.
    /// </summary>
    public class EnhancedButton : Button
    {
    }

    public class DataListCellGrid : Grid
    {
    }

    public class DataListCellLabel : Label
    {
        public DataListCellLabel()
        {
            VerticalTextAlignment = TextAlignment.Center;
        }
    }

    public class DataListCellEntry : Entry
    {
    }

    /// <summary>
    /// Digit of a NumberPickerDigit: the orange picker background in both themes, only the text
    /// colour follows the theme.
    /// </summary>
    public class NumberPickerLabel : Label
    {
        public NumberPickerLabel()
        {
            BackgroundColor = ZenColor.PickerLabelBackground;
            this.SetAppThemeColor(TextColorProperty, ZenColor.PickerLabelText, ZenColor.PickerLabelTextDark);
        }
    }

    /// <summary>
    /// One-row grid that puts each view in its own column; relWidths are the columns' star weights,
    /// so { 4, 6 } splits the width 40%/60%. There must be one weight per view.
    /// </summary>
    public class InputGrid : Grid
    {
        public InputGrid(List<View> views, List<int> relWidths)
        {
            RowDefinitions = new RowDefinitionCollection
            {
                new RowDefinition { Height = GridLength.Auto }
            };
            ColumnDefinitions = new ColumnDefinitionCollection();
            foreach (int width in relWidths)
            {
                ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(width, GridUnitType.Star) });
            }
            for (int i = 0; i < views.Count; i++)
            {
                Children.Add(views[i], i, 0);
            }
        }
    }

    public class InputLabel : Label
    {
        public InputLabel(string text)
        {
            Text = text;
            VerticalTextAlignment = TextAlignment.Center;
            this.SetAppThemeColor(BackgroundColorProperty, ZenColor.LabelBackground, ZenColor.LabelBackgroundDark);
            this.SetAppThemeColor(TextColorProperty, ZenColor.LabelText, ZenColor.LabelTextDark);
        }
    }

    public class DialogInputLabel : Label
    {
        public DialogInputLabel(string text)
        {
            Text = text;
            VerticalTextAlignment = TextAlignment.Center;
            this.SetAppThemeColor(BackgroundColorProperty, ZenColor.DialogLabelBackground, ZenColor.DialogLabelBackgroundDark);
            this.SetAppThemeColor(TextColorProperty, ZenColor.LabelText, ZenColor.LabelTextDark);
        }
    }

    public class PickerInputLabel : Label
    {
        public PickerInputLabel(string text)
        {
            Text = text;
            FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
            VerticalTextAlignment = TextAlignment.Center;
            this.SetAppThemeColor(BackgroundColorProperty, ZenColor.PickerInputLabelBackground, ZenColor.PickerInputLabelBackgroundDark);
            this.SetAppThemeColor(TextColorProperty, Color.Black, ZenColor.LabelTextDark);
        }
    }

    public class PageHeaderLabel : Label
    {
        public PageHeaderLabel(string text)
        {
            Text = text;
            FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
            VerticalTextAlignment = TextAlignment.Center;
            this.SetAppThemeColor(TextColorProperty, ZenColor.LabelText, ZenColor.LabelTextDark);
        }
    }

    public class InputEntry : Entry
    {
        /// <summary>
        /// classId becomes the ClassId (the id UI tests find the entry by, as with the other
        /// inputs); a ClassId given in an object initializer replaces it.
        /// </summary>
        public InputEntry(string classId)
        {
            ClassId = classId;
            this.SetAppThemeColor(BackgroundColorProperty, ZenColor.EntryBackground, ZenColor.EntryBackgroundDark);
        }
    }

    public class InputDatePicker : DatePicker
    {
        public InputDatePicker()
        {
            this.SetAppThemeColor(BackgroundColorProperty, ZenColor.InputPickerBackground, ZenColor.InputPickerBackgroundDark);
            this.SetAppThemeColor(TextColorProperty, ZenColor.InputPickerText, ZenColor.InputPickerTextDark);
        }
    }

    /// <summary>
    /// Single-row grid like InputRow: a label on the left (4 stars) and the caller's picker on the
    /// right (6 stars).
    /// </summary>
    public class InputRowPicker : Grid
    {
        public Label RowLabel { get; }
        public Picker RowPicker { get; }

        public InputRowPicker(string labelText, Picker picker)
        {
            RowLabel = new InputLabel(labelText);
            RowPicker = picker;

            this.SetAppThemeColor(BackgroundColorProperty, ZenColor.InputRowBackground, ZenColor.InputRowBackgroundDark);
            Padding = new Thickness(5, 5, 5, 5);
            RowDefinitions = new RowDefinitionCollection
            {
                new RowDefinition { Height = GridLength.Auto }
            };
            ColumnDefinitions = new ColumnDefinitionCollection
            {
                new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star) },
                new ColumnDefinition { Width = new GridLength(6, GridUnitType.Star) }
            };
            Children.Add(RowLabel, 0, 0);
            Children.Add(RowPicker, 1, 0);
        }
    }
}
