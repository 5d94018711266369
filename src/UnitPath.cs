/*
 * Builds a graph of walkable points from serialized transitions and picks where a unit goes next.
 * Init gathers the transition endpoints as nodes and records, for each node, the transitions that
 * touch it: normal and move-along transitions count in both directions, while one-way transitions
 * count only from their start. GetNext asks GetConnections for the neighbours of the current node
 * and keeps those with the fewest Users before one is picked. Init must run before anything that
 * reads Nodes or Connections. Other helpers find the nearest node, find the node whose area holds
 * a point, and draw the graph as gizmos.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;

[Serializable]
public class UnitPath
{
    /// <summary>
    /// The serialized edge list. Init is built only from this list, so edits to it take effect only
    /// after Init runs again.
    /// </summary>
    [SerializeField] private List<Transition> WalkPath = new List<Transition>();

    /// <summary>
    /// Null until Init runs, so GetConnections, GetNext with a node, and play-mode DrawGizmos all
    /// depend on Init.
    /// </summary>
    private Dictionary<UnitPathPosition, NodeInfo> Connections;
    public List<UnitPathPosition> Nodes { get; private set; }

    public void Init()
    {
        // The capacity allows for two endpoints per transition.
        Nodes = new List<UnitPathPosition>(WalkPath.Count * 2);
        foreach (Transition t in WalkPath)
        {
            Nodes.AddOnce(t.Start);
            Nodes.AddOnce(t.End);
        }

        // Each node gets a NodeInfo whose Owner is the node itself. Dictionary.Add throws if a key
        // appears twice.
        Connections = new Dictionary<UnitPathPosition, NodeInfo>(Nodes.Count);
        foreach (UnitPathPosition p in Nodes)
        {
            Connections.Add(p, new NodeInfo { Owner = p });
        }

        foreach (Transition t in WalkPath)
        {
            // Normal and move-along transitions are registered at both ends, and one-way
            // transitions only at their start, so a one-way edge is never offered from its End.
            switch (t.Type)
            {
                case TransitionType.Normal:
                case TransitionType.MoveAlong:
                    Connections[t.Start].Add(t);
                    Connections[t.End].Add(t);
                    break;
                case TransitionType.OneWay:
                    Connections[t.Start].Add(t);
                    break;
            }
        }
    }


    private List<UnitPathPosition> GetConnections([NotNull] UnitPathPosition _currentNode, [CanBeNull] UnitPathPosition _previousNode)
    {
        NodeInfo info = Connections.GetOrDefault(_currentNode);
        if (info == null)
        {
            // This is one shared static list, so adding to the returned list would change the
            // result of every later call.
            return emptyList;
        }

        // Nodes without a move-along transition return their precomputed list. A neighbour joined
        // by two separate transitions appears in that list twice.
        if (info.IsDynamic == false)
        {
            return info.Connections;
        }
        else
        {
            var buf = new List<UnitPathPosition>(info.Connections.Count);

            foreach (Transition t in info.Transitions)
            {
                switch (t.Type)
                {
                    case TransitionType.Normal:
                        if (t.Start == _currentNode)
                        {
                            buf.AddOnce(t.End);
                        }

                        if (t.End == _currentNode)
                        {
                            buf.AddOnce(t.Start);
                        }

                        break;
                    // A move-along edge never leads back to the previous node, so a unit does not
                    // step straight back along it. With A–B–C all move-along, arriving at B from A
                    // offers only C. A null previous node excludes nothing.
                    case TransitionType.MoveAlong:
                        if (t.Start == _currentNode && t.End != _previousNode)
                        {
                            buf.AddOnce(t.End);
                        }

                        if (t.End == _currentNode && t.Start != _previousNode)
                        {
                            buf.AddOnce(t.Start);
                        }

                        break;
                    case TransitionType.OneWay:
                        if (t.Start == _currentNode)
                        {
                            buf.AddOnce(t.End);
                        }

                        break;
                }
            }

            // A node whose only move-along edges lead back to the previous node yields an empty
            // list here.
            return buf;
        }
    }

    public UnitPathPosition GetNext(UnitPathPosition _currentNode, [CanBeNull] UnitPathPosition _previousNode)
    {
        if (_currentNode == null)
        {
            Transition firstTransition = WalkPath.First(null);
            // With no current node, the walk starts from the first transition's Start, or returns
            // the previous node when that lookup gives null.
            return firstTransition == null ? _previousNode : firstTransition.Start;
        }

        List<UnitPathPosition> connections = GetConnections(_currentNode, _previousNode);


        // Of the neighbours, only those with the lowest Users count are kept, and one of them is
        // then picked.
        return GetLeastUsers(connections).GetRandom();
    }

    public UnitPathPosition GetRandom()
    {
        return Nodes.GetRandom();
    }

    public List<UnitPathPosition> GetLeastUsers()
    {
        return GetLeastUsers(Nodes);
    }

    private List<UnitPathPosition> GetLeastUsers(List<UnitPathPosition> _lst)
    {
        // Empty input returns null rather than an empty list.
        if (_lst.CountSafe() == 0)
        {
            return null;
        }

        // The first pass finds the lowest Users value and how many nodes share it, which sizes the
        // result. For Users 2, 0, 0, 3 it ends with min 0 and cnt 2.
        var cnt = 0;
        var min = int.MaxValue;
        foreach (UnitPathPosition p in _lst)
        {
            if (p.Users == min)
            {
                cnt++;
            }
            else
            {
                if (p.Users < min)
                {
                    min = p.Users;
                    cnt = 1;
                }
            }
        }

        var lst = new List<UnitPathPosition>(cnt);
        // The second pass keeps the nodes at the minimum in input order, duplicates included.
        foreach (UnitPathPosition p in _lst)
        {
            if (p.Users == min)
            {
                lst.Add(p);
            }
        }

        return lst;
    }

    public UnitPathPosition GetFirst()
    {
        // Reads WalkPath directly, so unlike Nodes this works before Init.
        return WalkPath.Count == 0 ? null : WalkPath[0].Start;
    }

    public UnitPathPosition GetNearest(Vector3 _position)
    {
        // A linear scan over Nodes in which the earlier node wins a tie. With no nodes it returns
        // null.
        var min = float.MaxValue;
        UnitPathPosition result = null;
        float distance;
        foreach (UnitPathPosition p in Nodes)
        {
            distance = (p.Center - _position).magnitude;
            if (distance < min)
            {
                min = distance;
                result = p;
            }
        }

        return result;
    }

    public UnitPathPosition GetOverlapping(Vector3 _position)
    {
        foreach (UnitPathPosition p in Nodes)
        {
            // When areas overlap, the first containing node in Nodes order wins.
            if (IsInside(p, _position))
            {
                return p;
            }
        }

        return null;
    }

    /// <summary>
    /// Moves the point into the node's local space and tests it against a rectangle centred on the
    /// node: Size.x spans local X, Size.y spans local Z, and height is ignored. With Size (2, 1),
    /// the local point (0.9, 5, 0.4) is inside.
    /// </summary>
    private static bool IsInside(UnitPathPosition _node, Vector3 _position)
    {
        Vector3 posInside = _node.transform.InverseTransformPoint(_position);
        Vector2 size = _node.Size;
        if (Mathf.Abs(posInside.x) > size.x * 0.5f)
        {
            return false;
        }

        if (Mathf.Abs(posInside.z) > size.y * 0.5f)
        {
            return false;
        }

        return true;
    }

    public bool IsEmtpy()
    {
        return WalkPath.Count == 0;
    }

    public void DrawGizmos()
    {
        if (Application.isPlaying)
        {
            // In play mode the built graph is drawn. Each connection is a line shifted sideways
            // with an arrowhead at its target, so the two directions of a two-way edge show as
            // separate arrows.
            foreach (KeyValuePair<UnitPathPosition, NodeInfo> info in Connections)
            {
                Vector3 from = info.Key.Center;
                foreach (UnitPathPosition c in info.Value.Connections)
                {
                    Vector3 to = c.Center;
                    Vector3 delta = to - from;
                    Vector3 shift = new Vector3(delta.z, delta.y, -delta.x) * 0.05f;
                    to += shift;
                    Gizmos.DrawLine(from + shift, to);
                    delta = delta.normalized;

                    // The two arrowhead strokes angle back from the tip, one to each side of the
                    // line.
                    Gizmos.DrawLine(to, to + ((-delta + new Vector3(delta.z, delta.y, -delta.x)) * 0.15f));
                    Gizmos.DrawLine(to, to + ((-delta + new Vector3(-delta.z, delta.y, delta.x)) * 0.15f));
                }
            }
        }
        else
        {
            // Outside play mode the raw transitions are drawn, because Connections may not be
            // built yet: blue for normal, yellow for move-along and red for one-way. Transitions
            // missing an end are skipped.
            foreach (Transition item in WalkPath)
            {
                switch (item.Type)
                {
                    case TransitionType.Normal:
                        Gizmos.color = Color.blue;
                        break;
                    case TransitionType.MoveAlong:
                        Gizmos.color = Color.yellow;
                        break;
                    case TransitionType.OneWay:
                        Gizmos.color = Color.red;
                        break;
                }

                if (item.Start != null && item.End != null)
                {
                    Gizmos.DrawLine(item.Start.Center, item.End.Center);
                }
            }
        }

        // Resets the colour so later gizmo drawing does not keep the last transition colour.
        Gizmos.color = Color.white;
    }

    private static List<UnitPathPosition> emptyList = new List<UnitPathPosition>(0);

    [Serializable]
    private class Transition
    {
        public TransitionType Type;
        public UnitPathPosition Start;
        public UnitPathPosition End;

        public Transition()
        {
        }

        public Transition(TransitionType _type, UnitPathPosition _start, UnitPathPosition _end)
        {
            Type = _type;
            Start = _start;
            End = _end;
        }
    }

    private enum TransitionType
    {
        Normal,
        MoveAlong,
        OneWay
    }

    /// <summary>
    /// Adjacency for one node. Connections is the precomputed neighbour list used for static nodes,
    /// and Transitions holds the raw edges read when IsDynamic is set.
    /// </summary>
    private class NodeInfo
    {
        public UnitPathPosition Owner;
        public List<UnitPathPosition> Connections = new List<UnitPathPosition>();
        public bool IsDynamic;
        public List<Transition> Transitions = new List<Transition>();

        public void Add(Transition _trans)
        {
            Transitions.AddOnce(_trans);
            // A single move-along edge makes the whole node dynamic, so all of its neighbours are
            // then worked out on each call.
            if (_trans.Type == TransitionType.MoveAlong)
            {
                IsDynamic = true;
            }

            // A self-loop adds the node as its own neighbour. Otherwise each endpoint that is not
            // this node is added.
            if (_trans.Start == _trans.End)
            {
                Connections.Add(_trans.Start);
            }
            else
            {
                if (_trans.Start != Owner)
                {
                    Connections.Add(_trans.Start);
                }

                if (_trans.End != Owner)
                {
                    Connections.Add(_trans.End);
                }
            }
        }
    }
}
