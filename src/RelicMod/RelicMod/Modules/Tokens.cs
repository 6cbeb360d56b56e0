/*
 * Registers Relic's display text through LanguageAPI: the body and survivor strings, each skill's
 * name and description, and the enemy's name. The descriptions embed the static damage
 * coefficients and BulletCatch.range as they stand when AddTokens runs, so Config.ReadConfig has
 * to run first for configured values to appear, and later changes to those fields don't update the
 * text.
 */
using R2API;
using RelicMod.SkillStates;

namespace RelicMod.Modules
{
    internal static class Tokens
    {
        internal static void AddTokens()
        {
            string prefix = RelicPlugin.developerPrefix + "_RELIC_BODY_";

            LanguageAPI.Add(prefix + "NAME", "Relic");
            LanguageAPI.Add(prefix + "SUBTITLE", "The Returning Edge");
            LanguageAPI.Add(prefix + "DESCRIPTION", "Relic fights with discs, glaives and boomerangs that always find their way back to her hand.");
            LanguageAPI.Add(prefix + "OUTRO_FLAVOR", "..and so she left, every blade accounted for.");

            LanguageAPI.Add(prefix + "PRIMARY_DISC_NAME", "Disc Throw");
            // A coefficient of 1.5 prints as 2x150% damage; the number is formatted in the current
            // culture, so a fractional percentage may show a comma as its decimal mark.
            LanguageAPI.Add(prefix + "PRIMARY_DISC_DESCRIPTION", $"Fire two discs for <style=cIsDamage>2x{100f * DiscThrow.damageCoefficient}% damage</style>. Empowered by a glaive, they deal double damage at double range with no falloff.");
            LanguageAPI.Add(prefix + "SECONDARY_GLAIVE_NAME", "Glaive Throw");
            // Each description reads its own state's coefficient, so the glaive, bomb glaive and
            // boomerang texts can differ once the config changes them.
            LanguageAPI.Add(prefix + "SECONDARY_GLAIVE_DESCRIPTION", $"Hover and throw a glaive that bursts on the first enemy for <style=cIsDamage>{100f * GlaiveThrow.damageCoefficient}% damage</style> and arcs back. Catch it to ready the Bomb Glaive.");
            LanguageAPI.Add(prefix + "SECONDARY_BOMB_GLAIVE_NAME", "Bomb Glaive");
            LanguageAPI.Add(prefix + "SECONDARY_BOMB_GLAIVE_DESCRIPTION", $"Leap back and throw a glaive that explodes on impact for <style=cIsDamage>{100f * BombDiscThrow.damageCoefficient}% damage</style> and returns.");
            LanguageAPI.Add(prefix + "SECONDARY_BOOMERANG_NAME", "Boomerang Throw");
            LanguageAPI.Add(prefix + "SECONDARY_BOOMERANG_DESCRIPTION", $"Throw two boomerangs that cross ahead and return, hitting everything near them for <style=cIsDamage>{100f * BoomerangThrow.damageCoefficient}% damage</style> a second.");
            LanguageAPI.Add(prefix + "UTILITY_MAGNET_DASH_NAME", "Magnet Dash");
            LanguageAPI.Add(prefix + "UTILITY_MAGNET_DASH_DESCRIPTION", "Dash forward, pulling your glaive back to you. Catch it mid-air to launch yourself onward.");
            LanguageAPI.Add(prefix + "SPECIAL_BULLET_CATCH_NAME", "Bullet Catch");
            // range is 8 by default, so the text reads 8m.
            LanguageAPI.Add(prefix + "SPECIAL_BULLET_CATCH_DESCRIPTION", $"Ready your hands: boomerangs within {BulletCatch.range}m become solid.");

            // The enemy's name sits outside the _RELIC_BODY_ prefix and matches the baseNameToken
            // RelicEnemy sets on its clone.
            LanguageAPI.Add(RelicPlugin.developerPrefix + "_RELIC_ENEMY_BODY_NAME", "Relic, Lost Thrower");
        }
    }
}
