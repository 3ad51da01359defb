/*
 * Lays out one horizontal row: a caption label on the left, followed by any views a subclass puts
 * in CaptionViews. The row measures each of them and, when the row is too narrow, re-measures them
 * narrower or drops trailing views. OnMeasure and LayoutChildren both call MeasureChildren, which
 * returns cached ViewInfo measurements, so sizing and arranging follow one width-fitting policy.
 * CaptionViews is copied into the layout's Children by its CollectionChanged handler, so
 * subclasses add views there rather than to Children. Taps on the caption go through the
 * overridable OnCaptionClicked, which raises CaptionClicked.
 */
using MivoTro.Controls.ApolloStyle;
using MivoTro.Utility;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Xamarin.Forms;

namespace MivoTro.Controls.Stackem
{
    public abstract class Stackem : Layout<View>
    {
        /// <summary>
        /// Both rounded-corner properties are only stored by this class; its measure and layout
        /// code never reads them.
        /// </summary>
        public static readonly BindableProperty RoundedCornerRadiusProperty =
            BindableProperty.Create(nameof(RoundedCornerRadius), typeof(double), typeof(Stackem), 0d);

        public static readonly BindableProperty RoundedCornerPaddingProperty =
            BindableProperty.Create(nameof(RoundedCornerPadding), typeof(Thickness), typeof(Stackem), default(Thickness));

        private WeakEvent<EventArgs>.Source _captionClickedEvent = new WeakEvent<EventArgs>.Source();

        /// <summary>
        /// Backing store for CaptionViews. Its CollectionChanged handler, attached in the
        /// constructor, copies additions and removals into Children so those views take part in
        /// measure and layout.
        /// </summary>
        private ObservableCollection<View> _captionViews = new ObservableCollection<View>();

        protected Label uxCaption;

        public Stackem()
        {
            // Layout<T> applies this padding before calling LayoutChildren, so the row's bounds
            // arrive already inset by 10 horizontally and 5 vertically.
            Padding = new Thickness(10, 5);

            // The caption is added to Children before any caption view, and it is always measured
            // and placed first in the row.
            Children.Add(uxCaption = new Label
            {
                MinimumWidthRequest = 50,
                MinimumHeightRequest = 30,
                HorizontalTextAlignment = Xamarin.Forms.TextAlignment.Start,
                VerticalTextAlignment = Xamarin.Forms.TextAlignment.Center,
                FontSize = ApolloFontSizes.Normal,
                TextColor = ApolloColors.PrimaryDarkGray
            });

            // The recognizer sits on the label only, so taps on caption views do not raise
            // CaptionClicked.
            TapGestureRecognizer captionTapGestureRecognizer = new TapGestureRecognizer();
            captionTapGestureRecognizer.Tapped += CaptionTapGestureRecognizer_Tapped;
            uxCaption.GestureRecognizers.Add(captionTapGestureRecognizer);

            _captionViews.CollectionChanged += CaptionViews_CollectionChanged;
        }

        /// <summary>
        /// Add and remove forward to the WeakEvent source, so handlers are held there rather than
        /// in a plain delegate field.
        /// </summary>
        public event EventHandler<EventArgs> CaptionClicked
        {
            add { _captionClickedEvent.Add(value); }
            remove { _captionClickedEvent.Remove(value); }
        }

        public double RoundedCornerRadius
        {
            get
            {
                return (double)GetValue(RoundedCornerRadiusProperty);
            }
            set
            {
                SetValue(RoundedCornerRadiusProperty, value);
            }
        }

        public Thickness RoundedCornerPadding
        {
            get
            {
                return (Thickness)GetValue(RoundedCornerPaddingProperty);
            }
            set
            {
                SetValue(RoundedCornerPaddingProperty, value);
            }
        }

        protected IList<View> CaptionViews
        {
            get
            {
                return _captionViews;
            }
        }

        public string Caption
        {
            get
            {
                return uxCaption.Text;
            }
            set
            {
                uxCaption.Text = value;
            }
        }

        /// <summary>
        /// This floor is applied only to the requested height in OnMeasure; the reported minimum
        /// height is not raised to it. It is a plain auto-property, so setting it starts no
        /// re-measure by itself.
        /// </summary>
        public double MinimumHeight { get; set; } = 35;

