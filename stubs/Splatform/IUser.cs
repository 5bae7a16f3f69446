// Stand-in for Splatform (IUser): a user of a platform.
namespace Splatform
{
    public interface IUser
    {
        PlatformUserID PlatformUserID { get; }
    }
}
