using System;
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK.Entities;
using UnityEngine;

namespace Mimenia.SDK.GUI
{
    /// <summary>
    /// A window under the GUIManager. Open shows it and adds it to Opened; Close removes it and
    /// hides it once its close animation (AnimationTime) is over. Subclasses react in
    /// OnOpen/OnClose and may refuse in TryOpen/TryClose.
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
        private Coroutine hiding;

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
            // Reopened while its close animates, the window stays shown.
            if (hiding != null)
                StopCoroutine(hiding);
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
            Close(true);
        }

        /// <summary>
        /// Not animated, the window is hidden at once.
        /// </summary>
        public void Close(bool _animated)
        {
            if (!isOpened || !TryClose())
                return;

            // Cleared first so a Close from inside OnClose does nothing; the window stays in
            // Opened until OnClose is done, so calls queued there wait for it.
            isOpened = false;
            OnClose();
            if (_animated)
                hiding = StartCoroutine(Hide());
            else
                gameObject.SetActive(false);
            Opened.Remove(this);
            OnThisClosed.Execute();
            GUIManager.RaiseClosed(this);
        }

        private IEnumerator Hide()
        {
            yield return new WaitForSeconds(AnimationTime);
            gameObject.SetActive(false);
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
