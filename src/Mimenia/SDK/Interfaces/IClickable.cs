/*
 * An event-system handler that is notified when the user taps it.
 */
using UnityEngine.EventSystems;

namespace Mimenia.SDK.Interfaces
{
    public interface IClickable : IEventSystemHandler
    {
        void OnTap();
    }
}
