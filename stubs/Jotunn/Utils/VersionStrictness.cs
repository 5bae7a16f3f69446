// Stand-in for Jotunn (VersionStrictness): which part of the version must match between peers.
namespace Jotunn.Utils
{
    public enum VersionStrictness
    {
        Patch
    }
}
