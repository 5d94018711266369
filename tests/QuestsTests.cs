using System.Linq;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Tutorial;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Item = Mimenia.SDK.Items.Item;
using Object = UnityEngine.Object;

public class QuestsTests : SceneTest
{
    const int Wheat = 3, Milk = 4;
    Player player;
    QuestsInterface window;
    UIActiveQuest bar;
    UIQuestNotification popup;
    GameObject giver;
    QuestData other;

    class Plain : TutorialBase
    {
    }

    class Wait : TutorialAction
    {
    }

    static QuestLogic Goal(int _id, int _count, bool _spent = false) => new QuestLogic { id = _id, Count = _count, CountSpent = _spent };

    static QuestActions Act(params QuestLogic[] _goals) => new QuestActions { AllObjectives = _goals.ToList(), Rewards = { new Item(Scene.Coins, 10) } };

    QuestData Quest(int _id, params QuestActions[] _acts)
    {
        var quest = ScriptableObject.CreateInstance<QuestData>();
        quest.id = _id;
        quest.Title = "quest" + _id;
        quest.icon = new Sprite();
        quest.GiverPrefab = giver;
        quest.Order.AllActs.AddRange(_acts);
        return quest;
    }

    /// <summary>The scene with the quest window, bar and pop-up; the player loads _save's quest part.</summary>
    void Build(string _save, params QuestData[] _line)
    {
        Scene.Database(Scene.Item(Wheat, "wheat", ItemCategory.Crop), Scene.Item(Milk, "milk", ItemCategory.AnimalProduct));
        player = Scene.Player();
        player.Quests.AllQuests.Add(new PlayerQuests.QuestList { Quests = _line.ToList() });
        if (other)
            player.Quests.AllQuests.Add(new PlayerQuests.QuestList { Quests = { other } });
        Scene.Add<GameCamera>();
        window = Scene.Window<QuestsInterface>();
        Scene.ListOf<QuestLine>(Scene.Get<GUIList>(window, "questItem"));
        Scene.ListOf<ItemPrefab>(Scene.Get<GUIList>(window, "rewardsItem"));
        Scene.Go("label", Button("takeRewardButton").transform, typeof(Text));
        bar = Scene.Add<UIActiveQuest>();
        Scene.ListOf<UiActiveQuestButton>(Scene.Get<GUIList>(bar, "questGuiList"));
        popup = Scene.Add<UIQuestNotification>();
        PlayerPrefs.SetString("data_0", "{\"qs\":" + _save + "}");
        Scene.Start();
    }

    GameObject Giver()
    {
        return giver = Scene.Go("giver", Scene.Assets.transform, typeof(RectTransform), typeof(Image));
    }

    Button Button(string _field) => Scene.Get<Button>(window, _field);

    void Add(int _id, int _count) => player.Items.AddItem(_id, _count, null, StatisticTag.NONE, ProcessMethod.NoCheck);

    UiActiveQuestButton[] Bar => Scene.Get<GUIList>(bar, "questGuiList").entries.Where(_e => _e.gameObject.activeSelf).Cast<UiActiveQuestButton>().ToArray();

    QuestLine[] Lines => Scene.Get<GUIList>(window, "questItem").entries.Where(_e => _e.gameObject.activeSelf).Cast<QuestLine>().ToArray();

    static bool Shown(Component _c, string _marker) => (Scene.Get<Object>(_c, _marker) as Component)?.gameObject.activeSelf ?? Scene.Get<GameObject>(_c, _marker).activeSelf;

