/*
 * Gives a disk list entry a hover highlight: entering the item paints its border blue and leaving
 * restores grey. Both handlers do nothing while global_var.isFormating is set.
 */
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using recoverx.Common;


namespace recoverx.Pages
{
    /// <summary>
    /// DiskListItem.xaml 的互動邏輯
    /// </summary>
    public partial class DiskListItem : UserControl
    {
        public DiskListItem()
        {
            InitializeComponent();
        }

        private void Grid_MouseEnter(object sender, MouseEventArgs e)
        {
            if (!global_var.isFormating)
            {
                // Highlights only when neither canvus nor ItemImageHDD is visible.
                if (this.canvus.Visibility != System.Windows.Visibility.Visible && ItemImageHDD.Visibility != System.Windows.Visibility.Visible)
                {
                    Color colorvalue = (Color)ColorConverter.ConvertFromString("#007aff");
                    itemborder.BorderBrush = new SolidColorBrush(colorvalue);
                }
            }
        }

        private void Disk_MouseLeave(object sender, MouseEventArgs e)
        {
            if (!global_var.isFormating)
            {
                // Unlike the enter handler, this makes no visibility check, so grey is restored
                // whenever no format is running.
                Color colorvalue = (Color)ColorConverter.ConvertFromString("#c3c3c3");
                itemborder.BorderBrush = new SolidColorBrush(colorvalue);
            }
        }
    }
}
