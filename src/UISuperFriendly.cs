/*
 * Runs a three-step social quest: log in, visit the group, then have enough friends. Each step can
 * give a reward. Progress is a static float saved through player serialization under "fbquest". A
 * value of 1.5 marks that the group was visited but its reward isn't taken yet, and QuestStage
 * truncates it to 1. Load lays out the three buttons from the stage, enabling only the current
 * one, and automatically completes any ready step that has no reward. A button press runs
 * FBButtonPressed, which advances the stage and shows a reward dialog that closes this window and
 * reopens it when collected.
 */
using System;
using Assets.Scripts.Core;
using Mimenia.SDK;
using Mimenia.SDK.BannerRouter;
using Mimenia.SDK.Config;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.SocialPlatforms;
using Mimenia.SDK.Tools;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class UISuperFriendly : BannerRouterWindow
{
    [Header("Facebook Quests")]
    [SerializeField] private FbQuest[] questData = new FbQuest[3];
    [SerializeField] private UISuperFriendlyButton[] buttons;

    /// <summary>
    /// Locale tag for the label on a button whose reward is ready.
    /// </summary>
    private const string TakeRewardTag = "take_reward";

    [Header("Install Quests Hint")]
    [SerializeField] private Button infoButton;
    [SerializeField] private GameObject infoHint;

    [Header("General")]
    [SerializeField] private Button CloseButton;
    [SerializeField] private GameObject rightTitle;

    [Serializable]
    private class FbQuest
    {
        [LocaleTag]
        public string Tag;

        [FormerlySerializedAs("Reaward")] public Item Reward;

        /// <summary>
        /// Used as the format argument of the quest label and, for the third quest, as the friend
        /// count needed.
        /// </summary>
        public int Parameter;

        public FbQuest()
        {
        }

        public FbQuest(string _tag, Item _reward, int _parameter)
        {
            Tag = _tag;
            Reward = _reward;
            Parameter = _parameter;
        }
    }

    /// <summary>
    /// Values are 0, 1, 1.5, 2 and 3; it is static, so it outlives the window.
    /// </summary>
    private static float questStage = 0;
    public static int QuestStage => (int) questStage;

    public static bool IsComplete => QuestStage == 3;

    public static event Action OnQuestComplete;

    private Action<int> onClick;

    protected override void Awake()
    {
        onClick += FBButtonPressed;
        
        // Unsubscribing first keeps the key from being registered twice.
        PlayerData.SerializationUnsubscribe("fbquest");
        PlayerData.SerializationSubscribe<JsonObject>("fbquest", OnSerialize, OnDeserialize, false);
    }

    private void OnDeserialize(Player player, JsonObject jsonObject)
    {
        questStage = JSONHelper.Get<float>(jsonObject, "questStage", 0);
    }
    
    private JsonObject OnSerialize(Player player) => new JsonObject {{"questStage", questStage}};

    private bool CheckReward(int _stage)
    {
        // Step 2 is ready only between 1 and 2, which means after the group visit set 1.5.
        return _stage == 1 && QuestStage == 0 && SocialManager.facebookLoggedIn ||
               _stage == 2 && questStage > 1 && questStage < 2 ||
               _stage == 3 && QuestStage == 2 && SocialManager.friends.Count >= questData[2].Parameter;
    }

    private bool IsRewardedStep(int _stage)
    {
        // The stage is 1-based, so stage 1 reads questData[0].
        return questData[_stage - 1].Reward.Count > 0;
    }

    private void GiveReward(Item reward)
    {
        // A zero reward does nothing, though the caller has already advanced the stage.
        if (reward.Count <= 0) return;
        
        // Effects of the added item are held back and replayed only when the player presses
        // collect.
        Player.Current.Items.EffectDelayBegin();
        
        Player.Current.Items.AddItem(reward, null, StatisticTag.Social, ProcessMethod.Provide);

        var stack = Player.Current.Items.EffectDelayEnd();

        Close();
        
        UIDialog.ShowQueued(Language.Get("fb_friendly"),
            new UIDialog.Label(Language.Get("gift_text")),
            new UIDialog.ItemList(new[] { reward }),
            new UIDialog.ButtonDefault(Language.Get("collect"), () =>
            {
                Player.Current.Items.EffectDelayExecute(stack);
                Open();
            }
            ));
    }

    public void FBButtonPressed(int FBType)
    {
        // Steps already done are ignored; 2 still passes at stage 1.5.
        if (FBType <= questStage) return;

        if (FBType == 1 && questStage < 1)
        {
            var isLogged = SocialManager.facebookLoggedIn;
            if (isLogged)
            {
                questStage = 1;
                GiveReward(questData[0].Reward);
            }
            else
            {
                SocialManager.FacebookLogin(Load);
            }
        }
        else if (FBType == 2 && questStage < 2)
        {
            // The first press records the visit and opens the group, falling back to the forum
            // link. The next press, from 1.5, gives the reward.
            if (questStage < 1.2f)
            {
                questStage = 1.5f;

                if (!SocialManager.TryOpenGroupFBApp())
                {
                    NativeTools.OpenURL(BundleManager.forumLink);
                }
            }
            else
            {
                questStage = 2;
                GiveReward(questData[1].Reward);
            }
        }
        else if (FBType == 3 && questStage < 3)
        {
            var friends = SocialManager.friends;
            if (friends.Count >= questData[2].Parameter)
            {
                questStage = 3;
                GiveReward(questData[2].Reward);
                OnQuestComplete?.Execute();
            }
            else
            {
                // Without enough friends, sends an app request and closes, leaving the stage as it
                // is.
                SocialManager.AppRequest();
                Close();
            }
        }
    }
    
    void OnApplicationFocus(bool hasFocus)
    {
        // Returning to the app, for example after the login or group visit, re-checks the steps.
        if (hasFocus && IsOpened)
        {
            Load();
        }
    }

    private string GetQuestName(int FBType)
    {
        if (CheckReward(FBType))
        {
            return TakeRewardTag.Localize();
        }

        return Language.Get(questData[FBType - 1].Tag, questData[FBType - 1].Parameter.ToString());
    }
    
    public void Load()
    {
        for (var i = 0; i < buttons.Length; i++)
        {
            var FBType = i + 1;
            // Ready steps without a reward are completed here. When step 1 completes this way, the
            // stage becomes 1, so button 0 shows as done and button 1 becomes the active one in
            // the same pass.
            if (CheckReward(FBType) && !IsRewardedStep(FBType))
            {
                FBButtonPressed(FBType);
            }

            // Only the button matching the truncated stage can be clicked; at 1.5, that is button
            // index 1.
            if (i == QuestStage)
            {
                buttons[i].Init(() => onClick?.Invoke(FBType), GetQuestName(FBType),
                    questData[i].Reward.Count, false);
            }
            else
            {
                buttons[i].Init(null, GetQuestName(FBType), 
                    questData[i].Reward.Count, FBType <= QuestStage);
            }
        }
    }

    public override void OnOpen()
    {
        infoHint.SetActive(false);

        // Added on every opening and removed in OnClose.
        infoButton.onClick.AddListener(() => SetHintVisible(!infoHint.activeSelf));
        
        Load();
        
        UpdateBanners();

        // The banner shows only when both banner data and its file are present.
        if (banners == null || myFile == null)
        {
            SetVisibleBanner(false);
        }
        else
        {
            SetVisibleBanner(true);   
        }
        
        base.OnOpen();
    }

    private void SetVisibleBanner(bool _visible)
    {
        bannerButton.transform.parent.gameObject.SetActive(_visible);
        // The close button goes with the banner, and the right title replaces them both.
        CloseButton.gameObject.SetActive(_visible);
        rightTitle.gameObject.SetActive(!_visible);
    }

    public override void OnClose()
    {
        infoButton.onClick.RemoveAllListeners();
        infoHint.SetActive(false);
        base.OnClose();
    }

    private void SetHintVisible(bool _visible)
    {
        infoHint.SetActive(_visible);
    }
}
