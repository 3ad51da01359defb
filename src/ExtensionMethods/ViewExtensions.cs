/*
 * Adds a tap gesture that plays a short shrink-and-restore bounce on a view. Both BouncyTapped
 * overloads attach a single-tap recognizer; the generic one binds the recognizer's command to a
 * binding path, and the other runs a callback after the animation. A shared set of animating views
 * stops a view from starting a second bounce while one is still running.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using Xamarin.Forms;

namespace MivoTro.ExtensionMethods
{
    static class AnimationDurations
    {
        public const uint QuickTick = 50;

        public const uint QuickestTap = 50;
    }

    static class AnimationScales
    {
        public const double ShrunkScale = 0.8;
    }

    public static class ViewExtensions
    {
        /// <summary>
        /// Static and shared by every view; entries are removed in finally blocks, so an exception
        /// in the animation or callback does not leave a view blocked.
        /// </summary>
        private static HashSet<Xamarin.Forms.View> _animatingViews = new HashSet<Xamarin.Forms.View>();

        public static T BouncyTapped<T>(this T view, string path) where T : Xamarin.Forms.View
        {
            var tapGR = new Xamarin.Forms.TapGestureRecognizer() { NumberOfTapsRequired = 1 };

            tapGR.Tapped += async delegate
            {
                if (!_animatingViews.Contains(view))
                {
                    try
                    {
                        _animatingViews.Add(view);
                        await AnimateView(view);
                    }
                    finally
                    {
                        _animatingViews.Remove(view);
                    }
                }
            };

            // The bound command runs on the tap itself, independent of the Tapped handler, so it
            // fires before the bounce ends and is not suppressed while the view is animating.
            tapGR.SetBinding(Xamarin.Forms.TapGestureRecognizer.CommandProperty, path);

            view.GestureRecognizers.Add(tapGR);
            // Returns the same view so the call can be chained.
            return view;
        }

        public static void BouncyTapped(this Xamarin.Forms.View view, Action<Xamarin.Forms.View> tappedAction)
        {
            var tapGR = new Xamarin.Forms.TapGestureRecognizer() { NumberOfTapsRequired = 1 };

            tapGR.Tapped += async delegate
            {
                if (!_animatingViews.Contains(view))
                {
                    try
                    {
                        _animatingViews.Add(view);
                        await AnimateView(view);
                        // The callback runs only after the bounce completes, and a tap made during
                        // the bounce is ignored entirely.
                        tappedAction.Invoke(view);
                    }
                    finally
                    {
                        _animatingViews.Remove(view);
                    }
                }
            };

            view.GestureRecognizers.Add(tapGR);
        }

        static async Task AnimateView(Xamarin.Forms.View view)
        {
            var oldAnchorX = view.AnchorX;
            var oldAnchorY = view.AnchorY;
            // Scaling is centred near the middle of the view, and the previous anchors are
            // restored once both steps finish.
            view.AnchorX = 0.48;
            view.AnchorY = 0.48;

            // Shrinks to 0.8 over 50 ms, then returns to full size over 50 ms, about 100 ms in
            // all.
            await view.ScaleTo(AnimationScales.ShrunkScale, AnimationDurations.QuickestTap, Xamarin.Forms.Easing.Linear);
            await view.ScaleTo(1.0, AnimationDurations.QuickTick, Xamarin.Forms.Easing.Linear);

            view.AnchorX = oldAnchorX;
            view.AnchorY = oldAnchorY;
        }
    }
}
