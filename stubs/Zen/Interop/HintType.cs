// Stand-in for the Zen library (Interop.HintType): which key hints the player-input mod shows.
namespace Zen.Interop
{
    public enum HintType
    {
        None,
        Keyboard,
        Gamepad
    }
}
