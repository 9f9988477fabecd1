using UnityEngine;

namespace TorvoRa.NewGame
{
    /// <summary>
    /// The enemy difficulty chosen in the menu. Static, so it survives the scene load, and kept in
    /// PlayerPrefs like the audio volumes, so it survives a restart too.
    /// </summary>
    public static class EnemyDifficultyPreference
    {
        private const string Key = "TorvoRa.EnemyDifficulty";
        private static EnemyDifficulty? _current;

        public static EnemyDifficulty Current
        {
            get
            {
                if (!_current.HasValue)
                {
                    _current = PlayerPrefs.GetInt(Key, (int)EnemyDifficulty.Easy) == (int)EnemyDifficulty.Hard
                        ? EnemyDifficulty.Hard
                        : EnemyDifficulty.Easy;
                }
                return _current.Value;
            }
            set
            {
                _current = value;
                PlayerPrefs.SetInt(Key, (int)value);
                PlayerPrefs.Save();
            }
        }

        public static string GetDisplayName(EnemyDifficulty difficulty)
        {
            return difficulty == EnemyDifficulty.Hard ? "ТЯЖЁЛАЯ" : "ЛЁГКАЯ";
        }
    }
}
