// Stand-in for the Risk of Rain 2 game process: what the game itself does around a mod. It makes its own base
// prefabs (a body, a monster master and a projectile, with blank placeholder models), loads a plug-in as BepInEx
// would and then the content, spawns bodies from prefabs and runs the fixed-update loop. The example and the tests
// drive it; nothing here draws, plays sounds or talks to a network.
using BepInEx;
using BepInEx.Bootstrap;
using EntityStates;
using RoR2.ContentManagement;
using RoR2.Projectile;
using UnityEngine;

namespace RoR2
{
    public static class Game
    {
        public static T Load<T>() where T : BaseUnityPlugin, new()
        {
            if (!Resources.Load<GameObject>("Prefabs/CharacterBodies/CommandoBody")) CreateBasePrefabs();
            T plugin = Chainloader.Load<T>();
            ContentManager.LoadContent();
            return plugin;
        }

        public static CharacterBody Spawn(GameObject bodyPrefab, Vector3 position, Vector3 forward, TeamIndex teamIndex)
        {
            GameObject body = Object.Instantiate(bodyPrefab, position, Quaternion.LookRotation(forward));
            body.GetComponent<TeamComponent>().teamIndex = teamIndex;
            body.GetComponent<InputBankTest>().aimDirection = forward;
            return body.GetComponent<CharacterBody>();
        }

        public static void Tick(int ticks = 1)
        {
            for (int i = 0; i < ticks; i++) MonoBehaviour.Step();
        }

        public static void Clear()
        {
            foreach (GameObject gameObject in Object.scene.ToArray()) Object.Destroy(gameObject);
            Object.ApplyDestroys();
        }

        static void CreateBasePrefabs()
        {
            GameObject body = new GameObject("CommandoBody", false);
            CharacterBody characterBody = body.AddComponent<CharacterBody>();
            characterBody.baseMaxHealth = 110f;
            characterBody.baseDamage = 12f;
            characterBody.baseAttackSpeed = 1f;
            characterBody.baseMoveSpeed = 7f;
            characterBody.baseAcceleration = 80f;
            body.AddComponent<CharacterMotor>();
            body.AddComponent<InputBankTest>();
            HealthComponent healthComponent = body.AddComponent<HealthComponent>();
            body.AddComponent<TeamComponent>();
            body.AddComponent<SkillLocator>();
            SphereCollider collider = body.AddComponent<SphereCollider>();
            collider.center = Vector3.up;
            collider.radius = 1f;
            HurtBox hurtBox = body.AddComponent<HurtBox>();
            hurtBox.healthComponent = healthComponent;
            hurtBox.collider = collider;
            GameObject model = new GameObject("mdlCommando", false);
            model.transform.SetParent(body.transform);
            model.AddComponent<CharacterModel>().body = characterBody;
            body.AddComponent<ModelLocator>().modelTransform = model.transform;
            foreach ((string name, System.Type main) in new[] { ("Body", typeof(GenericCharacterMain)), ("Weapon", typeof(Idle)) })
            {
                EntityStateMachine machine = body.AddComponent<EntityStateMachine>();
                machine.customName = name;
                machine.initialStateType = machine.mainStateType = new SerializableEntityStateType(main);
            }
            Resources.assets["Prefabs/CharacterBodies/CommandoBody"] = body;

            CharacterMaster master = new GameObject("CommandoMonsterMaster", false).AddComponent<CharacterMaster>();
            master.bodyPrefab = body;
            master.teamIndex = TeamIndex.Monster;
            Resources.assets["Prefabs/CharacterMasters/CommandoMonsterMaster"] = master.gameObject;

            GameObject projectile = new GameObject("Sawmerang", false);
            projectile.AddComponent<ProjectileController>();
            projectile.AddComponent<ProjectileSimple>().desiredForwardSpeed = 60f;
            projectile.AddComponent<ProjectileDamage>();
            projectile.AddComponent<TeamFilter>();
            projectile.AddComponent<SphereCollider>();
            Resources.assets["Prefabs/Projectiles/Sawmerang"] = projectile;
        }
    }
}
