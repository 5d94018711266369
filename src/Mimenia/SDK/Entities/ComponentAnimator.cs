using UnityEngine;

namespace Mimenia.SDK.Entities
{
	/// <summary>
	/// Gives the entity a ComponentAnimatorData bound to the Animator of its view.
	/// </summary>
	public class ComponentAnimator : MonoBehaviour, IEntityComponent
	{
		private ComponentAnimatorData data;

		object IEntityComponent.Data => data;

		void IEntityComponent.Build( EntityBase _entity )
		{
			data = new ComponentAnimatorData( _entity );
		}

		void IEntityComponent.OnViewCreate()
		{
			data.Animator = data.Entity.ViewObject.GetComponentInChildren<Animator>( true );
		}

		void IEntityComponent.OnViewDestroy()
		{
			data.Animator = null;
		}
	}

	/// <summary>
	/// Drives the view's Animator: states are played by name and timed from when they were switched
	/// to; bool and trigger parameters go to it.
	/// </summary>
	public class ComponentAnimatorData
	{
		private float stateStart;

		internal EntityBase Entity { get; private set; }
		internal Animator Animator { get; set; }

		/// <summary>
		/// Length of the current state's clip.
		/// </summary>
		public float AnimationLength => Animator != null ? Animator.GetCurrentAnimatorStateInfo( 0 ).length : 0f;

		/// <summary>
		/// What is left of the current clip since the state was switched to.
		/// </summary>
		public float TimeTillAnimationEnd => Mathf.Max( 0f, AnimationLength - ( Time.timeSinceLevelLoad - stateStart ) );

		internal ComponentAnimatorData( EntityBase _entity )
		{
			Entity = _entity;
		}

		public void SwitchToState( string _state )
		{
			stateStart = Time.timeSinceLevelLoad;
			if ( Animator != null )
				Animator.Play( _state );
		}

		public void SetBool( int _hash, bool _value )
		{
			if ( Animator != null )
				Animator.SetBool( _hash, _value );
		}

		public void SetBool( string _name, bool _value )
		{
			SetBool( Animator.StringToHash( _name ), _value );
		}

		public void SetTrigger( int _hash )
		{
			if ( Animator != null )
				Animator.SetTrigger( _hash );
		}

		public void SetTrigger( string _name )
		{
			SetTrigger( Animator.StringToHash( _name ) );
		}

		/// <summary>
		/// Moves the current state to the given share (0..1) of its clip.
		/// </summary>
		public void ForceNomralizedTime( float _time )
		{
			stateStart = Time.timeSinceLevelLoad - Mathf.Clamp01( _time ) * AnimationLength;
		}
	}
}
