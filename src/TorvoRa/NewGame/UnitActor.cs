/*
 * Runs one lane unit from spawn to death. Initialize scales its definition stats by the spawn
 * modifiers, sets up the CombatEntity, NavMeshAgent and animation driver, and starts the walk to
 * the first waypoint. Each frame, Update does the first of these that applies: keep an attack or
 * heal going, heal a wounded ally, attack a target in range, chase a target, or walk the lane.
 * Attacks and heals share one cycle state (_attacking, _pendingTarget, _pendingHitResolved,
 * _attackFxPlayed): BeginAttack or BeginHeal sets it, and the hit resolves once, either from an
 * animation event or from the windup timer in AttackRoutine. Melee units reserve attack points on
 * cores and release them when the target changes, on death and on destroy.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

namespace TorvoRa.NewGame
{
    [RequireComponent(typeof(NavMeshAgent))]
    [RequireComponent(typeof(CombatEntity))]
    [RequireComponent(typeof(UnitStatusController))]
    [RequireComponent(typeof(UnitAnimatorDriver))]
    public sealed class UnitActor : MonoBehaviour
    {
        /// <summary>
        /// Scratch buffer shared by every UnitActor for splash queries. OverlapSphereNonAlloc fills
        /// at most 256 colliders, so colliders past that count in one sphere are not seen.
        /// </summary>
        private static readonly Collider[] SplashBuffer = new Collider[256];
        /// <summary>
        /// Cleared at the start of each splash. An entity with several colliders is added once, so
        /// it takes splash damage at most once per hit.
        /// </summary>
        private static readonly HashSet<CombatEntity> SplashTargets = new HashSet<CombatEntity>();

        public UnitDefinition Definition { get; private set; }
        public Team Team { get; private set; }
        public LanePath Lane { get; private set; }
        /// <summary>
        /// Without a lane, the unit reports Mid.
        /// </summary>
        public LaneId LaneId => Lane != null ? Lane.LaneId : LaneId.Mid;
        public CombatEntity Entity { get; private set; }
        public UnitRole Role => Definition != null ? Definition.Role : UnitRole.Front;

        /// <summary>
        /// True while an attack or heal cycle runs. Otherwise it is true when the target's closest
        /// point lies within a band looser than attack range: range + 1.25, but at least 2.5. For
        /// example, range 0.8 gives 2.05, raised to 2.5, and range 6 gives 7.25.
        /// </summary>
        public bool IsActivelyFighting
        {
            get
            {
                if (Definition == null || Entity == null || !Entity.IsAlive) return false;
                if (_attacking) return true;
                if (!IsValidTarget(_target)) return false;
                var targetPoint = _target.GetClosestPoint(transform.position);
                var nearRange = Mathf.Max(_runtimeAttackRange + 1.25f, 2.5f);
                return HorizontalDistance(transform.position, targetPoint) <= nearRange;
            }
        }

        private GameContentCatalog.UnitContentEntry _content;
        private UnitPresentationSet _presentation;
        private NavMeshAgent _agent;
        private UnitStatusController _status;
        private UnitAnimatorDriver _animation;
        private Transform _projectileAnchor;
        private Transform _vfxAnchor;
        private CombatEntity _target;
        private CombatEntity _pendingTarget;
        /// <summary>
        /// Index passed with Team to Lane.GetPoint. It only grows, through FollowLane and stuck
        /// recovery, and it never goes past the last logical index.
        /// </summary>
        private int _logicalWaypoint;
        /// <summary>
        /// Absolute Time.time stamps: each action is allowed again once Time.time reaches its
        /// stamp.
        /// </summary>
        private float _nextScanTime;
        private float _nextImmediateScanTime;
        private float _nextAttackTime;
        private float _nextHealTime;
        private float _nextHurtFxTime;
        /// <summary>
        /// Definition values scaled by the spawn modifiers. OnUpgradePurchased recomputes damage,
        /// ranges and heal amount.
        /// </summary>
        private float _runtimeDamage;
        private float _runtimeAttackRange;
        private float _runtimeHealRange;
        private float _runtimeHealAmount;
        private float _baseMoveSpeed;

        /// <summary>
        /// Set during a whole attack or heal cycle. While it is set, Update only holds the unit
        /// still and turns it toward _pendingTarget.
        /// </summary>
        private bool _attacking;
        /// <summary>
        /// Guards ResolvePendingHit, so the animation event and the windup fallback together deal
        /// one hit per cycle.
        /// </summary>
        private bool _pendingHitResolved;
        private bool _attackFxPlayed;
        private bool _deathFinished;
        /// <summary>
        /// The running AttackRoutine. It is stopped before a new one starts and on death, so only
        /// one cycle runs at a time.
        /// </summary>
        private Coroutine _attackRoutine;

        /// <summary>
        /// The core on which this unit holds a melee attack point. While it is non-null,
        /// ReleaseCoreAttackPoint must run before the unit switches target or goes away.
        /// </summary>
        private CoreStructure _reservedCore;

        /// <summary>
        /// The last destination sent to the agent, so that MoveTo re-paths only on a real change.
        /// Hard stops and stuck recovery clear _hasDestination to force a fresh SetDestination.
        /// </summary>
        private Vector3 _lastDestination;
        private float _lastStoppingDistance;
        private bool _hasDestination;
        /// <summary>
        /// Seconds without horizontal progress, measured from _lastProgressPosition. Only
        /// FollowLane feeds these fields.
        /// </summary>
        private float _stuckTimer;
        private Vector3 _lastProgressPosition;

        private const float ImmediateEnemyAwarenessRadius = 5.5f;
        /// <summary>
        /// With these values, the fast scan runs about 12.5 times a second and looks 5.5 units
        /// around the unit.
        /// </summary>
        private const float ImmediateEnemyScanInterval = 0.08f;

        /// <summary>
        /// Must run once after spawn, because Update does nothing while Definition is null. Every
        /// multiplier is clamped to at least 0.01, so damage 20 with a DamageMultiplier of 0
        /// becomes 0.2, not 0.
        /// </summary>
        public void Initialize(UnitDefinition definition, GameContentCatalog.UnitContentEntry content, Team team, LanePath lane, UnitStatModifiers modifiers, Animator visualAnimator, UnitAnimationEvents animationEvents, Transform projectileAnchor, Transform vfxAnchor)
        {
            Definition = definition;
            _content = content;
            _presentation = content != null ? content.Presentation : null;
            Team = team;
            Lane = lane;
            _projectileAnchor = projectileAnchor;
            // The VFX anchor falls back to the unit's own transform.
            _vfxAnchor = vfxAnchor != null ? vfxAnchor : transform;

            _agent = GetComponent<NavMeshAgent>();
            Entity = GetComponent<CombatEntity>();
            _status = GetComponent<UnitStatusController>();
            _animation = GetComponent<UnitAnimatorDriver>();

            var animatorProfile = _presentation != null ? _presentation.AnimatorProfile : null;
            _animation.Bind(visualAnimator, animatorProfile);
            animationEvents?.Bind(this);

            _runtimeDamage = definition.Damage * Mathf.Max(0.01f, modifiers.DamageMultiplier);
            _runtimeAttackRange = definition.AttackRange * Mathf.Max(0.01f, modifiers.RangeMultiplier);
            _runtimeHealRange = definition.HealRange * Mathf.Max(0.01f, modifiers.RangeMultiplier);
            _runtimeHealAmount = definition.HealAmount * Mathf.Max(0.01f, modifiers.HealMultiplier);
            _baseMoveSpeed = definition.MoveSpeed * Mathf.Max(0.01f, modifiers.MoveSpeedMultiplier);

            var health = definition.MaxHealth * Mathf.Max(0.01f, modifiers.HealthMultiplier);
            Entity.Initialize(team, TargetCategory.Unit, health, definition.Armor, definition.ArmorType, true, true);
            // These handlers are removed again in OnDestroy.
            Entity.Died += OnDied;
            Entity.Damaged += OnDamaged;
            // Only player units follow upgrades. Removing the handler before adding it keeps one
            // subscription if Initialize runs more than once.
            if (Team == Team.Player && GameContext.Upgrades != null)
            {
                GameContext.Upgrades.UpgradePurchased -= OnUpgradePurchased;
                GameContext.Upgrades.UpgradePurchased += OnUpgradePurchased;
            }
            _agent.speed = _baseMoveSpeed;
            _agent.angularSpeed = definition.AngularSpeed;
            _agent.acceleration = definition.Acceleration;
            // A starting value only; each MoveTo call sets its own stopping distance.
            _agent.stoppingDistance = 0.1f;
            _agent.autoBraking = true;
            _logicalWaypoint = 0;
            _nextScanTime = 0f;
            _nextImmediateScanTime = 0f;
            _nextAttackTime = 0f;
            _nextHealTime = 0f;
            _lastProgressPosition = transform.position;
            _stuckTimer = 0f;
            PlaySpawnPresentation();
            MoveToCurrentWaypoint();
        }

        /// <summary>
        /// The order of these steps sets the priority: an attack or heal already running comes
        /// first, then a ready heal, then the current target, and lane walking last. Each branch
        /// returns early.
        /// </summary>
        private void Update()
        {
            if (Definition == null || Entity == null || !Entity.IsAlive) return;
            // The status multiplier is applied every frame, so slows and speed-ups take effect at
            // once.
            _agent.speed = _baseMoveSpeed * _status.MoveSpeedMultiplier;
            float locomotionSpeed = 0f;
            if (_agent.isOnNavMesh && _agent.speed > 0.01f)
            {
                // The larger of the actual and desired velocity lets the walk animation start as
                // soon as a path exists. The value is normalised by agent speed: 1.5 at speed 3
                // gives 0.5.
                locomotionSpeed = Mathf.Max(_agent.velocity.magnitude, _agent.desiredVelocity.magnitude);
            }
            _animation.SetMoveSpeed(locomotionSpeed / Mathf.Max(0.01f, _agent.speed));
            // This runs before the _attacking check, so a unit winding up on a structure can still
            // switch to a nearby enemy unit.
            if (Time.time >= _nextImmediateScanTime)
            {
                _nextImmediateScanTime = Time.time + ImmediateEnemyScanInterval;
                TryPreferNearbyEnemyUnit();
            }
            // While a cycle runs, the unit is stopped every frame and keeps turning toward the
            // pending target until AttackRoutine clears _attacking.
            if (_attacking)
            {
                HardStopForAction();
                _animation.SetMoveSpeed(0f);
                FacePendingTarget();
                return;
            }

            // Checked before targeting, so a healer off cooldown drops its chase whenever a
            // wounded ally is within heal range.
            if (_runtimeHealAmount > 0f && Time.time >= _nextHealTime)
            {
                var wounded = TargetScanner.FindMostWoundedAlly(transform.position, _runtimeHealRange, Team);
                if (wounded != null)
                {
                    BeginHeal(wounded);
                    return;
                }
            }

            // Rescans when the target is no longer valid, or when the scan timer has elapsed and
            // the target is beyond keep range. The interval comes from balance settings (0.35
            // without them) and is never below 0.25.
            if (!IsValidTarget(_target) || (Time.time >= _nextScanTime && !ShouldKeepCurrentTarget()))
            {
                _nextScanTime = Time.time + Mathf.Max(0.25f, GameContext.Balance != null ? GameContext.Balance.TargetScanInterval : 0.35f);
                var scanned = TargetScanner.FindBestEnemy(transform.position, Definition.TargetSearchRadius, Team, Definition.Role, Lane, 14f);
                // If no enemy is found and the unit is at the lane's end, or within 5 of its final
                // point, it heads for the enemy core.
                if (!IsValidTarget(scanned) && ShouldAdvanceToPrimaryObjective())
                {
                    scanned = GetPrimaryObjective();
                }
                SetTarget(scanned);
            }

            if (IsValidTarget(_target))
            {
                var targetPoint = _target.GetClosestPoint(transform.position);
                // In range, the unit stops and faces the target, and the method returns even while
                // on cooldown, so the unit waits in place instead of walking on.
                if (HorizontalDistance(transform.position, targetPoint) <= _runtimeAttackRange)
                {
                    StopMoving();
                    _animation.SetMoveSpeed(0f);
                    Face(targetPoint);
                    if (Time.time >= _nextAttackTime)
                    {
                        BeginAttack(_target);
                    }
                    return;
                }

                // For a melee unit against a core, this may reserve a slot on the core.
                var destination = GetMovementPointForTarget(_target);
                // Melee units on a core stop within 0.08 of their reserved attack point. Other
                // units stop at attack range minus padding, at least 0.05.
                var stopAtRange = IsMeleeCoreTarget(_target)
                    ? 0.08f
                    : Mathf.Max(0.05f, _runtimeAttackRange - Definition.StoppingDistancePadding);
                // For example, range 3 with padding 0.5 stops the unit 2.5 from the target point.
                MoveTo(destination, stopAtRange);
                return;
            }

            FollowLane();
        }

        /// <summary>
        /// Moves on to the next waypoint once the agent is within max(0.4, stoppingDistance + 0.15)
        /// of the current one, never past the last logical index. The pathPending check keeps a
        /// stale remainingDistance from counting while a path is still computing.
        /// </summary>
        private void FollowLane()
        {
            if (Lane == null || Lane.Count == 0 || !_agent.isOnNavMesh) return;
            var point = Lane.GetPoint(_logicalWaypoint, Team);
            if (!_agent.pathPending && _agent.remainingDistance <= Mathf.Max(0.4f, _agent.stoppingDistance + 0.15f) && !Lane.IsLastLogicalIndex(_logicalWaypoint))
            {
                _logicalWaypoint++;
                point = Lane.GetPoint(_logicalWaypoint, Team);
            }

            MoveTo(point, 0.1f);
            // Stuck recovery runs only while the unit walks the lane.
            UpdateStuckRecovery(point);
        }

        private void MoveToCurrentWaypoint()
        {
            if (Lane != null && Lane.Count > 0)
            {
                MoveTo(Lane.GetPoint(_logicalWaypoint, Team), 0.1f);
            }
        }

        /// <summary>
        /// The target point is first snapped to this agent's NavMesh. SetDestination is called only
        /// after a hard stop, or when the point moves more than 0.25 horizontally or the stopping
        /// distance changes by more than 0.05, so chasing does not re-path every frame. isStopped
        /// is cleared on every call so movement resumes after a hard stop.
        /// </summary>
        private void MoveTo(Vector3 destination, float stoppingDistance)
        {
            if (_agent == null || !_agent.enabled || !_agent.isOnNavMesh) return;
            destination = SampleDestinationOnAgentNavMesh(destination);
            var effectiveStop = Mathf.Max(0.05f, stoppingDistance);
            var destinationChanged = !_hasDestination || HorizontalDistance(_lastDestination, destination) > 0.25f || Mathf.Abs(_lastStoppingDistance - effectiveStop) > 0.05f;
            _agent.stoppingDistance = effectiveStop;
            _agent.isStopped = false;
            _animation.SetMoveIntent(true);
            if (destinationChanged)
            {
                _agent.SetDestination(destination);
                _lastDestination = destination;
                _lastStoppingDistance = effectiveStop;
                _hasDestination = true;
            }
        }

        private void StopMoving()
        {
            HardStopForAction();
        }

        /// <summary>
        /// Clears the path, zeroes velocity and syncs nextPosition to the transform, so the agent
        /// neither slides nor snaps back afterward. Clearing _hasDestination makes the next MoveTo
        /// issue a fresh destination.
        /// </summary>
        private void HardStopForAction()
        {
            if (_agent == null || !_agent.enabled || !_agent.isOnNavMesh) return;
            _agent.isStopped = true;
            _agent.ResetPath();
            _agent.velocity = Vector3.zero;
            _agent.nextPosition = transform.position;
            _hasDestination = false;
            _animation?.SetMoveIntent(false);
        }

        /// <summary>
        /// Does nothing while a cycle runs. The cooldown is stamped when the attack begins, so it
        /// counts from the start of the swing.
        /// </summary>
        private void BeginAttack(CombatEntity target)
        {
            if (_attacking || !IsValidTarget(target)) return;
            HardStopForAction();
            _animation.SetMoveSpeed(0f);
            _attacking = true;
            _pendingTarget = target;
            _pendingHitResolved = false;
            _attackFxPlayed = false;
            _nextAttackTime = Time.time + Definition.AttackCooldown;
            _animation.PlayAttack();
            if (_attackRoutine != null) StopCoroutine(_attackRoutine);
            _attackRoutine = StartCoroutine(AttackRoutine(false));
        }

        /// <summary>
        /// Uses a plain alive check, because IsValidTarget rejects same-team entities and heal
        /// targets are allies.
        /// </summary>
        private void BeginHeal(CombatEntity target)
        {
            if (_attacking || target == null || !target.IsAlive) return;
            HardStopForAction();
            _animation.SetMoveSpeed(0f);
            _attacking = true;
            _pendingTarget = target;
            _pendingHitResolved = false;
            _attackFxPlayed = false;
            _nextHealTime = Time.time + Definition.HealCooldown;
            StopMoving();
            Face(target.transform.position);
            _animation.PlayAttack();
            if (_attackRoutine != null) StopCoroutine(_attackRoutine);
            _attackRoutine = StartCoroutine(AttackRoutine(true));
        }

        /// <summary>
        /// Waits the windup, then plays the attack effects. It then resolves the hit itself unless
        /// the animator profile turns off the windup fallback, in which case the animation hit
        /// event resolves it. After that it waits the rest of the cooldown, at least 0.05: cooldown
        /// 1.2 with windup 0.4 locks the unit for 0.4 + 0.8 = 1.2 seconds, and windup 1.5 with
        /// cooldown 1 locks it for 1.55.
        /// </summary>
        private IEnumerator AttackRoutine(bool healing)
        {
            var windup = Mathf.Max(0f, Definition.AttackWindup);
            if (windup > 0f) yield return new WaitForSeconds(windup);
            PlayAttackPresentation();
            if (_animation == null || _animation.Profile == null || _animation.Profile.AllowAttackWindupFallback)
            {
                ResolvePendingHit(healing);
            }
            var cooldown = Mathf.Max(0.05f, (healing ? Definition.HealCooldown : Definition.AttackCooldown) - windup);
            yield return new WaitForSeconds(cooldown);
            _attacking = false;
            _pendingTarget = null;
            _attackRoutine = null;
        }

        /// <summary>
        /// Infers heal or attack from the pending target's team. Thanks to _pendingHitResolved, a
        /// repeated call or the windup fallback does nothing more.
        /// </summary>
        public void OnAnimationAttackHit()
        {
            var healing = Definition != null && _runtimeHealAmount > 0f && _pendingTarget != null && _pendingTarget.Team == Team;
            ResolvePendingHit(healing);
        }

        public void OnAnimationAttackFx()
        {
            PlayAttackPresentation();
        }

        public void OnAnimationFootstep()
        {
            if (_presentation != null)
                GameContext.Audio?.Play(_presentation.FootstepAudio, transform.position);
        }

        /// <summary>
        /// Resolves at most once per cycle. The flag is set before the target check, so a dead
        /// target still uses up the hit.
        /// </summary>
        private void ResolvePendingHit(bool healing)
        {
            if (_pendingHitResolved) return;
            _pendingHitResolved = true;
            if (_pendingTarget == null || !_pendingTarget.IsAlive) return;

            if (healing)
            {
                _pendingTarget.Heal(_runtimeHealAmount);
                if (_presentation != null)
                {
                    GameContext.Audio?.Play(_presentation.HealAudio, _pendingTarget.transform.position);
                    GameContext.Vfx?.Spawn(_presentation.HealVfx, _pendingTarget.transform.position, Quaternion.identity, _pendingTarget.transform);
                }
                return;
            }

            var targetPoint = _pendingTarget.GetClosestPoint(transform.position);
            // A damage hit is dropped if the target has moved more than 1 unit beyond attack range
            // since the cycle began.
            if (HorizontalDistance(transform.position, targetPoint) > _runtimeAttackRange + 1f) return;
            var damage = _runtimeDamage * _status.OutgoingDamageMultiplier;
            var info = new DamageInfo(damage, Definition.DamageType, Team, this);

            // A projectile profile from the content settings overrides the definition's prefab,
            // origin offset, speed, rotation, scale, target height and arc.
            var projectileProfile = GameContext.Content != null && GameContext.Content.ProjectileSettings != null ? GameContext.Content.ProjectileSettings.Resolve(Definition) : null;
            var projectilePrefab = projectileProfile != null && projectileProfile.Prefab != null
                ? projectileProfile.Prefab
                : Definition.ProjectilePrefab;
            var projectileOffset = projectileProfile != null ? projectileProfile.UnitOriginOffset : Definition.ProjectileOriginOffset;
            // A projectile anchor, when present, takes precedence over the offset.
            var origin = _projectileAnchor != null ? _projectileAnchor.position : transform.TransformPoint(projectileOffset);
            if (projectilePrefab != null)
            {
                var projectileGo = GameContext.Pool != null
                    ? GameContext.Pool.Spawn(projectilePrefab, origin, transform.rotation, null)
                    : Object.Instantiate(projectilePrefab, origin, transform.rotation);
                if (projectileGo != null)
                {
                    VisualPrefabUtility.DisableLegacyMonoBehaviours(projectileGo, true);
                    VisualPrefabUtility.DisableVisualPhysics(projectileGo);
                }
                var projectile = projectileGo != null ? projectileGo.GetComponent<Projectile>() : null;
                // Prefabs without a Projectile component get one added, so every spawned
                // projectile can carry the hit.
                if (projectileGo != null && projectile == null) projectile = projectileGo.AddComponent<Projectile>();
                if (projectile != null)
                {
                    projectile.Initialize(
                        _pendingTarget,
                        info,
                        projectileProfile != null ? projectileProfile.Speed : Definition.ProjectileSpeed,
                        Definition.SplashRadius,
                        _presentation != null ? _presentation.ImpactAudio : default,
                        _presentation != null ? _presentation.ImpactVfx : default,
                        projectileProfile != null ? projectileProfile.AxisCorrection : Quaternion.Euler(Definition.ProjectileEulerOffset),
                        projectileProfile != null ? projectileProfile.ScaleMultiplier : Definition.ProjectileScaleMultiplier,
                        projectileProfile != null ? projectileProfile.TargetHeight : Definition.ProjectileTargetHeight,
                        projectileProfile != null ? projectileProfile.ArcHeight : 0f);
                    // From here the projectile deals the damage and its impact effects, so no
                    // impact presentation plays here.
                    return;
                }
            }
            else if (Definition.SplashRadius > 0f)
            {
                // Without a projectile prefab, a splash radius applies area damage at once around
                // the target point.
                ApplySplashDamage(targetPoint, info, Definition.SplashRadius);
                PlayImpactPresentation(targetPoint, _pendingTarget.transform);
            }
            else
            {
                // No projectile and no splash: direct single-target damage.
                _pendingTarget.TakeDamage(info);
                PlayImpactPresentation(targetPoint, _pendingTarget.transform);
            }
        }

        /// <summary>
        /// Damages each live, targetable, non-neutral enemy whose collider touches the sphere;
        /// triggers are ignored. The primary target is hit only if one of its colliders lies inside
        /// the radius.
        /// </summary>
        private void ApplySplashDamage(Vector3 center, DamageInfo info, float radius)
        {
            SplashTargets.Clear();
            var count = Physics.OverlapSphereNonAlloc(center, radius, SplashBuffer, Physics.AllLayers, QueryTriggerInteraction.Ignore);
            for (var i = 0; i < count; i++)
            {
                var entity = SplashBuffer[i] != null ? SplashBuffer[i].GetComponentInParent<CombatEntity>() : null;
                if (entity == null || !SplashTargets.Add(entity)) continue;
                if (!entity.IsAlive || !entity.IsTargetable || !TargetScanner.IsCombatTargetCategory(entity.Category)) continue;
                if (entity.Team == Team || entity.Team == Team.Neutral) continue;
                entity.TakeDamage(info);
            }
        }

        /// <summary>
        /// The hit animation plays only outside a cycle, so it does not cut into a swing. Hurt
        /// sound and VFX play at most once every 0.15 seconds.
        /// </summary>
        private void OnDamaged(CombatEntity entity, DamageInfo info, float amount)
        {
            if (!_attacking)
            {
                _animation.PlayHit();
            }
            if (_presentation != null && Time.time >= _nextHurtFxTime)
            {
                _nextHurtFxTime = Time.time + 0.15f;
                GameContext.Audio?.Play(_presentation.HurtAudio, transform.position);
                GameContext.Vfx?.Spawn(_presentation.HurtVfx, transform.position, transform.rotation, _vfxAnchor);
            }
        }

        /// <summary>
        /// Cancels any cycle, releases the core slot and disables the agent; ResetPath runs only
        /// while the agent is on the NavMesh. Disabling the colliders keeps physics queries, such
        /// as ApplySplashDamage, from finding the corpse.
        /// </summary>
        private void OnDied(CombatEntity entity)
        {
            ReleaseCoreAttackPoint();
            _target = null;
            _pendingTarget = null;
            _attacking = false;
            if (_attackRoutine != null) { StopCoroutine(_attackRoutine); _attackRoutine = null; }
            if (_agent != null && _agent.enabled)
            {
                if (_agent.isOnNavMesh)
                {
                    _agent.isStopped = true;
                    _agent.ResetPath();
                }
                _agent.enabled = false;
            }
            var colliders = GetComponentsInChildren<Collider>();
            for (var i = 0; i < colliders.Length; i++) colliders[i].enabled = false;
            _animation.PlayDeath();
            if (_presentation != null)
            {
                GameContext.Audio?.Play(_presentation.DeathAudio, transform.position);
                GameContext.Vfx?.Spawn(_presentation.DeathVfx, transform.position, transform.rotation, _vfxAnchor);
            }
            StartCoroutine(CleanupAfterDeath());
        }

        /// <summary>
        /// The fallback delay is at least 0.1 seconds, or 3 seconds when there is no definition.
        /// </summary>
        private IEnumerator CleanupAfterDeath()
        {
            var delay = Mathf.Max(0.1f, Definition != null ? Definition.DeathCleanupDelay : 3f);
            if (_animation != null && _animation.Profile != null && !_animation.Profile.AllowDeathTimerFallback)
            {
                // Если профиль ждёт animation event, таймер только страхует от потерянного события.
                delay = Mathf.Max(delay, 30f);
            }
            yield return new WaitForSeconds(delay);
            // Skipped if OnAnimationDeathFinished has already destroyed the unit.
            if (!_deathFinished) Destroy(gameObject);
        }

        /// <summary>
        /// The flag keeps repeated death events from calling Destroy twice.
        /// </summary>
        public void OnAnimationDeathFinished()
        {
            if (_deathFinished) return;
            _deathFinished = true;
            Destroy(gameObject);
        }

        private void PlaySpawnPresentation()
        {
            if (_presentation == null) return;
            GameContext.Audio?.Play(_presentation.SpawnAudio, transform.position);
            GameContext.Vfx?.Spawn(_presentation.SpawnVfx, transform.position, transform.rotation, _vfxAnchor);
        }

        /// <summary>
        /// Plays once per cycle: the flag is reset in BeginAttack and BeginHeal, and whichever
        /// caller comes first, the animation event or AttackRoutine, plays the effects.
        /// </summary>
        private void PlayAttackPresentation()
        {
            if (_attackFxPlayed || _presentation == null) return;
            _attackFxPlayed = true;
            var origin = _projectileAnchor != null ? _projectileAnchor.position : transform.position;
            GameContext.Audio?.Play(_presentation.AttackAudio, origin);
            GameContext.Vfx?.Spawn(_presentation.AttackVfx, origin, transform.rotation, _projectileAnchor != null ? _projectileAnchor : _vfxAnchor);
        }

        private void PlayImpactPresentation(Vector3 position, Transform anchor)
        {
            if (_presentation == null) return;
            GameContext.Audio?.Play(_presentation.ImpactAudio, position);
            GameContext.Vfx?.Spawn(_presentation.ImpactVfx, position, Quaternion.identity, anchor);
        }

        /// <summary>
        /// A non-siege unit switches to an enemy unit within 5.5 when it has no valid target, is
        /// locked on a structure, or is swinging at one. In the last case the pending strike is
        /// redirected, so the hit lands on the unit.
        /// </summary>
        private void TryPreferNearbyEnemyUnit()
        {
            if (Definition == null || Definition.Role == UnitRole.Siege) return;
            var lockedOnStructure = IsStructureTarget(_target);
            var pendingStructure = _attacking && IsStructureTarget(_pendingTarget);
            if (!lockedOnStructure && !pendingStructure && IsValidTarget(_target)) return;

            var enemyUnit = TargetScanner.FindImmediateEnemyUnit(
                transform.position,
                ImmediateEnemyAwarenessRadius,
                Team,
                Lane);
            if (!IsValidTarget(enemyUnit)) return;

            SetTarget(enemyUnit);
            if (pendingStructure)
            {
                _pendingTarget = enemyUnit;
            }
        }

        private static bool IsStructureTarget(CombatEntity target)
        {
            if (target == null) return false;
            return target.Category == TargetCategory.Tower
                || target.Category == TargetCategory.Base
                || target.Category == TargetCategory.Altar;
        }

        /// <summary>
        /// A unit target is kept up to 1.35 × the search radius, but at least 5 (a search radius of
        /// 8 gives 10.8). Any other target is kept up to 17.
        /// </summary>
        private bool ShouldKeepCurrentTarget()
        {
            if (!IsValidTarget(_target)) return false;
            var point = _target.GetClosestPoint(transform.position);
            var distance = HorizontalDistance(transform.position, point);
            var keepRange = _target.Category == TargetCategory.Unit
                ? Mathf.Max(Definition.TargetSearchRadius * 1.35f, 5f)
                : 17f;
            return distance <= keepRange;
        }

        /// <summary>
        /// True at the last logical waypoint, or within 5 of this team's point at index Count - 1.
        /// </summary>
        private bool ShouldAdvanceToPrimaryObjective()
        {
            if (Lane == null || Lane.Count == 0) return false;
            if (Lane.IsLastLogicalIndex(_logicalWaypoint)) return true;

            var finalPoint = Lane.GetPoint(Lane.Count - 1, Team);
            return HorizontalDistance(transform.position, finalPoint) <= 5f;
        }

        /// <summary>
        /// Samples within 2.5 first, then within 7, filtered by the agent's type and area mask. If
        /// both fail, the raw point is returned unchanged.
        /// </summary>
        private Vector3 SampleDestinationOnAgentNavMesh(Vector3 destination)
        {
            var filter = new NavMeshQueryFilter
            {
                agentTypeID = _agent.agentTypeID,
                areaMask = _agent.areaMask
            };

            if (NavMesh.SamplePosition(destination, out var hit, 2.5f, filter) ||
                NavMesh.SamplePosition(destination, out hit, 7f, filter))
            {
                return hit.position;
            }

            return destination;
        }

        /// <summary>
        /// Progress of 0.18 resets the timer, and time near the destination is not counted. After
        /// 1.25 seconds stuck, the unit skips to the next waypoint, or at the last one takes a
        /// 1.5-unit horizontal step toward the goal.
        /// </summary>
        private void UpdateStuckRecovery(Vector3 desiredPoint)
        {
            if (_agent == null || !_agent.isOnNavMesh || _agent.isStopped || _attacking)
            {
                _stuckTimer = 0f;
                _lastProgressPosition = transform.position;
                return;
            }

            var moved = HorizontalDistance(transform.position, _lastProgressPosition);
            if (moved >= 0.18f)
            {
                _lastProgressPosition = transform.position;
                _stuckTimer = 0f;
                return;
            }

            if (_agent.pathPending || _agent.remainingDistance <= Mathf.Max(0.5f, _agent.stoppingDistance + 0.2f))
            {
                return;
            }

            _stuckTimer += Time.deltaTime;
            if (_stuckTimer < 1.25f) return;

            _stuckTimer = 0f;
            // Clearing this makes the next MoveTo call SetDestination even if the point has not
            // changed.
            _hasDestination = false;

            if (Lane != null && !Lane.IsLastLogicalIndex(_logicalWaypoint))
            {
                _logicalWaypoint++;
                var nextWaypoint = Lane.GetPoint(_logicalWaypoint, Team);
                MoveTo(nextWaypoint, 0.1f);
                _lastProgressPosition = transform.position;
                return;
            }

            var toGoal = desiredPoint - transform.position;
            toGoal.y = 0f;
            var fallback = toGoal.sqrMagnitude > 0.01f
                ? transform.position + toGoal.normalized * 1.5f
                : desiredPoint;
            MoveTo(fallback, 0.1f);
        }

        /// <summary>
        /// Player units go for the enemy altar, and every other team goes for the player base.
        /// </summary>
        private CombatEntity GetPrimaryObjective()
        {
            var match = GameContext.Match;
            if (match == null) return null;
            var enemyCore = Team == Team.Player ? match.EnemyAltar : match.PlayerBase;
            return enemyCore != null ? enemyCore.Entity : null;
        }

        /// <summary>
        /// Accepts only live, targetable combat categories on a team that is neither this unit's
        /// own nor neutral.
        /// </summary>
        private bool IsValidTarget(CombatEntity target)
        {
            return target != null
                && target.IsAlive
                && target.IsTargetable
                && TargetScanner.IsCombatTargetCategory(target.Category)
                && target.Team != Team
                && target.Team != Team.Neutral;
        }

        /// <summary>
        /// The core slot is released only when the target actually changes.
        /// </summary>
        private void SetTarget(CombatEntity target)
        {
            if (_target == target) return;
            ReleaseCoreAttackPoint();
            _target = target;
        }

        /// <summary>
        /// A melee unit against a core reserves and returns a slot from the core. Any other pairing
        /// releases a held slot and uses the target's closest point.
        /// </summary>
        private Vector3 GetMovementPointForTarget(CombatEntity target)
        {
            if (IsMeleeCoreTarget(target))
            {
                var core = target.GetComponent<CoreStructure>();
                if (core != null)
                {
                    _reservedCore = core;
                    return core.GetMeleeAttackPoint(this, _agent, _runtimeAttackRange);
                }
            }

            ReleaseCoreAttackPoint();
            return target.GetClosestPoint(transform.position);
        }

        /// <summary>
        /// Front and HeavyFront count as melee, and Base and Altar as cores; towers are not cores.
        /// </summary>
        private bool IsMeleeCoreTarget(CombatEntity target)
        {
            if (target == null || Definition == null) return false;
            var isMelee = Definition.Role == UnitRole.Front || Definition.Role == UnitRole.HeavyFront;
            var isCore = target.Category == TargetCategory.Base || target.Category == TargetCategory.Altar;
            return isMelee && isCore;
        }

        private void ReleaseCoreAttackPoint()
        {
            if (_reservedCore != null)
            {
                _reservedCore.ReleaseMeleeAttackPoint(this);
                _reservedCore = null;
            }
        }

        private void FacePendingTarget()
        {
            if (_pendingTarget == null) return;
            var point = _pendingTarget.GetClosestPoint(transform.position);
            Face(point);
        }

        /// <summary>
        /// Turns at most 720 degrees per second around the vertical axis. Offsets under about 0.03
        /// are ignored, so LookRotation never gets a zero vector.
        /// </summary>
        private void Face(Vector3 targetPosition)
        {
            var direction = targetPosition - transform.position;
            direction.y = 0f;
            if (direction.sqrMagnitude < 0.001f) return;
            var desired = Quaternion.LookRotation(direction.normalized, Vector3.up);
            transform.rotation = Quaternion.RotateTowards(transform.rotation, desired, 720f * Time.deltaTime);
        }

        /// <summary>
        /// Height is ignored, so units on uneven ground measure range in the plane.
        /// </summary>
        private static float HorizontalDistance(Vector3 a, Vector3 b)
        {
            a.y = 0f; b.y = 0f;
            return Vector3.Distance(a, b);
        }

        /// <summary>
        /// Upgrades for other roles leave this unit unchanged.
        /// </summary>
        private void OnUpgradePurchased(UpgradeDefinition upgrade, int level)
        {
            if (upgrade == null || Definition == null || Team != Team.Player || !upgrade.Affects(Definition.Role)) return;
            RefreshRuntimeUpgradeStats();
        }

        /// <summary>
        /// Multipliers come straight from the upgrade manager, not from the spawn modifiers.
        /// </summary>
        private void RefreshRuntimeUpgradeStats()
        {
            if (Definition == null || GameContext.Upgrades == null) return;
            _runtimeDamage = Definition.Damage * GameContext.Upgrades.GetUnitDamageMultiplier(Definition.Role);
            _runtimeAttackRange = Definition.AttackRange * GameContext.Upgrades.GetUnitRangeMultiplier(Definition.Role);
            _runtimeHealRange = Definition.HealRange * GameContext.Upgrades.GetUnitRangeMultiplier(Definition.Role);
            _runtimeHealAmount = Definition.HealAmount * GameContext.Upgrades.GetUnitHealMultiplier(Definition.Role);
            var maxHealth = Definition.MaxHealth * GameContext.Upgrades.GetUnitHealthMultiplier(Definition.Role);
            Entity?.SetMaxHealth(maxHealth, true);
        }

        /// <summary>
        /// Releases any core slot and removes every subscription made in Initialize.
        /// </summary>
        private void OnDestroy()
        {
            ReleaseCoreAttackPoint();
            if (GameContext.Upgrades != null) GameContext.Upgrades.UpgradePurchased -= OnUpgradePurchased;
            if (Entity != null)
            {
                Entity.Died -= OnDied;
                Entity.Damaged -= OnDamaged;
            }
        }
    }
}
