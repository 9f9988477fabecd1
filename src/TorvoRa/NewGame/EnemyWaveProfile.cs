using System.Collections.Generic;
using UnityEngine;

namespace TorvoRa.NewGame
{
    /// <summary>
    /// Which units the AI buys as the match goes on: phases by start time, weighted units.
    /// </summary>
    public sealed class EnemyWaveProfile : ScriptableObject
    {
        [SerializeField] private List<Phase> phases = new List<Phase>();

        /// <summary>
        /// The phase with the latest start time not after elapsedSeconds; null before the first.
        /// </summary>
        public Phase GetPhase(float elapsedSeconds)
        {
            Phase best = null;
            foreach (Phase phase in phases)
            {
                if (phase != null && phase.StartSeconds <= elapsedSeconds && (best == null || phase.StartSeconds >= best.StartSeconds))
                {
                    best = phase;
                }
            }
            return best;
        }

        [System.Serializable]
        public sealed class Phase
        {
            [SerializeField, Min(0f)] private float startSeconds;
            [SerializeField] private List<UnitWeight> units = new List<UnitWeight>();

            public float StartSeconds => startSeconds;
            public List<UnitWeight> Units => units;
        }

        [System.Serializable]
        public sealed class UnitWeight
        {
            [SerializeField] private UnitDefinition unit;
            [SerializeField, Min(0f)] private float weight = 1f;

            public UnitDefinition Unit => unit;
            public float Weight => weight;
        }
    }
}
