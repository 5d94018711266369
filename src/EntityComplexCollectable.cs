/*
 * A collectable whose lives come from its clear steps, one life per step, with the required item
 * taken from the step that matches the current stage. A ModeSwitcher in the view shows the stage
 * as LivesMax - Lives. The stage advances on collection when AutoAdvanceStages is set, or when a
 * BUILD state change arrives. Forced hiding is kept as the BROKEN entity state: the view object is
 * removed and cannot be instantiated again until hiding is cleared.
 */
using System;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using UnityEngine;

[HideEntities]
public class EntityComplexCollectable : EntityCollectable, IEntityHidden
{
	[Serializable]
	public class ClearStep
	{
		[Id( typeof( ItemDatabase ) )]
		public int[] ItemRequired;
	}

	public ClearStep[] ClearSteps = new ClearStep[0];
	public bool AutoAdvanceStages = true;

	[SerializeField]
	[Tooltip( "Если истина - сущность будет принудительно скрыта пока значение не будет изменено вручную" )]
	private bool isForcedHidden;

	private ModeSwitcher liveModes;

	public bool IsForcedHidden
	{
		// Reads the entity state rather than the serialized field, so a BROKEN state set from
		// anywhere also counts as hidden.
		get { return CurrentEntityState == EntityState.BROKEN; }
		set
		{
			if ( IsForcedHidden == value )
				return;

			CurrentEntityState = value ? EntityState.BROKEN : EntityState.NONE;

			if ( value )
				ViewObjectDestroy();
			else
				ViewObjectCreate();
		}
	}

	public override ItemData ItemRequired
	{
		get
		{
			// The stage index equals the lives already spent. For example, with 3 steps and Lives
			// 1 the index is 2, so the third step decides the item; when no step is found, no item
			// is required.
			ClearStep step = ClearSteps.Get( LivesMax - Lives );
			if ( step == null )
				return null;

			return ItemDatabase.instance[ step.ItemRequired.First( -1 ) ];
		}
	}

	protected override void Init()
	{
		// The serialized flag only seeds the state here; later changes go through this property.
		IsForcedHidden = isForcedHidden;

		base.Init();

		// This replaces the lives that base.Init read from filter values. An empty ClearSteps
		// gives 0 lives.
		LivesMax = ( byte ) ClearSteps.Length;
		Lives = LivesMax;
		GetData<ComponentMapObjectData>().IsDraggable = false;
		// With manual advancing, the last collection does not destroy the entity in DoCollect;
		// AdvanceStage destroys it instead.
		AutoDestroy = AutoAdvanceStages;
	}

	protected override GameObject ViewObjectInstantiate( EntityData _entity )
	{
		if ( IsForcedHidden )
			return null;

		return base.ViewObjectInstantiate( _entity );
	}

	protected override void OnViewEnable()
	{
		liveModes = GetViewComponentInChildren<ModeSwitcher>();

		AdvanceStage();
	}

	protected override void OnViewDisable()
	{
		base.OnViewDisable();

		liveModes = null;
	}

	public void AdvanceStage()
	{
		int ls = LivesMax - Lives;

		if ( liveModes != null )
		{
			// Destruction waits until the final stage is already shown and no lives remain. For
			// example, with 2 steps and Lives 0, the first call moves the mode from 1 to 2 and the
			// next call destroys the entity.
			if ( liveModes.Mode == ls && Lives <= 0 )
				DestroySelf();

			liveModes.Mode = ls;
		}
	}

	protected override void CollectLivesChange()
	{
		base.CollectLivesChange();
		if ( liveModes != null && AutoAdvanceStages )
			AdvanceStage();
	}

	protected override EntityState OnStateChanged( EntityState _newState )
	{
		// BUILD is turned into a stage advance and the current state is kept, so this entity never
		// enters BUILD.
		if ( _newState == EntityState.BUILD )
		{
			AdvanceStage();
			return CurrentEntityState;
		}

		return _newState;
	}
}
