/*
 * Drives GUI and scene helper components through a simulated host and asserts what each shows,
 * when, and what it restores. The tests cover the soaring notice, fireworks, orientation
 * switching, localized labels, pressable buttons, additive scene loading, character prefabs,
 * area-driven mode switching and tiled layouts. Each test builds its objects with the shared Scene
 * helpers, calls Scene.Start, and then advances time with Host.Run or Host.Step between
 * assertions. Timing assertions bracket a threshold from both sides, so a change in a delay or
 * duration shows up as a failed check.
 */
using System.Linq;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Tools;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Mode = Mimenia.SDK.Tools.OrientationModifierType;

public class InterfaceTests : SceneTest
{
    /// <summary>
    /// Creates the notice before Scene.Start so the configured delay is already set when the
    /// component starts.
    /// </summary>
    private static SoaringText Soaring(float _delay)
    {
        var soaring = Scene.Add<SoaringText>();
        soaring.delay = _delay;
        return soaring;
    }

    [Fact]
    public void SoaringNoticeShowsLevelFadesAfterDelayAndHides()
    {
        var soaring = Soaring(1f);
        Scene.Start();
        var text = Scene.Text(soaring, "text");
        var scale = Scene.Get<TweenScale>(soaring, "scaleTweener");
        // Sets a wrong colour and a zero scale first, so the next assertion proves that Show
        // resets both and is not just reading defaults.
        text.color = Color.red;
        text.transform.localScale = Vector3.zero;

        SoaringText.Show(7, 0.5f);
        Assert.Equal(("Level 7 needed", Color.white, Vector3.one), (text.text, text.color, text.transform.localScale));
        // 0.9 s is still before the 1 s delay, so the scale tween must not have begun yet; the
        // next 0.2 s (1.1 s in total) crosses the delay and it must have begun.
        Host.Run(0.9f);
        Assert.False(scale.enabled);
        Host.Run(0.2f);
        Assert.True(scale.enabled);
        // By 1.7 s in total the notice must have fully hidden itself.
        Host.Run(0.6f);
        Assert.False(soaring.IsActive());
    }

    [Fact]
    public void SoaringNoticeFadesAfterCameraClickAndHidesWhenWindowOpens()
    {
        Scene.Add<GameCamera>();
        var window = Scene.Window<WindowBase>();
        // A 100 s delay keeps the timed fade out of reach, so any fade seen here can only come
        // from the tap.
        var soaring = Soaring(100f);
        Scene.Start();
        var scale = Scene.Get<TweenScale>(soaring, "scaleTweener");

        SoaringText.Show("hello");
        // The tap itself does not start the scale tween at once; it has started 0.15 s later.
        Host.Tap(new Vector2(200, 200));
        Assert.False(scale.enabled);
        Host.Run(0.15f);
        Assert.True(scale.enabled);
        // Shows the notice again before opening the window, so the hide is caused by the window
        // and not by an earlier fade.
        SoaringText.Show("again");
        window.Open();
        Assert.False(soaring.IsActive());
    }

    [Fact]
    public void FireworksFromGuiLaunchApartStayFiveSecondsAndAreReused()
    {
        var fireworks = Scene.Add<FestivalFireworks>(Scene.Gui().transform);
        // The holder starts inactive under the GUI root, and the first Play still leaves it
        // inactive. The test then waits 5 s before the Play it measures.
        fireworks.gameObject.SetActive(false);
        fireworks.fireworkPrefab = new[] { Scene.Go("firework", Scene.Assets.transform).transform };
        fireworks.fireworkCount = 3;
        Scene.Start();
        FestivalFireworks.Play();
        Assert.False(fireworks.gameObject.activeSelf);
        Host.Run(5f);

        FestivalFireworks.Play();
        // Fireworks launch one at a time: one child right after Play, a second after 0.2 s.
        Assert.Equal(1, fireworks.transform.childCount);
        Host.Run(0.2f);
        Assert.Equal(2, fireworks.transform.childCount);
        // 5.5 s later all three fireworks and the holder are inactive again, which bounds how long
        // they stay shown.
        Host.Run(5.5f);
        var shown = Enumerable.Range(0, 3).Select(_i => fireworks.transform.GetChild(_i)).ToList();
        Assert.All(shown, _f => Assert.False(_f.gameObject.activeSelf));
        Assert.False(fireworks.gameObject.activeSelf);

        // The third Play must reuse the same three children rather than instantiate more, and each
        // must land within ±450 by ±250 of the holder centre.
        FestivalFireworks.Play();
        Host.Run(0.5f);
        Assert.Equal(3, fireworks.transform.childCount);
        Assert.All(shown, _f => Assert.True(_f.gameObject.activeSelf && Mathf.Abs(_f.localPosition.x) <= 450 && Mathf.Abs(_f.localPosition.y) <= 250));
    }

