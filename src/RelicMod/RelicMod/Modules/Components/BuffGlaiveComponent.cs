/*
 * Runs on the server only: a thrown glaive that, on first touching an enemy, deals area damage and
 * then arcs to a point near where its owner is predicted to be, so the owner can catch it.
 * SearchForTarget probes around the glaive each tick until the bounce begins. The first contact
 * fires a blast and records how far the owner has moved. FindSecondTarget then picks the landing
 * point plus the bend angle, turn rate and speed that make the arc last timeToImpact. FixedUpdate
 * swings the glaive along the arc while growing a ground indicator, then dives it downward with
 * its collider on. A catch within pickupRange before the post-impact forgiveness window ends puts
 * the owner in BuffGlaiveCatchState.
 */
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using RoR2.Projectile;
using EntityStates.Huntress;

namespace RelicMod.Modules.Components
{
    public class BuffGlaiveComponent : NetworkBehaviour, IProjectileImpactBehavior
    {
		public Vector3 target;

		public Vector3 axis;

		/// <summary>
		/// Seconds after an impact during which the owner can still catch the glaive and it keeps
		/// diving.
		/// </summary>
		private float forgiveTimer = 0.25f;

		private float timeToImpact = 1.25f;

		/// <summary>
		/// Bend angles in degrees, keyed by target distance as a fraction of maxRange: 85 at 0, 65
		/// at 0.2, and 45 at 1 and beyond.
		/// </summary>
		private const float closeAngle = 85f;
		private const float midAngle = 65f;
		private const float farAngle = 45f;
		private const float maxRange = 100f;

		private float magnetRotSpeed = 720f;
		private float magnetSpeed = 150f;

		public float maxRandomOffsetXZ = 2f;
		public float maxRandomOffsetY = 2f;

		private float pickupRange = 5f;
		private float blastRadius = 3.5f;
		private float contactRadius = 1.75f;

		private bool bounce;
		private bool magnet;
		private bool dead;
		private bool forgiveTimeOver;
		private bool grab;

		private float deadStopwatch;
		private float bounceAngle;
		private float distanceToTravel;
		private float stopwatch;

		private Transform transform;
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

			transform = base.transform;
			controller = GetComponent<ProjectileController>();
			simple = GetComponent<ProjectileSimple>();
			damage = GetComponent<ProjectileDamage>();

			this.angleCurve = new AnimationCurve(new Keyframe[]
			{
				new Keyframe(0f, closeAngle),
				new Keyframe(0.2f, midAngle),
				new Keyframe(1f, farAngle)
			});

			this.initialOwnerPosition = this.controller.owner.transform.position;

			float attackSpeed = this.controller.owner.GetComponent<CharacterBody>().attackSpeed;

			// Speed rises and flight time falls by the same factor: attack speed 1.8 gives 1.5, so
			// timeToImpact becomes about 0.83 s.
			this.simple.desiredForwardSpeed *= 1 + (attackSpeed - 1) * 0.625f;
			this.timeToImpact /= 1 + (attackSpeed - 1) * 0.625f;

			this.sphereSearch = new SphereSearch();
		}

		private void FixedUpdate()
        {
			SearchForTarget();

			if (bounce)
			{
				this.stopwatch += Time.fixedDeltaTime;

				// FindSecondTarget tilted the glaive by -bounceAngle; turning the other way at
				// curveSpeed sweeps 2 × bounceAngle over timeToImpact, giving a symmetric arc.
				transform.RotateAround(this.axis, this.curveSpeed * Mathf.Deg2Rad * Time.fixedDeltaTime);

				float scale = Mathf.Lerp(0, pickupRange, this.stopwatch / this.timeToImpact);

				if (areaIndicatorInstance)
					areaIndicatorInstance.transform.localScale = new Vector3(scale, scale, scale);

				// After the arc time the glaive turns toward straight down and speeds up by about
				// 0.75 × dt per tick, with the collider enabled so an impact can register.
				if (this.stopwatch >= this.timeToImpact)
                {
					if (!forgiveTimeOver)
                    {
						transform.forward = Vector3.RotateTowards(transform.forward, Vector3.down, (this.curveSpeed / 2) * Mathf.Deg2Rad * Time.fixedDeltaTime, 0);
						this.simple.desiredForwardSpeed *= 1 + .75f * Time.fixedDeltaTime;
						GetComponent<SphereCollider>().enabled = true;
						if (areaIndicatorInstance)
							Destroy(areaIndicatorInstance);
					}
				}
			}

			if (this.dead)
            {
				this.deadStopwatch += Time.fixedDeltaTime;
				// Once forgiveTimer has passed since impact, the dive and the catch check both
				// stop.
				if (this.deadStopwatch >= this.forgiveTimer)
                {
					this.forgiveTimeOver = true;
                }
            }

			if (this.bounce)
			{
				if (!forgiveTimeOver)
				{
					var distance = (transform.position - controller.owner.transform.position).magnitude;

					if (distance <= this.pickupRange)
					{
						this.controller.owner.GetComponent<EntityStateMachine>().SetNextState(new SkillStates.BuffGlaiveCatchState());
						// Destroy takes effect at the end of the frame, so the indicator cleanup
						// below still runs.
						Destroy(base.gameObject);
						if (areaIndicatorInstance)
							Destroy(areaIndicatorInstance);
					}
				}
			}
		}

