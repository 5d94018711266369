/*
 * Callbacks a vehicle listener receives when a path begins, when it ends, and on each move.
 */
using UnityEngine;

public interface IVehicleMoveReactor
{
    void PathBegin(Vehicle.PathData _data);
    void PathDone(Vehicle.PathData _data);
    void OnMove(Transform _trans, Vector3 _positionPrevious, Vector3 _positionCurrent, Quaternion _nodeRotation);
}
