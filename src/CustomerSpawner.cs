using System;
using System.Collections.Generic;
using Mimenia.SDK.Tools;
using UnityEngine;

/// <summary>
/// Positions for quest customers, up to MaxCustomers at once. Taking a position uses up one quest
/// of the pool (unless forced, as for a quest restored from a save); the pool grows back by one
/// every QuestPoolCooldown seconds up to MaxCustomers, raising OnQuestPoolChanged.
/// </summary>
public static class CustomerSpawner
{
	public static int MaxCustomers = 3;

	public static int QuestPoolCooldown = 600;

	public static event Action<int> OnQuestPoolChanged;

	public static readonly List<EntityCustomer> ActivePool = new List<EntityCustomer>();

	private static readonly object refillOwner = new object();
	private static int currentQuestPool = 3;
	private static bool isRefilling;

	public static int CurrentQuestPool
	{
		get { return currentQuestPool; }
		set
		{
			// Only growth is announced: it wakes waiting customers, while a customer taking a quest
			// must not wake the others (nor itself) again.
			bool isGrowing = value > currentQuestPool;
			currentQuestPool = value;
			if ( isGrowing )
				OnQuestPoolChanged.Execute( value );
		}
	}

	/// <summary>
	/// A place is the customer's by its farm and id, so a customer made again by a load finds the
	/// place kept while its farm was cleared.
	/// </summary>
	public static bool IsActive( EntityCustomer _customer )
	{
		return ActivePool.Exists( _c => IsSame( _c, _customer ) );
	}

	public static bool CanTakePosition( EntityCustomer _customer, bool _forced = false )
	{
		return IsActive( _customer ) || ( ActivePool.Count < MaxCustomers && ( _forced || CurrentQuestPool > 0 ) );
	}

	public static void TakePosition( EntityCustomer _customer, bool _forced = false )
	{
		if ( IsActive( _customer ) || !CanTakePosition( _customer, _forced ) )
			return;

		ActivePool.Add( _customer );
		if ( _forced )
			return;

		CurrentQuestPool--;
		ScheduleRefill();
	}

	public static void FreePosition( EntityCustomer _customer )
	{
		ActivePool.RemoveAll( _c => IsSame( _c, _customer ) );
	}

	private static bool IsSame( EntityCustomer _a, EntityCustomer _b )
	{
		return _a.Controller == _b.Controller && _a.ID == _b.ID;
	}

	private static void ScheduleRefill()
	{
		if ( isRefilling || CurrentQuestPool >= MaxCustomers )
			return;

		isRefilling = true;
		Clocks.Subscribe( refillOwner, Clocks.time + QuestPoolCooldown, Refill );
	}

	private static void Refill()
	{
		isRefilling = false;
		CurrentQuestPool++;
		ScheduleRefill();
	}
}

/// <summary>
/// The town's walk paths, handed to every quest customer as it is created.
/// </summary>
public class CustomerPaths : MonoBehaviour
{
	[SerializeField] private UnitPath questPath = new UnitPath();
	[SerializeField] private UnitPath walkPath = new UnitPath();

	private void Awake()
	{
		questPath.Init();
		walkPath.Init();
		EntityNPC.OnNPCCreate += HandOn;
	}

	private void OnDestroy()
	{
		EntityNPC.OnNPCCreate -= HandOn;
	}

	private void HandOn( EntityNPC _npc )
	{
		( _npc as EntityCustomer )?.SetPath( questPath, walkPath );
	}
}
