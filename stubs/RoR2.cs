// Stand-in for the game Risk of Rain 2 (RoR2, RoR2.Skills, RoR2.Projectile, RoR2.ContentManagement): only the members
// that RelicMod and the host call. Bodies, motors, skills, buffs, bullets, blasts, projectiles and content, played
// plainly over the flat ground of the Unity stand-in. No rendering, sound, network, AI or art.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using EntityStates;
using HG;
using RoR2.Skills;
using UnityEngine;

namespace RoR2
{
    /// <summary>
    /// Runs a level-1 game on one machine over the flat ground. Bodies take their base stats in
    /// Awake, and motors and projectiles move once each fixed tick. Skills hand entity states to
    /// the machine that matches their custom name. Bullets, blasts and projectile impacts pick
    /// enemy hurtboxes by team mask and sphere distance, and bullet and blast damage goes through
    /// HealthComponent.TakeDamage and its On hook. The content arrays stay null until
    /// ContentManager.LoadContent has drained every provider's coroutines and raised
    /// onContentPacksAssigned.
    /// </summary>
    public enum TeamIndex : sbyte { None = -1, Neutral, Player, Monster }
    public enum DamageColorIndex { Default }
    public enum DamageType { Generic }
    public enum AttackerFiltering { Default }
    public struct ProcChainMask { }

    public struct TeamMask
    {
        int mask;
        public bool HasTeam(TeamIndex teamIndex) => (mask & (1 << (int)teamIndex)) != 0;
        public static TeamMask GetEnemyTeams(TeamIndex teamIndex) => new TeamMask { mask = ~(1 << (int)teamIndex) };
    }

    public struct LayerIndex
    {
        public LayerMask mask;
        public static readonly LayerIndex world, entityPrecise;
        public static class CommonMasks
        {
            public static LayerMask bullet;
        }
    }

    public class TeamComponent : MonoBehaviour
    {
        public TeamIndex teamIndex;
    }

    public class TeamFilter : MonoBehaviour
    {
        public TeamIndex teamIndex;
    }

    public class DamageInfo
    {
        public float damage;
        public GameObject attacker;
    }

    public class CharacterBody : MonoBehaviour
    {
        public string baseNameToken, subtitleNameToken;
        public Texture portraitIcon;
        public GameObject defaultCrosshairPrefab, preferredPodPrefab;
        public Color bodyColor;
        public float baseMaxHealth, levelMaxHealth, baseRegen, baseMaxShield, levelMaxShield, baseMoveSpeed, levelMoveSpeed, baseAcceleration,
            baseJumpPower, levelJumpPower, baseDamage, levelDamage, baseAttackSpeed, levelAttackSpeed, baseArmor, levelArmor, baseCrit, levelCrit;
        public int baseJumpCount;

        public float maxHealth, damage, attackSpeed, moveSpeed, acceleration, crit;
        Dictionary<BuffDef, float> timedBuffs;

        void Awake()
        {
            timedBuffs = new Dictionary<BuffDef, float>();
            RecalculateStats();
            GetComponent<HealthComponent>().health = maxHealth;
        }

        // Every body here is level 1: its stats are its base stats.
        public void RecalculateStats()
        {
            maxHealth = baseMaxHealth;
            damage = baseDamage;
            attackSpeed = baseAttackSpeed;
            moveSpeed = baseMoveSpeed;
            acceleration = baseAcceleration;
            crit = baseCrit;
        }

        /// <summary>
        /// Ignores the duration, while the game keeps the body turned toward its aim for that long.
        /// </summary>
        public void SetAimTimer(float duration) { }
        /// <summary>
        /// Each buff has one entry, so canStack is ignored and a second call only replaces the time
        /// left, while in the game a stacking buff gains a stack per call.
        /// </summary>
        public void AddTimedBuff(BuffDef buffDef, float duration) => timedBuffs[buffDef] = duration;
        public bool HasBuff(BuffDef buffDef) => timedBuffs.ContainsKey(buffDef);
        public void ClearTimedBuffs(BuffDef buffDef) => timedBuffs.Remove(buffDef);

        void FixedUpdate()
        {
            foreach (BuffDef buffDef in timedBuffs.Keys.ToArray())
                if ((timedBuffs[buffDef] -= Time.fixedDeltaTime) <= 0f) timedBuffs.Remove(buffDef);
        }
    }

    public class CharacterMotor : MonoBehaviour
    {
        public Vector3 velocity;
        public float mass = 100f;
        public bool isGrounded => transform.position.y <= 0f;

