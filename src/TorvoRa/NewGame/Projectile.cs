using System.Collections.Generic;
using UnityEngine;

namespace TorvoRa.NewGame
{
    /// <summary>
    /// A shot in flight. It homes on the target's aim point along an arc, and on arrival deals its
    /// damage (to the target, or as splash), plays the impact cues and goes back to the pool.
    /// </summary>
    public sealed class Projectile : MonoBehaviour
    {
        /// <summary>
        /// Shared like the actors' splash buffers: cleared before each use, main thread only, at
        /// most 256 colliders per query.
        /// </summary>
        private static readonly Collider[] SplashBuffer = new Collider[256];
        private static readonly HashSet<CombatEntity> SplashTargets = new HashSet<CombatEntity>();

        private CombatEntity _target;
        private DamageInfo _damage;
        private float _speed;
        private float _splashRadius;
        private AudioCue _impactAudio;
        private VfxCue _impactVfx;
        private Quaternion _axisCorrection;
        private float _targetHeight;
        private float _arcHeight;
        private Vector3 _linePosition;
        private Vector3 _aimPoint;
        private float _travelled;
        private bool _flying;
        private Vector3 _baseScale;
        private bool _hasBaseScale;

        public void Initialize(
            CombatEntity target,
            DamageInfo damage,
            float speed,
            float splashRadius,
            AudioCue impactAudio,
            VfxCue impactVfx,
            Quaternion axisCorrection,
            float scaleMultiplier,
            float targetHeight,
            float arcHeight)
        {
            _target = target;
            _damage = damage;
            // The same 0.1 floor as the definitions' projectile speed, so a shot always arrives.
            _speed = Mathf.Max(0.1f, speed);
            _splashRadius = splashRadius;
            _impactAudio = impactAudio;
            _impactVfx = impactVfx;
            _axisCorrection = axisCorrection;
            _targetHeight = targetHeight;
            _arcHeight = arcHeight;

            // The prefab's own scale is remembered once, so a reused instance is not scaled twice.
            if (!_hasBaseScale)
            {
                _baseScale = transform.localScale;
                _hasBaseScale = true;
            }

            transform.localScale = _baseScale * scaleMultiplier;
            _linePosition = transform.position;
            _aimPoint = target != null ? target.GetAimPoint(_linePosition, targetHeight) : _linePosition;
            _travelled = 0f;
            _flying = true;
            Face(_aimPoint - _linePosition);
        }

        private void Update()
        {
            if (!_flying) return;

            // A living target is followed; once it dies or is removed, its last aim point stays
            // the end of the flight.
            if (_target != null && _target.IsAlive)
            {
                _aimPoint = _target.GetAimPoint(_linePosition, _targetHeight);
            }

            Vector3 toAim = _aimPoint - _linePosition;
            float remaining = toAim.magnitude;
            float step = _speed * Time.deltaTime;
            if (step >= remaining)
            {
                transform.position = _aimPoint;
                Impact();
                return;
            }

            Vector3 previous = transform.position;
            _linePosition += toAim / remaining * step;
            _travelled += step;
            // The arc lifts the straight line by arcHeight at mid-flight: a parabola over the share
            // of the distance flown so far, which follows a moving target.
            float progress = _travelled / (_travelled + remaining - step);
            Vector3 position = _linePosition + Vector3.up * (_arcHeight * 4f * progress * (1f - progress));
            transform.position = position;
            Face(position - previous);
        }

        private void Face(Vector3 direction)
        {
            if (direction.sqrMagnitude < 0.000001f) return;
            // The axis correction turns the model's own forward axis onto the flight direction.
            transform.rotation = Quaternion.LookRotation(direction.normalized, Vector3.up) * _axisCorrection;
        }

        private void Impact()
        {
            _flying = false;
            bool targetAlive = _target != null && _target.IsAlive;
            if (_splashRadius > 0f)
            {
                ApplySplashDamage();
            }
            else if (targetAlive)
            {
                _target.TakeDamage(_damage);
            }

            GameContext.Audio?.Play(_impactAudio, _aimPoint);
            GameContext.Vfx?.Spawn(_impactVfx, _aimPoint, Quaternion.identity, targetAlive ? _target.transform : null);
            _target = null;
            if (GameContext.Pool != null)
            {
                GameContext.Pool.Release(gameObject);
            }
            else
            {
                Destroy(gameObject);
            }
        }

        private void ApplySplashDamage()
        {
            // Every live, targetable combat entity of another (non-neutral) team within the radius
            // is hit once, however many colliders it has.
            SplashTargets.Clear();
            int count = Physics.OverlapSphereNonAlloc(_aimPoint, _splashRadius, SplashBuffer, Physics.AllLayers, QueryTriggerInteraction.Ignore);
            for (int i = 0; i < count; i++)
            {
                CombatEntity candidate = SplashBuffer[i] != null ? SplashBuffer[i].GetComponentInParent<CombatEntity>() : null;
                if (candidate == null || !SplashTargets.Add(candidate)) continue;
                if (!candidate.IsAlive || !candidate.IsTargetable || !TargetScanner.IsCombatTargetCategory(candidate.Category)) continue;
                if (candidate.Team == _damage.SourceTeam || candidate.Team == Team.Neutral) continue;
                candidate.TakeDamage(_damage);
            }

            SplashTargets.Clear();
        }
    }
}
