// Stand-in for Jotunn (CompatibilityLevel): how strictly clients and server must share a mod.
namespace Jotunn.Utils
{
    public enum CompatibilityLevel
    {
        EveryoneMustHaveMod
    }
}
