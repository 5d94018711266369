using System;
using UnityEngine;

namespace Mimenia.SDK
{
    /// <summary>
    /// A player-level requirement. After Init it watches level-ups and raises OnUnlocked once when
    /// the player reaches RequiredLevel.
    /// </summary>
    [Serializable]
    public class UnlockableValue
    {
        [SerializeField, Tooltip("Player level needed")]
        private int requiredLevel;

        [NonSerialized] private Player player;

        public event Action OnUnlocked;

        public int RequiredLevel
        {
            get { return requiredLevel; }
            set { requiredLevel = value; }
        }

        /// <summary>
        /// Remembers _player and returns whether it is unlocked already; when not, waits for the
        /// level-up that unlocks it.
        /// </summary>
        public bool Init(Player _player)
        {
            Unsubscribe();
            player = _player;
            if (IsUnlocked(false, null, null))
            {
                return true;
            }
            PlayerExperience.LevelUpEvent += OnLevelUp;
            return false;
        }

        /// <summary>
        /// The remembered player's level &gt;= RequiredLevel.
        /// </summary>
        public bool IsUnlocked(bool _showMessage, string _tag1, string _tag2)
        {
            return player.level >= requiredLevel;
        }

        public void Unsubscribe()
        {
            PlayerExperience.LevelUpEvent -= OnLevelUp;
        }

        private void OnLevelUp(int _level)
        {
            if (IsUnlocked(false, null, null))
            {
                Unsubscribe();
                OnUnlocked.Execute();
            }
        }
    }
}
