using System;
using UnityEngine;

namespace Mimenia.SDK.Entities
{
	/// <summary>
	/// A townsperson (a dock's driver, ...). Citizens are made by the entities they belong to and
	/// are not saved. Before its view is made every OnThisVisibilityConfirm handler is asked; any
	/// false keeps it hidden.
	/// </summary>
	public class EntityCitizen : EntityBase
	{
		public event Func<EntityBase, bool> OnThisVisibilityConfirm;

		protected override void Init()
		{
			base.Init();
			IsTemporary = true;
		}

		protected override GameObject ViewObjectInstantiate( EntityData _entity )
		{
			if ( OnThisVisibilityConfirm != null )
			{
				foreach ( Func<EntityBase, bool> confirm in OnThisVisibilityConfirm.GetInvocationList() )
				{
					if ( !confirm( this ) )
						return null;
				}
			}

			return base.ViewObjectInstantiate( _entity );
		}

		public void PlayHello()
		{
			GetData<ComponentAnimatorData>().SwitchToState( "hello" );
		}
	}
}
