/*
 * Keeps the on-screen list of active quest buttons in step with player loads, window changes and
 * quest manager events. Reset rebuilds the list from every current order of the player's quests.
 * An order is shown when its active stage is forced visible or, by default, when it is a
 * conditional stage. Quests begun as new are marked as new. The list hides while a non-secondary
 * window is open or another player is shown, and it comes back when the last window closes on the
 * current player.
 */
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using UnityEngine;

public class UIActiveQuest : MonoBehaviour
{
    [SerializeField] GUIList questGuiList;
    public static UIActiveQuest instance;

    /// <summary>
    /// Quests begun as new since the last load; their buttons are flagged as new until
    /// RemoveFromNew drops them.
    /// </summary>
    List<QuestData> _newtList = new List<QuestData>();

    private void Awake()
    {
        // instance is what the static ResetList uses.
        instance = this;
        Player.OnBeforeLoad += PlayerOnOnBeforeLoad;
        Player.OnAfterLoaded += Player_OnAfterLoaded;
        Player.OnActiveChanged += PlayerOnOnAfterLoaded;
        GUIManager.OnWindowOpened += GUIManager_OnWindowOpened;
        GUIManager.OnWindowClosed += GUIManager_OnWindowClosed;

        CBQuestManager.OnQuestPending += CBQuestManager_OnQuestPending;
        CBQuestManager.OnQuestBegin += CbQuestManagerOnOnQuestBegin;
        CBQuestManager.OnQuestComplete += CBQuestManager_OnQuestComplete;
        CBQuestManager.OnQuestStage += CBQuestManager_OnQuestStage;
    }

    private void PlayerOnOnBeforeLoad(Player _player, bool _b)
    {
        _newtList.Clear();
    }

    private void GUIManager_OnWindowClosed(WindowBase obj = null)
    {
        // The list stays hidden while any window is still open.
        if (GUIManager.Instance.AnyWindowsOpened())
        {
            return;
        }

        if (Player.Active.IsCurrent())
        {
            questGuiList.gameObject.SetActive(true);

            // Clearing isPlayAnim lets later rebuilds run, because Reset returns early while any
            // button is animating.
            foreach (UiActiveQuestButton questOne in questGuiList.entries)
            {
                questOne.isPlayAnim = false;
            }
        }
    }

    private void GUIManager_OnWindowOpened(WindowBase obj = null)
    {
        // Secondary windows leave the list visible; a null window, as passed from
        // PlayerOnOnAfterLoaded, always hides it.
        if (obj != null && (obj.Settings & WindowBase.WindowSettings.Secondary) != 0)
        {
            return;
        }
        questGuiList.gameObject.SetActive(false);
    }

    /// <summary>
    /// Bound to active-player changes: it reuses the window handlers to show the list for the
    /// current player and hide it for any other.
    /// </summary>
    private void PlayerOnOnAfterLoaded(Player player)
    {
        if (player.IsCurrent())
        {
            GUIManager_OnWindowClosed();
        }
        else
        {
            GUIManager_OnWindowOpened();
        }
    }

    private void Player_OnAfterLoaded(Player arg1, bool arg2)
    {
        if (arg1.IsCurrent())
        {
            // A load of the current player forgets earlier new marks and rebuilds the list.
            _newtList.Clear();
            Reset();
        }
        else
        {
            questGuiList.gameObject.SetActive(false);
        }
    }

    private void CBQuestManager_OnQuestStage(QuestActionsOrder questActionsOrder, QuestActions arg2)
    {
        Reset();
    }

    private void CBQuestManager_OnQuestComplete(QuestActionsOrder questActionsOrder)
    {
        if (questActionsOrder != null)
        {
            // If a button already shows the completed order, it plays its hide animation and no
            // rebuild happens; otherwise the list is rebuilt.
            foreach (UiActiveQuestButton questOne in questGuiList.entries)
            {
                if (questOne != null && questOne.QuestActionsOrder != null)
                {
                    if (questOne.QuestActionsOrder.Equals(questActionsOrder))
                    {
                        questOne.HideAnim();
                        return;
                    }
                }
            }
        }
        Reset(questActionsOrder);
    }

    private void CBQuestManager_OnQuestPending(QuestData obj)
    {
        Reset(obj.Order);
    }

    private void CbQuestManagerOnOnQuestBegin(QuestActionsOrder questActionsOrder, bool _isNew)
    {
        if (_isNew)
        {
            _newtList.AddOnce(questActionsOrder.OwnerQuest);
        }

        // Quests begun within 5 seconds of a level load are still recorded as new but do not
        // rebuild the list.
        if (Time.timeSinceLevelLoad < 5f)
        {
            return;
        }
        Reset();
    }

    void Reset(QuestActionsOrder current = null)
    {
        // The rebuild is skipped entirely while any button is still animating.
        foreach (UiActiveQuestButton muiActiveQuestButton in questGuiList.entries)
        {
            if (muiActiveQuestButton.isPlayAnim)
            {
                return;
            }
        }

        questGuiList.Clear();

        var currentQuests = new List<QuestActionsOrder>();
        var myquests = Player.Current.Quests.AllQuests;
        foreach (var list in myquests)
        {
            currentQuests.AddRange(list.GetCurrents());
        }

        var i = 0;

        foreach (var _order in currentQuests)
        {
            // An order with no active stage has nothing to show.
            if (_order.Active == null)
            {
                continue;
            }
            bool visible;
            switch (_order.Active.WindowStatus)
            {
                case QuestActions.QuestWindowStatus.ForcedHidden:
                    visible = false;
                    break;
                case QuestActions.QuestWindowStatus.ForcedVisible:
                    visible = true;
                    break;
                default:
                    // Without a forced status, only conditional stages are shown.
                    visible = _order.Active.IsConditionalStage;
                    break;
            }

            if (visible)
            {
                var _isNew = false;
                if (_newtList != null)
                {
                    _isNew = _newtList.Contains(_order.OwnerQuest);
                }
                // Buttons fill consecutive slots from 0, so hidden orders leave no gaps.
                questGuiList.GetItem<UiActiveQuestButton>(i++).Init(_order, _isNew);
            }
        }
    }

    public static void ResetList()
    {
        // Needs an instance that has already run Awake.
        instance.Reset();
    }

    public void RemoveFromNew(QuestData order)
    {
        _newtList.Remove(order);
    }

}
