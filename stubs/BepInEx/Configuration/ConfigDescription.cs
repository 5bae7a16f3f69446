// Stand-in for BepInEx (ConfigDescription): the help text of a setting and the values it accepts.
namespace BepInEx.Configuration
{
    public class ConfigDescription
    {
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null)
        {
            Description = description ?? string.Empty;
            AcceptableValues = acceptableValues;
        }

        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }

        public static ConfigDescription Empty { get; } = new(string.Empty);
    }
}
