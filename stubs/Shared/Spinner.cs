// Shared by the stand-ins' busy indicators (ModernUI, MahApps.Metro, FontAwesome.WPF): draws a ring
// of dots and turns it. Each stand-in compiles this file in.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace StandIn
{
    /// <summary>
    /// Attach centers a rotation on the control, Draw paints eight dots on its edge with opacity
    /// rising from one eighth to full, and Turn spins that rotation once per second endlessly or
    /// stops it.
    /// </summary>
    internal static class Spinner
    {
        private const int DotCount = 8;

        public static RotateTransform Attach(Control control)
        {
            var rotation = new RotateTransform();
            control.RenderTransform = rotation;
            control.RenderTransformOrigin = new Point(0.5, 0.5);
            return rotation;
        }

        public static void Draw(Control control, DrawingContext drawingContext, double dotScale)
        {
            var center = new Point(control.ActualWidth / 2, control.ActualHeight / 2);
            double radius = Math.Min(control.ActualWidth, control.ActualHeight) / 2;
            double dotRadius = radius * dotScale;
            Brush brush = control.Foreground ?? Brushes.Black;
            for (int i = 0; i < DotCount; i++)
            {
                double angle = 2 * Math.PI * i / DotCount;
                var dot = new Point(center.X + (radius - dotRadius) * Math.Sin(angle), center.Y - (radius - dotRadius) * Math.Cos(angle));
                drawingContext.PushOpacity((i + 1.0) / DotCount);
                drawingContext.DrawEllipse(brush, null, dot, dotRadius, dotRadius);
                drawingContext.Pop();
            }
        }

        public static void Turn(RotateTransform rotation, bool turning)
        {
            var animation = turning ? new DoubleAnimation(0, 360, TimeSpan.FromSeconds(1)) { RepeatBehavior = RepeatBehavior.Forever } : null;
            rotation.BeginAnimation(RotateTransform.AngleProperty, animation);
        }
    }
}
