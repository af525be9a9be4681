/*
 * Hosts a caller-supplied ScrollView or StackLayout as an animated popup page. The content scales
 * up from zero over a dimmed backdrop when the page appears, and scales back down before the page
 * pops itself. Both sit in the same cell of a one-cell grid, and a backdrop tap closes the popup
 * unless disableBackground is set. isModal picks PopModalAsync or PopAsync, so it must match how
 * the page was pushed. isClosed blocks repeat closes until the page appears again.
 */
using Xamarin.Forms;
using System;

using System.Timers;

namespace Pelviria.Views.Elements
{
    internal class PopupElement : ContentPage
    {
        ContentView content;
        double DeviceHeight;
        double DeviceWidth;

        BoxView backgroundBox;
        Grid view;
        bool isModal;
        private bool isClosed;

        public bool SetBackgroundFade
        {
            get;
            set;
        }

        /// <summary>
        /// Leaves backgroundBox and content unset; OnAppearing, OnSizeAllocated and
        /// ClosePopupElement use them, so a page that is shown needs the other constructor.
        /// </summary>
        public PopupElement() { }
        public PopupElement(ScrollView scrollView = null, StackLayout stackView = null, bool isModal = true, bool disableBackground = false)
        {
            this.isModal = isModal;
            SetBackgroundFade = true;
            backgroundBox = new BoxView
            {
                Color = Color.FromRgba(0, 0, 0, 0.4),
                Opacity = 0
            };

            // Off iOS the page and box backgrounds are cleared so the page beneath shows through;
            // on iOS the grid gets the theme page background instead.
            if (Device.RuntimePlatform != Device.iOS)
            {
                BackgroundColor = Color.Transparent;
                backgroundBox.BackgroundColor = Color.Transparent;
            }
            view = new Grid();
            view.RowDefinitions.Add(new RowDefinition());
            view.ColumnDefinitions.Add(new ColumnDefinition());

            view.Children.Add(backgroundBox, 0, 0);

            if (Device.RuntimePlatform == Device.iOS)
            {
                view.SetAppThemeColor(
                        VisualElement.BackgroundColorProperty,
                        ZenColor.PageBackground,
                        ZenColor.PageBackgroundDark);

            }


            content = new ContentView
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Scale = 0,

            };
            content.SetAppThemeColor(
                        VisualElement.BackgroundColorProperty,
                        ZenColor.PageBackground,
                        ZenColor.PageBackgroundDark);


            // A non-null stackView takes precedence over scrollView; with both null the popup
            // shows an empty frame.
            if (stackView == null)
            {
                content.Content = scrollView;
            }
            else
            {
                content.Content = stackView;
            }
            view.Children.Add(content, 0, 0);
            Content = view;

            if (!disableBackground)
            {
                var tap2 = new TapGestureRecognizer();
                tap2.Tapped += (s, e) =>
                {
                    SetBackgroundFade = true;
                    ClosePopupElement();
                };
                backgroundBox.GestureRecognizers.Add(tap2);
            }
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // A popup shown again (the same instance) can be closed again.
            isClosed = false;
            backgroundBox.FadeTo(1, 250, null);
            await content.ScaleTo(1, 500, null);
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // Margins are fractions of the allocated size, larger on the long side: a 400 by 800
            // portrait page gets 20 left and right and 56 top and bottom.
            if (height > width)
            {
                content.Margin = new Thickness(width * .05, height * .07);
            }
            else
            {
                content.Margin = new Thickness(width * .07, height * .05);
            }
            content.Padding = new Thickness(25, 25);
        }

        public async void ClosePopupElement()
        {
            if (isClosed)
            {
                return;
            }

            isClosed = true;

            backgroundBox.FadeTo(0, 250, null);
            await content.ScaleTo(0, 250, null);
            if (!isModal)
            {
                await Navigation.PopAsync();
            }
            else
            {
                await Navigation.PopModalAsync();
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Sends both messages, with this popup as sender, on every disappearance, whether the
            // page was closed by a tap, by ClosePopupElement or by other navigation.
            MessagingCenter.Send(this, "PickCOSerialButtonStatus");
            MessagingCenter.Send(this, "PickTOSerialButtonStatus");
        }
    }
}
