/*
 * A SearchBar that, when built with a handler, forwards its own Unfocused event to that handler,
 * passing the original sender and arguments; with no handler it behaves as a plain SearchBar.
 */
using System;
using Android.App;
using Xamarin.Forms;
namespace Pelviria.Classes
{
    public class EntryKeyboardToggle:SearchBar
    {
       public EntryKeyboardToggle(EventHandler unfocusEvent = null )
        {
            AddUnfocusEvent(this,unfocusEvent);
        }
        private void AddUnfocusEvent(EntryKeyboardToggle entry, EventHandler unfocusEvent = null )
        {
            if (unfocusEvent == null)
            {
                return;
            }
            entry.Unfocused += (sender, e) => {

                unfocusEvent(sender, e);
            };
        }
    }
}
