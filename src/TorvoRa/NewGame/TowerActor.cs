/*
 * Runs a placed tower's combat. Initialize must be called before anything happens; it sets the
 * stats, the attack trigger, the optional ballista aimer, the health entity and the health bar.
 * Each frame, Update either pulses a slowing aura or picks a nearby enemy unit, waits for aim and
 * cooldown, and then attacks. An attack fires a pooled or instantiated projectile when a prefab
 * resolves; otherwise it applies splash or direct damage at once. The static collider buffers and
 * hash sets are shared by all towers and cleared on each use. On death the tower plays its
 * effects, frees its construction slot and destroys itself.
 */
using UnityEngine;
using UnityEngine.Animations;
using System.Collections.Generic;

namespace TorvoRa.NewGame
{
    [RequireComponent(typeof(CombatEntity))]
    public sealed class TowerActor : MonoBehaviour
    {
        /// <summary>
        /// Each overlap query stores at most 256 colliders. Colliders beyond that count in range
        /// are not seen by that query.
        /// </summary>
        private static readonly Collider[] AuraBuffer = new Collider[256];
        private static readonly Collider[] SplashBuffer = new Collider[256];
        /// <summary>
        /// These sets remove duplicate units that own several colliders, so each unit is affected
        /// at most once per aura pulse or splash hit.
        /// </summary>
        private static readonly HashSet<UnitActor> AuraTargets = new HashSet<UnitActor>();
        private static readonly HashSet<CombatEntity> SplashTargets = new HashSet<CombatEntity>();
        private Team _team;
        private ConstructionSlot _slot;
        private GameContentCatalog.TowerContentEntry _content;
        private TowerPresentationSet _presentation;
        private Animator _animator;
        private Transform _projectileAnchor;
        private Transform _vfxAnchor;
        /// <summary>
        /// Time.time from which the next attack or aura pulse is allowed.
        /// </summary>
        private float _nextActionTime;
        private int _attackHash;
        private bool _hasAttackTrigger;
        /// <summary>
        /// Damage and range are assigned only in Initialize and keep those values for the tower's
        /// lifetime.
        /// </summary>
        private float _runtimeDamage;
        private float _runtimeRange;
        private TowerWorldHealthBar _healthBar;
        private BallistaTowerAimer _ballistaAimer;
        private CombatEntity _currentTarget;
        /// <summary>
        /// Time.time of the next forced rescan, which runs even while the current target is still
        /// valid.
        /// </summary>
        private float _nextScanTime;
        /// <summary>
        /// Together with _aimStartedAt, this tracks how long the aimer has been turning toward the
        /// current target.
        /// </summary>
        private CombatEntity _aimingTarget;
        private float _aimStartedAt;
        /// <summary>
        /// Once this many seconds have passed since aiming began, the tower fires even if the aimer
        /// is not yet on target.
        /// </summary>
        private const float MaximumAimDelay = 0.75f;

        public TowerDefinition Definition { get; private set; }
        public CombatEntity Entity { get; private set; }
        public Team Team => _team;

