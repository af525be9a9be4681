/*
 * Subclasses SearchBar unchanged, giving combo box search fields a distinct type.
 */
using Xamarin.Forms;

namespace Pelviria.Elements
{
    public class ComboBoxEntry : SearchBar
    {
    }
}
