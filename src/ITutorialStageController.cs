/*
 * Contracts for tutorial stages, which report completion and a cost, and for stage controllers. A
 * controller exposes its stages, its world and UI targets, its conditions and its current stage,
 * raises start and stop events, and accepts stage changes.
 */
using System;
using System.Collections.Generic;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Tutorial;
using UnityEngine;

public interface ITutorialStage
{
    bool IsComplete { get; }
    int GetCost();
}
public interface ITutorialStageController
{
    void RefreshLinks();

    List<ITutorialStage> GetStages();
    bool IsWeak { get; set; }
    ITutorialStageController Root { get; }
    List<EntityBase> Targets { get; }
    List<GameObject> UITargets { get; }

    List<Func<bool>> Conditions { get; }
    TutorialStage currentStage { get; }
    event Action<ITutorialStageController> OnStartEvent;
    event Action<ITutorialStageController> OnStopEvent;
    void StateChange(TutorialStage _stage);
    void TryContinue();
    Transform GetNode();
    int GetCost();
}
