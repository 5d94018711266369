/*
 * Static events of the quest model, each raised only through its own internal method, so code
 * outside the assembly can subscribe but not raise them. Every raiser goes through Execute, which
 * skips the call when nobody is subscribed, so raising an event with no listeners does nothing.
 */
using System;

/// <summary>
/// Static events of the quest model: a quest becomes pending, begins, moves to another act, gets
/// progress or readiness on an objective, or completes.
/// </summary>
public static class CBQuestManager
{
    /// <summary>
    /// Only the pending event carries QuestData; the others pass the running order, its act or an
    /// objective.
    /// </summary>
    public static event Action<QuestData> OnQuestPending;
    public static event Action<QuestActionsOrder, bool> OnQuestBegin;
    public static event Action<QuestActionsOrder> OnQuestComplete;
    public static event Action<QuestActionsOrder, QuestActions> OnQuestStage;
    public static event Action<QuestActions, QuestLogic> OnQuestUpdateProgress;
    public static event Action<QuestActions, QuestLogic, bool> OnQuestProgressReady;

    internal static void QuestPending(QuestData _quest)
    {
        OnQuestPending.Execute(_quest);
    }

    internal static void QuestBegin(QuestActionsOrder _order, bool _isNew)
    {
        OnQuestBegin.Execute(_order, _isNew);
    }

    internal static void QuestComplete(QuestActionsOrder _order)
    {
        OnQuestComplete.Execute(_order);
    }

    internal static void QuestStage(QuestActionsOrder _order, QuestActions _act)
    {
        OnQuestStage.Execute(_order, _act);
    }

    internal static void QuestUpdateProgress(QuestActions _act, QuestLogic _objective)
    {
        OnQuestUpdateProgress.Execute(_act, _objective);
    }

    internal static void QuestProgressReady(QuestActions _act, QuestLogic _objective, bool _isReady)
    {
        OnQuestProgressReady.Execute(_act, _objective, _isReady);
    }
}
