/*
 * An immutable value for one hit: amount, damage type, attacking team and source component. Only
 * the constructor sets the get-only properties, so a hit cannot change on its way to the target.
 */
using UnityEngine;

namespace TorvoRa.NewGame
{
    /// <summary>
    /// One hit: same-team sources deal no damage (CombatEntity.TakeDamage).
    /// </summary>
    public readonly struct DamageInfo
    {
        public DamageInfo(float amount, DamageType damageType, Team sourceTeam, Component source)
        {
            Amount = amount;
            DamageType = damageType;
            SourceTeam = sourceTeam;
            Source = source;
        }

        public float Amount { get; }
        public DamageType DamageType { get; }
        public Team SourceTeam { get; }
        public Component Source { get; }
    }
}
