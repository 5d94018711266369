using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;

/// <summary>
/// All EntityData of the game, as the scene's ItemDatabase holds them; saves refer to entities by
/// their data id.
/// </summary>
public static class EntityDatabase
{
	/// <summary>
	/// What a level brings: new entities in the shop, the player's entities that unlock, new items
	/// and entities of which more can be bought.
	/// </summary>
	public class NewsReport
	{
		public class EntityCapacity
		{
			public EntityData Entity;
			public int Count;
		}

		public List<EntityData> NewEntities = new List<EntityData>();
		public List<EntityBase> Unlocked = new List<EntityBase>();
		public List<ItemData> NewReceipes = new List<ItemData>();
		public List<EntityCapacity> IncreasedCapacity = new List<EntityCapacity>();
	}

	public static List<EntityData> Entries => ItemDatabase.instance.entities;

	public static EntityData Get( int _id )
	{
		return Entries.Find( _e => _e.id == _id );
	}

	public static NewsReport GetNews( int _level )
	{
		NewsReport report = new NewsReport();

		foreach ( EntityData data in Entries )
		{
			for ( int i = 0; i < data.shopPacks.Length; i++ )
			{
				EntityData.ShopPack pack = data.shopPacks[i];
				if ( pack.Level != _level )
					continue;

				if ( i == 0 )
					report.NewEntities.Add( data );
				else
					report.IncreasedCapacity.Add( new NewsReport.EntityCapacity { Entity = data, Count = pack.Count } );
			}
		}

		report.Unlocked.AddRange( Player.Current.Entities.GetEntities<EntityUnlockable>().FindAll( _e => _e.GetUnlockLevel() == _level ) );
		report.NewReceipes.AddRange( ItemDatabase.instance.entries.FindAll( _item => _item.Level == _level ) );

		return report;
	}
}
