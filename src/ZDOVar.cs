/*
 * Holds a shared ZDO key, the stable hash for an expire time.
 */
namespace ZenPortal;

static class ZDOVar
{
    public static readonly int ExpireTime = "ZenFuelExpireTime".GetStableHashCode();
}
