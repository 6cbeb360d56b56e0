/*
 * Builds Relic's playable body and survivor entry. CreateCharacter clones the game's Commando
 * body, overwrites its stats from a BodyInfo, adds a second state machine named Dash and a
 * GlaiveSkillComponent, then fills the four skill slots with new skill families. Every def,
 * family, body and the SurvivorDef go into the ContentPacks lists, so all of this must run before
 * content loads. The bomb glaive def is built the same way but kept out of the families, held in
 * throwBombGlaiveSkillDef.
 */
using EntityStates;
using R2API;
using RelicMod.Modules.Components;
using RelicMod.SkillStates;
using RoR2;
using RoR2.Skills;
using System;
using UnityEngine;

namespace RelicMod.Modules.Survivors
{
    internal static class RelicSurvivor
    {
        /// <summary>
        /// Set once by CreateCharacter; AddSkill names the families from it and RelicEnemy clones
        /// it, so both need it assigned first.
        /// </summary>
        internal static GameObject bodyPrefab;
        internal static SkillDef throwBombGlaiveSkillDef;

        /// <summary>
        /// Tokens builds this same prefix on its own; the two strings must stay equal or the body
        /// and skill tokens find no text.
        /// </summary>
        private const string prefix = RelicPlugin.developerPrefix + "_RELIC_BODY_";

        internal static void CreateCharacter()
        {
            // Fields not listed here keep BodyInfo's own defaults, and CreateBody copies those
            // onto the body as well, replacing Commando's values for them.
            bodyPrefab = CreateBody(new BodyInfo
            {
                bodyName = "RelicBody",
                bodyNameToken = prefix + "NAME",
                subtitleNameToken = prefix + "SUBTITLE",
                characterPortrait = Assets.blankTexture,
                maxHealth = 110f,
                healthGrowth = 33f,
                healthRegen = 1f,
                bodyColor = new Color(0.9f, 0.75f, 0.3f)
            });

            // A second EntityStateMachine: skills whose activation machine is named Dash run on
            // it, so MagnetDash can run beside a state on the Weapon machine instead of replacing
            // it.
            EntityStateMachine dashMachine = bodyPrefab.AddComponent<EntityStateMachine>();
            dashMachine.customName = "Dash";
            // Idle as both initial and main state means SetNextStateToMain on this machine, as
            // MagnetDash calls it, returns to Idle.
            dashMachine.initialStateType = dashMachine.mainStateType = new SerializableEntityStateType(typeof(Idle));
            bodyPrefab.AddComponent<GlaiveSkillComponent>();

            SkillLocator skillLocator = bodyPrefab.GetComponent<SkillLocator>();
            // With a recharge of 0, SkillInfo makes mustKeyPress false, so the disc throw repeats
            // while the key is held; priority Any lets most other states interrupt it.
            skillLocator.primary = AddSkill("Primary", CreateSkillDef(SkillInfo("RelicDiscThrow", "PRIMARY_DISC", typeof(DiscThrow), "Weapon", 0f, InterruptPriority.Any)));
            // Variant order is the index: 0 is the glaive, 1 the boomerang, so choosing variant 1
            // for the secondary slot gives the boomerang.
            skillLocator.secondary = AddSkill("Secondary",
                CreateSkillDef(SkillInfo("RelicGlaiveThrow", "SECONDARY_GLAIVE", typeof(GlaiveThrow), "Weapon", 5f, InterruptPriority.Skill)),
                CreateSkillDef(SkillInfo("RelicBoomerangThrow", "SECONDARY_BOOMERANG", typeof(BoomerangThrow), "Weapon", 5f, InterruptPriority.Skill)));
            skillLocator.utility = AddSkill("Utility", CreateSkillDef(SkillInfo("RelicMagnetDash", "UTILITY_MAGNET_DASH", typeof(MagnetDash), "Dash", 4f, InterruptPriority.PrioritySkill)));
            skillLocator.special = AddSkill("Special", CreateSkillDef(SkillInfo("RelicBulletCatch", "SPECIAL_BULLET_CATCH", typeof(BulletCatch), "Weapon", 6f, InterruptPriority.PrioritySkill)));
            // CreateSkillDef still registers it in ContentPacks.skillDefs, but it belongs to no
            // family, so no loadout slot offers it.
            throwBombGlaiveSkillDef = CreateSkillDef(SkillInfo("RelicBombGlaive", "SECONDARY_BOMB_GLAIVE", typeof(BombDiscThrow), "Weapon", 5f, InterruptPriority.Skill));

            SurvivorDef survivorDef = ScriptableObject.CreateInstance<SurvivorDef>();
            survivorDef.cachedName = "Relic";
            survivorDef.bodyPrefab = bodyPrefab;
            // The display is a copy of the body's model object only, made with networking off.
            survivorDef.displayPrefab = PrefabAPI.InstantiateClone(bodyPrefab.GetComponent<ModelLocator>().modelTransform.gameObject, "RelicDisplay", false);
            survivorDef.primaryColor = new Color(0.9f, 0.75f, 0.3f);
            survivorDef.displayNameToken = prefix + "NAME";
            survivorDef.descriptionToken = prefix + "DESCRIPTION";
            survivorDef.outroFlavorToken = prefix + "OUTRO_FLAVOR";
            survivorDef.desiredSortPosition = 100f;
            ContentPacks.survivorDefs.Add(survivorDef);
        }

