/*
 * A special-skill state that holds for baseDuration, 0.5 s of fixedAge, and then, on the
 * authority, returns its machine to the main state; it changes no velocity or stats while active.
 */
using EntityStates;

namespace RelicMod.SkillStates
{
    public class BulletCatch : BaseSkillState
    {
        public static float range = 8f;
        public static float baseDuration = 0.5f;

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            if (base.fixedAge >= baseDuration && base.isAuthority)
            {
                outer.SetNextStateToMain();
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }
    }
}
