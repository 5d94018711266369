/*
 * Feeding panel for animals and their yards, built on UIFeedBase. SetTargets expands a yard, or
 * one of its animals, into every animal of that yard. SetUIInfo scans their job queues to decide
 * whether the harvest basket, the recipe list and the progress bars are shown. During a drag,
 * dropping a recipe on a matching entity removes the ingredients and queues a job, or passes the
 * entity to StartQueueAdd when items are short. Dropping the basket (a negative id) claims that
 * entity's drops. Each entity is handled at most once per drag through the collected-item list,
 * which OnRecipeeDragEnd clears.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using UnityEngine;

public class UIFeedAnimalInterface : UIFeedBase
{
	
	private bool basketActive = true;
	private bool foodActive = true;

	protected override void SetTargets(EntityBase _entity)
	{
		EntityYard yard = _entity as EntityYard;
		if (yard == null)
		{
			EntityAnimal animal = _entity as EntityAnimal;
			if (animal == null)
			{
				// An entity that is neither a yard nor an animal becomes the single target.
				target = _entity;
				return;
			}
			yard = animal.Yard;
		}
		// A yard with no animals opens the shop at its unit type and leaves the targets unchanged.
		if (yard == null || yard.Units.Count == 0)
		{
			if (yard != null)
				ShopWindow.Show(yard.UnitType);
			return;
		}
		targets = new EntityBase[yard.Units.Count];
		for (int i = yard.Units.Count - 1; i >= 0; i--)
			targets[i] = yard.Units[i];
	}

	protected void SetDropAndReciept(ref FeedUIResult _info, bool gotFree, bool gotDrops)
	{
		basketActive = gotDrops;
		foodActive = gotFree;
		_info.HarvestActive = basketActive;
		_info.RecipesActive = foodActive;
		_info.HarvestSprite = targetJob.Settings.CollectorImage;
		_info.Receipes = targetJob.Settings.RecipeList;
	}
	

	protected override void OnProduceBegin(ComponentJobQueueData _componentJobQueueData, EntityJob _entityJob)
	{
		base.OnProduceBegin(_componentJobQueueData, _entityJob);
		if (!IsDragging)
		{
			GUIElement<WindowBase>.GetElement<UIProgressInterface>().Close();
			Init(target);
		}
	}

	protected override void OnProduceEnd(ComponentJobQueueData _componentJobQueueData, EntityJob _entityJob)
	{
		base.OnProduceEnd(_componentJobQueueData, _entityJob);
		if (!IsDragging)
		{
			GUIElement<WindowBase>.GetElement<UIProgressInterface>().Close();
			Init(target);
		}
	}

	protected override void SetUIInfo(ref FeedUIResult _info)
	{
		_info.ShowRecipeComponent = true;
		bool gotFree = false;
		bool gotDrops = false;
		bool gotBusy = false;
		foreach (ComponentJobQueueData componentJobQueueData in targetJobs)
		{
			// An entity with a waiting drop counts only toward the basket and is never classed as
			// free or busy.
			if (componentJobQueueData.GotDrop())
			{
				gotDrops = true;
				continue;
			}
			EntityJob job = componentJobQueueData.GetCurrentJob();
			if (job == null)
				gotFree = true;
			else
				gotBusy = true;
		}
		
		SetDropAndReciept(ref _info, gotFree, gotDrops);
		_info.ProgressbarTargets = gotBusy ? targetJobs : null;
		// For example, with one animal busy and one holding a drop, the basket shows, recipes
		// hide, progress bars cover targetJobs and AutoClose is false. If every animal is busy,
		// AutoClose is true.
		_info.AutoClose = !gotDrops && !gotFree;
	}

	protected override bool DragHandle(GameObject _object, int _reciepeId)
	{
		if (this.target == null)
			return false;
		EntityView component = _object.GetComponent<EntityView>();
		// Any entity of the target's category returns true, even when OnRecieptEnter refused it;
		// the panel and items hide only when it accepted.
		if (component != null && component.Entity != null && this.target.EntityData.Category == component.Entity.EntityData.Category)
		{
			if (OnRecieptEnter(_reciepeId, component.Entity))
			{
				this.HidePanelAndItems();
			}
			return true;
		}
		return false;
	}
	
	private bool OnRecieptEnter(int id, EntityBase entity)
	{
		if (IsInCollectedItem(entity))
			return false;
		
		if (id >= 0)
		{
			ComponentJobQueueData data = entity.GetData<ComponentJobQueueData>();
			Queue<EntityJob> jobs = data.GetJobs();
			if (entity.EntityData == target.EntityData)
			{
				// A job is accepted while the queue holds fewer than slots + 1 jobs: with 2 slots,
				// a queue of 0 to 2 jobs takes another. The entity must also have the target's
				// exact EntityData and no pending drop.
				if (jobs == null || jobs.Count < data.GetQueueSlots() + 1)
				{
					if (!data.GotDrop())
					{
						// The entity is marked before the recipe lookup, so a failed lookup still
						// blocks it for the rest of the drag.
						AddInCollectedItem(entity);
						ItemCraftData receipe = data.Settings.GetRecipe(id);
						if (receipe == null)
						{
							Debug.LogError("Can't find recipe for item with it " + id);
							return false;
						}
						if (Player.Current.Items.RemoveItems(receipe.Components, entity.ViewGameObject, StatisticTag.RECIPE, DisplayType.Normal))
						{
							AddJob(receipe, entity);
						}
						else
						{
							// If the ingredients can't be removed, the entity is handed to
							// StartQueueAdd with the first component's icon, and OnRecipeeDragEnd
							// later calls StartQueueJobStart with the recipe id.
							StartQueueAdd(entity, receipe.Components[0].Data.icon);
						}
						return true;
					}
				}
			}
		}
		else
		{
			return OnBasketEnter(entity);
		}
		return false;
	}

	private bool OnBasketEnter(EntityBase entity)
	{
		ComponentJobQueueData data = entity.GetData<ComponentJobQueueData>();
		if (!data.GotDrop())
			return false;
		// When claiming fails, the drops are cast to items and given to UIStorage.Extend. The
		// entity is not marked collected and the method returns false.
		if (!data.ClaimDropAll(true, null, DisplayType.Normal))
		{
			List<Mimenia.SDK.Items.Item> stOutput = new List<Mimenia.SDK.Items.Item>(data.GetDrop().Length);
			foreach (EntityDrop drop in data.GetDrop())
				stOutput.Add((Mimenia.SDK.Items.Item)(EntityProduction)drop);
			UIStorage.Extend(stOutput);
			return false;
		}
		AddInCollectedItem(entity);
		return true;
	}

	private void AddJob(ItemCraftData _recipe, EntityBase _entity)
	{
		_entity.GetData<ComponentJobQueueData>().AddJob(_recipe);
	}

	protected override void OnRecipeeDragEnd(int _recipeID, bool _isCanceled)
	{
		// Clearing first lets the next drag visit every entity again.
		CollectedItem.Clear();
		ShowPanelAndItems();
		if (startQueue != null)
		{
			StartQueueJobStart(_recipeID);
			StartQueueClear();
		}
		if (IsOpened && !_isCanceled)
			Init(target);
	}
}