        public void Initialize(
            TowerDefinition definition,
            GameContentCatalog.TowerContentEntry content,
            Team team,
            ConstructionSlot slot,
            Animator animator,
            Transform projectileAnchor,
            Transform vfxAnchor)
        {
            Definition = definition;
            _content = content;
            _presentation = content != null ? content.Presentation : null;
            _team = team;
            _slot = slot;
            _animator = animator;
            _projectileAnchor = projectileAnchor;
            // Falls back to the tower's own transform when no VFX anchor is given.
            _vfxAnchor = vfxAnchor != null ? vfxAnchor : transform;
            _ballistaAimer = GetComponent<BallistaTowerAimer>();
            if (_ballistaAimer == null)
            {
                _ballistaAimer = gameObject.AddComponent<BallistaTowerAimer>();
            }

            // When the aimer initializes, projectiles launch from its point. Otherwise the aimer
            // is removed, including one that already existed on the object, and the tower fires
            // without aiming.
            if (_ballistaAimer.TryInitialize(transform, _projectileAnchor))
            {
                _projectileAnchor = _ballistaAimer.ProjectilePoint;
            }
            else
            {
                Destroy(_ballistaAimer);
                _ballistaAimer = null;
            }

            // The trigger name comes from the animator profile and defaults to "Attack". A null
            // name is hashed as an empty string.
            string attackTrigger = _presentation != null && _presentation.AnimatorProfile != null
                ? _presentation.AnimatorProfile.AttackTrigger
                : "Attack";
            _attackHash = Animator.StringToHash(attackTrigger ?? string.Empty);
            // The trigger is fired only if the animator has a trigger parameter with this hash.
            _hasAttackTrigger = AnimatorParameterUtility.HasParameter(_animator, _attackHash, AnimatorControllerParameterType.Trigger);
            if (_animator != null && _presentation != null && _presentation.AnimatorProfile != null)
            {
                _animator.applyRootMotion = _presentation.AnimatorProfile.ApplyRootMotion;
            }

            _runtimeDamage = definition.Damage;
            // The range is capped by mode, and a ballista raises it to at least 9.5. For example,
            // Range 6 in the default mode gives 6, or 9.5 with an aimer. Range 12 is capped to 7.5
            // and then raised to 9.5 with an aimer.
            _runtimeRange = ResolveRuntimeRange(definition);
            if (_ballistaAimer != null)
            {
                _runtimeRange = Mathf.Max(_runtimeRange, 9.5f);
            }

            // Only player towers receive the upgrade multiplier, applied once using its value at
            // this moment.
            if (team == Team.Player && GameContext.Upgrades != null)
            {
                _runtimeDamage *= GameContext.Upgrades.GetTowerDamageMultiplier();
            }

            Entity = GetComponent<CombatEntity>();
            Entity.Initialize(
                team,
                TargetCategory.Tower,
                definition.MaxHealth,
                definition.Armor,
                definition.ArmorType,
                true,
                true);
            // The subscription is removed in OnDestroy.
            Entity.Died += OnDied;

            _healthBar = GetComponent<TowerWorldHealthBar>();
            if (_healthBar == null)
            {
                _healthBar = gameObject.AddComponent<TowerWorldHealthBar>();
            }

            _healthBar.Initialize(Entity, team);
            // Setting _nextActionTime to now lets the first attack happen immediately. A scan time
            // of zero forces a scan on the first Update.
            _nextActionTime = Time.time;
            _nextScanTime = 0f;
            _currentTarget = null;
            _aimingTarget = null;
            _aimStartedAt = 0f;
        }

        private void Update()
        {
            // Does nothing before Initialize and after death.
            if (Definition == null || Entity == null || !Entity.IsAlive)
            {
                return;
            }

            // Aura towers without an aimer pulse every AuraRefreshInterval and never attack. An
            // aura tower that has an aimer falls through to the attack logic below.
            if (Definition.Mode == TowerMode.SlowAura && _ballistaAimer == null)
            {
                if (Time.time >= _nextActionTime)
                {
                    ApplyAura();
                    _nextActionTime = Time.time + Definition.AuraRefreshInterval;
                }

                return;
            }

            // Rescans every 0.12 s, so a better target can replace a valid one. If a scan finds
            // nothing valid, the current target is kept while it stays valid and cleared
            // otherwise.
            if (!IsValidTarget(_currentTarget) || Time.time >= _nextScanTime)
            {
                _nextScanTime = Time.time + 0.12f;
                CombatEntity found = TargetScanner.FindBestEnemyUnit(transform.position, _runtimeRange, _team);
                if (IsValidTarget(found))
                {
                    _currentTarget = found;
                }
                else if (!IsValidTarget(_currentTarget))
                {
                    _currentTarget = null;
                }
            }

            if (_ballistaAimer != null)
            {
                // Restarts the aim timer whenever the target changes, including a change to null.
                if (_currentTarget != _aimingTarget)
                {
                    _aimingTarget = _currentTarget;
                    _aimStartedAt = Time.time;
                }

                _ballistaAimer.SetTarget(_currentTarget);
            }

            if (_currentTarget == null || Time.time < _nextActionTime)
            {
                return;
            }

            // A ballista waits until IsAimedAt passes with tolerance 10, or until 0.75 s have
            // passed since aiming began. For example, a target picked at t=2.0 is fired on by
            // t=2.75 at the latest once the cooldown allows.
            if (_ballistaAimer != null
                && !_ballistaAimer.IsAimedAt(_currentTarget, 10f)
                && Time.time - _aimStartedAt < MaximumAimDelay)
            {
                return;
            }

            Attack(_currentTarget);
            // The cooldown has a floor of 0.15 s. The aim timer restarts after each shot, so the
            // next shot gets its own 0.75 s window.
            _nextActionTime = Time.time + Mathf.Max(0.15f, Definition.AttackCooldown);
            _aimStartedAt = Time.time;
        }

