// Stand-in for the FontAwesome.WPF library's ImageAwesome: draws a ring of dots for the Spinner icon and rotates it while Spin is true.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using StandIn;

namespace FontAwesome.WPF
{
    public class ImageAwesome : Control
    {
        public static readonly DependencyProperty IconProperty = DependencyProperty.Register(
            nameof(Icon), typeof(FontAwesomeIcon), typeof(ImageAwesome),
            new FrameworkPropertyMetadata(FontAwesomeIcon.None, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty SpinProperty = DependencyProperty.Register(
            nameof(Spin), typeof(bool), typeof(ImageAwesome),
            new PropertyMetadata(false, (d, e) => ((ImageAwesome)d).UpdateSpin()));

        private readonly RotateTransform rotation;

        public ImageAwesome()
        {
            rotation = Spinner.Attach(this);
        }

        public FontAwesomeIcon Icon
        {
            get { return (FontAwesomeIcon)GetValue(IconProperty); }
            set { SetValue(IconProperty, value); }
        }

        public bool Spin
        {
            get { return (bool)GetValue(SpinProperty); }
            set { SetValue(SpinProperty, value); }
        }

        protected override Size MeasureOverride(Size constraint)
        {
            return new Size(16, 16);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            if (Icon != FontAwesomeIcon.Spinner)
            {
                return;
            }

            Spinner.Draw(this, drawingContext, 0.15);
        }

        private void UpdateSpin()
        {
            Spinner.Turn(rotation, Spin);
        }
    }
}
