// Stand-in for the MahApps.Metro library's MetroWindow: a plain window that also accepts the ShowIconOnTitleBar setting.
using System.Windows;

namespace MahApps.Metro.Controls
{
    public class MetroWindow : Window
    {
        public static readonly DependencyProperty ShowIconOnTitleBarProperty = DependencyProperty.Register(
            nameof(ShowIconOnTitleBar), typeof(bool), typeof(MetroWindow), new PropertyMetadata(true));

        public bool ShowIconOnTitleBar
        {
            get { return (bool)GetValue(ShowIconOnTitleBarProperty); }
            set { SetValue(ShowIconOnTitleBarProperty, value); }
        }
    }
}
