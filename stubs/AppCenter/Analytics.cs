// Stand-in for the App Center SDK's Analytics service: only a marker type passed to AppCenter.Start.
namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
    }
}
