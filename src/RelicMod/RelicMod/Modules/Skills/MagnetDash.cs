/*
 * A dash state. It fixes a flat direction once on entry, then for baseDuration (0.35 s) replaces
 * the motor's velocity every tick with that direction times the body's move speed times
 * speedCoefficient, and finally, on the authority, returns to the main state.
 */
using EntityStates;
using UnityEngine;

namespace RelicMod.SkillStates
{
    public class MagnetDash : BaseSkillState
    {
        public static float baseDuration = 0.35f;
        public static float speedCoefficient = 4f;

        private Vector3 dashDirection;

        public override void OnEnter()
        {
            base.OnEnter();
            // With no movement input the dash follows the aim direction.
            this.dashDirection = base.inputBank.moveVector == Vector3.zero ? base.inputBank.aimDirection : base.inputBank.moveVector;
            // Zeroing y before Normalize keeps the dash flat at full speed: aim (0, 0.6, 0.8)
            // becomes (0, 0, 1). A purely vertical or zero vector normalizes to zero, and the dash
            // then holds still.
            this.dashDirection.y = 0f;
            this.dashDirection.Normalize();
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            // Velocity is replaced rather than added to, so gravity and prior motion are dropped
            // each tick; a move speed of 7 gives 28.
            base.characterMotor.velocity = this.dashDirection * this.moveSpeedStat * speedCoefficient;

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
