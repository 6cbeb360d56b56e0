/*
 * Ends on the first fixed update run by the authority and does nothing else.
 */
using EntityStates;
using RelicMod.Modules;
using RelicMod.Modules.Components;
using RoR2;
using UnityEngine;

namespace RelicMod.SkillStates
{
    public class BoomerangCatchState : BaseSkillState
    {
        private float stopwatch;
        /// <summary>
        /// With 0, the stopwatch test is met as soon as the first tick adds any time.
        /// </summary>
        private float duration = 0; 

        public override void OnEnter()
        {
            base.OnEnter();
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            this.stopwatch += Time.fixedDeltaTime;

            if (this.stopwatch >= this.duration && base.isAuthority)
            {
                outer.SetNextStateToMain();
            }
        }

        public override void OnExit()
        {
            base.OnExit();
        }
    }
}
