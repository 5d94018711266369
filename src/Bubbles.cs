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

    /// <summary>
    /// Bubble prefabs of a scene, found by name (the bubble type).
    /// </summary>
    public class Library : MonoBehaviour
    {
        public GameObject[] prefabs = new GameObject[0];
    }

    private const float HideTime = 0.2f;

    private static readonly List<GameObject> shown = new List<GameObject>();

    public static Bubble BDrop(Sprite _icon)
    {
        return new Bubble(_icon);
    }

    /// <summary>
    /// Shows a bubble of the type under the node, replacing one of that type already there: made
    /// from the library prefab of that name, or a plain object with an Image.
    /// </summary>
    public static void ShowCustom(Transform _node, string _type, Bubble _content)
    {
        if (_node == null)
            return;

        shown.RemoveAll(_b => !_b);
        GameObject bubble = shown.Find(_b => _b.transform.parent == _node && _b.name == _type);
        if (bubble == null)
        {
            var prefab = FindPrefab(_type);
            if (prefab != null)
            {
                bubble = Object.Instantiate(prefab);
                bubble.name = _type;
            }
            else
            {
                bubble = new GameObject(_type, typeof(RectTransform), typeof(Image));
                // A marker over the map must not catch interface taps.
                bubble.GetComponent<Image>().raycastTarget = false;
            }
            bubble.transform.SetParent(_node, false);
            bubble.transform.localPosition = Vector3.zero;
            shown.Add(bubble);
        }
        bubble.SetActive(true);

        var image = bubble.GetComponentInChildren<Image>(true);
        if (image != null && _content != null)
            image.sprite = _content.icon;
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

    private static GameObject FindPrefab(string _type)
    {
        var library = (Library)Object.FindObjectOfType(typeof(Library));
        if (library == null)
            return null;
        foreach (var prefab in library.prefabs)
        {
            if (prefab != null && prefab.name == _type)
                return prefab;
        }
        return null;
    }
}
