using System.Collections.Generic;
using Mimenia.SDK.Entities;
using UnityEngine;

namespace Mimenia.SDK.GUI
{
    /// <summary>
    /// What a feed panel shows, filled by UIFeedBase.SetUIInfo.
    /// </summary>
    public struct FeedUIResult
    {
        /// <summary>
        /// Recipe icons show their first component (the feed) instead of the product.
        /// </summary>
        public bool ShowRecipeComponent;
        public bool HarvestActive;
        public bool RecipesActive;
        /// <summary>
        /// Nothing to do: the panel closes instead of opening.
        /// </summary>
        public bool AutoClose;
        public Sprite HarvestSprite;
        public List<ItemCraftData> Receipes;
        /// <summary>
        /// Busy queues shown by UIProgressInterface; null hides it.
        /// </summary>
        public ComponentJobQueueData[] ProgressbarTargets;
    }
}
