using System.Windows;

namespace RecoveRx
{
    public partial class App : Application
    {
    }
}
