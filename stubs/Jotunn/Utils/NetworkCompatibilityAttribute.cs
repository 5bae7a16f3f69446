// Stand-in for Jotunn (NetworkCompatibilityAttribute): a plug-in's network compatibility rule. With
// one process as server and only client there is no peer to check against, so it does nothing.
using System;

namespace Jotunn.Utils
{
    [AttributeUsage(AttributeTargets.Class)]
    public class NetworkCompatibilityAttribute : Attribute
    {
        public NetworkCompatibilityAttribute(CompatibilityLevel enforceModOnClients, VersionStrictness enforceSameVersion)
        {
        }
    }
}
