// Stand-in for the Zen library (Interop.HintName): the key hints a mod may relabel.
namespace Zen.Interop
{
    public enum HintName
    {
        Take
    }
}
