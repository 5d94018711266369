/*
 * A marked item slot that offers to buy the missing part of a required item. Init(Item, ...)
 * compares the required count with the player's holdings and stores the count, statistic tag,
 * object and callback used for the purchase. It also shows the buy button and the price panel only
 * when there is a shortfall. BuyItem then opens the bank for currency-category items and requests
 * a shortage purchase for the others. The base Init override clears the stored purchase data, so a
 * slot reinitialized through any other Init carries no pending purchase.
 */
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using System;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class BuyItemPrefab : MarkedItemPrefab
{
    [SerializeField]
    [FormerlySerializedAs("buyItemButton")]
    [Tooltip("Кнопка докупки")]
    protected Button BuyItemButton;
    [SerializeField]
    [FormerlySerializedAs("price")]
    [Tooltip("Текст с ценой докупки")]
    protected Text Price;
    [SerializeField]
    [FormerlySerializedAs("forItems")]
    [Tooltip("Панель цены для предметов")]
    protected GameObject ForItems;
    [SerializeField]
    [FormerlySerializedAs("forCurrency")]
    [Tooltip("Панель для докупки валюты")]
    protected GameObject ForCurrency;

    private int buyCount;
    private StatisticTag buyTag;
    private GameObject buyObject;

    private Action onBuy;

    protected override void Awake()
    {
        base.Awake();

        // Registered once, so the button always acts on whatever the latest Init stored.
        BuyItemButton.onClick.AddListener(BuyItem);
    }

    public void BuyItem()
    {
        var item = (ItemData)Entry;

        // Categories ordered at or below Currency open the bank instead; Init uses the same test
        // to choose the currency panel.
        if (item.Category <= ItemCategory.Currency)
        {
            Payment.ShowBank(item.id);
        }
        else
        {
            Payment.PurchaseShortage(new Item(item, buyCount), buyTag, () =>
            {
                onBuy.Execute();
            }, null, buyObject);
        }
    }

    public override void Init(DatabaseEntry _entry, Color _color, string _text, bool _isActive = true)
    {
        onBuy = null;
        buyObject = null;
        buyTag = StatisticTag.NONE;
        buyCount = 0;

        base.Init(_entry, _color, _text, _isActive);
    }

    public void Init(Item _item, Action _onBuy, StatisticTag _statisticTag, GameObject _object)
    {
        if (_item == null)
        {
            Init(null, null, true);
            return;
        }

        var cnt = Mimenia.SDK.Player.Current.Items.ItemCount(_item.id);

        // This resolves to the (entry, needed, owned) overload, which ends in the Init override
        // above and clears the purchase fields, so they must be assigned after it.
        Init(_item.Data, _item.Count, cnt);

        buyObject = _object;
        buyTag = _statisticTag;
        buyCount = _item.Count;

        onBuy = _onBuy;

        var isEnough = cnt >= _item.Count;

        BuyItemButton.gameObject.SetActive(!isEnough);
        if (!isEnough)
        {
            var isCurrency = _item.Category <= ItemCategory.Currency;
            if (!isCurrency)
            {
                // Only the missing amount is priced: needing 5 and owning 2 prices an Item with a
                // count of 3.
                var price = GamePricing.ItemPrice(new Item(_item.id, _item.Count - cnt));
                Price.text = price.ToString();
            }

            ForItems.SetActive(!isCurrency);
            ForCurrency.SetActive(isCurrency);
        }
    }
}
