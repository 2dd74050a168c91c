// Stand-in for the App Center SDK's Crashes service: writes tracked errors to the trace output instead of sending them.
using System;
using System.Diagnostics;

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        public static void TrackError(Exception exception)
        {
            Trace.TraceError("Tracked error: {0}", exception);
        }
    }
}
