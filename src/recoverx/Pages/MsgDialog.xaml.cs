/*
 * Presents a message area (MsgFrame), a status area (StatusFrame) and an icon (MsgIcon), and
 * switches them between states named warning, waiting, pass, finish, fail and ok. Each state
 * method sets the visibility of the three elements, and most also parse an icon path and set its
 * fill. The async variants set their state, wait a fixed or given number of milliseconds and then
 * return true; they never return false and change nothing after the wait, so the caller must pick
 * the next state. The dialog starts in the warning state.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace recoverx.Pages
{
    /// <summary>
    /// Interaction logic for MsgDialog.xaml
    /// </summary>
    public partial class MsgDialog : UserControl
    {
        /// <summary>
        /// Path markup parsed with Geometry.Parse each time a state applies it; finishButton_Click
        /// and passButton_Click both use this one.
        /// </summary>
        private string OKIconData = "M21,7L9,19L3.5,13.5L4.91,12.09L9,16.17L19.59,5.59L21,7Z";
        private string CloseIconData = "M60,35a40,40,0,1,0,40,40A40,40,0,0,0,60,35Zm0,72.5A32.5,32.5,0,1,1,92.5,75,32.54,32.54,0,0,1,60,107.5Z M74.85 54.49 60 69.34 45.15 54.49 39.49 60.15 54.34 75 39.49 89.85 45.15 95.51 60 80.66 74.85 95.51 80.51 89.85 65.66 75 80.51 60.15 74.85 54.49z";

        public MsgDialog()
        {

            InitializeComponent();

            // Default to warning.
            StatusFrame.Visibility = Visibility.Hidden;
            MsgFrame.Visibility = Visibility.Visible;
            MsgIcon.Visibility = Visibility.Hidden;

            // Besides repeating the visibility settings above, this call sets the icon path, its
            // fill and its 150 by 120 size; no other method sets Height or Width, so every later
            // icon keeps that size.
            warningButton_Click();
            this.Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            
        }

        public async Task<bool> OkButton_Click()
        {
            // The visibility changes apply before the first await, so the status view shows at
            // once; the wait is fixed at 10000 ms, ten seconds.
            StatusFrame.Visibility = Visibility.Visible;
            MsgFrame.Visibility = Visibility.Hidden;
            await Task.Delay(10000);
            return true;
        }


        public void finishButton_Click()
        {
            StatusFrame.Visibility = Visibility.Hidden;
            MsgFrame.Visibility = Visibility.Visible;
            MsgIcon.Visibility = Visibility.Visible;
            MsgIcon.Data = Geometry.Parse(OKIconData);
            MsgIcon.Fill = Brushes.Green;
        }

        /// <summary>
        /// Produces the same state as finishButton_Click.
        /// </summary>
        public void passButton_Click()
        {
            StatusFrame.Visibility = Visibility.Hidden;
            MsgFrame.Visibility = Visibility.Visible;
            MsgIcon.Visibility = Visibility.Visible;
            MsgIcon.Data = Geometry.Parse(OKIconData);
            MsgIcon.Fill = Brushes.Green;
        }

        /// <summary>
        /// Uses the close icon in the failure red that the format result dialog uses.
        /// </summary>
        public void failButton_Click()
        {
            StatusFrame.Visibility = Visibility.Hidden;
            MsgFrame.Visibility = Visibility.Visible;
            MsgIcon.Visibility = Visibility.Visible;
            MsgIcon.Data = Geometry.Parse(CloseIconData);
            MsgIcon.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#960014"));
        }

        public async Task<bool> waitingButton_Click(int delay)
        {
            StatusFrame.Visibility = Visibility.Visible;
            MsgFrame.Visibility = Visibility.Visible;
            MsgIcon.Visibility = Visibility.Hidden;
            // Task.Delay waits forever for -1 and throws ArgumentOutOfRangeException for any other
            // negative value; 0 completes right away.
            await Task.Delay(delay);
            return true;
        }

        public void waitingButton_Click()
        {
            // Same state as the overload above, without waiting, for callers that switch state
            // themselves.
            StatusFrame.Visibility = Visibility.Visible;
            MsgFrame.Visibility = Visibility.Visible;
            MsgIcon.Visibility = Visibility.Hidden;
        }


        public void warningButton_Click()
        {
            // Hidden, unlike Collapsed, keeps the status area reserving its layout space.
            StatusFrame.Visibility = Visibility.Hidden;
            MsgFrame.Visibility = Visibility.Visible;
            MsgIcon.Visibility = Visibility.Visible;

            MsgIcon.Data = Geometry.Parse("M95.49,113.45h-71a6.9,6.9,0,0,1-6.06-3.56,7.17,7.17,0,0,1,0-7.13L53.94,40.11a6.93,6.93,0,0,1,12.12,0l35.49,62.65a7.17,7.17,0,0,1,0,7.13A6.9,6.9,0,0,1,95.49,113.45Zm-70.33-7.52H94.83L60,44.45ZM56.31 65.25 h7.38v23.27h-7.38zM56.31 92.5 h7.38v7.38h-7.38z");
            MsgIcon.Height = 150;
            MsgIcon.Width = 120;
            Color myRgbColor = (Color)ColorConverter.ConvertFromString("#ceced2");
            MsgIcon.Fill = new SolidColorBrush(myRgbColor);

        }




    }
}
