// Stand-in for BepInEx (ConfigEntryBase): a setting without its value type, as code that lists
// settings sees it.
using System;

namespace BepInEx.Configuration
{
    public abstract class ConfigEntryBase
    {
        protected internal ConfigEntryBase(ConfigDefinition definition, Type settingType, object defaultValue,
            ConfigDescription description)
        {
            Definition = definition;
            SettingType = settingType;
            DefaultValue = defaultValue;
            Description = description ?? ConfigDescription.Empty;
            if (Description.AcceptableValues != null &&
                !settingType.IsAssignableFrom(Description.AcceptableValues.ValueType))
            {
                throw new ArgumentException($"{definition}: the acceptable values are of type " +
                                            $"{Description.AcceptableValues.ValueType.Name}, not {settingType.Name}");
            }
        }

        public ConfigDefinition Definition { get; }
        public ConfigDescription Description { get; }
        public Type SettingType { get; }
        public object DefaultValue { get; }
        public abstract object BoxedValue { get; set; }

        /// <summary>Clamps a value with the acceptable values, when there are any.</summary>
        protected T ClampValue<T>(T value) =>
            Description.AcceptableValues != null ? (T)Description.AcceptableValues.Clamp(value) : value;
    }
}
