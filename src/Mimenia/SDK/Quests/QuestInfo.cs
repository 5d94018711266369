using System.Collections.Generic;
using Mimenia.JSON;
using Mimenia.SDK.Items;

namespace Mimenia.SDK.Quests
{
    public enum QuestRewardVisibility
    {
        Visible,
        Hidden
    }

    /// <summary>
    /// An item a task asks for.
    /// </summary>
    public class QuestTask : IItem
    {
        public int id { get; set; }
        public int Count { get; set; }
    }

    /// <summary>
    /// An item a task gives; a hidden one is added without being shown.
    /// </summary>
    public class QuestReward : IItem
    {
        public int id { get; set; }
        public int Count { get; set; }
        public QuestRewardVisibility Visibility;
    }

    /// <summary>
    /// A task given to the player (by a customer, the export dock): the items asked for and the
    /// rewards. Its holder saves it with Serialize and registers it again with
    /// PlayerTasks.AddQuest(JsonObject).
    /// </summary>
    public class QuestInfo : ISerializable<JsonObject>
    {
        public List<QuestTask> Tasks = new List<QuestTask>();
        public List<QuestReward> Rewards = new List<QuestReward>();

        public bool IsComplete { get; internal set; }

        public JsonObject Serialize()
        {
            JsonArray tasks = new JsonArray(Tasks.Count);
            foreach (QuestTask task in Tasks)
            {
                tasks.Add(new JsonObject { { "n", task.id }, { "c", task.Count } });
            }
            JsonArray rewards = new JsonArray(Rewards.Count);
            foreach (QuestReward reward in Rewards)
            {
                rewards.Add(new JsonObject { { "n", reward.id }, { "c", reward.Count }, { "v", (int)reward.Visibility } });
            }
            return new JsonObject { { "t", tasks }, { "r", rewards }, { "d", IsComplete } };
        }

        public void Deserialize(JsonObject _data)
        {
            Tasks.Clear();
            Rewards.Clear();
            IsComplete = _data.Get("d", false);
            foreach (JsonObject task in _data.Get<JsonArray>("t"))
            {
                Tasks.Add(new QuestTask { id = task.Get("n", -1), Count = task.Get("c", 0) });
            }
            foreach (JsonObject reward in _data.Get<JsonArray>("r"))
            {
                Rewards.Add(new QuestReward { id = reward.Get("n", -1), Count = reward.Get("c", 0), Visibility = reward.Get("v", QuestRewardVisibility.Visible) });
            }
        }
    }
}
