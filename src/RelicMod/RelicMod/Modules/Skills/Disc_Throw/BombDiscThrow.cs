/*
 * Throws a bomb glaive with recoil and a short hover. Entry scales duration by attack speed,
 * clears the skill override that GlaiveCatchState sets through GlaiveSkillComponent, sets upward
 * speed to 3 and grants discBuff for 5 s. Each fixed tick adds lift that fades over the duration.
 * Once fixedAge reaches 30% of the duration it fires one time: it plays a sound, pushes the
 * character backward, and has the authority spawn the projectile. The authority ends the state at
 * the full duration.
 */
using EntityStates;
using R2API;
using RelicMod.Modules;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace RelicMod.SkillStates
{
    public class BombDiscThrow : BaseSkillState
    {
        public static float damageCoefficient = 9f;
        public static float procCoefficient = 1f;
        public static float baseDuration = 1.1F;
        public static float antigravityStrength = 30F;
        public static float projectileAngle = 7.5f;
        private float smallHopStrength = 3f;

        private float bonusDashForce = 2000f;
        
        private Modules.Components.GlaiveSkillComponent component;
        private float stopwatch;
        private float duration;
        private float fireTime;
        private bool hasFired;
        
        private Animator animator;
        private Ray aimRay;

        public override void OnEnter()
        {
            base.OnEnter();
            component = base.GetComponent<Modules.Components.GlaiveSkillComponent>();

            // Example: attack speed 1.1 gives duration 1.1 / 1.1 = 1.0 s and fireTime 0.3 s.
            this.duration = baseDuration / this.attackSpeedStat;
            this.fireTime = 0.3f * duration;

            base.characterBody.SetAimTimer(2f);
            this.animator = base.GetModelAnimator();
            PlayAnimation("Gesture, Override", "FireLaser", "ThrowBomb.playbackRate", this.duration / 30);

            // Undoes the override GlaiveCatchState sets on the same component, so the secondary
            // skill goes back to its normal form after this throw.
            component.UnsetSkillOverride();

            if (base.characterMotor && !(this.smallHopStrength == 0))
            {
                base.characterMotor.velocity.y = this.smallHopStrength;
            }

            // This buff is what DiscThrow reads on entry to power up its shots.
            base.characterBody.AddTimedBuff(RelicMod.Modules.Buffs.discBuff, 5f);
        }

        public override void OnExit()
        {
            base.OnExit();
        }

        private void Fire()
        {
            if (!this.hasFired)
            {
                this.hasFired = true;

                // The sound and the recoil below run on every instance of the state; only the
                // projectile spawn is limited to the authority.
                Util.PlaySound(EntityStates.LunarWisp.SeekingBomb.fireBombSoundString, base.gameObject);

                GameObject firedPrefab = Projectiles.bombGlaivePrefab;

                this.aimRay = base.GetAimRay();
                Vector3 firingOrigin = this.aimRay.origin;
                Vector3 firingDirection = this.aimRay.direction;

                // Push is the negated aim direction × 2000, so aiming down throws the character
                // upward.
                base.characterMotor.ApplyForce(base.inputBank.aimDirection * -1 * this.bonusDashForce, false, false);
                if (!base.isGrounded) base.SmallHop(base.characterMotor, 4);

                if (base.isAuthority)
                {
                    // Damage is 9 × damageStat; crit is rolled here for this single projectile.
                    RoR2.Projectile.ProjectileManager.instance.FireProjectile(firedPrefab, firingOrigin, Util.QuaternionSafeLookRotation(firingDirection), base.gameObject, damageCoefficient * damageStat, 0f, RollCrit(), RoR2.DamageColorIndex.Default, null, -1f);
                }
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            this.stopwatch += Time.fixedDeltaTime;

            // Runs every tick after fireTime, but Fire checks hasFired, so the projectile is
            // thrown only once.
            if (base.fixedAge >= this.fireTime)
            {
                this.aimRay = base.GetAimRay();
                this.Fire();
            }

            RoR2.CharacterMotor motor = base.characterMotor;
            {
                // stopwatch and fixedAge both advance by the fixed step, so the lift factor goes
                // from 1 at entry to 0 when the state ends.
                motor.velocity.y += antigravityStrength * Time.fixedDeltaTime * (1 - (this.stopwatch / this.duration));
            }

            if (base.fixedAge >= this.duration && base.isAuthority)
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
