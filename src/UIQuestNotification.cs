/*
 * Shows a quest-giver notification panel when the quest manager reports a pending quest, and hides
 * or restores it around windows, tutorials and player loads. A pending quest is stored in Quest,
 * and its giver prefab is loaded into the panel. The panel is visible only while CanShow holds,
 * and closing a window brings it back with a scale-in tween. Tapping it clears Quest and asks the
 * player's quest list to begin the pending quest.
 */
using System;
using System.Collections;
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Tutorial;
using UnityEngine;
using UnityEngine.EventSystems;

public class UIQuestNotification : MonoBehaviour, IPointerClickHandler
{
    public MobPrefabPool Panel;
    public static UIQuestNotification Instance;
    [NonSerialized] public QuestData Quest = null;

    private void Awake()
    {
        Instance = this;
        CBQuestManager.OnQuestPending += OnQuestPending;
        Player.OnBeforeLoad += HideAll;
        TutorialBase.OnGlobalStartEvent += TutorialBaseOnOnGlobalStartEvent;
        GUIManager.OnWindowOpened += GUIManager_OnWindowOpened;
        GUIManager.OnWindowClosed += GUIManager_OnWindowClosed;
    }

    bool CanShow
    {
        get
        {
            // True only for the current player, with no Drag restriction on the camera and no
            // window open.
            return Player.Active.IsCurrent() &&
                   (GameCamera.GetRestrictions() & GameCamera.Restrictions.Drag) <= 0 && !GUIManager.Instance.AnyWindowsOpened();
        }
    }


    public void OnPointerClick(PointerEventData eventData)
    {
        // Taken before Deinit so the click still knows whether a quest was shown.
        bool b = (Quest != null);

        Panel.Deinit();

        if (b)
        {
            Quest = null;
            Player.Current.Quests.QuestPendingBegin();
        }
    }

    private void OnQuestPending(QuestData obj)
    {
        // Cancels any delayed pend so only the latest quest arrives: the first one waits one
        // second, while later ones replace Quest at once.
        StopAllCoroutines();
        if (Quest == null)
        {
            StartCoroutine(WaitPend(obj));
        }
        else
        {
            PendQuest(obj);
        }
    }

    void HideAll(Player _player, bool _b)
    {
        Panel.Deinit();
    }

    private void TutorialBaseOnOnGlobalStartEvent(TutorialBase tutorialBase)
    {
        GUIManager_OnWindowOpened();
    }

    void GUIManager_OnWindowOpened(WindowBase obj = null)
    {
        // Secondary windows leave the panel visible.
        if (obj != null && (obj.Settings & WindowBase.WindowSettings.Secondary) != 0)
            return;
        Panel.gameObject.SetActive(false);
    }

    void PlayAppearance()
    {
        if(Panel.CurrentPrefab!=null)
        TweenScaleMulti.Begin(Panel.CurrentPrefab, 0.4f, Vector3.one * 100f, new[] {Vector3.one * 0.1f, Vector3.one * 1.1f, Vector3.one});
    
    }
    void GUIManager_OnWindowClosed(WindowBase obj = null)
    {
        if (CanShow && Quest != null)
        {
            if (!Panel.gameObject.activeSelf)
            {
                Panel.gameObject.SetActive(true);
                PlayAppearance();
            }
        }
    }

    IEnumerator WaitPend(QuestData questData)
    {
        yield return new WaitForSeconds(1f);
        PendQuest(questData);
    }

    private void PendQuest(QuestData obj)
    {
        if(obj == null)
            return;
        
        Quest = obj;

        Panel.gameObject.SetActive(CanShow);
        Panel.Init(Quest.GiverPrefab);

        PlayAppearance();
    }
}