        /// <summary>
        /// Accepts only live, targetable, non-neutral enemy units. Distance is measured on the
        /// horizontal plane to the target's closest point, with 0.5 of slack beyond the range. For
        /// example, with range 7.5 a target at 7.9 is kept and one at 8.1 is dropped.
        /// </summary>
        private bool IsValidTarget(CombatEntity target)
        {
            if (target == null || !target.IsAlive || !target.IsTargetable || target.Team == _team)
            {
                return false;
            }

            if (target.Team == Team.Neutral || target.Category != TargetCategory.Unit)
            {
                return false;
            }

            Vector3 targetPoint = target.GetClosestPoint(transform.position);
            Vector3 origin = transform.position;
            origin.y = 0f;
            targetPoint.y = 0f;
            return Vector3.Distance(origin, targetPoint) <= _runtimeRange + 0.5f;
        }

        private void Attack(CombatEntity target)
        {
            // Snaps the aimer onto the target before launching.
            _ballistaAimer?.AimImmediately(target);

            if (_animator != null
                && _animator.runtimeAnimatorController != null
                && _animator.isActiveAndEnabled
                && _hasAttackTrigger)
            {
                _animator.ResetTrigger(_attackHash);
                _animator.SetTrigger(_attackHash);
            }

            // A resolved projectile profile overrides the definition for launch offset, prefab,
            // speed, rotation correction, scale and target height. Without a profile the arc
            // height is 0.
            ProjectileProfile profile = GameContext.Content != null
                && GameContext.Content.ProjectileSettings != null
                    ? GameContext.Content.ProjectileSettings.Resolve(Definition, GameContext.Content)
                    : null;

            Vector3 launchOffset = profile != null
                ? profile.TowerOriginOffset
                : Definition.ProjectileOriginOffset;
            // The anchor's position and rotation take priority; the launch offset is used only
            // when there is no anchor.
            Vector3 launchPoint = _projectileAnchor != null
                ? _projectileAnchor.position
                : transform.TransformPoint(launchOffset);
            Quaternion launchRotation = _projectileAnchor != null
                ? _projectileAnchor.rotation
                : transform.rotation;

            if (_presentation != null)
            {
                GameContext.Audio?.Play(_presentation.AttackAudio, launchPoint);
                GameContext.Vfx?.Spawn(
                    _presentation.AttackVfx,
                    launchPoint,
                    launchRotation,
                    _projectileAnchor != null ? _projectileAnchor : _vfxAnchor);
            }

            DamageInfo damage = new DamageInfo(_runtimeDamage, Definition.DamageType, _team, this);
            GameObject projectilePrefab = profile != null && profile.Prefab != null
                ? profile.Prefab
                : Definition.ProjectilePrefab;

            // With a prefab, damage is carried only by the projectile, and the splash and
            // direct-hit paths below are not reached.
            if (projectilePrefab != null)
            {
                GameObject projectileObject = GameContext.Pool != null
                    ? GameContext.Pool.Spawn(projectilePrefab, launchPoint, launchRotation)
                    : Instantiate(projectilePrefab, launchPoint, launchRotation);

                // Keep only the visuals of the projectile prefab before
                // attaching gameplay ownership to this projectile instance.
                if (projectileObject != null)
                {
                    VisualPrefabUtility.DisableLegacyMonoBehaviours(projectileObject, dedupeByType: true);
                    VisualPrefabUtility.DisableVisualPhysics(projectileObject);
                }

                // Adds a Projectile component when the spawned object lacks one.
                Projectile projectile = projectileObject != null ? projectileObject.GetComponent<Projectile>() : null;
                if (projectileObject != null && projectile == null)
                {
                    projectile = projectileObject.AddComponent<Projectile>();
                }

                if (projectile != null)
                {
                    projectile.Initialize(
                        target,
                        damage,
                        profile != null ? profile.Speed : Definition.ProjectileSpeed,
                        Definition.SplashRadius,
                        _presentation != null ? _presentation.ImpactAudio : default,
                        _presentation != null ? _presentation.ImpactVfx : default,
                        profile != null ? profile.AxisCorrection : Quaternion.Euler(Definition.ProjectileEulerOffset),
                        profile != null ? profile.ScaleMultiplier : Definition.ProjectileScaleMultiplier,
                        profile != null ? profile.TargetHeight : Definition.ProjectileTargetHeight,
                        profile != null ? profile.ArcHeight : 0f);
                    return;
                }

                return;
            }

            // Instant splash applies when the mode is Splash or the radius is positive. It is
            // centred on the target's transform, with a minimum radius of 0.1.
            if (Definition.Mode == TowerMode.Splash || Definition.SplashRadius > 0f)
            {
                int count = Physics.OverlapSphereNonAlloc(
                    target.transform.position,
                    Mathf.Max(0.1f, Definition.SplashRadius),
                    SplashBuffer,
                    Physics.AllLayers,
                    QueryTriggerInteraction.Ignore);
                SplashTargets.Clear();
                for (int i = 0; i < count; i++)
                {
                    // The unit is added to the set before the liveness checks, so a unit with
                    // several colliders is tested only once.
                    CombatEntity candidate = SplashBuffer[i] != null ? SplashBuffer[i].GetComponentInParent<CombatEntity>() : null;
                    if (candidate != null
                        && SplashTargets.Add(candidate)
                        && candidate.IsAlive
                        && candidate.IsTargetable
                        && candidate.Category == TargetCategory.Unit
                        && candidate.Team != _team
                        && candidate.Team != Team.Neutral)
                    {
                        candidate.TakeDamage(damage);
                    }
                }

                PlayImpact(target.transform.position, target.transform);
                return;
            }

            // Single-target hit for non-splash towers without a projectile.
            target.TakeDamage(damage);
            PlayImpact(target.transform.position, target.transform);
        }

