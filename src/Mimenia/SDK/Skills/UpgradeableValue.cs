using System;
using System.Collections.Generic;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using UnityEngine;

namespace Mimenia.SDK.Skills
{
    /// <summary>
    /// A value that grows by levels: BaseValue + Level * PerLevel. Upgrading from a level costs
    /// Price evaluated with L = that level.
    /// </summary>
    [Serializable]
    public class UpgradeableValue
    {
        [SerializeField] private int level;
        public int BaseValue = 50;
        [Tooltip("Increase of the value per level")]
        public int PerLevel = 25;
        [ExpressionArgument("L", 0d, "Level upgraded from")]
        public ItemDynamic[] Price = new ItemDynamic[0];

        public int Level
        {
            get { return level; }
            set { level = value; }
        }

        public int NextValue => ValueAt(level + 1);

        public List<Item> UpgradePrice()
        {
            return UpgradePrice(level);
        }

        public List<Item> UpgradePrice(int _level)
        {
            return new List<Item>(ItemDynamic.AsItems(Price, new Expression.Arg("L", _level)));
        }

        /// <summary>
        /// Pays the price from the current player, raises Level and calls _onUpgrade. When the player
        /// cannot pay, it offers to buy the shortage if _showWindow (upgrading on success), else
        /// calls _onFail; returns whether the upgrade happened now.
        /// </summary>
        public bool TryUpgrade(StatisticTag _tag, GameObject _object, Action _onUpgrade, Action _onFail, bool _showWindow)
        {
            List<Item> price = UpgradePrice();
            if (!Player.Current.Items.RemoveItems(price, _object, _tag))
            {
                if (_showWindow)
                {
                    Payment.PurchaseShortage(price, _tag, () => TryUpgrade(_tag, _object, _onUpgrade, _onFail, false), _onFail, _object);
                }
                else
                {
                    _onFail.Execute();
                }
                return false;
            }
            level++;
            _onUpgrade.Execute();
            return true;
        }

        public JsonObject Serialize()
        {
            return new JsonObject { { "l", level } };
        }

        /// <summary>
        /// Missing data resets the level to 0.
        /// </summary>
        public void Deserialize(JsonObject _data)
        {
            level = _data.Get("l", 0);
        }

        public static implicit operator int(UpgradeableValue _value)
        {
            return _value.ValueAt(_value.level);
        }

        private int ValueAt(int _level)
        {
            return BaseValue + _level * PerLevel;
        }
    }
}
