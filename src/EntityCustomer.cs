/*
 * Drives a quest-giving customer through a state machine. It becomes visible once ShowRequired
 * unlocks, walks in along questPath to take a CustomerSpawner position, and draws a quest from
 * Generator. After the quest ends it walks out along walkPath and turns AWAY until its cooldown
 * timer calls OnTimer, which asks for MOVE_IN. OnStateChanged rewrites requested states according
 * to whether a quest is held or can be taken, and OnAfterStateChanged applies each state's timers,
 * clickability, paths and view. A static list of live customers, fed by the NPC create and destroy
 * events, lets a quest-pool change wake eligible customers until the active pool is full.
 */
using Mimenia.SDK;
using System.Collections;
using Mimenia.SDK.Entities;
using UnityEngine;
using System.Collections.Generic;
using Mimenia.SDK.Tools;

[RequireComponent(typeof(ComponentFilter))]
public class EntityCustomer : EntityNPC {
	/// <summary>
	/// TaskDatabase id used as the quest generator only when the filter settings supply no TaskData
	/// entry.
	/// </summary>
	[SerializeField, Id(typeof(TaskDatabase))] private int generator = -1;
	[Tooltip("Уровень, с которого моб начинает быть видим")]
	public UnlockableValue ShowRequired;
	[Tooltip("Уровень, с которого моб начинает выдавать квесты")]
	public UnlockableValue QuestRequired;
	/// <summary>
	/// walkPath is roamed while leaving or away, and questPath is where the customer stands with a
	/// quest; most movement code uses them without a null check, so SetPath must run first.
	/// </summary>
	protected UnitPath walkPath;
	protected UnitPath questPath;
	/// <summary>
	/// Clocks time before which no new quest may be taken; GiveQuest sets it to 0 and ResetTimer to
	/// now plus QuestWaitTime.
	/// </summary>
	private long nextTimer;
	private ComponentAnimatorData anim;

	/// <summary>
	/// A quarter of the pool cooldown, rounded: a cooldown of 100 gives 25.
	/// </summary>
	private int QuestWaitTime { get { return Mathf.RoundToInt(CustomerSpawner.QuestPoolCooldown * 0.25f); } }

	/// <summary>
	/// Holds each live customer, so the static pool handler can reach all of them.
	/// </summary>
	private static List<EntityCustomer> customers;
	static EntityCustomer() {
		customers = new List<EntityCustomer>();
		OnNPCCreate += (EntityNPC _npc) => {
			EntityCustomer _customer = _npc as EntityCustomer;
			if (_customer != null) {
				customers.Add(_customer);
			}
		};
		OnNPCDestroy += (EntityNPC _npc) => {
			EntityCustomer _customer = _npc as EntityCustomer;
			if (_customer != null) {
				customers.Remove(_customer);
			}
		};
		// Eligible customers are woken in shuffled order. The fullness check runs after each one
		// and stops the loop once ActivePool reaches MaxCustomers.
		CustomerSpawner.OnQuestPoolChanged += (int _i) => {
			foreach (EntityCustomer _c in customers.ToList().Shuffle()) {
				if (_c.CanTakeQuest()) {
					_c.OnTimer();
				}
				if (CustomerSpawner.ActivePool.Count >= CustomerSpawner.MaxCustomers) {
					break;
				}
			}
		};
	}

	/// <summary>
	/// Besides holding a quest in QUEST, the customer must still be active in the spawner.
	/// </summary>
	public override bool IsWaitingForQuest { get { return base.IsWaitingForQuest && CustomerSpawner.IsActive(this); } }

