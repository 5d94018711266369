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

	public Animator Animator => animator != null ? animator : ( animator = GetComponentInChildren<Animator>( true ) );

	/// <summary>
	/// Plays the animator state.
	/// </summary>
	public void TriggerState( string _state )
	{
		if ( Animator != null )
			Animator.Play( _state );
	}

	/// <summary>
	/// What is left of the clip of the Animator's current state.
	/// </summary>
	public float CurrentAnimationTimeLeft()
	{
		if ( Animator == null )
			return 0f;

		AnimatorStateInfo info = Animator.GetCurrentAnimatorStateInfo( 0 );
		return Mathf.Max( 0f, info.length * ( 1f - info.normalizedTime ) );
	}
}
