/*
 * Base for map NPCs that hold at most one quest. Each NPC announces its creation and destruction
 * through static events, spawns its view from a shared "Mobs" pool and listens to its unit's stop
 * event while the view exists. Quest changes go through the Quest setter, which raises
 * OnGlobalQuestChanged. Completion grants rewards and rejection cancels; both end in the virtual
 * CompleteQuest before per-instance listeners are told, and Init relays those listeners to the
 * global events. The held quest is saved and restored under "qst".
 */
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using UnityEngine;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Quests;
using UnitEvent = System.Action<Unit>;

[RequireComponent(typeof(ComponentMapObject))]
public abstract class EntityNPC : EntityBase {
	public static event System.Action<EntityNPC> OnNPCCreate, OnNPCDestroy;
	protected System.Action<EntityNPC, QuestInfo, bool> onQuestComplete;
	public event System.Action<EntityNPC, QuestInfo, bool> OnQuestComplete { add { onQuestComplete += value; } remove { if (onQuestComplete != null) { onQuestComplete -= value; } } }

	public static event System.Action<EntityNPC, QuestInfo> OnGlobalQuestChanged;
	public static event System.Action<EntityNPC, QuestInfo, bool> OnGlobalQuestComplete;

	protected System.Action<EntityNPC> onArrived;
	public static event System.Action<EntityNPC> OnGlobalArrived;
	public event System.Action<EntityNPC> OnArrived { add { onArrived += value; } remove { if (onArrived != null) { onArrived -= value; } } }

	protected static System.Action<EntityNPC, QuestInfo> onQuestRemind;
	public static event System.Action<EntityNPC, QuestInfo> OnQuestRemind { add { onQuestRemind += value; } remove { if (onQuestRemind != null) { onQuestRemind -= value; } } }

	public QuestInfo Quest {
		get { return quest; }
		protected set {
			// Assigning the same quest raises no change event.
			if (quest == value) {
				return;
			}
			quest = value;
			OnGlobalQuestChanged.Execute(this, quest);
		}
	}
	public virtual bool IsWaitingForQuest { get { return Quest != null && CurrentEntityState == EntityState.QUEST; } }
	private QuestInfo quest;

	protected TownUnit unit;
	protected ComponentMapObjectData map { get; private set; }
	protected override void Init() {
		base.Init();
		map = GetData<ComponentMapObjectData>();
		map.IsDynamic = true;
		map.IsDraggable = false;
		OnNPCCreate.Execute(this);
		// The per-instance events are relayed to the global ones, so subscribers to either see
		// each completion and arrival.
		OnQuestComplete += (EntityNPC _npc, QuestInfo _info, bool _isComplete) => { OnGlobalQuestComplete.Execute(_npc, _info, _isComplete); };
		OnArrived += (EntityNPC _npc) => { OnGlobalArrived.Execute(_npc); };
	}
	public override void Destroy(bool _isClearing = false, bool _removeViewObject = true) {
		// A normal destroy rejects the held quest before the NPC announces its destruction; a
		// clearing destroy skips the rejection.
		if (!_isClearing) {
			TryRejectQuest();
		}
		OnNPCDestroy.Execute(this);
		base.Destroy(_isClearing, _removeViewObject);
	}

	protected override GameObject ViewObjectInstantiate(EntityData _entity) {
		// Creates the "Mobs" pool on first use and a prefab pool per prefab name that preloads one
		// instance. Each spawned unit is initialized manually.
		if (!PoolManager.Pools.TryGetValue("Mobs", out SpawnPool _cachePrefab)) {
			_cachePrefab = PoolManager.Pools.Create("Mobs");
			_cachePrefab.dontReparent = false;
		}
		if (!_cachePrefab.prefabPools.TryGetValue(_entity.prefab.name, out PrefabPool prefabPool)) {
			prefabPool = new PrefabPool(_entity.prefab.transform) {
				preloadAmount = 1,
			};
			_cachePrefab.CreatePrefabPool(prefabPool);
		}

		Transform _prefabInstance = _cachePrefab.Spawn(_entity.prefab.transform, Vector3.zero, Quaternion.identity);
		unit = _prefabInstance.GetComponent<TownUnit>();
		if (unit != null) {
			unit.InitManual();
		}
		return _prefabInstance.gameObject;
	}
	/// <summary>
	/// Unlinks the view and hides its bubbles, then returns it to the pool; the base destructor
	/// runs only if the pool is absent.
	/// </summary>
	protected override void ViewObjectDestructor() {
		ViewObject.Entity = null;
		Bubbles.HideAll(ViewObjectTransform);
		if (PoolManager.Pools.TryGetValue("Mobs", out SpawnPool _cachePrefab)) {
			_cachePrefab.Despawn(ViewObjectTransform, _cachePrefab.transform);
		} else {
			base.ViewObjectDestructor();
		}
	}

