/*
 * Runs on the server only: a thrown glaive that, on its first impact, deals area damage and then
 * curves back to its owner to be caught. OnProjectileImpact fires the blast and calls
 * FindSecondTarget, which sets a bend angle, turn rate and speed from a predicted landing point.
 * If nothing is hit within timeBeforeReturning, the return starts without that setup. FixedUpdate
 * bends along axis for a third of timeToImpact, then switches to seeking, turning toward the owner
 * at curveSpeed. It ends in Glaive2CatchState either within pickupRange or once timeToImpact has
 * elapsed.
 */
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using RoR2.Projectile;
using EntityStates.Huntress;

namespace RelicMod.Modules.Components
{
    public class Glaive2Component : NetworkBehaviour, IProjectileImpactBehavior
    {
		public Vector3 target;

		public Vector3 axis;

		private float timeToImpact = 1.25f;

		/// <summary>
		/// Shallower bend angles in degrees: 25 near, 15 at 0.2 of maxRange, and 10 at maxRange and
		/// beyond.
		/// </summary>
		private const float closeAngle = 25f;
		private const float midAngle = 15f;
		private const float farAngle = 10f;
		private const float maxRange = 100f;

		private float timeBeforeReturning = 2f;
		public float maxRandomOffsetXZ = 2f;
		public float maxRandomOffsetY = 2f;
		private float seekAcceleration = 0.5f;
		private bool bounce;
		private bool seek;
		private float pickupRange = 2f;
		private float blastRadius = 3.5f;
		private float bounceAngle;
		private float distanceToTravel;

		private float lifeStopwatch;
		private float stopwatch;
		private AnimationCurve angleCurve;

		private ProjectileController controller;
		private ProjectileSimple simple;
		private ProjectileDamage damage;

		private SphereSearch sphereSearch;

		public GameObject explosionEffect;

		private Vector3 vectorOwnerMoved;
		private Vector3 initialOwnerPosition;
		public float curveSpeed;
		private GameObject areaIndicatorInstance;

		private void Start()
        {
			if (!NetworkServer.active)
            {
				enabled = false;
				return;
            }

			this.controller = base.GetComponent<ProjectileController>();
			this.simple = base.GetComponent<ProjectileSimple>();
			this.damage = base.GetComponent<ProjectileDamage>();

			this.angleCurve = new AnimationCurve(new Keyframe[]
			{
				new Keyframe(0f, closeAngle),
				new Keyframe(0.2f, midAngle),
				new Keyframe(1f, farAngle)
			});

			this.initialOwnerPosition = this.controller.owner.transform.position;

			float attackSpeed = this.controller.owner.GetComponent<CharacterBody>().attackSpeed;

			this.simple.desiredForwardSpeed *= 1 + (attackSpeed - 1) * 0.625f;
			this.timeToImpact /= 1 + (attackSpeed - 1) * 0.625f;
		}

		private void FixedUpdate()
		{
			if (!this.controller.owner)
			{
				Destroy(base.gameObject);
				return;
			}

			// Lifetime stops counting once seeking starts; after timeBeforeReturning without any
			// bounce, the return begins even if the glaive never hit anything.
			if (!seek)
				this.lifeStopwatch += Time.fixedDeltaTime;
			if (this.lifeStopwatch >= this.timeBeforeReturning && !bounce)
            {
				this.bounce = true;
            }
			if (this.bounce)
			{
				this.stopwatch += Time.fixedDeltaTime;

				base.transform.RotateAround(this.axis, this.curveSpeed * Mathf.Deg2Rad * Time.fixedDeltaTime);

				// With timeToImpact at 1.25, bending lasts about 0.42 s before seeking takes over.
				if (this.stopwatch >= this.timeToImpact / 3)
                {
					this.seek = true;
					this.bounce = false;
                }
			}
			if (this.seek)
            {
				this.stopwatch += Time.fixedDeltaTime;

				// The glaive is re-aimed every tick because the owner keeps moving; its turn rate
				// is capped at curveSpeed degrees per second.
				var target = controller.owner.transform.position - base.transform.position;
				base.transform.forward = Vector3.RotateTowards(base.transform.forward, target, this.curveSpeed * Mathf.Deg2Rad * Time.fixedDeltaTime, 0);
            }

			if (this.seek || this.bounce)
			{
				var distance = (base.transform.position - controller.owner.transform.position).magnitude;

				// stopwatch runs through both phases, so the catch happens at the latest
				// timeToImpact after the return began, even if the owner is far away.
				if (distance <= this.pickupRange || this.stopwatch >= this.timeToImpact)
				{
					this.controller.owner.GetComponent<EntityStateMachine>().SetNextState(new SkillStates.Glaive2CatchState());
					Destroy(base.gameObject);
				}
			}
		}

