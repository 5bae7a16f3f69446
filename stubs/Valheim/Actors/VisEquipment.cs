// Stand-in for the game (VisEquipment): how a humanoid looks: its body model and the names of the
// items shown in its hands.
using UnityEngine;

public class VisEquipment : MonoBehaviour
{
    public SkinnedMeshRenderer m_bodyModel;
    public string m_rightItem = string.Empty;
    public string m_leftItem = string.Empty;

    private void Awake()
    {
        if (m_bodyModel) return;
        var body = new GameObject("body");
        body.transform.SetParent(transform);
        m_bodyModel = body.AddComponent<SkinnedMeshRenderer>();
    }
}
