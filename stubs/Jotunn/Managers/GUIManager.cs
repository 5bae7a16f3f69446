// Stand-in for Jotunn (GUIManager): finds the game's sprites by name.
using System.Linq;
using UnityEngine;

namespace Jotunn.Managers
{
    public class GUIManager
    {
        private static GUIManager _instance;

        public static GUIManager Instance => _instance ??= new GUIManager();

        /// <summary>The loaded sprite of that name, or null.</summary>
        public Sprite GetSprite(string spriteName) =>
            Resources.FindObjectsOfTypeAll<Sprite>().FirstOrDefault(s => s.name == spriteName);
    }
}