    [Fact]
    public void QuestWindowShowsObjectivesAndGrantsTheRewardOnlyWhenAllAreDone()
    {
        Giver();
        var quest = Quest(1, Act(Goal(Wheat, 5), Goal(Milk, 1)));
        Build("{\"q\":[{\"id\":1,\"a\":0}]}", quest);
        Add(Wheat, 3);

        QuestsInterface.Show(quest.Order);
        Host.Run(0.5f);

        Assert.Equal("quest1", Scene.Text(window, "titleText").text);
        Assert.Equal(2, Lines.Length);
        Assert.Equal("3 / 5", Scene.Text(Lines[0], "itemProgress").text);
        Assert.True(Scene.Text(Lines[0], "itemProgress").enabled);
        Assert.False(Scene.Text(Lines[1], "itemProgress").enabled);
        Assert.True(Scene.Get<Button>(Lines[0], "infoButton").gameObject.activeSelf);
        Assert.Equal("Ok", Button("takeRewardButton").GetComponentInChildren<Text>().text);
        Assert.Single(Scene.Get<GUIList>(window, "rewardsItem").entries);
        Assert.NotNull(Scene.Get<MobPrefabPool>(window, "mobPool").CurrentPrefab);
        Button("takeRewardButton").onClick.Invoke();
        Assert.False(window.IsOpened);
        Assert.False(quest.Order.IsComplete);

        Add(Wheat, 2);
        Add(Milk, 1);
        QuestsInterface.Show(quest.Order);
        Host.Run(0.5f);
        Assert.Equal("Take reward", Button("takeRewardButton").GetComponentInChildren<Text>().text);
        Assert.True(Scene.Get<Image>(Lines[0], "okImage").enabled);
        Assert.Equal(Scene.Get<Color>(Lines[0], "GoodColor"), Scene.Text(Lines[0], "itemProgress").color);
        Button("takeRewardButton").onClick.Invoke();

        Assert.Equal(10, player.Items.ItemCount(Scene.Coins));
        Assert.True(quest.Order.IsComplete);
    }

    [Fact]
    public void TwoActQuestShowsTheActsBegunSoFarAndAdvancesActByAct()
    {
        var (first, second) = (Act(Goal(Wheat, 2)), Act(Goal(Milk, 2, true)));
        first.Rewards[0] = new Item(Scene.Coins, 5);
        second.Rewards[0] = new Item(Scene.Gems, 1);
        var quest = Quest(1, first, second);
        Build("{\"q\":[{\"id\":1,\"a\":0}]}", quest);
        var label = Button("takeRewardButton").GetComponentInChildren<Text>(true);
        Add(Wheat, 2);
        Assert.True(Shown(Bar.Single(), "indicatorDone"));

        Scene.Get<Button>(Bar[0], "button").onClick.Invoke();
        Host.Run(0.5f);
        Assert.False(Shown(Lines.Single(), "divider"));
        Assert.Equal("Take reward", label.text);
        Button("takeRewardButton").onClick.Invoke();
        Assert.Equal(5, player.Items.ItemCount(Scene.Coins));

        Add(Milk, 4);
        QuestsInterface.Show(quest.Order);
        Host.Run(0.5f);
        Assert.Equal(new[] { true, false }, Lines.Select(_l => Shown(_l, "divider")));
        Assert.Equal("0 / 2", Scene.Text(Lines[1], "itemProgress").text);
        Assert.Equal("Ok", label.text);
        Button("takeRewardButton").onClick.Invoke();

        player.Items.RemoveItem(Milk, 2, null, StatisticTag.NONE);
        QuestsInterface.Show(quest.Order);
        Host.Run(0.5f);
        Button("takeRewardButton").onClick.Invoke();
        Assert.Equal(1, player.Items.ItemCount(Scene.Gems));
        Assert.True(quest.Order.IsComplete);
    }

    [Fact]
    public void InfoButtonClosesTheWindowsAndShowsWhereTheItemIsMade()
    {
        var quest = Quest(1, Act(Goal(Wheat, 5)));
        Build("{\"q\":[{\"id\":1,\"a\":0}]}", quest);
        var shop = Scene.Window<ShopWindow>();
        QuestsInterface.Show(quest.Order);
        Host.Run(0.5f);

        Scene.Get<Button>(Lines[0], "infoButton").onClick.Invoke();

        Assert.False(window.IsOpened);
        Assert.True(shop.IsOpened);
    }

    [Fact]
    public void ActiveQuestBarListsBegunQuestsOpensTheWindowAndHidesWhileWindowsAreOpen()
    {
        var quest = Quest(1, Act(Goal(Wheat, 5)));
        Build("{\"q\":[{\"id\":1,\"a\":0}]}", quest);
        var list = Scene.Get<GUIList>(bar, "questGuiList").gameObject;
        var shop = Scene.Window<WindowBase>();

        Assert.Same(quest.Order, Bar.Single().QuestActionsOrder);
        Scene.Get<Button>(Bar[0], "button").onClick.Invoke();
        Assert.True(window.IsOpened);
        Assert.False(list.activeSelf);
        shop.Open();
        window.Close();
        Assert.False(list.activeSelf);
        shop.Close();
        Assert.True(list.activeSelf);
    }

