using System;
using Mimenia.SDK.IAP;
using UnityEngine;

namespace Mimenia.SDK.GUI
{
    /// <summary>
    /// The bank window; it holds the bundle preview prefab of each virtual good, and the bank's goods
    /// and special offers, which it registers in BankBundles when it awakes.
    /// </summary>
    public class UIBank : WindowBase
    {
        [Serializable]
        public class BundlePreview
        {
            [Tooltip("Тег пакета")]
            public string tag;
            public GameObject prefab;
        }

        [SerializeField] private BundlePreview[] bundlePreviews = new BundlePreview[0];
        [SerializeField] private VirtualGood[] goods = new VirtualGood[0];
        [SerializeField] private OfferType[] offers = new OfferType[0];

        protected override void Awake()
        {
            base.Awake();
            BankBundles.Goods.AddRange(goods);
            BankBundles.Offers.AddRange(offers);
        }

        /// <summary>
        /// The preview configured for the good's tag; null when there is none.
        /// </summary>
        public static GameObject GetPrefab(VirtualGood _good)
        {
            var preview = Array.Find(GUIManager.Instance.GetWindow<UIBank>().bundlePreviews, _p => _p.tag == _good.tag);
            return preview != null ? preview.prefab : null;
        }
    }
}
