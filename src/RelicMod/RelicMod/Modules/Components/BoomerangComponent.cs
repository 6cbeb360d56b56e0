/*
 * Runs on the server only: the projectile curves outward, steers toward a point ahead of its
 * owner, then flies straight back to be caught. FixedUpdate runs the phases in order. While the
 * public firstTarget is non-zero, the projectile bends about axis at curveSpeed. Reaching it
 * records the owner's movement and calls FindSecondTarget. Steering toward that point lasts
 * rotDuration, and afterwards the projectile homes on the owner. Alongside this, it fires an area
 * damage pulse every attackInterval and turns its collider on during a nearby bullet catch. Within
 * pickupRange after lifetimeBeforeTurning, the owner enters BoomerangCatchState and the projectile
 * is destroyed.
 */
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using RoR2.Projectile;
using System;

namespace RelicMod.Modules.Components
{
    public class BoomerangComponent : NetworkBehaviour
    {
		public float lifetimeBeforeTurning = 0.67f;

		public Vector3 firstTarget; 
		public Vector3 secondTarget; 

		public Vector3 axis;

		private float maxTime = 0.75f;
		private float pickupRange = 2f;
		public float maxRotationSpeed = 370f;
		public float minRotationSpeed = 90f;

		private float stopwatch;

		private bool steer;

		private float blastRadius = 5f;

		private float rotDuration = 0.67f;
		private float returnRotationSpeed = 240f;

		private Transform transform;
		private ProjectileController controller;
		private ProjectileDamage damage;

		private Vector3 vectorOwnerMoved;
		private Vector3 initialOwnerPosition;
		public float curveSpeed;
		private float steerRotationSpeed;
		private float steerStopwatch;
		private float distanceToSecond;

		private float attackStopwatch;
		private float attackInterval = 0.1f;

		private void Start()
        {
			// On clients the component disables itself, so flight and damage run only on the
			// server.
			if (!NetworkServer.active)
            {
				enabled = false;
				return;
            }

			transform = base.transform;
			controller = GetComponent<ProjectileController>();
			damage = GetComponent<ProjectileDamage>();

			var collider = GetComponent<SphereCollider>();
			// The collider starts off, so the projectile passes through things until a bullet
			// catch switches it on.
			collider.enabled = false;

			this.initialOwnerPosition = this.controller.owner.transform.position;

			if (this.axis == Vector3.zero)
            {
				this.axis = transform.up;
            }
		}

