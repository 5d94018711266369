/*
 * An item that exposes an entity production drop and a claim attempt.
 */
using Mimenia.SDK.Entities;

namespace Mimenia.SDK
{
    public interface ITableItem
    {
        EntityProduction Drop { get; }
        bool TryClaim();
    }
}
