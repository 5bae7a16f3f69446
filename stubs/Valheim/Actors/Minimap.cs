// Stand-in for the game (Minimap): the map and its pins.
using System.Collections.Generic;
using UnityEngine;

public class Minimap : MonoBehaviour
{
    public enum PinType
    {
        Death,
    }

    public class PinData
    {
        public string m_name;
        public PinType m_type;
        public Vector3 m_pos;
    }

    public static Minimap instance;

    public readonly List<PinData> m_pins = new();

    private void Awake()
    {
        instance = this;
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    /// <summary>
    /// This stub ignores save and isChecked, while the game's AddPin stores both flags on the pin
    /// it adds.
    /// </summary>
    public PinData AddPin(Vector3 pos, PinType type, string name, bool save, bool isChecked)
    {
        var pin = new PinData { m_pos = pos, m_type = type, m_name = name };
        m_pins.Add(pin);
        return pin;
    }
}