		public void OnProjectileImpact(ProjectileImpactInfo impactInfo)
		{
			// Only the first impact before a bounce counts; disabling the collider stops further
			// impacts during the return.
			if (!bounce)
            {
				GetComponent<SphereCollider>().enabled = false;
				bounce = true;
				if (this.explosionEffect)
				{
					EffectManager.SpawnEffect(this.explosionEffect, new EffectData
					{
						origin = base.transform.position,
						scale = blastRadius
					}, true);
				}
				new BlastAttack
				{
					position = base.transform.position,
					baseDamage = this.damage.damage,
					baseForce = this.damage.force,
					radius = this.blastRadius,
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
				FindSecondTarget();
			}
		}

		/// <summary>
		/// Same arc approximation as in the lobbed glaive: 32 steps with shrinking angles over half
		/// the distance, then doubled; it adds to distanceToTravel rather than resetting it.
		/// </summary>
		private void FindArcLength(int numRectangles, float distanceBetween)
		{
			var angleRad = this.bounceAngle * Mathf.Deg2Rad;

			this.SumTriangleHypotenuses(numRectangles, distanceBetween / 2f, angleRad, numRectangles);
			this.distanceToTravel *= 2;
		}

		private void SumTriangleHypotenuses(int numRectangles, float distance, float angle, int i)
		{
			if (i > 0)
			{
				var adjacent = distance / numRectangles;
				this.distanceToTravel += adjacent / (float)System.Math.Cos(angle);

				var nextAngle = angle - angle / numRectangles;
				this.SumTriangleHypotenuses(numRectangles, distance, nextAngle, i - 1);
			}
		}

		private void FindSecondTarget()
		{
			var owner = this.controller.owner;
			var motor = owner.GetComponent<CharacterMotor>();
			// vectorOwnerMoved is never assigned in this class, so this first estimate is the
			// owner's current position.
			Vector3 projectedPosition = motor.transform.position + this.vectorOwnerMoved * this.timeToImpact;
			Vector3 velocity = motor.velocity;
			velocity.y /= 2f;

			Vector3 projectedPosition2 = owner.transform.position + velocity * this.timeToImpact;
			// Averages it with a velocity-based guess whose vertical part is halved, then caps the
			// height at 3 units above the owner.
			Vector3 vectorPrediction = (projectedPosition + projectedPosition2) / 2;

			if (vectorPrediction.y - owner.transform.position.y > 3)
			{
				vectorPrediction.y = owner.transform.position.y + 3;
			}

			float x = UnityEngine.Random.Range(-this.maxRandomOffsetXZ, this.maxRandomOffsetXZ);
			float z = UnityEngine.Random.Range(-this.maxRandomOffsetXZ, this.maxRandomOffsetXZ);

			vectorPrediction += new Vector3(x, 0, z);

			float y = UnityEngine.Random.Range(-this.maxRandomOffsetY, this.maxRandomOffsetY);

			var start = new Vector3(vectorPrediction.x, vectorPrediction.y + 10f, vectorPrediction.z);
			// The ray only spans the 10 units from above the guess down to it, so the target moves
			// up onto any geometry covering that point.
			if (Physics.Raycast(start, vectorPrediction - start, out RaycastHit raycastHit, 10f, LayerIndex.world.mask))
			{
				vectorPrediction = raycastHit.point;
			}

			target = vectorPrediction;

			var distance = (base.transform.position - target).magnitude;

			this.bounceAngle = this.angleCurve.Evaluate(Mathf.Clamp01(distance / maxRange));
			// Example: 50 units away is 0.5 of maxRange, which lands between 15° and 10° on the
			// curve; curveSpeed is twice the angle over timeToImpact.
			this.curveSpeed = (2 * this.bounceAngle) / this.timeToImpact;

			this.FindArcLength(32, distance);

			this.simple.desiredForwardSpeed = this.distanceToTravel / this.timeToImpact;

			var bounceAngleRad = this.bounceAngle * Mathf.Deg2Rad;
			base.transform.forward = (target - base.transform.position).normalized;
			axis = base.transform.right;
			// Tilts by -bounceAngle so the +curveSpeed rotation in FixedUpdate turns the path back
			// toward the target line.
			base.transform.RotateAround(this.axis, -bounceAngleRad);
		}
	}
}
