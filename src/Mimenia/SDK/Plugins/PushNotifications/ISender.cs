namespace Mimenia.SDK.Plugins.PushNotifications
{
    /// <summary>
    /// An entity with notifications to schedule when the application goes to the background.
    /// </summary>
    public interface ISender
    {
        /// <summary>
        /// The messages to schedule now; null or empty when there are none.
        /// </summary>
        Message[] PushMessage();
    }

    public class Message
    {
        public readonly string id;
        public readonly int delaySeconds;
        public readonly string textTag;

        public Message(string _id, int _delaySeconds, string _textTag)
        {
            id = _id;
            delaySeconds = _delaySeconds;
            textTag = _textTag;
        }
    }
}
