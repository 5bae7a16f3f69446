// Stand-in for the Zen library (MessageBus): mods talk to each other without referencing each
// other; a message goes to every loaded plug-in that listens.
using BepInEx;
using BepInEx.Bootstrap;

namespace Zen.Interop
{
    public static class MessageBus
    {
        public static void Send(string message, object arg)
        {
            foreach (PluginInfo plugin in new System.Collections.Generic.List<PluginInfo>(Chainloader.PluginInfos.Values))
            {
                if (plugin.Instance && plugin.Instance is IMessageListener listener)
                {
                    listener.ReceiveMessage(message, arg);
                }
            }
        }
    }
}
