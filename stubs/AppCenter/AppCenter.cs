// Stand-in for the App Center SDK's AppCenter class: remembers that reporting was started and sends nothing.
using System;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        private static string countryCode;
        private static Type[] startedServices = new Type[0];

        public static void Start(string appSecret, params Type[] services)
        {
            startedServices = services ?? new Type[0];
        }

        public static void SetCountryCode(string countryCode)
        {
            AppCenter.countryCode = countryCode;
        }
    }
}
