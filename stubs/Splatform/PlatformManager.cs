// Stand-in for Splatform (PlatformManager): the game's platform layer, reduced to the local user
// of the distribution platform this process runs on.
namespace Splatform
{
    public static class PlatformManager
    {
        public static IDistributionPlatform DistributionPlatform { get; } = new LocalDistributionPlatform();
    }
}