        /// <summary>
        /// Both flags are ignored here, and velocity just gains force over mass, so a force of 1000
        /// on the default mass of 100 adds 10 m/s. In the game, disableAirControlUntilCollision
        /// takes away air control until the motor collides.
        /// </summary>
        public void ApplyForce(Vector3 force, bool alwaysApply = false, bool disableAirControlUntilCollision = false) => velocity += force / mass;

        // Planar velocity goes toward the input at the body's acceleration; gravity pulls down to the ground at y = 0.
        void FixedUpdate()
        {
            CharacterBody body = GetComponent<CharacterBody>();
            Vector3 planar = Vector3.MoveTowards(new Vector3(velocity.x, 0f, velocity.z), GetComponent<InputBankTest>().moveVector * body.moveSpeed, body.acceleration * Time.fixedDeltaTime);
            velocity = new Vector3(planar.x, velocity.y + Physics.gravity.y * Time.fixedDeltaTime, planar.z);
            Vector3 position = transform.position + velocity * Time.fixedDeltaTime;
            if (position.y <= 0f)
            {
                position.y = 0f;
                velocity.y = Mathf.Max(velocity.y, 0f);
            }
            transform.position = position;
        }
    }

    public class InputBankTest : MonoBehaviour
    {
        public Vector3 aimDirection = Vector3.forward, moveVector;
        public Vector3 aimOrigin => transform.position + Vector3.up;
        public Ray GetAimRay() => new Ray(aimOrigin, aimDirection);
    }

    public class HealthComponent : MonoBehaviour
    {
        public float health;
        public CharacterBody body => GetComponent<CharacterBody>();

        /// <summary>
        /// Only health drops, floored at 0; armor, shields, crits, procs and death, which the game
        /// applies, are left out.
        /// </summary>
        public void TakeDamage(DamageInfo damageInfo) =>
            On.RoR2.HealthComponent.Call((self, info) => self.health = Mathf.Max(0f, self.health - info.damage), this, damageInfo);
    }

    public class HurtBox : MonoBehaviour
    {
        public HealthComponent healthComponent;
        public SphereCollider collider;
        public TeamIndex teamIndex => healthComponent.GetComponent<TeamComponent>().teamIndex;

        internal static IEnumerable<HurtBox> all => UnityEngine.Object.FindObjectsOfType<HurtBox>();
        internal bool Touches(Vector3 point, float radius) => Vector3.Distance(collider.worldCenter, point) <= radius + collider.radius;
        internal static IEnumerable<HurtBox> EnemiesOf(TeamIndex teamIndex) => all.Where(h => TeamMask.GetEnemyTeams(teamIndex).HasTeam(h.teamIndex));
    }

    public class SphereSearch
    {
        public Vector3 origin;
        public float radius;
        public LayerMask mask;
        public QueryTriggerInteraction queryTriggerInteraction;
        List<HurtBox> candidates = new List<HurtBox>();

        public void RefreshCandidates() => candidates = HurtBox.all.Where(h => h.Touches(origin, radius)).ToList();
        public void FilterCandidatesByHurtBoxTeam(TeamMask teamMask) => candidates.RemoveAll(h => !teamMask.HasTeam(h.teamIndex));
        public void OrderCandidatesByDistance() => candidates = candidates.OrderBy(h => Vector3.Distance(h.collider.worldCenter, origin)).ToList();
        public void FilterCandidatesByDistinctHurtBoxEntities() => candidates = candidates.GroupBy(h => h.healthComponent).Select(g => g.First()).ToList();
        public void GetHurtBoxes(List<HurtBox> dest) => dest.AddRange(candidates);
    }

    public class BlastAttack
    {
        public enum FalloffModel { None, Linear, SweetSpot }
        public Vector3 position, bonusForce;
        public float baseDamage, baseForce, radius, procCoefficient;
        public GameObject attacker, inflictor;
        public TeamIndex teamIndex;
        public bool crit;
        public ProcChainMask procChainMask;
        public FalloffModel falloffModel;
        public DamageColorIndex damageColorIndex;
        public DamageType damageType;
        public AttackerFiltering attackerFiltering;

