using System;
using System.Collections.Generic;
using Mimenia.SDK.Entities;
using UnityEngine;

namespace Mimenia.SDK.GUI
{
    /// <summary>
    /// A window under the GUIManager. Open shows it and adds it to Opened; Close hides it and
    /// removes it. Subclasses react in OnOpen/OnClose and may refuse in TryOpen/TryClose.
    /// </summary>
    public class WindowBase : MonoBehaviour
    {
        [Flags]
        public enum WindowSettings
        {
            None = 0,
            /// <summary>
            /// Does not count as an open window: other screens stay visible and queued calls run.
            /// </summary>
            Secondary = 1
        }

        /// <summary>
        /// Opened windows in opening order.
        /// </summary>
        public static readonly List<WindowBase> Opened = new List<WindowBase>();

        [SerializeField] private WindowSettings settings;
        [SerializeField] protected float AnimationTime = 0.3f;

        public event Action OnThisClosed;

        private bool isOpened;

        public WindowSettings Settings
        {
            get { return settings; }
            set { settings = value; }
        }

        public bool IsOpened
        {
            get { return isOpened; }
        }

        protected virtual void Awake()
        {
        }

        protected virtual void OnDisable()
        {
        }

        /// <summary>
        /// Returns whether the window is open afterwards (true when it already was).
        /// </summary>
        public bool Open()
        {
            if (isOpened)
                return true;
            if (!TryOpen())
                return false;

            gameObject.SetActive(true);
            isOpened = true;
            Opened.Add(this);
            OnOpen();
            // OnOpen may have closed the window again; then nobody hears of the opening.
            if (isOpened)
                GUIManager.RaiseOpened(this);
            return isOpened;
        }

        public virtual bool Open(EntityBase _entity)
        {
            return Open();
        }

        public void Close()
        {
            if (!isOpened || !TryClose())
                return;

            // Cleared first so a Close from inside OnClose does nothing; the window stays in
            // Opened until it is hidden, so queued calls wait for it.
            isOpened = false;
            OnClose();
            gameObject.SetActive(false);
            Opened.Remove(this);
            OnThisClosed.Execute();
            GUIManager.RaiseClosed(this);
        }

        public virtual void OnOpen()
        {
        }

        public virtual void OnClose()
        {
        }

        protected virtual bool TryOpen()
        {
            return true;
        }

        protected virtual bool TryClose()
        {
            return true;
        }
    }
}
