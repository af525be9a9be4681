/*
 * Hosts a carousel for receiving goods without a purchase order. It starts with one general page,
 * and outside callers append more pages or trim them away. Trimming always keeps the first child
 * and can be triggered by a "removePages" message from a ReceiveWithoutPOGeneralPage or by the
 * public methods. Adding and the latched removal each run once until their flag is reset through
 * the public properties. A static flag marks while the page is showing, and on each appearance any
 * items pages drop an empty line.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Pelviria.Data;
using Pelviria.Lang;
using Pelviria.Views.Elements;


namespace Pelviria
{
    public class ReceiveWithoutPOPage : CarouselPage
    {
        string mReceiveWithoutPO;
        string mAcceptDelivery;
        string mLeaveScreen;
        string mLeaveScreenMessage;
        string mYes;
        string mNo;

        /// <summary>
        /// Static, so every instance shares it; it reads true between this page's OnAppearing and
        /// OnDisappearing.
        /// </summary>
        public static bool receivePageOn = false;
        bool childrenRemoved = false;
        bool childrenAdded = false;


        /// <summary>
        /// Setting this false is the only way to re-arm AddPageCarousel after its first call;
        /// assigning the current value does nothing.
        /// </summary>
        public bool ChildrenAdded { get { return childrenAdded; } set { if (value == childrenAdded){ return; }childrenAdded = value; }}
        /// <summary>
        /// Likewise re-arms RemoveCarouselPages; while true, that method removes nothing.
        /// </summary>
        public bool ChildrenRemoved { get { return childrenRemoved; } set { if (value == childrenRemoved) { return; } childrenRemoved = value; } }

        public ReceiveWithoutPOPage()
        {

            On<iOS>().SetUseSafeArea(true);

            // Must run before Title is set, since the title reads a string this fills.
            InitLexicon();
            Title = mReceiveWithoutPO;


            // This general page stays at index 0; both removal methods stop before it.
            Children.Add(new ReceiveWithoutPOGeneralPage()
            {
                Title = mReceiveWithoutPO,
                Padding = new Thickness(5, 5, 5, 5)
            });

            MessagingCenter.Subscribe<ReceiveWithoutPOGeneralPage>(this, "removePages", (sender) =>
            {
                RemovePages();
             
            });
          

            new Command<Type>(async (Type pageType) =>
            {

                var answer = new ZenAlert(mLeaveScreen, mLeaveScreenMessage, mYes, mNo, true);
                await answer.DisplayZenAlert();


                if (answer.Result)
                {

                    Navigation.PopAsync();
                }

            });



        }


        void InitLexicon()
        {
            // The localized "WithoutPO" text is a format string with the purchase-order concept
            // filling its placeholder, prefixed with "Receive" and a space.
            mReceiveWithoutPO = App.GetString("Receive") + " " + String.Format(App.GetString("WithoutPO"), Lexicon.GetConcept("PURCHASEORDER", true, true));
            mAcceptDelivery = App.GetString("AcceptDelivery");
            mLeaveScreen = App.GetString("LeaveScreen");
            mLeaveScreenMessage = App.GetString("LeaveScreenMessage");
            mYes = App.GetString("Yes");
            mNo = App.GetString("No");

        }

        protected override void OnAppearing()
        {


            receivePageOn = true;
            try
            {
                // Uses an exact GetType match, so only pages whose runtime type is
                // ReceiveWithoutPOItemsPage are cleaned; any exception ends the loop silently.
                foreach (Xamarin.Forms.Page p in Children)
                {
                    if (p.GetType() == typeof(ReceiveWithoutPOItemsPage))
                    {
                        ((ReceiveWithoutPOItemsPage)p).RemoveEmptyLine();
                    }

                }
            }
            catch (Exception e)
            { }




        }


        /// <summary>
        /// Removes children from the last down to index 1: four children lose indices 3, 2 and 1,
        /// leaving only the general page; with zero or one child the loop never runs, and a failed
        /// removal stops it.
        /// </summary>
        public void RemovePages()
        {
            int i = Children.Count - 1;
            while (i > 0)
            {
                try
                {
                    this.Children.RemoveAt(i--);
                }
                catch (Exception e)
                {
                    break;
                }

            }
        }


        public void RemoveCarouselPages()
        {
            int i = Children.Count - 1;
            // Same trimming as RemovePages, but only while childrenRemoved is false.
            while (i > 0 && !childrenRemoved)
            {
                try
                {
                    this.Children.RemoveAt(i--);


                }
                catch (Exception e)
                {
                    break;
                }

            }
            // Set even when nothing was removed, so later calls do nothing until ChildrenRemoved
            // is set false.
            childrenRemoved = true;
        }

        public void AddPageCarousel(ContentPage[] pages)
        {
            // Pages are appended in array order after existing children; the latch is set
            // regardless, so a second call adds nothing.
            if (!childrenAdded)
            {


                foreach (ContentPage con in pages)
                {
                    this.Children.Add(con);
                }
            }
            childrenAdded = true;

        }
        protected override void OnDisappearing()
        {
            receivePageOn = false;

            base.OnDisappearing();

        }

    }

}