    [Fact]
    public void FireworksWithoutAnyInstanceLogAnError()
    {
        Scene.Gui();
        Scene.Start();
        FestivalFireworks.Play();
        // With a GUI root but no fireworks instance, Play only logs this error.
        Assert.Contains("[Error] Fireworks is null", Host.Logs);
    }

    /// <summary>
    /// Every setting shares the same target values, so one assertion can check move, resize, pivot
    /// and rotation together.
    /// </summary>
    private static OrientationSettings Do(GameObject _object, Mode _mode)
    {
        return new OrientationSettings { Object = _object, actionType = _mode, moveTo = new Vector2(10, 20), Scale = new Vector3(2, 2, 1), Pivot = Vector2.zero, zRotationAngle = 90 };
    }

    [Fact]
    public void ScreenTurnAppliesOrientationListsRotationAndCameraZoom()
    {
        Scene.Gui();
        var shown = Scene.Go("shown");
        var moved = Scene.Go("moved", null, typeof(RectTransform));
        var modifier = Scene.Add<OrientationModifier>();
        // The settings are applied in list order: "moved" is first moved, resized, re-pivoted and
        // rotated, and then the final Off entry deactivates it. The transform changes therefore
        // stay visible while the object is inactive.
        modifier.portraitSettings = new[] { Do(shown, Mode.On), Do(moved, Mode.Move), Do(moved, Mode.Resize), Do(moved, Mode.MovePivot), Do(moved, Mode.Rotation), Do(moved, Mode.Off) };
        modifier.landscapeSettings = new[] { Do(shown, Mode.Off) };
        var rotator = Scene.Add<RotateInPortrait>();
        rotator.portraitRotation = 90;
        var camera = Scene.Add<GameCamera>();
        var portrait = camera.gameObject.AddComponent<CameraForPortrait>();
        // The six zoom limits are written by field name before Start, so the camera reads them on
        // its first orientation check.
        foreach (var (field, value) in new[] { ("minZoomForPortrait", 8f), ("maxZoomForPortrait", 30f), ("ZoomClosePortrait", 12f), ("minZoomForLandscape", 5f), ("maxZoomForLandscape", 20f), ("ZoomCloselandscape", 7f) })
            Scene.Set(portrait, field, value);
        Scene.Start();
        float Zoom(string _field) => Scene.Get<float>(camera, _field);
        // The default screen counts as landscape: "shown" is off and the zoom starts at the
        // landscape maximum, 20.
        Assert.False(shown.activeSelf);
        Assert.Equal(20f, Zoom("zoom"));

        // A tall 720×1280 screen switches to portrait at once. The orientation lists and the
        // camera limits (zoom 30, minimum 8) apply in the same call.
        Host.SetScreenSize(720, 1280);
        Assert.False(GUIManager.isLandscape);
        var rect = (RectTransform)moved.transform;
        Assert.True(shown.activeSelf);
        Assert.False(moved.activeSelf);
        Assert.Equal((new Vector2(10, 20), new Vector3(2, 2, 1), Vector2.zero, 90f), (rect.anchoredPosition, rect.localScale, rect.pivot, Mathf.Round(rect.localEulerAngles.z)));
        Assert.Equal((30f, 8f), (Zoom("zoom"), Zoom("zoomMin")));
        // The rotator only turns to its 90° portrait angle after one more frame.
        Assert.Equal(0f, rotator.transform.localEulerAngles.z);
        Host.Step();
        Assert.Equal(90f, Mathf.Round(rotator.transform.localEulerAngles.z));
        // A non-instant close zoom takes effect over time and reaches the portrait close value 12
        // after 1 s.
        camera.Zoom(GameCamera.ZoomLevel.Close, false);
        Host.Run(1f);
        Assert.Equal(12f, Zoom("zoom"));

        // Going back to 1280×720 restores landscape: "shown" is off, the rotation returns to 0,
        // the zoom is 20 and the close zoom is 7.
        Host.SetScreenSize(1280, 720);
        Host.Step();
        Assert.False(shown.activeSelf);
        Assert.Equal(0f, Mathf.Round(rotator.transform.localEulerAngles.z));
        Assert.Equal((20f, 7f), (Zoom("zoom"), Zoom("zoomClose")));
    }

