using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Speech-bubble markers above map objects: one bubble per type under a node.
/// </summary>
public static class Bubbles
{
    /// <summary>
    /// What a bubble shows.
    /// </summary>
    public class Bubble
    {
        internal readonly Sprite icon;

        internal Bubble(Sprite _icon)
        {
            icon = _icon;
        }
    }

    private const float HideTime = 0.2f;

    private static readonly List<GameObject> shown = new List<GameObject>();

    public static Bubble BDrop(Sprite _icon)
    {
        return new Bubble(_icon);
    }

    /// <summary>
    /// Shows a bubble (an object with an Image) of the type under the node, replacing one of that
    /// type already there; none without a node.
    /// </summary>
    public static void ShowCustom(Transform _node, string _type, Bubble _content)
    {
        if (_node == null)
            return;
        shown.RemoveAll(_b => !_b);
        GameObject bubble = shown.Find(_b => _b.transform.parent == _node && _b.name == _type);
        if (bubble == null)
        {
            bubble = new GameObject(_type, typeof(RectTransform), typeof(Image));
            // A marker over the map must not catch interface taps.
            bubble.GetComponent<Image>().raycastTarget = false;
            bubble.transform.SetParent(_node, false);
            shown.Add(bubble);
        }
        bubble.SetActive(true);
        bubble.GetComponent<Image>().sprite = _content.icon;
    }

    /// <summary>
    /// Removes every bubble under the node; animated ones shrink away first.
    /// </summary>
    public static void HideAll(Transform _node, bool _animated = false)
    {
        if (_node == null)
            return;
        for (int i = shown.Count - 1; i >= 0; i--)
        {
            var bubble = shown[i];
            if (bubble && !bubble.transform.IsChildOf(_node))
                continue;
            shown.RemoveAt(i);
            if (!bubble)
                continue;
            if (_animated && bubble.activeInHierarchy)
            {
                TweenScaleMulti.Begin(bubble, HideTime, bubble.transform.localScale, Vector3.one, Vector3.zero);
                Object.Destroy(bubble, HideTime);
            }
            else
            {
                bubble.SetActive(false);
                Object.Destroy(bubble);
            }
        }
    }
}
