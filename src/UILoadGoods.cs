/*
 * Lets the player pick an item type and how many of it go into a target Item, showing "count/max"
 * and a price. A caller passes the target and callbacks to Init, optionally with a limiter, a
 * price calculator and a loaded-count function. Any of these that are null fall back to defaults:
 * a 999 limit, a basic-currency price, and nothing already loaded. SelectItem works out the
 * maximum from the player's stock, the up and down buttons move the count within 0..max, and
 * SetProgress redraws after each change. Accepting writes the item and count into the target,
 * while closing the storage window clears all state and runs the cancel callback.
 */
using Mimenia.SDK;
using Mimenia.SDK.Items;
using Mimenia.SDK.GUI;

using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

using Object = UnityEngine.Object;

public class UILoadGoods : MonoBehaviour
{
	[SerializeField] private Button sendOrder;
	[SerializeField] private Button closeButton;
	[SerializeField] private Image itemImage;
	[SerializeField] private Text itemLoadProgressText;
	[SerializeField] private Text itemNameText;

	[SerializeField] private Text emptyText;
	[SerializeField] private Text priceText;

	[SerializeField] private Button upButton;
	[SerializeField] private Button downButton;

	/// <summary>
	/// The Item the choice is written into; null means no session is open, and SelectItem then does
	/// nothing.
	/// </summary>
	private Item itemTarget;
	private ItemData itemSelected;

	private int currentCount;
	private int currentMax;

	private Action onSelected;
	private Action onCanceled;
	private Func<ItemData, int> itemLimiter;
	private Func<Item, Item> priceCalculator;
	private Func<ItemData, Item, int> loadedCount;

	public static UILoadGoods Instance;

	private void AcceptItem()
	{
		this.itemTarget.Data = this.itemSelected;
		// Clamping again keeps the written count within 0..max even if the count was set before
		// the maximum was known.
		this.itemTarget.Count = Mathf.Clamp(this.currentCount, 0, this.currentMax);

		this.onSelected.Execute();
		// Both callbacks are cleared before closing, so a later close of the storage window does
		// not run this session's cancel callback.
		this.onSelected = null;
		this.onCanceled = null;
		this.Close();
	}

	private void Up()
	{
		if (this.currentCount < this.currentMax)
		{
			this.currentCount++;
			SetProgress();
		}
	}

	private void Down()
	{
		if (this.currentCount > 0)
		{
			this.currentCount--;
			SetProgress();
		}
	}

	private int DefaultItemLimiter(ItemData _item)
	{
		return 999;
	}

	/// <summary>
	/// Prices in the basic currency at BasicPrice times count, e.g. BasicPrice 5 and count 3 give
	/// 15.
	/// </summary>
	private Item DefaultPriceCalculator(Item _item)
	{
		if (_item == null || _item.Data == null)
			return new Item((Item)null);

		return new Item(ItemDatabase.instance.basicCurrency, _item.Data.BasicPrice * _item.Count);
	}

	private int LoadedCountDefault(ItemData _item, Item _itemIgnored)
	{
		return 0;
	}

	public void Init(Item _item, Action _onSelected, Action _onCanceled = null, Func<ItemData, int> _itemLimiter = null, Func<Item, Item> _priceCalculator = null, Func<ItemData, Item, int> _loadedCount = null)
	{
		itemTarget = _item;
		onSelected = _onSelected;
		onCanceled = _onCanceled;

		itemLimiter = _itemLimiter ?? DefaultItemLimiter;
		priceCalculator = _priceCalculator ?? DefaultPriceCalculator;
		loadedCount = _loadedCount ?? LoadedCountDefault;
		// The starting count comes from the target; SelectItem clamps it only when the selected
		// data differs from what was held before.
		currentCount = _item.Count;
		SelectItem(_item.Data);
	}

	private void SetProgress()
	{
		// Without a selection, the parents of both texts are hidden. Otherwise a count of 3 with
		// max 15 shows "3/15", and a count of 0 shows price "0" without calling the calculator.
		if (this.itemSelected != null)
		{
			this.itemLoadProgressText.transform.parent.gameObject.SetActive(true);
			this.priceText.transform.parent.gameObject.SetActive(true);
			this.itemLoadProgressText.text = this.currentCount + "/" + this.currentMax;
			this.priceText.text = this.currentCount > 0
				? this.priceCalculator(new Item(this.itemSelected, this.currentCount)).Count.ToString()
				: "0";
		}
		else
		{
			this.itemLoadProgressText.transform.parent.gameObject.SetActive(false);
			this.priceText.transform.parent.gameObject.SetActive(false);
		}
	}

	public void SelectItem(ItemData _item)
	{
		if (itemTarget == null) return;

		// Picking the same item again keeps the current count and maximum and only redraws.
		bool changed = this.itemSelected != _item;
		itemSelected = _item;

		sendOrder.gameObject.SetActive(itemSelected != null);
		emptyText.enabled = itemSelected == null;
		// Clearing the selection resets the count and maximum to 0 and shows the pick prompt.
		if (itemSelected == null)
		{
			itemImage.enabled = false;
			itemNameText.text = Language.Get("loadgoods_pick");

			currentCount = 0;
			currentMax = 0;
			SetProgress();
			return;
		}

		var count = Player.Current.Items.ItemCount( itemSelected.id );
		var lCount = loadedCount(itemSelected, itemTarget);
			
		if (changed)
		{
			itemNameText.text = this.itemSelected.name.CapitalLocalize();
			itemImage.enabled = true;
			itemImage.sprite = this.itemSelected.icon;

			// The maximum is the smaller of the limiter and the stock not already loaded. E.g. 20
			// owned, 5 loaded and a limit of 999 gives 15. With more loaded than owned it is 0, so
			// the count then drops to 0.
			currentMax = Math.Max(0, Math.Min(this.itemLimiter(this.itemSelected), count - lCount));
			// A positive maximum forces at least 1 so a fresh pick is never shown at zero, and caps
			// a count kept from before.
			currentCount = currentMax > 0 ? Mathf.Clamp( currentCount, 1, currentMax ) : 0;
		}
		
		this.SetProgress();
	}

	private void Awake()
	{
		Instance = this;

		sendOrder.onClick.AddListener( AcceptItem );
		upButton.onClick.AddListener( Up );
		downButton.onClick.AddListener( Down );

		// Needs GUIManager and its UIStorage window to exist by the time this Awake runs.
		var st = GUIManager.Instance.GetWindow<UIStorage>();
		st.OnThisClosed += OnStorageClosed;
	}

	/// <summary>
	/// Runs onCanceled, then drops every reference, so a later session must call Init again.
	/// </summary>
	private void OnStorageClosed()
	{
		itemSelected = null;
		itemTarget = null;
		onCanceled.Execute();
		onSelected = null;
		onCanceled = null;
		itemLimiter = null;
		priceCalculator = null;
		loadedCount = null;
	}

	private void Close()
	{
		// Closes by simulating a click, so whatever listeners that button has do the actual
		// closing.
		this.closeButton.onClick.Invoke();
	}
}

/// <summary>
/// A serializable storage category with a name, an icon and a filter list that starts with one
/// empty slot.
/// </summary>
[System.Serializable]
public class StorageCategories
{
	public string Name;

	public Sprite Icon;

	public Filter[] Filters = new Filter[1];
	
	[System.Serializable]
	public class Filter
	{
		public int EntityFilter;

		public int ItemFilter;

		public int ItemTagInclude = int.MaxValue;

		public int ItemTagExclude;

		public bool IncludeUntagged;
	}
}