        // Damage once to each body of an enemy team within the radius.
        public void Fire()
        {
            // falloffModel, crit, force and proc values are not used. Every enemy body in the
            // radius takes the full baseDamage, while the game lowers Linear and SweetSpot damage
            // with distance.
            SphereSearch search = new SphereSearch { origin = position, radius = radius };
            search.RefreshCandidates();
            search.FilterCandidatesByHurtBoxTeam(TeamMask.GetEnemyTeams(teamIndex));
            search.FilterCandidatesByDistinctHurtBoxEntities();
            List<HurtBox> hits = new List<HurtBox>();
            search.GetHurtBoxes(hits);
            foreach (HurtBox hurtBox in hits)
                hurtBox.healthComponent.TakeDamage(new DamageInfo { damage = baseDamage, attacker = attacker });
        }
    }

    public class BulletAttack
    {
        public enum FalloffModel { None, DefaultBullet, Buckshot }
        public delegate bool HitCallback(ref BulletHit hitInfo);

        public struct BulletHit
        {
            public float distance;
            public HurtBox hitHurtBox;
        }

        public uint bulletCount = 1;
        public Vector3 aimVector, origin;
        public float damage, force, maxDistance = 200f, minSpread, maxSpread, procCoefficient = 1f, radius, spreadPitchScale = 1f, spreadYawScale = 1f;
        public DamageColorIndex damageColorIndex;
        public DamageType damageType;
        public FalloffModel falloffModel = FalloffModel.DefaultBullet;
        public LayerMask hitMask, stopperMask;
        public bool isCrit, smartCollision, sniper;
        public GameObject owner, weapon, tracerEffectPrefab, hitEffectPrefab;
        public string muzzleName;
        public ProcChainMask procChainMask;
        public QueryTriggerInteraction queryTriggerInteraction;
        public HitCallback hitCallback;

        // Each bullet stops at the nearest enemy hurtbox along its ray within radius and maxDistance, unless the ground comes first.
        public void Fire()
        {
            Ray ray = new Ray(origin, aimVector);
            Physics.Raycast(ray.origin, ray.direction, out RaycastHit ground, maxDistance, stopperMask);
            // Spread and smartCollision are not used, so all bulletCount bullets share one ray and
            // strike the same target, while the game scatters each one between minSpread and
            // maxSpread.
            for (uint i = 0; i < bulletCount; i++)
            {
                BulletHit hit = HurtBox.EnemiesOf(owner.GetComponent<TeamComponent>().teamIndex)
                    .Select(h => new BulletHit { hitHurtBox = h, distance = Vector3.Dot(h.collider.worldCenter - ray.origin, ray.direction) })
                    .Where(h => h.distance >= 0f && h.distance <= Math.Min(maxDistance, ground.distance) && h.hitHurtBox.Touches(ray.origin + ray.direction * h.distance, radius))
                    .OrderBy(h => h.distance).FirstOrDefault();
                if (hit.hitHurtBox) (hitCallback ?? DefaultHitCallback)(ref hit);
            }
        }

        // Full damage up to 25 m; under DefaultBullet it falls to half by 60 m.
        public bool DefaultHitCallback(ref BulletHit hitInfo)
        {
            // Buckshot gets no falloff here, though the game reduces its damage with distance as
            // well.
            float falloff = falloffModel == FalloffModel.DefaultBullet ? 0.5f + 0.5f * Mathf.InverseLerp(60f, 25f, hitInfo.distance) : 1f;
            hitInfo.hitHurtBox.healthComponent.TakeDamage(new DamageInfo { damage = damage * falloff, attacker = owner });
            return false;
        }
    }

    public class EntityStateMachine : MonoBehaviour
    {
        public string customName;
        public SerializableEntityStateType initialStateType, mainStateType;
        public EntityState state { get; private set; }
        EntityState nextState;

        void Awake() => SetState(initialStateType.Create());

        public void SetNextState(EntityState newNextState) => nextState = newNextState;
        public void SetNextStateToMain() => SetNextState(mainStateType.Create());
        public bool CanInterruptState(InterruptPriority interruptPriority) => (nextState ?? state).GetMinimumInterruptPriority() <= interruptPriority;

        public static EntityStateMachine FindByCustomName(GameObject gameObject, string customName) =>
            gameObject.GetComponents<EntityStateMachine>().FirstOrDefault(m => m.customName == customName);

        void FixedUpdate()
        {
            if (nextState != null) SetState(nextState);
            state.FixedUpdate();
        }

        void SetState(EntityState newState)
        {
            nextState = null;
            newState.outer = this;
            state?.OnExit();
            state = newState;
            state.OnEnter();
        }
    }

