// Stand-in for Unity's Transform.
using System;
using System.Collections.Generic;

namespace UnityEngine;

public class Transform : Component
{
    internal Transform m_Parent;
    internal readonly List<Transform> m_Children = new List<Transform>();
    internal Vector3 m_LocalPosition;
    internal Quaternion m_LocalRotation = Quaternion.identity;
    internal Vector3 m_LocalScale = Vector3.one;

    internal Transform()
    {
    }

    /// <summary>
    /// Read-only in this stub, while Unity's parent also has a setter that reparents like
    /// SetParent.
    /// </summary>
    public Transform parent => m_Parent;

    public int childCount => m_Children.Count;

    public Transform GetChild(int index) => m_Children[index];

    public Vector3 localPosition { get => GetLocalPosition(); set => SetLocalPosition(value); }

    internal virtual Vector3 GetLocalPosition() => m_LocalPosition;

    internal virtual void SetLocalPosition(Vector3 value) => m_LocalPosition = value;

    public Quaternion localRotation { get => m_LocalRotation; set => m_LocalRotation = value; }

    public Vector3 localScale { get => m_LocalScale; set => m_LocalScale = value; }

    /// <summary>
    /// Read-only here, while Unity's localEulerAngles can also be set.
    /// </summary>
    public Vector3 localEulerAngles => m_LocalRotation.eulerAngles;

    public Vector3 position { get => m_Parent == null ? localPosition : m_Parent.TransformPoint(localPosition); set => localPosition = m_Parent == null ? value : m_Parent.InverseTransformPoint(value); }

    public Quaternion rotation { get => m_Parent == null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation; set => m_LocalRotation = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value; }

    /// <summary>Product of the scales up the chain (rotation not taken into account).</summary>
    public Vector3 lossyScale => m_Parent == null ? m_LocalScale : Vector3.Scale(m_Parent.lossyScale, m_LocalScale);

    public Vector3 TransformPoint(Vector3 point)
    {
        var p = localPosition + m_LocalRotation * Vector3.Scale(m_LocalScale, point);
        return m_Parent == null ? p : m_Parent.TransformPoint(p);
    }

    public Vector3 InverseTransformPoint(Vector3 point)
    {
        var p = m_Parent == null ? point : m_Parent.InverseTransformPoint(point);
        p = Quaternion.Inverse(m_LocalRotation) * (p - localPosition);
        return new Vector3(Div(p.x, m_LocalScale.x), Div(p.y, m_LocalScale.y), Div(p.z, m_LocalScale.z));
    }

    static float Div(float a, float b) => b == 0 ? 0 : a / b;

    public bool IsChildOf(Transform parent)
    {
        for (var t = this; t != null; t = t.m_Parent)
        {
            if (ReferenceEquals(t, parent))
            {
                return true;
            }
        }
        return false;
    }

    public void SetParent(Transform parent) => SetParent(parent, true);

    /// <summary>
    /// With worldPositionStays the world position, rotation and (as far as possible) scale are
    /// kept; otherwise the local values are.
    /// </summary>
    public void SetParent(Transform parent, bool worldPositionStays)
    {
        if (ReferenceEquals(parent, m_Parent) || m_Destroyed)
        {
            return;
        }
        var worldPos = position;
        var worldRot = rotation;
        var worldScale = lossyScale;
        var oldSize = this is RectTransform rt ? rt.rect.size : Vector2.zero;
        var oldParent = m_Parent;

        Detach();
        m_Parent = parent;
        if (parent != null)
        {
            parent.m_Children.Add(this);
        }
        else
        {
            Engine.Roots.Add(gameObject);
        }

        if (worldPositionStays)
        {
            rotation = worldRot;
            if (parent != null)
            {
                var ps = parent.lossyScale;
                m_LocalScale = new Vector3(ps.x == 0 ? m_LocalScale.x : worldScale.x / ps.x,
                    ps.y == 0 ? m_LocalScale.y : worldScale.y / ps.y,
                    ps.z == 0 ? m_LocalScale.z : worldScale.z / ps.z);
            }
            else
            {
                m_LocalScale = worldScale;
            }
            position = worldPos;
        }

        Engine.MarkLayoutDirty(oldParent);
        Engine.MarkLayoutDirty(parent);
        if (this is RectTransform rect)
        {
            rect.OnSizeMaybeChanged(oldSize);
        }
        Engine.RefreshActive(gameObject);
    }

    /// <summary>Takes this transform out of its parent's children (or the root list).</summary>
    internal void Detach()
    {
        if (m_Parent != null)
        {
            m_Parent.m_Children.Remove(this);
            m_Parent = null;
        }
        else
        {
            Engine.Roots.Remove(gameObject);
        }
    }

    /// <summary>The index among the parent's children (0 for a root).</summary>
    public int GetSiblingIndex() => m_Parent != null ? m_Parent.m_Children.IndexOf(this) : 0;

    /// <summary>Moves this among the parent's children (a root stays where it is).</summary>
    public void SetSiblingIndex(int index)
    {
        // Roots are neither moved here nor indexed by GetSiblingIndex, unlike Unity, which orders
        // root objects within their scene.
        if (m_Parent != null)
        {
            var list = m_Parent.m_Children;
            list.Remove(this);
            list.Insert(Math.Clamp(index, 0, list.Count), this);
            Engine.MarkLayoutDirty(m_Parent);
        }
    }

    public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

    /// <summary>Copies the local values (used by Instantiate).</summary>
    internal virtual void CopyLocalsFrom(Transform source)
    {
        m_LocalPosition = source.m_LocalPosition;
        m_LocalRotation = source.m_LocalRotation;
        m_LocalScale = source.m_LocalScale;
    }
}
