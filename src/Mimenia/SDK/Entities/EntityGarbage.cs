/*
 * Garbage that cannot be dragged and that switches animator states named by its remaining lives.
 * Each collection installs a one-shot default animation that disables clicks until shortly before
 * the harvest animation ends. Default instances are saved only when damaged. Destruction outside
 * clearing raises OnRemoved.
 */
using System;
using System.Collections;
using Mimenia.SDK.Entities;
using UnityEngine;

namespace Mimenia.SDK.Entities
{
	public class EntityGarbage : EntityCollectable
	{
		public static event Action<EntityGarbage> OnRemoved;

		protected override void Init()
		{
			base.Init();
			GetData<ComponentMapObjectData>().IsDraggable = false;
		}

		protected override void OnViewEnable()
		{
			// For example, garbage with 2 lives shows "Idle_2".
			anims.SwitchToState( "Idle_" + Lives );
		}

		public override JsonObject Serialize()
		{
			if ( !IsDefault )
				return base.Serialize();

			// Untouched default garbage saves nothing; damaged garbage saves only its id and
			// lives.
			if ( Lives == LivesMax )
				return null;

			JsonObject ret = new JsonObject();
			ret.Add( "eID", ID );
			ret.Add( "lv", Lives );
			return ret;
		}

		protected override void CollectLivesChange()
		{
			// The state is named from the lives before the decrement: with 3 lives, "Harvest_3"
			// plays and then lives drop to 2.
			anims.SwitchToState( "Harvest_" + Lives );
			// Installed only when no other animation is registered. The handler removes itself on
			// its first run.
			if ( onCollectAnimation == null )
				onCollectAnimation += DefaultCollectAnimation;

			base.CollectLivesChange();
		}

		private IEnumerator DefaultCollectAnimation( EntityCollectable _entityCollectable )
		{
			onCollectAnimation -= DefaultCollectAnimation;
			ComponentMapObjectData map = GetData<ComponentMapObjectData>();

			map.IsClickableSet( this, false, 5 );

			yield return null;
			// Clicks come back 0.6 seconds before the animation ends.
			yield return new WaitForSeconds( anims.TimeTillAnimationEnd - 0.6f );

			map.IsClickableReset( this );
		}

		public override void Destroy( bool _isClearing = false, bool _removeViewObject = true )
		{
			// Clearing skips the OnRemoved notification.
			if ( !_isClearing )
				OnRemoved.Execute( this );

			base.Destroy( _isClearing, _removeViewObject );
		}
	}
}
