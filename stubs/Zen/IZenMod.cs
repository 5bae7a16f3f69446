// Stand-in for the Zen library (what it knows of each loaded mod, whatever its plug-in type).
using System.Reflection;

namespace Zen.Lib
{
    internal interface IZenMod
    {
        Assembly ModAssembly { get; }
        string ModName { get; }
        void LogInfo(string text);
        void RunConfigSync();
        HelpInfo ReadHelpInfo();
    }
}
