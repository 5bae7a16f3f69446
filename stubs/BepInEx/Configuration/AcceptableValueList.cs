// Stand-in for BepInEx (AcceptableValueList<T>): accepts only the listed values; anything else
// becomes the first of them.
using System;
using System.Linq;

namespace BepInEx.Configuration
{
    /// <summary>
    /// Unlike BepInEx, this stub lacks ToDescriptionString, so it writes out no list of accepted
    /// values.
    /// </summary>
    public class AcceptableValueList<T> : AcceptableValueBase where T : IEquatable<T>
    {
        public AcceptableValueList(params T[] acceptableValues) : base(typeof(T))
        {
            if (acceptableValues == null) throw new ArgumentNullException(nameof(acceptableValues));
            if (acceptableValues.Length == 0) throw new ArgumentException("At least one acceptable value is needed", nameof(acceptableValues));
            AcceptableValues = acceptableValues;
        }

        public virtual T[] AcceptableValues { get; }

        public override object Clamp(object value) => IsValid(value) ? value : AcceptableValues[0];

        public bool IsValid(object value) => value is T v && AcceptableValues.Any(x => x.Equals(v));
    }
}
