// Stand-in for the game (Piece): a buildable piece with its name, icon, build cost and crafting
// station; a removed piece gives its resources back.
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Piece : MonoBehaviour
{
    [Serializable]
    public class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount = 1;
        public bool m_recover = true;
    }

    public string m_name = string.Empty;
    public Sprite m_icon;
    public Requirement[] m_resources = Array.Empty<Requirement>();
    public CraftingStation m_craftingStation;

    /// <summary>Centre of the piece's colliders, or its position when it has none.</summary>
    public Vector3 GetCenter()
    {
        var colliders = GetComponentsInChildren<Collider>();
        if (colliders.Length == 0) return transform.position;
        var sum = Vector3.zero;
        foreach (var collider in colliders) sum += collider.bounds.center;
        return sum / colliders.Length;
    }

    /// <summary>Drops the recoverable build resources where the piece stands.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DropResources()
    {
        foreach (var requirement in m_resources)
        {
            if (requirement == null || !requirement.m_resItem || !requirement.m_recover || requirement.m_amount <= 0) continue;
            var item = requirement.m_resItem.m_itemData.Clone();
            ItemDrop.DropItem(item, requirement.m_amount, transform.position + Vector3.up * 0.5f, Quaternion.identity);
        }
    }
}
