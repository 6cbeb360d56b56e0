/*
 * Fires two hitscan shots per use, first from MuzzleLeft and then from MuzzleRight. The first shot
 * comes at 15% of the duration. FixedUpdate then clears hasFired and pulls the stopwatch back by
 * extraShotTime, so the same test fires the second shot that much later. If the character had
 * discBuff on entry, both shots deal double damage with no falloff and double range, and use a
 * different tracer and sound; the buff is removed once firing begins. Only the authority builds
 * the bullet, but every instance tracks the flags and shortens the duration.
 */
using EntityStates;
using R2API;
using RelicMod.Modules;
using RelicMod.Modules.Components;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;

namespace RelicMod.SkillStates
{
    public class DiscThrow : BaseSkillState
    {
        public static float damageCoefficient = 1.5f;
        public static float procCoefficient = 1f;
        public static float baseDuration = 1.2f;

        public static float recoil = 0.75f;
        /// <summary>
        /// Used as the shot's max distance (180, or 360 with the buff); the maxRange field below is
        /// hidden by a local of the same name in Fire.
        /// </summary>
        public static float range = 180f;
        public static GameObject tracerEffectPrefab = Resources.Load<GameObject>("Prefabs/Effects/Tracers/TracerLunarWispMinigun");
        public static GameObject tracer2EffectPrefab = Resources.Load<GameObject>("Prefabs/Effects/Tracers/TracerHuntressSnipe");
        private float maxRange = 70f;
        private bool crit;
        private bool discBuff;
        private float distance;
        private float minDurationCoefficient = 0.7f;
        private float maxDurationCoefficient = 1.3f;
        private float fireTime;
        private float baseExtraShotTime = 0.2f;
        private float extraShotTime;
        private float stopwatch;
        private float duration;
        private bool hasFired;
        private bool extraShot;
        private bool hasFiredExtraShot;
        private Animator animator;
        private Ray aimRay;

        public override void OnEnter()
        {
            base.OnEnter();
            // Example: attack speed 1 gives duration 1.2 s, fireTime 0.18 s and extraShotTime 0.2
            // s; the first shot then cuts the duration to 1.02 s, and the second comes near 0.38
            // s.
            this.duration = baseDuration / this.attackSpeedStat;
            this.fireTime = 0.15f * duration;
            this.extraShotTime = this.baseExtraShotTime / this.attackSpeedStat;
            base.characterBody.SetAimTimer(2f);
            this.animator = base.GetModelAnimator();
            PlayAnimation("Gesture, Override", "FireCannons", "FireLeft.playbackRate", this.duration / 1.5f);
            // Crit is rolled once here, so both shots share it.
            crit = RollCrit();
            // The buff is captured on entry because FixedUpdate removes it before the second shot,
            // which still gets the bonus through this flag.
            if (base.characterBody.HasBuff(Modules.Buffs.discBuff))
            {
                discBuff = true;
            }
        }

        public override void OnExit()
        {
            if (hasFired && !hasFiredExtraShot) Fire();
            if (base.characterBody.HasBuff(Modules.Buffs.discBuff) && discBuff)
            {
                base.characterBody.ClearTimedBuffs(Modules.Buffs.discBuff);
            }
            base.OnExit();
        }

