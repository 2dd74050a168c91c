/*
 * WPF user control whose constructor only loads its XAML-defined layout through
 * InitializeComponent.
 */
using System.Management;
using System.Windows;
using System.Windows.Controls;

namespace RecoveRx
{
    public partial class DiskListItem : UserControl
    {
        public DiskListItem()
        {
            this.InitializeComponent();
        }
    }
}