        internal static void SetItemDisplays()
        {
            ItemDisplays.SetItemDisplays(bodyPrefab);
        }

        /// <summary>
        /// Relic keeps every component of the cloned Commando body, including the SkillLocator
        /// fetched above; only the fields below are overwritten, and the clone is registered in
        /// ContentPacks.bodyPrefabs.
        /// </summary>
        private static GameObject CreateBody(BodyInfo bodyInfo)
        {
            GameObject prefab = PrefabAPI.InstantiateClone(Resources.Load<GameObject>("Prefabs/CharacterBodies/CommandoBody"), bodyInfo.bodyName, true);
            CharacterBody body = prefab.GetComponent<CharacterBody>();
            body.baseNameToken = bodyInfo.bodyNameToken;
            body.subtitleNameToken = bodyInfo.subtitleNameToken;
            body.portraitIcon = bodyInfo.characterPortrait;
            body.defaultCrosshairPrefab = bodyInfo.crosshair;
            body.preferredPodPrefab = bodyInfo.podPrefab;
            body.baseMaxHealth = bodyInfo.maxHealth;
            body.levelMaxHealth = bodyInfo.healthGrowth;
            body.baseRegen = bodyInfo.healthRegen;
            body.baseMaxShield = bodyInfo.shield;
            body.levelMaxShield = bodyInfo.shieldGrowth;
            body.baseMoveSpeed = bodyInfo.moveSpeed;
            body.levelMoveSpeed = bodyInfo.moveSpeedGrowth;
            body.baseAcceleration = bodyInfo.acceleration;
            body.baseJumpPower = bodyInfo.jumpPower;
            body.levelJumpPower = bodyInfo.jumpPowerGrowth;
            body.baseDamage = bodyInfo.damage;
            // Damage per level is derived as a fifth of base damage rather than read from
            // BodyInfo: base 12 gives 2.4 per level.
            body.levelDamage = bodyInfo.damage * 0.2f;
            body.baseAttackSpeed = bodyInfo.attackSpeed;
            body.levelAttackSpeed = bodyInfo.attackSpeedGrowth;
            body.baseArmor = bodyInfo.armor;
            body.levelArmor = bodyInfo.armorGrowth;
            body.baseCrit = bodyInfo.crit;
            body.levelCrit = bodyInfo.critGrowth;
            body.baseJumpCount = bodyInfo.jumpCount;
            body.bodyColor = bodyInfo.bodyColor;
            ContentPacks.bodyPrefabs.Add(prefab);
            return prefab;
        }

