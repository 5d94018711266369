/*
 * Floating hint for an item, an entity or a recipe, placed next to the tap point or the mouse.
 * Each Init overload opens the window, fills the title and body, and remembers its argument so
 * that a second Init with the same object closes the hint. OnInit ties the hint's lifetime to the
 * first window in Opened without the Secondary flag, so closing that owner closes the hint. Any
 * mouse press after a 0.1 s grace also closes it.
 */
using System;
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Tools;
using UnityEngine;
using UnityEngine.UI;
using Item = Mimenia.SDK.Items.Item;

/// <summary>
/// UI item hint.
/// </summary>
public class UIItemHint : WindowBase
{
	
	[SerializeField]
	protected UnityEngine.UI.Text descriptionText;
	[SerializeField]
	protected UnityEngine.UI.Button ShowButton;
	[SerializeField]
	protected UnityEngine.UI.Text titleText;
	[SerializeField]
	protected RectTransform hintTransform;
	[SerializeField]
	private Transform hintBG;
	[SerializeField]
	protected GUIList componentsItems;
	[SerializeField]
	protected UnityEngine.UI.Text timeText;
	[SerializeField]
	protected GameObject timePanel;
	[SerializeField]
	private UnityEngine.UI.Image sourceImage;
	
	[SerializeField]
	private Vector2 cursorOffset = new Vector2(8, 8);

	private WindowBase _owner;
	private float openTime;
	private object previousTarget;
	private WindowBase owner {
		get { return _owner; }
		// The setter moves the OnThisClosed subscription from the old owner to the new one;
		// assigning null detaches it completely.
		set
		{
			if (_owner != null)
				_owner.OnThisClosed -= Close;
			_owner = value;
			if (_owner != null)
				_owner.OnThisClosed += Close;
		}
	}
	public void Init(Item _myItem, Vector2? _tapPoint = null)
	{
		if (_myItem == null)
			return;
		Init(_myItem.Data, _tapPoint);
	}

	
	public void Init(ItemData _myItem, Vector2? _tapPoint = null)
	{
		// Nothing is filled when the window is closed and Open returns false.
		if (_myItem == null || (!IsOpened && !Open()))
			return;
		// Comparing by reference makes a repeated tap on the same object toggle the hint off.
		if (object.ReferenceEquals(_myItem, previousTarget))
		{
			Close();
			return;
		}
		titleText.enabled = true;
		titleText.text = _myItem.name.CapitalLocalize();
		string description;
		Sprite image;
		_myItem.GetDecription(ItemDescription.Type.DEFAULT, out description, out image);
		descriptionText.text = description;
		descriptionText.enabled = true;
		sourceImage.gameObject.SetActive(true);
		sourceImage.sprite = image;
		// The show button is offered only when the camera restrictions lack the UI flag.
		ShowButton.gameObject.SetActive((GameCamera.GetRestrictions() & GameCamera.Restrictions.UI) == 0);
		ShowButton.onClick.RemoveAllListeners();
		// The lambda captures this call's item; clearing listeners first keeps only the latest
		// one.
		ShowButton.onClick.AddListener(() =>
		{
			ShowItem(_myItem);
		});
		this.previousTarget = _myItem;
		OnInit(_tapPoint);
	}

	
	public void Init(EntityData _entity, Vector2? _tapPoint = null)
	{
		if (_entity == null || (!IsOpened && !Open()))
			return;
		if (object.ReferenceEquals(_entity, previousTarget))
		{
			Close();
			return;
		}
		titleText.enabled = true;
		titleText.text = _entity.name.CapitalLocalize();
		descriptionText.text = (_entity.name + "_info").Localize();
		descriptionText.enabled = true;
		this.ShowButton.gameObject.SetActive(false);
		this.previousTarget = _entity;
		OnInit(_tapPoint);
	}

	
	public void Init(Mimenia.SDK.ItemCraftData _receipe, Vector2? _tapPoint = null)
	{
		if (_receipe == null)
			return;
		if (object.ReferenceEquals(_receipe, previousTarget))
		{
			Close();
			return;
		}
		Open();
		string craftName = _receipe.Item.Name.CapitalLocalize();
		// The title is shown only when the localized craft name is non-empty. The time panel
		// appears only for a positive time, and one component icon is added per ingredient.
		titleText.enabled = !string.IsNullOrEmpty(craftName);
		if (titleText.enabled)
			titleText.text = craftName;
		timePanel.SetActive(_receipe.Time > 0);
		timeText.text = _receipe.Time.SecToTime();
		componentsItems.Clear();
		int i = 0;
		foreach (Item item in _receipe.Components)
		{
			ItemPrefab prefab = (ItemPrefab) (componentsItems.GetItem(i++));
			prefab.Init(item);
		}
		this.previousTarget = _receipe;
		OnInit(_tapPoint);
	}

	
	private void OnInit(Vector2? _tapPoint = null)
	{
		// The owner is recomputed on every Init, so the hint follows whichever qualifying window
		// is first at that moment.
		owner = Opened.Find(_base => (_base.Settings & WindowSettings.Secondary) == 0);
		openTime = Time.realtimeSinceStartup + 0.1f;
		transform.SetAsLastSibling();
		// Without a tap point the current mouse position is used.
		SetPosition(_tapPoint ?? Input.mousePosition);
	}

	
	private void ShowItem(ItemData item)
	{
		// All windows are closed before the producer is shown, so the hint's owner goes too.
		GUIManager.Instance.CloseAllWindows(false);
		Close();
		item.ShowProducerDefault(Extensions.ProducerType.Everything);
	}

	
	public override void OnOpen()
	{
		base.OnOpen();
		descriptionText.enabled = false;
		componentsItems.Clear();
		timePanel.SetActive(false);
		sourceImage.gameObject.SetActive(false);
		ShowButton.gameObject.SetActive(false);
	}

	
	public override void OnClose()
	{
		owner = null;
		// Clearing previousTarget means the next Init with the same object opens the hint instead
		// of toggling it off.
		previousTarget = null;
		StopAllCoroutines();
		base.OnClose();
	}

	
	private void Update()
	{
		// The openTime grace skips the press that opened the hint.
		if(Input.GetMouseButtonDown(0) && Time.realtimeSinceStartup > openTime)
			Close();
	}

	
	public void SetPosition(Vector2 _tapPoint)
	{
		Vector2 size = new Vector2(Screen.width, Screen.height);
		Vector2 normalizedPoint = new Vector2(_tapPoint.x / size.x, _tapPoint.y / size.y);

		// Pivot x snaps to 0 on the left half of the screen and 1 on the right, so the hint grows
		// toward the centre; pivot y follows the tap's height. For example, a tap at (200, 900) on
		// 1920×1080 normalizes to about (0.104, 0.833), giving pivot (0, 0.833).
		Vector2 calculatedPivot = new Vector2(normalizedPoint.x < 0.5f ? 0 : 1, normalizedPoint.y);
		Vector2 localPoint;
		RectTransformUtility.ScreenPointToLocalPointInRectangle((RectTransform) hintTransform.parent, _tapPoint, GUIManager.Camera, out localPoint);
		hintTransform.pivot = calculatedPivot;
		// The x shift is ±cursorOffset.x, so with pivot 0 and an offset of 8 the hint sits 8 units
		// right of the point. The y shift scales with height: at 0.833 it moves about 5.3 units
		// down.
		hintTransform.localPosition = localPoint - new Vector2((calculatedPivot.x - 0.5f) * 2f * cursorOffset.x, (normalizedPoint.y - 0.5f) * 2f * cursorOffset.y);
	}
}
