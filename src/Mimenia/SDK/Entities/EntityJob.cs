using System;
using Mimenia.SDK.Items;

namespace Mimenia.SDK.Entities
{
	/// <summary>
	/// One recipe in a production queue. It runs Recipe.Time seconds of Clocks.time from StartTime,
	/// which is set when the job reaches the head of its queue.
	/// </summary>
	public class EntityJob
	{
		public ItemCraftData Recipe { get; private set; }
		public long StartTime { get; internal set; }
		public long FinishTime => StartTime + ( long ) Math.Ceiling( Recipe.Time );

		public EntityJob( ItemCraftData _recipe )
		{
			Recipe = _recipe;
		}
	}

	/// <summary>
	/// An item produced by an entity.
	/// </summary>
	public class EntityProduction
	{
		public Item Product { get; private set; }

		public EntityProduction( Item _product )
		{
			Product = _product;
		}

		public static explicit operator Item( EntityProduction _production )
		{
			return new Item( _production.Product );
		}
	}

	/// <summary>
	/// The product of a finished job, waiting to be claimed.
	/// </summary>
	public class EntityDrop : EntityProduction
	{
		public EntityJob Job { get; private set; }

		public EntityDrop( EntityJob _job ) : base( _job.Recipe.Item )
		{
			Job = _job;
		}
	}
}
