/*
 * A quest button in the active quest list that shows a quest's icon and its new, done, update and
 * ready indicators. Init sets the indicators from the quest's objectives. While the button is
 * enabled, the quest manager's progress and ready events update them for the order's active
 * actions. Once the order is complete, a polling coroutine starts a hide animation; HideAnimEnd
 * then plays a puff and rebuilds the list through UIActiveQuest. A three-second fallback does the
 * rebuild if HideAnimEnd never clears the flag.
 */
using System.Collections;
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class UiActiveQuestButton : GUIItem
{
    [SerializeField] private Image image;
    [SerializeField] private Button button;
    [SerializeField] private ResourceIndicator indicatorDone;
    [SerializeField] private GameObject shineAnimation;
    [SerializeField] private ResourceIndicator indicatorUpdate;
    [SerializeField] private ResourceIndicator indicatorReady;
    [SerializeField] private GameObject indicatorNew;

    public QuestActionsOrder QuestActionsOrder
    {
        get { return _questActionsOrder; }
    }

    private QuestActionsOrder _questActionsOrder;
    public bool currentIsNew;
    public bool isPlayAnim = false;
    public Animation anim;

    public void Init(QuestActionsOrder _questActionsOrder, bool isNew)
    {
        isPlayAnim = false;
        image.sprite = _questActionsOrder.OwnerQuest.icon;
        this._questActionsOrder = _questActionsOrder;
        HideAllIndicators();

        currentIsNew = isNew;

        // Done takes precedence over new; ready is shown independently of both.
        if (IsComplete())
        {
            ShowDone();
        }
        else if (currentIsNew)
        {
            ShowNew();
        }

        ShowReady(IsReady());
        // Clearing first keeps a single click handler when the button is reinitialized.
        button.onClick.RemoveAllListeners();
        button.onClick.AddListener(() =>
        {
            HideIndicators();
            // The handler captures the parameter, not the field, so it still holds the order after
            // Deinit. A click during the hide animation of a completed order rebuilds the list
            // instead of opening the quest window.
            if (_questActionsOrder.IsComplete && isPlayAnim)
            {
                isPlayAnim = false;
                UIActiveQuest.ResetList();
            }
            else
                QuestsInterface.Show(_questActionsOrder);
        });
    }

    public override void Deinit()
    {
        base.Deinit();
        CBQuestManager.OnQuestUpdateProgress -= CBQuestManager_OnQuestUpdateProgress;
        CBQuestManager.OnQuestProgressReady -= OnReady;
        _questActionsOrder = null;
    }

    private void OnEnable()
    {
        // Unsubscribing before subscribing keeps one subscription per handler across repeated
        // enables.
        CBQuestManager.OnQuestUpdateProgress -= CBQuestManager_OnQuestUpdateProgress;
        CBQuestManager.OnQuestUpdateProgress += CBQuestManager_OnQuestUpdateProgress;
        CBQuestManager.OnQuestProgressReady -= OnReady;
        CBQuestManager.OnQuestProgressReady += OnReady;
        StartCoroutine(Check());
    }

    private void OnDisable()
    {
        isPlayAnim = false;
    }

    private void HideAllIndicators()
    {
        // indicatorReady is not touched here; Init sets it through ShowReady right after.
        indicatorNew.gameObject.SetActive(false);
        indicatorDone.gameObject.SetActive(false);
        shineAnimation.gameObject.SetActive(false);
        indicatorUpdate.gameObject.SetActive(false);
    }

    private void HideIndicators()
    {
        currentIsNew = false;
        indicatorUpdate.gameObject.SetActive(false);
        indicatorNew.gameObject.SetActive(false);
        shineAnimation.gameObject.SetActive(false);

        // The done and ready indicators stay; the quest also leaves UIActiveQuest's new set.
        UIActiveQuest.instance.RemoveFromNew(_questActionsOrder.OwnerQuest);
    }

    private void ShowDone()
    {
        indicatorNew.gameObject.SetActive(false);
        UIActiveQuest.instance.RemoveFromNew(_questActionsOrder.OwnerQuest);
        indicatorUpdate.gameObject.SetActive(false);
        indicatorDone.gameObject.SetActive(true);
        indicatorDone.FinalPulseAnimation(0.5f);
        shineAnimation.gameObject.SetActive(true);
    }

    private void ShowUpdate()
    {
        indicatorNew.gameObject.SetActive(false);
        UIActiveQuest.instance.RemoveFromNew(_questActionsOrder.OwnerQuest);
        indicatorUpdate.gameObject.SetActive(true);
        indicatorDone.gameObject.SetActive(false);
        indicatorUpdate.FinalPulseAnimation(0.5f);
    }

    private void ShowNew()
    {
        indicatorNew.gameObject.SetActive(true);
        shineAnimation.gameObject.SetActive(true);
    }

    private void ShowReady(bool _isReady)
    {
        indicatorReady.gameObject.SetActive(_isReady);

        if (_isReady)
        {
            shineAnimation.gameObject.SetActive(true);
        }
    }

    private bool IsComplete()
    {
        // True only when every objective of every act is complete, so an order with no acts counts
        // as complete.
        foreach (var act in _questActionsOrder.Acts)
        {
            foreach (var obj in act.GetObjectives())
            {
                if (!obj.IsComplete)
                {
                    return false;
                }
            }
        }

        return true;
    }

    private bool IsReady()
    {
        foreach (var _questActions in _questActionsOrder.Acts)
        {
            // True as soon as any objective reports ready progress.
            foreach (var _questLogic in _questActions.AllObjectives)
            {
                if (_questLogic.IsProgressReady)
                {
                    return true;
                }
            }
        }

        return false;
    }

    private void CBQuestManager_OnQuestUpdateProgress(QuestActions arg1, QuestLogic arg2)
    {
        // Ignores progress for other actions; a completed order switches to done and drops the
        // ready mark.
        if (_questActionsOrder.Active == arg1)
        {
            if (IsComplete())
            {
                ShowDone();
                ShowReady(false);
            }
            else
            {
                ShowUpdate();
            }
        }
    }

    private void OnReady(QuestActions _questActions, QuestLogic _questLogic, bool _isReady)
    {
        if (_questActionsOrder.Active == _questActions)
        {
            ShowReady(IsReady());
        }
    }

    public void HideAnim()
    {
        // Guards against starting the hide animation twice or on an inactive button.
        if (!gameObject.activeInHierarchy || isPlayAnim || anim.isPlaying)
            return;
        isPlayAnim = true;
        anim.Play("HideAnimation");
    }

    public void HideAnimEnd()
    {
        // Projects the button's GUI position to screen space and then into the game world for the
        // puff.
        ClickerObjectBase.PlayPuff(GameCamera.PointScreen2World(RectTransformUtility.WorldToScreenPoint(GUIManager.Camera, gameObject.transform.position)),"WhitePuff");
        isPlayAnim = false;
        UIActiveQuest.ResetList();
    }

    private IEnumerator Check()
    {
        // Polls every frame until the hide animation has started, and starts it here if the order
        // is complete. For example, completion sets isPlayAnim through HideAnim, the loop ends,
        // and after three seconds the list is rebuilt only if HideAnimEnd has not already cleared
        // the flag.
        while (!isPlayAnim && !anim.isPlaying)
        {
            if (_questActionsOrder != null && _questActionsOrder.IsComplete)
                HideAnim();
            yield return null;
        }

        yield return new WaitForSeconds(3);
        if (isPlayAnim)
        {
            isPlayAnim = false;
            UIActiveQuest.ResetList();
        }
    }
}
