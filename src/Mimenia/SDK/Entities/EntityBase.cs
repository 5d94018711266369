using System;
using System.Collections.Generic;
using UnityEngine;

namespace Mimenia.SDK.Entities
{
	/// <summary>
	/// A Component* behaviour of an entity's logic object: it builds the entity's data object for
	/// GetData and may follow the view and write its part of the save.
	/// </summary>
	internal interface IEntityComponent
	{
		object Data { get; }
		void Build( EntityBase _entity );

		void OnViewCreate()
		{
		}

		void OnViewDestroy()
		{
		}

		void Release()
		{
		}

		void Write( JsonObject _data )
		{
		}

		void Read( JsonObject _data )
		{
		}
	}

	/// <summary>
	/// Logic of one entity of a player's farm. It lives on an inactive GameObject under its
	/// controller (the player's PlayerEntities), so the engine never calls its Start or Update: the
	/// controller starts it. Its view is a separate GameObject made from EntityData.prefab.
	/// </summary>
	public class EntityBase : MonoBehaviour
	{
		public static event Action<EntityBase> OnEntityCreate;
		public static event Action<EntityBase, bool> OnEntityDestroy;

		private static readonly Dictionary<string, Type> entityTypes = new Dictionary<string, Type>();

		public EntityData EntityData { get; private set; }
		public PlayerEntities Controller { get; private set; }
		public Player Player => Controller.Player;
		public int ID { get; private set; }

		/// <summary>
		/// Placed by the map itself (PlayerEntities' defaults) rather than by the player.
		/// </summary>
		public bool IsDefault { get; private set; }

		/// <summary>
		/// Temporary entities are left out of the save.
		/// </summary>
		public bool IsTemporary { get; set; }

		/// <summary>
		/// True during Init, Deserialize and the first state set.
		/// </summary>
		protected bool IsInitializing { get; private set; }

		public EntityView ViewObject { get; private set; }
		public GameObject ViewGameObject => ViewObject != null ? ViewObject.gameObject : null;
		public Transform ViewObjectTransform => ViewObject != null ? ViewObject.transform : null;
		public Vector3 ViewObjectWorldPosition => ViewObject != null ? ViewObject.transform.position : position;

		public Vector3 ViewObjectPosition
		{
			set
			{
				position = value;
				if ( ViewObject != null )
					ViewObject.transform.position = value;
			}
		}

		/// <summary>
		/// The view's child named "BubbleNode", or the view root; null without a view.
		/// </summary>
		public Transform BubbleNode
		{
			get
			{
				if ( ViewObject == null )
					return null;

				Transform node = FindChild( ViewObject.transform, "BubbleNode" );
				return node != null ? node : ViewObject.transform;
			}
		}

		private EntityState currentState = EntityState.NONE;

		/// <summary>
		/// Setting asks OnStateChanged which state to take, stores it, then calls
		/// OnAfterStateChanged(from, to). Setting the same state runs both again.
		/// </summary>
		public EntityState CurrentEntityState
		{
			get { return currentState; }
			set
			{
				EntityState from = currentState;
				EntityState to = OnStateChanged( value );
				currentState = to;
				OnAfterStateChanged( from, to );
			}
		}

		private Vector3 position;
		private IEntityComponent[] components = new IEntityComponent[0];
		private bool isDestroyed;

		/// <summary>
		/// Makes an entity of _data: its logic object (a copy of the logic prefab, or a new object
		/// with EntityClass) and components, Init, Deserialize(_save), OnEntityCreate, then the view
		/// at _position, the first state and Start (after the whole load while the controller loads).
		/// </summary>
		public static EntityBase Create( EntityData _data, Vector3 _position, JsonObject _save, PlayerEntities _controller )
		{
			return Create( _data, _position, _save, _controller, 0 );
		}

