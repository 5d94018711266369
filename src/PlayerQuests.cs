/*
 * Keeps the current player's progress through lines of quests and saves and restores it through
 * the player storage hooks. BeforeDeserialize resets every quest before Deserialize rebuilds each
 * order's active act, completion and the shared pending queue, so the two must run in that order.
 * QuestPendingBegin and GetReward move quests forward, and completing an order pends the next
 * quest of each line holding it. Item updates are filtered to this player and forwarded to the
 * active acts of begun, incomplete quests.
 */
using System;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;

/// <summary>
/// The current player's quests. Each QuestList is a line of quests done one after another: when a
/// quest completes, the next one of its line becomes pending, and the player begins pending quests
/// one by one (QuestPendingBegin). Only the current player keeps quest state.
/// </summary>
public class PlayerQuests : PlayerStored
{
    [Serializable]
    public class QuestList
    {
        public List<QuestData> Quests = new List<QuestData>();

        /// <summary>
        /// Orders of the begun quests that are not complete.
        /// </summary>
        public List<QuestActionsOrder> GetCurrents()
        {
            List<QuestActionsOrder> currents = new List<QuestActionsOrder>();
            foreach (QuestData quest in Quests)
            {
                // A complete order keeps its last act as Active, so a set Active alone does not
                // mean the quest is in progress.
                if (quest.Order.Active != null && !quest.Order.IsComplete)
                {
                    currents.Add(quest.Order);
                }
            }
            return currents;
        }
    }

    public List<QuestList> AllQuests = new List<QuestList>();

    /// <summary>
    /// Quests waiting to begin, in order: pending[0] is the one announced and the one
    /// QuestPendingBegin starts. It is saved as ids under "p".
    /// </summary>
    private readonly List<QuestData> pending = new List<QuestData>();

    private void Awake()
    {
        // These handlers get events for other players too and ignore any that are not for this
        // component's current Player.
        Player.OnAfterLoaded += OnAfterLoaded;
        PlayerItems.ItemsUpdatedEventGlobal += OnItemsUpdated;
    }

    private void OnDestroy()
    {
        Player.OnAfterLoaded -= OnAfterLoaded;
        PlayerItems.ItemsUpdatedEventGlobal -= OnItemsUpdated;
    }

    public override string GetNameShort()
    {
        return "qs";
    }

    public override bool CanSave()
    {
        return Player.IsCurrent();
    }

    public override void BeforeDeserialize(JsonObject _data)
    {
        if (!Player.IsCurrent())
        {
            return;
        }
        // Each order is linked to its quest and reset to not begun, so quests absent from the save
        // stay not begun.
        pending.Clear();
        foreach (QuestData quest in EachQuest())
        {
            quest.Order.Link(quest);
            quest.Order.Clear();
        }
    }

    /// <summary>
    /// Restores begun and complete quests with their active act and counts, and the pending
    /// queue; then the next quest of each line becomes pending when none of it is in progress.
    /// </summary>
    public override void Deserialize(JsonObject _data)
    {
        if (!Player.IsCurrent())
        {
            return;
        }
        // Each saved entry holds "id", "a" (index of the active act), "c" (complete) and, for
        // incomplete orders, "s" (spent per objective of the active act).
        JsonArray quests = _data.Get<JsonArray>("q");
        if (quests != null)
        {
            foreach (JsonObject save in quests)
            {
                QuestActionsOrder order = Find(save.Get("id", -1)).Order;
                int active = save.Get("a", 0);
                order.IsComplete = save.Get("c", false);
                // Acts before the active one are closed so their objectives stay complete: with a
                // = 2, acts 0 and 1 close and act 2 becomes Active.
                for (int i = 0; i < active; i++)
                {
                    order.AllActs[i].Close();
                }
                order.Active = order.AllActs[active];
                if (order.IsComplete)
                {
                    // In a complete order the last act is closed as well, so all of its objectives
                    // read complete.
                    order.Active.Close();
                }
                else
                {
                    JsonArray spent = save.Get<JsonArray>("s");
                    // Without "s" the objectives count from zero. The stages are not rerun, so the
                    // act resumes in its conditional stage.
                    order.Active.Activate(false, spent != null ? spent.ConvertAll(Convert.ToInt32) : null);
                }
            }
        }
        JsonArray pendingIds = _data.Get<JsonArray>("p");
        if (pendingIds != null)
        {
            foreach (object id in pendingIds)
            {
                QuestData quest = Find(Convert.ToInt32(id));
                // A quest that has already begun is not put back into the queue.
                if (quest.Order.Active == null)
                {
                    pending.AddOnce(quest);
                }
            }
        }
        foreach (QuestList list in AllQuests)
        {
            // This fills lines whose next quest is not in the saved queue. There is no
            // announcement here, because OnAfterLoaded announces pending[0].
            PendNext(list, false);
        }
    }

    public override JsonObject Serialize()
    {
        JsonArray quests = new JsonArray();
        foreach (QuestData quest in EachQuest())
        {
            QuestActionsOrder order = quest.Order;
            // Quests that have not begun are not written; they come back through the queue or
            // PendNext.
            if (order.Active == null)
            {
                continue;
            }
            JsonObject save = new JsonObject { { "id", quest.id }, { "a", order.AllActs.IndexOf(order.Active) } };
            if (order.IsComplete)
            {
                save["c"] = true;
            }
            else
            {
                // Spent values follow AllObjectives order, which is the index Activate uses to
                // restore them.
                JsonArray spent = new JsonArray();
                foreach (QuestLogic objective in order.Active.AllObjectives)
                {
                    spent.Add(objective.Spent);
                }
                save["s"] = spent;
            }
            quests.Add(save);
        }
        JsonArray pendingIds = new JsonArray();
        foreach (QuestData quest in pending)
        {
            pendingIds.Add(quest.id);
        }
        return new JsonObject { { "q", quests }, { "p", pendingIds } };
    }

