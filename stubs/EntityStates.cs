// Stand-in for the game's entity states (EntityStates): the base states that RelicMod's skill states build on, the
// main and idle states of the stand-in bodies, and the vanilla states whose static fields RelicMod reads; their
// effects are null and their sounds plain strings.
using System;
using RoR2;
using UnityEngine;

namespace EntityStates
{
    public enum InterruptPriority { Any, Skill, PrioritySkill, Pain, Stun, Frozen, Vehicle, Death }

    public struct SerializableEntityStateType
    {
        public Type stateType { get; }
        public SerializableEntityStateType(Type stateType) { this.stateType = stateType; }
        internal EntityState Create() => (EntityState)Activator.CreateInstance(stateType);
    }

    public class EntityState
    {
        public EntityStateMachine outer;
        public float fixedAge;

        public GameObject gameObject => outer.gameObject;
        /// <summary>
        /// isAuthority is always true in this stub, unlike the game, where it is true only where
        /// this object is under local authority.
        /// </summary>
        protected bool isAuthority => true;
        protected CharacterBody characterBody => GetComponent<CharacterBody>();
        protected CharacterMotor characterMotor => GetComponent<CharacterMotor>();
        protected InputBankTest inputBank => GetComponent<InputBankTest>();
        protected SkillLocator skillLocator => GetComponent<SkillLocator>();

        protected T GetComponent<T>() => outer.GetComponent<T>();
        protected Ray GetAimRay() => inputBank.GetAimRay();
        protected Animator GetModelAnimator() => GetComponent<ModelLocator>().modelTransform.GetComponent<Animator>();
        /// <summary>
        /// PlayAnimation does nothing in this stub, unlike the game, which plays the named
        /// animation state on that layer of the model's animator.
        /// </summary>
        protected void PlayAnimation(string layerName, string animationStateName, string playbackRateParam, float duration) { }

        public virtual void OnEnter() { }
        public virtual void OnExit() { }
        public virtual void FixedUpdate() => fixedAge += Time.fixedDeltaTime;
        public virtual InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Any;
    }

    public class BaseState : EntityState
    {
        protected float attackSpeedStat => characterBody.attackSpeed;
        protected float damageStat => characterBody.damage;
        protected float critStat => characterBody.crit;
        protected float moveSpeedStat => characterBody.moveSpeed;
        protected bool isGrounded => characterMotor.isGrounded;

        protected bool RollCrit() => Util.CheckRoll(critStat);
        protected void SmallHop(CharacterMotor characterMotor, float smallHopVelocity) => characterMotor.velocity.y = Mathf.Max(characterMotor.velocity.y, smallHopVelocity);
    }

    public class BaseSkillState : BaseState { }

    public class GenericCharacterMain : BaseState { }

    public class Idle : EntityState { }

    public class StunState : BaseState
    {
        public override void OnEnter() => On.EntityStates.StunState.Call(self => self.Enter(), this);
        void Enter() => base.OnEnter();
    }
}

namespace EntityStates.Huntress
{
    public class ArrowRain : BaseState
    {
        public static GameObject areaIndicatorPrefab;
    }
}

namespace EntityStates.LunarWisp
{
    public class SeekingBomb : BaseState
    {
        public static string fireBombSoundString = "SeekingBomb.fireBomb";
    }
}

namespace EntityStates.GlobalSkills.LunarNeedle
{
    public class FireLunarNeedle : BaseState
    {
        public static string fireSound = "FireLunarNeedle.fire";
    }
}

namespace EntityStates.LunarGolem
{
    public class FireTwinShots : BaseState
    {
        public static string attackSoundString = "FireTwinShots.attack";
        public static float fireSoundPlaybackRate = 1f;
        public static GameObject effectPrefab;
    }
}

namespace EntityStates.Commando.CommandoWeapon
{
    public class FirePistol2 : BaseState
    {
        public static GameObject hitEffectPrefab;
    }
}