    [Fact]
    public void LabelsWriteTheirTagOnEnableAndOnLanguageChange()
    {
        var label = Scene.Set(Scene.Go("label").AddComponent<UILocale>(), "_tag", "collect");
        var text = Scene.Go("text", label.transform).AddComponent<Text>();
        // The "capital" flag capitalizes the looked-up text, giving "Farm" from the "farm" tag.
        var farm = Scene.Set(Scene.Set(Scene.Go("farm", null, typeof(Text)).AddComponent<UILocale>(), "_tag", "farm"), "capital", true);
        var mesh = Scene.Set(Scene.Go("mesh").AddComponent<TextMeshLocale>(), "_tag", "Level_needed");
        var meshText = Scene.Go("text", mesh.transform).AddComponent<TextMesh>();
        // The data array fills the placeholder of the "Level_needed" text, giving "Level 3
        // needed".
        Scene.Set(mesh, "data", new object[] { 3 });
        Scene.Start();
        Assert.Equal(("Collect", "Farm", "Level 3 needed"), (text.text, farm.GetComponent<Text>().text, meshText.text));

        // A disabled label ignores the language switch and keeps "Collect"; it writes the Russian
        // text only once it is enabled again. The enabled mesh label updates at once.
        label.gameObject.SetActive(false);
        Language.SwitchLanguage(LanguageCode.RU);
        Assert.Equal(("Collect", "Нужен уровень 3"), (text.text, meshText.text));
        label.gameObject.SetActive(true);
        Assert.Equal("Забрать", text.text);
        // Localize swaps the tag and passes "40" as the value for its placeholder.
        label.Localize("storage_upgrade", "40");
        Assert.Equal("Увеличить вместимость до 40", text.text);
        // StringLocale converts implicitly from a tag and to its localized string.
        StringLocale reward = "take_reward";
        Assert.Equal("Забрать награду", (string)reward);
    }

    /// <summary>
    /// Builds a 100×100 button centred at (100,100), so it covers 50..150 on both axes. Its
    /// tweeners and start values are set by field name; the start values are what release and
    /// disable restore.
    /// </summary>
    private static (GameObject, Image, Material) Button(int _type)
    {
        var go = Scene.Go("button", null, typeof(RectTransform), typeof(Image), typeof(TweenScale), typeof(TweenColor));
        ((RectTransform)go.transform).sizeDelta = new Vector2(100, 100);
        go.transform.localPosition = new Vector3(100, 100, 0);
        var image = go.GetComponent<Image>();
        image.material = new Material("own");
        var button = go.AddComponent<EnhancedButton>();
        Scene.Set(button, "buttonType", _type);
        Scene.Set(button, "scaleTweener", new[] { go.GetComponent<TweenScale>() });
        Scene.Set(button, "colorTweener", new[] { go.GetComponent<TweenColor>() });
        Scene.Set(button, "startScale", new[] { Vector3.one });
        Scene.Set(button, "startColor", new[] { Color.white });
        Scene.Set(button, "startMaterial", new[] { image.material });
        return (go, image, image.material);
    }

