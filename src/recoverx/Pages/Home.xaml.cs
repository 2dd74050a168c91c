/*
 * Hosts the home screen and swaps its own Content between the home layout and two child pages,
 * recovery and format. The XAML layout is saved in a static field when the control is built, and
 * the pages are created when it loads. A click subscribes Home to that page's OnHomeClick and sets
 * Content to the page, and the handler puts the saved layout back. The remaining handlers only
 * swap button images and label colours on hover.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using FirstFloor.ModernUI.Presentation;
using recoverx.Common;
using FirstFloor.ModernUI.Windows.Controls;

namespace recoverx.Pages
{
    /// <summary>
    /// Interaction logic for Home.xaml
    /// </summary>
    public partial class Home : UserControl
    {
        /// <summary>
        /// Holds the Content that InitializeComponent produced, so ChildPage_OnHomeClick can
        /// restore the original layout after a child page has replaced it; being static, it keeps
        /// the layout of whichever Home instance was constructed last.
        /// </summary>
        public static object homeObject;

        private Format format;
        private Recoverpage recoveryPage;
        private RecoverResult recoverResult;
        
        public Home()
        {
            InitializeComponent();
            homeObject = this.Content;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The pages are built here rather than on each click, so repeated visits show the same
            // instances with whatever state they kept; if Loaded runs again, new instances replace
            // them and the next click wires them up.
            recoveryPage = new Recoverpage();
            format = new Format();
            recoverResult = RecoverResult.getRecoverResult("F");
        }

        private void RecoverBtn_MouseEnter(object sender, MouseEventArgs e)
        {
            // Relative URIs resolve against the application's resources; each enter and leave pair
            // swaps between the blue and the no-outline image.
            string file_location = "/Images/img_homepage_revover_blue.png";
            recoverBtnImg.Source = new BitmapImage(new Uri(file_location, UriKind.Relative));
        }

        private void RecoverBtnImg_MouseLeave(object sender, MouseEventArgs e)
        {
            string file_location = "/Images/img_homepage_revover_no outline.png";
            recoverBtnImg.Source = new BitmapImage(new Uri(file_location, UriKind.Relative));
        }

        private void FormatBtnImg_MouseEnter(object sender, MouseEventArgs e)
        {
            string file_location = "/Images/img_homepage_format_blue.png";
            formatBtnImg.Source = new BitmapImage(new Uri(file_location, UriKind.Relative));
        }

        private void FormatBtnImg_MouseLeave(object sender, MouseEventArgs e)
        {
            string file_location = "/Images/img_homepage_format_no outline.png";
            formatBtnImg.Source = new BitmapImage(new Uri(file_location, UriKind.Relative));
        }

        private void RecoverBtn_Click(object sender, RoutedEventArgs e)
        {
            // Navigation is ignored while the global aboutIsShow flag is set.
            if (global_var.aboutIsShow) return;

            // The handler is removed before it is added, so repeated visits keep one handler on
            // each page.
            recoverResult.OnHomeClick -= ChildPage_OnHomeClick;
            recoverResult.OnHomeClick += ChildPage_OnHomeClick;

            // Home also listens to recoverResult although only recoveryPage is shown here, so a
            // home request raised from the result page also returns to this layout.
            recoveryPage.OnHomeClick -= ChildPage_OnHomeClick;
            recoveryPage.OnHomeClick += ChildPage_OnHomeClick;

            Content = recoveryPage;
        }

        private void formatBtn_Click(object sender, RoutedEventArgs e)
        {
            if (global_var.aboutIsShow) return;

            format.OnHomeClick -= ChildPage_OnHomeClick;
            format.OnHomeClick += ChildPage_OnHomeClick;

            Content = format;
        }

        private void ChildPage_OnHomeClick(object sender, EventArgs evt)
        {
            // The child page leaves the view but stays in its field, ready for the next visit.
            Content = homeObject;
        }

        private void RecoverGrid_MouseEnter(object sender, MouseEventArgs e)
        {
            // Hover colour for the label; the matching leave handler restores #4d4d4d.
            Color myRgbColor = (Color)ColorConverter.ConvertFromString("#007aff");
            recoverLabel.Foreground = new SolidColorBrush(myRgbColor);
        }

        private void RecoverGrid_MouseLeave(object sender, MouseEventArgs e)
        {
            Color myRgbColor = (Color)ColorConverter.ConvertFromString("#4d4d4d");
            recoverLabel.Foreground = new SolidColorBrush(myRgbColor);
        }

        private void FormatGrid_MouseEnter(object sender, MouseEventArgs e)
        {
            Color myRgbColor = (Color)ColorConverter.ConvertFromString("#007aff");
            formatLabel.Foreground = new SolidColorBrush(myRgbColor);
        }

        private void FormatGrid_MouseLeave(object sender, MouseEventArgs e)
        {
            Color myRgbColor = (Color)ColorConverter.ConvertFromString("#4d4d4d");
            formatLabel.Foreground = new SolidColorBrush(myRgbColor);
        }
    }
}
