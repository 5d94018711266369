/*
 * Shows one quest order in a window: its title, its description, one row per objective across all
 * stages, and the rewards of the active stage. Show or Open checks the order, opens the window and
 * starts a coroutine that fills the rows one frame at a time, while the mob pool is set up with
 * the quest giver's prefab. The bottom button closes the window and, when every objective is
 * complete and skipping is allowed, claims the reward. Closing releases the pool and the button
 * listeners.
 */
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using UnityEngine;
using UnityEngine.UI;

public class QuestsInterface : WindowBase, IQuestWindow
{
    [SerializeField] private Text titleText;
    [SerializeField] private GUIList rewardsItem;
    [SerializeField] private GUIList questItem;
    [SerializeField] private Button takeRewardButton;
    [SerializeField] private Button closeButton;
    [SerializeField] private Text descText;
    [SerializeField] private MobPrefabPool mobPool;

    private Mimenia.SDK.Entities.EntityBase speakerMob;
    private static QuestsInterface _wnd;
    private QuestActionsOrder _questActionsOrder;
    /// <summary>
    /// Set on each load; it decides whether the bottom button may claim the reward.
    /// </summary>
    private bool _isSkip = true;

    public override void OnOpen()
    {
        closeButton.onClick.AddListener(() => Close());
        base.OnOpen();
    }

    public override void OnClose()
    {
        mobPool.Deinit();
        closeButton.onClick.RemoveAllListeners();
        takeRewardButton.onClick.RemoveAllListeners();
        base.OnClose();
    }

    public static void Show(QuestActionsOrder _order, bool isSkip = true)
    {
        _wnd = GUIManager.Instance.GetWindow<QuestsInterface>();
        _wnd.Open(_order, isSkip);
    }

    public void Open(QuestActionsOrder _order, bool _skip = true)
    {
        // An order without an owning quest has no title or data to show, so nothing opens.
        if (_order == null || _order.OwnerQuest == null)
        {
            return;
        }
        Open();

        // Data loads only if the base Open actually left the window opened.
        if (IsOpened)
        {
            LoadData(_order, _skip);
        }
    }

    private IEnumerator IenumeratorLoad(QuestActionsOrder questActionsOrder)
    {
        // The order is stored here because GetReward reads it later, when the button is clicked.
        _questActionsOrder = questActionsOrder;
        var questData = _questActionsOrder.OwnerQuest;

        titleText.text = questData.Title;
        descText.text = questData.Description;

        yield return null;

        var i = 0;
        questItem.Clear();

        var stages = _questActionsOrder.Acts;
        var allDone = true;

        var skipPrice = 0;
        var skipList = new List<QuestActions.Objective>();

        foreach (var stage in stages)
        {
            var objective = stage.GetObjectives();

            foreach (var obj in objective)
            {
                questItem.GetItem<QuestLine>(i++).Init(obj);

                if ( !obj.IsComplete )
                {
                    allDone = false;
                    skipList.Add(obj);
                    skipPrice += obj.ScalePrice(3);
                }

                // Yielding after each row spreads a long objective list over several frames.
                yield return null;
            }
        }

        // Hides the divider under the last filled row.
        questItem.GetItem<QuestLine>(i - 1).SetActiveDivider(false);

        // The label is the localized take-reward text when all objectives are done and Ok
        // otherwise; both choices close the window.
        takeRewardButton.GetComponentInChildren<Text>().text = allDone ? Language.Get("take_reward") : "Ok";
        takeRewardButton.onClick.AddListener(() =>
        {
            Close();
            // allDone is captured for this load, while _isSkip is read at click time.
            if (_isSkip && allDone)
            {
                GetReward();
            }
        });

        yield return null;

        SetRewardItems(questActionsOrder.Active.GetReward());
    }

    private void LoadData(QuestActionsOrder questActionsOrder, bool isSkip)
    {
        // Stops a load still running for an earlier order, so two coroutines never fill the same
        // rows.
        StopAllCoroutines();
        _isSkip = isSkip;
        StartCoroutine(IenumeratorLoad(questActionsOrder));
        // The giver prefab is set right away, while the rows keep filling over the following
        // frames.
        mobPool.Init(questActionsOrder.OwnerQuest.GiverPrefab);
    }

    void SetRewardItems(IList<Item> items)
    {
        var i = 0;
        rewardsItem.Clear();

        foreach (var reward in items)
        {
            rewardsItem.GetItem<ItemPrefab>(i++).Init(reward);
        }
    }

    void GetReward()
    {
        Player.Current.Quests.GetReward(_questActionsOrder);
    }
}
