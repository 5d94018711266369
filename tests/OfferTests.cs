using Mimenia.SDK.GUI;
using Mimenia.SDK.IAP;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Tools;
using Services;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class OfferTests : SceneTest
{
    private static QuitWindow Quit(bool _banners)
    {
        Scene.Database();
        Scene.Player();
        var window = Scene.Window<QuitWindow>();
        Scene.Start();
        if (_banners)
        {
            BannerSource.Banners = BannerSource.File = new object();
        }
        return window;
    }

    private static (UISuperOfferInterface, UISpecialOfferButton) Offer(long _time, int _id = Scene.Gems)
    {
        Scene.Database();
        Scene.Player();
        var bank = Scene.Window<UIBank>();
        var pack = Scene.Go("pack", Scene.Assets.transform);
        Scene.Set(bank, "bundlePreviews", new[] { new UIBank.BundlePreview { tag = "gems_10", prefab = pack } });
        var window = Scene.Window<UISuperOfferInterface>();
        Scene.Set(window, "bundlePrefabParent", Scene.Go("bundle", window.transform).transform);
        var button = Scene.Add<UISpecialOfferButton>();
        Scene.Set(bank, "offers", new[] { new OfferType
        {
            myGood = new VirtualGood { tag = "gems_10_sale", id = _id, amount = 20, price = "$1" },
            baseGood = new VirtualGood { tag = "gems_10", id = Scene.Gems, amount = 10, price = "$2" },
            sale = 50,
            offerTime = _time
        } });
        Scene.Start();
        return (window, button);
    }

    private static string Text(Component _owner, string _field) => Scene.Text(_owner, _field).text;

    [Fact]
    public void QuitDialogSavesShowsBannersAndQuits()
    {
        var window = Quit(true);
        TapjoyMimenia.OffersCached = true;

        QuitWindow.Show(true);

        Assert.True(window.IsOpened);
        Assert.True(PlayerPrefs.HasKey("data_0"));
        Assert.True(window.QuitButton.gameObject.activeSelf);
        Assert.True(window.QuitTitle.activeSelf);
        Assert.True(Scene.Get<Button>(window, "MoreAppsButton").gameObject.activeSelf);
        var background = window.transform.parent.GetChild(window.transform.GetSiblingIndex() - 1);
        Assert.True(background.gameObject.activeSelf);
        window.QuitButton.onClick.Invoke();
        Assert.True(NativeTools.QuitRequested);

        Scene.Get<Button>(window, "MoreAppsButton").onClick.Invoke();
        Assert.Equal(1, TapjoyMimenia.OffersShown);
        Assert.False(window.IsOpened);
        Assert.False(background.gameObject.activeSelf);
    }

    [Fact]
    public void PlainQuitDialogHidesQuitAndMoreAppsAndCloses()
    {
        var window = Quit(true);

        QuitWindow.Show(false);

        Assert.False(PlayerPrefs.HasKey("data_0"));
        Assert.False(window.QuitButton.gameObject.activeSelf);
        Assert.False(window.QuitTitle.activeSelf);
        Assert.False(Scene.Get<Button>(window, "MoreAppsButton").gameObject.activeSelf);
        Scene.Get<Button>(window, "closeButton").onClick.Invoke();
        Assert.False(window.IsOpened);
        Assert.False(NativeTools.QuitRequested);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void WithoutBannersAQuitRequestQuitsAtOnceAndAPlainOneDoesNothing(bool _quit)
    {
        var window = Quit(false);

        QuitWindow.Show(_quit);

        Assert.False(window.IsOpened);
        Assert.Equal(_quit, NativeTools.QuitRequested);
    }

    [Fact]
    public void SpecialOfferShowsTheButtonAndWindowThenBuysAndEnds()
    {
        var (window, button) = Offer(3600);

        Assert.True(button.gameObject.activeSelf);
        Assert.Same(button.IconGems, button.Icon.sprite);
        Assert.Equal("1:00:00", button.Timer.text);
        Assert.True(window.IsOpened);
        Assert.Equal("20", Text(window, "saleValueText"));
        Assert.Same(ItemDatabase.instance[Scene.Gems].icon, Scene.Get<Image>(window, "icon").sprite);
        Assert.Equal("$2", Text(window, "oldPrice"));
        Assert.Equal("$1", Text(window, "newPrice"));
        Assert.Equal("-50%", Text(window, "salePercent"));
        Assert.Equal("1:00:00", Text(window, "timeText"));
        Assert.Equal(1f, Scene.Get<Slider>(window, "slider").Value);
        Assert.Equal("pack(Clone)", Scene.Get<Transform>(window, "bundlePrefabParent").GetChild(0).name);

        Scene.Get<Button>(window, "buyNowButton").onClick.Invoke();
        Assert.Equal(new[] { "gems_10_sale" }, Billing.Requested);
        Assert.False(window.IsOpened);
        Assert.Equal(0, Mimenia.SDK.Player.Current.Items.ItemCount(Scene.Gems));
        // A button made while the offer runs (a scene load) shows it without reopening the window.
        var again = Object.Instantiate(button);
        Assert.Equal((false, true, "1:00:00"), (window.IsOpened, again.gameObject.activeSelf, again.Timer.text));

        Host.Run(3601, 1);
        Assert.Null(SpecialOffers.Offer);
        Assert.False(button.gameObject.activeSelf);
    }

    [Fact]
    public void OfferEndingWhileOpenClosesTheWindow()
    {
        var (window, button) = Offer(10);

        Host.Run(5, 1);
        Assert.Equal("0:05", Text(window, "timeText"));
        Assert.Equal(0.5f, Scene.Get<Slider>(window, "slider").Value);
        Host.Run(6, 1);

        Assert.False(window.IsOpened);
        Assert.False(button.gameObject.activeSelf);
    }

    [Fact]
    public void ButtonShowsTheCoinIconAndWholeMinutesThenEverySecondWithParticles()
    {
        var (_, button) = Offer(700, Scene.Coins);
        button.ColorLastSeconds = Color.red;
        var effect = button.LastSecondsEffect;
        Assert.Same(button.IconCoins, button.Icon.sprite);

        Host.Run(30, 1);
        Assert.Equal("12:00", button.Timer.text);
        Host.Run(31, 1);
        Assert.Equal("11:00", button.Timer.text);
        Assert.Equal(button.ColorNormal, button.Timer.color);
        Assert.Equal(0, effect.EmittedCount);

        Host.Run(41, 1);
        Assert.Equal("9:58", button.Timer.text);
        Assert.Equal(button.ColorLastSeconds, button.Timer.color);
        Host.Run(1, 1);
        Assert.Equal("9:57", button.Timer.text);
        Assert.Equal(3 * button.LastSecondsEmit, effect.EmittedCount);
    }

    [Fact]
    public void PaidPurchaseCreditsTheGoodAndTheOfferIsNotOfferedAgain()
    {
        var (window, _) = Offer(3600);
        Billing.Paid = true;

        Scene.Get<Button>(window, "buyNowButton").onClick.Invoke();
        SpecialOffers.End();
        SpecialOffers.CheckOffers();

        Assert.Equal(20, Mimenia.SDK.Player.Current.Items.ItemCount(Scene.Gems));
        Assert.Null(SpecialOffers.Offer);
    }
}
