using System;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Quests;
using UnityEngine;

/// <summary>
/// A generator of tasks (QuestInfo): a task asks for MinTasks..MaxTasks different items of Tasks,
/// each in a count from its range, and gives every reward whose count is above zero.
/// </summary>
public class TaskData : DatabaseEntry
{
    [Serializable]
    public class TaskItem
    {
        [Id(typeof(ItemDatabase))] public int id = -1;
        public int MinCount = 1;
        public int MaxCount = 1;
    }

    [Serializable]
    public class RewardItem : ItemDynamic
    {
        public QuestRewardVisibility Visibility;
    }

    public List<TaskItem> Tasks = new List<TaskItem>();
    public int MinTasks = 1;
    public int MaxTasks = 1;

    [ExpressionArgument("C", 0, "Total count of the asked items")]
    [ExpressionArgument("P", 0, "Price of the asked items in gems")]
    public List<RewardItem> Rewards = new List<RewardItem>();

    public override EntryTypes Type
    {
        get { return EntryTypes.Task; }
    }
}

/// <summary>
/// All task generators, looked up by id.
/// </summary>
public class TaskDatabase : MonoBehaviour
{
    public static TaskDatabase instance;

    public List<TaskData> entries = new List<TaskData>();

    /// <summary>
    /// The entry with that id, or null.
    /// </summary>
    public TaskData this[int _id]
    {
        get { return entries.Find(_entry => _entry.id == _id); }
    }

    private void Awake()
    {
        instance = this;
    }
}
