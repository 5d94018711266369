using System;
using Mimenia.SDK;
using UnityEngine;

/// <summary>
/// One objective of a quest act: Count of the item id. It counts the items the player owns, or,
/// with CountSpent, the items spent while its act is active; then it is ready when the player
/// holds enough to finish it now. A finished objective (its act rewarded) stays complete.
/// </summary>
[Serializable]
public class QuestLogic
{
    [Id(typeof(ItemDatabase))] public int id = -1;
    public int Count = 1;
    [Tooltip("The owned items are taken when the reward is given")]
    public bool Consume;
    [Tooltip("Counts the items spent while the act is active instead of the items owned")]
    public bool CountSpent;

    [NonSerialized] private int spent;
    [NonSerialized] private bool isFinished;
    [NonSerialized] private int lastProgress;
    [NonSerialized] private bool lastReady;

    public bool IsComplete => Progress >= Count;

    public bool IsProgressReady => CountSpent && !IsComplete && Owned >= Count - Progress;

    internal int Progress => isFinished ? Count : Math.Min(CountSpent ? spent : Owned, Count);

    internal int Spent => spent;

    internal ItemData Data => ItemDatabase.instance[id];

    private int Owned => Player.Current.Items.ItemCount(id);

    internal void Reset(int _spent, bool _finished)
    {
        spent = _spent;
        isFinished = _finished;
        Snapshot();
    }

    /// <summary>
    /// Remembers progress and readiness; later changes against them raise the quest events.
    /// </summary>
    internal void Snapshot()
    {
        lastProgress = Progress;
        lastReady = IsProgressReady;
    }

    internal void OnItemsChanged(QuestActions _act, int _id, int _count)
    {
        if (_id != id || isFinished)
        {
            return;
        }
        if (CountSpent && _count < 0)
        {
            spent = Math.Min(spent - _count, Count);
        }
        if (Progress != lastProgress)
        {
            lastProgress = Progress;
            CBQuestManager.QuestUpdateProgress(_act, this);
        }
        bool ready = IsProgressReady;
        if (ready != lastReady)
        {
            lastReady = ready;
            CBQuestManager.QuestProgressReady(_act, this, ready);
        }
    }
}
