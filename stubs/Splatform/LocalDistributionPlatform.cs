// Stand-in for Splatform (the platform this process runs on): its local user is the operating
// system user running the process, with an id derived from the user name so it stays the same
// from run to run.
using System;

namespace Splatform
{
    internal sealed class LocalDistributionPlatform : IDistributionPlatform, IUser
    {
        public IUser LocalUser => this;

        public PlatformUserID PlatformUserID { get; } = new("Steam", StableId(Environment.UserName));

        /// <summary>A 64-bit FNV-1a hash of the name, in decimal.</summary>
        private static string StableId(string name)
        {
            ulong hash = 14695981039346656037UL;
            foreach (char c in name ?? string.Empty)
            {
                hash ^= c;
                hash *= 1099511628211UL;
            }
            return hash.ToString();
        }
    }
}
