/*
 * Reads plug-in settings through RelicPlugin.instance.Config, so the plug-in instance must exist
 * first. ReadConfig overwrites the skill states' static damage coefficients with the file's
 * values, using the coefficients they already hold as the defaults. It has to run before
 * Tokens.AddTokens, whose descriptions print those coefficients, and before any throw reads them.
 */
using BepInEx.Configuration;
using RelicMod.SkillStates;

namespace RelicMod.Modules
{
    internal static class Config
    {
        internal static void ReadConfig()
        {
            // Each default is the field's value at the moment of binding, so the coefficient
            // written into a new file is whatever the state class starts with.
            DiscThrow.damageCoefficient = RelicPlugin.instance.Config.Bind("Skills", "DiscThrowDamage", DiscThrow.damageCoefficient, "Damage coefficient of each disc").Value;
            GlaiveThrow.damageCoefficient = RelicPlugin.instance.Config.Bind("Skills", "GlaiveThrowDamage", GlaiveThrow.damageCoefficient, "Damage coefficient of the glaive's blast").Value;
            // The key names the bomb glaive while the field sits on BombDiscThrow; changing the
            // key string would leave values already saved under the old key unread.
            BombDiscThrow.damageCoefficient = RelicPlugin.instance.Config.Bind("Skills", "BombGlaiveDamage", BombDiscThrow.damageCoefficient, "Damage coefficient of the bomb glaive's burst").Value;
            BoomerangThrow.damageCoefficient = RelicPlugin.instance.Config.Bind("Skills", "BoomerangThrowDamage", BoomerangThrow.damageCoefficient, "Damage coefficient of each boomerang over a second").Value;
        }

        /// <summary>
        /// Default true, so an enemy stays enabled until its key under Enemies is set to false.
        /// </summary>
        internal static ConfigEntry<bool> EnemyEnableConfig(string characterName)
        {
            return RelicPlugin.instance.Config.Bind("Enemies", characterName, true, "Set to false to disable this enemy");
        }

        /// <summary>
        /// Default false, so early-stage spawning stays off unless the file sets it to true.
        /// </summary>
        internal static ConfigEntry<bool> EnemyEarlyGameEnableConfig(string characterName)
        {
            return RelicPlugin.instance.Config.Bind("Enemies", characterName, false, "Set to true to let this enemy spawn in the early stages");
        }
    }
}
