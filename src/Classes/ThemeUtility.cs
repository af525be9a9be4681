/*
 * Returns the light or the dark colour according to App.Settings.enabledarkmode, which is read
 * again on each call.
 */
using Xamarin.Forms;

namespace Pelviria.Classes
{
    static public class ThemeUtility
    {
        static public Color ColorConverter(Color lightModeColor, Color darkModeColor)
        {
            Color colorToReturn = Color.Default;
            // Only a value of 0 selects light mode; any other value gives the dark colour.
            if (App.Settings.enabledarkmode == 0)
            {
                colorToReturn = lightModeColor;
            }
            else
            {
                colorToReturn = darkModeColor;
            }
            return colorToReturn;
        }
    }
}
