/*
 * Runs only on the server and drives a thrown glaive projectile. It flies straight until an enemy
 * hurtbox comes within contact range, then fires a blast, predicts where its owner will be and
 * arcs there over a fixed time that shrinks with attack speed. Each tick, FixedUpdate first runs
 * SearchForTarget, then checks the owner's MagnetDash state to switch to homing, advances the arc
 * and hands the owner to GlaiveCatchState once it is close enough. FindSecondTarget sets target,
 * bounceAngle and curveSpeed, and sets speed from the arc length that FindArcLength sums.
 * OnProjectileImpact freezes the glaive and opens a short window in which it can still be caught.
 */
using EntityStates.Huntress;
using RelicMod.SkillStates;
using RoR2;
using RoR2.Projectile;
using System;
using UnityEngine;
using UnityEngine.Networking;

namespace RelicMod.Modules.Components
{
    public class GlaiveComponent : NetworkBehaviour, IProjectileImpactBehavior
    {
        /// <summary>
        /// Landing point chosen by FindSecondTarget, or the owner's position while homing;
        /// SearchForTarget treats a zero vector as no second target chosen yet.
        /// </summary>
        public Vector3 target;
        /// <summary>
        /// Axis the arc turns around: the projectile's right vector at the moment it was aimed at
        /// target.
        /// </summary>
        public Vector3 axis;

        /// <summary>
        /// Seconds after an impact during which the glaive can still be caught; after that
        /// forgiveTimeOver blocks both catching and the end-of-arc steering.
        /// </summary>
        private float forgiveTimer = 0.25f;

        /// <summary>
        /// bounce is set once an enemy is touched, magnet once the owner is in MagnetDash, and dead
        /// on any projectile impact.
        /// </summary>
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

        /// <summary>
        /// Seconds from the first hit to landing, divided by the attack-speed factor in Start.
        /// </summary>
        private float timeToImpact = 1.25f;
        /// <summary>
        /// Arc angles for the distance fraction distance/maxRange: 0 gives 85°, 0.2 gives 65°, and
        /// 1 or more gives 45°, so nearer targets get steeper arcs.
        /// </summary>
        private float closeAngle = 85f;
        private float midAngle = 65f;
        private float farAngle = 45f;
        private float maxRange = 100f;

        private float magnetRotSpeed = 720f;
        private float magnetSpeed = 150f;

        public GameObject explosionEffect;

        private float pickupRange = 5f;
        /// <summary>
        /// Owner displacement between the throw and the first hit; FindSecondTarget scales it by
        /// timeToImpact to extrapolate the owner's position.
        /// </summary>
        private Vector3 vectorOwnerMoved;
        private Vector3 initialOwnerPosition;
        /// <summary>
        /// Degrees per second the arc turns, set to 2*bounceAngle/timeToImpact so that the full
        /// time sweeps twice the launch tilt.
        /// </summary>
        public float curveSpeed;

        private float blastRadius = 3.5f;
        private float contactRadius = 1.75f;

        public float maxRandomOffsetXZ = 2f; // Maximum offset in the X and Z directions
        public float maxRandomOffsetY = 2f; // Maximum offset in the Y direction

        /// <summary>
        /// Ground marker at target that grows from zero to pickupRange while the arc runs.
        /// </summary>
        private GameObject areaIndicatorInstance;

        /// <summary>
        /// Clients disable the component, so FixedUpdate and every later step run only on the
        /// server. With the factor 1+(attackSpeed-1)*0.625, attack speed 2 gives 1.625: speed
        /// ×1.625 and timeToImpact 1.25/1.625 ≈ 0.77 s.
        /// </summary>
        private void Start()
        {
            if (!NetworkServer.active)
            {
                enabled = false;
                return;
            }
            else
            {
                transform = base.transform;
                controller = GetComponent<ProjectileController>();
                simple = GetComponent<ProjectileSimple>();
                damage = GetComponent<ProjectileDamage>();
                angleCurve = new AnimationCurve(new Keyframe(0, closeAngle), new Keyframe(0.2f, midAngle), new Keyframe(1, farAngle));

                // Recorded here so SearchForTarget can compute how far the owner moved before the
                // first hit.
                initialOwnerPosition = controller.owner.transform.position;
                var attackSpeed = controller.owner.GetComponent<CharacterBody>().attackSpeed;
                simple.desiredForwardSpeed *= 1 + (attackSpeed - 1) * 0.625f;
                timeToImpact /= 1 + (attackSpeed - 1) * 0.625f;

                sphereSearch = new SphereSearch();
            }
        }

