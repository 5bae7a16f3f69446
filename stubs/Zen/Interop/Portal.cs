// Stand-in for the Zen library (Interop.Portal): the messages of the portal mod's interface.
// PortalSymbols: arg is object[2]; [0] a portal's ZDO, [1] receives its rune symbols (or null).
namespace Zen.Interop
{
    public static class Portal
    {
        public const string Message_PortalSymbols = "Portal.Symbols";
    }
}