        /// <summary>
        /// One template for every Relic skill: one stock, one stock back per recharge interval, and
        /// tokens built as prefix + token + _NAME or _DESCRIPTION, so PRIMARY_DISC gives the
        /// PRIMARY_DISC_NAME key that Tokens defines.
        /// </summary>
        private static SkillDefInfo SkillInfo(string skillName, string token, Type state, string machineName, float rechargeInterval, InterruptPriority interruptPriority)
        {
            // mustKeyPress follows the cooldown: a skill with any recharge needs a fresh press,
            // one with 0 can be held; fullRestockOnAssign refills the single stock whenever the
            // def is assigned.
            return new SkillDefInfo
            {
                skillName = skillName,
                skillNameToken = prefix + token + "_NAME",
                skillDescriptionToken = prefix + token + "_DESCRIPTION",
                skillIcon = Assets.blankIcon,
                activationState = new SerializableEntityStateType(state),
                activationStateMachineName = machineName,
                baseMaxStock = 1,
                baseRechargeInterval = rechargeInterval,
                rechargeStock = 1,
                requiredStock = 1,
                stockToConsume = 1,
                fullRestockOnAssign = true,
                interruptPriority = interruptPriority,
                isCombatSkill = true,
                mustKeyPress = rechargeInterval > 0f
            };
        }

        /// <summary>
        /// Copies a SkillDefInfo field by field; anything SkillInfo leaves unset, such as
        /// beginSkillCooldownOnSkillEnd, canceledFromSprinting or keywordTokens, arrives at
        /// SkillDefInfo's default.
        /// </summary>
        private static SkillDef CreateSkillDef(SkillDefInfo skillDefInfo)
        {
            SkillDef skillDef = ScriptableObject.CreateInstance<SkillDef>();
            skillDef.name = skillDefInfo.skillName;
            skillDef.skillName = skillDefInfo.skillName;
            skillDef.skillNameToken = skillDefInfo.skillNameToken;
            skillDef.skillDescriptionToken = skillDefInfo.skillDescriptionToken;
            skillDef.icon = skillDefInfo.skillIcon;
            skillDef.activationState = skillDefInfo.activationState;
            skillDef.activationStateMachineName = skillDefInfo.activationStateMachineName;
            skillDef.baseMaxStock = skillDefInfo.baseMaxStock;
            skillDef.baseRechargeInterval = skillDefInfo.baseRechargeInterval;
            skillDef.beginSkillCooldownOnSkillEnd = skillDefInfo.beginSkillCooldownOnSkillEnd;
            skillDef.canceledFromSprinting = skillDefInfo.canceledFromSprinting;
            skillDef.forceSprintDuringState = skillDefInfo.forceSprintDuringState;
            skillDef.fullRestockOnAssign = skillDefInfo.fullRestockOnAssign;
            skillDef.interruptPriority = skillDefInfo.interruptPriority;
            skillDef.resetCooldownTimerOnUse = skillDefInfo.resetCooldownTimerOnUse;
            skillDef.isCombatSkill = skillDefInfo.isCombatSkill;
            skillDef.mustKeyPress = skillDefInfo.mustKeyPress;
            skillDef.cancelSprintingOnActivation = skillDefInfo.cancelSprintingOnActivation;
            skillDef.rechargeStock = skillDefInfo.rechargeStock;
            skillDef.requiredStock = skillDefInfo.requiredStock;
            skillDef.stockToConsume = skillDefInfo.stockToConsume;
            skillDef.keywordTokens = skillDefInfo.keywordTokens;
            ContentPacks.skillDefs.Add(skillDef);
            return skillDef;
        }

        /// <summary>
        /// Builds one family per slot with the given defs as variants in argument order, registers
        /// it, and adds a GenericSkill on the body bound to that family; the caller stores the
        /// returned component in the SkillLocator.
        /// </summary>
        private static GenericSkill AddSkill(string skillName, params SkillDef[] skillDefs)
        {
            SkillFamily skillFamily = ScriptableObject.CreateInstance<SkillFamily>();
            // For example RelicBody plus Secondary gives RelicBodySecondaryFamily, so bodyPrefab
            // must already be set.
            skillFamily.name = bodyPrefab.name + skillName + "Family";
            skillFamily.variants = Array.ConvertAll(skillDefs, skillDef => new SkillFamily.Variant { skillDef = skillDef });
            ContentPacks.skillFamilies.Add(skillFamily);

            GenericSkill skill = bodyPrefab.AddComponent<GenericSkill>();
            skill.skillName = skillName;
            skill._skillFamily = skillFamily;
            return skill;
        }
    }
}
