using System;

namespace Mimenia.SDK.Tutorial
{
    /// <summary>
    /// One stage of a tutorial. The controller that runs it calls Begin when it starts; the stage
    /// calls Complete when it is done, then the controller calls End and starts the next stage.
    /// </summary>
    [Serializable]
    public abstract class TutorialStage : ITutorialStage
    {
        /// <summary>
        /// The top controller of the tutorial.
        /// </summary>
        protected ITutorialStageController Root { get; private set; }

        /// <summary>
        /// The controller that runs this stage.
        /// </summary>
        protected ITutorialStageController Owner { get; private set; }

        public bool IsComplete { get; private set; }

        internal bool IsStarted { get; private set; }

        public int GetCost()
        {
            return 1;
        }

        protected virtual void Begin()
        {
        }

        protected virtual void End()
        {
        }

        /// <summary>
        /// Marks the running stage complete and lets its controller move on; ignored when the stage
        /// is not running or already complete.
        /// </summary>
        protected void Complete()
        {
            if (!IsStarted || IsComplete)
            {
                return;
            }
            IsComplete = true;
            Owner.TryContinue();
        }

        internal void Link(ITutorialStageController _owner)
        {
            Owner = _owner;
            Root = _owner.Root;
        }

        internal void Start(ITutorialStageController _owner)
        {
            Link(_owner);
            IsComplete = false;
            IsStarted = true;
            Begin();
        }

        internal void Stop()
        {
            IsStarted = false;
            End();
        }
    }
}
