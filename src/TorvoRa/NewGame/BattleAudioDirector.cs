/*
 * Every scanInterval seconds of unscaled time, it counts the UnitActor objects whose
 * IsActivelyFighting is true and averages their positions. It then hands GameAudioService the
 * library's looping melee clip, placed at that centre, with an intensity that grows with the
 * count. It asks the service to stop the ambience when there is no service, library, melee clip or
 * running match, and when too few units are fighting. The service fades the sound down rather than
 * cutting it, and disabling this component requests the same stop.
 */
using UnityEngine;

namespace TorvoRa.NewGame
{
    /// <summary>
    /// Ставит фоновый полифонический бой без события на каждый удар.
    /// Учитывает только юнитов, которые сейчас активно сражаются.
    /// </summary>
    public sealed class BattleAudioDirector : MonoBehaviour
    {
        [SerializeField, Min(0.05f)] private float scanInterval = 0.2f;
        /// <summary>
        /// Below this many active fighters, the ambience is stopped instead of being played
        /// quietly.
        /// </summary>
        [SerializeField, Min(1)] private int minimumActiveCombatants = 2;
        [SerializeField, Min(2)] private int combatantsForFullIntensity = 18;
        /// <summary>
        /// The intensity used at exactly minimumActiveCombatants fighters; it rises linearly to 1
        /// at combatantsForFullIntensity.
        /// </summary>
        [SerializeField, Range(0f, 1f)] private float minimumAudibleIntensity = 0.16f;

        private GameAudioService _audio;
        private float _nextScanTime;

        public void Initialize(GameAudioService audio)
        {
            _audio = audio;
        }

        private void Awake()
        {
            // Поиск нужен как fallback, если ссылка не передана через Initialize.
            if (_audio is null)
                _audio = GetComponentInParent<GameAudioService>();
            if (_audio is null)
                _audio = FindFirstObjectByType<GameAudioService>();
        }

        private void Update()
        {
            // Unscaled time keeps scanning on schedule even while the time scale is zero.
            if (Time.unscaledTime < _nextScanTime) return;
            _nextScanTime = Time.unscaledTime + scanInterval;
            RefreshBattleAmbience();
        }

        private void RefreshBattleAmbience()
        {
            // A missing or destroyed service is looked up again as the active one.
            if (_audio == null) _audio = GameAudioService.Active;
            var library = _audio != null ? _audio.Library : null;
            // Any missing link, or a match that is not running, ends in a stop request so an old
            // ambience does not keep sounding.
            if (_audio == null || library == null || library.MeleeCombat == null ||
                GameContext.Match == null || !GameContext.Match.IsRunning)
            {
                _audio?.StopBattleAmbience();
                return;
            }

            var actors = FindObjectsByType<UnitActor>(FindObjectsSortMode.None);
            int count = 0;
            Vector3 center = Vector3.zero;
            for (int i = 0; i < actors.Length; i++)
            {
                var actor = actors[i];
                // Units that exist but are not fighting neither count nor pull the centre.
                if (actor == null || !actor.IsActivelyFighting) continue;
                count++;
                center += actor.transform.position;
            }

            if (count < minimumActiveCombatants)
            {
                _audio.StopBattleAmbience();
                return;
            }

            center /= count;
            // With the defaults (2 and 18), a count of 10 gives t = (10 - 2) / (18 - 2) = 0.5, and
            // Lerp(0.16, 1, 0.5) = 0.58. Counts at or above 18 give t = 1. The Max keeps the range
            // non-empty if full intensity is set at or below the minimum.
            float t = Mathf.InverseLerp(minimumActiveCombatants, Mathf.Max(minimumActiveCombatants + 1, combatantsForFullIntensity), count);
            float intensity = Mathf.Lerp(minimumAudibleIntensity, 1f, t);
            _audio.SetBattleAmbience(library.MeleeCombat, center, intensity);
        }

        private void OnDisable()
        {
            _audio?.StopBattleAmbience();
        }
    }
}