    public class SkillLocator : MonoBehaviour
    {
        public GenericSkill primary, secondary, utility, special;
    }

    public class GenericSkill : MonoBehaviour
    {
        public enum SkillOverridePriority { Default, Loadout, Upgrade, Network, Replacement, Contextual }
        public string skillName;
        public SkillFamily _skillFamily;
        public SkillFamily skillFamily => _skillFamily;
        public SkillDef baseSkill { get; private set; }
        public SkillDef skillDef { get; private set; }
        public int stock, maxStock;
        public float rechargeStopwatch;
        List<(object source, SkillDef skillDef, SkillOverridePriority priority)> overrides;

        void Awake()
        {
            overrides = new List<(object, SkillDef, SkillOverridePriority)>();
            SetBaseSkill(skillFamily.variants[0].skillDef);
            stock = maxStock;
        }

        public void SetBaseSkill(SkillDef newSkillDef)
        {
            baseSkill = newSkillDef;
            Assign();
        }

        public void SetSkillOverride(object source, SkillDef skillDef, SkillOverridePriority priority)
        {
            overrides.Add((source, skillDef, priority));
            Assign();
        }

        public void UnsetSkillOverride(object source, SkillDef skillDef, SkillOverridePriority priority)
        {
            overrides.Remove((source, skillDef, priority));
            Assign();
        }

        void Assign()
        {
            SkillDef newSkillDef = overrides.OrderByDescending(o => o.priority).Select(o => o.skillDef).FirstOrDefault() ?? baseSkill;
            if (newSkillDef == skillDef) return;
            skillDef = newSkillDef;
            maxStock = skillDef.baseMaxStock;
            if (skillDef.fullRestockOnAssign) stock = maxStock;
        }

        // Pressing the skill: its activation state goes to its machine when it has the stock and may interrupt.
        public bool ExecuteIfReady()
        {
            EntityStateMachine machine = EntityStateMachine.FindByCustomName(gameObject, skillDef.activationStateMachineName);
            // beginSkillCooldownOnSkillEnd, mustKeyPress and the sprint flags are never read, so
            // recharge starts at once and holding works like pressing.
            if (stock < skillDef.requiredStock || !machine.CanInterruptState(skillDef.interruptPriority)) return false;
            machine.SetNextState(skillDef.activationState.Create());
            stock -= skillDef.stockToConsume;
            return true;
        }

        void FixedUpdate()
        {
            if (stock >= maxStock) return;
            rechargeStopwatch += Time.fixedDeltaTime;
            if (rechargeStopwatch < skillDef.baseRechargeInterval) return;
            rechargeStopwatch -= skillDef.baseRechargeInterval;
            stock = Math.Min(maxStock, stock + skillDef.rechargeStock);
        }
    }

    public class ModelLocator : MonoBehaviour
    {
        public Transform modelTransform;
    }

    public class CharacterModel : MonoBehaviour
    {
        public CharacterBody body;
        public ItemDisplayRuleSet itemDisplayRuleSet;
    }

    public class ItemDisplayRuleSet : ScriptableObject { }

    public class CharacterMaster : MonoBehaviour
    {
        public GameObject bodyPrefab;
        public TeamIndex teamIndex;
    }

    public class BuffDef : ScriptableObject
    {
        public Color buffColor;
        public bool canStack, isDebuff;
        public Sprite iconSprite;
    }

    public class SurvivorDef : ScriptableObject
    {
        public GameObject bodyPrefab, displayPrefab;
        public Color primaryColor;
        public string displayNameToken, descriptionToken, outroFlavorToken, cachedName;
        public float desiredSortPosition;
    }

    public class EffectData
    {
        public Vector3 origin;
        public float scale;
    }

    public static class EffectManager
    {
        /// <summary>
        /// Both methods do nothing here: no effect is spawned or sent, unlike the game.
        /// </summary>
        public static void SpawnEffect(GameObject effectPrefab, EffectData effectData, bool transmit) { }
        public static void SimpleMuzzleFlash(GameObject effectPrefab, GameObject obj, string muzzleName, bool transmit) { }
    }

    public static class Util
    {
        /// <summary>
        /// No sound plays, and the id is always 0.
        /// </summary>
        public static uint PlaySound(string soundString, GameObject gameObject) => 0;
        public static uint PlayAttackSpeedSound(string soundString, GameObject gameObject, float attackSpeedStat) => 0;
        public static Quaternion QuaternionSafeLookRotation(Vector3 forward) => Quaternion.LookRotation(forward);
        public static bool CheckRoll(float percentChance) => UnityEngine.Random.Range(0f, 100f) < percentChance;
    }