    [Fact]
    public void PendingQuestPopUpShowsTheGiverAndATapBeginsTheQuest()
    {
        Giver();
        var quest = Quest(1, Act(Goal(Wheat, 5)));
        Build("{}", quest);
        var panel = popup.Panel.gameObject;
        Assert.Null(popup.Quest);
        Host.Run(1.1f);
        Assert.Same(quest, popup.Quest);
        Assert.True(panel.activeSelf);
        window.Open();
        Assert.False(panel.activeSelf);
        window.Close();
        Assert.True(panel.activeSelf);

        Host.Tap(popup.Panel.CurrentPrefab.transform.position);

        Assert.Null(popup.Panel.CurrentPrefab);
        Assert.Null(popup.Quest);
        Assert.Same(quest.Order, Bar.Single().QuestActionsOrder);
    }

    [Fact]
    public void QuestWindowStepOpensTheWindowLetsFarmTapsThroughAndCompletesWhenItClosesWithoutGrantingTheReward()
    {
        var act = Act(Goal(Wheat, 5));
        act.Stages.Add(new QuestActionQuestWindow());
        var quest = Quest(1, act);
        Build("{\"p\":[1]}", quest);
        Add(Wheat, 5);

        var (shed, spot) = (ScriptableObject.CreateInstance<EntityData>(), new Vector3(5, 0, 0));
        shed.prefab = Scene.Go("shed", Scene.Assets.transform);
        var tapped = false;
        EntityBase.Create(shed, spot, null, player.Entities).GetData<ComponentMapObjectData>().OnSelectFirst += _c => tapped = true;

        player.Quests.QuestPendingBegin();
        Assert.True(window.IsOpened);
        Assert.False(act.IsConditionalStage);
        Host.Tap(Scene.ScreenPoint(spot));
        Assert.True(tapped);
        Host.Run(0.5f);
        Assert.Equal("Take reward", Button("takeRewardButton").GetComponentInChildren<Text>().text);
        Button("takeRewardButton").onClick.Invoke();

        Assert.True(act.IsConditionalStage);
        Assert.Equal(0, player.Items.ItemCount(Scene.Coins));
        Assert.Same(quest.Order, Bar.Single().QuestActionsOrder);
    }

    [Fact]
    public void QuestWindowStepOutsideAQuestWarnsAndCompletes()
    {
        Build("{}");
        var tutorial = new Plain { Stages = { new QuestActionQuestWindow() } };
        tutorial.Run();

        Assert.Null(tutorial.currentStage);
        Assert.False(window.IsOpened);
        Assert.Contains(Host.Logs, _l => _l.StartsWith("[Warning]"));
    }

    [Fact]
    public void PopUpStaysHiddenWhileDraggingIsOffAndShowsWhenAWindowCloses()
    {
        Giver();
        Build("{}", Quest(1, Act(Goal(Wheat, 5))));
        GameCamera.Allow(this, GameCamera.Restrictions.Drag, null);
        Host.Run(1.1f);
        Assert.NotNull(popup.Panel.CurrentPrefab);
        Assert.False(popup.Panel.gameObject.activeSelf);

        GameCamera.Disallow(this);
        window.Open();
        window.Close();

        Assert.True(popup.Panel.gameObject.activeSelf);
    }

    [Theory]
    [InlineData(QuestActions.QuestWindowStatus.Default, false, false)]
    [InlineData(QuestActions.QuestWindowStatus.Default, true, true)]
    [InlineData(QuestActions.QuestWindowStatus.ForcedHidden, true, false)]
    [InlineData(QuestActions.QuestWindowStatus.ForcedVisible, false, true)]
    public void BarListsAQuestByItsWindowStatusElseWhileItWaitsOnObjectives(QuestActions.QuestWindowStatus _status, bool _waiting, bool _listed)
    {
        var act = Act(Goal(Wheat, 5));
        act.WindowStatus = _status;
        if (!_waiting)
            act.Stages.Add(new Wait());
        Build("{\"p\":[1]}", Quest(1, act));
        Host.Run(5);

        player.Quests.QuestPendingBegin();

        Assert.Equal(_listed, Bar.Length == 1);
    }

