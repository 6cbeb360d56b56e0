/*
 * Makes three projectile prefabs by copying the game's Sawmerang projectile, each given its own
 * forward speed and one of the mod's behaviour components, and registers each copy in
 * ContentPacks.projectilePrefabs.
 */
using R2API;
using RelicMod.Modules.Components;
using RoR2.Projectile;
using UnityEngine;

namespace RelicMod.Modules
{
    internal static class Projectiles
    {
        internal static GameObject glaivePrefab;
        internal static GameObject bombGlaivePrefab;
        internal static GameObject rangPrefab;

        internal static void RegisterProjectiles()
        {
            glaivePrefab = CreateProjectile("RelicGlaiveProjectile", 60f);
            // The behaviour component is added beside everything copied from Sawmerang, which
            // stays on the prefab.
            glaivePrefab.AddComponent<GlaiveComponent>();

            bombGlaivePrefab = CreateProjectile("RelicBombGlaiveProjectile", 80f);
            bombGlaivePrefab.AddComponent<Glaive2Component>();

            rangPrefab = CreateProjectile("RelicBoomerangProjectile", 40f);
            rangPrefab.AddComponent<BoomerangComponent>();
        }

        private static GameObject CreateProjectile(string projectileName, float speed)
        {
            GameObject prefab = PrefabAPI.InstantiateClone(Resources.Load<GameObject>("Prefabs/Projectiles/Sawmerang"), projectileName, true);
            // At 60 the glaive covers the 20 m to a target straight ahead in about a third of a
            // second; the boomerang at 40 needs half a second.
            prefab.GetComponent<ProjectileSimple>().desiredForwardSpeed = speed;
            ContentPacks.projectilePrefabs.Add(prefab);
            return prefab;
        }
    }
}
