using System.Windows;
using System.Windows.Controls;

namespace RecoveRx
{
    /// <summary>
    /// Shows the about text of this version, which the main window keeps in its hidden
    /// AboutTextBlock, in a small dialog centred on that window.
    /// </summary>
    class AboutWindow : Window
    {
        public AboutWindow(Window owner)
        {
            Owner = owner;
            Title = new Language().Main_about;
            Width = 420;
            SizeToContent = SizeToContent.Height;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            Content = new TextBlock
            {
                Text = ((MainWindow)owner).AboutTextBlock.Text,
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(12)
            };
        }
    }
}
