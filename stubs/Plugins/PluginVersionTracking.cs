// Stand-in for Plugin.VersionTracking: the app only imports the namespace (ChatViewListTimeConverter).
namespace Plugin.VersionTracking
{
    public static class CrossVersionTracking { }
}
