/*
 * Runs when a thrown glaive is caught. On entry, if the character is airborne and the body's third
 * state machine runs MagnetDash, it cancels the dash, converts 60% of the current speed into a
 * push with a force factor of 12, hops, and ends on the next tick. Otherwise it sets upward speed
 * to 3 for a 0.25 s slowed hover in the air, or ends at once on the ground. When a secondary skill
 * exists, it also sets GlaiveSkillComponent's override, which BombDiscThrow later clears.
 */
using EntityStates;
using RelicMod.Modules;
using RelicMod.Modules.Components;
using RoR2;
using UnityEngine;

namespace RelicMod.SkillStates
{
    public class GlaiveCatchState : BaseSkillState
    {
        private GlaiveSkillComponent component;
        private float stopwatch;
        private float duration = 0.25f; 
        public float dashStopwatch;

        private float bonusDashForce = 12f;
        private float smallHopStrength = 3f;
        public static float speedPenalty = 0.75f;

        public override void OnEnter()
        {
            base.OnEnter();
            
            component = base.GetComponent<GlaiveSkillComponent>();

            // Index 2 needs the body to carry at least three EntityStateMachine components; the
            // dash is found by matching the state's type name as a string.
            EntityStateMachine machine = base.characterBody.GetComponents<EntityStateMachine>()[2];

            if (machine && !base.isGrounded && machine.state.ToString() == "RelicMod.SkillStates.MagnetDash")
            {
                machine.SetNextStateToMain();
                duration = 0;
                Vector3 direction = base.characterMotor.velocity.normalized + base.inputBank.moveVector;
                // Example: a velocity of 20 gives a speed of 12 and a push of (unit velocity +
                // move input) × 12 × 12.
                float speed = base.characterMotor.velocity.magnitude * 0.6f;
                base.characterMotor.ApplyForce((direction * speed) * this.bonusDashForce, false, false);
                base.SmallHop(base.characterMotor, 9);
            }
            else if (!base.isGrounded) base.characterMotor.velocity.y = smallHopStrength;
            else duration = 0;

            if (base.skillLocator && base.skillLocator.secondary)
            {
                component.SetSkillOverride();
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            this.stopwatch += Time.fixedDeltaTime;

            EntityStateMachine machine = base.characterBody.GetComponents<EntityStateMachine>()[2];

            // A zero duration always meets this test, so the lift division below never runs with a
            // zero duration.
            if (this.stopwatch >= duration || machine.state.ToString() == "RelicMod.SkillStates.MagnetDash")
            {
                outer.SetNextStateToMain();
            }
            else
            {
                RoR2.CharacterMotor motor = base.characterMotor;
                {
                    // Horizontal velocity is replaced each tick with input × move speed × 0.75, so
                    // the hover drifts slower than running.
                    motor.velocity = base.inputBank.moveVector * moveSpeedStat * speedPenalty;

                    // Reads GlaiveThrow's lift strength, so changing that static also changes this
                    // hover.
                    motor.velocity.y += GlaiveThrow.antigravityStrength * Time.fixedDeltaTime * (1 - (stopwatch / duration));
                }
            }
        }

        public override void OnExit()
        {
            base.OnExit();
        }
    }
}
