// Stand-in for the game (TombStone): the grave a player leaves, holding the player's items. Its ZDO
// keeps the owner's name and id.
using System.Runtime.CompilerServices;
using UnityEngine;

public class TombStone : MonoBehaviour
{
    private static readonly int s_ownerName = "ownerName".GetStableHashCode();
    private static readonly int s_owner = "owner".GetStableHashCode();

    public ZNetView m_nview;
    public Inventory m_inventory = new("Grave", 8, 8);

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
    }

    public Inventory GetInventory() => m_inventory;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Setup(string ownerName, long ownerUID)
    {
        if (!m_nview || !m_nview.IsValid()) return;
        m_nview.GetZDO().Set(s_ownerName, ownerName);
        m_nview.GetZDO().Set(s_owner, ownerUID);
    }
}
