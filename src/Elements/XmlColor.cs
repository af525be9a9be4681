/*
 * Provides reusable Xamarin.Forms controls whose constructors fix colours, font sizes, padding and
 * layout, so a page can build a styled input, button, label or grid with one call.
 * BackgroundImageInputRow puts a BorderlessEntry into a single-cell grid and exposes the entry's
 * text through Value. The button classes differ in font size, colours, padding and ClassId suffix.
 * GridLabel starts with light/dark theme colours that its setters can replace with fixed ones.
 * ZenGrid adds row and column definitions one call at a time, and SwipeViewGrid and
 * LeftSwipeItemGrid build on it to add an arrow column or white-text swipe items.
 */
using System.Xml.Serialization;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Pelviria.Elements
{
    public class BackgroundImageInputRow : Grid
    {
        /// <summary>
        /// Created once in the constructor and never replaced, so RowEntry and Value always refer
        /// to the same entry.
        /// </summary>
        private BorderlessEntry _RowEntry;
        public BorderlessEntry RowEntry
        {
            get
            {
                return _RowEntry;
            }
        }

        /// <summary>
        /// Has no storage of its own: it reads and writes the entry's Text, so text typed by the
        /// user and text set here are the same value.
        /// </summary>
        public string Value
        {
            get
            {
                return _RowEntry.Text;
            }
            set
            {
                _RowEntry.Text = value;
            }
        }

        /// <summary>
        /// These overloads forward to the full constructor with column widths 4 and 6, and with
        /// isPassword false unless it is given.
        /// </summary>
        public BackgroundImageInputRow(string label, string source) : this(label, 4, 6, false, source)
        {
        }

        public BackgroundImageInputRow(string label, bool isPassword, string source) : this(label, 4, 6, isPassword, source)
        {
        }

        public BackgroundImageInputRow(string label, int labelColWidth, int entryColWidth, string source) : this(label, labelColWidth, entryColWidth, false, source)
        {
        }

        /// <summary>
        /// Builds a grid with one row and one column that holds only the entry. labelText becomes
        /// both the placeholder and the entry's ClassId, so two rows with the same label text share
        /// a ClassId.
        /// </summary>
        public BackgroundImageInputRow(string labelText, int labelColWidth, int entryColWidth, bool isPassword, string source)
        {
            _RowEntry = new BorderlessEntry()
            {
                BackgroundColor = ZenColor.BackgroundImageInputBackground,
                ClassId = labelText
            };
            _RowEntry.IsPassword = isPassword;
            // A fixed request of 185 units, so the entry does not stretch to the grid's width.
            _RowEntry.WidthRequest = 185;
            _RowEntry.TextColor = ZenColor.BackgroundImageInputText;
            _RowEntry.PlaceholderColor = ZenColor.BackgroundImageInputPlaceholder;
            // In QuaralixMode the text is centred and the left padding drops from 20 to 0.
            if (App.QuaralixMode)
            {
                _RowEntry.HorizontalTextAlignment = TextAlignment.Center;
            }
            HorizontalOptions = LayoutOptions.Center;
            VerticalOptions = LayoutOptions.Center;
            // A single auto-height row, sized to the entry.
            RowDefinitions = new RowDefinitionCollection
            {
                new RowDefinition { Height = GridLength.Auto}
            };
            // entryColWidth is a star weight, but with only one column that column takes all the
            // space whatever the weight, so 6* here lays out the same as 1*.
            ColumnDefinitions = new ColumnDefinitionCollection
            {
                new ColumnDefinition { Width = new GridLength(entryColWidth, GridUnitType.Star) }
            };
            _RowEntry.Placeholder = labelText;
            if (App.QuaralixMode)
            {
                Padding = new Thickness(0, 0, 5, 0);
            }
            else
            {
                Padding = new Thickness(20, 0, 5, 0);
            }
            // The only child, placed at column 0, row 0.
            Children.Add(_RowEntry, 0, 0);
        }
    }

    /// <summary>
    /// A separate Entry subclass with no members of its own; the input row uses this type for its
    /// entry.
    /// </summary>
    public class BorderlessEntry : Entry
    {
        public BorderlessEntry()
        {
        }
    }

    public class HomeButton : Button
    {
        public HomeButton(string text)
        {
            Text = text;
            // Uses the platform's Large named size for a Button, so the actual size differs per
            // device.
            FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Button));
        }
    }

    public class DialogButton : EnhancedButton
    {
        public DialogButton(string text)
        {
            Text = text;
            FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Button));

            Padding = new Thickness(10, 10, 10, 10);
            // The ClassId is the bare button text. CancelDialogButton and PopupCancelButton add a
            // suffix to theirs, so buttons with the same caption still get different ids.
            ClassId = text;
        }
    }

    public class SaveDialogButton : EnhancedButton
    {
        public SaveDialogButton(string text)
        {
            Text = text;
            FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Button));

            BackgroundColor = ZenColor.SaveButtonBackground;
            TextColor = ZenColor.PickerLabelTextDark;

            Padding = new Thickness(10, 10, 10, 10);
        }
    }

    public class CancelDialogButton : EnhancedButton
    {
        public CancelDialogButton(string text)
        {
            Text = text;
            FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Button));

            BackgroundColor = ZenColor.ZenCharcoalGray;
            TextColor = ZenColor.PickerLabelTextDark;

            Padding = new Thickness(10, 10, 10, 10);
            // Appends "1", so a "Cancel" button gets the ClassId "Cancel1" and does not clash with
            // a DialogButton captioned "Cancel".
            ClassId = text + "1";
        }
    }
    public class PopupCancelButton : EnhancedButton
    {
        public PopupCancelButton(string text)
        {
            Text = text;
            FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Button));
            // 75 is only a requested width; the FillAndExpand below lets the button grow past it.
            WidthRequest = 75;

            BackgroundColor = ZenColor.ZenCharcoalGray;
            TextColor = Color.White;

            // FillAndExpand with End makes the popup buttons share the width of their row and sit
            // at the bottom of their container.
            HorizontalOptions = LayoutOptions.FillAndExpand;
            VerticalOptions = LayoutOptions.End;

            Padding = new Thickness(10, 10, 10, 10);
            // Appends "2", so "Cancel" becomes "Cancel2", which differs from both the dialog
            // ("Cancel") and cancel dialog ("Cancel1") ids.
            ClassId = text + "2";
        }
    }

    public class PopupSaveButton : EnhancedButton
    {
        public PopupSaveButton(string text)
        {
            Text = text;
            FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Button));

            BackgroundColor = ZenColor.PopupSaveBackground;
            TextColor = ZenColor.PickerLabelTextDark;

            HorizontalOptions= LayoutOptions.FillAndExpand;
            VerticalOptions = LayoutOptions.End;

            Padding = new Thickness(10, 10, 10, 10);
        }
    }

    public class PopupAllButton : EnhancedButton
    {
        public PopupAllButton(string text)
        {
            Text = text;
            FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Button));

            // Background and text colours follow the app theme, with the light value first and the
            // dark value second.
            this.SetAppThemeColor(BackgroundColorProperty, ZenColor.PopupAllBackground, ZenColor.PopupAllBackgroundDark);
            this.SetAppThemeColor(TextColorProperty, ZenColor.PopupAllText, ZenColor.PopupAllTextDark);

            HorizontalOptions = LayoutOptions.FillAndExpand;
            VerticalOptions = LayoutOptions.End;

            Padding = new Thickness(10, 10, 10, 10);
            ClassId = text;
        }
    }

    public class SerialScanButton : EnhancedButton
    {
        public SerialScanButton(string text)
        {
            Text = text;
            FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Button));

            BackgroundColor = ZenColor.PopupSaveBackground;
            TextColor = ZenColor.PopupSaveText;

            Padding = new Thickness(10, 10, 10, 10);
        }
    }

    public class GridLabel : Label
    {
        public GridLabel()
        {
            // Every constructor starts with the same theme colours and centred layout; the setter
            // methods below can change them afterwards.
            this.SetAppThemeColor(BackgroundColorProperty, ZenColor.PageBackground, ZenColor.PageBackgroundDark);
            this.SetAppThemeColor(TextColorProperty, Color.Black, Color.White);

            SetLayoutOptions(LayoutOptions.CenterAndExpand, LayoutOptions.CenterAndExpand);
        }

        /// <summary>
        /// A call with one string argument binds here rather than to the binding-path overload,
        /// because the overload without an optional parameter wins; new GridLabel("x") therefore
        /// shows the literal text "x".
        /// </summary>
        public GridLabel(string text)
        {
            this.SetAppThemeColor(BackgroundColorProperty, ZenColor.PageBackground, ZenColor.PageBackgroundDark);
            this.SetAppThemeColor(TextColorProperty, Color.Black, Color.White);

            SetLayoutOptions(LayoutOptions.CenterAndExpand, LayoutOptions.CenterAndExpand);

            Text = text;
        }

        /// <summary>
        /// Binds Text to textBindingPath on the BindingContext. bindingFormat is passed as the
        /// string format, for example "{0:N2}". With a null or empty path no binding is made and
        /// the label stays empty.
        /// </summary>
        public GridLabel(string textBindingPath, string bindingFormat = null)
        {
            this.SetAppThemeColor(BackgroundColorProperty, ZenColor.PageBackground, ZenColor.PageBackgroundDark);
            this.SetAppThemeColor(TextColorProperty, Color.Black, Color.White);

            SetLayoutOptions(LayoutOptions.CenterAndExpand, LayoutOptions.CenterAndExpand);
            if (!string.IsNullOrEmpty(textBindingPath))
            {
                this.SetBinding(Label.TextProperty, textBindingPath, stringFormat: bindingFormat);
            }
        }

        public void SetLayoutOptions(LayoutOptions horizontalOptions, LayoutOptions verticalOptions)
        {
            HorizontalOptions = horizontalOptions;
            VerticalOptions = verticalOptions;
        }

        public void SetTextAlignment(TextAlignment horizontalTextAlignment, TextAlignment verticalTextAlignment)
        {
            HorizontalTextAlignment = horizontalTextAlignment;
            VerticalTextAlignment = verticalTextAlignment;
        }

        public void SetBackgroundColor(Color backgroundColor)
        {
            // Removes the theme binding set in the constructor first, so the fixed colour is not
            // replaced when the app theme changes.
            RemoveBinding(BackgroundColorProperty);
            BackgroundColor = backgroundColor;
        }

        public void SetTextColor(Color textColor)
        {
            RemoveBinding(TextColorProperty);
            TextColor = textColor;
        }

        public void SetLineBreakMode(LineBreakMode mode)
        {
            LineBreakMode = mode;
        }

        /// <summary>
        /// Also caps the number of lines shown, which applies together with the given break mode.
        /// </summary>
        public void SetLineBreakMode(LineBreakMode mode, int maxLines)
        {
            LineBreakMode = mode;
            MaxLines = maxLines;
        }

        public void SetFontFamily(string fontFamily)
        {
            FontFamily = fontFamily;
        }

        public void SetFontSize(double fontSize)
        {
            FontSize = fontSize;
        }

        public void SetFontAttributes(FontAttributes fontAttributes)
        {
            FontAttributes = fontAttributes;
        }
    }

    public class ZenGrid : Grid
    {
        public ZenGrid()
        {
            // The grid starts with no definitions, so each AddColumn or AddRow appends one and the
            // new index is Count - 1.
            ColumnDefinitions = new ColumnDefinitionCollection();
            RowDefinitions = new RowDefinitionCollection();
        }

        /// <summary>
        /// A default definition, which takes a star share of the remaining width.
        /// </summary>
        public void AddColumn()
        {
            ColumnDefinitions.Add(new ColumnDefinition());
        }

        public void AddColumn(double width,  GridUnitType gridUnitType)
        {
            ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(width, gridUnitType) });
        }

        public void AddRow()
        {
            RowDefinitions.Add(new RowDefinition());
        }

        public void AddRow(double height, GridUnitType gridUnitType)
        {
            RowDefinitions.Add(new RowDefinition { Height = new GridLength(height, gridUnitType)});
        }

        public void AddLabel(GridLabel label)
        {
            Children.Add(label);
        }

        public void AddLabel(GridLabel label, int left, int top)
        {
            Children.Add(label, left, top);
        }

        /// <summary>
        /// right and bottom are exclusive ends: (2, 3, 0, 2) puts the label in column 2 and spans
        /// rows 0 and 1.
        /// </summary>
        public void AddLabel(GridLabel label, int left, int right, int top, int bottom)
        {
            Children.Add(label, left, right, top, bottom);
        }
    }

    class SwipeViewGrid : ZenGrid
    {
        public SwipeViewGrid()
        {
            // The bottom margin is 0 and the other sides are 5, so stacked rows are separated only
            // by the next row's top margin.
            this.SetAppThemeColor(BackgroundColorProperty, ZenColor.PageBackground, ZenColor.PageBackgroundDark);
            Margin = new Thickness(5, 5, 5, 0);
            Padding = 5;
        }

        /// <summary>
        /// Appends a 30-unit absolute column and puts the arrow in it, spanning every row defined
        /// so far. Rows added after this call are not covered, so call it last. With 3 columns
        /// before the call, the arrow takes column 3 (span 3 to 4).
        /// </summary>
        public void AddRightArrow(double fontSize)
        {
            AddColumn(30, GridUnitType.Absolute);

            int colSpanStart = ColumnDefinitions.Count - 1;
            int colSpanEnd = ColumnDefinitions.Count;
            int rowSpanStart = 0;
            // The span ends at RowDefinitions.Count, so at least one row must exist before this
            // call; with none, the span would start and end at row 0.
            int rowSpanEnd = RowDefinitions.Count;

            GridLabel arrowLabel = new GridLabel("\uE315");
            arrowLabel.SetLayoutOptions(LayoutOptions.EndAndExpand, LayoutOptions.CenterAndExpand);

            // The glyph in the label text is drawn with the GoogleIcons font family.
            arrowLabel.SetFontFamily("GoogleIcons");
            arrowLabel.SetFontSize(fontSize);
            arrowLabel.SetTextAlignment(TextAlignment.Center, TextAlignment.Center);
            // This replaces the theme text colour from the constructor, so the arrow keeps the
            // save-button colour in both light and dark themes.
            arrowLabel.SetTextColor(ZenColor.SaveButtonBackground);

            AddLabel(arrowLabel, colSpanStart, colSpanEnd, rowSpanStart, rowSpanEnd);
        }
    }

    class LeftSwipeItemGrid : ZenGrid
    {
        public LeftSwipeItemGrid(Color backgroundColor)
        {
            Margin = new Thickness(5, 5, 0, 0);
            Padding = 10;
            // A fixed colour chosen by the caller, not a theme pair, so it stays the same in both
            // themes.
            BackgroundColor = backgroundColor;
        }

        public void AddSwipeItem(GridLabel label, int left, int right, int top, int bottom)
        {
            // Overrides the label's theme text colour before placing it, using the same exclusive
            // right and bottom spans as ZenGrid.AddLabel.
            label.SetTextColor(Color.White);
            AddLabel(label, left, right, top, bottom);
        }
    }
}
