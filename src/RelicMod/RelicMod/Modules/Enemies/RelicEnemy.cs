/*
 * Builds an enemy version of Relic: a copy of the survivor body with its own name token, and a
 * copy of the game's Commando monster master that spawns that body on the monster team. Both
 * prefabs go into ContentPacks, so CreateCharacter needs RelicSurvivor.CreateCharacter to have run
 * first and both must finish before content loads.
 */
using R2API;
using RelicMod.Modules.Survivors;
using RoR2;
using UnityEngine;

namespace RelicMod.Modules.Enemies
{
    internal static class RelicEnemy
    {
        internal static GameObject bodyPrefab;
        internal static GameObject masterPrefab;

        internal static void CreateCharacter()
        {
            // The clone takes the survivor body as it is now, skills and the Dash machine
            // included; only the name token is changed.
            bodyPrefab = PrefabAPI.InstantiateClone(RelicSurvivor.bodyPrefab, "RelicEnemyBody", true);
            bodyPrefab.GetComponent<CharacterBody>().baseNameToken = RelicPlugin.developerPrefix + "_RELIC_ENEMY_BODY_NAME";

            masterPrefab = PrefabAPI.InstantiateClone(Resources.Load<GameObject>("Prefabs/CharacterMasters/CommandoMonsterMaster"), "RelicEnemyMaster", true);
            CharacterMaster master = masterPrefab.GetComponent<CharacterMaster>();
            // Without this the copied master would still spawn Commando's body.
            master.bodyPrefab = bodyPrefab;
            master.teamIndex = TeamIndex.Monster;

            ContentPacks.bodyPrefabs.Add(bodyPrefab);
            ContentPacks.masterPrefabs.Add(masterPrefab);
        }

        internal static void SetItemDisplays()
        {
            ItemDisplays.SetItemDisplays(bodyPrefab);
        }
    }
}
