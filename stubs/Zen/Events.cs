// Stand-in for the Zen library (Events): game events the library raises for mods.
using System;

namespace Zen.Lib
{
    public static class Events
    {
        public static class InventoryUI
        {
            /// <summary>Raised for each element of an inventory grid after the grid updates, with the item in that slot (or null).</summary>
            public static event Action<InventoryGrid, InventoryElement, ItemDrop.ItemData> UpdateGridElement;

            internal static void RaiseUpdateGridElement(InventoryGrid grid, InventoryElement element, ItemDrop.ItemData item) =>
                UpdateGridElement?.Invoke(grid, element, item);
        }
    }
}
