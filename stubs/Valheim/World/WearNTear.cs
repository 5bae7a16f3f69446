// Stand-in for the game (WearNTear): a piece's structural support. The support the piece gets
// (m_support, as on firm ground unless set lower) must reach the minimum its material needs, or
// the piece breaks: its resources drop and it is removed from the world.
using System.Runtime.CompilerServices;
using UnityEngine;

public class WearNTear : MonoBehaviour
{
    public enum MaterialType
    {
        Wood,
        Stone,
    }

    /// <summary>Support firm ground gives.</summary>
    public const float GroundSupport = 1000f;

    public MaterialType m_materialType = MaterialType.Wood;

    /// <summary>The support this piece gets from below; a test may lower it.</summary>
    public float m_support = GroundSupport;

    private ZNetView m_nview;
    private Piece m_piece;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        m_piece = GetComponent<Piece>();
    }

    private void Update()
    {
        if (m_nview && m_nview.IsOwner() && !HaveSupport()) Destroy();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool HaveSupport() => m_support >= GetMinSupport();

    /// <summary>The least support the material needs: light for wood, heavy for stone.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public float GetMinSupport() => m_materialType switch
    {
        MaterialType.Stone => 100f,
        _ => 10f,
    };

    /// <summary>Breaks the piece: drops its resources and removes it (and its ZDO) from the world.</summary>
    public void Destroy()
    {
        if (m_piece) m_piece.DropResources();
        if (ZNetScene.instance) ZNetScene.instance.Destroy(gameObject);
        else Object.Destroy(gameObject);
    }
}
