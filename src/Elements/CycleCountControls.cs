using System;

using Xamarin.Forms;

using Pelviria.Lang;

namespace Pelviria.Elements
{
    /// <summary>
    /// Card for one counted item: the picture on the left, then the SKU, the description and the
    /// found caption with its value. Setup empties the card and lays out 12 equal columns for
    /// "Landscape" (7 for any other mode) over four equal rows; AddChildren, with the same mode,
    /// then places the views.
    /// </summary>
    public class SimpleItemCard : Grid
    {
        public SimpleItemCard()
        {
            this.SetAppThemeColor(BackgroundColorProperty, ZenColor.GridCellBackground, ZenColor.GridCellBackgroundDark);
            Padding = new Thickness(0, 5, 0, 0);
            ColumnSpacing = 0;
            RowSpacing = 0;
        }

        public void Setup(string mode)
        {
            Children.Clear();
            ColumnDefinitions = new ColumnDefinitionCollection();
            RowDefinitions = new RowDefinitionCollection();
            for (int i = 0; i < (mode == "Landscape" ? 12 : 7); i++)
            {
                ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            }
            for (int i = 0; i < 4; i++)
            {
                RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            }
        }

        public void AddChildren(string mode, StackLayout imageView, DataListCellLabel skuLabel, DataListCellLabel descriptionLabel, DataListCellLabel foundLabel, DataListCellLabel foundValue)
        {
            int columns = mode == "Landscape" ? 12 : 7;
            Children.Clear();
            Children.Add(imageView, 0, 2, 0, 4);
            Children.Add(skuLabel, 2, columns, 0, 1);
            Children.Add(descriptionLabel, 2, columns, 1, 3);
            Children.Add(foundLabel, 2, 4, 3, 4);
            Children.Add(foundValue, 4, columns, 3, 4);
        }
    }

    /// <summary>
    /// Row of the new cycle count's location list, bound to an InvLocation: the location name, a
    /// note shown while AlreadyInCycleCount is set, and a switch bound both ways to
    /// AddedToCycleCount.
    /// </summary>
    public class NewCycleCountCell : ViewCell
    {
        public NewCycleCountCell()
        {
            var nameLabel = new Label { VerticalTextAlignment = TextAlignment.Center };
            nameLabel.SetBinding(Label.TextProperty, "ilname");
            nameLabel.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);

            var alreadyInCycleCountLabel = new Label
            {
                Text = String.Format(App.GetString("AlreadyOnCycleCount"), Lexicon.GetConcept("CYCLECOUNT")),
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = ZenColor.CycleCountAnomaly
            };
            alreadyInCycleCountLabel.SetBinding(VisualElement.IsVisibleProperty, "AlreadyInCycleCount");

            var addedSwitch = new Switch { HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Center };
            addedSwitch.SetBinding(Switch.IsToggledProperty, "AddedToCycleCount", BindingMode.TwoWay);

            var grid = new Grid
            {
                Padding = new Thickness(10, 0, 10, 0),
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Auto }
                }
            };
            grid.SetAppThemeColor(VisualElement.BackgroundColorProperty, ZenColor.ListCellBackgroundEven, ZenColor.ListCellBackgroundEvenDark);
            grid.Children.Add(nameLabel, 0, 0);
            grid.Children.Add(alreadyInCycleCountLabel, 1, 0);
            grid.Children.Add(addedSwitch, 2, 0);
            View = grid;
        }
    }
}
