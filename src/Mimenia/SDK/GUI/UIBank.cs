using System;
using Mimenia.SDK.IAP;
using UnityEngine;

namespace Mimenia.SDK.GUI
{
    /// <summary>
    /// The bank window; it holds the bundle preview prefab of each virtual good.
    /// </summary>
    public class UIBank : WindowBase
    {
        [Serializable]
        public class BundlePreview
        {
            [Tooltip("Тег пакета; пустой - подходит любому пакету этой валюты")]
            public string tag;
            public int id;
            public GameObject prefab;
        }

        [SerializeField] private BundlePreview[] bundlePreviews = new BundlePreview[0];

        /// <summary>
        /// The preview configured for the good: an entry with its tag, else an untagged entry of its
        /// id; null when there is none or no bank window.
        /// </summary>
        public static GameObject GetPrefab(VirtualGood _good)
        {
            var manager = GUIManager.Instance;
            var bank = manager ? manager.GetWindow<UIBank>() : null;
            if (bank == null || _good == null)
                return null;

            BundlePreview byId = null;
            foreach (var preview in bank.bundlePreviews)
            {
                if (!string.IsNullOrEmpty(preview.tag))
                {
                    if (preview.tag == _good.tag)
                        return preview.prefab;
                }
                else if (byId == null && preview.id == _good.id)
                {
                    byId = preview;
                }
            }
            return byId != null ? byId.prefab : null;
        }
    }
}
