// Stand-in for Jotunn (RequirementConfig): one ingredient of a custom item's recipe. The mod's item
// has no recipe (an empty list), so nothing of it is read.
namespace Jotunn.Configs
{
    public class RequirementConfig
    {
    }
}
