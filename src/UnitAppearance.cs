using System;
using UnityEngine;

/// <summary>
/// The look of a unit: its Animator and the idle animations it may play.
/// </summary>
public class UnitAppearance : MonoBehaviour
{
	[Serializable]
	public class AnimationState
	{
		[Tooltip( "Animator state name" )]
		public string Value;
	}

	public AnimationState[] IdleAnimationStates = new AnimationState[0];

	[SerializeField]
	private Animator animator;

	private float stateStart;

	public Animator Animator => animator != null ? animator : ( animator = GetComponentInChildren<Animator>( true ) );

	/// <summary>
	/// Plays the animator state and times it from now.
	/// </summary>
	public void TriggerState( string _state )
	{
		stateStart = Time.timeSinceLevelLoad;
		if ( Animator != null )
			Animator.Play( _state );
	}

	/// <summary>
	/// What is left of the current clip since the last TriggerState.
	/// </summary>
	public float CurrentAnimationTimeLeft()
	{
		if ( Animator == null )
			return 0f;

		return Mathf.Max( 0f, Animator.GetCurrentAnimatorStateInfo( 0 ).length - ( Time.timeSinceLevelLoad - stateStart ) );
	}
}
