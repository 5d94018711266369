using System;
using System.Collections.Generic;
using Mimenia.SDK.Entities;
using UnityEngine;

namespace Mimenia.SDK.Tutorial
{
    /// <summary>
    /// Runs its stages in order: a stage is begun, completes itself, is ended, and the next one
    /// begins. A stage begins only while every condition holds; TryContinue checks again.
    /// </summary>
    [Serializable]
    public abstract class TutorialBase : ITutorialStageController
    {
        public static event Action<TutorialBase> OnGlobalStartEvent;
        public event Action<ITutorialStageController> OnStartEvent;
        public event Action<ITutorialStageController> OnStopEvent;

        public List<TutorialStage> Stages = new List<TutorialStage>();
        [SerializeField] private List<GameObject> uiTargets = new List<GameObject>();
        [SerializeField] private Transform node;
        [SerializeField] private List<EntityData> targetData = new List<EntityData>();
        private List<EntityBase> targets = new List<EntityBase>();
        private List<Func<bool>> conditions = new List<Func<bool>>();

        private int index = -1;
        private bool isRunning;
        private bool isBusy;

        public bool IsWeak { get; set; }
        public ITutorialStageController Root => this;
        public List<EntityBase> Targets => targets;
        public List<GameObject> UITargets => uiTargets;
        public List<Func<bool>> Conditions => conditions;

        public TutorialStage currentStage => isRunning && index >= 0 && index < Stages.Count ? Stages[index] : null;

        /// <summary>
        /// True after the last stage has ended.
        /// </summary>
        protected bool IsFinished => !isRunning && index >= Stages.Count;

        /// <summary>
        /// Starts the tutorial from its first stage; does nothing while it runs.
        /// </summary>
        public void Run()
        {
            if (isRunning)
            {
                return;
            }
            index = 0;
            BeginRun();
            TryContinue();
        }

        /// <summary>
        /// Ends the running stage and goes to _stage (starting the tutorial when it is not running);
        /// a stage that is not one of Stages finishes the tutorial.
        /// </summary>
        public void StateChange(TutorialStage _stage)
        {
            TutorialStage current = currentStage;
            if (current != null && current.IsStarted)
            {
                current.Stop();
            }
            int i = _stage != null ? Stages.IndexOf(_stage) : -1;
            if (i < 0)
            {
                if (isRunning)
                {
                    Finish();
                }
                return;
            }
            index = i;
            if (!isRunning)
            {
                BeginRun();
            }
            TryContinue();
        }

        /// <summary>
        /// Ends the current stage once it is complete and begins the following ones while the
        /// conditions hold; finishes after the last one.
        /// </summary>
        public void TryContinue()
        {
            if (!isRunning || isBusy)
            {
                return;
            }
            isBusy = true;
            while (isRunning)
            {
                TutorialStage stage = currentStage;
                if (stage == null)
                {
                    Finish();
                }
                else if (stage.IsStarted)
                {
                    if (!stage.IsComplete)
                    {
                        break;
                    }
                    stage.Stop();
                    index++;
                }
                else if (conditions.TrueForAll(_condition => _condition()))
                {
                    stage.Start(this);
                }
                else
                {
                    break;
                }
            }
            isBusy = false;
        }

        public void RefreshLinks()
        {
            foreach (TutorialStage stage in Stages)
            {
                stage.Link(this);
            }
        }

        public List<ITutorialStage> GetStages()
        {
            return Stages.ConvertAll<ITutorialStage>(_stage => _stage);
        }

        public Transform GetNode()
        {
            return node;
        }

        public int GetCost()
        {
            int cost = 0;
            foreach (TutorialStage stage in Stages)
            {
                cost += stage.GetCost();
            }
            return cost;
        }

        /// <summary>
        /// Ends the running stage without events and leaves the tutorial finished or not begun.
        /// </summary>
        protected void Halt(bool _finished)
        {
            TutorialStage current = currentStage;
            isRunning = false;
            if (current != null && current.IsStarted)
            {
                current.Stop();
            }
            index = _finished ? Stages.Count : -1;
        }

        /// <summary>
        /// Called when the last stage has ended, before OnStopEvent.
        /// </summary>
        protected virtual void OnFinished()
        {
        }

        /// <summary>
        /// Finds the player's entities that targetData names (missing ones are skipped) and starts.
        /// </summary>
        private void BeginRun()
        {
            isRunning = true;
            targets = targetData.ConvertAll(_data => Player.Current.Entities.GetEntity(_data)).FindAll(_entity => _entity != null);
            RefreshLinks();
            OnStartEvent.Execute(this);
            OnGlobalStartEvent.Execute(this);
        }

        private void Finish()
        {
            isRunning = false;
            index = Stages.Count;
            OnFinished();
            OnStopEvent.Execute(this);
        }
    }
}
