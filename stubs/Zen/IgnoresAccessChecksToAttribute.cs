// Stand-in for the Zen library (its patch wrappers' access attribute): the runtime lets an assembly
// that carries IgnoresAccessChecksTo("X") call the non-public members of assembly X. The library
// puts it on the dynamic assembly that holds its wrappers around the mod's patch methods.
using System;

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    internal sealed class IgnoresAccessChecksToAttribute : Attribute
    {
        public IgnoresAccessChecksToAttribute(string assemblyName)
        {
        }
    }
}
