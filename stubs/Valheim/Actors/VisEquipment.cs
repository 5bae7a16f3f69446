// Stand-in for the game (VisEquipment): how a humanoid looks: its body model.
using UnityEngine;

public class VisEquipment : MonoBehaviour
{
    public SkinnedMeshRenderer m_bodyModel;

    private void Awake()
    {
        if (m_bodyModel) return;
        var body = new GameObject("body");
        body.transform.SetParent(transform);
        m_bodyModel = body.AddComponent<SkinnedMeshRenderer>();
    }
}
