using System;
using Mimenia.SDK.Items;
using Mimenia.SDK.Tools;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Button part of UIDialog.ButtonConfirm: closes the dialog, then runs the action.
/// </summary>
public class UIDialogButtonConfirm : UIDialogPart
{
    [SerializeField] protected Button button;

    public override void Init(UIDialog _owner, UIDialog.Data _data, ref Action _onClosed)
    {
        var data = (UIDialog.ButtonConfirm)_data;
        button.onClick.RemoveAllListeners();
        button.onClick.AddListener(() =>
        {
            _owner.Close();
            data.OnClick.Execute();
        });
    }
}

/// <summary>
/// Button part of UIDialog.ButtonDefault: a confirm button with its own text.
/// </summary>
public class UIDialogButtonDefault : UIDialogButtonConfirm
{
    [SerializeField] private Text label;

    public override void Init(UIDialog _owner, UIDialog.Data _data, ref Action _onClosed)
    {
        base.Init(_owner, _data, ref _onClosed);
        label.text = ((UIDialog.ButtonDefault)_data).Text;
    }
}

/// <summary>
/// Part of UIDialog.Label.
/// </summary>
public class UIDialogLabel : UIDialogPart
{
    [SerializeField] private Text text;

    public override void Init(UIDialog _owner, UIDialog.Data _data, ref Action _onClosed)
    {
        text.text = ((UIDialog.Label)_data).Text;
    }
}

/// <summary>
/// Part of UIDialog.ItemList: the items with their counts under an optional text.
/// </summary>
public class UIDialogItemList : UIDialogPart
{
    [SerializeField] private Text text;
    [SerializeField] private GUIList items;

    public override void Init(UIDialog _owner, UIDialog.Data _data, ref Action _onClosed)
    {
        var data = (UIDialog.ItemList)_data;
        text.gameObject.SetActive(!string.IsNullOrEmpty(data.Text));
        text.text = data.Text;
        items.Clear();
        for (int i = 0; i < data.Items.Count; i++)
            items.GetItem<ItemPrefab>(i).Init(data.Items[i], ShowOwnedCount);
    }

    protected virtual bool ShowOwnedCount
    {
        get { return false; }
    }
}

/// <summary>
/// Part of UIDialog.ItemListBuy: the price, each item as owned against needed.
/// </summary>
public class UIDialogItemListBuy : UIDialogItemList
{
    protected override bool ShowOwnedCount
    {
        get { return true; }
    }
}

/// <summary>
/// Part of UIDialog.StorageProgressbar: the storage icon, its fill and "+N" of the increase.
/// </summary>
public class UIDialogStorageProgressbar : UIDialogPart
{
    [SerializeField] private Image icon;
    [SerializeField] private UIValueSlider bar;
    [SerializeField] private Text increaseText;

    public override void Init(UIDialog _owner, UIDialog.Data _data, ref Action _onClosed)
    {
        var data = (UIDialog.StorageProgressbar)_data;
        icon.sprite = data.Icon;
        bar.Set(data.Current, data.Max);
        increaseText.text = "+" + data.Increase;
    }
}

/// <summary>
/// Part of UIDialog.TimerProgressbar: time left and progress, refreshed every second, and the gem
/// price of finishing now on the speed-up button. When the time is over onFinish runs once.
/// </summary>
public class UIDialogTimerProgressbar : UIDialogPart
{
    [SerializeField] private Text timeText;
    [SerializeField] private Slider progress;
    [SerializeField] private Button speedUpButton;
    [SerializeField] private Text priceText;

    private UIDialog.TimerProgressbar data;

    public override void Init(UIDialog _owner, UIDialog.Data _data, ref Action _onClosed)
    {
        data = (UIDialog.TimerProgressbar)_data;
        speedUpButton.onClick.RemoveAllListeners();
        speedUpButton.onClick.AddListener(() =>
        {
            _owner.Close();
            data.OnSpeedUp.Execute();
        });
        Clocks.OnTick -= Tick;
        Clocks.OnTick += Tick;
        Refresh();
    }

    public override void OnDisable()
    {
        Clocks.OnTick -= Tick;
    }

    private void Tick()
    {
        if (Clocks.time >= data.FinishTime)
        {
            Clocks.OnTick -= Tick;
            var finished = data;
            data = null;
            finished.OnFinish.Execute();
            return;
        }
        Refresh();
    }

    private void Refresh()
    {
        long left = Math.Max(0L, data.FinishTime - Clocks.time);
        timeText.text = Clocks.SecToTime((float)left);
        progress.Value = 1f - left / (float)data.Duration;
        priceText.text = GamePricing.SpeedUpPrice(left).ToString();
    }
}
