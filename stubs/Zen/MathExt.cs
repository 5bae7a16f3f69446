// Stand-in for the Zen library (MathExt): a unique number per zone, by Cantor pairing of its
// coordinates after mapping each signed coordinate to a natural number (0, -1, 1, -2 ... → 0, 1, 2, 3 ...).
namespace Zen.Lib
{
    public static class MathExt
    {
        public static uint GetCantorID(this Vector2s zone)
        {
            ulong a = Natural(zone.x);
            ulong b = Natural(zone.y);
            return (uint)((a + b) * (a + b + 1) / 2 + b);
        }

        private static ulong Natural(int n) => n >= 0 ? (ulong)n * 2 : (ulong)(-(long)n) * 2 - 1;
    }
}
