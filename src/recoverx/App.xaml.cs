/*
 * At startup, resolves a two-letter country code and passes it to App Center, then starts App
 * Center with the Analytics and Crashes services.
 */
using FirstFloor.ModernUI.Windows.Controls;
using FirstFloor.ModernUI.Windows.Navigation;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Microsoft.Win32;
using System.Globalization;
using System.Windows;

namespace recoverx
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private static void SetCountryCode()
        {
            var code = recoverx.Properties.Settings.Default.CountryCode;
            // The first run stores the current region's code, for example "DE", in settings, so
            // later runs reuse that value even if the region changes.
            if (string.IsNullOrEmpty(code))
            {
                code = RegionInfo.CurrentRegion.TwoLetterISORegionName;
                recoverx.Properties.Settings.Default.CountryCode = code;
                recoverx.Properties.Settings.Default.Save();
            }

            Microsoft.AppCenter.AppCenter.SetCountryCode(code);
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // SetCountryCode runs before Start, so the code is already set when the services
            // begin.
            SetCountryCode();
            Microsoft.AppCenter.AppCenter.Start("<APPCENTER_APP_SECRET>",
            typeof(Microsoft.AppCenter.Analytics.Analytics), typeof(Microsoft.AppCenter.Crashes.Crashes));
        }
    }
}