        private void FixedUpdate()
        {
            // Once the owner is gone, the projectile and its marker are removed.
            if (!controller.owner)
            {
                Destroy(gameObject);
                if (areaIndicatorInstance) Destroy(areaIndicatorInstance);
                return;
            }

            SearchForTarget();
            // Nothing in this class sets grab to true, so the collider is switched off on every
            // homing tick.
            grab = false;
            CharacterBody body = controller.owner.GetComponent<CharacterBody>();
            if (body)
            {
                // Reads the third state machine on the owner's body by index and matches its state
                // by type name; magnet is never cleared, so homing lasts until the glaive is
                // caught.
                var stateMachine = body.GetComponents<EntityStateMachine>()[2];

                if (stateMachine)
                {
                    if(stateMachine.state.ToString() == "RelicMod.SkillStates.MagnetDash")
                    {
                        magnet = true;
                    }
                }
            }

            if (magnet)
            {
                // Clearing these makes a glaive that already landed catchable again and stops the
                // arc logic.
                dead = false;
                forgiveTimeOver = false;
                bounce = false;
                if (!grab) GetComponent<SphereCollider>().enabled = false;
                target = controller.owner.transform.position;

                var rot = target - transform.position;
                // Forward is snapped straight at the owner, so the RotateTowards that follows has
                // no angle left to turn.
                transform.forward = rot;
                transform.forward = Vector3.RotateTowards(transform.forward, rot, magnetRotSpeed * (Mathf.PI / 180) * Time.fixedDeltaTime, 0.0f);
                simple.desiredForwardSpeed = magnetSpeed;
            }

            //Bounce mechanic
            if (bounce && !magnet)
            {
                // Turns around axis by curveSpeed each tick while the marker grows linearly, e.g.
                // halfway through timeToImpact its radius is 2.5.
                stopwatch += Time.fixedDeltaTime;
                transform.RotateAround(axis, curveSpeed * (Mathf.PI / 180) * Time.fixedDeltaTime);
                var radius = Mathf.Lerp(0, pickupRange, stopwatch / timeToImpact);
                if (areaIndicatorInstance) areaIndicatorInstance.transform.localScale = new Vector3(radius, radius, radius);

                // After the arc time runs out, and until the catch window closes, the glaive noses
                // downward at half the turn rate, gains 75% speed per second compounding, and gets
                // its collider back so it can hit the ground.
                if (stopwatch >= timeToImpact && !forgiveTimeOver)
                {
                    transform.forward = Vector3.RotateTowards(transform.forward, Vector3.down, curveSpeed / 2 * (Mathf.PI / 180) * Time.fixedDeltaTime, 0.0f);
                    simple.desiredForwardSpeed *= 1 + 0.75f * Time.fixedDeltaTime;
                    GetComponent<SphereCollider>().enabled = true;
                    if (areaIndicatorInstance) Destroy(areaIndicatorInstance);
                }
            }

            if (dead)
            {
                deadStopwatch += Time.fixedDeltaTime;
                // Closes the catch window forgiveTimer seconds after impact.
                if (deadStopwatch >= forgiveTimer) forgiveTimeOver = true;
            }

            // Catch test: the glaive is within pickupRange of the owner, or both the glaive and
            // the owner are within pickupRange of target; the catch state goes to the owner's
            // first EntityStateMachine.
            if ((bounce || magnet) && !forgiveTimeOver)
            {
                Vector3 vectorProjectilePlayer = transform.position - controller.owner.transform.position;
                Vector3 vectorProjTarget = transform.position - target;
                Vector3 vectorPlayerTarget = controller.owner.transform.position - target;

                if (vectorProjectilePlayer.magnitude <= pickupRange || (vectorProjTarget.magnitude <= pickupRange && vectorPlayerTarget.magnitude <= pickupRange))
                {
                    controller.owner.GetComponent<EntityStateMachine>().SetNextState(new GlaiveCatchState());
                    Destroy(gameObject);
                    if (areaIndicatorInstance) Destroy(areaIndicatorInstance);
                }
            }
        }

