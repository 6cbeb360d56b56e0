/*
 * A brief catch state. In the air it sets the vertical velocity to smallHopStrength (3) for a
 * small hop and holds for 0.25 s. On the ground duration becomes 0, so the authority leaves it on
 * the first FixedUpdate.
 */
using EntityStates;
using UnityEngine;

namespace RelicMod.SkillStates
{
    public class Glaive2CatchState : BaseSkillState
    {
        private float stopwatch;
        private float duration = 0.25f;
        private float smallHopStrength = 3f;

        public override void OnEnter()
        {
            base.OnEnter();

            if (!base.isGrounded) base.characterMotor.velocity.y = smallHopStrength;
            else duration = 0;
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            // stopwatch counts this state's own fixed time; with duration 0 the check below passes
            // on the first tick.
            this.stopwatch += Time.fixedDeltaTime;

            if (this.stopwatch >= this.duration && base.isAuthority)
            {
                outer.SetNextStateToMain();
            }
        }
    }
}