	protected override void Init() {
		base.Init();
		anim = GetData<ComponentAnimatorData>();
		// The generator comes from the filter component's local database entry first, falling back
		// to the serialized id.
		ComponentFilterSettings filterSettings = GetSettings<ComponentFilterSettings>();
		FilterDatabaseLocalData localData = filterSettings != null ? filterSettings.GetValue<FilterDatabaseLocalData>() : null;
		if (localData != null) {
			Generator = localData.Entry as TaskData;
		} else {
			Generator = null;
		}
		if (Generator == null) {
			Generator = TaskDatabase.instance[generator];
		}
		ShowRequired.RequiredLevel = FilterValues.GetValue(EntityData, "ShowLevel", ShowRequired.RequiredLevel);
		// The quest gate can only rise: a serialized level of 5 with a filter value of 3 stays
		// Mathf.Max(5, 3) = 5.
		QuestRequired.RequiredLevel = Mathf.Max(QuestRequired.RequiredLevel, FilterValues.GetValue(EntityData, "QuestLevel", QuestRequired.RequiredLevel));
		// While a gate is still locked, its unlock later either creates the view with a puff or
		// wakes the customer through OnTimer.
		if (!ShowRequired.Init(Player)) {
			ShowRequired.OnUnlocked += () => {
				ViewObjectCreate();
				ClickerObjectBase.PlayPuff(ViewObjectWorldPosition + Vector3.up * map.MapSize.y * 0.5f, "Puff");
			};
		}
		if (!QuestRequired.Init(Player)) {
			QuestRequired.OnUnlocked += OnTimer;
		}
	}
	public TaskData Generator { get; private set; }
	/// <summary>
	/// All three must hold: the cooldown has passed, the quest gate is open, and the spawner either
	/// already holds this customer or can seat it.
	/// </summary>
	protected bool CanTakeQuest() { return nextTimer <= Clocks.time && QuestRequired.IsUnlocked(false, "quest_required", "quest_required") && (CustomerSpawner.IsActive(this) || CustomerSpawner.CanTakePosition(this)); }
	private void GenerateQuest() {
		if (!CanTakeQuest()) {
			return;
		}
		// Any held quest is cancelled first, so the customer never holds two.
		if (Quest != null) {
			Player.Tasks.QuestCancel(Quest);
		}
		Quest = Player.Tasks.AddQuest(Generator);
		CustomerSpawner.TakePosition(this);
	}

	/// <summary>
	/// The MOVE_OUT handler calls StopTimer and drops the subscription made here; what lasts is the
	/// new nextTimer, which the AWAY handler later subscribes with.
	/// </summary>
	protected override void CompleteQuest(bool _isCanceled) {
		StartTimer(true);
		base.CompleteQuest(_isCanceled);
		CustomerSpawner.FreePosition(this);
		CurrentEntityState = EntityState.MOVE_OUT;
	}

	protected void PlayHappy() {
		if (ViewObject != null) {
			ViewObject.StartCoroutineSafe(PlayHappyRoutine());
		}
	}
	/// <summary>
	/// Waits one frame so Happy is the active clip before its timing is read. With 0.5 s left and a
	/// 1 s clip it waits 2.5 s, then walks off.
	/// </summary>
	private IEnumerator PlayHappyRoutine() {
		unit.StopWalking();
		anim.SwitchToState("Happy");
		yield return null;
		yield return new WaitForSeconds(anim.TimeTillAnimationEnd + anim.AnimationLength * 2f);
		StartMoving();
	}


	public void SetPath(UnitPath _questPath, UnitPath _walkPath) {
		walkPath = _walkPath;
		questPath = _questPath;
	}

	private void ResetTimer() { nextTimer = Clocks.time + QuestWaitTime; }
	/// <summary>
	/// Without a reset it reuses the stored nextTimer, for example one restored from a save.
	/// </summary>
	private void StartTimer(bool _resetTimer = false) {
		if (_resetTimer) {
			ResetTimer();
		}
		Clocks.Subscribe(this, nextTimer, OnTimer);
	}
	private void StopTimer() { Clocks.Unsubscribe(this); }
	/// <summary>
	/// The view is gone here, so OnStateChanged passes MOVE_IN through unchanged before the view is
	/// created.
	/// </summary>
	private void OnTimer() {
		CurrentEntityState = EntityState.MOVE_IN;
		ViewObjectCreate();
	}

