/*
 * Completes a tutorial step once the target repairable entity is repaired and no repair is in
 * progress. Begin checks the state at once and otherwise waits for the repair event, and End
 * unsubscribes from it.
 */
using UnityEngine;
using Mimenia.SDK;
using Mimenia.SDK.Tutorial;

public class TutorialConditionEntityRepaired : Mimenia.SDK.Tutorial.TutorialCondition
{
    public const string Name = "Behaviour/EntityRepairable/OnRepaired";

    private EntityRepairable target;

    public TutorialConditionEntityRepaired()
    {
    }

    protected override void Begin()
    {
        target = GetTarget<EntityRepairable>();
        if (target != null)
        {
            if (CheckComplete())
            {
                Complete();
            }
            else
            {
                target.OnRepaired += OnRepaired;
            }
        }
        else
        {
            // With no repairable target, the step completes at once.
            Complete();
        }
    }

    protected override void End()
    {
        if(target != null)
        {
            // Unsubscribing stops later repairs from calling Complete after the step has ended.
            target.OnRepaired -= OnRepaired;
        }

    }

    private void OnRepaired(IUnlockable _unlockable)
    {
        if (CheckComplete())
        {
            Complete();
        }
    }

    bool CheckComplete()
    {
        return target.IsRepaired && !target.IsRepairing;
    }
}
