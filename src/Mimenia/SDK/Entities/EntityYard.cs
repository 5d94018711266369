using System.Collections.Generic;
using UnityEngine;

namespace Mimenia.SDK.Entities
{
	/// <summary>
	/// A paddock holding animals of one type (filter value "animal") up to "max". The animals'
	/// views are children of the yard's view, so they walk in its space: the yard's centre is
	/// their local zero and YardSize (the map size on x and z) their room.
	/// </summary>
	public class EntityYard : EntityBase
	{
		public List<EntityAnimal> Units { get; } = new List<EntityAnimal>();

		public EntityData UnitType => FilterValues.GetValue<EntityData>( EntityData, "animal", null );

		public int MaxUnits => FilterValues.GetValue( EntityData, "max", 0 );

		public Vector2 YardSize
		{
			get
			{
				Vector3 size = GetData<ComponentMapObjectData>().MapSize;
				return new Vector2( size.x, size.z );
			}
		}

		protected override void Init()
		{
			base.Init();
			OnEntityDestroy += OnUnitDestroy;
		}

		/// <summary>
		/// Moves the animal into this yard (out of its former one).
		/// </summary>
		public void UnitAdd( EntityAnimal _unit, bool _forced )
		{
			if ( _unit.Yard != null && _unit.Yard != this )
				_unit.Yard.Units.Remove( _unit );

			Units.AddOnce( _unit );
			AttachView( _unit );
			_unit.Yard = this;
		}

		/// <summary>
		/// The walk path drawn in the yard's view; the animals roam the whole yard when it is empty.
		/// </summary>
		public UnitPath GetPath()
		{
			return ViewObject.Path;
		}

		protected override void OnViewEnable()
		{
			base.OnViewEnable();
			foreach ( EntityAnimal unit in Units )
				AttachView( unit );
		}

		protected override void OnViewDisable()
		{
			base.OnViewDisable();

			// The animals keep their views when the yard's view goes.
			foreach ( EntityAnimal unit in Units )
			{
				if ( unit.ViewObjectTransform != null && unit.ViewObjectTransform.parent == ViewObjectTransform )
					unit.ViewObjectTransform.SetParent( null );
			}
		}

		public override void Destroy( bool _isClearing = false, bool _removeViewObject = true )
		{
			OnEntityDestroy -= OnUnitDestroy;
			base.Destroy( _isClearing, _removeViewObject );

			foreach ( EntityAnimal unit in Units.ToArray() )
			{
				if ( unit.Yard == this )
					unit.Yard = null;
			}

			Units.Clear();
		}

		private void OnUnitDestroy( EntityBase _entity, bool _isClearing )
		{
			EntityAnimal unit = _entity as EntityAnimal;
			if ( unit != null )
				Units.Remove( unit );
		}

		/// <summary>
		/// Parents the animal's view to the yard's view and keeps it inside the yard.
		/// </summary>
		private void AttachView( EntityAnimal _unit )
		{
			Transform view = _unit.ViewObjectTransform;
			if ( view == null || ViewObjectTransform == null )
				return;

			view.SetParent( ViewObjectTransform );
			Vector2 half = YardSize * 0.5f;
			Vector3 local = view.localPosition;
			view.localPosition = new Vector3( Mathf.Clamp( local.x, -half.x, half.x ), local.y, Mathf.Clamp( local.z, -half.y, half.y ) );
		}
	}
}
