/*
 * A CollectionView whose background follows the light or dark page theme, with a selection mode
 * fixed by the constructor argument.
 */
using Xamarin.Forms;

namespace Pelviria.Elements
{
	public class SwipeCollectionView : CollectionView
	{
        public SwipeCollectionView(SelectionMode selectionMode)
		{
            this.SetAppThemeColor(VisualElement.BackgroundColorProperty, ZenColor.PageBackground, ZenColor.PageBackgroundDark);
            SelectionMode = selectionMode;
        }
	}
}
