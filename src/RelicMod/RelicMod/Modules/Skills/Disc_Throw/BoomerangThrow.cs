/*
 * Throws two boomerangs at once, one angled 20° to each side of the aim, both set to curve toward
 * a shared point straight ahead. Entry scales duration by attack speed, stops the fall and hops if
 * airborne, and grants discBuff for 5 s. At 57.5% of the duration Fire runs once: it derives
 * travel distance and curve speed from the prefab's BoomerangComponent and ProjectileSimple,
 * computes the axis to swing the aim around, then for each side writes axis, target and curve
 * speed onto the shared prefab before spawning from it. The authority ends the state at the full
 * duration.
 */
using EntityStates;
using R2API;
using RelicMod.Modules;
using RelicMod.Modules.Components;
using RoR2;
using System;
using UnityEngine;
using UnityEngine.Networking;

namespace RelicMod.SkillStates
{
    public class BoomerangThrow : BaseSkillState
    {
        public static float damageCoefficient = 17.5f;
        public static float procCoefficient = 0.4f;
        public static float baseDuration = 1.2F;
        public static float projectileAngle = 20f;
        
        private float duration;
        private float fireTime;
        private bool hasFired;
        
        private Animator animator;
        private Ray aimRay;

        public override void OnEnter()
        {
            base.OnEnter();
            
            // Example: attack speed 1 gives duration 1.2 s and fireTime 0.69 s; attack speed 2
            // gives 0.6 s and 0.345 s.
            this.duration = baseDuration / this.attackSpeedStat;
            this.fireTime = 0.575f * duration;

            base.characterBody.SetAimTimer(2f);
            this.animator = base.GetModelAnimator();
            PlayAnimation("Gesture, Override", "Throw", "ThrowBomb.playbackRate", this.duration);
            if (!base.isGrounded)
            {
                // Zeroing vertical speed first makes the hop of 5 the same height whether the
                // character was rising or falling.
                base.characterMotor.velocity.y = 0f;
                base.SmallHop(base.characterMotor, 5);
            }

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

                GameObject firedPrefab = Projectiles.rangPrefab;

                BoomerangComponent firedComponent = firedPrefab.GetComponent<BoomerangComponent>();

                this.aimRay = base.GetAimRay();

                float distanceTime = firedComponent.lifetimeBeforeTurning;
                float forwardSpeed = firedPrefab.GetComponent<RoR2.Projectile.ProjectileSimple>().desiredForwardSpeed;

                // Distance is how far the boomerang goes before turning; a lifetimeBeforeTurning
                // of 0.5 s at speed 80 gives a point 40 units ahead.
                float distance = distanceTime * forwardSpeed;

                float angleBetween = projectileAngle;

                // Example: 2 × 20 / 0.5 = 80 for the right boomerang and -80 for the left, so the
                // two mirror each other.
                float rightCurveSpeed = 2 * angleBetween / distanceTime;
                float leftCurveSpeed = -2 * angleBetween / distanceTime;

                Vector3 firingOrigin = this.aimRay.origin;
                Vector3 firingDirection = this.aimRay.direction;
                Vector3 rightFiringDirection;
                Vector3 leftFiringDirection;
                Vector3 rotationAxis = Vector3.zero;

                float dirX = firingDirection.x;
                float dirY = firingDirection.y;
                float dirZ = firingDirection.z;

                float distanceXZ = (float)Math.Sqrt(Math.Pow(dirX, 2) + Math.Pow(dirZ, 2));

                // This axis is perpendicular to the aim and lies in the vertical plane holding it,
                // and is unit length for a unit aim; level aim (0, 0, 1) gives (0, 1, 0), so the
                // ±20° turns below swing the aim sideways.
                rotationAxis.y = distanceXZ;
                rotationAxis.x = -dirY * dirX / distanceXZ;
                rotationAxis.z = -dirY * dirZ / distanceXZ;

                rightFiringDirection = Quaternion.AngleAxis(angleBetween, rotationAxis) * firingDirection;
                rightFiringDirection.Normalize();

                leftFiringDirection = Quaternion.AngleAxis(-angleBetween, rotationAxis) * firingDirection;
                leftFiringDirection.Normalize();

                // These fields are set on the shared prefab just before each FireProjectile call,
                // so the right-hand values are in place for the first spawn and are then replaced
                // for the second.
                firedPrefab.GetComponent<BoomerangComponent>().axis = rotationAxis;
                // Both boomerangs get the same point, distance units straight along the aim from
                // its origin.
                firedPrefab.GetComponent<BoomerangComponent>().firstTarget = this.aimRay.direction * distance + this.aimRay.origin;
                firedPrefab.GetComponent<BoomerangComponent>().curveSpeed = rightCurveSpeed;

                if (base.isAuthority)
                {
                    // Damage is 17.5 × damageStat per boomerang, and RollCrit is called separately
                    // for each, so one can crit while the other does not.
                    RoR2.Projectile.ProjectileManager.instance.FireProjectile(firedPrefab, firingOrigin, Util.QuaternionSafeLookRotation(rightFiringDirection), base.gameObject, damageCoefficient * damageStat, 0f, RollCrit(), RoR2.DamageColorIndex.Default, null, -1f);
                }

                firedPrefab.GetComponent<BoomerangComponent>().axis = rotationAxis;
                firedPrefab.GetComponent<BoomerangComponent>().firstTarget = this.aimRay.direction * distance + this.aimRay.origin;
                firedPrefab.GetComponent<BoomerangComponent>().curveSpeed = leftCurveSpeed;

                if (base.isAuthority)
                {
                    RoR2.Projectile.ProjectileManager.instance.FireProjectile(firedPrefab, firingOrigin, Util.QuaternionSafeLookRotation(leftFiringDirection), base.gameObject, damageCoefficient * damageStat, 0f, RollCrit(), RoR2.DamageColorIndex.Default, null, -1f);
                }
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            // Fire checks hasFired, so calling it on every tick after fireTime still throws only
            // one pair.
            if (base.fixedAge >= this.fireTime)
            {
                this.aimRay = base.GetAimRay();
                this.Fire();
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