        /// <summary>
        /// Request width is the caption plus all retained caption views as fitted by
        /// MeasureChildren, and height is the tallest of them. For example, a 30-high caption with
        /// a 44-high view requests 44, while a lone 30-high caption is raised to MinimumHeight 35.
        /// </summary>
        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {
            ViewInfo captionInfo;
            List<ViewInfo> viewInfos;
            double viewsTotalWidth, viewsTotalMinWidth;
            MeasureChildren(widthConstraint, heightConstraint, out captionInfo, out viewInfos, out viewsTotalWidth,
                out viewsTotalMinWidth);

            Size requestSize = new Size(captionInfo.RequestWidth + viewsTotalWidth, captionInfo.RequestHeight);
            Size minSize = new Size(captionInfo.MinimumWidth + viewsTotalMinWidth, captionInfo.MinimumHeight);

            foreach (ViewInfo viewInfo in viewInfos)
            {
                if (requestSize.Height < viewInfo.RequestHeight)
                {
                    requestSize.Height = viewInfo.RequestHeight;
                }
                if (minSize.Height < viewInfo.MinimumHeight)
                {
                    minSize.Height = viewInfo.MinimumHeight;
                }
            }

            if (requestSize.Height < MinimumHeight)
            {
                requestSize.Height = MinimumHeight;
            }

            return new SizeRequest(requestSize, minSize);
        }

        /// <summary>
        /// Re-runs MeasureChildren at the final size, then places the retained views left to right
        /// after the caption. Each view gets its request width and every child gets the full row
        /// height before alignment. Views dropped by MeasureChildren are not positioned in this
        /// pass.
        /// </summary>
        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            ViewInfo captionInfo;
            List<ViewInfo> viewInfos;
            double viewsTotalWidth, viewsTotalMinWidth;
            MeasureChildren(width, height, out captionInfo, out viewInfos, out viewsTotalWidth,
                out viewsTotalMinWidth);

            double offsetX = 0;
            double offsetY = 0;

            // The caption gets whatever the views leave: with width 300 and views totalling 120,
            // its bound is 180.
            var captionWidth = width - viewsTotalWidth;
            captionInfo.Layout(x + offsetX, y + offsetY, captionWidth, height);
            offsetX += captionWidth;

            for (int i = 0; i < viewInfos.Count; ++i)
            {
                var viewInfo = viewInfos[i];
                viewInfo.Layout(x + offsetX, y + offsetY, viewInfo.RequestWidth, height);
                offsetX += viewInfo.RequestWidth;
            }
        }

        /// <summary>
        /// Subclasses that override this keep CaptionClicked firing only by calling the base, as
        /// TextEditorStackem does.
        /// </summary>
        protected virtual void OnCaptionClicked()
        {
            _captionClickedEvent.RaiseEvent(this, EventArgs.Empty);
        }

