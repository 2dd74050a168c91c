using System.Globalization;
using System.Threading;

namespace recoverx.Resources.Helper
{
    /// <summary>
    /// Switches the language that the program's strings are read in, and keeps the choice in the
    /// user settings.
    /// </summary>
    public static class CulturesHelper
    {
        public static void ChangeCulture(CultureInfo culture)
        {
            Resources.Culture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;
            Properties.Settings.Default.DefaultCulture = culture;
            Properties.Settings.Default.Save();
        }
    }
}
