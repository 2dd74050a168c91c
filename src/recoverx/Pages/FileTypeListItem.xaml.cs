using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace recoverx.Pages
{
    /// <summary>
    /// FileTypeListItem.xaml 的互動邏輯
    /// </summary>
    public partial class FileTypeListItem : UserControl
    {
        /// <summary>
        /// Check box and caption shown side by side in a grid for one file type.
        /// </summary>
        public FileTypeListItem()
        {
            InitializeComponent();
        }
    }
}
