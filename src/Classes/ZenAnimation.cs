/*
 * Runs Xamarin.Forms animations on views: a looping spin-and-jump that is started and stopped by
 * name, and a gradual change of a button's background colour. The spin-and-jump is committed to,
 * and aborted on, the page at the top of the navigation stack rather than the view itself. So
 * Begin and End must use the same name while that page is still on top. The colour change
 * interpolates each RGBA channel and returns a task that completes when the animation ends.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Essentials;


namespace Pelviria.Classes
{
    public static class ZenAnimation
    {
        public static void BeginSpinAndJumpAnimation(VisualElement objectToAnimate, string animationName, uint animationLength = 1200, uint animationRate = 16, double peakOfJump = -50, bool clockwise = true, bool repeat = true)
        {
            uint length = animationLength;
            uint rate = animationRate;
            double spin = clockwise ? 360 : -360;
            double jumpHeight = peakOfJump;
            double resetValue = 0;
            var animation = new Animation();

            animation.Add(0, 1, new Animation(v => objectToAnimate.Rotation = v, resetValue, spin, Easing.SinInOut));
            // With the defaults, the view rises to TranslationY -50 in the first 20%, which is 240
            // ms of 1200. It then bounces back to 0 over the remaining 960 ms while the full turn
            // runs across the whole length.
            animation.Add(0.00, 0.2, new Animation(v => objectToAnimate.TranslationY = v, resetValue, jumpHeight, Easing.Linear));
            animation.Add(0.20, 1, new Animation(v => objectToAnimate.TranslationY = v, jumpHeight, resetValue, Easing.BounceOut));
            // The repeat callback returns the flag on each cycle, so with repeat true the
            // animation restarts until it is aborted. The rate is the time in milliseconds between
            // frames.
            animation.Commit(Application.Current.MainPage.Navigation.NavigationStack.Last(), animationName, rate, length, null, null, () => repeat);
        }
        public async static void EndSpinAndJumpAnimation(VisualElement objectToEndAnimation, string animationName)
        {
            try
            {
                // Aborting is retried until the top page reports no running animation with that
                // name. Any exception, such as Last() on an empty stack, is swallowed so that the
                // settle-back below still runs.
                do
                {
                    Application.Current.MainPage.Navigation.NavigationStack.Last().AbortAnimation(animationName);
                } while (Application.Current.MainPage.Navigation.NavigationStack.Last().AnimationIsRunning(animationName));
            }
            catch (Exception e)
            { 
                // catch silently
            }
            await Task.WhenAll(
                objectToEndAnimation.RotateTo(360, 1200, Easing.SinInOut),
                objectToEndAnimation.TranslateTo(0, 0, 250, null)
                );
        }
        public static Task<bool> ChangeButtonBackgroundColorTo(Button button, Xamarin.Forms.Color newColor, uint length = 250, Easing easing = null)
        {
            var ret = Task.FromResult(false);
            // A second call while this animation runs changes nothing and returns a task already
            // completed with false.
            if (!button.AnimationIsRunning(nameof(ChangeButtonBackgroundColorTo)))
            {
                var fromColor = button.BackgroundColor; //save current color
                try
                {
                    // Blends each channel linearly. For example, red going from 0.2 to 0.8 at t =
                    // 0.5 gives 0.5.
                    Func<double, Xamarin.Forms.Color> transform = (t) => Xamarin.Forms.Color.FromRgba(
                                                    fromColor.R + t * (newColor.R - fromColor.R),
                                                    fromColor.G + t * (newColor.G - fromColor.G),
                                                    fromColor.B + t * (newColor.B - fromColor.B),
                                                    fromColor.A + t * (newColor.A - fromColor.A));
                    ret = ButtonColorAnimation(button, nameof(ChangeButtonBackgroundColorTo), transform, length, easing);
                }
                catch (Exception e)
                {
                    button.BackgroundColor = newColor;
                }
            }

            return ret;
        }
        static Task<bool> ButtonColorAnimation(Button button, string name, Func<double, Xamarin.Forms.Color> transform, uint length, Easing easing)
        {
            easing = easing ?? Easing.Linear;
            var taskCompletionSource = new TaskCompletionSource<bool>();

            // Draws a frame every 16 ms and uses linear easing when none is given. The task
            // completes with the flag passed to the finish callback.
            button.Animate<Xamarin.Forms.Color>(name, transform, color => button.BackgroundColor = color, 16, length, easing, (v, c) => taskCompletionSource.SetResult(c));
            return taskCompletionSource.Task;
        }
    }
}
