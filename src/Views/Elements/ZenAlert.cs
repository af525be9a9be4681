/*
 * Shows a themed alert, with OK and an optional Cancel button, as its own page and reports the
 * choice asynchronously. DisplayZenAlert pushes the page and returns a task. ClosePopupElement
 * completes that task with Result only after the close animation and the pop finish. The alert is
 * a grid of fixed-height rows centered over a dimmed backdrop, and AddView and RemoveBody reshape
 * it before it is shown. Accept sets Result true, Cancel and a backdrop tap set it false, and only
 * the first of these takes effect.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Pelviria.Views.Elements
{
    class ZenAlert : ContentPage
    {
        BoxView backgroundBox;
        BoxView customSeparator;
        Grid view;
        Grid alertGrid;
        Button accept;
        Button cancel;
        bool isModal;
        /// <summary>
        /// Stays false unless Accept is tapped, so any other way of closing reports false.
        /// </summary>
        bool result = false;
        /// <summary>
        /// Created fresh by each DisplayZenAlert call; it stays null if the page is pushed some
        /// other way, and then closing completes nothing.
        /// </summary>
        TaskCompletionSource<bool> closed;
        // Set once closing starts, so a second tap during the close animation neither changes
        // the result nor pops the page below.
        bool closing;

        StackLayout buttonStack;
        Label title;
        Label body;

        public bool Result
        {
            get { return result; }
        } 

        public bool SetBackgroundFade
        {
            get;
            set;
        }

        bool onlyOk = true;
        public ZenAlert(string Title, string Body, string buttonOk, string buttonCancel = "", bool isModal = true)
        {
            this.isModal = isModal;
            SetBackgroundFade = true;
            backgroundBox = new BoxView
            {
                Color = Color.FromRgba(0, 0, 0, 0.4),
                Opacity = 0
            };


            if (Device.RuntimePlatform != Device.iOS)
            {
                BackgroundColor = Color.Transparent;
                backgroundBox.BackgroundColor = Color.Transparent;
            }
            view = new Grid();
            view.RowDefinitions.Add(new RowDefinition());
            view.ColumnDefinitions.Add(new ColumnDefinition());

            view.Children.Add(backgroundBox, 0, 0);

            var noTitle = String.IsNullOrEmpty(Title);

            // Without a title there are two rows, body 120 and buttons 75. With a title there are
            // three: title 110, body 90 and buttons 75. noTitle therefore chooses the body and
            // button rows below.
            if (noTitle == true)
            {
                alertGrid = new Grid
                {

                    RowDefinitions =
                {
                    new RowDefinition {Height = new GridLength (120, GridUnitType.Absolute)},
                    new RowDefinition {Height = new GridLength (75, GridUnitType.Absolute)}
                },
                VerticalOptions = LayoutOptions.Center
                };
            }
            else
            {
                alertGrid = new Grid
                {

                    RowDefinitions =
                {
                    new RowDefinition {Height = new GridLength (110, GridUnitType.Absolute)},
                    new RowDefinition {Height = new GridLength (90, GridUnitType.Absolute)},
                    new RowDefinition {Height = new GridLength (75, GridUnitType.Absolute)}
                },
                VerticalOptions = LayoutOptions.Center
                };

            }

            alertGrid.SetAppThemeColor(
                        VisualElement.BackgroundColorProperty,
                        ZenColor.GridCellBackground,
                        ZenColor.GridCellBackgroundDark);

            title = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Text = Title,
                FontSize = 25,
                FontAttributes = FontAttributes.Bold,
            };
            title.SetAppThemeColor(
                            Label.TextColorProperty,
                      Color.Black,
                      Color.White);
            title.SetAppThemeColor(
                       VisualElement.BackgroundColorProperty,
                       ZenColor.GridCellBackground,
                       ZenColor.GridCellBackgroundDark);

            // A very thin bar aligned to the bottom of the title's row, so it draws a line under
            // the title instead of taking a row of its own.
            customSeparator = new BoxView
            {
                HeightRequest = 0.05,
                VerticalOptions = LayoutOptions.End,
            };
            customSeparator.SetAppThemeColor(
                        VisualElement.BackgroundColorProperty,
                        ZenColor.ListSeperatorDark,
                        ZenColor.ListSeperator);

            body = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Text = Body
            };
            body.SetAppThemeColor(
                        Label.TextColorProperty,
                  Color.Black,
                  Color.White);
            body.SetAppThemeColor(
                       VisualElement.BackgroundColorProperty,
                       ZenColor.GridCellBackground,
                       ZenColor.GridCellBackgroundDark);



            accept = new Button
            {
                BackgroundColor = ZenColor.SaveButtonBackground,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Text = buttonOk,
                TextColor = Color.White,
            };
            accept.Clicked += Accept_Clicked;

            cancel = new Button
            {
                BackgroundColor = ZenColor.CancelButtonBackground,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Text = buttonCancel,
                TextColor = Color.White,
            };
            cancel.Clicked += Cancel_Clicked;

            buttonStack = new StackLayout
            {
                VerticalOptions = LayoutOptions.End,
                Spacing = 0,
                Orientation = StackOrientation.Horizontal
            };
            if (!noTitle)
            {
                alertGrid.Children.Add(title, 0, 0);
                alertGrid.Children.Add(customSeparator, 0, 0);
            }
            alertGrid.Children.Add(body, 0, !noTitle ? 1 : 0);
            // A null or empty buttonCancel leaves the cancel button out, so the accept button
            // fills the row alone.
            if (!String.IsNullOrEmpty(buttonCancel))
            {
                buttonStack.Children.Add(cancel);
                onlyOk = false;
            }

            // The button stack is added as the grid's last child; RemoveLastView relies on that to
            // find it.
            buttonStack.Children.Add(accept);
            alertGrid.Children.Add(buttonStack, 0, noTitle ? 1 : 2);
            if (Device.RuntimePlatform == "iOS")
            {
                view.SetAppThemeColor(
                        VisualElement.BackgroundColorProperty,
                        ZenColor.PageBackground,
                        ZenColor.PageBackgroundDark);
            }
            view.Children.Add(alertGrid, 0, 0);
            Content = view;
            var tap2 = new TapGestureRecognizer();
            tap2.Tapped += (s, e) =>
            {
                // Ignored once a close is under way, so a tap during the animation cannot flip the
                // result or pop a second page.
                if (closing) return;
                SetBackgroundFade = true;
                result = false;
                ClosePopupElement();
            };
            backgroundBox.GestureRecognizers.Add(tap2);
        }

        public void RemoveBody()
        {
            // Drops the first row definition and the body label; the other children keep the row
            // numbers they were given, while the row heights move up one place.
            alertGrid.RowDefinitions.RemoveAt(0);
            alertGrid.Children.Remove(body);

        }

        /// <summary>
        /// Inserts a view just above the buttons. The button stack is taken off and a row of the
        /// given height is appended. The new view goes in the row the buttons held, and the buttons
        /// move to the new last row. For a titled alert, three rows become four: the view lands in
        /// row 2, 75 high, and the buttons in row 3 with the given height. Returns the view's Id
        /// for GetElementById.
        /// </summary>
        public Guid AddView(View viewItem, double height, GridUnitType gridUnitType)
        {
            View cancelView = RemoveLastView();

            alertGrid.RowDefinitions.Add(
                    new RowDefinition { Height = new GridLength(height, gridUnitType) });

            alertGrid.Children.Add(viewItem, 0, alertGrid.RowDefinitions.Count - 2);
            alertGrid.Children.Add(cancelView, 0, alertGrid.RowDefinitions.Count - 1);

            view.Children.Remove(alertGrid);
            view.Children.Add(alertGrid, 0, 0);
            Content = view;

            return viewItem.Id;
        }

        private View RemoveLastView()
        {
            View cancelView = null;
            // Takes whichever child was added last; across repeated AddView calls this stays the
            // button stack, because AddView re-adds it last each time.
            cancelView = alertGrid.Children[alertGrid.Children.Count - 1];

            alertGrid.Children.Remove(cancelView);

            return cancelView;
        }

        public View GetElementById(Guid id)
        {
            // Linear search over the alert grid's children; returns null when no child has that
            // Id, including a body removed by RemoveBody.
            return alertGrid.Children.ToList().Find(v => v.Id == id);
        }



        /// <summary>
        /// Shows the alert over the current page and completes with Result once it has closed.
        /// </summary>
        public Task<bool> DisplayZenAlert()
        {
            // Each call replaces the completion source, so only the task from the latest call is
            // completed on close.
            closed = new TaskCompletionSource<bool>();
            INavigation navigation = Application.Current.MainPage.Navigation;
            if (isModal)
            {
                // The push is not awaited; the returned task tracks the closing of the alert, not
                // its showing.
                navigation.PushModalAsync(this);
            }
            else
            {
                navigation.PushAsync(this);
            }
            return closed.Task;
        }

        void Accept_Clicked(object sender, System.EventArgs e)
        {
            if (closing) return;
            SetBackgroundFade = true;
            result = true;
            ClosePopupElement();
        }

        void Cancel_Clicked(object sender, EventArgs e)
        {
            if (closing) return;
            SetBackgroundFade = true;
            result = false;
            ClosePopupElement();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // The fade is not awaited, so the backdrop dims while the alert grid scales.
            backgroundBox.FadeTo(1, 250, null);
            await alertGrid.ScaleTo(1, 500, null);
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // Same margin rule as the popup: an 800 by 400 landscape page gives the grid 56 left
            // and right and 20 top and bottom.
            if (height > width)
            {
                alertGrid.Margin = new Thickness(width * .05, height * .07);
            }
            else
            {
                alertGrid.Margin = new Thickness(width * .07, height * .05);
            }
        }

        public async void ClosePopupElement()
        {
            // closing is never cleared, so an instance closes at most once, even if it is shown
            // again.
            if (closing) return;
            closing = true;
            backgroundBox.FadeTo(0, 250, null);
            await alertGrid.ScaleTo(0, 250, null);
            if (!isModal)
            {
                await Navigation.PopAsync();
            }
            else
            {
                await Navigation.PopModalAsync();
            }
            // Completes the caller's task only after the page has popped, with the result set by
            // whichever handler started the close; TrySetResult ignores any later completion.
            closed?.TrySetResult(result);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }
    }
}
