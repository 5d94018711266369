/*
 * Keeps the live entity logic objects of one player's farm, saves them to JSON and restores them,
 * and makes or removes their views when the active player changes. BeforeDeserialize destroys the
 * farm's entities and any stray child logic objects, then resets the id counter to the number of
 * map defaults. Deserialize then recreates each map default (id = index + 1) that is not marked
 * removed, pairing it with the save that carries its id. It creates the remaining saves from their
 * data id. Entities handed to Add while IsLoading is set are gathered in loaded, and are activated
 * and then started only after every save has been processed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Mimenia.SDK.Entities
{
	/// <summary>
	/// The entities of a player's farm, their logic objects its children. The map's own entities
	/// (defaults, ids 1..n) are made on every load and take what their save holds; the others come
	/// from the save. Views exist only while the player is Player.Active.
	/// </summary>
	public class PlayerEntities : PlayerStored
	{
		public const string NameShort = "en";

		[Serializable]
		public class DefaultEntity
		{
			public EntityData Data;
			public Vector3 Position;
		}

		/// <summary>
		/// Map-placed entities; the entry at index i owns entity id i + 1.
		/// </summary>
		[SerializeField]
		private List<DefaultEntity> defaults = new List<DefaultEntity>();

		/// <summary>
		/// Every live entity of this farm, in the order Add received them.
		/// </summary>
		private readonly List<EntityBase> entities = new List<EntityBase>();
		/// <summary>
		/// Entities added during the current Deserialize, held back for activation until all exist.
		/// </summary>
		private readonly List<EntityBase> loaded = new List<EntityBase>();
		/// <summary>
		/// Ids of default entities removed in play, saved under "rm" so they are not recreated.
		/// </summary>
		private readonly List<int> removedDefaults = new List<int>();
		/// <summary>
		/// Data of entities kept off the map, saved under "st" by data id.
		/// </summary>
		private readonly List<EntityData> stored = new List<EntityData>();
		/// <summary>
		/// Highest entity id handed out so far; never below defaults.Count once TakeId runs.
		/// </summary>
		private int lastId;

		internal bool IsLoading { get; private set; }

		/// <summary>
		/// True when no player is active or this farm's player is the active one.
		/// </summary>
		internal bool IsShown => Player.Active == null || Player.Active == Player;

		public override string GetNameShort()
		{
			return NameShort;
		}

		public override bool CanSave()
		{
			return true;
		}

		private void OnEnable()
		{
			Player.OnActiveChanged += OnActiveChanged;
		}

		private void OnDisable()
		{
			Player.OnActiveChanged -= OnActiveChanged;
		}

		public List<T> GetEntities<T>() where T : EntityBase
		{
			List<T> result = new List<T>();
			foreach ( EntityBase entity in entities )
			{
				if ( entity is T found )
					result.Add( found );
			}

			return result;
		}

		public EntityBase GetEntity( EntityData _data )
		{
			return entities.Find( _e => _e.EntityData == _data );
		}

		/// <summary>
		/// The first entity whose EntityData is named _tag.
		/// </summary>
		public EntityBase GetEntity( string _tag )
		{
			return entities.Find( _e => _e.EntityData.name == _tag );
		}

		/// <summary>
		/// The entities the player keeps in storage (off the map) that pass _filter.
		/// </summary>
		public IEnumerable<EntityData> GetEntitiesInStorage( Predicate<EntityData> _filter )
		{
			return stored.FindAll( _filter );
		}

		/// <summary>
		/// Clears the farm before a load.
		/// </summary>
		public override void BeforeDeserialize( JsonObject _data )
		{
			// The snapshot is destroyed below and also tells this farm's logic objects apart from
			// strays.
			List<EntityBase> own = new List<EntityBase>( entities );
			foreach ( EntityBase entity in own )
			{
				if ( entity.Controller == this )
					entity.Destroy( true );
			}

			// Logic objects copied along with a cloned player object are not this farm's.
			foreach ( EntityBase entity in GetComponentsInChildren<EntityBase>( true ) )
			{
				if ( !own.Contains( entity ) )
					UnityEngine.Object.Destroy( entity.gameObject );
			}

			entities.Clear();
			removedDefaults.Clear();
			stored.Clear();
			// Fresh ids start above the default range; with 3 defaults the first new id is 4.
			lastId = defaults.Count;
		}

		public override void Deserialize( JsonObject _data )
		{
			JsonArray removed = _data.Get<JsonArray>( "rm" );
			if ( removed != null )
			{
				foreach ( object id in removed )
					removedDefaults.Add( Convert.ToInt32( id ) );
			}

			JsonArray storedIds = _data.Get<JsonArray>( "st" );
			if ( storedIds != null )
			{
				foreach ( object id in storedIds )
				{
					EntityData data = FindData( Convert.ToInt32( id ) );
					if ( data != null )
						stored.Add( data );
				}
			}

			List<JsonObject> saves = new List<JsonObject>();
			JsonArray saveList = _data.Get<JsonArray>( "e" );
			if ( saveList != null )
			{
				foreach ( JsonObject save in saveList )
				{
					saves.Add( save );
					// Raised to the highest saved id so ids taken later cannot repeat a saved one.
					lastId = Mathf.Max( lastId, save.Get( "eID", 0 ) );
				}
			}

			IsLoading = true;
			loaded.Clear();
			for ( int i = 0; i < defaults.Count; i++ )
			{
				int id = i + 1;
				if ( removedDefaults.Contains( id ) )
					continue;

				// Null when no save has this id; removing null then leaves the list as it is.
				JsonObject save = saves.Find( _s => _s.Get( "eID", 0 ) == id );
				saves.Remove( save );
				EntityBase.Create( defaults[i].Data, defaults[i].Position, save, this, id );
			}

			// What is left are saves of non-default entities; one whose data id resolves to
			// nothing is skipped.
			foreach ( JsonObject save in saves )
			{
				EntityData data = FindData( save.Get( "d", -1 ) );
				if ( data != null )
					EntityBase.Create( data, Vector3.zero, save, this );
			}

			IsLoading = false;

			// Every new entity is activated before any is started, and one no longer in entities
			// by then is not started.
			List<EntityBase> created = new List<EntityBase>( loaded );
			loaded.Clear();
			foreach ( EntityBase entity in created )
				entity.Activate();

			foreach ( EntityBase entity in created )
			{
				if ( entities.Contains( entity ) )
					entity.Start();
			}
		}

		public override JsonObject Serialize()
		{
			JsonArray saves = new JsonArray( entities.Count );
			foreach ( EntityBase entity in entities )
			{
				// Temporary entities are left out of the save and are not recreated on load.
				if ( entity.IsTemporary )
					continue;

				JsonObject save = entity.Serialize();
				if ( save != null )
					saves.Add( save );
			}

			JsonArray removed = new JsonArray( removedDefaults.Count );
			foreach ( int id in removedDefaults )
				removed.Add( id );

			JsonArray storedIds = new JsonArray( stored.Count );
			foreach ( EntityData data in stored )
				storedIds.Add( data.id );

			return new JsonObject { { "e", saves }, { "rm", removed }, { "st", storedIds } };
		}

		/// <summary>
		/// A saved id when there is one (kept unique from then on), else the next free id.
		/// </summary>
		internal int TakeId( int _savedId )
		{
			// Example with 3 defaults and lastId 0: a saved id of 0 returns 4, while a saved id of
			// 7 returns 7 and the next fresh id is 8.
			lastId = Mathf.Max( lastId, defaults.Count );
			if ( _savedId > 0 )
			{
				lastId = Mathf.Max( lastId, _savedId );
				return _savedId;
			}

			return ++lastId;
		}

		internal void Add( EntityBase _entity )
		{
			entities.Add( _entity );
			if ( IsLoading )
				loaded.Add( _entity );
		}

		internal void Remove( EntityBase _entity, bool _isClearing )
		{
			entities.Remove( _entity );
			// Only a default removed outside a clear is recorded, so it stays gone after the next
			// load.
			if ( _entity.IsDefault && !_isClearing )
				removedDefaults.AddOnce( _entity.ID );
		}

		private EntityData FindData( int _id )
		{
			// Looks in the entity database first, then among the map defaults by data id.
			EntityData data = EntityDatabase.Get( _id );
			if ( data != null )
				return data;

			DefaultEntity placed = defaults.Find( _d => _d.Data.id == _id );
			return placed != null ? placed.Data : null;
		}

		private void OnActiveChanged( Player _active )
		{
			bool isShown = IsShown;
			foreach ( EntityBase entity in new List<EntityBase>( entities ) )
			{
				if ( isShown )
					entity.ViewObjectCreate();
				else
					entity.ViewObjectDestroy();
			}
		}
	}
}
