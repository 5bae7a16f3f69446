// Stand-in for Splatform (PlatformUserID): a user's id on a platform, written "Platform_id".
namespace Splatform
{
    public readonly struct PlatformUserID
    {
        public PlatformUserID(string platform, string id)
        {
            Platform = platform;
            ID = id;
        }

        public string Platform { get; }
        public string ID { get; }

        public override string ToString() => Platform + "_" + ID;
    }
}