		internal static EntityBase Create( EntityData _data, Vector3 _position, JsonObject _save, PlayerEntities _controller, int _defaultId )
		{
			EntityBase template = _data.logicPrefab;
			Type type = template != null ? template.GetType() : GetEntityType( _data.EntityClass );
			GameObject go = template != null ? Instantiate( template.gameObject ) : new GameObject();
			go.name = _data.name;
			go.SetActive( false );
			go.transform.SetParent( _controller.transform, false );
			AddComponents( go, _data );

			EntityBase entity = ( EntityBase ) go.GetComponent( type );
			if ( entity == null )
				entity = ( EntityBase ) go.AddComponent( type );
			entity.EntityData = _data;
			entity.Controller = _controller;
			entity.position = _position;
			entity.IsDefault = _defaultId != 0;
			entity.ID = _defaultId != 0 ? _defaultId : _controller.TakeId( _save.Get( "eID", 0 ) );

			List<IEntityComponent> list = new List<IEntityComponent>();
			foreach ( MonoBehaviour behaviour in go.transform.GetComponents<MonoBehaviour>() )
			{
				if ( behaviour is IEntityComponent component )
				{
					component.Build( entity );
					list.Add( component );
				}
			}
			entity.components = list.ToArray();

			entity.IsInitializing = true;
			entity.Init();
			if ( _save != null )
				entity.Deserialize( _save );

			_controller.Add( entity );
			OnEntityCreate.Execute( entity );

			if ( !_controller.IsLoading )
			{
				entity.Activate();
				if ( !entity.isDestroyed )
					entity.Start();
			}

			return entity;
		}

		private static Type GetEntityType( string _name )
		{
			if ( string.IsNullOrEmpty( _name ) )
				return typeof( EntityDefault );

			if ( !entityTypes.TryGetValue( _name, out Type type ) )
				entityTypes[_name] = type = Array.Find( typeof( EntityBase ).Assembly.GetTypes(), _t => _t.Name == _name && typeof( EntityBase ).IsAssignableFrom( _t ) );

			return type;
		}

		/// <summary>
		/// Every entity is a map object with an animator; the job queue and filter come with their
		/// settings. The class's RequireComponent types are added with the class itself.
		/// </summary>
		private static void AddComponents( GameObject _go, EntityData _data )
		{
			AddComponent<ComponentMapObject>( _go, true );
			AddComponent<ComponentAnimator>( _go, true );
			AddComponent<ComponentJobQueue>( _go, _data.GetSettings<ComponentJobQueueSettings>() != null );
			AddComponent<ComponentFilter>( _go, _data.GetSettings<ComponentFilterSettings>() != null );
		}

		private static void AddComponent<T>( GameObject _go, bool _needed ) where T : Component
		{
			if ( _needed && _go.GetComponent<T>() == null )
				_go.AddComponent<T>();
		}

		/// <summary>
		/// Makes the view (when the controller's player is the one shown) and sets the first state.
		/// </summary>
		internal void Activate()
		{
			if ( isDestroyed )
				return;

			IsInitializing = true;
			ViewObjectCreate();
			if ( ViewObject == null )
				CurrentEntityState = CurrentEntityState;
			IsInitializing = false;
		}

		protected virtual void Init()
		{
		}

		/// <summary>
		/// Called by the controller once the entity (and every entity of the same load) exists.
		/// </summary>
		public virtual void Start()
		{
		}

		public T GetData<T>() where T : class
		{
			foreach ( IEntityComponent component in components )
			{
				if ( component.Data is T data )
					return data;
			}

			return GetSettings<T>();
		}

		protected T GetSettings<T>() where T : class
		{
			return EntityData.GetSettings<T>();
		}

		protected T GetViewComponentInChildren<T>() where T : Component
		{
			return ViewObject != null ? ViewObject.GetComponentInChildren<T>( true ) : null;
		}

		public void ViewObjectCreate()
		{
			ViewObjectCreate( ViewObjectWorldPosition );
		}

		/// <summary>
		/// Moves the view to _position, or makes it there (only for the shown player): an EntityView
		/// on its root, the components and IEntityView parts told, OnViewEnable, the state set again.
		/// </summary>
		public void ViewObjectCreate( Vector3 _position )
		{
			ViewObjectPosition = _position;
			if ( ViewObject != null || isDestroyed || !Controller.IsShown )
				return;

			GameObject go = ViewObjectInstantiate( EntityData );
			if ( go == null )
				return;

			go.SetActive( true );
			go.transform.position = position;
			EntityView view = go.GetComponent<EntityView>();
			if ( view == null )
				view = go.AddComponent<EntityView>();

			view.Entity = this;
			ViewObject = view;

			foreach ( IEntityComponent component in components )
				component.OnViewCreate();

			foreach ( MonoBehaviour behaviour in go.GetComponentsInChildren<MonoBehaviour>( true ) )
			{
				if ( behaviour is IEntityView part )
					part.Init( this, EntityData );
			}

			OnViewEnable();
			CurrentEntityState = CurrentEntityState;
		}

