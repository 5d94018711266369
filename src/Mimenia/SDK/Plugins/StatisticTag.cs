namespace Mimenia.SDK.Plugins
{
    /// <summary>
    /// Why items changed hands, passed along with every item change.
    /// </summary>
    public enum StatisticTag
    {
        NONE,
        RECIPE,
        PURCHASE,
        ActionDaily,
        MobReward,
        KNOWLEDGE,
        DELIVERY_SPEEDUP,
        StorageUpgrade,
        Social
    }
}