        private void PlayImpact(Vector3 position, Transform anchor)
        {
            if (_presentation == null)
            {
                return;
            }

            GameContext.Audio?.Play(_presentation.ImpactAudio, position);
            GameContext.Vfx?.Spawn(_presentation.ImpactVfx, position, Quaternion.identity, anchor);
        }

        /// <summary>
        /// Finds units inside a 3D sphere of _runtimeRange. Each live enemy unit with a
        /// UnitStatusController gets a slow and an outgoing-damage multiplier lasting
        /// AuraEffectDuration.
        /// </summary>
        private void ApplyAura()
        {
            int count = Physics.OverlapSphereNonAlloc(
                transform.position,
                _runtimeRange,
                AuraBuffer,
                Physics.AllLayers,
                QueryTriggerInteraction.Ignore);
            AuraTargets.Clear();
            for (int i = 0; i < count; i++)
            {
                UnitActor unit = AuraBuffer[i] != null ? AuraBuffer[i].GetComponentInParent<UnitActor>() : null;
                if (unit == null || !AuraTargets.Add(unit) || unit.Entity == null || !unit.Entity.IsAlive || unit.Team == _team || unit.Team == Team.Neutral)
                {
                    continue;
                }

                UnitStatusController status = unit.GetComponent<UnitStatusController>();
                if (status == null)
                {
                    continue;
                }

                status.ApplySlow(Definition.SlowMultiplier, Definition.AuraEffectDuration);
                status.ApplyOutgoingDamageMultiplier(Definition.EnemyDamageMultiplier, Definition.AuraEffectDuration);
            }
        }

        private void OnMouseDown()
        {
            // Only a live player tower selects its health bar when clicked.
            if (_team == Team.Player && Entity != null && Entity.IsAlive)
            {
                _healthBar?.Select();
            }
        }

        private void OnDied(CombatEntity entity)
        {
            _ballistaAimer?.ClearTarget();
            _currentTarget = null;
            if (_presentation != null)
            {
                GameContext.Audio?.Play(_presentation.DestroyedAudio, transform.position);
                GameContext.Vfx?.Spawn(_presentation.DestroyedVfx, transform.position, transform.rotation, _vfxAnchor);
            }

            // Frees the slot before destruction, which is delayed by 0.1 s.
            _slot?.ClearOccupant(gameObject);
            Destroy(gameObject, 0.1f);
        }

        private void OnDestroy()
        {
            _ballistaAimer?.ClearTarget();
            if (Entity != null)
            {
                // Removes the subscription added in Initialize.
                Entity.Died -= OnDied;
            }
        }

        /// <summary>
        /// Applies a floor of 0.1 to Range, then caps it by mode: Splash 9.5, SlowAura 6.5, others
        /// 7.5. For example, Range 0 becomes 0.1.
        /// </summary>
        private static float ResolveRuntimeRange(TowerDefinition definition)
        {
            if (definition == null)
            {
                return 0f;
            }

            float configured = Mathf.Max(0.1f, definition.Range);
            return definition.Mode switch
            {
                TowerMode.Splash => Mathf.Min(configured, 9.5f),
                TowerMode.SlowAura => Mathf.Min(configured, 6.5f),
                _ => Mathf.Min(configured, 7.5f)
            };
        }

        private void OnDrawGizmosSelected()
        {
            if (Definition == null)
            {
                return;
            }

            Gizmos.color = Color.red;
            // Draws the mode-capped range without the ballista minimum, so for aimer towers the
            // sphere can be smaller than _runtimeRange.
            Gizmos.DrawWireSphere(transform.position, Definition != null ? ResolveRuntimeRange(Definition) : 0f);
        }
    }
}
