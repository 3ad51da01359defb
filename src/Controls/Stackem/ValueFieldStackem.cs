/*
 * Adds a second container, ValuesLayout, as a child of the Stackem row. Subclasses fill it through
 * ValueViews and measure or place it through ValueViewsLayout. Taps anywhere on that container
 * raise ValueClicked via the overridable OnValueClicked. ValuesLayout arranges its children left
 * to right: MeasureChildren fits them to the width by shrinking the ones that can shrink, and
 * LayoutChildren then gives any spare width to views whose HorizontalOptions expand.
 */
using MivoTro.Controls.ApolloStyle;
using MivoTro.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace MivoTro.Controls.Stackem
{
    public abstract class ValueFieldStackem : Stackem
    {
        /// <summary>
        /// Stores ValueClicked handlers; the event accessors forward to it the same way
        /// CaptionClicked does in Stackem.
        /// </summary>
        private WeakEvent<EventArgs>.Source _valueClickedEvent = new WeakEvent<EventArgs>.Source();

        private TapGestureRecognizer _valueTapGestureRecognizer;
        private ValuesLayout uxValuesLayout;

        public ValueFieldStackem()
        {
            _valueTapGestureRecognizer = new TapGestureRecognizer();
            _valueTapGestureRecognizer.Tapped += ValueTapGestureRecognizer_Tapped;

            // Added directly to Children rather than to CaptionViews, so Stackem's own measure and
            // layout skip it and a subclass positions it, as TextEditorStackem does.
            Children.Add(uxValuesLayout = new ValuesLayout());
            // The recognizer sits on the container, not on each value view, so one handler covers
            // taps on any of them.
            uxValuesLayout.GestureRecognizers.Add(_valueTapGestureRecognizer);
        }

        public event EventHandler<EventArgs> ValueClicked
        {
            add { _valueClickedEvent.Add(value); }
            remove { _valueClickedEvent.Remove(value); }
        }

        /// <summary>
        /// Returns the container's live Children list, so adding a view here adds it to
        /// ValuesLayout directly.
        /// </summary>
        protected IList<View> ValueViews
        {
            get
            {
                return uxValuesLayout.Children;
            }
        }

        protected View ValueViewsLayout
        {
            get
            {
                return uxValuesLayout;
            }
        }

        protected virtual void OnValueClicked()
        {
            _valueClickedEvent.RaiseEvent(this, EventArgs.Empty);
        }

        private void ValueTapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            OnValueClicked();
        }

        protected class ValuesLayout : Layout<View>
        {
            /// <summary>
            /// Request and minimum widths are the fitted sums from MeasureChildren. Each height is
            /// the tallest child's, starting at 0, so an empty layout measures as zero by zero.
            /// </summary>
            protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
            {
                List<ViewInfo> viewInfos;
                double requestWidth, minimumWidth;
                MeasureChildren(widthConstraint, heightConstraint, out viewInfos, out requestWidth, out minimumWidth);

                Size request = new Size(requestWidth, 0);
                Size min = new Size(minimumWidth, 0);

                foreach (var viewInfo in viewInfos)
                {
                    if (request.Height < viewInfo.RequestHeight)
                    {
                        request.Height = viewInfo.RequestHeight;
                    }
                    if (min.Height < viewInfo.MinimumHeight)
                    {
                        min.Height = viewInfo.MinimumHeight;
                    }
                }

                return new SizeRequest(request, min);
            }

            /// <summary>
            /// Each view starts with a bound of its request width and the full height. When there
            /// is spare width and some view expands horizontally, the expanding views share the
            /// spare width in proportion to their requests. Views are then placed left to right,
            /// each offset by the bound widths of those before it.
            /// </summary>
            protected override void LayoutChildren(double x, double y, double width, double height)
            {
                List<ViewInfo> viewInfos;
                double requestWidth, minimumWidth;
                MeasureChildren(width, height, out viewInfos, out requestWidth, out minimumWidth);

                Queue<LayoutInfo> expandableInfos = new Queue<LayoutInfo>();
                List<LayoutInfo> layoutInfos = new List<LayoutInfo>();

                double totalExpandableRequest = 0;

                foreach (var viewInfo in viewInfos)
                {
                    LayoutInfo layoutInfo = new LayoutInfo(viewInfo) { BoundingHeight = height };

                    if (layoutInfo.NeedExpand)
                    {
                        totalExpandableRequest += viewInfo.RequestWidth;
                        expandableInfos.Enqueue(layoutInfo);
                    }

                    layoutInfos.Add(layoutInfo);
                }

                if (width > requestWidth && expandableInfos.Count > 0)
                {
                    // Example: width 300, requests totalling 200, expanding views requesting 60
                    // and 40. The expandable pool is 100 + 100 = 200, so the first gets 60 * 200 /
                    // 100 = 120 and the last takes the remaining 80.
                    double totalExpandableWidth = totalExpandableRequest + width - requestWidth;
                    double remainExpandableWidth = totalExpandableWidth;

                    while (expandableInfos.Count > 1)
                    {
                        var layoutInfo = expandableInfos.Dequeue();
                        double expandWidth = layoutInfo.ViewInfo.RequestWidth * totalExpandableWidth / totalExpandableRequest;
                        layoutInfo.BoundingWidth = expandWidth;
                        remainExpandableWidth -= expandWidth;
                    }

                    expandableInfos.Dequeue().BoundingWidth = remainExpandableWidth;
                }

                double offsetX = 0;
                foreach (var layoutInfo in layoutInfos)
                {
                    layoutInfo.Layout(x + offsetX, y);
                    offsetX += layoutInfo.BoundingWidth;
                }
            }

            /// <summary>
            /// Measures every child at full width. If they fit, or the summed request equals the
            /// summed minimum, those first measurements stand.
            /// </summary>
            private void MeasureChildren(double width, double height, out List<ViewInfo> viewInfos, out double requestWidth, out double minimumWidth)
            {
                viewInfos = new List<ViewInfo>();
                requestWidth = 0;
                minimumWidth = 0;

                foreach (View view in Children)
                {
                    ViewInfo viewInfo = new ViewInfo(view, width, height);
                    requestWidth += viewInfo.RequestWidth;
                    minimumWidth += viewInfo.MinimumWidth;
                    viewInfos.Add(viewInfo);
                }

                if (requestWidth <= width || requestWidth == minimumWidth)
                {
                    return;
                }

                // The minimums fit, so fixed-size views keep their request and the shrinkable ones
                // split what is left in proportion to their requests. Example: width 200, A fixed
                // at 100, B request 120 minimum 20, C request 80 minimum 20. The pool is 100 and
                // the shrinkable requests total 200, so B is measured at 60 and C, being last, at
                // the remaining 40.
                if (minimumWidth < width)
                {
                    double totalWidth = 0;
                    double totalMinimumWidth = 0;
                    double retainedWidth = 0;

                    Queue<ViewInfo> measurableViews = new Queue<ViewInfo>();
                    foreach (var viewInfo in viewInfos)
                    {
                        if (viewInfo.MinimumWidth < viewInfo.RequestWidth)
                        {
                            measurableViews.Enqueue(viewInfo);
                        }
                        else
                        {
                            retainedWidth += viewInfo.RequestWidth;
                            totalMinimumWidth += viewInfo.MinimumWidth;
                            totalWidth += viewInfo.RequestWidth;
                        }
                    }

                    // No child can shrink, so the first measurements are kept.
                    if (measurableViews.Count <= 0)
                    {
                        return;
                    }

                    double measurableWidth = requestWidth - retainedWidth;
                    double remainWidth = width - retainedWidth;
                    double remainMeasurableWidth = remainWidth;

                    while (measurableViews.Count > 1)
                    {
                        var viewInfo = measurableViews.Dequeue();
                        double measureWidth = viewInfo.RequestWidth * remainWidth / measurableWidth;
                        viewInfo.Measure(measureWidth, height);

                        totalMinimumWidth += viewInfo.MinimumWidth;
                        totalWidth += viewInfo.RequestWidth;
                        remainMeasurableWidth -= measureWidth;
                    }

                    var lastViewInfo = measurableViews.Dequeue();
                    // The last shrinkable view takes the remainder rather than its proportional
                    // share, so the measured widths add up to remainWidth exactly.
                    lastViewInfo.Measure(remainMeasurableWidth, height);

                    totalMinimumWidth += lastViewInfo.MinimumWidth;
                    totalWidth += lastViewInfo.RequestWidth;

                    minimumWidth = totalMinimumWidth;
                    requestWidth = totalWidth;
                }
                else
                {
                    // Even the minimums do not fit, so every shrinkable view is re-measured at its
                    // minimum. The reported request width becomes the summed minimum from the
                    // first pass.
                    foreach (var viewInfo in viewInfos)
                    {
                        if (viewInfo.MinimumWidth < viewInfo.RequestWidth)
                        {
                            viewInfo.Measure(viewInfo.MinimumWidth, height);
                        }
                    }

                    requestWidth = minimumWidth;
                }
            }

            /// <summary>
            /// Holds per-view layout bounds for one LayoutChildren pass. BoundingWidth starts at
            /// the view's request and may be widened for expansion before Layout hands it to
            /// ViewInfo.Layout for alignment.
            /// </summary>
            private class LayoutInfo
            {
                public LayoutInfo(ViewInfo viewInfo)
                {
                    ViewInfo = viewInfo;
                    BoundingWidth = ViewInfo.RequestWidth;
                    // LayoutChildren overwrites this with the full layout height right after
                    // construction.
                    BoundingHeight = ViewInfo.RequestHeight;
                }

                public ViewInfo ViewInfo { get; private set; }

                public bool NeedExpand
                {
                    get
                    {
                        return ViewInfo.View.HorizontalOptions.Expands;
                    }
                }

                public double BoundingWidth { get; set; }

                public double BoundingHeight { get; set; }

                public void Layout(double x, double y)
                {
                    ViewInfo.Layout(x, y, BoundingWidth, BoundingHeight);
                }
            }
        }
    }
}