    /// <summary>
    /// Holds the pointer down for 0.3 s so the press tweens can finish before anything is asserted.
    /// </summary>
    private static void Press(Vector2 _point)
    {
        Host.PointerDown(_point);
        Host.Run(0.3f);
    }

    [Fact]
    public void PressScalesTintsSwapsMaterialAndSoundsThenReleaseRestores()
    {
        var db = Scene.Add<EnhancedButtonSettings>();
        db.AllSettings.Add(new EnhancedButtonSettings.Settings { Index = 1, PressedSize = new Vector3(0.5f, 0.5f, 1), PressSound = "click" });
        // maxID is raised to cover index 1, so the button of type 1 finds this settings entry.
        Scene.Set(db, "maxID", 1);
        var (go, image, own) = Button(1);
        Scene.Start();

        Press(new Vector2(100, 100));
        // While pressed, the button takes the entry's 0.5 scale, a dark grey tint and the additive
        // UI material, and it plays the entry's "click" sound.
        Assert.Equal((new Vector3(0.5f, 0.5f, 1), new Color(0.37f, 0.37f, 0.37f), Materials.Get(MaterialType.UIAdditive), "click"),
            (go.transform.localScale, image.color, image.material, AudioController.LastPlayed));
        Host.PointerUp(new Vector2(100, 100));
        Host.Run(0.3f);
        // After release and 0.3 s, the scale, colour and the button's own material are all back to
        // their start values.
        Assert.Equal((Vector3.one, Color.white, own), (go.transform.localScale, image.color, image.material));
    }

    [Fact]
    public void ButtonWithoutSettingsEntryUsesDefaultsAndSnapsBackWhenDisabled()
    {
        // No settings object exists here, so type 4 falls back to the defaults: 0.9 scale and the
        // "tap" sound.
        var (go, image, own) = Button(4);
        Scene.Start();

        // (60,60) is inside the 50..150 bounds of the button.
        Press(new Vector2(60, 60));
        Assert.Equal((new Vector3(0.9f, 0.9f, 0.9f), "tap"), (go.transform.localScale, AudioController.LastPlayed));
        // Disabling the object mid-press snaps every start value back without waiting for a
        // release.
        go.SetActive(false);
        Assert.Equal((Vector3.one, Color.white, own), (go.transform.localScale, image.color, image.material));
    }

    [Fact]
    public void AdditiveScenesLoadOnceEachSyncOrAsync()
    {
        int a = 0, b = 0;
        Host.RegisterScene("A", () => a++);
        Host.RegisterScene("B", () => b++);
        // A is loaded synchronously and B asynchronously; after Start each has loaded exactly
        // once, and B is reported as loaded.
        var scenes = new[] { new SceneAddLoader.LoadInfo { Name = "A" }, new SceneAddLoader.LoadInfo { Name = "B", IsAsync = true } };
        Scene.Add<SceneAddLoader>().Scenes = scenes;
        Scene.Start();
        Assert.Equal((1, 1), (a, b));
        Assert.True(SceneManager.GetSceneByName("B").isLoaded);

        // A second loader with the same list, enabled later, must not load either scene again, so
        // the counters stay at 1.
        var again = Scene.Go("again");
        again.SetActive(false);
        again.AddComponent<SceneAddLoader>().Scenes = scenes;
        again.SetActive(true);
        Host.Step();
        Assert.Equal((1, 1), (a, b));
    }

