using System;
using UnityEngine;

/// <summary>
/// A walking character on a view. It moves its transform towards a target over frames, in its
/// parent's space (the world when it has no parent), and raises OnStop whenever it arrives.
/// MoveAround walks from node to node of a UnitPath, waiting at each node for the node's Wait time.
/// Its look is the view's UnitAppearance (added when the view has none).
/// </summary>
public class Unit : MonoBehaviour
{
	private static readonly FloatPair roamWait = new FloatPair( 2f, 4.5f );

	[SerializeField]
	[Tooltip( "Walking speed, units per second" )]
	private float speed = 2f;

	public event Action<Unit> OnStop;

	private UnitAppearance appearanceFound;

	public UnitAppearance appearance
	{
		get
		{
			if ( appearanceFound == null )
			{
				appearanceFound = GetComponentInChildren<UnitAppearance>( true );
				if ( appearanceFound == null )
					appearanceFound = gameObject.AddComponent<UnitAppearance>();
			}

			return appearanceFound;
		}
	}

	public bool IsMoving { get; private set; }

	private Vector3 target;
	private UnitPath path;
	private UnitPathPosition node;
	private UnitPathPosition previousNode;
	private bool isWalkingAround;
	private bool isWaiting;
	private float waitLeft;

	/// <summary>
	/// Prepares the unit after its view is made or taken from a pool.
	/// </summary>
	public void InitManual()
	{
		appearanceFound = null;
		StopWalking();
	}

	/// <summary>
	/// Stops all walking; raises OnStop when the unit was moving.
	/// </summary>
	public void Stop()
	{
		bool wasMoving = IsMoving;
		StopWalking();
		if ( wasMoving )
			OnStop.Execute( this );
	}

	/// <summary>
	/// Stops all walking without OnStop.
	/// </summary>
	public void StopWalking()
	{
		IsMoving = false;
		isWalkingAround = false;
		isWaiting = false;
		path = null;
		node = null;
		previousNode = null;
	}

	/// <summary>
	/// Walks to one point; false when the unit is already there.
	/// </summary>
	public bool Move( Vector3 _target )
	{
		StopWalking();
		return MoveTo( _target );
	}

	/// <summary>
	/// Walks the path from _start (or the path's first node) on, node after node, until stopped.
	/// Without a path a unit that has an area of its own (YardUnit) roams that area.
	/// </summary>
	public void MoveAround( UnitPath _path, UnitPathPosition _start = null )
	{
		StopWalking();
		if ( _path != null && !_path.IsEmtpy() )
		{
			if ( _path.Nodes == null )
				_path.Init();

			UnitPathPosition first = _start != null ? _start : _path.GetFirst();
			path = _path;
			isWalkingAround = true;
			SetNode( first );
			if ( !MoveTo( PointOf( first ) ) )
				BeginWait();
		}
		else if ( GetRoamPoint( out Vector3 point ) )
		{
			isWalkingAround = true;
			if ( !MoveTo( point ) )
				BeginWait();
		}
	}

	protected void Update()
	{
		if ( IsMoving )
		{
			Vector3 position = transform.localPosition;
			Vector3 delta = target - position;
			float distance = delta.magnitude;
			float step = speed * Time.deltaTime;
			if ( distance > step )
			{
				transform.localPosition = position + delta * ( step / distance );
				return;
			}

			transform.localPosition = target;
			IsMoving = false;
			if ( isWalkingAround )
				BeginWait();

			OnStop.Execute( this );
		}
		else if ( isWaiting )
		{
			waitLeft -= Time.deltaTime;
			if ( waitLeft > 0f )
				return;

			isWaiting = false;
			WalkOn();
		}
	}

	/// <summary>
	/// Called when the unit heads for a node of its path.
	/// </summary>
	protected virtual void OnNode( UnitPathPosition _node )
	{
	}

	protected virtual Vector3 ClampTarget( Vector3 _target )
	{
		return _target;
	}

	protected virtual bool GetRoamPoint( out Vector3 _point )
	{
		_point = Vector3.zero;
		return false;
	}

	private bool MoveTo( Vector3 _target )
	{
		target = ClampTarget( _target );
		IsMoving = ( target - transform.localPosition ).magnitude > 0.001f;
		return IsMoving;
	}

	private void SetNode( UnitPathPosition _node )
	{
		node = _node;
		OnNode( _node );
	}

	private Vector3 PointOf( UnitPathPosition _node )
	{
		return transform.parent != null ? _node.GetRandomPoint( true, transform.parent ) : _node.GetRandomPoint();
	}

	/// <summary>
	/// Waits at the node reached, sometimes playing one of the node's animations.
	/// </summary>
	private void BeginWait()
	{
		FloatPair wait = node != null ? node.Wait : roamWait;
		waitLeft = wait.Min + ( wait.Max - wait.Min ) * UnityEngine.Random.value;
		isWaiting = true;

		if ( node != null && node.States.Length > 0 && UnityEngine.Random.value * 100f < node.StateChance )
			appearance.TriggerState( node.States.GetRandom().Value );
	}

	private void WalkOn()
	{
		if ( path != null )
		{
			UnitPathPosition next = path.GetNext( node, previousNode );
			if ( next == null )
			{
				StopWalking();
				return;
			}

			previousNode = node;
			SetNode( next );
			if ( !MoveTo( PointOf( next ) ) )
				BeginWait();
		}
		else if ( isWalkingAround && GetRoamPoint( out Vector3 point ) )
		{
			if ( !MoveTo( point ) )
				BeginWait();
		}
	}
}

/// <summary>
/// A unit walking the town; the path node it heads for counts it among its Users.
/// </summary>
public class TownUnit : Unit
{
	private UnitPathPosition usedPoint;

	public bool LocalAvoidaneDisabled { get; set; }

	public UnitPathPosition UsedPoint
	{
		get { return usedPoint; }
		set
		{
			if ( usedPoint == value )
				return;

			if ( usedPoint != null )
				usedPoint.Users--;

			usedPoint = value;
			if ( usedPoint != null )
				usedPoint.Users++;
		}
	}

	protected override void OnNode( UnitPathPosition _node )
	{
		UsedPoint = _node;
	}

	private void OnDisable()
	{
		UsedPoint = null;
	}
}

/// <summary>
/// A unit kept inside a rectangle of its parent's space (its yard): every target is clamped into
/// it, and without a path it roams it.
/// </summary>
public class YardUnit : Unit
{
	private Vector3 center;
	private float width;
	private float height;
	private bool hasArea;

	public void Set( Vector3 _center, float _width, float _height )
	{
		center = _center;
		width = _width;
		height = _height;
		hasArea = true;
	}

	protected override Vector3 ClampTarget( Vector3 _target )
	{
		if ( !hasArea )
			return _target;

		return new Vector3(
			Mathf.Clamp( _target.x, center.x - width * 0.5f, center.x + width * 0.5f ),
			_target.y,
			Mathf.Clamp( _target.z, center.z - height * 0.5f, center.z + height * 0.5f ) );
	}

	protected override bool GetRoamPoint( out Vector3 _point )
	{
		_point = center + new Vector3( ( UnityEngine.Random.value - 0.5f ) * width, 0f, ( UnityEngine.Random.value - 0.5f ) * height );
		return hasArea;
	}
}
