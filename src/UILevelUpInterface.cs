/*
 * Opens a level-up window on each level-up event, queued through the GUI manager. It fills in the
 * level's basic reward, then the new entities, unlocked entities, recipes and capacity increases.
 * Closing posts the level-up to Facebook when the share box is checked, clears the news panel and
 * applies reward effects. While the window is enabled, a camera permission is held for its own
 * object. The Facebook row shows a login button when logged out and a checked share box when
 * logged in, and only when the player allows Facebook.
 */
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.SocialPlatforms;
using UnityEngine;
using UnityEngine.UI;

public class UILevelUpInterface : WindowBase
{
    [SerializeField] private Button closeButton;
    [SerializeField] private Button takeButton;
    [SerializeField] private Button fbButton;
    [SerializeField] private CheckBoxButton checkBoxButton;
    [SerializeField] private GUIList newItemPanel;
    [SerializeField] private Text levelText;
    [SerializeField] private GUIList rewardItems;

    private const string levelUpTag = "new_level";
    /// <summary>
    /// Static so that the level set by Init is still there when ShareWithFriend runs on close.
    /// </summary>
    private static int _currentLevel;

    protected override void Awake()
    {
        base.Awake();

        fbButton.onClick.AddListener(() =>
        {
            if (SocialManager.facebookLoggedIn == false)
            {
                // After login the row is rearranged, so the share box appears checked.
                SocialManager.FacebookLogin(AdjustFacebookButton);
            }
        });

        closeButton.onClick.AddListener(() =>
        {
            Close();
        });
        // The take and close buttons both only close the window; reward effects are applied in
        // OnClose.
        takeButton.onClick.AddListener(Close);
        PlayerExperience.LevelUpEvent += OpenLevelUpWindow;
    }

    private void OpenLevelUpWindow(int _lvl)
    {
        // Open and Init run together inside the queued call, and the level reaches Init through
        // the closure.
        GUIManager.Instance.CallInQueue(() =>
        {
            Open();
            Init(_lvl);
        });
    }

    private void AdjustFacebookButton()
    {
        var fbLogged = SocialManager.facebookLoggedIn;
        fbButton.transform.parent.gameObject.SetActive(!fbLogged && Player.FBAvailible);
        checkBoxButton.transform.parent.gameObject.SetActive(fbLogged && Player.FBAvailible);
        // The share box starts checked whenever it is shown, which happens only when logged in
        // with Facebook available.
        checkBoxButton.Active = fbLogged && Player.FBAvailible;
    }

    private void OnEnable()
    {
        GameCamera.Allow(this, GameCamera.Restrictions.None, null, new[] { gameObject });
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        GameCamera.Disallow(this);
    }

    private void Init(int _level)
    {
        _currentLevel = _level;
        // rewardItems is cleared before refilling, while newItemPanel is cleared on close instead.
        rewardItems.Clear();
        var reward = PlayerExperience.BasicReward(_currentLevel);
        var rewItent = 0;
        foreach (var item in reward)
        {
            // Items with zero or negative counts are skipped, and rewItent advances only for shown
            // items, so the slots stay contiguous.
            if (item.Count <= 0)
            {
                continue;
            }
            var prefab = rewardItems.GetItem<ItemPrefab>(rewItent);
            prefab.Init(item);
            rewItent++;
        }

        AdjustFacebookButton();

        var newsReport = EntityDatabase.GetNews(_currentLevel);
        var newEnteties = newsReport.NewEntities;
        var newRece = newsReport.NewReceipes;
        var newCapacity = newsReport.IncreasedCapacity;

        // A single running index fills newItemPanel across all four groups in order: new entities,
        // unlocked entities, recipes, capacity.
        var newItem = 0;
        foreach (var entity in newEnteties)
        {
            var prefab = newItemPanel.GetItem<ItemPrefab>(newItem);
            prefab.Init(entity, "New");
            prefab.CountTextSize = 20;
            newItem++;
        }

        foreach (var entity in newsReport.Unlocked)
        {
            var prefab = newItemPanel.GetItem<ItemPrefab>(newItem);
            prefab.Init(entity.EntityData, "New");
            prefab.CountTextSize = 20;
            newItem++;
        }

        foreach (var itemData in newRece)
        {
            // Currency recipes and recipes with no category are not listed.
            if (itemData.Category == ItemCategory.Currency || itemData.Category == ItemCategory.None)
            {
                continue;
            }
            var prefab = newItemPanel.GetItem<ItemPrefab>(newItem);
            prefab.Init(itemData, "New");
            prefab.CountTextSize = 20;
            newItem++;
        }

        foreach (var newsReportEntityCapacity in newCapacity)
        {
            var prefab = newItemPanel.GetItem<ItemPrefab>(newItem);
            // Capacity rows show the increase as plus its count, for example +2, in a larger text
            // size.
            prefab.Init(newsReportEntityCapacity.Entity, "+" + newsReportEntityCapacity.Count);
            prefab.CountTextSize = 25;
            newItem++;
        }

        var levelString = _currentLevel.ToString();
        // The localized new_level text is formatted with the level number as its argument.
        var _levelText = Language.Get(levelUpTag, levelString);
        levelText.text = _levelText;
    }

    public void ShareWithFriend()
    {
        // Posts only when the box is checked; the user can still uncheck it before closing.
        if (checkBoxButton.Active)
        {
            SocialManager.FacebookPostLevelUp(_currentLevel);
        }
    }

    public override void OnOpen()
    {
    }
    public override void OnClose()
    {
        // Sharing happens before the panel is cleared, using the level stored by Init.
        ShareWithFriend();
        newItemPanel.Clear();
        PlayerExperience.ApplyRewardEffects();
    }
}