    public static class Language
    {
        public static string GetString(string token) => R2API.LanguageAPI.tokens.TryGetValue(token, out string text) ? text : token;
    }
}

namespace RoR2.Skills
{
    public class SkillDef : ScriptableObject
    {
        public string skillName, skillNameToken, skillDescriptionToken, activationStateMachineName;
        public string[] keywordTokens;
        public Sprite icon;
        public SerializableEntityStateType activationState;
        public InterruptPriority interruptPriority;
        public int baseMaxStock = 1, rechargeStock = 1, requiredStock = 1, stockToConsume = 1;
        public float baseRechargeInterval;
        public bool beginSkillCooldownOnSkillEnd, canceledFromSprinting, forceSprintDuringState, fullRestockOnAssign = true, resetCooldownTimerOnUse,
            isCombatSkill = true, mustKeyPress, cancelSprintingOnActivation = true;
    }

    public class SkillFamily : ScriptableObject
    {
        public struct Variant
        {
            public SkillDef skillDef;
        }

        public Variant[] variants;
    }
}

namespace RoR2.Projectile
{
    public struct ProjectileImpactInfo
    {
        public Vector3 estimatedPointOfImpact;
    }

    public interface IProjectileImpactBehavior
    {
        void OnProjectileImpact(ProjectileImpactInfo impactInfo);
    }

    public class ProjectileController : MonoBehaviour
    {
        public GameObject owner;
        public ProcChainMask procChainMask;
        public float procCoefficient = 1f;
        public TeamFilter teamFilter => GetComponent<TeamFilter>();

        // With its collider on, touching the ground or an enemy hurtbox is an impact.
        void FixedUpdate()
        {
            SphereCollider collider = GetComponent<SphereCollider>();
            if (!collider.enabled) return;
            Vector3 center = collider.worldCenter;
            if (center.y > collider.radius && !HurtBox.EnemiesOf(teamFilter.teamIndex).Any(h => h.Touches(center, collider.radius))) return;
            foreach (IProjectileImpactBehavior behavior in GetComponents<IProjectileImpactBehavior>())
                behavior.OnProjectileImpact(new ProjectileImpactInfo { estimatedPointOfImpact = center });
        }
    }

    public class ProjectileSimple : MonoBehaviour
    {
        public float desiredForwardSpeed;
        void FixedUpdate() => transform.position += transform.forward * desiredForwardSpeed * Time.fixedDeltaTime;
    }

    public class ProjectileDamage : MonoBehaviour
    {
        public float damage, force;
        public bool crit;
        public DamageColorIndex damageColorIndex;
        public DamageType damageType;
    }

    public class ProjectileSphereTargetFinder : MonoBehaviour
    {
        public static readonly List<HurtBox> foundHurtBoxes = new List<HurtBox>();
    }

    public class ProjectileManager
    {
        public static ProjectileManager instance { get; } = new ProjectileManager();

        // A copy of the prefab as it is at this moment, owned by and on the team of its owner.
        public void FireProjectile(GameObject prefab, Vector3 position, Quaternion rotation, GameObject owner, float damage, float force, bool crit,
            DamageColorIndex damageColorIndex = DamageColorIndex.Default, GameObject target = null, float speedOverride = -1f)
        {
            // target is ignored and nothing is sent over the network. The copy's Awake runs inside
            // Instantiate, before owner, team and damage are set below.
            GameObject projectile = UnityEngine.Object.Instantiate(prefab, position, rotation);
            projectile.GetComponent<ProjectileController>().owner = owner;
            projectile.GetComponent<TeamFilter>().teamIndex = owner.GetComponent<TeamComponent>().teamIndex;
            ProjectileDamage projectileDamage = projectile.GetComponent<ProjectileDamage>();
            projectileDamage.damage = damage;
            projectileDamage.force = force;
            projectileDamage.crit = crit;
            projectileDamage.damageColorIndex = damageColorIndex;
            if (speedOverride >= 0f) projectile.GetComponent<ProjectileSimple>().desiredForwardSpeed = speedOverride;
        }
    }
}

namespace RoR2.ContentManagement
{
    public class NamedAssetCollection<T> : List<T>
    {
        public void Add(T[] assets) => AddRange(assets);
    }

