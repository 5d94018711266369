using System;
using System.Collections.Generic;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using UnityEngine;

namespace Mimenia.SDK
{
    /// <summary>
    /// Level thresholds and level-up rewards. check() raises LevelUpEvent for every level the
    /// current player passed since the last check and gives that level's reward at once; the
    /// reward's visual effects wait for ApplyRewardEffects (the level-up window's close).
    /// </summary>
    public class PlayerExperience : MonoBehaviour
    {
        public static PlayerExperience instance;

        public static event Action<int> LevelUpEvent;

        [Tooltip("levels[i] is the experience needed for level i + 2")]
        public int[] levels = new int[0];

        [SerializeField, ExpressionArgument("L", 2d, "Level reached")]
        private ItemDynamic[] reward = new ItemDynamic[0];

        private int checkedLevel = 1;
        private readonly List<PlayerItems.EffectStack> rewardEffects = new List<PlayerItems.EffectStack>();

        public static void check()
        {
            if (instance != null)
            {
                instance.Check(Player.Current);
            }
        }

        /// <summary>
        /// The reward items for reaching _level (reward counts are formulas over L = _level).
        /// </summary>
        public static List<Item> BasicReward(int _level)
        {
            return new List<Item>(ItemDynamic.AsItems(instance.reward, new Expression.Arg("L", _level)));
        }

        /// <summary>
        /// Plays the held-back item effects of the oldest level's reward not yet shown: each level-up
        /// window, opened in level order, plays its own level's on close.
        /// </summary>
        public static void ApplyRewardEffects()
        {
            if (instance.rewardEffects.Count > 0)
            {
                Player.Current.Items.EffectDelayExecute(instance.rewardEffects[0]);
                instance.rewardEffects.RemoveAt(0);
            }
        }

        private void Awake()
        {
            instance = this;
            Player.OnAfterLoaded += OnPlayerLoaded;
        }

        private void OnDestroy()
        {
            Player.OnAfterLoaded -= OnPlayerLoaded;
        }

        /// <summary>
        /// A loaded level is where the player stands, not a level-up.
        /// </summary>
        private void OnPlayerLoaded(Player _player, bool _isFirstLoad)
        {
            if (_player.IsCurrent())
            {
                checkedLevel = _player.level;
                rewardEffects.Clear();
            }
        }

        private void Check(Player _player)
        {
            int level = _player.level;
            while (checkedLevel < level)
            {
                checkedLevel++;
                PlayerItems items = _player.Items;
                items.EffectDelayBegin();
                items.AddItems(BasicReward(checkedLevel), null, StatisticTag.NONE, ProcessMethod.NoCheck);
                rewardEffects.Add(items.EffectDelayEnd());
                LevelUpEvent.Execute(checkedLevel);
            }
        }
    }
}
