/*
 * Is the BepInEx entry point that sets up the mod when the plugin loads. Awake stores the instance
 * and reads the enemy toggle, then records which of three optional plugins are present. It then
 * calls the module setup steps in a fixed order: assets, config, states, buffs, projectiles,
 * tokens and item displays, then creates the survivor and, if enabled, the enemy, then initializes
 * the content packs. Afterwards it subscribes LateSetup to apply item displays once content packs
 * are assigned, and installs two hooks that only forward to the originals.
 */
using BepInEx;
using BepInEx.Configuration;
using R2API;
using R2API.Utils;
using RoR2;
using RoR2.ContentManagement;
using UnityEngine;
using RelicMod.Modules.Survivors;
using RelicMod.Modules.Enemies;
using EntityStates;

namespace RelicMod
{
    /// <summary>
    /// Soft dependencies let these plugins load first when present without being required; their
    /// presence is checked again in Awake.
    /// </summary>
    [BepInDependency("com.TeamMoonstorm.Starstorm2", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency("com.DestroyedClone.AncientScepter", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency("com.KingEnderBrine.ScrollableLobbyUI", BepInDependency.DependencyFlags.SoftDependency)]

    [BepInDependency("com.bepis.r2api")]
    [R2APISubmoduleDependency(nameof(PrefabAPI), nameof(LanguageAPI), nameof(SoundAPI))]

    [NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.EveryoneNeedSameModVersion)]

    [BepInPlugin("com.evveto.RelicMod", "RelicMod", "0.0.3")]
    public class RelicPlugin : BaseUnityPlugin
    {
        /// <summary>
        /// These repeat the strings given to BepInPlugin above, so change them together.
        /// </summary>
        public const string MODUID = "com.evveto.RelicMod";
        public const string MODNAME = "RelicMod";
        public const string MODVERSION = "0.0.3";

        //the name that will appear in-game for logs, achievements, etc.
        public const string developerPrefix = "EVVETO";

        /// <summary>
        /// Set only in Awake from Chainloader.PluginInfos, so they read false before Awake runs.
        /// </summary>
        public static bool starstormInstalled = false;
        public static bool scepterInstalled = false;
        public static bool scrollableLobbyInstalled = false;

        internal static ConfigEntry<bool> enemyEnabled;

        public static RelicPlugin instance;

        private void Awake()
        {
            instance = this;
            // The enemy toggle is read before ReadConfig runs; later calls in Awake and LateSetup
            // rely on its value.
            enemyEnabled = Modules.Config.EnemyEnableConfig("RelicEnemy");
            if (BepInEx.Bootstrap.Chainloader.PluginInfos.ContainsKey("com.TeamMoonstorm.Starstorm2"))
            {
                starstormInstalled = true;
            }
            if (BepInEx.Bootstrap.Chainloader.PluginInfos.ContainsKey("com.DestroyedClone.AncientScepter"))
            {
                scepterInstalled = true;
            }
            if (BepInEx.Bootstrap.Chainloader.PluginInfos.ContainsKey("com.KingEnderBrine.ScrollableLobbyUI"))
            {
                scrollableLobbyInstalled = true;
            }
            RelicMod.Modules.Assets.PopulateAssets();
            RelicMod.Modules.Config.ReadConfig();
            RelicMod.Modules.States.RegisterStates();
            RelicMod.Modules.Buffs.RegisterBuffs();
            RelicMod.Modules.Projectiles.RegisterProjectiles();
            RelicMod.Modules.Tokens.AddTokens();

            RelicMod.Modules.ItemDisplays.PopulateDisplays();

            //instantiate the character's classes
            RelicSurvivor.CreateCharacter();
            // LateSetup checks the same flag, so the enemy's item displays are set only if the
            // enemy was created here.
            if (enemyEnabled.Value)
            {
                RelicEnemy.CreateCharacter();
            }
            RelicMod.Modules.Config.EnemyEarlyGameEnableConfig("RelicEarlygameEnabled");

            new RelicMod.Modules.ContentPacks().Initialize();

            // Runs LateSetup after the content packs are assigned, once the Initialize call above
            // has queued this mod's content.
            RoR2.ContentManagement.ContentManager.onContentPacksAssigned += LateSetup;

            Hook();
        }

        private void LateSetup(HG.ReadOnlyArray<ReadOnlyContentPack> obj)
        {
            RelicSurvivor.SetItemDisplays();
            if (enemyEnabled.Value)
            {
                RelicEnemy.SetItemDisplays();
            }
        }

        private void Start()
        {
            RelicSurvivor.SetItemDisplays(); // Dont know why this fixes it but it does.
        }

        private void Hook()
        {
            On.RoR2.HealthComponent.TakeDamage += HealthComponent_TakeDamage;
            On.EntityStates.StunState.OnEnter += StunState_OnEnter;
        }

        /// <summary>
        /// Calls the original with the same arguments and adds nothing, so stun behaves as it would
        /// without the hook.
        /// </summary>
        private void StunState_OnEnter(On.EntityStates.StunState.orig_OnEnter orig, EntityStates.StunState self)
        {
            orig(self);
        }

        /// <summary>
        /// Calls the original with the same arguments and adds nothing, so damage is handled as it
        /// would be without the hook.
        /// </summary>
        private void HealthComponent_TakeDamage(On.RoR2.HealthComponent.orig_TakeDamage orig, HealthComponent self, DamageInfo damageInfo)
        {
            orig(self, damageInfo);
        }
    }
}
