/*
 * Holds fixed audio clips assigned in the inspector and exposes each through a read-only property,
 * so playback code reads them but cannot replace them at runtime. The clips are grouped under two
 * inspector headers, UI feedback and music with ambience. A clip left unassigned reads as null.
 */
using UnityEngine;

namespace TorvoRa.NewGame
{
    /// <summary>
    /// The game's fixed clips, loaded from Resources as "GameAudioLibrary".
    /// </summary>
    public sealed class GameAudioLibrary : ScriptableObject
    {
        [Header("UI")]
        [SerializeField] private AudioClip uiClick;
        [SerializeField] private AudioClip uiError;
        [SerializeField] private AudioClip unitPurchase;
        [SerializeField] private AudioClip waveStart;
        [SerializeField] private AudioClip laneSelect;
        /// <summary>
        /// A second lane-selection clip, kept apart from laneSelect.
        /// </summary>
        [SerializeField] private AudioClip laneSelectAlternate;

        [Header("Music and ambience")]
        [SerializeField] private AudioClip mainMenuMusic;
        [SerializeField] private AudioClip meleeCombat;
        [SerializeField] private AudioClip siegeImpact;

        public AudioClip UiClick => uiClick;
        public AudioClip UiError => uiError;
        public AudioClip UnitPurchase => unitPurchase;
        public AudioClip WaveStart => waveStart;
        public AudioClip LaneSelect => laneSelect;
        public AudioClip LaneSelectAlternate => laneSelectAlternate;
        public AudioClip MainMenuMusic => mainMenuMusic;
        public AudioClip MeleeCombat => meleeCombat;
        public AudioClip SiegeImpact => siegeImpact;
    }
}
