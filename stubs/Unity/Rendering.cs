// Stand-in for Unity (camera, sprites, textures, materials, renderers, lights, clipboard and key
// codes): data holders only; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
    }

    public class Light : Behaviour
    {
    }

    public class Texture2D : Object
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        public int width { get; internal set; }
        public int height { get; internal set; }
    }

    public static class ImageConversion
    {
        /// <summary>
        /// Reads the size of a PNG image from its header; false for anything that is not a PNG.
        /// </summary>
        public static bool LoadImage(this Texture2D tex, byte[] data)
        {
            // Unity's LoadImage also decodes JPG data and fills in the pixels. This stub only
            // reads the width and height from a PNG header.
            byte[] signature = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };
            if (data == null || data.Length < 24) return false;
            for (int i = 0; i < signature.Length; i++)
                if (data[i] != signature[i]) return false;
            tex.width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
            tex.height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
            return true;
        }
    }

    public class Sprite : Object
    {
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) =>
            new() { name = texture ? texture.name : string.Empty };
    }

    public class Material : Object
    {
        private readonly Dictionary<string, Color> _colors = new();

        public void SetColor(string propertyName, Color color) => _colors[propertyName] = color;

        public Color GetColor(string propertyName) => _colors.TryGetValue(propertyName, out var c) ? c : new Color(0, 0, 0);
    }

    public class Renderer : Component
    {
        private Material _material;
        public bool enabled { get; set; } = true;

        public Material material
        {
            get => _material ??= new Material();
            set => _material = value;
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
    }

    public class ParticleSystemRenderer : Renderer
    {
    }

    public static class GUIUtility
    {
        /// <summary>
        /// In this stub the copy buffer is only a string in memory, while Unity reads and writes
        /// the operating system clipboard.
        /// </summary>
        public static string systemCopyBuffer { get; set; } = string.Empty;
    }

    public enum KeyCode
    {
        None = 0,
        LeftAlt = 308,
    }
}