    public class ContentPack
    {
        public string identifier;
        public NamedAssetCollection<GameObject> bodyPrefabs = new NamedAssetCollection<GameObject>(), masterPrefabs = new NamedAssetCollection<GameObject>(),
            projectilePrefabs = new NamedAssetCollection<GameObject>();
        public NamedAssetCollection<SurvivorDef> survivorDefs = new NamedAssetCollection<SurvivorDef>();
        public NamedAssetCollection<SkillDef> skillDefs = new NamedAssetCollection<SkillDef>();
        public NamedAssetCollection<SkillFamily> skillFamilies = new NamedAssetCollection<SkillFamily>();
        public NamedAssetCollection<BuffDef> buffDefs = new NamedAssetCollection<BuffDef>();
        public NamedAssetCollection<Type> entityStateTypes = new NamedAssetCollection<Type>();

        public static void Copy(ContentPack src, ContentPack dest)
        {
            dest.identifier = src.identifier;
            foreach (FieldInfo field in typeof(ContentPack).GetFields().Where(f => typeof(IList).IsAssignableFrom(f.FieldType)))
                foreach (object asset in (IList)field.GetValue(src)) ((IList)field.GetValue(dest)).Add(asset);
        }
    }

    public readonly struct ReadOnlyContentPack
    {
        readonly ContentPack src;
        public ReadOnlyContentPack(ContentPack src) { this.src = src; }
    }

    public class LoadStaticContentAsyncArgs { }
    public class FinalizeAsyncArgs { }

    public class GetContentPackAsyncArgs
    {
        public readonly ContentPack output = new ContentPack();
    }

    public interface IContentPackProvider
    {
        string identifier { get; }
        IEnumerator LoadStaticContentAsync(LoadStaticContentAsyncArgs args);
        IEnumerator GenerateContentPackAsync(GetContentPackAsyncArgs args);
        IEnumerator FinalizeAsync(FinalizeAsyncArgs args);
    }

    public static class ContentManager
    {
        public delegate void AddContentPackProviderDelegate(IContentPackProvider contentPackProvider);
        public static event Action<AddContentPackProviderDelegate> collectContentPackProviders;
        public static event Action<ReadOnlyArray<ReadOnlyContentPack>> onContentPacksAssigned;

        public static GameObject[] bodyPrefabs { get; private set; }
        public static GameObject[] masterPrefabs { get; private set; }
        public static GameObject[] projectilePrefabs { get; private set; }
        public static SurvivorDef[] survivorDefs { get; private set; }
        public static SkillDef[] skillDefs { get; private set; }
        public static SkillFamily[] skillFamilies { get; private set; }
        public static BuffDef[] buffDefs { get; private set; }
        public static Type[] entityStateTypes { get; private set; }

        // As the game starts: each provider loads, generates and finalizes its pack; then the packs are assigned.
        internal static void LoadContent()
        {
            List<IContentPackProvider> providers = new List<IContentPackProvider>();
            collectContentPackProviders?.Invoke(providers.Add);
            List<ContentPack> packs = new List<ContentPack>();
            foreach (IContentPackProvider provider in providers)
            {
                GetContentPackAsyncArgs args = new GetContentPackAsyncArgs();
                Run(provider.LoadStaticContentAsync(new LoadStaticContentAsyncArgs()));
                Run(provider.GenerateContentPackAsync(args));
                Run(provider.FinalizeAsync(new FinalizeAsyncArgs()));
                packs.Add(args.output);
            }
            bodyPrefabs = packs.SelectMany(p => p.bodyPrefabs).ToArray();
            masterPrefabs = packs.SelectMany(p => p.masterPrefabs).ToArray();
            projectilePrefabs = packs.SelectMany(p => p.projectilePrefabs).ToArray();
            survivorDefs = packs.SelectMany(p => p.survivorDefs).ToArray();
            skillDefs = packs.SelectMany(p => p.skillDefs).ToArray();
            skillFamilies = packs.SelectMany(p => p.skillFamilies).ToArray();
            buffDefs = packs.SelectMany(p => p.buffDefs).ToArray();
            entityStateTypes = packs.SelectMany(p => p.entityStateTypes).ToArray();
            onContentPacksAssigned?.Invoke(new ReadOnlyArray<ReadOnlyContentPack>(packs.Select(p => new ReadOnlyContentPack(p)).ToArray()));
        }

        static void Run(IEnumerator steps)
        {
            while (steps.MoveNext()) { }
        }
    }
}