		private void FixedUpdate()
        {
			if (!this.controller.owner)
			{
				Destroy(base.gameObject);
				return;
			}

			attackStopwatch += Time.fixedDeltaTime;
			var ownerBody = this.controller.owner.GetComponent<CharacterBody>();
			if (ownerBody)
            {
				// Compares the type name of the state running in the owner's second state machine;
				// on a match within BulletCatch.range the collider is switched on.
				var esm = ownerBody.GetComponents<EntityStateMachine>()[1];
				if (esm)
                {
					if (esm.state.ToString() == "RelicMod.SkillStates.BulletCatch")
                    {
						var distance = (transform.position - controller.owner.transform.position).magnitude;

						if (distance <= SkillStates.BulletCatch.range)
                        {
							this.GetComponent<SphereCollider>().enabled = true;
						}
                    }
                }
            }

			if (attackStopwatch >= attackInterval)
            {
				// Subtracting keeps leftover time, so pulses average one per interval; each pulse
				// deals damage times the interval, so 20 damage gives 2 per pulse and 20 per
				// second.
				attackStopwatch -= attackInterval;
				new BlastAttack
				{
					position = base.transform.position,
					baseDamage = this.damage.damage * attackInterval,
					baseForce = this.damage.force,
					radius = blastRadius,
					attacker = this.controller.owner ? this.controller.owner.gameObject : null,
					inflictor = base.gameObject,
					teamIndex = this.controller.teamFilter.teamIndex,
					crit = this.damage.crit,
					procChainMask = this.controller.procChainMask,
					procCoefficient = this.controller.procCoefficient,
					bonusForce = Vector3.zero,
					falloffModel = BlastAttack.FalloffModel.None,
					damageColorIndex = this.damage.damageColorIndex,
					damageType = this.damage.damageType,
					attackerFiltering = AttackerFiltering.Default
				}.Fire();
			}

			if (this.firstTarget != Vector3.zero)
            {
				var vectorDist = this.firstTarget - transform.position;

				this.transform.RotateAround(this.axis, -this.curveSpeed * Mathf.Deg2Rad * Time.fixedDeltaTime);

				// The owner's displacement is captured before FindSecondTarget reads it, and
				// clearing firstTarget keeps this branch from running again.
				if (vectorDist.magnitude <= 1f)
                {
					this.vectorOwnerMoved = this.controller.owner.transform.position - this.initialOwnerPosition;
					this.firstTarget = Vector3.zero;
					this.steer = true;
					this.FindSecondTarget();
                }
            }

			if (steer)
			{
				this.steerStopwatch += Time.fixedDeltaTime;
				var secondToCurrentPos = (this.secondTarget - transform.position).magnitude;

				// The factor is remaining distance over the distance when steering began, so
				// turning starts at 90 deg/s, is 230 at halfway and rises toward 370 near the
				// target.
				this.steerRotationSpeed = Mathf.Lerp(this.maxRotationSpeed, this.minRotationSpeed, secondToCurrentPos / this.distanceToSecond);
				var targetRot = Quaternion.LookRotation(secondTarget - transform.localPosition);
				transform.localRotation = Quaternion.RotateTowards(transform.localRotation, targetRot, this.steerRotationSpeed * Time.fixedDeltaTime);
			}

			// steerStopwatch stops growing once steering ends but stays past rotDuration, so this
			// aim-at-owner step repeats on every later tick.
			if (this.steerStopwatch >= this.rotDuration)
			{
				this.steer = false;
				var targetFwdStraight = this.controller.owner.transform.position - transform.position;

				transform.forward = targetFwdStraight;
				transform.forward = Vector3.RotateTowards(transform.forward, targetFwdStraight, this.returnRotationSpeed * Mathf.Deg2Rad * Time.fixedDeltaTime, 0);
			}

			this.stopwatch += Time.fixedDeltaTime;
			if (this.stopwatch >= this.lifetimeBeforeTurning)
            {
				var distance = (transform.position - controller.owner.transform.position).magnitude;

				if (distance <= this.pickupRange)
                {
					controller.owner.GetComponent<EntityStateMachine>().SetNextState(new SkillStates.BoomerangCatchState());
					Destroy(base.gameObject);
                }
            }
		}

		private void FindSecondTarget()
        {
			var owner = this.controller.owner;
			var motor = owner.GetComponent<CharacterMotor>();
			// Extrapolates the owner by scaling its outward-leg displacement by maxTime: moving 4
			// units puts the point 3 units beyond the owner's current position.
			Vector3 projectedPosition = motor.transform.position + this.vectorOwnerMoved * this.maxTime;

			secondTarget = projectedPosition;

			this.distanceToSecond = (transform.position - secondTarget).magnitude;
			var direction = (transform.position - secondTarget).normalized;

			var directionX = direction.x;
			var directionY = direction.y;
			var directionZ = direction.z;

			// The axis is the unit vector perpendicular to direction in its vertical plane: the
			// dot product is -dy*h + dy*h = 0 and the length is sqrt(dy² + h²) = 1, where h is the
			// horizontal length.
			var distanceXZ = (float)Math.Sqrt((Math.Pow(directionX, 2) + Math.Pow(directionZ, 2)));
			this.axis.y = distanceXZ;
			this.axis.x = -directionY*directionX / distanceXZ;
			this.axis.z = -directionY*directionZ / distanceXZ;
		}
	}
}
