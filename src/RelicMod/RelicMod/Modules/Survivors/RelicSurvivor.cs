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
        internal static GameObject bodyPrefab;
        internal static SkillDef throwBombGlaiveSkillDef;

        private const string prefix = RelicPlugin.developerPrefix + "_RELIC_BODY_";

        internal static void CreateCharacter()
        {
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

            EntityStateMachine dashMachine = bodyPrefab.AddComponent<EntityStateMachine>();
            dashMachine.customName = "Dash";
            dashMachine.initialStateType = dashMachine.mainStateType = new SerializableEntityStateType(typeof(Idle));
            bodyPrefab.AddComponent<GlaiveSkillComponent>();

            SkillLocator skillLocator = bodyPrefab.GetComponent<SkillLocator>();
            skillLocator.primary = AddSkill("Primary", CreateSkillDef(new SkillDefInfo
            {
                skillName = "RelicDiscThrow",
                skillNameToken = prefix + "PRIMARY_DISC_NAME",
                skillDescriptionToken = prefix + "PRIMARY_DISC_DESCRIPTION",
                activationState = new SerializableEntityStateType(typeof(DiscThrow)),
                activationStateMachineName = "Weapon",
                baseMaxStock = 1,
                rechargeStock = 1,
                requiredStock = 1,
                stockToConsume = 1,
                interruptPriority = InterruptPriority.Any,
                isCombatSkill = true
            }));
            skillLocator.secondary = AddSkill("Secondary", CreateSkillDef(new SkillDefInfo
            {
                skillName = "RelicGlaiveThrow",
                skillNameToken = prefix + "SECONDARY_GLAIVE_NAME",
                skillDescriptionToken = prefix + "SECONDARY_GLAIVE_DESCRIPTION",
                activationState = new SerializableEntityStateType(typeof(GlaiveThrow)),
                activationStateMachineName = "Weapon",
                baseMaxStock = 1,
                baseRechargeInterval = 5f,
                rechargeStock = 1,
                requiredStock = 1,
                stockToConsume = 1,
                fullRestockOnAssign = true,
                interruptPriority = InterruptPriority.Skill,
                isCombatSkill = true,
                mustKeyPress = true
            }), CreateSkillDef(new SkillDefInfo
            {
                skillName = "RelicBoomerangThrow",
                skillNameToken = prefix + "SECONDARY_BOOMERANG_NAME",
                skillDescriptionToken = prefix + "SECONDARY_BOOMERANG_DESCRIPTION",
                activationState = new SerializableEntityStateType(typeof(BoomerangThrow)),
                activationStateMachineName = "Weapon",
                baseMaxStock = 1,
                baseRechargeInterval = 5f,
                rechargeStock = 1,
                requiredStock = 1,
                stockToConsume = 1,
                fullRestockOnAssign = true,
                interruptPriority = InterruptPriority.Skill,
                isCombatSkill = true,
                mustKeyPress = true
            }));
            skillLocator.utility = AddSkill("Utility", CreateSkillDef(new SkillDefInfo
            {
                skillName = "RelicMagnetDash",
                skillNameToken = prefix + "UTILITY_MAGNET_DASH_NAME",
                skillDescriptionToken = prefix + "UTILITY_MAGNET_DASH_DESCRIPTION",
                activationState = new SerializableEntityStateType(typeof(MagnetDash)),
                activationStateMachineName = "Dash",
                baseMaxStock = 1,
                baseRechargeInterval = 4f,
                rechargeStock = 1,
                requiredStock = 1,
                stockToConsume = 1,
                fullRestockOnAssign = true,
                interruptPriority = InterruptPriority.PrioritySkill,
                mustKeyPress = true
            }));
            skillLocator.special = AddSkill("Special", CreateSkillDef(new SkillDefInfo
            {
                skillName = "RelicBulletCatch",
                skillNameToken = prefix + "SPECIAL_BULLET_CATCH_NAME",
                skillDescriptionToken = prefix + "SPECIAL_BULLET_CATCH_DESCRIPTION",
                activationState = new SerializableEntityStateType(typeof(BulletCatch)),
                activationStateMachineName = "Weapon",
                baseMaxStock = 1,
                baseRechargeInterval = 6f,
                rechargeStock = 1,
                requiredStock = 1,
                stockToConsume = 1,
                fullRestockOnAssign = true,
                interruptPriority = InterruptPriority.PrioritySkill,
                mustKeyPress = true
            }));

            throwBombGlaiveSkillDef = CreateSkillDef(new SkillDefInfo
            {
                skillName = "RelicBombGlaive",
                skillNameToken = prefix + "SECONDARY_BOMB_GLAIVE_NAME",
                skillDescriptionToken = prefix + "SECONDARY_BOMB_GLAIVE_DESCRIPTION",
                activationState = new SerializableEntityStateType(typeof(BombDiscThrow)),
                activationStateMachineName = "Weapon",
                baseMaxStock = 1,
                baseRechargeInterval = 5f,
                rechargeStock = 1,
                requiredStock = 1,
                stockToConsume = 1,
                interruptPriority = InterruptPriority.Skill,
                isCombatSkill = true,
                mustKeyPress = true
            });

            SurvivorDef survivorDef = ScriptableObject.CreateInstance<SurvivorDef>();
            survivorDef.cachedName = "Relic";
            survivorDef.bodyPrefab = bodyPrefab;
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

        private static SkillDef CreateSkillDef(SkillDefInfo skillDefInfo)
        {
            SkillDef skillDef = ScriptableObject.CreateInstance<SkillDef>();
            skillDef.name = skillDefInfo.skillName;
            skillDef.skillName = skillDefInfo.skillName;
            skillDef.skillNameToken = skillDefInfo.skillNameToken;
            skillDef.skillDescriptionToken = skillDefInfo.skillDescriptionToken;
            skillDef.icon = skillDefInfo.skillIcon ?? Assets.blankIcon;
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

        private static GenericSkill AddSkill(string skillName, params SkillDef[] skillDefs)
        {
            SkillFamily skillFamily = ScriptableObject.CreateInstance<SkillFamily>();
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