        /// <summary>
        /// Stops all movement and turning, and starts the dead timer that FixedUpdate advances.
        /// </summary>
        public void OnProjectileImpact(ProjectileImpactInfo impactInfo)
        {
            dead = true;
            simple.desiredForwardSpeed = 0f;
            curveSpeed = 0;
        }

        /// <summary>
        /// Estimates the arc length by splitting half the chord into numRectangles slices, summing
        /// each slice's hypotenuse and doubling the total for the mirror half; it adds to
        /// distanceToTravel without resetting it.
        /// </summary>
        private void FindArcLength(int numRectangles, float distanceBetween)
        {
            //Keep angle in radians
            float angleInRadians = bounceAngle * (Mathf.PI / 180);
            SumTriangleHypotenuses(numRectangles, distanceBetween / 2, angleInRadians, numRectangles);
            distanceToTravel *= 2;
        }

        /// <summary>
        /// Each step adds adjacent/cos(angle) and then shrinks angle by the factor (1-1/n), e.g.
        /// 45° over a 20 m distance gives slices of 0.3125 and a first term of 0.442; after 32
        /// steps the angle is about 0.36 of its start.
        /// </summary>
        private void SumTriangleHypotenuses(int numRectangles, float distance, float angle, int i)
        {
            if (i > 0)
            {
                var adjacent = distance / numRectangles;
                distanceToTravel += adjacent / (float)Math.Cos(angle);
                angle -= angle / numRectangles;
                SumTriangleHypotenuses(numRectangles, distance, angle, i - 1);
            }
        }

        /// <summary>
        /// Averages two owner predictions over timeToImpact, one from the displacement and one from
        /// motor velocity with its vertical part halved. Caps the height at 3 above the owner, adds
        /// XZ jitter, then snaps the point to a world surface.
        /// </summary>
        private void FindSecondTarget()
        {
            var owner = controller.owner;
            CharacterMotor motor = owner.GetComponent<CharacterMotor>();
            Vector3 position = motor.transform.position + vectorOwnerMoved * timeToImpact;
            Vector3 velocity = motor.velocity;
            velocity.y /= 2;
            Vector3 position2 = owner.transform.position + velocity * timeToImpact;
            Vector3 vectorPrediction = (position + position2) / 2;
            //Clamping because heavily higher ground prediction
            if ((vectorPrediction.y - owner.transform.position.y) > 3f) vectorPrediction.y = owner.transform.position.y + 3f;

            // Generate random offsets within the specified range
            float randomOffsetX = UnityEngine.Random.Range(-maxRandomOffsetXZ, maxRandomOffsetXZ);
            float randomOffsetZ = UnityEngine.Random.Range(-maxRandomOffsetXZ, maxRandomOffsetXZ);
            vectorPrediction += new Vector3(randomOffsetX, 0, randomOffsetZ);

            float randomOffsetY = UnityEngine.Random.Range(-maxRandomOffsetY, maxRandomOffsetY);

            Vector3 rayOrigin = new Vector3(vectorPrediction.x, vectorPrediction.y + 10f, vectorPrediction.z);
            // The 10 m ray runs from 10 above the point down to it, so only ground in that span
            // moves the target; otherwise the predicted point stays.
            if (Physics.Raycast(rayOrigin, vectorPrediction - rayOrigin, out RaycastHit info, 10f, LayerIndex.world.mask))
            {
                vectorPrediction = info.point;
            }
            target = vectorPrediction;
            var distance = (transform.position - target).magnitude;
            // Speed is arc length over time, so the glaive reaches target in timeToImpact, e.g. a
            // 20 m throw maps to fraction 0.2 and a 65° arc.
            bounceAngle = angleCurve.Evaluate(Mathf.Clamp01(distance / maxRange));
            curveSpeed = 2 * bounceAngle / timeToImpact;
            FindArcLength(32, distance);
            simple.desiredForwardSpeed = distanceToTravel / timeToImpact;

            //Keep angle in radians
            float angleInRadians = bounceAngle * (Mathf.PI / 180);

            //To get the front of the arrow to face downward
            transform.forward = (target - transform.position).normalized;
            // Aiming along the chord and then tilting by bounceAngle about axis lets the turn at
            // curveSpeed sweep 2×bounceAngle, from one side of the chord to the other.
            axis = transform.right;
            transform.RotateAround(axis, -angleInRadians);
        }

