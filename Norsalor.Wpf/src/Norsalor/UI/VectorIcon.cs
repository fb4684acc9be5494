/*
 * Two WPF controls that draw their own shapes in OnRender with the Foreground brush, without any
 * template. VectorIcon draws a window-caption glyph chosen by Kind and redraws when Kind changes.
 * RotateVectorIcon draws a fixed arc and spins it with a rotation animation that is started and
 * removed as the control's visibility changes. Both controls default to a square size.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Norsalor.UI
{
    /// <summary>
    /// A title-bar icon drawn with lines in the Foreground brush; Kind says which one.
    /// </summary>
    public class VectorIcon : Control
    {
        /// <summary>
        /// AffectsRender makes a change of Kind call OnRender again; the default glyph is
        /// WindowClose.
        /// </summary>
        public static readonly DependencyProperty KindProperty = DependencyProperty.Register(nameof(Kind),
            typeof(VectorIconKind), typeof(VectorIcon),
            new FrameworkPropertyMetadata(VectorIconKind.WindowClose, FrameworkPropertyMetadataOptions.AffectsRender));

        static VectorIcon()
        {
            // Sets the default size to 12 by 12, which an explicit Width or Height overrides.
            WidthProperty.OverrideMetadata(typeof(VectorIcon), new FrameworkPropertyMetadata(12.0));
            HeightProperty.OverrideMetadata(typeof(VectorIcon), new FrameworkPropertyMetadata(12.0));
        }

        public VectorIconKind Kind
        {
            get { return (VectorIconKind)GetValue(KindProperty); }
            set { SetValue(KindProperty, value); }
        }

        protected override void OnRender(DrawingContext dc)
        {
            // The stroke is centred on each line, so lines drawn on the edges put half of their
            // 1.5 width outside the bounds.
            var pen = new Pen(Foreground, 1.5);
            double w = ActualWidth, h = ActualHeight;
            // A Kind value not listed here draws nothing.
            switch (Kind)
            {
                case VectorIconKind.WindowClose:
                    dc.DrawLine(pen, new Point(0, 0), new Point(w, h));
                    dc.DrawLine(pen, new Point(w, 0), new Point(0, h));
                    break;
                case VectorIconKind.WindowMaximize:
                    dc.DrawRectangle(null, pen, new Rect(0, 0, w, h));
                    break;
                case VectorIconKind.WindowMinimize:
                    dc.DrawLine(pen, new Point(0, h), new Point(w, h));
                    break;
                case VectorIconKind.WindowRestore:
                    // At 12 by 12, the front window is the rectangle from (0,3) to (9,12). The
                    // four lines that follow trace the back window's visible outline: from (3,3)
                    // up to (3,0), across to (12,0), down to (12,9) and back to (9,9).
                    dc.DrawRectangle(null, pen, new Rect(0, h / 4, w * 3 / 4, h * 3 / 4));
                    dc.DrawLine(pen, new Point(w / 4, h / 4), new Point(w / 4, 0));
                    dc.DrawLine(pen, new Point(w / 4, 0), new Point(w, 0));
                    dc.DrawLine(pen, new Point(w, 0), new Point(w, h * 3 / 4));
                    dc.DrawLine(pen, new Point(w, h * 3 / 4), new Point(w * 3 / 4, h * 3 / 4));
                    break;
            }
        }
    }

    /// <summary>
    /// The busy spinner: a three-quarter circle that turns while the control is visible.
    /// </summary>
    public class RotateVectorIcon : Control
    {
        private readonly RotateTransform rotation = new RotateTransform();

        static RotateVectorIcon()
        {
            WidthProperty.OverrideMetadata(typeof(RotateVectorIcon), new FrameworkPropertyMetadata(24.0));
            HeightProperty.OverrideMetadata(typeof(RotateVectorIcon), new FrameworkPropertyMetadata(24.0));
        }

        public RotateVectorIcon()
        {
            // The transform rotates the control about its centre rather than its top-left corner.
            RenderTransform = rotation;
            RenderTransformOrigin = new Point(0.5, 0.5);
            // While visible, the control turns once per second without end; when hidden, passing
            // null removes the animation, so the spinning stops.
            IsVisibleChanged += (sender, e) => rotation.BeginAnimation(RotateTransform.AngleProperty, IsVisible
                ? new DoubleAnimation(0, 360, TimeSpan.FromSeconds(1)) { RepeatBehavior = RepeatBehavior.Forever }
                : null);
        }

        protected override void OnRender(DrawingContext dc)
        {
            // At 24 by 24, r is 10, which leaves room for the 3-wide pen inside the bounds.
            double r = Math.Min(ActualWidth, ActualHeight) / 2 - 2;
            var center = new Point(ActualWidth / 2, ActualHeight / 2);
            var arc = new PathFigure { StartPoint = new Point(center.X, center.Y - r) };
            // The arc runs clockwise as the large arc from the top point to the left point, which
            // covers 270 degrees.
            arc.Segments.Add(new ArcSegment(new Point(center.X - r, center.Y), new Size(r, r), 0, true,
                SweepDirection.Clockwise, true));
            dc.DrawGeometry(null, new Pen(Foreground, 3), new PathGeometry(new[] { arc }));
        }
    }
}
