/*
 * Declares a path-plus-position to waypoint-array delegate and an entry-type enum.
 */
using Pathfinding;
using UnityEngine;

    public delegate Vector3[] GetNextTargetDelegate(Path p, Vector3 currentPosition);
    public enum EntryTypes { Item, Entity, Quest, Task, Unknown }
