// Stand-in for Unity's post-processing stack (the colour grading channel mixer on the camera):
// settings holders only; nothing is drawn.
using UnityEngine;

namespace UnityEngine.PostProcessing
{
    public class PostProcessingBehaviour : MonoBehaviour
    {
        public PostProcessingProfile profile;
    }

    public class PostProcessingProfile : ScriptableObject
    {
        public ColorGradingModel colorGrading = new();
    }

    public class ColorGradingModel
    {
        public Settings settings { get; set; } = new()
        {
            channelMixer = new ChannelMixerSettings
            {
                red = new Vector3(1, 0, 0),
                green = new Vector3(0, 1, 0),
                blue = new Vector3(0, 0, 1)
            }
        };

        public struct Settings
        {
            public ChannelMixerSettings channelMixer;
        }

        public struct ChannelMixerSettings
        {
            public Vector3 red;
            public Vector3 green;
            public Vector3 blue;
        }
    }
}
