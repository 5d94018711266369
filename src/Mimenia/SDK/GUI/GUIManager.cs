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
        public static GUIManager Instance { get; private set; }

        public static UnityEngine.Canvas Canvas
        {
            get { return Instance.canvas; }
        }

        /// <summary>
        /// The camera of the canvas; null for an overlay canvas.
        /// </summary>
        public static UnityEngine.Camera Camera
        {
            get { return Canvas.worldCamera; }
        }

        public static bool isLandscape = true;

        public static event Action OnDimentionChangeGlobal;
        public static event Action<WindowBase> OnWindowOpened;
        public static event Action<WindowBase> OnWindowClosed;

        [SerializeField] private UnityEngine.Canvas canvas;

        private readonly Queue<Action> queue = new Queue<Action>();

        private void Awake()
        {
            Instance = this;
            if (canvas == null)
                canvas = GetComponent<UnityEngine.Canvas>();
            isLandscape = Screen.width >= Screen.height;
        }

        /// <summary>
        /// Windows left visible in the scene are hidden until they are opened.
        /// </summary>
        private void Start()
        {
            foreach (var window in GetComponentsInChildren<WindowBase>(true))
            {
                if (!window.IsOpened)
                    window.gameObject.SetActive(false);
            }
        }

        private void OnRectTransformDimensionsChange()
        {
            isLandscape = Screen.width >= Screen.height;
            OnDimentionChangeGlobal.Execute();
        }

        /// <summary>
        /// The first window of type T (or derived) under this manager.
        /// </summary>
        public T GetWindow<T>() where T : WindowBase
        {
            return GetComponentInChildren<T>(true);
        }

        public void OpenWindow<T>() where T : WindowBase
        {
            GetWindow<T>().Open();
        }

        public void CloseWindow<T>() where T : WindowBase
        {
            GetWindow<T>().Close();
        }

        public void CloseAllWindows(bool _animated = true)
        {
            foreach (var window in WindowBase.Opened.ToArray())
            {
                window.Close(_animated);
            }
        }

        /// <summary>
        /// True while any window without the Secondary flag is open.
        /// </summary>
        public bool AnyWindowsOpened()
        {
            return WindowBase.Opened.Exists(_w => (_w.Settings & WindowBase.WindowSettings.Secondary) == 0);
        }

        /// <summary>
        /// Runs the action now when no window is open, otherwise once the open ones have closed;
        /// queued actions run one by one, each waiting for the windows the previous one opened.
        /// </summary>
        public void CallInQueue(Action _action)
        {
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
            OnWindowOpened.Execute(_window);
        }

        internal static void RaiseClosed(WindowBase _window)
        {
            OnWindowClosed.Execute(_window);
            Instance.RunQueue();
        }
    }
}
