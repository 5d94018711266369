using System;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using UnityEngine;

/// <summary>
/// Database entry of an entity: its view prefab, category, logic class, map size, component
/// settings and shop packs.
/// </summary>
public class EntityData : DatabaseEntry
{
	public enum CanBuyResult
	{
		Success,
		FailNeedParent
	}

	/// <summary>
	/// Count more of the entity become available from Level; the first pack needs an entity of
	/// Parent (an animal needs its yard).
	/// </summary>
	[Serializable]
	public class ShopPack
	{
		public EntityData Parent;
		public int Level = 1;
		public int Count = 1;
	}

	[Tooltip( "View prefab" )]
	public GameObject prefab;
	public EntityCategory Category;
	[Tooltip( "Name of the EntityBase class that runs the entity" )]
	public string EntityClass;
	[Tooltip( "Inactive prefab of the entity's logic object: its EntityBase class with the class's fields set (used instead of EntityClass)" )]
	public EntityBase logicPrefab;
	[Tooltip( "Class name of the window a tap opens for the entity (WindowBase.Open(EntityBase))" )]
	public string Window;
	[Tooltip( "Footprint on the map (x, z) and height (y)" )]
	public Vector3 size = Vector3.one;
	public ShopPack[] shopPacks = new ShopPack[0];
	[Tooltip( "Settings of the entity's components (ComponentJobQueueSettings, ComponentFilterSettings)" )]
	public List<object> settings = new List<object>();

	public override EntryTypes Type => EntryTypes.Entity;

	/// <summary>
	/// The first settings object of type T, or null.
	/// </summary>
	public T GetSettings<T>() where T : class
	{
		foreach ( object setting in settings )
		{
			if ( setting is T result )
				return result;
		}

		return null;
	}

	/// <summary>
	/// FailNeedParent while the first pack's parent (an animal's yard) is not on the current
	/// player's farm.
	/// </summary>
	public CanBuyResult CanBuy()
	{
		EntityData parent = shopPacks.Length > 0 ? shopPacks[0].Parent : null;
		return parent != null && Player.Current.Entities.GetEntity( parent ) == null ? CanBuyResult.FailNeedParent : CanBuyResult.Success;
	}
}
