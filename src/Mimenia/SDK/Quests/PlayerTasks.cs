using System.Collections.Generic;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;

namespace Mimenia.SDK.Quests
{
    /// <summary>
    /// The player's active tasks. Tasks are saved by the entities that hold them, which register
    /// them again through AddQuest(JsonObject) when they load, so this part writes no save of its own.
    /// </summary>
    public class PlayerTasks : PlayerStored
    {
        private readonly List<QuestInfo> quests = new List<QuestInfo>();

        public override string GetNameShort()
        {
            return "ts";
        }

        public override bool CanSave()
        {
            return false;
        }

        public override void BeforeDeserialize(JsonObject _data)
        {
            quests.Clear();
        }

        public override void Deserialize(JsonObject _data)
        {
        }

        public override JsonObject Serialize()
        {
            return new JsonObject();
        }

        /// <summary>
        /// A new task drawn from the generator (null for no generator).
        /// </summary>
        public QuestInfo AddQuest(TaskData _generator)
        {
            return _generator != null ? Register(Generate(_generator)) : null;
        }

        /// <summary>
        /// A task restored from its QuestInfo.Serialize() data.
        /// </summary>
        public QuestInfo AddQuest(JsonObject _data)
        {
            QuestInfo quest = new QuestInfo();
            quest.Deserialize(_data);
            return Register(quest);
        }

        public List<QuestInfo> AddQuests(TaskData _generator, int _count)
        {
            List<QuestInfo> list = new List<QuestInfo>(_count);
            for (int i = 0; i < _count; i++)
            {
                QuestInfo quest = AddQuest(_generator);
                if (quest != null)
                {
                    list.Add(quest);
                }
            }
            return list;
        }

        /// <summary>
        /// Completes an active task. Unless forced it takes the asked items from the player and fails
        /// when they are missing; forced is for tasks paid for elsewhere (Payment.Pay) or given free.
        /// </summary>
        public bool QuestComplete(QuestInfo _quest, bool _forced = true)
        {
            if (_quest == null || _quest.IsComplete || !quests.Contains(_quest))
            {
                return false;
            }
            if (!_forced && !Player.Items.RemoveItems(_quest.Tasks.ToItems(), null, StatisticTag.NONE))
            {
                return false;
            }
            _quest.IsComplete = true;
            quests.Remove(_quest);
            return true;
        }

        public void QuestCancel(QuestInfo _quest)
        {
            quests.Remove(_quest);
        }

        private QuestInfo Register(QuestInfo _quest)
        {
            if (!_quest.IsComplete)
            {
                quests.Add(_quest);
            }
            return _quest;
        }

        private QuestInfo Generate(TaskData _generator)
        {
            QuestInfo quest = new QuestInfo();
            List<TaskData.TaskItem> pool = new List<TaskData.TaskItem>(_generator.Tasks).Shuffle();
            int count = UnityEngine.Random.Range(_generator.MinTasks, _generator.MaxTasks + 1);
            int total = 0;
            int price = 0;
            for (int i = 0; i < count && i < pool.Count; i++)
            {
                QuestTask task = new QuestTask { id = pool[i].id, Count = UnityEngine.Random.Range(pool[i].MinCount, pool[i].MaxCount + 1) };
                quest.Tasks.Add(task);
                total += task.Count;
                price += GamePricing.ItemPrice(new Item(task.id, task.Count));
            }
            foreach (TaskData.RewardItem reward in _generator.Rewards)
            {
                Item item = reward.AsItem(new Expression.Arg("C", total), new Expression.Arg("P", price));
                if (item.Count > 0)
                {
                    quest.Rewards.Add(new QuestReward { id = item.id, Count = item.Count, Visibility = reward.Visibility });
                }
            }
            return quest;
        }
    }
}