    /// <summary>
    /// Begins the first pending quest: its first act becomes active (OnQuestBegin as new) and its
    /// stages run; the next pending quest, if any, is announced.
    /// </summary>
    public void QuestPendingBegin()
    {
        if (pending.Count == 0)
        {
            return;
        }
        QuestData quest = pending[0];
        pending.RemoveAt(0);
        QuestActionsOrder order = quest.Order;
        // The quest is linked before it starts so that the act's OnFinished finds this order as
        // its owner.
        order.Link(quest);
        // Active is set before QuestBegin and Activate, so listeners and OnFinished already see
        // the new act.
        order.Active = order.AllActs[0];
        CBQuestManager.QuestBegin(order, true);
        order.Active.Activate(true);
        if (pending.Count > 0)
        {
            CBQuestManager.QuestPending(pending[0]);
        }
        Player.Save();
    }

    /// <summary>
    /// When every objective of the order's active act is complete: takes the items the
    /// objectives consume, gives the act's rewards and moves to the next act (OnQuestStage) or
    /// completes the order (OnQuestComplete).
    /// </summary>
    public void GetReward(QuestActionsOrder _order)
    {
        QuestActions act = _order.Active;
        if (_order.IsComplete || !act.IsAllComplete)
        {
            return;
        }
        List<Item> consumed = new List<Item>();
        foreach (QuestLogic objective in act.AllObjectives)
        {
            // CountSpent objectives have already counted items as they were spent, so only
            // owned-count objectives take items here. For example, Consume with Count 5 of item 7
            // removes 5 of item 7.
            if (objective.Consume && !objective.CountSpent)
            {
                consumed.Add(new Item(objective.id, objective.Count));
            }
        }
        PlayerItems items = Player.Items;
        // If the player lacks the items, nothing changes and the act stays open.
        if (!items.CanRemoveItems(consumed))
        {
            return;
        }
        // Closing first marks the objectives finished, so item changes reported after this do not
        // move their progress.
        act.Close();
        items.RemoveItems(consumed, null, StatisticTag.NONE);
        items.AddItems(act.GetReward(), null, StatisticTag.NONE, ProcessMethod.NoCheck);
        // With three acts, rewarding act 1 moves on to act 2, while rewarding act 2 gives next =
        // 3, which equals the act count and so completes the order.
        int next = _order.AllActs.IndexOf(act) + 1;
        if (next < _order.AllActs.Count)
        {
            _order.Active = _order.AllActs[next];
            CBQuestManager.QuestStage(_order, _order.Active);
            _order.Active.Activate(true);
        }
        else
        {
            CompleteOrder(_order);
        }
        Player.Save();
    }

    private void CompleteOrder(QuestActionsOrder _order)
    {
        _order.IsComplete = true;
        CBQuestManager.QuestComplete(_order);
        // A quest can belong to several lines, and each line holding it pends its own next quest.
        foreach (QuestList list in AllQuests)
        {
            if (list.Quests.Contains(_order.OwnerQuest))
            {
                PendNext(list, true);
            }
        }
    }

    /// <summary>
    /// The first quest of the line that is not complete becomes pending when it has not begun.
    /// </summary>
    private void PendNext(QuestList _list, bool _announce)
    {
        // The line is walked in order: complete quests are skipped, and the walk stops at the
        // first incomplete one. That quest is queued only if it has not begun and is not already
        // pending. Given A complete and B begun, nothing is queued; given A complete and B not
        // begun, B is queued.
        foreach (QuestData quest in _list.Quests)
        {
            if (quest.Order.IsComplete)
            {
                continue;
            }
            if (quest.Order.Active == null && !pending.Contains(quest))
            {
                pending.Add(quest);
                // Only a quest that lands at the front of the queue is announced; the others wait
                // for QuestPendingBegin to announce them in turn.
                if (_announce && pending.Count == 1)
                {
                    CBQuestManager.QuestPending(quest);
                }
            }
            return;
        }
    }

    private void OnAfterLoaded(Player _player, bool _isFirst)
    {
        if (_player != Player || !Player.IsCurrent())
        {
            return;
        }
        foreach (QuestActionsOrder order in Currents())
        {
            foreach (QuestLogic objective in order.Active.AllObjectives)
            {
                // This sets the baselines that OnItemsChanged compares against, so loading raises
                // no progress or readiness events of its own.
                objective.Snapshot();
            }
        }
        if (pending.Count > 0)
        {
            CBQuestManager.QuestPending(pending[0]);
        }
    }

    private void OnItemsUpdated(Player _player, int _id, int _count, StatisticTag _tag)
    {
        if (_player != Player || !Player.IsCurrent())
        {
            return;
        }
        foreach (QuestActionsOrder order in Currents())
        {
            order.Active.OnItemsChanged(_id, _count);
        }
    }

    private List<QuestActionsOrder> Currents()
    {
        List<QuestActionsOrder> currents = new List<QuestActionsOrder>();
        foreach (QuestList list in AllQuests)
        {
            currents.AddRange(list.GetCurrents());
        }
        return currents;
    }

    /// <summary>
    /// This walks the lines in order and each line's quests in order. Find returns the first quest
    /// with a matching id, or null.
    /// </summary>
    private IEnumerable<QuestData> EachQuest()
    {
        foreach (QuestList list in AllQuests)
        {
            foreach (QuestData quest in list.Quests)
            {
                yield return quest;
            }
        }
    }

    private QuestData Find(int _id)
    {
        foreach (QuestData quest in EachQuest())
        {
            if (quest.id == _id)
            {
                return quest;
            }
        }
        return null;
    }
}
