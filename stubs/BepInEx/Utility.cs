// Stand-in for BepInEx (Utility): small string helper used by plug-ins.
namespace BepInEx
{
    public static class Utility
    {
        public static bool IsNullOrWhiteSpace(this string self) => string.IsNullOrWhiteSpace(self);
    }
}