	/// <summary>
	/// Clears the cooldown, makes the pool hold at least one quest and cancels the held quest in
	/// the task system. It then switches to QUEST, whose handler generates a quest only if Quest is
	/// null.
	/// </summary>
	public override void GiveQuest(Mimenia.SDK.Quests.QuestInfo _quest = null) {
		StopTimer();
		if (unit != null) {
			unit.Stop();
		}
		nextTimer = 0;
		map.IsClickableReset(this);
		if (CustomerSpawner.CurrentQuestPool == 0) {
			CustomerSpawner.CurrentQuestPool++;
		}
		CancelQuest();
		CurrentEntityState = EntityState.QUEST;
	}

	protected override void OnStop(Unit _unit) {
		base.OnStop(_unit);

		// Stopping on a point of the target path ends the walk: leaving becomes AWAY and arriving
		// becomes QUEST.
		switch (CurrentEntityState) {
			case EntityState.MOVE_OUT:
			case EntityState.MOVE_OUT_SAD:
				if (walkPath.GetOverlapping(ViewObjectWorldPosition)) {
					CurrentEntityState = EntityState.AWAY;
				}
				break;
			case EntityState.MOVE_IN:
				if (questPath.GetOverlapping(ViewObjectWorldPosition)) {
					CurrentEntityState = EntityState.QUEST;
				}
				break;
		}
		if (!CanMove) {
			StopMoving();
		}
	}
	/// <summary>
	/// Returns no view for an inactive player or while the show gate is locked. Outside
	/// initialization an AWAY customer also gets no view; during initialization it still gets one,
	/// so the AWAY handler can place it and then remove it.
	/// </summary>
	protected override GameObject ViewObjectInstantiate(EntityData _entity) {
		if (Player != Player.Active) {
			return null;
		}
		if (!ShowRequired.IsUnlocked(false, "quest_required", "quest_required")) {
			return null;
		}
		if (CurrentEntityState == EntityState.AWAY && !IsInitializing) {
			return null;
		}
		return base.ViewObjectInstantiate(_entity);
	}

	/// <summary>
	/// When set by a clearing Destroy, OnViewDisable keeps the spawner position.
	/// </summary>
	bool isClearing;
	public override void Destroy(bool _isClearing = false, bool _removeViewObject = true) {
		ShowRequired.Unsubscribe();
		QuestRequired.Unsubscribe();
		isClearing = _isClearing;
		base.Destroy(_isClearing, _removeViewObject);
	}
	protected override void OnViewDisable() {
		StopTimer();
		base.OnViewDisable();
		if(!isClearing) {
			CustomerSpawner.FreePosition(this);
		}
	}
	/// <summary>
	/// The base version is not called, so its quest reminder is not fired from here.
	/// </summary>
	public override void StartMoving() {
		if (unit == null || unit.IsMoving || !CanMove) {
			return;
		}
		switch (CurrentEntityState) {
			case EntityState.QUEST:
			case EntityState.MOVE_IN:
				unit.MoveAround(questPath);
				break;
			case EntityState.AWAY:
			case EntityState.MOVE_OUT:
			case EntityState.MOVE_OUT_SAD:
				unit.MoveAround(walkPath);
				break;
			case EntityState.STATIC:
			case EntityState.IDLE:
				break;
		}
	}
	public override void Deserialize(JsonObject _data) {
		base.Deserialize(_data);
		// A restored quest stays only if the spawner can seat the customer (forced); otherwise it
		// is cancelled. Without a quest the saved cooldown is restored, defaulting to now.
		nextTimer = Clocks.time;
		if (Quest != null) {
			if (CustomerSpawner.CanTakePosition(this, true)) {
				CustomerSpawner.TakePosition(this, true);
			} else {
				Player.Tasks.QuestCancel(Quest);
				Quest = null;
			}
		} else {
			nextTimer = _data.Get("nxt", nextTimer);
		}
	}
	public override JsonObject Serialize() {
		JsonObject _data = base.Serialize();
		// An expired cooldown is not written; Deserialize then falls back to Clocks.time.
		if (nextTimer >= Clocks.time) {
			_data["nxt"] = nextTimer;
		}
		return _data;
	}

