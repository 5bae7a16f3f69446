// Stand-in for the Zen library (AssetIO): loads an image embedded in a plug-in's assembly as a sprite.
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using UnityEngine;

namespace Zen.Lib
{
    public static class AssetIO
    {
        /// <summary>The PNG resource (by its name, or a name ending in ".name") as a sprite; null when absent.</summary>
        public static Sprite LoadSpriteFromResource(BaseUnityPlugin plugin, string resourceName)
        {
            Assembly assembly = plugin.GetType().Assembly;
            string fullName = assembly.GetManifestResourceNames()
                .FirstOrDefault(n => n == resourceName || n.EndsWith("." + resourceName));
            if (fullName == null)
            {
                return null;
            }
            byte[] data;
            using (Stream stream = assembly.GetManifestResourceStream(fullName))
            using (var memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                data = memory.ToArray();
            }
            var texture = new Texture2D(2, 2);
            if (!ImageConversion.LoadImage(texture, data))
            {
                return null;
            }
            Sprite sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
            sprite.name = Path.GetFileNameWithoutExtension(resourceName);
            return sprite;
        }
    }
}
