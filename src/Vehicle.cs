/*
 * Update moves the vehicle in world space toward the next point of the active path at that path's
 * speed, one point per arrival. Departure stops at its last point, leaving the vehicle away and
 * unavailable. Arrival continues past its last point to the dock, which is the local position kept
 * from the first Send, Summon or SpeedUp, and only then makes the vehicle Available. Reactors are
 * looked up afresh for each notification.
 */
using System;
using UnityEngine;

/// <summary>
/// A dock's vehicle, Available while docked (a new one only once put back): Send() drives it away
/// along the departure path, Summon() brings it back along the arrival path, SpeedUp() docks it at
/// once; OnReturnEvent fires when it is back. Its IVehicleMoveReactor parts hear of each step.
/// </summary>
public class Vehicle : MonoBehaviour
{
	[Serializable]
	public class PathData
	{
		[Tooltip( "Points passed in order" )]
		public Transform[] Points = new Transform[0];
		[Tooltip( "Units per second" )]
		public float Speed = 5f;
	}

	[SerializeField]
	private PathData departure = new PathData();

	[SerializeField]
	[Tooltip( "Points passed on the way back before the dock" )]
	private PathData arrival = new PathData();

	public event Action OnReturnEvent;

	public bool Available { get; private set; }

	/// <summary>
	/// Null while idle. Being equal to arrival marks the return trip, which Summon and Update both
	/// test.
	/// </summary>
	private PathData current;
	private int nextPoint;
	private Vector3 dock;
	private bool isDockKnown;

	public void Send()
	{
		if ( !Available )
			return;

		RememberDock();
		Available = false;
		Begin( departure );
	}

	public void Summon()
	{
		// Summoning mid-departure ends the departure (PathDone is told) and starts the arrival
		// from its first point.
		if ( Available || current == arrival )
			return;

		RememberDock();
		Begin( arrival );
	}

	public void SpeedUp()
	{
		RememberDock();
		if ( current != null )
			End();

		transform.localPosition = dock;
		Return();
	}

	private void Update()
	{
		if ( current == null )
			return;

		// With two arrival points, nextPoint 0 and 1 head for those points and nextPoint 2 heads
		// for the dock.
		bool toDock = current == arrival && nextPoint >= current.Points.Length;
		if ( !toDock && nextPoint >= current.Points.Length )
		{
			End();
			return;
		}

		Vector3 target = toDock ? DockWorldPosition() : current.Points[nextPoint].position;
		Vector3 previous = transform.position;
		Vector3 delta = target - previous;
		float step = current.Speed * Time.deltaTime;
		// A speed of 5 at 0.02 s per frame gives a step of 0.1, so within 0.1 of the target the
		// vehicle snaps onto it.
		bool isReached = delta.magnitude <= step;
		transform.position = isReached ? target : previous + delta * ( step / delta.magnitude );
		Tell( _r => _r.OnMove( transform, previous, transform.position, Quaternion.identity ) );

		if ( !isReached )
			return;

		if ( toDock )
		{
			End();
			Return();
		}
		else
		{
			nextPoint++;
		}
	}

	private void Begin( PathData _path )
	{
		if ( current != null )
			End();

		current = _path;
		nextPoint = 0;
		Tell( _r => _r.PathBegin( _path ) );
	}

	private void End()
	{
		PathData done = current;
		current = null;
		Tell( _r => _r.PathDone( done ) );
	}

	private void Return()
	{
		Available = true;
		OnReturnEvent.Execute();
	}

	private void RememberDock()
	{
		if ( isDockKnown )
			return;

		isDockKnown = true;
		dock = transform.localPosition;
	}

	private Vector3 DockWorldPosition()
	{
		return transform.parent != null ? transform.parent.TransformPoint( dock ) : dock;
	}

	private void Tell( Action<IVehicleMoveReactor> _call )
	{
		foreach ( IVehicleMoveReactor reactor in GetComponentsInChildren<IVehicleMoveReactor>( true ) )
			_call( reactor );
	}
}
