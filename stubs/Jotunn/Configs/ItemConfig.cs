// Stand-in for Jotunn (ItemConfig): what a custom item changes on the item it is cloned from.
using UnityEngine;

namespace Jotunn.Configs
{
    public class ItemConfig
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string CraftingStation { get; set; }
        public int MinStationLevel { get; set; } = 1;
        public RequirementConfig[] Requirements { get; set; }
        public Sprite[] Icons { get; set; }
        public int StackSize { get; set; } = -1;

        /// <summary>Writes the set values into an item's shared data; unset ones keep the clone's.</summary>
        internal void Apply(ItemDrop.ItemData.SharedData shared)
        {
            if (Name != null) shared.m_name = Name;
            if (Description != null) shared.m_description = Description;
            if (Icons != null && Icons.Length > 0) shared.m_icons = Icons;
            if (StackSize > 0) shared.m_maxStackSize = StackSize;
        }
    }
}
