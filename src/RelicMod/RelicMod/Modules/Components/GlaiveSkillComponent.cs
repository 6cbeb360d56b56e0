/*
 * Briefly swaps the owner's secondary skill for throwBombGlaiveSkillDef with a single charge,
 * remembering the prior stock. FixedUpdate counts time only while the swap is active and restores
 * the skill after overrideDuration seconds.
 */
using RelicMod.Modules.Survivors;
using RoR2;
using UnityEngine;

namespace RelicMod.Modules.Components
{
    public class GlaiveSkillComponent : MonoBehaviour
    {
        public float overrideDuration = 3f;

        private CharacterBody characterBody;
        private SkillLocator skillLocator;

        public bool skillOverride;
        private float stopwatch;
        private int preStock;

        public CharacterMaster characterMaster;

        private void Awake()
        {

        }

        private void Start()
        {
            characterBody = GetComponent<CharacterBody>();
            skillLocator = characterBody.gameObject.GetComponent<SkillLocator>();
        }

        /// <summary>
        /// Saves the current stock before the swap so UnsetSkillOverride can put it back.
        /// </summary>
        public void SetSkillOverride()
        {
            skillOverride = true;
            preStock = skillLocator.secondary.stock;
            skillLocator.secondary.SetSkillOverride(skillLocator.secondary, RelicSurvivor.throwBombGlaiveSkillDef, GenericSkill.SkillOverridePriority.Contextual);
            skillLocator.secondary.maxStock = 1;
            skillLocator.secondary.stock = 1;
        }

        /// <summary>
        /// Undoes the swap, restores the saved stock and restarts the recharge timer.
        /// </summary>
        public void UnsetSkillOverride()
        {
            stopwatch = 0f;
            skillOverride = false;
            skillLocator.secondary.UnsetSkillOverride(skillLocator.secondary, RelicSurvivor.throwBombGlaiveSkillDef, GenericSkill.SkillOverridePriority.Contextual);
            skillLocator.secondary.stock = preStock;
            skillLocator.secondary.rechargeStopwatch = 0f;
        }

        private void FixedUpdate()
        {
            if (skillOverride) stopwatch += Time.fixedDeltaTime;
            // After 3 s by default the swap ends on its own.
            if (skillOverride && stopwatch >= overrideDuration) UnsetSkillOverride();
        }

    }
}
