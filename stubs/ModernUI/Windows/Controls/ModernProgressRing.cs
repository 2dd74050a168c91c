// Stand-in for the ModernUI library's ModernProgressRing: a rotating ring of dots shown while IsActive.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using StandIn;

namespace FirstFloor.ModernUI.Windows.Controls
{
    public class ModernProgressRing : Control
    {
        public static readonly DependencyProperty IsActiveProperty = DependencyProperty.Register(
            nameof(IsActive), typeof(bool), typeof(ModernProgressRing),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender, (d, e) => ((ModernProgressRing)d).UpdateSpin()));

        private readonly RotateTransform rotation;

        public ModernProgressRing()
        {
            rotation = Spinner.Attach(this);
        }

        public bool IsActive
        {
            get { return (bool)GetValue(IsActiveProperty); }
            set { SetValue(IsActiveProperty, value); }
        }

        protected override Size MeasureOverride(Size constraint)
        {
            return new Size(40, 40);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            if (!IsActive)
            {
                return;
            }

            Spinner.Draw(this, drawingContext, 0.12);
        }

        private void UpdateSpin()
        {
            Spinner.Turn(rotation, IsActive);
        }
    }
}