	protected override EntityState OnStateChanged(EntityState _newState) {
		if (ViewObject == null) {
			return _newState;
		}
		EntityState _state = base.OnStateChanged(_newState);

		// NONE resolves by quest availability: during initialization the customer is placed
		// directly as QUEST or AWAY, otherwise it walks in or leaves sad. A QUEST or MOVE_IN
		// request from a customer that is neither active nor eligible becomes MOVE_OUT_SAD, or
		// stays AWAY if it is already AWAY.
		switch (_state) {
			case EntityState.NONE:
				return (Quest != null || CanTakeQuest())
					? (IsInitializing ? EntityState.QUEST : EntityState.MOVE_IN)
					: (IsInitializing ? EntityState.AWAY : EntityState.MOVE_OUT_SAD);
			case EntityState.QUEST:
			case EntityState.MOVE_IN:
				if (CustomerSpawner.IsActive(this) || CanTakeQuest()) {
					break;
				} 
				return CurrentEntityState == EntityState.AWAY ? CurrentEntityState : EntityState.MOVE_OUT_SAD;
		}
		return _state;
	}
	protected override void OnAfterStateChanged(EntityState _from, EntityState _newState) {
		if (ViewObject == null) {
			return;
		}
		switch (_newState) {
			case EntityState.AWAY:
				CancelQuest();
				if (IsInitializing) {
					var _unitPath = walkPath != null ? walkPath.GetRandom() : null;
					if (_unitPath != null) {
						ViewObjectPosition = _unitPath.GetRandomPoint();
					}
				}
				// AWAY has no view; the timer, started after the view is gone (its OnViewDisable stops
				// timers), brings the customer back through OnTimer when its cooldown ends. With no
				// quest to take it waits for the pool to grow instead (OnQuestPoolChanged).
				ViewObjectDestroy();
				if (nextTimer > Clocks.time || CanTakeQuest()) {
					StartTimer(false);
				}
				if (!IsInitializing) {
					ClickerObjectBase.PlayPuff(ViewObjectWorldPosition + Vector3.up * map.MapSize.y * 0.5f, "Puff");
				}
				break;
			case EntityState.QUEST:
				StopTimer();
				if (Quest == null) {
					GenerateQuest();
				}
				map.IsClickableReset(this);
				unit.LocalAvoidaneDisabled = false;
				// On load the customer is put on a random point of a least-used questPath entry
				// and claims it.
				if (!IsInitializing) {
					unit.MoveAround(questPath);
				} else {
					var _unitPath = questPath.GetLeastUsers().GetRandom();
					ViewObjectPosition = _unitPath.GetRandomPoint();
					unit.MoveAround(questPath, _unitPath);
					unit.UsedPoint = _unitPath;
				}
				// The bell and onArrived fire on arrival from AWAY or MOVE_IN, or on load.
				if (_from == EntityState.AWAY || _from == EntityState.MOVE_IN || IsInitializing) {
					AudioController.Play("bell");
					onArrived.Execute(this);
				}
				break;
			case EntityState.MOVE_IN:
				// The position is taken on entry, so customers still walking in count toward the
				// pool. They are not clickable and have local avoidance off meanwhile.
				if (IsInitializing) {
					ClickerObjectBase.PlayPuff(ViewObjectWorldPosition + Vector3.up * map.MapSize.y * 0.5f, "Puff");
				}
				CustomerSpawner.TakePosition(this);
				StopTimer();
				map.IsClickableSet(this, false);
				unit.LocalAvoidaneDisabled = true;
				unit.MoveAround(questPath);
				break;
			case EntityState.MOVE_OUT:
			case EntityState.MOVE_OUT_SAD:
				StopTimer();
				CancelQuest();
				map.IsClickableSet(this, false);
				unit.LocalAvoidaneDisabled = true;
				// A satisfied customer leaving QUEST plays Happy, and PlayHappyRoutine then starts
				// the walk through StartMoving.
				if (_from == EntityState.QUEST && _newState == EntityState.MOVE_OUT) {
					PlayHappy();
				} else {
					unit.MoveAround(walkPath);
				}
				break;
			// Frozen states drop the timer and quest and stop moving.
			case EntityState.STATIC:
			case EntityState.IDLE:
				StopTimer();
				CancelQuest();
				map.IsClickableReset(this);
				unit.LocalAvoidaneDisabled = true;
				StopMoving();
				break;
		}
	}
}
