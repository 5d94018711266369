/*
 * Window that presents the active special offer: amount, icon, old and new price, discount and a
 * live countdown, with a buy button. TryOpen refuses to open without an offer. OnOpen adds the
 * button listeners and the Clocks tick that OnClose removes, so every open must be paired with a
 * close. The bundle preview prefab is rebuilt only when the offer's base tag changes, and
 * ClockTick closes the window once the offer is gone.
 */
using Mimenia.SDK;
using Mimenia.SDK.Tools;
using Mimenia.SDK.GUI;

using UnityEngine;
using UnityEngine.UI;

public class UISuperOfferInterface : WindowBase
{
	[SerializeField]
	private Button closeButton;
	[SerializeField]
	private Button buyNowButton;

	[SerializeField]
	private Text timeText;
	[SerializeField]
	private Slider slider;
	[SerializeField]
	private Text saleValueText;
	[SerializeField]
	private Text oldPrice;
	[SerializeField]
	private Text newPrice;
	[SerializeField]
	private Text salePercent;
	[SerializeField]
	private Image icon;
	[SerializeField]
	private Transform bundlePrefabParent;

	private GameObject currentPrefab;
	/// <summary>
	/// Base tag of the bundle whose prefab is shown; comparing against it avoids re-instantiating
	/// the same preview.
	/// </summary>
	private string currentBundle;

	private Mimenia.SDK.IAP.OfferType myOffer
	{
		get { return Mimenia.SDK.IAP.SpecialOffers.Offer; }
	}

	private void BuyDiamondsNow()
	{
		if (myOffer != null && myOffer.myGood != null)
		{
			IAPWrapper.Purchase(myOffer.myGood.tag);
		}
		else
			Debug.LogError("offer is null");
		// The window closes whether or not a purchase was started.
		Close();
	}

	protected override bool TryOpen()
	{
		return myOffer != null;
	}

	public override void OnOpen ()
	{
		// Added on each open and removed in OnClose; without that removal the listeners would pile
		// up.
		buyNowButton.onClick.AddListener( BuyDiamondsNow );
        closeButton.onClick.AddListener( Close );

		saleValueText.text = myOffer.myGood.amount.ToString();
		icon.sprite = ItemDatabase.instance[myOffer.myGood.id].icon;
		oldPrice.text = myOffer.baseGood.price;
		newPrice.text = myOffer.myGood.price;
		
		salePercent.text = "-" + myOffer.sale +"%";
		
        // Draws the timer at once instead of waiting for the first tick.
        ClockTick();

        Clocks.OnTick += ClockTick;

		if (currentBundle != myOffer._baseTag)
		{
			if (currentPrefab != null)
				Object.Destroy(currentPrefab);

			currentBundle = myOffer._baseTag;

			GameObject prefab = UIBank.GetPrefab(myOffer.baseGood);

			if (prefab != null)
			{
				currentPrefab = (GameObject)Instantiate(prefab);

				// Passing false keeps the prefab's local values relative to the new parent, and
				// its position is then zeroed.
				currentPrefab.transform.SetParent(bundlePrefabParent, false);

				currentPrefab.transform.localPosition = Vector3.zero;
			}
		}

		base.OnOpen ();
	}

	public override void OnClose ()
	{
        buyNowButton.onClick.RemoveAllListeners();
        closeButton.onClick.RemoveAllListeners();
        Clocks.OnTick -= ClockTick;

        base.OnClose ();
	}

    private void ClockTick()
    {
		if (Mimenia.SDK.IAP.SpecialOffers.Offer == null)
		{
			this.Close();
			return;
		}

		int time = (int) (Mimenia.SDK.IAP.SpecialOffers.Timeout - Clocks.time);
        timeText.text = Clocks.SecToTime(time);
		
		if (slider != null)
			slider.Value = time / (float)Mimenia.SDK.IAP.SpecialOffers.Offer.offerTime;
    }
}
