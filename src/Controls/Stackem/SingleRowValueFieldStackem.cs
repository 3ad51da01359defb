using System;
using Xamarin.Forms;
using MivoTro.Controls.ApolloStyle;

namespace MivoTro.Controls.Stackem
{
    /// <summary>
    /// Form element with a single inner control for entering/viewing/selecting information.
    /// </summary>
    public abstract class SingleRowValueFieldStackem : ValueFieldStackem
    {
        /// <summary>
        /// Measures the caption and value control, and returns a size for them together.
        /// </summary>
        /// <param name="widthConstraint">The constraining width.</param>
        /// <param name="heightConstraint">The constraining height.</param>
        /// <returns>The requested size for the control.</returns>
        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {
            Size valueRequest;
            double baseMaxWidth;
            MeasureChildren(widthConstraint, heightConstraint, out valueRequest, out baseMaxWidth);

            // The caption is measured within the width left over after the value views.
            Size caption = base.OnMeasure(baseMaxWidth, heightConstraint).Request;

            // The caption and the value views sit side by side, so their widths add and the taller
            // of the two sets the height.
            double width = valueRequest.Width + caption.Width;
            double height = Math.Max(valueRequest.Height, caption.Height);

            return new SizeRequest(new Size(width, height));
        }

        /// <summary>
        /// Lays out the caption and value control so they are both within the space allocated.
        /// </summary>
        /// <param name="x">The starting x coordinate.</param>
        /// <param name="y">The starting y coordinate.</param>
        /// <param name="width">The total width for layout.</param>
        /// <param name="height">The total height for layout.</param>
        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            Size valueRequest;
            double baseMaxWidth;
            // Measures again using the width actually given for layout, which can differ from the
            // width passed to OnMeasure.
            MeasureChildren(width, height, out valueRequest, out baseMaxWidth);

            // These offsets are relative to x and y.
            double layoutX = 0;
            double layoutY = 0;

            // The caption gets the left part of the row at full height.
            base.LayoutChildren(x + layoutX, y + layoutY, baseMaxWidth, height);

            // Layout the child elements on the row.
            layoutX += baseMaxWidth;
            // The value views start right after the caption, at their requested width and the full
            // row height.
            ValueViewsLayout.Layout(new Rectangle(x + layoutX, y + layoutY, valueRequest.Width, height));
        }

        /// <summary>
        /// Measures the children of the element with value info given the constraining width, height.
        /// </summary>
        /// <param name="width">The width constraint.</param>
        /// <param name="height">The height constraint.</param>
        /// <param name="valueRequest">The size of the children - returned by reference.</param>
        /// <param name="baseMaxWidth">The space available for the caption - returned by reference.</param>
        private void MeasureChildren(double width, double height, out Size valueRequest, out double baseMaxWidth)
        {
            // The caption's minimum width is reserved first, so the value views can never squeeze
            // the caption below its minimum.
            Size minSize = base.OnMeasure(width, height).Minimum;
            valueRequest = ValueViewsLayout.Measure(width - minSize.Width, height).Request;
            // The caption gets whatever the value views leave. For example, with a width of 300
            // and a caption minimum of 80, the value views are measured against 220; if they
            // request 70, the caption gets 230.
            baseMaxWidth = width - valueRequest.Width;
        }
    }
}
