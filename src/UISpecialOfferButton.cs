/*
 * Keeps a button in step with the current special offer and counts down its remaining time. The
 * offer events are subscribed in Awake and removed in OnDestroy, so the button still hears them
 * while inactive. The Clocks tick only runs between OnEnable and OnDisable. A starting offer also
 * opens UISuperOfferInterface. Above LastSecondsLength the time is shown rounded up to whole
 * minutes and rewritten only when the minute changes; below it the text turns ColorLastSeconds,
 * shows the exact seconds and emits particles on every tick.
 */
using UnityEngine.UI;
using UnityEngine;
using Mimenia.SDK.Tools;

public class UISpecialOfferButton : MonoBehaviour{

	[Header("Timer")]
	public Text Timer;

	[Header("Icon")]
	public Image Icon;
	public Sprite IconGems;
	public Sprite IconCoins;

	[Tooltip("Эффект, проигрываемый на последних секундах таймера")]
	public ParticleSystem LastSecondsEffect;
	public Color ColorNormal;
	public Color ColorLastSeconds;

	[Header("Last Seconds")]
	[Tooltip("Длительность \nПоследних секунд\n таймера")]
	public int LastSecondsLength = 600;
	[Tooltip("Количесто партиклей, выпускаемых каждую секунду в конце таймера")]
	public int LastSecondsEmit = 3;

	/// <summary>
	/// -1 never matches a real minute here, so it forces the next tick to rewrite the text.
	/// </summary>
	private int lastMinute = -1;

	private void Awake ()
	{
		Mimenia.SDK.IAP.SpecialOffers.OnOfferBegin += OnOfferBegin;
		Mimenia.SDK.IAP.SpecialOffers.OnOfferRefresh += OnOfferRefresh;
		Mimenia.SDK.IAP.SpecialOffers.OnOfferEnd += OnOfferEnds;

		// Picks up an offer that started before this object awoke; otherwise the button starts
		// hidden.
		if (Mimenia.SDK.IAP.SpecialOffers.Offer != null)
		{
			OnOfferRefresh(Mimenia.SDK.IAP.SpecialOffers.Offer, Mimenia.SDK.IAP.SpecialOffers.Timeout);
		}
		else
		{
			OnOfferEnds(0);
		}
	}

	private void OnDestroy ()
	{
		Mimenia.SDK.IAP.SpecialOffers.OnOfferBegin -= OnOfferBegin;
		Mimenia.SDK.IAP.SpecialOffers.OnOfferRefresh -= OnOfferRefresh;
		Mimenia.SDK.IAP.SpecialOffers.OnOfferEnd -= OnOfferEnds;
	}

	private void OnEnable ()
	{
		Mimenia.SDK.Tools.Clocks.OnTick += ClockTick;
	}

	private void OnDisable ()
	{
		Mimenia.SDK.Tools.Clocks.OnTick -= ClockTick;
	}

	void OnOfferBegin (Mimenia.SDK.IAP.OfferType _offerType, long _l)
	{
		OnOfferRefresh(_offerType, _l);

		Mimenia.SDK.GUI.GUIManager.Instance.OpenWindow<UISuperOfferInterface>();
	}

	void OnOfferRefresh (Mimenia.SDK.IAP.OfferType _offerType, long _l)
	{
		gameObject.SetActive(true);
		// The gems icon is used when the offered good is the bank currency, and the coins icon
		// otherwise.
		Icon.sprite = _offerType.myGood.id == ItemDatabase.instance.bankCurrencyId ? IconGems : IconCoins;
		lastMinute = -1;
		ClockTick();
	}

	private void OnOfferEnds (long _l)
	{
		gameObject.SetActive(false);
	}

	private void ClockTick ()
	{
		if (Mimenia.SDK.IAP.SpecialOffers.Offer == null)
		{
			return;
		}

		int time = (int) (Mimenia.SDK.IAP.SpecialOffers.Timeout - Clocks.time);
		if (time < LastSecondsLength)
		{
			// Reset so the minute text is rewritten if time rises back above the threshold.
			lastMinute = -1;
			LastSecondsEffect.Emit(LastSecondsEmit);

			Timer.color = ColorLastSeconds;
			Timer.text = Clocks.SecToTime(time);
		}
		else
		{
			Timer.color = ColorNormal;

			// Rounds up: 3601 s gives 61 and shows 3660 s, while 3600 s gives 60.
			int currentMinute = Mathf.CeilToInt(time / 60f);
			if (currentMinute != lastMinute)
			{
				lastMinute = currentMinute;
				Timer.text = Clocks.SecToTime(60f * (float)lastMinute);
			}
		}
	}
}
