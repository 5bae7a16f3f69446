// Stand-in for the game (GameCamera): the player's camera, with its post-processing (the colour
// grading channel mixer starts as the identity).
using UnityEngine;
using UnityEngine.PostProcessing;

public class GameCamera : MonoBehaviour
{
    public static GameCamera instance;

    public Camera m_camera;

    private void Awake()
    {
        instance = this;
        var go = new GameObject("Main Camera");
        go.transform.SetParent(transform);
        m_camera = go.AddComponent<Camera>();
        var postProcessing = go.AddComponent<PostProcessingBehaviour>();
        postProcessing.profile = ScriptableObject.CreateInstance<PostProcessingProfile>();
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }
}
