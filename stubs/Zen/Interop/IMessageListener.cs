// Stand-in for the Zen library (IMessageListener): a plug-in that answers messages from other mods.
namespace Zen.Interop
{
    public interface IMessageListener
    {
        void ReceiveMessage(string message, object arg);
    }
}