	protected override void OnViewEnable() {
		base.OnViewEnable();
		if (unit != null) {
			unit.OnStop += OnStop;
		}
	}
	protected override void OnViewDisable() {
		base.OnViewDisable();
		if (unit != null) {
			unit.OnStop -= OnStop;
		}
	}

	public virtual void GiveQuest(QuestInfo _quest = null) { }
	
	public bool TryCompleteQuest() {
		// If the task system refuses completion, nothing changes. The quest is captured because
		// CompleteQuest nulls it before listeners need it. Hidden rewards are added with no
		// display; the rest are shown and forced.
		if (!Player.Tasks.QuestComplete(Quest, false)) {
			return false;
		} 

		var _quest = Quest;
		foreach (var _reward in Quest.Rewards) {
			Mimenia.SDK.Player.Current.Items.AddItem(_reward.id, _reward.Count, ViewGameObject, StatisticTag.MobReward, Mimenia.SDK.Items.ProcessMethod.AddLocal, _reward.Visibility == QuestRewardVisibility.Hidden ? Mimenia.SDK.Items.DisplayType.None : Mimenia.SDK.Items.DisplayType.Default|Mimenia.SDK.Items.DisplayType.Force);
		}
		CompleteQuest(false);
		onQuestComplete.Execute(this, _quest, true);
		return true;
	}
	/// <summary>
	/// Cancels in the task system, clears the quest with CompleteQuest(true), then notifies with
	/// false.
	/// </summary>
	public bool TryRejectQuest() {
		if (Quest == null) {
			return false;
		} 

		var _quest = Quest;
		Controller.Player.Tasks.QuestCancel(Quest);
		CompleteQuest(true);
		onQuestComplete.Execute(this, _quest, false);
		return true;
	}
	/// <summary>
	/// Only cancels in the task system; Quest stays set until CompleteQuest or reassignment.
	/// </summary>
	public void CancelQuest() {
		if (Quest == null) {
			return;
		} 
		Controller.Player.Tasks.QuestCancel(Quest);
	}

	protected virtual void CompleteQuest(bool _isCanceled) {
		Quest = null;
	}

	protected virtual bool CanMove { get { return CurrentEntityState != EntityState.IDLE && CurrentEntityState != EntityState.STATIC; } }
	/// <summary>
	/// Moving is left to overrides; the base only re-fires the reminder for a held quest when the
	/// NPC could move.
	/// </summary>
	public virtual void StartMoving() {
		if (unit == null || unit.IsMoving || !CanMove) {
			return;
		}
		if (Quest != null && ViewObject != null) {
			onQuestRemind.Execute(this, Quest);
		}
	}
	public virtual void StopMoving() {
		if (unit == null) {
			return;
		}
		unit.Stop();
	}
	protected virtual void OnStop(Unit _unit) {
		// A stop while waiting with a quest re-fires the reminder.
		if (IsWaitingForQuest && _unit != null) {
			onQuestRemind.Execute(this, Quest);
		}
	}

	public override void Deserialize(JsonObject _data) {
		base.Deserialize(_data);
		JsonObject _quest = _data.Get<JsonObject>("qst", null);
		if (_quest != null) {
			// The saved quest is registered again with the task system, not just assigned.
			Quest = Player.Tasks.AddQuest(_quest);
		}
	}
	public override JsonObject Serialize() {
		JsonObject _data = base.Serialize();
		if (Quest != null) {
			_data["qst"] = Quest.Serialize();
		}
		return _data;
	}
}
