// Stand-in for the ModernUI library's ModernButton: an ordinary button under the ModernUI name.
using System.Windows.Controls;

namespace FirstFloor.ModernUI.Windows.Controls
{
    public class ModernButton : Button
    {
    }
}
