/*
 * An unlockable building holds a batch of delivery requests generated from a task, and the player
 * pays items to complete each one. When every request is complete, the building sends its vehicle
 * away for a cooldown computed from an expression over the total and daily send counts. When the
 * vehicle is back, tapping takes the merged rewards of all requests, and new requests are
 * generated after a short delay. An optional driver citizen, named by the "driver" filter value,
 * is tracked through entity create and destroy events. The driver disappears when the vehicle
 * leaves and reappears beside it on return. Send counts, arrival time, cooldown and requests are
 * saved to JSON, and the daily count restarts when the date changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Plugins.PushNotifications;
using Mimenia.SDK.Quests;
using Mimenia.SDK.Tools;
using UnityEngine;

[RequireComponent( typeof( ComponentMapObject ) )]
public class EntityExportParts : EntityUnlockable, ISender
{
	[SerializeField]
	[Id( typeof( TaskDatabase ) )]
	[Header( "Tasks" )]
	private int requestGenerator;

	/// <summary>
	/// The id is resolved through TaskDatabase on every read.
	/// </summary>
	public TaskData RequestGenerator => TaskDatabase.instance[requestGenerator];

	[NonSerialized]
	public QuestInfo[] Requests = new QuestInfo[0];

	[ExpressionArgument( "C", 0, "Суммарное количество отправленных кораблей" )]
	[ExpressionArgument( "c", 0, "Количество кораблей, отплавленных за сегодня" )]
	[SerializeField]
	private Expression cooldown = new Expression( "min( 60 + C * 60, 18000)" );

	public int BoxCount = 3;

	[NonSerialized]
	public int SendCountToday;

	[NonSerialized]
	public int SendCount;

	[NonSerialized]
	public long NextArriveTime;

	[NonSerialized]
	public int CurrentCooldown;

	[Tooltip( "Автоматически запускать транспорт в момент, когда здание разблокировано" )]
	public bool AutoCallVehicle = true;

	public int Cooldown => cooldown.EvaluateToInt(
		new Expression.Arg( "C", SendCount ),
		new Expression.Arg( "c", SendCountToday ) );

	/// <summary>
	/// Zero when no trip is scheduled or the arrival time has passed.
	/// </summary>
	public int SecondsTillArrival =>
		NextArriveTime > 0 ? Mathf.Max( 0, ( int ) ( NextArriveTime - Clocks.time ) ) : 0;

	public bool GotRewards => IsAllCompleted();

	public event Action OnGenerate;
	public event Action<QuestInfo> OnRequestComplete;
	public event Action OnShipSend;

	public Vehicle Vehicle { get; private set; }

	public bool IsAvailible => GetUnlockLevel() <= Player.level && IsRepaired;

	public bool IsVehicleAvailible => IsAvailible && Vehicle != null && Vehicle.Available;

	public bool IsCollected { get; set; }

	public EntityData DriverData { get; private set; }
	public EntityCitizen Driver { get; private set; }

	protected override void Init()
	{
		base.Init();

		ComponentMapObjectData map = GetData<ComponentMapObjectData>();
		map.IsDraggable = false;
		map.OnSelectFirst += OnSelect;
		// A null value means this building has no driver.
		DriverData = FilterValues.GetValue<EntityData>( EntityData, "driver", null );
	}

	public override void Start()
	{
		base.Start();
		if ( DriverData != null )
		{
			// The driver entity may not exist yet; SaveDriver picks it up later through
			// OnEntityCreate.
			Driver = Controller.GetEntity( DriverData ) as EntityCitizen;
			if ( Driver != null )
				Driver.OnThisVisibilityConfirm += DisableDriver;

			OnEntityCreate += SaveDriver;
			OnEntityDestroy += RemoveDriver;
		}
	}

	private void RemoveDriver( EntityBase _entityBase, bool _b )
	{
		if ( Driver == null || Driver != _entityBase )
			return;

		Driver.OnThisVisibilityConfirm -= DisableDriver;
		Driver = null;
	}

	private void SaveDriver( EntityBase _entityBase )
	{
		// The assignment inside the condition binds Driver only when the new entity matches
		// DriverData, no driver is already held, and the entity is an EntityCitizen.
		if ( _entityBase.EntityData != DriverData || Driver != null || ( Driver = _entityBase as EntityCitizen ) == null )
			return;

		Driver.OnThisVisibilityConfirm += DisableDriver;
	}

	/// <summary>
	/// Refuses the driver's visibility while the building is unavailable or while an existing
	/// vehicle is away.
	/// </summary>
	private bool DisableDriver( EntityBase _entityBase )
	{
		if ( !IsAvailible || ( Vehicle != null && !Vehicle.Available ) )
			return false;

		return true;
	}

	protected override void OnUnlocked()
	{
		// Both branches force a new batch and mark every request complete, so the first trip needs
		// no payment. Only the auto-call branch activates the vehicle and speeds it up.
		if ( AutoCallVehicle && Vehicle != null )
		{
			Vehicle.gameObject.SetActive( true );
			Generate( true );
			foreach ( QuestInfo request in Requests )
				Player.Tasks.QuestComplete( request, true );

			Vehicle.SpeedUp();
		}
		else
		{
			Generate( true );
			foreach ( QuestInfo request in Requests )
				Player.Tasks.QuestComplete( request, true );
		}
	}

	public bool OnSelect( bool isCurrent )
	{
		if ( !isCurrent )
			return true;

		// Checks run in order: level lock, repair, vehicle at home, vehicle returning, and finally
		// the trip in progress.
		if ( GetUnlockLevel() > Player.level )
		{
			SoaringText.instance.Init( GetUnlockLevel() );
			return true;
		}

		if ( !IsRepaired )
			return true;

		// With the vehicle at home, a tap takes rewards only when every request is complete.
		if ( Vehicle.Available )
		{
			if ( IsAllCompleted() )
				TakeRewards();

			return true;
		}

		// The vehicle is away but its arrival time is negative or has passed, so it is on its way
		// back and only a message is shown.
		if ( NextArriveTime < 0 || NextArriveTime < Clocks.time )
		{
			SoaringText.instance.Init( Language.Get( "train_back" ) );
			return true;
		}

		List<Item> items = GetRewardList();

		// NOTE: Не показываем карты и рецепты неизвестные игроку
		for ( int i = items.Count - 1; i >= 0; i-- )
		{
			// Iterating backward keeps the remaining indexes valid while items are removed.
			if ( items[i].Category <= ItemCategory.Recipe )
				items.RemoveAt( i );
		}

		// The timer closes the dialog when it finishes and offers TrySpeedUp.
		UIDialog.Show( Language.Get( ( ( UnityEngine.Object ) EntityData ).name ),
			new UIDialog.ItemList( items, Language.Get( "getOnReturn" ) ),
			new UIDialog.TimerProgressbar( NextArriveTime, CurrentCooldown, () =>
			{
				GUIManager.Instance.CloseWindow<UIDialog>();
			}, TrySpeedUp ) );

		return true;
	}

	public bool HaveCompleteQuests()
	{
		foreach ( QuestInfo request in Requests )
		{
			if ( request.IsComplete )
				return true;
		}

		return false;
	}

	public event Action<int> OnBeforeRewardPartTaken;
	public event Action<int> OnRewardPartTaken;
	public event Action OnRewardTaken;

	public List<Item> GetRewardList()
	{
		// The combined list serves both the capacity check in TakeRewards and the dialog.
		List<Item> items = new List<Item>( Requests.Length * 2 + 1 );

		foreach ( QuestInfo request in Requests )
			PlayerItems.AddItemsToListWithoutDuplicates( request.Rewards.ToItems(), items );

		return items;
	}

	public bool TakeRewards()
	{
		// Blocks a second take until ShipReturn clears the flag.
		if ( IsCollected )
			return false;

		List<Item> rewards = GetRewardList();

		// If storage cannot fit all the rewards together, the storage extension window opens and
		// nothing is granted.
		if ( !Player.Items.CanAddItems( rewards ) )
		{
			UIStorage.Extend( rewards );
			return false;
		}

		// Each request is granted separately, so the part events fire with that request's index
		// around its own grant.
		for ( int i = 0; i < Requests.Length; i++ )
		{
			QuestInfo request = Requests[i];

			List<Item> items = new List<Item>( request.Rewards.Count + 1 );
			items.AddRange( request.Rewards.ToItems() );

			OnBeforeRewardPartTaken.Execute( i );
			Player.Items.AddItems( items, ViewGameObject, StatisticTag.RECIPE, ProcessMethod.NoCheck, DisplayType.Drop );
			OnRewardPartTaken.Execute( i );
		}

		IsCollected = true;
		OnRewardTaken.Execute();

		// With a view, regeneration waits 2 seconds on the view's coroutine; without one it
		// happens at once. Nulling Requests makes Generate skip cancelling the quests just
		// collected.
		if ( ViewObject != null )
			ViewObject.StartCoroutine( WaitAndGenerate() );
		else
		{
			Requests = null;
			Generate();
		}

		return true;
	}

	private IEnumerator WaitAndGenerate()
	{
		yield return new WaitForSeconds( 2f );

		Requests = null;
		Generate();
	}

	public override void Destroy( bool _isClearing = false, bool _removeViewObject = true )
	{
		base.Destroy( _isClearing, _removeViewObject );
		// After base destruction the driver is unhooked and the create and destroy handlers are
		// detached.
		RemoveDriver( Driver, true );
		OnEntityCreate -= SaveDriver;
		OnEntityDestroy -= RemoveDriver;
	}

	public void ForceStart()
	{
		Vehicle.SpeedUp();
	}

	public bool IsAllCompleted()
	{
		foreach ( QuestInfo request in Requests )
		{
			if ( !request.IsComplete )
				return false;
		}

		return true;
	}

	/// <summary>
	/// Skipped while the building is unavailable unless forced. Otherwise it cancels the current
	/// requests, clears the arrival time and asks for BoxCount new quests.
	/// </summary>
	public void Generate( bool _forced = false )
	{
		if ( !IsAvailible && !_forced )
			return;

		if ( Requests != null )
		{
			foreach ( QuestInfo request in Requests )
				Player.Tasks.QuestCancel( request );
		}

		NextArriveTime = 0;

		List<QuestInfo> requests = Player.Tasks.AddQuests( RequestGenerator, BoxCount );
		// The array is sized by what AddQuests returned, which may differ from BoxCount.
		Requests = new QuestInfo[requests.Count];

		for ( int i = 0; i < Requests.Length; i++ )
			Requests[i] = requests[i];

		OnGenerate.Execute();
	}

	public bool TryCompleteRequest( int _index )
	{
		// A missing request, or one that is already complete, is refused.
		QuestInfo request = Requests.Get( _index );
		if ( request == null || request.IsComplete )
			return false;

		// ForceCompleteRequest runs as the payment's success callback, not here.
		Payment.Pay( request.Tasks.ToItems(), StatisticTag.KNOWLEDGE, () => ForceCompleteRequest( _index ),
			null, ViewGameObject );

		return true;
	}

	private void ForceCompleteRequest( int _index )
	{
		Player.Tasks.QuestComplete( Requests[_index] );
		OnRequestComplete.Execute( Requests[_index] );
		// Every completion tries to send; the ship leaves once the last open request is done.
		TrySendShip();
	}

	public bool TrySendShip()
	{
		foreach ( QuestInfo request in Requests )
		{
			if ( !request.IsComplete )
				return false;
		}

		return SendShip();
	}

	private bool SendShip()
	{
		// Refuses while the previous trip's arrival time is still ahead.
		if ( NextArriveTime > 0 && Clocks.time < NextArriveTime )
			return false;

		// The counts go up before Cooldown is read, so this send is already included in C and c.
		SendCount++;
		SendCountToday++;
		CurrentCooldown = Cooldown;
		NextArriveTime = Clocks.time + CurrentCooldown;

		Vehicle.Send();
		OnShipSend.Execute();
		StartWaitTimer();

		if ( Driver != null )
		{
			// The driver leaves with the ship: its view is removed but the entity is kept.
			ClickerObjectBase.PlayPuff( Driver.ViewObjectWorldPosition, "Puff" );
			Driver.ViewObjectDestroy();
		}

		return true;
	}

	public Item GetSpeedUpPrice()
	{
		return new Item(
			Item.Gem,
			GamePricing.SpeedUpPrice( NextArriveTime - Clocks.time )
		);
	}

	public void TrySpeedUp()
	{
		// If the gems cannot be removed, the bank opens for gems instead.
		if ( Player.Items.RemoveItem( GetSpeedUpPrice(), ViewGameObject, StatisticTag.DELIVERY_SPEEDUP ) )
			SpeedUp();
		else
			Payment.ShowBank( Item.GemID, StatisticTag.DELIVERY_SPEEDUP );
	}

	public bool SpeedUp()
	{
		if ( SecondsTillArrival <= 0 )
			return false;

		// Setting arrival to now makes SecondsTillArrival 0. Stopping the timer means RWaitForTime
		// no longer summons the vehicle.
		NextArriveTime = Clocks.time;

		if ( Vehicle != null )
			Vehicle.SpeedUp();

		StopWaitTimer();

		return true;
	}

	/// <summary>
	/// The coroutine runs on the view object, so it has to be restarted whenever the view is
	/// enabled again.
	/// </summary>
	private Coroutine waitRoutine = null;

	private void StopWaitTimer()
	{
		if ( waitRoutine != null && ViewObject != null )
			ViewObject.StopCoroutine( waitRoutine );

		waitRoutine = null;
	}

	private void StartWaitTimer()
	{
		if ( ViewObject == null )
			return;

		if ( waitRoutine != null )
			ViewObject.StopCoroutine( waitRoutine );

		waitRoutine = ViewObject.StartCoroutine( RWaitForTime() );
	}

	private IEnumerator RWaitForTime()
	{
		// After one frame, it polls once per second until the arrival time, then summons the
		// vehicle.
		yield return null;
		WaitForSeconds waiter = new WaitForSeconds( 1 );
		while ( Clocks.time < NextArriveTime )
			yield return waiter;

		waitRoutine = null;
		Vehicle.Summon();
	}

	protected override GameObject ViewObjectInstantiate( EntityData _entity )
	{
		GameObject ret = base.ViewObjectInstantiate( _entity );
		// The search includes inactive children, because the vehicle is deactivated while the
		// building is unrepaired.
		Vehicle = ret.GetComponentInChildren<Vehicle>( true );

		return ret;
	}

	protected override void OnViewEnable()
	{
		base.OnViewEnable();
		if ( Vehicle != null )
		{
			// The vehicle is shown only when the building is repaired.
			Vehicle.gameObject.SetActive( IsRepaired );
			Vehicle.OnReturnEvent += ShipReturn;

			if ( IsAvailible )
			{
				// If the arrival time passed while the view was off, the vehicle is sped up
				// directly; otherwise the wait timer resumes.
				if ( Clocks.time > NextArriveTime )
					Vehicle.SpeedUp();
				else
					StartWaitTimer();
			}
		}
	}

	public event Action OnShipReturn;

	public void ShipReturn()
	{
		// Reopens rewards for taking, and recreates the driver if none is held.
		IsCollected = false;

		if ( OnShipReturn != null )
			OnShipReturn.Execute();

		if ( Driver == null && DriverData != null )
			Driver = ( EntityCitizen ) Create( DriverData, Vector3.zero, null, Controller );

		if ( Driver != null )
		{
			Driver.ViewObjectCreate( Vehicle.transform.position + new Vector3( -1f, 0, 1f ) );
			EntityCitizen _driver = Driver;
			if ( _driver != null )
				_driver.PlayHello();
			ClickerObjectBase.PlayPuff( Driver.ViewObjectWorldPosition, "Puff" );
		}
	}

	protected override void OnViewDisable()
	{
		// The return handler is detached here, and the timer stops because its coroutine lives on
		// the view.
		if ( Vehicle != null )
		{
			Vehicle.OnReturnEvent -= ShipReturn;
			Vehicle = null;
		}

		StopWaitTimer();
	}

	public override JsonObject Serialize()
	{
		// Keys: "rew" holds the requests, "s" the total sends, "st" today's sends, "a" the arrival
		// time and "cd" the cooldown. "st" is left out on a date change, so the next load reads 0.
		JsonObject ret = base.Serialize() ?? new JsonObject();

		JsonArray requests = new JsonArray( Requests.Length );
		foreach ( QuestInfo info in Requests )
			requests.Add( info.Serialize() );

		ret[ "rew" ] = requests;

		ret[ "s" ] = SendCount;

		if ( !Player.IsDateChangedNow )
			ret[ "st" ] = SendCountToday;

		// Zero values are omitted; Deserialize restores them as 0.
		if ( NextArriveTime > 0 )
			ret[ "a" ] = NextArriveTime;

		if ( CurrentCooldown > 0 )
			ret[ "cd" ] = CurrentCooldown;

		return ret;
	}

	public override void Deserialize( JsonObject _data )
	{
		base.Deserialize( _data );

		NextArriveTime = _data.Get( "a", 0L );
		CurrentCooldown = _data.Get( "cd", 0 );

		SendCount = _data.Get( "s", 0 );
		SendCountToday = Player.IsDateChanged ? 0 : _data.Get( "st", 0 );

		// Each saved request is registered again with the task system. When "rew" is absent, a
		// fresh batch is forced even if the building is unavailable.
		JsonArray requests = _data.Get<JsonArray>( "rew" );
		if ( requests != null )
		{
			Requests = new QuestInfo[requests.Count];
			for ( int i = requests.Count - 1; i >= 0; i-- )
			{
				QuestInfo info = Player.Tasks.AddQuest( ( JsonObject ) requests[i] );
				Requests[i] = info;
			}
		}
		else
		{
			Requests = new QuestInfo[BoxCount];
			Generate( true );
		}
	}

	/// <summary>
	/// Schedules a notification only while a trip is pending, using the seconds left until arrival.
	/// </summary>
	public Message[] PushMessage()
	{
		var time = SecondsTillArrival;
		return time > 0 ? new Message[] {new Message( "port", time, "NOTIF_train" )} : null;
	}
}
