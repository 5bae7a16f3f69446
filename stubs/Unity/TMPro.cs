// Stand-in for TextMesh Pro (the text component of UI labels): holds the text only.
using UnityEngine;

namespace TMPro
{
    public class TMP_Text : Behaviour
    {
        public string text { get; set; } = string.Empty;
    }
}