        private void Fire()
        {
            if (!this.hasFired)
            {
                this.aimRay = base.GetAimRay();
                // On the second call extraShot is already true, which marks this as the extra shot
                // and switches the muzzle below.
                if (this.extraShot) this.hasFiredExtraShot = true;

                this.hasFired = true;
                if (base.isAuthority)
                {
                    // Declared before the initializer because the hit callback refers to
                    // bulletAttack; it is assigned by the time Fire triggers the callback.
                    BulletAttack bulletAttack = null;

                    string muzzle = "MuzzleLeft";
                    if (this.hasFiredExtraShot) muzzle = "MuzzleRight";
                    GameObject tracer = tracerEffectPrefab;
                    float bulletDamage = damageCoefficient * damageStat;
                    BulletAttack.FalloffModel falloff = BulletAttack.FalloffModel.DefaultBullet;
                    float maxRange = DiscThrow.range;

                    if (!discBuff)
                    {
                        Util.PlaySound(EntityStates.GlobalSkills.LunarNeedle.FireLunarNeedle.fireSound, base.gameObject);
                    }
                    else
                    {
                        // With the buff, 1.5 × damageStat becomes 3 × damageStat, range goes from
                        // 180 to 360, and the shot loses distance falloff.
                        bulletDamage *= 2;
                        tracer = tracer2EffectPrefab;
                        Util.PlayAttackSpeedSound(EntityStates.LunarGolem.FireTwinShots.attackSoundString, base.gameObject, EntityStates.LunarGolem.FireTwinShots.fireSoundPlaybackRate * 2.5f);
                        falloff = BulletAttack.FalloffModel.None;
                        maxRange *= 2;
                    }

                    bulletAttack = new BulletAttack
                    {
                        bulletCount = 1,
                        aimVector = aimRay.direction,
                        origin = aimRay.origin,
                        damage = bulletDamage,
                        damageColorIndex = DamageColorIndex.Default,
                        damageType = DamageType.Generic,
                        falloffModel = falloff,
                        maxDistance = maxRange,
                        force = 0f,
                        hitMask = LayerIndex.CommonMasks.bullet,
                        minSpread = 0f,
                        maxSpread = 0f,
                        isCrit = crit,
                        owner = base.gameObject,
                        muzzleName = muzzle,
                        smartCollision = false,
                        procChainMask = default,
                        procCoefficient = procCoefficient,
                        radius = 0.75f,
                        sniper = false,
                        stopperMask = LayerIndex.CommonMasks.bullet,
                        weapon = null,
                        tracerEffectPrefab = tracer,
                        spreadPitchScale = 0f,
                        spreadYawScale = 0f,
                        queryTriggerInteraction = QueryTriggerInteraction.UseGlobal,
                        hitEffectPrefab = EntityStates.Commando.CommandoWeapon.FirePistol2.hitEffectPrefab,
                        hitCallback = (ref BulletAttack.BulletHit hitInfo) =>
                        {
                            // Keeps the default hit handling and its result, and records the
                            // distance of the hit it reports in this.distance.
                            bool result = bulletAttack.DefaultHitCallback(ref hitInfo);
                            this.distance = hitInfo.distance;
                            return result;
                        }
                    };
                    bulletAttack.Fire();
                }
                
                if (!this.hasFiredExtraShot)
                {
                    // Only the first shot shortens the state, by 15%; the extra shot leaves the
                    // duration alone.
                    duration *= 0.85f;
                }
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            this.stopwatch += Time.fixedDeltaTime;
            if (this.stopwatch >= this.fireTime)
            {
                // Turn off the buff immediatly after firing.
                if (base.characterBody.HasBuff(Modules.Buffs.discBuff) && discBuff)
                {
                    base.characterBody.ClearTimedBuffs(Modules.Buffs.discBuff);
                }

                if (!hasFired) Fire();

                // Runs only after the first shot: re-arming hasFired and moving the stopwatch back
                // by extraShotTime makes the test above pass again one extraShotTime later.
                if (!this.extraShot)
                {
                    this.hasFired = false;
                    this.stopwatch -= extraShotTime;
                    this.extraShot = true;
                }
            }

            // Uses fixedAge, which the stopwatch rewind does not touch, so the state still ends at
            // the shortened duration.
            if (base.fixedAge >= this.duration && base.isAuthority)
            {
                outer.SetNextStateToMain();
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // Returns Skill, a lower minimum than the PrioritySkill the throw states in this mod
            // return.
            return InterruptPriority.Skill;
        }
    }
}
