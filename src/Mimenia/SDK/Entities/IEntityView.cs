/*
 * Views are initialized from entity data, with a possibly null entity.
 */
using JetBrains.Annotations;

namespace Mimenia.SDK.Entities
{
    public interface IEntityView
    {
        void Init([CanBeNull]EntityBase _base, EntityData _data);
    }
}
