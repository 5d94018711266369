/*
 * An event-system handler that is notified when the user long-presses it.
 */
using UnityEngine.EventSystems;

namespace Mimenia.SDK.Interfaces
{
    public interface IClickChargeable : IEventSystemHandler
    {
        void OnLongPress();
    }
}
