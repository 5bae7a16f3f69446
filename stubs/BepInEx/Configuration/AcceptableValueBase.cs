// Stand-in for BepInEx (AcceptableValueBase): what values a setting accepts.
using System;

namespace BepInEx.Configuration
{
    public abstract class AcceptableValueBase
    {
        protected AcceptableValueBase(Type valueType)
        {
            ValueType = valueType;
        }

        public Type ValueType { get; }

        /// <summary>Turns any value into the nearest accepted one.</summary>
        public abstract object Clamp(object value);
    }
}
