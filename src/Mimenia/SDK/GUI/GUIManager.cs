using System;
using System.Collections.Generic;
using UnityEngine;

namespace Mimenia.SDK.GUI
{
    /// <summary>
    /// Root of the interface: finds its windows among its children, opens and closes them by type,
    /// tells about orientation changes and runs queued calls once no window is open.
    /// </summary>
    public class GUIManager : MonoBehaviour
    {
        private static GUIManager instance;

        /// <summary>
        /// Set in Awake; found in the scene when asked for before that.
        /// </summary>
        public static GUIManager Instance
        {
            get { return instance ? instance : (instance = (GUIManager)FindObjectOfType(typeof(GUIManager))); }
        }

        public static UnityEngine.Canvas Canvas
        {
            get { return Instance ? Instance.canvas : null; }
        }

        /// <summary>
        /// The camera of the canvas; null for an overlay canvas.
        /// </summary>
        public static UnityEngine.Camera Camera
        {
            get { return Canvas ? Canvas.worldCamera : null; }
        }

        public static bool isLandscape = true;

        public static event Action OnDimentionChangeGlobal;
        public static event Action<WindowBase> OnWindowOpened;
        public static event Action<WindowBase> OnWindowClosed;

        [SerializeField] private UnityEngine.Canvas canvas;

        private readonly List<WindowBase> windows = new List<WindowBase>();
        private readonly Queue<Action> queue = new Queue<Action>();

        private void Awake()
        {
            instance = this;
            if (canvas == null)
                canvas = GetComponent<UnityEngine.Canvas>();
            WindowBase.Opened.RemoveAll(_w => !_w);
            isLandscape = Screen.width >= Screen.height;
            FindWindows();
        }

        /// <summary>
        /// Windows left visible in the scene are hidden until they are opened.
        /// </summary>
        private void Start()
        {
            foreach (var window in windows)
            {
                if (window && !window.IsOpened && window.gameObject.activeSelf)
                    window.gameObject.SetActive(false);
            }
        }

        private void OnDestroy()
        {
            if (instance == this)
                instance = null;
        }

        private void OnRectTransformDimensionsChange()
        {
            isLandscape = Screen.width >= Screen.height;
            DropDestroyed(ref OnDimentionChangeGlobal);
            OnDimentionChangeGlobal.Execute();
        }

        private void FindWindows()
        {
            windows.Clear();
            windows.AddRange(GetComponentsInChildren<WindowBase>(true));
        }

        /// <summary>
        /// The first window of type T (or derived) under this manager; windows added later are found
        /// by a new search.
        /// </summary>
        public T GetWindow<T>() where T : WindowBase
        {
            for (int pass = 0; pass < 2; pass++)
            {
                foreach (var window in windows)
                {
                    if (window && window is T)
                        return (T)window;
                }
                FindWindows();
            }
            return null;
        }

        public void OpenWindow<T>() where T : WindowBase
        {
            var window = GetWindow<T>();
            if (window != null)
                window.Open();
        }

        public void CloseWindow<T>() where T : WindowBase
        {
            var window = GetWindow<T>();
            if (window != null)
                window.Close();
        }

        public void CloseAllWindows(bool _animated = true)
        {
            foreach (var window in WindowBase.Opened.ToArray())
            {
                if (window)
                    window.Close();
            }
        }

        /// <summary>
        /// True while any window without the Secondary flag is open.
        /// </summary>
        public bool AnyWindowsOpened()
        {
            WindowBase.Opened.RemoveAll(_w => !_w);
            return WindowBase.Opened.Exists(_w => (_w.Settings & WindowBase.WindowSettings.Secondary) == 0);
        }

        /// <summary>
        /// Runs the action now when no window is open, otherwise once the open ones have closed;
        /// queued actions run one by one, each waiting for the windows the previous one opened.
        /// </summary>
        public void CallInQueue(Action _action)
        {
            if (_action == null)
                return;
            queue.Enqueue(_action);
            RunQueue();
        }

        private void RunQueue()
        {
            while (queue.Count > 0 && !AnyWindowsOpened())
                queue.Dequeue().Execute();
        }

        internal static void RaiseOpened(WindowBase _window)
        {
            DropDestroyed(ref OnWindowOpened);
            OnWindowOpened.Execute(_window);
        }

        internal static void RaiseClosed(WindowBase _window)
        {
            DropDestroyed(ref OnWindowClosed);
            OnWindowClosed.Execute(_window);
            if (Instance)
                Instance.RunQueue();
        }

        /// <summary>
        /// Removes the handlers of destroyed objects from a static event, so objects that went
        /// without unsubscribing are not called.
        /// </summary>
        internal static void DropDestroyed<T>(ref T _event) where T : Delegate
        {
            if (_event == null)
                return;
            foreach (var handler in _event.GetInvocationList())
            {
                var owner = handler.Target as UnityEngine.Object;
                if (!ReferenceEquals(owner, null) && !owner)
                    _event = (T)Delegate.Remove(_event, handler);
            }
        }
    }
}
