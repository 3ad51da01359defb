/*
 * Places visible children in rows from left to right, 5 units apart, and starts a new row when the
 * next child would pass the available width. Measuring and layout share one pass, Arrange.
 * Measuring runs it with layout false to get only the size, and layout runs it with layout true to
 * also place each child, so both use the same row breaks. Hidden children take no space.
 */
using System;
using Xamarin.Forms;

namespace MivoTro.Controls
{
    /// <summary>
    /// Lays its children out left to right, wrapping onto a new row when a row is full.
    /// </summary>
    public class FlowLayout : Layout<View>
    {
        const double Spacing = 5;

        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {
            var size = Arrange(0, 0, widthConstraint, false);
            return new SizeRequest(size);
        }

        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            Arrange(x, y, width, true);
        }

        // Places (or only measures) the children in rows; returns the size they take.
        Size Arrange(double x, double y, double width, bool layout)
        {
            double rowX = 0, rowY = 0, rowHeight = 0, usedWidth = 0;
            foreach (var child in Children)
            {
                if (!child.IsVisible)
                {
                    continue;
                }

                var request = child.Measure(width, double.PositiveInfinity, MeasureFlags.IncludeMargins).Request;
                // The rowX > 0 check keeps a child that is wider than the row on the current row
                // when it comes first, so no empty row is left. For example, with width 100 and
                // children 40, 40 and 40 wide, the third child starts a second row because 90 + 40
                // > 100.
                if (rowX > 0 && rowX + request.Width > width)
                {
                    rowX = 0;
                    rowY += rowHeight + Spacing;
                    rowHeight = 0;
                }

                if (layout)
                {
                    // Measured sizes include margins, so the margins are taken off to get the
                    // child's own frame.
                    child.Layout(new Rectangle(x + rowX + child.Margin.Left, y + rowY + child.Margin.Top,
                        request.Width - child.Margin.Left - child.Margin.Right, request.Height - child.Margin.Top - child.Margin.Bottom));
                }

                rowX += request.Width + Spacing;
                rowHeight = Math.Max(rowHeight, request.Height);
                usedWidth = Math.Max(usedWidth, rowX - Spacing);
            }

            // In the 40, 40, 40 case this returns width 85, the widest row without its trailing
            // spacing, and a height of both rows plus one spacing.
            return new Size(usedWidth, rowY + rowHeight);
        }
    }
}
