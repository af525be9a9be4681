/*
 * Defines a list cell that shows an icon beside a name label, bound to the Icon and Name
 * properties of whatever object becomes the cell's binding context.
 */
using Xamarin.Forms;

namespace Pelviria
{
	public class MenuItemCell : ViewCell
	{
		public MenuItemCell()
		{
			Label nameLabel = new Label { TextColor = ZenColor.MenuText, YAlign = TextAlignment.Center };
			nameLabel.SetBinding(Label.TextProperty, "Name");

			Image iconImage = new Image();

			iconImage.SetBinding(Image.SourceProperty, "Icon");

			StackLayout layout = new StackLayout
			{
				Padding = new Thickness(20, 5, 0, 5),
				Spacing = 5,
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.StartAndExpand,
				Children =
				{
					iconImage,
					nameLabel
				}
			};

			View = layout;
        }

        protected override void OnBindingContextChanged()
        {
            // Passes the new context on to the layout explicitly before the base handler runs.
            this.View.BindingContext = base.BindingContext;
            base.OnBindingContextChanged();
        }
    }
}
