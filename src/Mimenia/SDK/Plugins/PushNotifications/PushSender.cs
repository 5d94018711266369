using Mimenia.SDK.Entities;
using Services;
using UnityEngine;

namespace Mimenia.SDK.Plugins.PushNotifications
{
    /// <summary>
    /// When the application goes to the background, replaces the device's scheduled notifications
    /// with the messages of the current player's ISender entities.
    /// </summary>
    public class PushSender : MonoBehaviour
    {
        private void OnApplicationFocus(bool _focused)
        {
            if (_focused)
            {
                return;
            }
            Notifications.CancelAll();
            foreach (var entity in Player.Current.Entities.GetEntities<EntityBase>())
            {
                var messages = (entity as ISender)?.PushMessage();
                if (messages == null)
                {
                    continue;
                }
                foreach (var message in messages)
                {
                    Notifications.Schedule(message.id, message.delaySeconds, Language.Get(message.textTag));
                }
            }
        }
    }
}
