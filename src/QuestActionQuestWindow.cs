/*
 * Runs a tutorial step that opens the quest window for the orders of its root quest actions and
 * completes when that window closes. Begin hooks the window's close event and sets a UI camera
 * restriction, and End releases both.
 */
using Mimenia.SDK.GUI;
using Mimenia.SDK.Tutorial;
using UnityEngine;

public class QuestActionQuestWindow : TutorialAction
{
    public new const string Name = "Windows/ShowQuestWindow";

    private QuestsInterface UI;

    protected override void Begin()
    {
        var action = Root as QuestActions;
        // Outside a quest-actions root there are no orders to show, so the step completes at once.
        if (action == null)
        {
            Debug.LogWarning("Cannot open quest window from normal tutorial.");
            Complete();
            return;
        }
        UI = GUIManager.Instance.GetWindow<QuestsInterface>();
        GameCamera.Allow(this, GameCamera.Restrictions.UI, null, null);
        UI.OnThisClosed += OnUIClose;
        QuestsInterface.Show(action.Orders, false);
    }

    protected override void End()
    {
        GameCamera.Disallow(this);
        // UI is still null when Begin returned early, so there is no handler to remove.
        if ( UI != null )
        {
            UI.OnThisClosed -= OnUIClose;
        }
    }

    private void OnUIClose()
    {
        Complete();
    }
}