    [Fact]
    public void CharacterPrefabsGiveNamesWithAndWithoutDefaultAndPrefabByName()
    {
        var farmer = Scene.Go("farmer", Scene.Assets.transform);
        var prefabs = Scene.Add<CharacterPrefabs>();
        prefabs.Prefabs = new[] { new CharacterPrefabs.Character { Name = "girl" }, new CharacterPrefabs.Character { Name = "farmer", Prefab = farmer } };
        Scene.Start();
        // The names keep the list order; GetNamesWithNull puts "Default" in front. "girl" has no
        // prefab but is still listed.
        Assert.Equal(new[] { "girl", "farmer" }, CharacterPrefabs.Instance.GetNames());
        Assert.Equal(new[] { "Default", "girl", "farmer" }, CharacterPrefabs.Instance.GetNamesWithNull());
        Assert.Same(farmer, CharacterPrefabs.Instance.GetByName("farmer"));
        // "Default" is only a list label and maps to no prefab.
        Assert.Null(CharacterPrefabs.Instance.GetByName("Default"));
    }

    [Fact]
    public void AreaUnlockSwitchesModeWhileEnabled()
    {
        var switcher = Scene.Add<ModeSwitcherArea>();
        var modes = new[] { Scene.Go("locked"), Scene.Go("open") };
        Scene.Set(switcher.Switcher, "modes", modes);
        Scene.Start();

        // While enabled, unlocking the area selects mode 1 and locking it selects mode 0. Each
        // change toggles the two mode objects.
        switcher.Area.Unlocked = true;
        Assert.Equal((false, true), (modes[0].activeSelf, modes[1].activeSelf));
        switcher.Area.Unlocked = false;
        Assert.Equal((true, false), (modes[0].activeSelf, modes[1].activeSelf));
        // Once the switcher is disabled, area changes no longer reach it, so the mode stays 0.
        switcher.enabled = false;
        switcher.Area.Unlocked = true;
        Assert.Equal(0, switcher.Switcher.Mode);
    }

    [Theory]
    [InlineData(TiledLayoutGroup.PreferedRounding.Round, 180f)]
    [InlineData(TiledLayoutGroup.PreferedRounding.Ceil, 225f)]
    public void TiledRowHandsOutWholeTilesAndScalesPreferredSizes(TiledLayoutGroup.PreferedRounding _rounding, float _flexible)
    {
        // In a 510-wide row, the flexible child gets a whole-tile width and the two fixed children
        // share the rest in proportion to their preferred widths.
        var group = Scene.Go("row", null, typeof(RectTransform)).AddComponent<TiledLayoutGroup>();
        ((RectTransform)group.transform).sizeDelta = new Vector2(510, 50);
        group.Rounding = _rounding;
        var children = new[] { 100f, 220f, -1f }.Select(_w =>
        {
            var e = Scene.Go("child", group.transform, typeof(RectTransform)).AddComponent<LayoutElement>();
            e.preferredWidth = _w;
            e.flexibleWidth = _w < 0 ? 1 : -1;
            return (RectTransform)e.transform;
        }).ToArray();
        Scene.Start();

        // With Round the flexible child takes 180, so koef = 330/320 = 1.03125, giving 103.125 and
        // 226.875. With Ceil it takes 225, so koef = 285/320 = 0.890625, giving 89.0625 and
        // 195.9375. The three widths always sum to 510.
        float koef = (510 - _flexible) / 320;
        Assert.Equal(new[] { 100 * koef, 220 * koef, _flexible }, children.Select(_c => _c.sizeDelta.x));
        Assert.Equal(510f, children.Sum(_c => _c.sizeDelta.x), 3);
    }

    [Fact]
    public void TiledElementTakesTheParentRestInWholeTilesAndKeepsItWhileZero()
    {
        var parent = (RectTransform)Scene.Go("parent", null, typeof(RectTransform)).transform;
        parent.sizeDelta = new Vector2(200, 10);
        // The parent is injected by field name, so minWidth can be read without Scene.Start or a
        // layout pass.
        var element = Scene.Set(Scene.Go("tile", parent, typeof(RectTransform)).AddComponent<TiledLayoutElement>(), "parent", parent);
        element.flexibleWidth = 1;
        // A 200-wide parent yields 180. When the parent is shrunk to zero width, the element keeps
        // reporting that last non-zero result.
        Assert.Equal(180f, element.minWidth);
        parent.sizeDelta = Vector2.zero;
        Assert.Equal(180f, element.minWidth);
    }
}
