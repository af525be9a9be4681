/*
 * Page that lists warehouse names in a picker and focuses it straight away. The page pops modally
 * once a warehouse is chosen, or when the picker loses focus without a choice, so it must be
 * pushed modally.
 */
using System;
using Xamarin.Forms;
using Pelviria.Data;

namespace Pelviria.Views
{
    public class WarehousePopupPage : ContentPage
    {
        bool PopupExited = false;
        public WarehousePopupPage()
        {
            BackgroundColor = Color.Transparent;
            Padding = new Thickness(40, 40, 40, 40);

            var warehousePicker = new Picker { Title = "Select Warehouse to Change to", TextColor = ZenColor.CancelButtonBackground };

            var warehouses = WarehouseDataAccess.GetWarehouses();

            foreach (var warehouse in warehouses)
            {
                warehousePicker.Items.Add(warehouse.whname);
            }


            Content = warehousePicker;

            // Focus is posted to the main thread so it runs after the constructor returns, once
            // the picker is the page's content.
            Device.BeginInvokeOnMainThread(() =>
            {
                warehousePicker.Focus();
            });
            

            warehousePicker.SelectedIndexChanged += (s, e) =>
            {
                PopupExited = true;
                Device.BeginInvokeOnMainThread(async () => await Navigation.PopModalAsync());
            };

            // PopupExited prevents a second pop in case Unfocused also fires after a selection has
            // already closed the page.
            warehousePicker.Unfocused += (s, e) =>
            {
                if (!PopupExited)
                {
                    Device.BeginInvokeOnMainThread(async () => await Navigation.PopModalAsync());
                }
            };
            
        }


    }
}
