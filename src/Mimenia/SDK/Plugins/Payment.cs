using System;
using System.Collections.Generic;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using UnityEngine;

namespace Mimenia.SDK.Plugins
{
    /// <summary>
    /// Paying prices with the current player's items, buying what is missing with gems, and the
    /// bank window when gems run short.
    /// </summary>
    public static class Payment
    {
        /// <summary>
        /// Opens the bank window, where the currency _itemId is bought.
        /// </summary>
        public static void ShowBank(int _itemId, StatisticTag _tag = StatisticTag.NONE)
        {
            GUIManager.Instance.OpenWindow<UIBank>();
        }

        public static void PurchaseShortage(Item _item, StatisticTag _tag, Action _onSuccess, Action _onFail, GameObject _object)
        {
            PurchaseShortage(new[] { _item }, _tag, _onSuccess, _onFail, _object);
        }

        /// <summary>
        /// Buys the part of _items the player lacks for its GamePricing price in gems and runs
        /// _onSuccess (at once when nothing lacks). Without enough gems, or when gems themselves
        /// lack, it opens the bank and runs _onFail.
        /// </summary>
        public static void PurchaseShortage(IList<Item> _items, StatisticTag _tag, Action _onSuccess, Action _onFail, GameObject _object)
        {
            PlayerItems items = Player.Current.Items;
            List<Item> shortage = items.NotEnought(_items);
            if (shortage == null)
            {
                _onSuccess.Execute();
                return;
            }

            int gemId = ItemDatabase.instance.bankCurrencyId;
            int price = 0;
            foreach (Item item in shortage)
            {
                if (item.id == gemId)
                {
                    price = -1;
                    break;
                }
                price += GamePricing.ItemPrice(item);
            }

            if (price < 0 || !items.RemoveItem(gemId, price, _object, _tag))
            {
                ShowBank(gemId, _tag);
                _onFail.Execute();
                return;
            }
            items.AddItems(shortage, _object, _tag, ProcessMethod.NoCheck);
            _onSuccess.Execute();
        }

        /// <summary>
        /// Removes the whole _price and runs _onSuccess; when something lacks, it first buys the
        /// shortage (PurchaseShortage) and pays on its success.
        /// </summary>
        public static void Pay(IList<Item> _price, StatisticTag _tag, Action _onSuccess, Action _onFail, GameObject _object)
        {
            PlayerItems items = Player.Current.Items;
            if (items.RemoveItems(_price, _object, _tag))
            {
                _onSuccess.Execute();
                return;
            }
            PurchaseShortage(_price, _tag, () =>
            {
                if (items.RemoveItems(_price, _object, _tag))
                {
                    _onSuccess.Execute();
                }
                else
                {
                    _onFail.Execute();
                }
            }, _onFail, _object);
        }
    }
}
