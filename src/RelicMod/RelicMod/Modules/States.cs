/*
 * Adds the mod's skill and catch state types to ContentPacks.entityStates so the content pack
 * registers them; a new state type needs an entry here before content loads.
 */
using RelicMod.SkillStates;

namespace RelicMod.Modules
{
    internal static class States
    {
        internal static void RegisterStates()
        {
            ContentPacks.entityStates.AddRange(new[]
            {
                typeof(DiscThrow), typeof(GlaiveThrow), typeof(BombDiscThrow), typeof(BoomerangThrow), typeof(MagnetDash), typeof(BulletCatch),
                typeof(GlaiveCatchState), typeof(Glaive2CatchState), typeof(BoomerangCatchState), typeof(BuffGlaiveCatchState)
            });
        }
    }
}
