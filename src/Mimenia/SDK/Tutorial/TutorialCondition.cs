using System;

namespace Mimenia.SDK.Tutorial
{
    /// <summary>
    /// A tutorial stage that waits until something holds, usually about one of its controller's
    /// targets.
    /// </summary>
    [Serializable]
    public abstract class TutorialCondition : TutorialStage
    {
        /// <summary>
        /// The first of the owner's targets of type T, or null.
        /// </summary>
        protected T GetTarget<T>() where T : class
        {
            foreach (var target in Owner.Targets)
            {
                T result = target as T;
                if (result != null)
                {
                    return result;
                }
            }
            return null;
        }
    }
}
