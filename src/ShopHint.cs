/*
 * Popup hint for a shop entity. Init works as a toggle: a second call with the entity already
 * shown, or with null, hides the hint. Otherwise it fills the name and one of three bodies: a link
 * to the yard needed by an animal that has no parent, the animal a paddock holds with its maximum
 * count, or the icons of the entity's recipe outputs. The related button plays the hide animation
 * and then opens the shop at the linked entity. Any mouse release more than 0.1 s after opening
 * hides the hint.
 */
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using UnityEngine;
using UnityEngine.UI;

public class ShopHint : MonoBehaviour
{
	[SerializeField]
	private GUIList descriptionItems;
	[SerializeField]
	private Text hintName;
	[SerializeField]
	private Text hintDescription;
	[SerializeField]
	private Button showRelated;
	[SerializeField]
	private Animator animator;
	[Header("Common tags"), LocaleTag, SerializeField]
	private string productionList;
	[SerializeField, LocaleTag]
	private string animalLink;
	[SerializeField, LocaleTag]
	private string yardLink;
	
	private EntityData currentShown;
	
	private float openTime;

	public void Init(EntityData entity)
	{
		if (this.currentShown == entity || entity == null)
		{
			Hide();
			return;
		}
		if (this.currentShown != null)
			animator.Play("Hide");
		StopAllCoroutines();
		animator.CrossFadeInFixedTime("Show", 0.25f);
		// The 0.1 s grace keeps the click that opened the hint from closing it again in Update.
		openTime = Time.realtimeSinceStartup + 0.1f;
		this.currentShown = entity;
		gameObject.SetActive(true);
		descriptionItems.Clear();
		hintName.text = entity.name.Localize();
		// Listeners are cleared on every Init, so the button only ever navigates to the latest
		// linked entity.
		showRelated.onClick.RemoveAllListeners();
		if (entity.Category == EntityCategory.Animal && entity.CanBuy() == EntityData.CanBuyResult.FailNeedParent)
		{
			hintDescription.text = yardLink.Localize();
			descriptionItems.gameObject.SetActive(true);
			// The yard is taken from the first shop pack's Parent, so this branch needs at least
			// one pack.
			EntityData yardType = entity.shopPacks[0].Parent;
			ItemPrefab prefab = (ItemPrefab) (descriptionItems.GetItem(0));
			prefab.Init(yardType.icon, null);
			showRelated.gameObject.SetActive(true);
			showRelated.onClick.AddListener(() => HideAndShow(yardType));
		}
		else if (entity.Category == EntityCategory.Paddock)
		{
			// The paddock text is a localized template filled with the entity's "max" filter
			// value, which defaults to 0.
			this.hintDescription.text = Language.Get(this.animalLink, FilterValues.GetValue<int>(entity, "max", 0).ToString());
			this.descriptionItems.gameObject.SetActive(true);
			EntityData animalType = FilterValues.GetValue<EntityData>(entity, "animal", null);
			ItemPrefab prefab = (ItemPrefab)(descriptionItems.GetItem(0));
			prefab.Init(animalType.icon, null);
			showRelated.gameObject.SetActive(true);
			showRelated.onClick.AddListener(() => HideAndShow(animalType));
		}
		else
		{
			hintDescription.text = productionList.Localize();
			showRelated.gameObject.SetActive(false);
			ComponentJobQueueSettings jobs = entity.GetSettings<ComponentJobQueueSettings>();
			if (jobs != null && jobs.RecipeList != null && jobs.RecipeList.Count > 0)
			{
				int i = 0;
				descriptionItems.gameObject.SetActive(true);
				foreach (ItemCraftData data in jobs.RecipeList)
				{
					// Slots are fetched by index 0, 1, 2… in recipe order after the list was
					// cleared above.
					ItemPrefab prefab = ((ItemPrefab) descriptionItems.GetItem(i++));
					prefab.Init(data.Item.Data.icon, null);
					prefab.gameObject.SetActive(true);
				}
			}
			else
			{
				descriptionItems.gameObject.SetActive(false);
			}
		}
	}
	
	private void Update()
	{
		if(this.currentShown != null && Input.GetMouseButtonUp(0) && Time.realtimeSinceStartup > openTime)
			Hide();
	}
	
	public void Hide()
	{
		currentShown = null;
		if (gameObject.activeSelf)
		{
			// Stopping coroutines first ensures only one hide sequence runs at a time.
			StopAllCoroutines();
			StartCoroutine(PlayAppearence());
		}
	}

	private void HideAndShow(EntityData entity)
	{
		// currentShown is cleared before the transfer so Update ignores clicks while the animation
		// plays.
		currentShown = null;
		if (gameObject.activeSelf)
		{
			StopAllCoroutines();
			StartCoroutine(PlayTransfer(entity));
		}
	}

	private IEnumerator PlayAppearence()
	{
		animator.CrossFade("Hide", 0.1f);
		yield return new WaitForSeconds(0.5f);
		gameObject.SetActive(false);
	}
	
	private IEnumerator PlayTransfer(EntityData entity)
	{
		animator.CrossFade("Hide", 0.1f);
		yield return new WaitForSeconds(0.5f);
		gameObject.SetActive(false);
		// The shop opens only after the 0.5 s hide wait and the hint's deactivation.
		ShopWindow.Show(entity);
	}
}
