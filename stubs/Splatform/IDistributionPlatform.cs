// Stand-in for Splatform (IDistributionPlatform): a distribution platform (a store) and its signed-in user.
namespace Splatform
{
    public interface IDistributionPlatform
    {
        IUser LocalUser { get; }
    }
}