    [Fact]
    public void BarMarksNewQuestsUntilClickedThenProgressReadinessAndCompletion()
    {
        other = Quest(2, Act(Goal(Wheat, 2, true)));
        var quest = Quest(1, Act(Goal(Milk, 2)));
        Build("{\"p\":[1,2]}", quest);
        Host.Run(5);
        player.Quests.QuestPendingBegin();
        Assert.True(Shown(Bar.Single(), "indicatorNew"));
        Scene.Get<Button>(Bar[0], "button").onClick.Invoke();
        window.Close();

        player.Quests.QuestPendingBegin();
        var (first, second) = (Bar[0], Bar[1]);
        Assert.False(Shown(first, "indicatorNew"));
        Assert.True(Shown(second, "indicatorNew"));

        Add(Milk, 1);
        Assert.True(Shown(first, "indicatorUpdate"));
        Assert.False(Shown(first, "indicatorReady"));
        Assert.False(Shown(first, "indicatorDone"));
        Add(Milk, 1);
        Assert.True(Shown(first, "indicatorDone"));

        Add(Wheat, 2);
        Assert.True(Shown(second, "indicatorReady"));
        Assert.False(Shown(second, "indicatorDone"));
        player.Items.RemoveItem(Wheat, 2, null, StatisticTag.NONE);
        Assert.True(Shown(second, "indicatorDone"));
        Assert.False(Shown(second, "indicatorReady"));
    }

    [Fact]
    public void RewardTakesConsumedItemsMovesToTheNextActAndCompletionHidesTheButtonAndPendsTheNextQuest()
    {
        var goal = Goal(Wheat, 2);
        goal.Consume = true;
        var quest = Quest(1, Act(goal, Goal(Milk, 1)), Act(Goal(Milk, 2)));
        var next = Quest(2, Act(Goal(Milk, 3)));
        Build("{\"q\":[{\"id\":1,\"a\":0}]}", quest, next);
        Add(Wheat, 2);
        player.Quests.GetReward(quest.Order);
        Assert.Equal(0, player.Items.ItemCount(Scene.Coins));

        Add(Milk, 1);
        player.Quests.GetReward(quest.Order);
        Assert.Equal(0, player.Items.ItemCount(Wheat));
        Assert.Equal(1, player.Items.ItemCount(Milk));
        Assert.Equal(10, player.Items.ItemCount(Scene.Coins));
        Assert.Same(quest.Order.Acts[1], quest.Order.Active);
        Assert.Same(quest.Order, Bar.Single().QuestActionsOrder);

        Add(Milk, 1);
        player.Quests.GetReward(quest.Order);
        Assert.Equal("HideAnimation", Bar.Single().anim.CurrentClip);
        Host.Run(3.5f);
        Assert.Empty(Bar);
        Assert.Same(next, popup.Quest);
    }

    [Fact]
    public void SaveKeepsTheActiveActItsSpentCountsAndThePendingQuest()
    {
        var quest = Quest(1, Act(Goal(Wheat, 1)), Act(Goal(Milk, 3, true)));
        var next = Quest(2, Act(Goal(Milk, 1)));
        Build("{\"p\":[1]}", quest, next);
        player.Quests.QuestPendingBegin();
        Add(Wheat, 1);
        player.Quests.GetReward(quest.Order);
        Add(Milk, 2);
        player.Items.RemoveItem(Milk, 2, null, StatisticTag.NONE);
        player.Save();

        player.LoadLocal();

        Assert.Same(quest.Order.Acts[1], quest.Order.Active);
        Assert.Equal(2, quest.Order.Active.GetObjectives()[0].Progress);
        Add(Milk, 1);
        player.Items.RemoveItem(Milk, 1, null, StatisticTag.NONE);
        player.Quests.GetReward(quest.Order);
        player.LoadLocal();
        Host.Run(3.5f);
        Assert.True(quest.Order.IsComplete);
        Assert.Empty(Bar);
        player.Quests.QuestPendingBegin();
        Assert.Same(next.Order, Bar.Single().QuestActionsOrder);
    }
}
