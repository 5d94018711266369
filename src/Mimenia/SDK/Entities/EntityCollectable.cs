/*
 * Base for map entities that are collected by taps over several lives. Init reads the lives, at
 * least 1, and the required item from the entity's filter values. Collect checks and spends one
 * required item and asks the static OnCollect handlers for approval while item effects are held
 * back. It then takes one life and either runs an animation coroutine supplied through
 * OnCollectAnimation before releasing the held effects, or releases them at once. At zero lives
 * with AutoDestroy, the entity removes itself with a shrinking tween. Lives are saved under "lv".
 */
using System;
using System.Collections;
using Mimenia.SDK.Items;
using UnityEngine;

namespace Mimenia.SDK.Entities
{
	[RequireComponent( typeof( ComponentMapObject ), typeof( ComponentFilter ), typeof( ComponentAnimator ) )]
	public abstract class EntityCollectable : EntityBase
	{
		/// <summary>
		/// Static and shared by every collectable. Invoking a multicast Func returns only the last
		/// handler's coroutine.
		/// </summary>
		protected static Func<EntityCollectable, IEnumerator> onCollectAnimation = null;
		public static event Func<EntityCollectable, bool, bool> OnCollect;

		public static event Func<EntityCollectable, IEnumerator> OnCollectAnimation
		{
			add { onCollectAnimation += value; }
			remove { onCollectAnimation -= value; }
		}

		public static event Action<EntityCollectable> OnCollected;

		public byte LivesMax { get; protected set; }
		public virtual ItemData ItemRequired { get; protected set; }
		public byte Lives { get; protected set; }
		protected bool AutoDestroy = true;

		protected ComponentAnimatorData anims;

		protected EntityCollectable()
		{
		}

		private FilterValuesLocalData GetFilter()
		{
			FilterValuesLocalData filter = Filter<FilterValuesGlobalData, FilterValuesLocalData>.GetLocals( EntityData );
			if ( filter == null )
			{
				Debug.LogError( "FilterValues not found!" );
				return null;
			}

			return filter;
		}

		protected override void Init()
		{
			base.Init();

			FilterValuesLocalData filter = GetFilter();
			if ( filter == null )
				return;

			// A missing value defaults to 1, and 0 is raised to 1.
			LivesMax = Math.Max( ( byte ) 1, filter.GetValue( "Lives", ( byte ) 1 ) );
			ItemRequired = filter.GetValue<ItemData>( "Required" );
			Lives = LivesMax;
			anims = GetData<ComponentAnimatorData>();

			ComponentMapObjectData map = GetData<ComponentMapObjectData>();
			map.OnSelectFirst += OnTap;
		}

		/// <summary>
		/// Consumes the tap when the player's level is below the required item's level, showing
		/// that level. Returns false otherwise.
		/// </summary>
		private bool OnTap( bool _b )
		{
			if ( ItemRequired != null && Player.level < ItemRequired.Level )
			{
				SoaringText.instance.Init( ItemRequired.Level );
				return true;
			}

			return false;
		}

		public virtual bool IsCollectable => true;

		private Coroutine CurrentAnimation = null;

		public virtual bool CanCollect()
		{
			// No collection is allowed while a collect animation is running.
			if ( CurrentAnimation != null )
				return false;

			if ( ItemRequired == null )
				return true;

			return Player.Items.ItemCount( ItemRequired.id ) > 0;
		}

		public virtual bool Collect( bool _forced = false )
		{
			if ( CurrentAnimation != null )
				return false;

			// A forced collection skips both the item check and the item cost.
			bool canCollectResource = !_forced && ItemRequired != null;
			if ( canCollectResource && !Player.Items.CanRemoveItem( ItemRequired.id, 1 ) )
				return false;

			// Effects raised by the OnCollect handlers are held back. On rejection they are
			// released right away; on approval, DoCollect replays the captured stack, after the
			// animation if there is one.
			Player.Items.EffectDelayBegin();

			if ( !OnCollect.Execute( this, _forced ) )
			{
				Player.Items.EffectDelayEnd();
				return false;
			}

			PlayerItems.EffectStack stack = Player.Items.EffectDelayEnd();

			if ( canCollectResource )
				Player.Items.RemoveItem( ItemRequired.id, 1, ViewGameObject, Mimenia.SDK.Plugins.StatisticTag.NONE );

			CollectLivesChange();
			OnCollected.Execute( this );
			// An entity with no lives left is marked temporary.
			if ( Lives <= 0 )
				IsTemporary = true;

			if ( onCollectAnimation != null )
			{
				IEnumerator anim = onCollectAnimation( this );
				// A null coroutine falls through to immediate collection. With an animation,
				// Collect returns true before the animation finishes.
				if ( anim != null )
				{
					Player.StartCoroutine( CompleteCollection( anim, () =>
					{
						DoCollect( stack );
					} ) );
					return true;
				}
			}

			return DoCollect( stack );
		}

		private bool DoCollect( PlayerItems.EffectStack _stack )
		{
			// Each held effect is attributed to the view object before it plays.
			foreach ( PlayerItems.OnItemUpdateStack call in _stack.Stack )
				call.Object = ViewGameObject;

			Player.Items.EffectDelayExecute( _stack );

			if ( Lives <= 0 && AutoDestroy )
				DestroySelf();

			return true;
		}

		protected void DestroySelf()
		{
			// The view is kept here so that it can shrink for 0.8 seconds before Unity destroys
			// it.
			Destroy( false, false );

			if ( ViewGameObject == null )
				return;

			TweenScaleMulti.Begin( ViewGameObject, 0.8f, ViewObjectTransform.localScale, Vector3.one, Vector3.one * 1.1f, Vector3.zero );
			UnityEngine.Object.Destroy( ViewGameObject, 0.8f );
		}

		private IEnumerator CompleteCollection( IEnumerator _anim, Action _onComplete )
		{
			// While this is set, both CanCollect and Collect refuse.
			CurrentAnimation = Player.StartCoroutine( _anim );
			yield return CurrentAnimation;
			CurrentAnimation = null;
			_onComplete();
		}

		protected virtual void CollectLivesChange()
		{
			// Lives is a byte, so it stops at 0 instead of wrapping.
			if ( Lives > 0 )
				Lives--;
		}

		public virtual void ForceLivesRemove()
		{
			Lives = 0;
		}

		public override JsonObject Serialize()
		{
			JsonObject ret = base.Serialize();
			ret.Add( "lv", Lives );
			return ret;
		}

		public override void Deserialize( JsonObject _data )
		{
			base.Deserialize( _data );
			// A missing "lv" value restores full lives.
			Lives = _data.Get( "lv", LivesMax );
		}
	}
}