        private void CaptionTapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            OnCaptionClicked();
        }

        /// <summary>
        /// Removals are applied before additions, so a Replace notification swaps the old view out
        /// of Children and puts the new one in.
        /// </summary>
        private void CaptionViews_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (View item in e.OldItems)
                {
                    Children.Remove(item);
                }
            }

            if (e.NewItems != null)
            {
                foreach (View item in e.NewItems)
                {
                    Children.Add(item);
                }
            }
        }

        /// <summary>
        /// Measures the caption and every caption view at the full constraint, then re-measures
        /// them to fit if their requests overrun the width. It outputs the caption info, the views
        /// to show in order, and their summed request and minimum widths, which OnMeasure and
        /// LayoutChildren use directly.
        /// </summary>
        private void MeasureChildren(double width, double height, out ViewInfo captionInfo, out List<ViewInfo> viewInfos,
            out double viewsTotalWidth, out double viewsTotalMinWidth)
        {
            captionInfo = new ViewInfo(uxCaption, width, height);

            viewsTotalWidth = 0;
            viewsTotalMinWidth = 0;
            viewInfos = new List<ViewInfo>();

            foreach (View view in _captionViews)
            {
                ViewInfo viewInfo = new ViewInfo(view, width, height);
                viewsTotalMinWidth += viewInfo.MinimumWidth;
                viewsTotalWidth += viewInfo.RequestWidth;
                viewInfos.Add(viewInfo);
            }

            // Nothing is re-measured when caption plus views fit, e.g. 100 + 150 in a width of
            // 300.
            if (captionInfo.RequestWidth + viewsTotalWidth > width)
            {
                // The summed minimums fit, so everything can be shrunk without dropping any view.
                if (captionInfo.MinimumWidth + viewsTotalMinWidth < width)
                {
                    // Even a minimum-width caption leaves too little room for the views at full
                    // request, so both shrink. Example: width 300, caption request 200 minimum 50,
                    // two views requesting 150 each. Since 50 + 300 > 300, the caption is
                    // re-measured at 50 and each view at 150 * 250 / 300 = 125, filling the row
                    // exactly.
                    if (captionInfo.MinimumWidth + viewsTotalWidth > width)
                    {
                        if (captionInfo.MinimumWidth < captionInfo.RequestWidth)
                        {
                            captionInfo.Measure(captionInfo.MinimumWidth, height);
                        }

                        double totalWidth = 0;
                        double totalMinWidth = 0;
                        // Computed after the caption re-measure, so it uses the caption's newly
                        // reported minimum width.
                        double remainWidth = width - captionInfo.MinimumWidth;

                        foreach (var viewInfo in viewInfos)
                        {
                            viewInfo.Measure(viewInfo.RequestWidth * remainWidth / viewsTotalWidth, height);

                            totalMinWidth += viewInfo.MinimumWidth;
                            totalWidth += viewInfo.RequestWidth;
                        }

                        viewsTotalMinWidth = totalMinWidth;
                        viewsTotalWidth = totalWidth;
                    }
                    else
                    {
                        // Only the caption gives way: width 300 with views totalling 200
                        // re-measures the caption at 100, and the views keep their requests.
                        captionInfo.Measure(width - viewsTotalWidth, height);
                    }
                }
                else
                {
                    // Even the minimums overflow. The caption drops to its minimum, and views are
                    // kept in order, each at its minimum, until the remaining width is used up;
                    // later views are left out of viewInfos.
                    if (captionInfo.MinimumWidth < captionInfo.RequestWidth)
                    {
                        captionInfo.Measure(captionInfo.MinimumWidth, height);
                    }

                    double totalWidth = 0;
                    double totalMinWidth = 0;
                    // Uses the caption's request after its re-measure. Example: width 100, caption
                    // 40, views shrinking to 30 each: remainWidth goes 60, 30, 0, so the third
                    // view is dropped.
                    double remainWidth = width - captionInfo.RequestWidth;

                    var retainedViewInfos = new List<ViewInfo>();
                    foreach (var viewInfo in viewInfos)
                    {
                        if (remainWidth <= 0)
                        {
                            break;
                        }

                        if (viewInfo.MinimumWidth < viewInfo.RequestWidth)
                        {
                            viewInfo.Measure(viewInfo.MinimumWidth, height);
                        }

                        totalMinWidth += viewInfo.MinimumWidth;
                        totalWidth += viewInfo.RequestWidth;
                        remainWidth -= viewInfo.RequestWidth;

                        retainedViewInfos.Add(viewInfo);
                    }

                    viewsTotalMinWidth = totalMinWidth;
                    viewsTotalWidth = totalWidth;
                    viewInfos = retainedViewInfos;
                }
            }
        }

        /// <summary>
        /// Pairs a view with its last measured request and minimum sizes. Constructing one measures
        /// the view at once, and each Measure call refreshes all four values.
        /// </summary>
        protected class ViewInfo
        {
            public ViewInfo(View view, double width, double height)
            {
                View = view;
                Measure(width, height);
            }

            public View View { get; private set; }

            public double RequestWidth { get; private set; }

            public double RequestHeight { get; private set; }

            public double MinimumWidth { get; private set; }

            public double MinimumHeight { get; private set; }

            public void Measure(double width, double height)
            {
                var sizeRequest = View.Measure(width, height, MeasureFlags.None);
                RequestWidth = sizeRequest.Request.Width;
                RequestHeight = sizeRequest.Request.Height;
                MinimumWidth = sizeRequest.Minimum.Width;
                MinimumHeight = sizeRequest.Minimum.Height;
            }

            /// <summary>
            /// Overwrites only the cached request width without re-measuring the view, which
            /// changes the content size Layout aligns the view to.
            /// </summary>
            public void SetRequestWidth(double requestWidth)
            {
                RequestWidth = requestWidth;
            }

            /// <summary>
            /// Places the view inside the given bounds, narrowing each axis to the cached request
            /// size according to the view's LayoutOptions alignment.
            /// </summary>
            public void Layout(double x, double y, double width, double height)
            {
                CalculateAlignment(View.HorizontalOptions.Alignment, RequestWidth, ref x, ref width);
                CalculateAlignment(View.VerticalOptions.Alignment, RequestHeight, ref y, ref height);
                View.Layout(new Rectangle(x, y, width, height));
            }

            /// <summary>
            /// Start keeps the position and shrinks the size. Center shifts by half the slack:
            /// bounds at 0 with size 100 and content 40 become position 30, size 40. End shifts by
            /// the full slack (60). Fill matches no case, so the bounds stay as given.
            /// </summary>
            private static void CalculateAlignment(LayoutAlignment alignment, double contentSize,
                ref double boundPosition, ref double boundSize)
            {
                switch (alignment)
                {
                    case LayoutAlignment.Start:
                        boundSize = contentSize;
                        break;

                    case LayoutAlignment.Center:
                        boundPosition += ((boundSize - contentSize) / 2);
                        boundSize = contentSize;
                        break;

                    case LayoutAlignment.End:
                        boundPosition += (boundSize - contentSize);
                        boundSize = contentSize;
                        break;
                }
            }
        }
    }
}
