using System;
using UnityEngine;

/// <summary>
/// Training animations; the name is the animator state and the title's locale tag.
/// </summary>
public enum TraningAnimationEnum
{
    sowFields,
    feedAnimals
}

/// <summary>
/// The animator that plays one training animation.
/// </summary>
[Serializable]
public class TraningAnimation
{
    public TraningAnimationEnum State;
    public Animator Animation;
}