		public void OnProjectileImpact(ProjectileImpactInfo impactInfo)
		{
			this.dead = true;
			this.simple.desiredForwardSpeed = 0f;
			this.curveSpeed = 0f;
		}

		/// <summary>
		/// Approximates arc length: half the distance is split into equal horizontal steps, each
		/// divided by the cosine of an angle that shrinks by a factor of (1 - 1/n) per step, and
		/// the sum is doubled for the mirrored half. It adds to distanceToTravel, which starts at
		/// zero.
		/// </summary>
		private void FindArcLength(int numRectangles, float distanceBetween)
        {
			var angleRad = this.bounceAngle * Mathf.Deg2Rad;

			this.SumTriangleHypotenuses(numRectangles, distanceBetween/2f, angleRad, numRectangles);
			this.distanceToTravel *= 2;
		}

		private void SumTriangleHypotenuses(int numRectangles, float distance, float angle, int i)
        {
			if (i > 0)
			{
				// For 20 units at 45° and 32 steps, the first step is 0.3125 horizontally and
				// 0.3125 / cos 45° ≈ 0.44 along the arc.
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
			// Averages two guesses of the owner's position at landing: extrapolated past movement,
			// and current velocity with its vertical part halved; the result is kept no more than
			// 3 units above the owner.
			Vector3 projectedPosition = motor.transform.position + this.vectorOwnerMoved * this.timeToImpact;
			Vector3 velocity = motor.velocity;
			velocity.y /= 2f;

			Vector3 projectedPosition2 = owner.transform.position + velocity * this.timeToImpact;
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
			// The ray runs 10 units down from above the guess to the guess itself, so it only hits
			// geometry covering that point, and the target moves up onto that surface.
			if (Physics.Raycast(start, vectorPrediction - start, out RaycastHit raycastHit, 10f, LayerIndex.world.mask))
			{
				vectorPrediction = raycastHit.point;
			}

			target = vectorPrediction;

			var distance = (transform.position - target).magnitude;

			// Example: a target 20 units away is 0.2 of maxRange, giving 65°; at attack speed 1,
			// curveSpeed is 130 / 1.25 = 104 deg/s.
			this.bounceAngle = this.angleCurve.Evaluate(Mathf.Clamp01(distance / maxRange));
			this.curveSpeed = (2 * this.bounceAngle) / this.timeToImpact;

			this.FindArcLength(32, distance);

			this.simple.desiredForwardSpeed = this.distanceToTravel / this.timeToImpact;

			var bounceAngleRad = this.bounceAngle * Mathf.Deg2Rad;
			transform.forward = (target - transform.position).normalized;
			axis = transform.right;
			transform.RotateAround(this.axis, -bounceAngleRad);
		}

		private void SearchForTarget()
		{
			// Probes only until the bounce starts; results go into a shared static list, which is
			// cleared here once a hit is found.
			if (!this.bounce)
			{
				this.sphereSearch.origin = transform.position;
				this.sphereSearch.radius = contactRadius;
				this.sphereSearch.mask = LayerIndex.entityPrecise.mask;
				this.sphereSearch.queryTriggerInteraction = QueryTriggerInteraction.UseGlobal;
				this.sphereSearch.RefreshCandidates();
				this.sphereSearch.FilterCandidatesByHurtBoxTeam(TeamMask.GetEnemyTeams(GetComponent<TeamFilter>().teamIndex));
				this.sphereSearch.OrderCandidatesByDistance();
				this.sphereSearch.FilterCandidatesByDistinctHurtBoxEntities();
				this.sphereSearch.GetHurtBoxes(ProjectileSphereTargetFinder.foundHurtBoxes);

				if (ProjectileSphereTargetFinder.foundHurtBoxes.Count > 0)
				{
					this.bounce = true;
					ProjectileSphereTargetFinder.foundHurtBoxes.Clear();
					// Only the first contact before any impact triggers the blast; a zero target
					// marks that no landing point has been chosen yet.
					if (this.target == Vector3.zero)
					{
						if (!dead)
						{
							// The collider goes off for the arc and is re-enabled in FixedUpdate
							// after timeToImpact; the owner's displacement must be recorded before
							// FindSecondTarget uses it.
							GetComponent<SphereCollider>().enabled = false;
							this.vectorOwnerMoved = controller.owner.transform.position - this.initialOwnerPosition;
							if (explosionEffect)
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

							if (ArrowRain.areaIndicatorPrefab)
							{
								areaIndicatorInstance = UnityEngine.Object.Instantiate<GameObject>(ArrowRain.areaIndicatorPrefab);
								areaIndicatorInstance.transform.localScale = new Vector3(0, 0, 0);
								areaIndicatorInstance.transform.position = this.target;
							}
						}
					}
				}
			}
		}
	}
}
