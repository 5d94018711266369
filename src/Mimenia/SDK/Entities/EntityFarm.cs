using UnityEngine;

namespace Mimenia.SDK.Entities
{
	/// <summary>
	/// A field that grows its recipes through a job queue.
	/// </summary>
	[RequireComponent( typeof( ComponentJobQueue ) )]
	public class EntityFarm : EntityBase
	{
		/// <summary>
		/// True when no farm of the current player is growing _itemId (no job and no unclaimed drop
		/// of it).
		/// </summary>
		public static bool IsAllSpent( int _itemId )
		{
			foreach ( EntityFarm farm in Player.Current.Entities.GetEntities<EntityFarm>() )
			{
				ComponentJobQueueData queue = farm.GetData<ComponentJobQueueData>();

				foreach ( EntityJob job in queue.GetJobs() )
				{
					if ( job.Recipe.Item.id == _itemId )
						return false;
				}

				foreach ( EntityDrop drop in queue.GetDrop() )
				{
					if ( drop.Product.id == _itemId )
						return false;
				}
			}

			return true;
		}
	}
}