		public void ViewObjectDestroy()
		{
			if ( ViewObject == null )
				return;

			if ( ViewObject.Entity != this )
			{
				ViewObject = null;
				return;
			}

			position = ViewObject.transform.position;
			OnViewDisable();
			foreach ( IEntityComponent component in components )
				component.OnViewDestroy();

			ViewObjectDestructor();
			ViewObject = null;
		}

		protected virtual GameObject ViewObjectInstantiate( EntityData _entity )
		{
			return _entity.prefab != null ? Instantiate( _entity.prefab ) : new GameObject( _entity.name );
		}

		protected virtual void ViewObjectDestructor()
		{
			ViewObject.Entity = null;
			UnityEngine.Object.Destroy( ViewObject.gameObject );
		}

		protected virtual void OnViewEnable()
		{
		}

		protected virtual void OnViewDisable()
		{
		}

		protected virtual EntityState OnStateChanged( EntityState _newState )
		{
			return _newState;
		}

		protected virtual void OnAfterStateChanged( EntityState _from, EntityState _newState )
		{
		}

		/// <summary>
		/// Raises OnEntityDestroy, leaves the controller, removes the view (or, when told not to,
		/// only detaches it so the caller can still animate it) and destroys the logic object.
		/// _isClearing means the whole farm is being cleared, not a removal by play.
		/// </summary>
		public virtual void Destroy( bool _isClearing = false, bool _removeViewObject = true )
		{
			if ( isDestroyed )
				return;

			isDestroyed = true;
			OnEntityDestroy.Execute( this, _isClearing );
			Controller.Remove( this, _isClearing );

			if ( _removeViewObject )
			{
				ViewObjectDestroy();
			}
			else if ( ViewObject != null && ViewObject.Entity == this )
			{
				// OnViewDisable is left out: the caller goes on using the kept view.
				foreach ( IEntityComponent component in components )
					component.OnViewDestroy();
				ViewObject.Entity = null;
			}

			foreach ( IEntityComponent component in components )
				component.Release();

			UnityEngine.Object.Destroy( gameObject );
		}

		/// <summary>
		/// Writes "eID", the data id "d", the position ("x", "y", "z"), the state "es" and the
		/// components' data.
		/// </summary>
		public virtual JsonObject Serialize()
		{
			Vector3 pos = ViewObjectWorldPosition;
			JsonObject data = new JsonObject
			{
				{ "eID", ID },
				{ "d", EntityData.id },
				{ "x", pos.x },
				{ "y", pos.y },
				{ "z", pos.z },
				{ "es", ( int ) currentState }
			};

			foreach ( IEntityComponent component in components )
				component.Write( data );

			return data;
		}

		/// <summary>
		/// Restores what Serialize wrote; missing keys keep the current values, so a partial save
		/// (a default entity's delta) applies over the map's placement.
		/// </summary>
		public virtual void Deserialize( JsonObject _data )
		{
			if ( _data.ContainsKey( "x" ) )
				position = new Vector3( _data.Get( "x", 0f ), _data.Get( "y", 0f ), _data.Get( "z", 0f ) );

			if ( _data.ContainsKey( "es" ) )
				currentState = ( EntityState ) _data.Get( "es", 0 );

			foreach ( IEntityComponent component in components )
				component.Read( _data );
		}

		private static Transform FindChild( Transform _parent, string _name )
		{
			for ( int i = 0; i < _parent.childCount; i++ )
			{
				Transform child = _parent.GetChild( i );
				if ( child.name == _name )
					return child;

				Transform found = FindChild( child, _name );
				if ( found != null )
					return found;
			}

			return null;
		}
	}
}
