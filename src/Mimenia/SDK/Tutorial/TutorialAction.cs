using System;

namespace Mimenia.SDK.Tutorial
{
    /// <summary>
    /// A tutorial stage that does something (opens a window, changes entities) and completes when it
    /// is done.
    /// </summary>
    [Serializable]
    public abstract class TutorialAction : TutorialStage
    {
    }
}
