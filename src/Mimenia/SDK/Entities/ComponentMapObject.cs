using System;
using System.Collections.Generic;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Interfaces;
using UnityEngine;

namespace Mimenia.SDK.Entities
{
	/// <summary>
	/// The entity as a map object: its transform and gameObject are the view's, and it is
	/// registered with GameCamera while the view exists, so taps on the view reach its data.
	/// </summary>
	public class ComponentMapObject : MonoBehaviour, IMapObject, IEntityComponent
	{
		private ComponentMapObjectData data;

		GameObject IMapObject.gameObject => data.Entity.ViewGameObject;
		Transform IMapObject.transform => data.Entity.ViewObjectTransform;
		Vector3 IMapObject.Size => data.MapSize;
		bool IMapObject.IsClickable => data.IsClickable;
		bool IMapObject.IsDynamic => data.IsDynamic;

		void IClickable.OnTap()
		{
			data.OnObjectSelect();
		}

		object IEntityComponent.Data => data;

		void IEntityComponent.Build( EntityBase _entity )
		{
			data = new ComponentMapObjectData( _entity );
		}

		void IEntityComponent.OnViewCreate()
		{
			GameCamera.Register( this );
		}

		void IEntityComponent.OnViewDestroy()
		{
			Unregister();
		}

		void IEntityComponent.Release()
		{
			Unregister();
		}

		private void Unregister()
		{
			data.Deselect();
			GameCamera.Unregister( this );
		}
	}

	/// <summary>
	/// Tap handling of a map object. A tap raises OnSelectFirst; when no handler returns true the
	/// object becomes the selected one, and the next tap on it raises OnSelectSecond (a first tap
	/// again once the window that tap opened has closed). Taps are
	/// ignored while not clickable: the owner of the highest priority decides (clickable when
	/// nobody has a say).
	/// </summary>
	public class ComponentMapObjectData
	{
		private static ComponentMapObjectData selected;

		private readonly List<(object owner, bool value, int priority)> clickable = new List<(object owner, bool value, int priority)>();

		private WindowBase window;

		internal EntityBase Entity { get; private set; }
		public bool IsDraggable { get; set; } = true;
		public bool IsDynamic { get; set; }

		public Vector3 MapSize => Entity.EntityData.size;

		public bool IsClickable
		{
			get
			{
				if ( clickable.Count == 0 )
					return true;

				var decider = clickable[0];
				foreach ( var entry in clickable )
				{
					if ( entry.priority >= decider.priority )
						decider = entry;
				}

				return decider.value;
			}
		}

		public event Func<bool, bool> OnSelectFirst;
		public event Action<bool> OnSelectSecond;

		internal ComponentMapObjectData( EntityBase _entity )
		{
			Entity = _entity;
		}

		public void IsClickableSet( object _owner, bool _value, int _priority = 0 )
		{
			IsClickableReset( _owner );
			clickable.Add( ( _owner, _value, _priority ) );
		}

		public void IsClickableReset( object _owner )
		{
			clickable.RemoveAll( _e => _e.owner == _owner );
		}

		/// <summary>
		/// Does what a tap on the object does.
		/// </summary>
		public void OnObjectSelect()
		{
			if ( !IsClickable )
				return;

			bool isCurrent = Entity.Player.IsCurrent();

			if ( selected == this && ( window == null || window.IsOpened ) )
			{
				OnSelectSecond.Execute( isCurrent );
				return;
			}

			bool handled = false;
			if ( OnSelectFirst != null )
			{
				foreach ( Func<bool, bool> handler in OnSelectFirst.GetInvocationList() )
					handled |= handler( isCurrent );
			}

			selected = handled ? null : this;
			if ( !handled && isCurrent )
				OpenWindow();
		}

		/// <summary>
		/// A tap nobody handled opens the entity's window, if its data names one.
		/// </summary>
		private void OpenWindow()
		{
			if ( string.IsNullOrEmpty( Entity.EntityData.Window ) )
				return;

			foreach ( WindowBase window in GUIManager.Instance.GetComponentsInChildren<WindowBase>( true ) )
			{
				if ( window.GetType().Name == Entity.EntityData.Window )
				{
					this.window = window;
					window.Open( Entity );
					return;
				}
			}
		}

		internal void Deselect()
		{
			if ( selected == this )
				selected = null;
		}
	}
}
