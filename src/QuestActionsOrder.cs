using System;
using System.Collections.Generic;

/// <summary>
/// The acts of a quest, done one after another. Active is the act in progress (the last one once
/// the order is complete; null before the quest begins).
/// </summary>
[Serializable]
public class QuestActionsOrder
{
    [NonSerialized] public QuestData OwnerQuest;
    public List<QuestActions> Acts = new List<QuestActions>();

    public QuestActions Active { get; internal set; }
    public bool IsComplete { get; internal set; }

    internal void Link(QuestData _owner)
    {
        OwnerQuest = _owner;
        foreach (QuestActions act in Acts)
        {
            act.Orders = this;
        }
    }

    /// <summary>
    /// Back to not begun: no active act, every act idle.
    /// </summary>
    internal void Clear()
    {
        Active = null;
        IsComplete = false;
        foreach (QuestActions act in Acts)
        {
            act.Clear();
        }
    }
}