        /// <summary>
        /// Runs only before the first bounce; a hurtbox found within contactRadius sets bounce, so
        /// the search stops after that first hit.
        /// </summary>
        private void SearchForTarget()
        {
            if (!bounce)
            {
                sphereSearch.origin = transform.position;
                sphereSearch.radius = contactRadius;
                sphereSearch.mask = LayerIndex.entityPrecise.mask;
                sphereSearch.queryTriggerInteraction = QueryTriggerInteraction.UseGlobal;
                sphereSearch.RefreshCandidates();
                sphereSearch.FilterCandidatesByHurtBoxTeam(TeamMask.GetEnemyTeams(GetComponent<TeamFilter>().teamIndex));
                sphereSearch.OrderCandidatesByDistance();
                sphereSearch.FilterCandidatesByDistinctHurtBoxEntities();
                sphereSearch.GetHurtBoxes(ProjectileSphereTargetFinder.foundHurtBoxes);

                // foundHurtBoxes is a static list on ProjectileSphereTargetFinder shared by every
                // caller, so it is emptied here after a hit.
                if (ProjectileSphereTargetFinder.foundHurtBoxes.Count > 0)
                {
                    bounce = true;
                    ProjectileSphereTargetFinder.foundHurtBoxes.Clear();
                    //Back to finding 2nd target
                    if (target == Vector3.zero && !dead)
                    {
                        // Collider is turned off for the arc and turned back on only after
                        // timeToImpact in FixedUpdate.
                        GetComponent<SphereCollider>().enabled = false;
                        vectorOwnerMoved = controller.owner.transform.position - initialOwnerPosition;
                        if (explosionEffect)
                        {
                            EffectManager.SpawnEffect(explosionEffect, new EffectData
                            {
                                origin = transform.position,
                                scale = blastRadius
                            }, transmit: true);
                        }

                        // Blast centred on the glaive with the projectile's own damage, crit and
                        // proc values and no falloff.
                        new BlastAttack
                        {
                            position = transform.position,
                            baseDamage = damage.damage,
                            baseForce = damage.force,
                            radius = blastRadius,
                            attacker = controller.owner ? controller.owner.gameObject : null,
                            inflictor = gameObject,
                            teamIndex = controller.teamFilter.teamIndex,
                            crit = damage.crit,
                            procChainMask = controller.procChainMask,
                            procCoefficient = controller.procCoefficient,
                            bonusForce = Vector3.zero,
                            falloffModel = BlastAttack.FalloffModel.None,
                            damageColorIndex = damage.damageColorIndex,
                            damageType = damage.damageType,
                            attackerFiltering = AttackerFiltering.Default
                        }.Fire();

                        FindSecondTarget();

                        
                        if (EntityStates.Huntress.ArrowRain.areaIndicatorPrefab)
                        {
                            // Borrows the Huntress ArrowRain indicator, starting at zero scale on
                            // the target.
                            areaIndicatorInstance = GameObject.Instantiate(EntityStates.Huntress.ArrowRain.areaIndicatorPrefab);
                            areaIndicatorInstance.transform.localScale = new Vector3(0, 0, 0);
                            areaIndicatorInstance.transform.position = target;
                        }
                    }
                    
                }
            }
        }
    }
}
