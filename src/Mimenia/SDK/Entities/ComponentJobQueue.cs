using System;
using System.Collections.Generic;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Tools;
using UnityEngine;

namespace Mimenia.SDK.Entities
{
	/// <summary>
	/// Gives the entity a production queue (ComponentJobQueueData) from its EntityData's
	/// ComponentJobQueueSettings; the queue advances on Clocks.OnTick and is saved with the entity.
	/// </summary>
	public class ComponentJobQueue : MonoBehaviour, IEntityComponent
	{
		private ComponentJobQueueData data;

		object IEntityComponent.Data => data;

		void IEntityComponent.Build( EntityBase _entity )
		{
			data = new ComponentJobQueueData( _entity );
			Clocks.OnTick += data.Check;
		}

		void IEntityComponent.Release()
		{
			Clocks.OnTick -= data.Check;
		}

		void IEntityComponent.Write( JsonObject _data )
		{
			_data["jq"] = data.Serialize();
		}

		void IEntityComponent.Read( JsonObject _data )
		{
			data.Deserialize( _data.Get<JsonObject>( "jq" ) );
		}
	}

	/// <summary>
	/// Production settings of an EntityData: the recipes it makes, the basket image and how many
	/// jobs may wait behind the running one.
	/// </summary>
	[Serializable]
	public class ComponentJobQueueSettings
	{
		public List<ItemCraftData> RecipeList = new List<ItemCraftData>();
		public Sprite CollectorImage;
		public int QueueSlots;

		/// <summary>
		/// The recipe whose product is _itemId, or null.
		/// </summary>
		public ItemCraftData GetRecipe( int _itemId )
		{
			return RecipeList.Find( _r => _r.Item.id == _itemId );
		}
	}

	/// <summary>
	/// A queue of jobs: the head job runs its recipe's time, then becomes a drop (its product) and
	/// the next one starts where it ended; the entity is PRODUCE while a job runs, IDLE after. Drops
	/// wait until claimed into the owner player's items.
	/// </summary>
	public class ComponentJobQueueData
	{
		private readonly EntityBase entity;
		private readonly Queue<EntityJob> jobs = new Queue<EntityJob>();
		private readonly List<EntityDrop> drops = new List<EntityDrop>();
		private bool isBeginPending;

		public ComponentJobQueueSettings Settings { get; private set; }

		public event Action<ComponentJobQueueData, EntityJob> OnProduceBegin;
		public event Action<ComponentJobQueueData, EntityJob> OnProduceFinish;
		public event Action<ComponentJobQueueData, EntityJob> OnDropClaimed;

		internal ComponentJobQueueData( EntityBase _entity )
		{
			entity = _entity;
			Settings = _entity.EntityData.GetSettings<ComponentJobQueueSettings>() ?? new ComponentJobQueueSettings();
		}

		public bool GotDrop()
		{
			return drops.Count > 0;
		}

		public EntityDrop[] GetDrop()
		{
			return drops.ToArray();
		}

		public EntityJob GetCurrentJob()
		{
			return jobs.Count > 0 ? jobs.Peek() : null;
		}

		/// <summary>
		/// Every job of the queue, the running one first.
		/// </summary>
		public Queue<EntityJob> GetJobs()
		{
			return jobs;
		}

		public int GetQueueSlots()
		{
			return Settings.QueueSlots;
		}

		/// <summary>
		/// Queues the recipe; it starts at once when nothing runs. The ingredients are the caller's
		/// business.
		/// </summary>
		public void AddJob( ItemCraftData _recipe )
		{
			EntityJob job = new EntityJob( _recipe );
			jobs.Enqueue( job );
			if ( jobs.Count == 1 )
				Begin( job, Clocks.time );
		}

		private void Begin( EntityJob _job, long _start )
		{
			_job.StartTime = _start;
			entity.CurrentEntityState = EntityState.PRODUCE;
			OnProduceBegin.Execute( this, _job );
		}

		/// <summary>
		/// Adds every drop to the owner player's items, all or none: false (and nothing taken) when
		/// there is none or they don't fit.
		/// </summary>
		public bool ClaimDropAll( bool _showEffects, GameObject _obj, DisplayType _display )
		{
			if ( drops.Count == 0 )
				return false;

			PlayerItems items = entity.Player.Items;
			List<Item> products = new List<Item>( drops.Count );
			foreach ( EntityDrop drop in drops )
				products.Add( ( Item ) drop );

			if ( !items.CanAddItems( products ) )
				return false;

			EntityDrop[] claimed = drops.ToArray();
			drops.Clear();
			items.AddItems( products, entity.ViewGameObject, StatisticTag.RECIPE, ProcessMethod.Reject,
				_showEffects ? _display : DisplayType.None );

			foreach ( EntityDrop drop in claimed )
				OnDropClaimed.Execute( this, drop.Job );

			return true;
		}

		/// <summary>
		/// Finishes the jobs whose time has come; a job restored from a save is announced with
		/// OnProduceBegin on the first check.
		/// </summary>
		internal void Check()
		{
			if ( isBeginPending )
			{
				isBeginPending = false;
				if ( jobs.Count > 0 && Clocks.time < jobs.Peek().FinishTime )
					OnProduceBegin.Execute( this, jobs.Peek() );
			}

			while ( jobs.Count > 0 && Clocks.time >= jobs.Peek().FinishTime )
			{
				EntityJob job = jobs.Dequeue();
				drops.Add( new EntityDrop( job ) );
				entity.CurrentEntityState = EntityState.IDLE;
				OnProduceFinish.Execute( this, job );

				if ( jobs.Count > 0 )
					Begin( jobs.Peek(), job.FinishTime );
			}
		}

		/// <summary>
		/// "j": the jobs as { "r": product id, "t": start time }, "d": the drops' product ids.
		/// </summary>
		internal JsonObject Serialize()
		{
			JsonArray jobList = new JsonArray( jobs.Count );
			foreach ( EntityJob job in jobs )
				jobList.Add( new JsonObject { { "r", job.Recipe.Item.id }, { "t", job.StartTime } } );

			JsonArray dropList = new JsonArray( drops.Count );
			foreach ( EntityDrop drop in drops )
				dropList.Add( drop.Job.Recipe.Item.id );

			return new JsonObject { { "j", jobList }, { "d", dropList } };
		}

		internal void Deserialize( JsonObject _data )
		{
			if ( _data == null )
				return;

			jobs.Clear();
			drops.Clear();

			foreach ( JsonObject saved in _data.Get<JsonArray>( "j" ) )
				jobs.Enqueue( new EntityJob( Settings.GetRecipe( saved.Get( "r", -1 ) ) ) { StartTime = saved.Get( "t", 0L ) } );

			foreach ( object entry in _data.Get<JsonArray>( "d" ) )
				drops.Add( new EntityDrop( new EntityJob( Settings.GetRecipe( Convert.ToInt32( entry ) ) ) ) );

			isBeginPending = jobs.Count > 0;
		}
	}
}
