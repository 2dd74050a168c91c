// Stand-in for the App Center SDK's AppCenter class: starting reporting and setting the country
// code are accepted, and nothing is sent anywhere.
using System;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        public static void Start(string appSecret, params Type[] services)
        {
        }

        public static void SetCountryCode(string countryCode)
        {
        }
    }
}
