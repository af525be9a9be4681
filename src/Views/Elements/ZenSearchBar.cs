/*
 * Search bar whose background, text and placeholder colors follow the app's light or dark theme.
 * Each color pair comes from ZenColor and switches with the theme.
 */
using Xamarin.Forms;

namespace Pelviria.Views.Elements
{
    public class ZenSearchBar : SearchBar
    {
        public ZenSearchBar()
        {
            this.SetAppThemeColor(BackgroundColorProperty,
                ZenColor.EntryBackground,
                ZenColor.EntryBackgroundDark);
          this.SetAppThemeColor(TextColorProperty,
                   ZenColor.SearchBarText,
                    ZenColor.SearchBarTextDark);
            this.SetAppThemeColor(PlaceholderColorProperty,
                  ZenColor.SearchBarPlaceholder,
                   ZenColor.SearchBarPlaceholderDark);
        }
    }
}
