using System;
using System.Collections.Generic;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A message window made of parts: one part per Data, built from the part prefab made for that
/// data (UIDialog + the data's class name, e.g. UIDialogLabel for Label).
/// </summary>
public class UIDialog : WindowBase
{
    public abstract class Data
    {
    }

    /// <summary>
    /// A confirm button: runs the action and closes the dialog.
    /// </summary>
    public class ButtonConfirm : Data
    {
        public readonly Action OnClick;

        public ButtonConfirm(Action _onConfirm)
        {
            OnClick = _onConfirm;
        }
    }

    /// <summary>
    /// A button with its own text: runs the action and closes the dialog.
    /// </summary>
    public class ButtonDefault : ButtonConfirm
    {
        public readonly string Text;

        public ButtonDefault(string _text, Action _onClick) : base(_onClick)
        {
            Text = _text;
        }
    }

    public class ItemList : Data
    {
        public readonly IList<Item> Items;
        public readonly string Text;

        public ItemList(IList<Item> _items, string _text = null)
        {
            Items = _items;
            Text = _text;
        }
    }

    /// <summary>
    /// A price: each item shows the owned count against the needed one.
    /// </summary>
    public class ItemListBuy : ItemList
    {
        public ItemListBuy(IList<Item> _price, string _text) : base(_price, _text)
        {
        }
    }

    public class Label : Data
    {
        public readonly string Text;

        public Label(string _text)
        {
            Text = _text;
        }
    }

    /// <summary>
    /// A storage's fill against its size, with the size increase on offer.
    /// </summary>
    public class StorageProgressbar : Data
    {
        public readonly int Current;
        public readonly int Max;
        public readonly int Increase;
        public readonly Sprite Icon;

        public StorageProgressbar(int _current, int _max, int _increase, Sprite _icon)
        {
            Current = _current;
            Max = _max;
            Increase = _increase;
            Icon = _icon;
        }
    }

    /// <summary>
    /// Time left until finishTime (Clocks.time) of a duration in seconds; onFinish runs when it is
    /// over, onSpeedUp from the speed-up button.
    /// </summary>
    public class TimerProgressbar : Data
    {
        public readonly long FinishTime;
        public readonly int Duration;
        public readonly Action OnFinish;
        public readonly Action OnSpeedUp;

        public TimerProgressbar(long _finishTime, int _duration, Action _onFinish, Action _onSpeedUp)
        {
            FinishTime = _finishTime;
            Duration = _duration;
            OnFinish = _onFinish;
            OnSpeedUp = _onSpeedUp;
        }
    }

    [SerializeField] private Text titleText;
    [SerializeField] private Transform partsRoot;
    [SerializeField] private Button closeButton;
    [Tooltip("Шаблоны частей, по одному на тип данных")]
    [SerializeField] private UIDialogPart[] partPrefabs = new UIDialogPart[0];

    private readonly List<UIDialogPart> parts = new List<UIDialogPart>();
    private Action onClosed;

    protected override void Awake()
    {
        base.Awake();
        closeButton.onClick.AddListener(Close);
    }

    /// <summary>
    /// Shows the dialog now, in place of one already shown.
    /// </summary>
    public static void Show(string _title, params Data[] _parts)
    {
        var window = GUIManager.Instance.GetWindow<UIDialog>();
        window.Close();
        if (window.Open())
            window.Build(_title, _parts);
    }

    /// <summary>
    /// Shows the dialog once no other window is open.
    /// </summary>
    public static void ShowQueued(string _title, params Data[] _parts)
    {
        GUIManager.Instance.CallInQueue(() => Show(_title, _parts));
    }

    /// <summary>
    /// Data without a part prefab is not shown.
    /// </summary>
    private void Build(string _title, Data[] _parts)
    {
        titleText.text = _title;
        foreach (var data in _parts)
        {
            var prefab = Array.Find(partPrefabs, _p => _p.GetType().Name == "UIDialog" + data.GetType().Name);
            if (prefab == null)
                continue;
            var part = Instantiate(prefab);
            part.transform.SetParent(partsRoot, false);
            part.gameObject.SetActive(true);
            parts.Add(part);
            part.Init(this, data, ref onClosed);
        }
    }

    public override void OnClose()
    {
        foreach (var part in parts)
        {
            part.gameObject.SetActive(false);
            Destroy(part.gameObject);
        }
        parts.Clear();
        var closed = onClosed;
        onClosed = null;
        closed.Execute();
        base.OnClose();
    }
}
