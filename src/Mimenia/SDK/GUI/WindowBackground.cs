/*
 * Puts a full-screen shade just behind a window, with one shade object per window that is reused
 * on later shows. The first Show for a window hooks its OnThisClosed event so that the shade is
 * hidden when the window closes. In Clickable mode, a tap on the shade closes the window.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Mimenia.SDK.GUI
{
    /// <summary>
    /// A shade behind an open window. A clickable background closes its window when tapped; the
    /// shade goes away with the window.
    /// </summary>
    public static class WindowBackground
    {
        public enum Mode
        {
            Static,
            Clickable
        }

        /// <summary>
        /// Shades are kept after hiding so that the next Show reuses them.
        /// </summary>
        private static readonly Dictionary<WindowBase, GameObject> shown = new Dictionary<WindowBase, GameObject>();

        public static void Show(WindowBase _window, Mode _mode)
        {
            GameObject background;
            // Only the first Show for a window subscribes, so repeated calls don't stack hide
            // handlers.
            if (!shown.TryGetValue(_window, out background))
                _window.OnThisClosed += () => Hide(_window);
            // Unity's null check also recreates a shade whose object was destroyed.
            if (!background)
            {
                background = new GameObject("WindowBackground", typeof(RectTransform), typeof(Image), typeof(Button));
                var rect = (RectTransform)background.transform;
                rect.anchorMin = Vector2.zero;
                rect.anchorMax = Vector2.one;
                // Anchors 0 to 1 with a zero size delta stretch the shade over the whole parent.
                rect.sizeDelta = Vector2.zero;
                shown[_window] = background;
            }

            // Placed before the window among its siblings: drawn just behind it.
            background.transform.SetParent(_window.transform.parent, false);
            int windowIndex = _window.transform.GetSiblingIndex();
            // Example: window at index 2 and shade at 5; the shade moves to 2 and the window
            // shifts to 3.
            if (background.transform.GetSiblingIndex() > windowIndex)
                background.transform.SetSiblingIndex(windowIndex);
            background.SetActive(true);

            var button = background.GetComponent<Button>();
            // Cleared every time so a later Static show drops an earlier close listener.
            button.onClick.RemoveAllListeners();
            if (_mode == Mode.Clickable)
                button.onClick.AddListener(_window.Close);
        }

        private static void Hide(WindowBase _window)
        {
            GameObject background;
            if (shown.TryGetValue(_window, out background) && background)
                background.SetActive(false);
        }
    }
}
