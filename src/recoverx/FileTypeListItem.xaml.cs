using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace RecoveRx
{
    /// <summary>
    /// FileTypeListItem.xaml 的互動邏輯
    /// </summary>
    public partial class FileTypeListItem : UserControl
    {
        /// <summary>
        /// Check box and caption shown in a horizontal row for one file type.
        /// </summary>
        public FileTypeListItem()
        {
            InitializeComponent();
        }
    }
}
