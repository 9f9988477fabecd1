/*
 * Groups in one asset what the match draws on: a list of unit entries, plus fixed slots for five
 * buildings, three towers, the capture flag and the projectile settings. Each entry pairs a
 * definition with its prefab, and unit and tower entries add a presentation set. The Buildings and
 * Towers sequences walk their slots in a fixed order and drop empty ones. The Find methods map a
 * definition back to its entry, scanning those sequences or the unit list.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TorvoRa.NewGame
{
    /// <summary>
    /// Everything the match can build or spawn, with the prefab and presentation of each.
    /// </summary>
    public sealed class GameContentCatalog : ScriptableObject
    {
        /// <summary>
        /// The list order decides which entry FindUnit returns when two entries share a definition:
        /// the first one wins.
        /// </summary>
        [SerializeField] private List<UnitContentEntry> units = new List<UnitContentEntry>();

        [Header("Buildings")]
        [SerializeField] private BuildingContentEntry mine;
        [SerializeField] private BuildingContentEntry barracks;
        [SerializeField] private BuildingContentEntry forge;
        [SerializeField] private BuildingContentEntry followersHouse;
        /// <summary>
        /// This slot has no public property of its own, so code outside the catalog reaches it only
        /// through Buildings and FindBuilding.
        /// </summary>
        [SerializeField] private BuildingContentEntry decorative;

        [Header("Towers")]
        [SerializeField] private TowerContentEntry watchTower;
        [SerializeField] private TowerContentEntry athenaObelisk;
        [SerializeField] private TowerContentEntry hephaestusBallista;

        [Header("Other")]
        [SerializeField] private CaptureFlagContentEntry captureFlag;
        [SerializeField] private ProjectileSettings projectileSettings;

        public IReadOnlyList<UnitContentEntry> Units => units;
        public BuildingContentEntry Mine => mine;
        public BuildingContentEntry Barracks => barracks;
        public BuildingContentEntry Forge => forge;
        public BuildingContentEntry FollowersHouse => followersHouse;
        public TowerContentEntry WatchTower => watchTower;
        public TowerContentEntry AthenaObelisk => athenaObelisk;
        public TowerContentEntry HephaestusBallista => hephaestusBallista;
        public CaptureFlagContentEntry CaptureFlag => captureFlag;
        public ProjectileSettings ProjectileSettings => projectileSettings;

        /// <summary>
        /// The five building entries in menu order (unset ones skipped).
        /// </summary>
        public IEnumerable<BuildingContentEntry> Buildings
        {
            get
            {
                // A new array is built on each enumeration, so the sequence shows the fields as
                // they stand when it is walked. The order in this array is the order callers see.
                foreach (BuildingContentEntry entry in new[] { mine, barracks, forge, followersHouse, decorative })
                {
                    // An entry counts only when both the entry and its definition are set, so a
                    // slot with a prefab but no definition is skipped.
                    if (entry != null && entry.Definition != null) yield return entry;
                }
            }
        }

        /// <summary>
        /// The three tower entries in menu order (unset ones skipped).
        /// </summary>
        public IEnumerable<TowerContentEntry> Towers
        {
            get
            {
                foreach (TowerContentEntry entry in new[] { watchTower, athenaObelisk, hephaestusBallista })
                {
                    if (entry != null && entry.Definition != null) yield return entry;
                }
            }
        }

        public UnitContentEntry FindUnit(UnitDefinition definition)
        {
            foreach (UnitContentEntry entry in units)
            {
                // Unlike the building and tower lookups, this loop does not filter out entries
                // without a definition. Passing null therefore returns the first such entry, or
                // null if there is none.
                if (entry != null && entry.Definition == definition) return entry;
            }
            return null;
        }

        public BuildingContentEntry FindBuilding(BuildingDefinition definition)
        {
            // This scans the filtered Buildings sequence, so the entry is never null here, and a
            // null definition finds nothing.
            foreach (BuildingContentEntry entry in Buildings)
            {
                if (entry.Definition == definition) return entry;
            }
            return null;
        }

        public TowerContentEntry FindTower(TowerDefinition definition)
        {
            foreach (TowerContentEntry entry in Towers)
            {
                if (entry.Definition == definition) return entry;
            }
            return null;
        }

        /// <summary>
        /// Entries are plain serialized classes stored inside the catalog asset, and their getters
        /// hand out the asset's own references.
        /// </summary>
        [System.Serializable]
        public sealed class UnitContentEntry
        {
            [SerializeField] private UnitDefinition definition;
            [SerializeField] private UnitPresentationSet presentation;
            [SerializeField] private GameObject prefab;

            public UnitDefinition Definition => definition;
            public UnitPresentationSet Presentation => presentation;
            public GameObject Prefab => prefab;
        }

        [System.Serializable]
        public sealed class BuildingContentEntry
        {
            [SerializeField] private BuildingDefinition definition;
            [SerializeField] private GameObject prefab;

            public BuildingDefinition Definition => definition;
            public GameObject Prefab => prefab;
        }

        [System.Serializable]
        public sealed class TowerContentEntry
        {
            [SerializeField] private TowerDefinition definition;
            [SerializeField] private TowerPresentationSet presentation;
            [SerializeField] private GameObject prefab;

            public TowerDefinition Definition => definition;
            public TowerPresentationSet Presentation => presentation;
            public GameObject Prefab => prefab;
        }

        /// <summary>
        /// The flag placed on outposts and the cues played when one changes hands.
        /// </summary>
        [System.Serializable]
        public sealed class CaptureFlagContentEntry
        {
            [SerializeField] private GameObject flagPrefab;
            [SerializeField] private Vector3 flagLocalPosition;
            [SerializeField] private Vector3 flagLocalEuler;
            // Zero means unset: the outpost uses unit scale.
            [SerializeField] private Vector3 flagLocalScale = Vector3.one;
            /// <summary>
            /// There are separate audio and VFX cues for each capturing side, so a capture by the
            /// player and a capture by the enemy can sound and look different.
            /// </summary>
            [SerializeField] private AudioCue capturedByPlayerAudio;
            [SerializeField] private AudioCue capturedByEnemyAudio;
            [SerializeField] private VfxCue capturedByPlayerVfx;
            [SerializeField] private VfxCue capturedByEnemyVfx;

            public GameObject FlagPrefab => flagPrefab;
            public Vector3 FlagLocalPosition => flagLocalPosition;
            public Vector3 FlagLocalEuler => flagLocalEuler;
            public Vector3 FlagLocalScale => flagLocalScale;
            public AudioCue CapturedByPlayerAudio => capturedByPlayerAudio;
            public AudioCue CapturedByEnemyAudio => capturedByEnemyAudio;
            public VfxCue CapturedByPlayerVfx => capturedByPlayerVfx;
            public VfxCue CapturedByEnemyVfx => capturedByEnemyVfx;
        }
    }
}
