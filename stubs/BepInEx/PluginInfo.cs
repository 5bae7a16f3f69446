// Stand-in for BepInEx (PluginInfo): what the loader knows about one plug-in.
namespace BepInEx
{
    public class PluginInfo
    {
        public BepInPlugin Metadata { get; internal set; }
        public BaseUnityPlugin Instance { get; internal set; }
    }
}
