/*
 * A SwipeView that collects left-side actions in its own SwipeItems collection. Callers add Edit
 * and Remove tiles, each wired to an event handler and to a CommandParameter bound to a path on
 * the row's data. They then call SetSwipeItems to attach the collection as LeftItems. Items reveal
 * rather than execute on swipe, and stay open after being invoked.
 */
using System;
using Xamarin.Forms;

namespace Pelviria.Elements
{
    class ZenSwipeView : SwipeView
    {
        /// <summary>
        /// A single instance is filled by both add methods and attached by SetSwipeItems, so items
        /// appear in the order the add methods were called.
        /// </summary>
        private SwipeItems swipeItems = new SwipeItems();

        public SwipeItems SwipeItems
        {
            get { return swipeItems; }
        }

        public ZenSwipeView(string bindingId)
        {
            this.SetAppThemeColor(ZenSwipeView.BackgroundColorProperty, ZenColor.PageBackground, ZenColor.PageBackgroundDark);

            HorizontalOptions = LayoutOptions.CenterAndExpand;
            VerticalOptions = LayoutOptions.CenterAndExpand;

            // Reveal mode shows the tiles for a tap instead of invoking on swipe, and RemainOpen
            // keeps them visible after the tap.
            swipeItems.Mode = SwipeMode.Reveal;
            swipeItems.SwipeBehaviorOnInvoked = SwipeBehaviorOnInvoked.RemainOpen;
        }

        /// <summary>
        /// Assigns the shared collection (the same instance the add methods fill) as the left-side
        /// items.
        /// </summary>
        public void SetSwipeItems()
        {
            LeftItems = swipeItems;
        }

        /// <summary>
        /// Builds a 75 by 75 absolute-size tile in the save colour. The icon glyph in the
        /// GoogleIcons font and the uppercased localized "Edit" text are added with identical
        /// position arguments, so the text, aligned to the end vertically, sits over the centred
        /// icon. The tile is wrapped in a themed StackLayout inside a SwipeItemView.
        /// </summary>
        public void AddEditSwipeItem(EventHandler<EventArgs> eventHandler, string bindingPath)
        {

            var grid = new LeftSwipeItemGrid(ZenColor.SaveButtonBackground);
            grid.AddRow(75, GridUnitType.Absolute);
            grid.AddColumn(75, GridUnitType.Absolute);

            var iconLabel = new GridLabel("\ue3c9");
            iconLabel.SetBackgroundColor(ZenColor.SaveButtonBackground);
            iconLabel.SetFontFamily("GoogleIcons");
            iconLabel.SetFontSize(30);
            iconLabel.SetLayoutOptions(LayoutOptions.CenterAndExpand, LayoutOptions.CenterAndExpand);

            var textLabel = new GridLabel(App.GetString("Edit").ToUpper());
            textLabel.SetBackgroundColor(ZenColor.SaveButtonBackground);
            textLabel.SetFontSize(15);
            textLabel.SetFontAttributes(FontAttributes.Bold);
            textLabel.SetLayoutOptions(LayoutOptions.Center, LayoutOptions.End);

            grid.AddSwipeItem(iconLabel, 0, 1, 0, 1);
            grid.AddSwipeItem(textLabel, 0, 1, 0, 1);

            var grid2 = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Children = { grid }
            };

            grid2.SetAppThemeColor(VisualElement.BackgroundColorProperty, ZenColor.GridCellBackground, ZenColor.GridCellBackgroundDark);


            var item = new SwipeItemView
            {
                Content = grid2
            };
            item.Invoked += eventHandler;
            // Binding CommandParameter to bindingPath against the row's context lets the handler
            // read which row was swiped from the sender's CommandParameter.
            item.SetBinding(SwipeItemView.CommandParameterProperty, bindingPath);
            swipeItems.Add(item);
        }

        /// <summary>
        /// Same construction as AddEditSwipeItem, using the cancel colour and the localized
        /// "Remove" text. It adds through the SwipeItems property, which returns the same
        /// collection.
        /// </summary>
        public void AddDeleteSwipeItem(EventHandler<EventArgs> eventHandler, string bindingPath)
        {
            var grid = new LeftSwipeItemGrid(ZenColor.CancelButtonBackground);
            grid.AddRow(75, GridUnitType.Absolute);
            grid.AddColumn(75, GridUnitType.Absolute);

            var iconLabel = new GridLabel("\ue872");
            iconLabel.SetBackgroundColor(ZenColor.CancelButtonBackground);
            iconLabel.SetFontFamily("GoogleIcons");
            iconLabel.SetFontSize(30);
            iconLabel.SetLayoutOptions(LayoutOptions.CenterAndExpand, LayoutOptions.CenterAndExpand);

            var textLabel = new GridLabel(App.GetString("Remove").ToUpper());
            textLabel.SetBackgroundColor(ZenColor.CancelButtonBackground);
            textLabel.SetFontSize(15);
            textLabel.SetFontAttributes(FontAttributes.Bold);
            textLabel.SetLayoutOptions(LayoutOptions.Center, LayoutOptions.End);
            
            grid.AddSwipeItem(iconLabel, 0, 1, 0, 1);
            grid.AddSwipeItem(textLabel, 0, 1, 0, 1);

            var grid2 = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Children = { grid }
            };

            grid2.SetAppThemeColor(VisualElement.BackgroundColorProperty, ZenColor.GridCellBackground, ZenColor.GridCellBackgroundDark);


            var item = new SwipeItemView
            {
                Content = grid2
            };
            item.Invoked += eventHandler;
            item.SetBinding(SwipeItemView.CommandParameterProperty, bindingPath);
            SwipeItems.Add(item);
        }
    }
}
