/*
 * Lets an entity carry a settable flag that forces it hidden.
 */
namespace Mimenia.SDK.Entities
{
    public interface IEntityHidden
    {
        bool IsForcedHidden { get; set; }
    }
}
