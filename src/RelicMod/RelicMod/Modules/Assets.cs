using UnityEngine;

namespace RelicMod.Modules
{
    internal static class Assets
    {
        // There is no art yet: the portrait and every icon are one blank placeholder.
        internal static Texture2D blankTexture;
        internal static Sprite blankIcon;

        internal static void PopulateAssets()
        {
            blankTexture = new Texture2D(1, 1);
            blankIcon = Sprite.Create(blankTexture, new Rect(0f, 0f, 1f, 1f), Vector2.zero);
        }
    }
}
