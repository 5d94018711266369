/*
 * Scene tests for the social features: the settings window, the frame-rate buttons, the friends
 * list with its pooled scroll panel, the visited-friend card, the level-up window and the
 * three-step Facebook quest. Private helpers read and click components by field name, pump
 * Host.Step until a condition holds, and build windows with their lists, prefabs and boxes wired
 * up. Tests that need the game server run inside WithServer. WithServer starts GameServer on a
 * free loopback port, points GAME_SERVER_URL at it, and stops the server and clears the variable
 * afterwards, even when the test throws.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Mimenia.SDK;
using Mimenia.SDK.Config;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.SocialPlatforms;
using Mimenia.SDK.Tools;
using Services;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class SocialTests : SceneTest
{
    /// <summary>
    /// Reads the named field of _owner through Scene.Get and casts it to T. Click, Txt, Ok and the
    /// tests use it to reach buttons, texts and images by field name.
    /// </summary>
    private static T G<T>(object _owner, string _field) => Scene.Get<T>(_owner, _field);

    private static void Click(object _owner, string _field) => G<Button>(_owner, _field).onClick.Invoke();

    private static string Txt(object _owner, string _field) => G<Text>(_owner, _field).text;

    private static bool Shown(Component _c) => _c.gameObject.activeSelf;

    /// <summary>
    /// A language toggle counts as selected when its okImage is enabled.
    /// </summary>
    private static bool Ok(Component _lang) => G<Image>(_lang, "okImage").enabled;

    /// <summary>
    /// Steps the host at most 500 times with a 10 ms sleep each, so it waits about 5 s at most, and
    /// stops early once _done holds. The final assert turns a timeout into a test failure instead
    /// of a silent pass.
    /// </summary>
    private static void Until(Func<bool> _done)
    {
        for (var i = 0; i < 500 && !_done(); i++)
        {
            Host.Step();
            Thread.Sleep(10);
        }
        Assert.True(_done());
    }

    private static void WithServer(Action _test)
    {
        // Binding to port 0 lets the OS pick a free port, which is read back and released before
        // GameServer.Start uses it.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        GameServer.Start(port);
        // The finally block clears this variable again, so later tests do not reach a stopped
        // server.
        Environment.SetEnvironmentVariable("GAME_SERVER_URL", $"http://127.0.0.1:{port}/");
        try
        {
            _test();
        }
        finally
        {
            GameServer.Stop();
            Environment.SetEnvironmentVariable("GAME_SERVER_URL", null);
        }
    }

    /// <summary>
    /// Creates an object with the given text component and a T locale receiver tagged "collect".
    /// The settings test reads these labels to see which language is active.
    /// </summary>
    private static GameObject Label<T>(Type _text) where T : LanguageReciever
    {
        var go = Scene.Go("label", null, _text);
        Scene.Set(go.AddComponent<T>(), "_tag", "collect");
        return go;
    }

    [Fact]
    public void SettingsWindowSwitchesSoundLanguageAndFacebookAndOpensLinks()
    {
        // Starting in RU means the first assertion expects the RU toggle to be selected and the
        // label to show the RU text.
        PlayerPrefs.SetString("lang", "RU");
        var s = Scene.Window<UISettingsInterface>();
        Scene.Window<UISystemInfo>();
        // Button components are added here so the test can invoke onClick. The ModeSwitcher on
        // facebookButton exposes the Mode that the test reads later.
        foreach (var f in new[] { "soundButton", "musicButton", "facebookButton" }) G<Component>(s, f).gameObject.AddComponent<Button>();
        G<Button>(s, "facebookButton").gameObject.AddComponent<ModeSwitcher>();
        Scene.Set(s, "helpEMail", "help@studio.example");
        // Adds the EN and RU toggles under languagePanel with myLanguage set; langs[0] is EN and
        // langs[1] is RU.
        var langs = new[] { LanguageCode.EN, LanguageCode.RU }.Select(_c => Scene.Set(Scene.Add<LanguageToggleButton>(G<GameObject>(s, "languagePanel").transform), "myLanguage", _c)).ToArray();
        foreach (var lang in langs) lang.gameObject.AddComponent<Button>();
        var label = Label<UILocale>(typeof(Text)).GetComponent<Text>();
        var mesh = Label<TextMeshLocale>(typeof(TextMesh)).GetComponent<TextMesh>();
        var player = Scene.Begin();
        player.Save();

        UISettingsInterface.Show();
        Assert.Equal((false, true, "Забрать"), (Ok(langs[0]), Ok(langs[1]), label.text));
        // The label stays inactive during the switch to EN, so the later "Collect" check covers a
        // label that missed the change while it was hidden.
        label.gameObject.SetActive(false);
        var toggles = new[] { G<SpriteToggle>(s, "soundButton"), G<SpriteToggle>(s, "musicButton") };
        foreach (var toggle in toggles) toggle.GetComponent<Button>().onClick.Invoke();
        langs[0].GetComponent<Button>().onClick.Invoke();
        // The clicks fill NativeTools.OpenedURLs in order: forum [0], privacy [1], mailto [2]. The
        // infoButton click is checked through UISystemInfo's infoText.
        foreach (var button in new[] { "forumButton", "policyButton", "helpButton", "infoButton" }) Click(s, button);
        label.gameObject.SetActive(true);

        Assert.False(SoundManager.sfx || SoundManager.music || toggles[0].Active || toggles[1].Active);
        Assert.Equal(("En", true, false), (Txt(langs[0], "activeText"), Ok(langs[0]), Ok(langs[1])));
        Assert.Equal((LanguageCode.EN, "Collect", "Collect"), (Language.CurrentLanguage, label.text, mesh.text));
        Assert.Equal(BundleManager.forumLink, NativeTools.OpenedURLs[0]);
        Assert.Contains("privacy", NativeTools.OpenedURLs[1]);
        // The mail is compared after unescaping. The subject names the player's UserId, and the
        // body holds the two localized report lines, CurrentBundle.fullInfo and the saved data_0
        // string, separated by CRLF runs.
        Assert.Equal($"mailto:help@studio.example?subject=help to {player.UserId}&body={"report_write".Localize()}\r\n\r\n\r\n{"report_not_erase".Localize()}\r\n\r\n"
            + $"{CurrentBundle.fullInfo}\r\n\r\n{PlayerPrefs.GetString("data_0")}\r\n", Uri.UnescapeDataString(NativeTools.OpenedURLs[2]));
        Assert.Equal(CurrentBundle.fullInfo, Txt(GUIManager.Instance.GetWindow<UISystemInfo>(), "infoText"));

        var fb = G<Button>(s, "facebookButton").GetComponent<ModeSwitcher>();
        // The first click logs in, closes the settings window and sets the switcher to mode 1.
        // After reopening, a second click logs out and sets mode 0.
        Click(s, "facebookButton");
        Assert.Equal((true, false, 1), (SignIn.LoggedIn, s.IsOpened, fb.Mode));
        UISettingsInterface.Show();
        Click(s, "facebookButton");
        Assert.Equal((false, 0), (SignIn.LoggedIn, fb.Mode));
    }

    [Fact]
    public void FrameRateButtonsSetTheTargetAndMoveTheTick()
    {
        Scene.Add<GameCamera>();
        // Three buttons target 30, 60 and -1 fps. Clicking the 60 one sets
        // Application.targetFrameRate and shows only that button's ActiveMark.
        var buttons = new[] { 30, 60, -1 }.Select(_fps => Scene.Set(Scene.Add<FPSSetButton>(), "TargetFPS", _fps)).ToArray();
        Scene.Start();

        buttons[1].Button.onClick.Invoke();

        Assert.Equal(60, Application.targetFrameRate);
        Assert.Equal(new[] { false, true, false }, buttons.Select(_b => Shown(_b.ActiveMark)));
    }

    private static UIFriendsInterface Friends(params string[] _ids)
    {
        // Each id becomes a friend whose name equals the id and whose level is 7; the card test
        // expects that level as "7".
        foreach (var id in _ids) SignIn.Friends.Add(new SignIn.Friend(id, id, 7));
        Scene.Add<SocialManager>();
        var w = Scene.Window<UIFriendsInterface>();
        var list = G<PooledScrollPanel>(w, "friendsList");
        // A 300x400 view and an 80-high icon prefab give the pooled list known sizes, so the row
        // positions asserted later can be worked out by hand.
        var view = Scene.Go("view", list.transform, typeof(RectTransform), typeof(ScrollRect));
        ((RectTransform)view.transform).sizeDelta = new Vector2(300, 400);
        list.Scroller = view.GetComponent<ScrollRect>();
        list.Scroller.content = (RectTransform)Scene.Go("content", view.transform, typeof(RectTransform)).transform;
        var icon = Scene.Go("icon", Scene.Assets.transform, typeof(RectTransform)).AddComponent<FriendsIcon>();
        Scene.Wire(icon);
        ((RectTransform)icon.transform).sizeDelta = new Vector2(300, 80);
        list.ElementPrefab = icon.gameObject;
        Scene.Set(list, "IsAsset", true);
        return w;
    }

    [Fact]
    public void FriendsWindowListsFriendsAndChecksTheirProfilesOnTheServer() => WithServer(() =>
    {
        // Only "a" has a profile on the server, so after the check only a's icon shows its
        // loadedMark.
        GameServer.Profiles["a"] = "{}";
        var w = Friends("a", "b");
        var player = Scene.Begin();

        UIFriendsInterface.Show();
        Click(w, "facebookButton");
        // The checkProfiles coroutine field going null marks the end of the server checks.
        Until(() => G<Coroutine>(w, "checkProfiles") == null);

        Assert.Equal(new[] { ("a", true), ("b", false) }, w.GetComponentsInChildren<FriendsIcon>().Select(_i => (Txt(_i, "nameText"), G<GameObject>(_i, "loadedMark").activeSelf)));
        // After the profile check, a second facebookButton click leads to exactly one app request.
        Click(w, "facebookButton");
        Assert.Equal(1, SignIn.AppRequests);

        // Ten rows of 80 in a view of 400, one spare row each side: a jump, a removal, an empty list.
        var list = G<PooledScrollPanel>(w, "friendsList");
        var ten = Enumerable.Range(0, 10).Select(_i => new SocialManager.SocialData { id = "f" + _i, name = "f" + _i }).ToArray();
        // Lists the visible icons as name:y, sorted as strings, which orders them by name; with no
        // icons it returns an empty string.
        string Rows() => string.Join(" ", w.GetComponentsInChildren<FriendsIcon>().Select(_i => Txt(_i, "nameText") + ":" + _i.transform.localPosition.y).OrderBy(_r => _r));
        list.ViewSizeOffsets = Vector2.one;
        list.Set(ten);
        list.ScrollTo(5);
        // Row i sits at y = -(80*i + 40), so f5 is at -440. From row 5 the 400-high view holds f5
        // to f9, the spare row before it adds f4, and there is no row after f9.
        Assert.Equal("f4:-360 f5:-440 f6:-520 f7:-600 f8:-680 f9:-760", Rows());
        list.Remove(ten[7]);
        // Removing f7 moves f8 and f9 up one row (f8 from -680 to -600), and the content shrinks
        // to 9 rows × 80 = 720.
        Assert.Equal((720f, "f4:-360 f5:-440 f6:-520 f8:-600 f9:-680"), (list.Scroller.content.rect.height, Rows()));
        list.Set(new SocialManager.SocialData[0]);
        Assert.Equal((0f, ""), (list.Scroller.content.rect.height, Rows()));
        // Rows queued one a frame, the list cleared before the next frame and before the checks end.
        list.ShowTimeout = 0;
        list.Set(ten);
        list.Clear();
        Until(() => G<Coroutine>(w, "checkProfiles") == null);
        // Making the same player active again closes the friends window.
        Player.SetActive(player);
        Assert.False(w.IsOpened);
    });

    [Fact]
    public void VisitedFriendCardShowsTheFriendAndClosesAtHome() => WithServer(() =>
    {
        GameServer.Profiles["a"] = "{}";
        SignIn.LoggedIn = true;
        Friends("a");
        var card = Scene.Window<UILikeInterface>();
        var player = Scene.Begin();

        // The card opens only after the friend's profile has loaded from the server, so the test
        // polls for it.
        Player.LoadFriend("a");
        Until(() => card.IsOpened);

        var noImage = G<Image>(card, "noImage");
        // The name and the level come from the friend added by Friends. The noImage placeholder
        // shows until the picture arrives.
        Assert.Equal(("a", "7", true), (Txt(card, "name"), Txt(card, "level"), Shown(noImage)));
        // One more step is enough to load the picture texture and hide the placeholder.
        Host.Step();
        Assert.True(G<RawImage>(card, "image").texture && !Shown(noImage));
        // Loading the local save again closes the card and makes the player's own save active.
        player.LoadLocal();
        Assert.Equal((false, player), (card.IsOpened, Player.Active));
    });

    [Fact]
    public void ProfileCheckNeedsAnAnswerAndAVisitAValidSave() => WithServer(() =>
    {
        // "b" answers with an empty string, "c" with malformed JSON, and "a" has no entry at all.
        GameServer.Profiles["b"] = "";
        GameServer.Profiles["c"] = "{bad";
        SignIn.LoggedIn = true;
        var w = Friends("a", "b", "c");
        Scene.Begin();

        UIFriendsInterface.Show();
        Until(() => G<Coroutine>(w, "checkProfiles") == null);
        Player.LoadFriend("a");
        Player.LoadFriend("c");
        // Both visits fail and each logs an "is not loaded" line, so the test waits for two such
        // lines.
        Until(() => Host.Logs.Count(_l => _l.Contains("is not loaded")) == 2);

        // Only c ends with a lastLoadTime above zero: a has no profile and b's answer is empty.
        Assert.Equal(new[] { false, false, true }, SocialManager.friends.Select(_f => _f.lastLoadTime > 0));
        // After the failed visits the player's own save is still current and the friends window
        // stays open.
        Assert.True(Player.Active.IsCurrent() && w.IsOpened);
    });

    // Level 2 at 10 experience, level 3 at 20; 5 coins per level reached.
    private static UILevelUpInterface LevelUp()
    {
        var exp = Scene.Add<PlayerExperience>();
        exp.levels = new[] { 10, 20 };
        // The reward L*5 gives 10 coins at level 2 and 15 at level 3. Adding 25 experience reaches
        // both levels, for 25 coins in all.
        Scene.Set(exp, "reward", new[] { new ItemDynamic { id = Scene.Coins, Count = new Expression("L*5") } });
        var w = Scene.Window<UILevelUpInterface>();
        Scene.ListOf<ItemPrefab>(G<GUIList>(w, "newItemPanel"));
        Scene.ListOf<ItemPrefab>(G<GUIList>(w, "rewardItems"));
        // fbButton and checkBoxButton each get their own "…Box" parent, so the tests can check
        // whether a control is shown by reading its parent.
        foreach (var f in new[] { "fbButton", "checkBoxButton" }) G<Component>(w, f).transform.SetParent(Scene.Go(f + "Box", w.transform).transform, false);
        return w;
    }

    /// <summary>
    /// Returns the CountText of each shown entry in the named list.
    /// </summary>
    private static string[] Slots(Component _w, string _list) =>
        G<GUIList>(_w, _list).entries.Where(Shown).Select(_e => Txt(_e, "CountText")).ToArray();

    [Fact]
    public void LevelUpWindowOpensBehindOpenWindowsShowsRewardAndNewsAndShares()
    {
        SignIn.LoggedIn = true;
        var jam = Scene.Item(3, "jam", ItemCategory.Crop);
        jam.Level = 2;
        var barn = ScriptableObject.CreateInstance<EntityData>();
        // The jam item at level 2 and the barn pack at level 2 give two "New" slots at level 2.
        // The level-3 pack with Count 2 gives a single "+2" slot at level 3.
        barn.shopPacks = new[] { new EntityData.ShopPack { Level = 2 }, new EntityData.ShopPack { Level = 3, Count = 2 } };
        var w = LevelUp();
        var other = Scene.Window<WindowBase>();
        var player = Scene.Begin(jam);
        Scene.Set(ItemDatabase.instance, "entities", new[] { barn }.ToList());
        var effects = 0;
        // Sums the coin counts from ItemUpdatedEventEnd. The coins are already in the inventory at
        // 25 while this total grows only as each reward is taken: 0, then 10, then 25.
        player.Items.ItemUpdatedEventEnd += (_id, _count, _o, _type, _first) => effects += _id == Scene.Coins ? _count : 0;

        // With another window open, the level-up window stays closed; it opens once that window is
        // closed.
        other.Open();
        player.Items.AddItem(Scene.Exp, 25, null, StatisticTag.NONE);
        Assert.Equal((false, 25, 0), (w.IsOpened, player.Items.ItemCount(Scene.Coins), effects));
        other.Close();

        Assert.Equal(("Level 2!", "10"), (Txt(w, "levelText"), Slots(w, "rewardItems").Single()));
        Assert.Equal(new[] { "New", "New" }, Slots(w, "newItemPanel"));
        var share = G<CheckBoxButton>(w, "checkBoxButton");
        Assert.True(share.Active && Shown(share.transform.parent));
        // Taking the level-2 reward with sharing ticked posts level 2 once. The window then stays
        // open for level 3.
        Click(w, "takeButton");
        Assert.Equal((2, 10), (SignIn.PostedLevels.Single(), effects));
        Assert.Equal((true, "Level 3!", "+2"), (w.IsOpened, Txt(w, "levelText"), Slots(w, "newItemPanel").Single()));
        Click(w, "takeButton");
        Assert.Equal(25, effects);
    }

    [Fact]
    public void LoadedLevelIsNoLevelUpAndSharingNeedsLoginAndTheTick()
    {
        // Scene.Begin loads this save. After 7 more experience the player is at level 2 with no
        // level-up window, so a level that comes from the loaded save is not announced.
        PlayerPrefs.SetString("data_0", """{"it":{"st":[{"n":"barn","i":[{"n":0,"c":12}]}]}}""");
        var w = LevelUp();
        var player = Scene.Begin();
        player.Items.AddItem(Scene.Exp, 7, null, StatisticTag.NONE);
        Assert.Equal((2, false), (player.level, w.IsOpened));

        player.Items.AddItem(Scene.Exp, 1, null, StatisticTag.NONE);
        var share = G<CheckBoxButton>(w, "checkBoxButton");
        var box = share.transform.parent;
        // While logged out, the fb button's box is shown and the share box is hidden.
        Assert.Equal(("Level 3!", true, false), (Txt(w, "levelText"), Shown(G<Button>(w, "fbButton").transform.parent), Shown(box)));
        Click(w, "fbButton");
        Assert.True(share.Active && Shown(box));
        // Unticking the share box before closing means no level gets posted.
        share.OnPointerClick(null);
        Click(w, "closeButton");
        Assert.Empty(SignIn.PostedLevels);
    }

    // Steps: log in, the group page, two friends; each gives 10 coins.
    private static UISuperFriendly Friendly()
    {
        var w = Scene.Window<UISuperFriendly>();
        // FbQuest is a non-public nested type, so the three quests are built by reflection with id
        // "fb"+i, a reward of 10 coins and step index i.
        var type = typeof(UISuperFriendly).GetNestedType("FbQuest", BindingFlags.NonPublic);
        var quests = Array.CreateInstance(type, 3);
        for (var i = 0; i < 3; i++) quests.SetValue(Activator.CreateInstance(type, "fb" + i, new Item(Scene.Coins, 10), i), i);
        Scene.Set(w, "questData", quests);
        Scene.Set(w, "buttons", new int[3].Select(_i => Scene.Add<UISuperFriendlyButton>(w.transform)).ToArray());
        G<Button>(w, "bannerButton").transform.SetParent(Scene.Go("bannerBox", w.transform).transform, false);
        var list = Scene.Prefab<UIDialogItemList>();
        Scene.ListOf<ItemPrefab>(G<GUIList>(list, "items"));
        // The dialog parts (label, item list and default button) let UIDialog build the reward
        // dialog that Collect presses.
        Scene.Set(Scene.Window<UIDialog>(), "partPrefabs", new UIDialogPart[] { Scene.Prefab<UIDialogLabel>(), list, Scene.Prefab<UIDialogButtonDefault>() });
        return w;
    }

    private static void Press(UISuperFriendly _w, int _i) => Click(G<UISuperFriendlyButton[]>(_w, "buttons")[_i], "button");

    private static string Step(UISuperFriendly _w, int _i) => Txt(G<UISuperFriendlyButton[]>(_w, "buttons")[_i], "buttonText");

    /// <summary>
    /// Checks the reward dialog's title and takes the reward with its default button.
    /// </summary>
    private static void Collect()
    {
        var dialog = GUIManager.Instance.GetWindow<UIDialog>();
        Assert.Equal("Facebook friends", Txt(dialog, "titleText"));
        Click(dialog.GetComponentInChildren<UIDialogButtonDefault>(), "button");
    }

    /// <summary>
    /// The stage is read as a double because a half step is saved as .5, for example 1.5.
    /// </summary>
    private static double SavedStage() => JSONHelper.Parse(PlayerPrefs.GetString("data_0")).Get<JsonObject>("fbquest").Get<double>("questStage");

    [Fact]
    public void FacebookQuestsRewardEachStepThroughADialogAndSaveTheStage()
    {
        var w = Friendly();
        var player = Scene.Begin();

        w.Open();
        // The first press logs in and turns the button into "Take reward". The second press closes
        // the window and opens the reward dialog.
        Press(w, 0);
        Assert.Equal((true, "Take reward"), (SignIn.LoggedIn, Step(w, 0)));
        Press(w, 0);
        Assert.False(w.IsOpened);
        Collect();
        Press(w, 1);
        Assert.Equal(1, SignIn.GroupPageOpens);
        // The group-page reward becomes available only after the app regains focus.
        Host.SetFocus(true);
        Assert.Equal("Take reward", Step(w, 1));
        Press(w, 1);
        Collect();
        Press(w, 2);
        // With no friends, the third step sends an app request and closes the window. After two
        // friends are added and fetched, the step pays out.
        Assert.Equal((1, false), (SignIn.AppRequests, w.IsOpened));
        foreach (var id in "ab") SignIn.Friends.Add(new SignIn.Friend(id + "", "", 1));
        SocialManager.GetFriends();
        w.Open();
        Press(w, 2);
        Collect();

        Assert.True(UISuperFriendly.IsComplete && w.IsOpened);
        // Three steps × 10 coins = 30, and stage 3 is saved.
        Assert.Equal(30, player.Items.ItemCount(Scene.Coins));
        player.Save();
        Assert.Equal(3, SavedStage());
    }

    [Fact]
    public void QuestHalfStepIsSavedAndLaterStepsWaitTheirTurn()
    {
        SignIn.LoggedIn = true;
        SignIn.GroupPageAvailable = false;
        PlayerPrefs.SetString("data_0", "{\"fbquest\":{\"questStage\":1}}");
        var w = Friendly();
        var player = Scene.Begin();

        w.Open();
        // With the stage at 1, pressing step 2 or step 0 does nothing: no app request, no change
        // of stage and no coins.
        Press(w, 2);
        Press(w, 0);
        Assert.Equal((0, 1, 0), (SignIn.AppRequests, UISuperFriendly.QuestStage, player.Items.ItemCount(Scene.Coins)));
        // With the group page unavailable, step 1 opens the forum link instead.
        Press(w, 1);
        Assert.Equal(BundleManager.forumLink, NativeTools.OpenedURLs.Single());
        player.Save();
        // The half step is saved as 1.5. Reopening the window shows stage 1 with step 1 ready for
        // its reward.
        Assert.Equal(1.5, SavedStage());
        w.Close();
        w.Open();
        Assert.Equal((1, "Take reward"), (UISuperFriendly.QuestStage, Step(w, 1)));
    }
}
