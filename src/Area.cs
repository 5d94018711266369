using System;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Tools;
using UnityEngine;

/// <summary>
/// A part of the map that the player unlocks. While its unlock runs, OnTimerEnd fires once
/// Clocks.time passes UnlockFinishTime; setting Unlocked raises OnUnlocked and OnGlobalUnlocked.
/// </summary>
public class Area : MonoBehaviour
{
	public static event Action<Area, bool> OnGlobalUnlocked;

	public event Action<Area> OnTimerEnd;
	public event Action<bool> OnUnlocked;

	public int Index;

	[Tooltip( "Border of the area; workers wander to its points" )]
	public UnitPathPosition ZoneBorder;

	[SerializeField]
	private bool unlocked;

	private long unlockFinishTime;
	private bool isTimerEnded;

	public bool Unlocked
	{
		get { return unlocked; }
		set
		{
			if ( unlocked == value )
				return;

			unlocked = value;
			OnUnlocked.Execute( value );
			OnGlobalUnlocked.Execute( this, value );
		}
	}

	/// <summary>
	/// When the running unlock ends (Clocks.time); 0 when none runs.
	/// </summary>
	public long UnlockFinishTime
	{
		get { return unlockFinishTime; }
		set
		{
			unlockFinishTime = value;
			isTimerEnded = false;
		}
	}

	private void OnEnable()
	{
		EntityBase.OnEntityCreate += HandOn;
	}

	private void OnDisable()
	{
		EntityBase.OnEntityCreate -= HandOn;
	}

	/// <summary>
	/// A mower whose data names this area (filter value "area") works in it.
	/// </summary>
	private void HandOn( EntityBase _entity )
	{
		if ( _entity is EntityMower mower && FilterValues.GetValue( mower.EntityData, "area", -1 ) == Index )
			mower.Area = this;
	}

	private void Update()
	{
		if ( unlocked || isTimerEnded || unlockFinishTime <= 0 || Clocks.time < unlockFinishTime )
			return;

		isTimerEnded = true;
		OnTimerEnd.Execute( this );
	}
}

/// <summary>
/// Keeps the area the player selected on the map.
/// </summary>
public static class AreaManager
{
	public static Area Selected { get; private set; }

	public static void SelectArea( Area _area )
	{
		Selected = _area;
	}
}
