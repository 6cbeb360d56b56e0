/*
 * Creates one non-stacking, non-debuff buff definition with the placeholder icon and adds it to
 * ContentPacks.buffDefs, which only reaches the game if this runs before the content pack is
 * built.
 */
using RoR2;
using UnityEngine;

namespace RelicMod.Modules
{
    internal static class Buffs
    {
        internal static BuffDef discBuff;

        internal static void RegisterBuffs()
        {
            discBuff = ScriptableObject.CreateInstance<BuffDef>();
            discBuff.name = "RelicDiscBuff";
            discBuff.buffColor = new Color(0.9f, 0.75f, 0.3f);
            discBuff.canStack = false;
            discBuff.isDebuff = false;
            discBuff.iconSprite = Assets.blankIcon;
            ContentPacks.buffDefs.Add(discBuff);
        }
    }
}
