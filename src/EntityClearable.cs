using System;
using Mimenia.SDK.Entities;
using UnityEngine;

/// <summary>
/// An obstacle cleared by dragging its tool (a recipe of its job queue settings) over the
/// ClearableObjectItem parts of its view. When a drag ends with every part at ClearingEnd the
/// obstacle reports OnClearEnd(true) and is removed; otherwise OnClearEnd(false).
/// </summary>
[RequireComponent( typeof( ComponentJobQueue ) )]
public class EntityClearable : EntityBase
{
	public event Action<bool> OnClearEnd;

	private ClearableObject clearable;

	protected override void Init()
	{
		base.Init();
		clearable = new ClearableObject( this );
	}

	protected override void OnViewEnable()
	{
		base.OnViewEnable();
		BindItems();
	}

	/// <summary>
	/// A drag starts: every part of the view (also one added since the view was made) belongs to
	/// this obstacle.
	/// </summary>
	public void ClearingBegin()
	{
		BindItems();
	}

	public void ClearingEnd()
	{
		ClearableObjectItem[] items = GetItems();
		bool isCleared = items.Length > 0;
		foreach ( ClearableObjectItem item in items )
			isCleared &= item.State == ClearableObjectItem.ClearState.ClearingEnd;

		OnClearEnd.Execute( isCleared );
		if ( isCleared )
			Destroy();
	}

	private void BindItems()
	{
		foreach ( ClearableObjectItem item in GetItems() )
			item.Owner = clearable;
	}

	private ClearableObjectItem[] GetItems()
	{
		return ViewObject.GetComponentsInChildren<ClearableObjectItem>( true );
	}
}

/// <summary>
/// A part of an obstacle's view that a dragged tool wears down: DamagePerSecond of Life per second
/// while the tool is over it, Clearing meanwhile and ClearingEnd at zero.
/// </summary>
public class ClearableObjectItem : MonoBehaviour
{
	public enum ClearState
	{
		Idle,
		Clearing,
		ClearingEnd
	}

	[SerializeField]
	private float life = 3f;

	public float DamagePerSecond = 1.5f;

	public float Life
	{
		get { return life; }
		set { life = value; }
	}

	public ClearState State { get; set; }

	public ClearableObject Owner { get; set; }
}

/// <summary>
/// The obstacle that ClearableObjectItem parts belong to; Owner is its entity.
/// </summary>
public class ClearableObject
{
	public EntityBase Owner { get; private set; }

	public ClearableObject( EntityBase _owner )
	{
		Owner = _owner;
	}
}
