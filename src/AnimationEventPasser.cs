using System;
using UnityEngine;

/// <summary>
/// Sits beside an Animator: an animation event calling AnimationEvent() raises OnAnimationEvent.
/// </summary>
public class AnimationEventPasser : MonoBehaviour
{
    public Action OnAnimationEvent;

    public void AnimationEvent()
    {
        OnAnimationEvent.Execute();
    }
}
