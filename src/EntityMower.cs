/*
 * Runs a temporary, non-draggable mower that walks to random points of its Area's zone border
 * until the area's unlock time passes. Each move subscribes OnStop once through ApplyOnStop. A
 * stop before that time runs WaitAndStart, which plays a random idle clip on every fourth stop
 * before moving again. Clicking selects the Area, its own timer end stops the mower with
 * stay_hello, and a global unlock event while the Area is unlocked plays a puff and destroys the
 * mower after half a second.
 */
using Mimenia.SDK.Entities;
using System.Collections;
using UnityEngine;

public class EntityMower : EntityBase {
	private TownUnit unit;
	public Area Area { get; set; }
	/// <summary>
	/// Counts stops since the last idle clip and resets at 4.
	/// </summary>
	private int turnCount = 0;
	/// <summary>
	/// Keeps OnStop from being subscribed twice to the unit.
	/// </summary>
	private bool onStopApplied;

	protected override void Init() {
		base.Init();
		IsTemporary = true;
		ComponentMapObjectData _data = GetData<ComponentMapObjectData>();
		_data.IsDraggable = false;
		_data.IsDynamic = true;
		_data.IsClickableSet(this, true, 5);
		_data.OnSelectFirst += OnSelect;
	}
	/// <summary>
	/// Only a selection is handled; it selects the Area and returns true.
	/// </summary>
	private bool OnSelect(bool b) {
		if (b) {
			AreaManager.SelectArea(Area);
			return true;
		} else
			return false;
	}
	protected override void OnViewEnable() {
		base.OnViewEnable();
		Area.OnTimerEnd += OnTimerEnd;
		Area.OnGlobalUnlocked += Check;
		unit = ViewObject.GetComponent<TownUnit>();
		// The mower walks in its border's space, where MoveStart picks its points.
		ViewObjectTransform.SetParent(Area.ZoneBorder.transform);
		MoveStart();
	}
	private void Check(Area area, bool unlocked) {
		if (unlocked && Area.Unlocked && ViewObject != null)
			ViewObject.StartCoroutine(WaitAndDestroy());
	}
	IEnumerator WaitAndDestroy() {
		PlayEffect();
		yield return new WaitForSeconds(0.5f);
		Destroy(false, true);
	}

	/// <summary>
	/// Ignores stops once the unlock time has passed and while the unit still reports moving.
	/// </summary>
	protected virtual void OnStop(Unit _unit) {
		if (Area.UnlockFinishTime <= Mimenia.SDK.Tools.Clocks.time) {
			return;
		}
		if (unit.IsMoving) {
			return;
		}
		MoveStop();
		
		if (ViewObject != null)
			ViewObject.StartCoroutine(WaitAndStart());
	}

	IEnumerator WaitAndStart() {
		turnCount++;
		// Stops 1 to 3 resume on the next frame. The fourth resets the count, plays an idle clip
		// and waits its length minus one frame.
		if (turnCount < 4)
			yield return null;
		else {
			turnCount = 0;
			unit.appearance.TriggerState(unit.appearance.IdleAnimationStates.GetRandom().Value);
			yield return null;
			yield return new WaitForSeconds(unit.appearance.Animator.GetCurrentAnimatorStateInfo(0).length - Time.deltaTime);
		}
		MoveStart();
	}
	public void MoveStart() {
		if (unit == null || unit.IsMoving) {
			return;
		}
		if (ViewObject == null) {
			return;
		}
		if (Area == null) {
			return;
		}
		ApplyOnStop();
		// The point is picked in the border's space, matching the parent set in OnViewEnable.
		bool _ok = unit.Move(Area.ZoneBorder.GetRandomPoint(true));
		unit.appearance.TriggerState("work_3");
		if (!_ok) {
			// Retries with a new random border point on a later frame when the move fails.
			ViewObject.StartCoroutine(WaitAndStart());
		}
	}
	protected void DisapplyOnStop() {
		if (!onStopApplied) {
			return;
		}
		unit.OnStop -= OnStop;
		onStopApplied = false;
	}
	protected void ApplyOnStop() {
		if (onStopApplied) {
			return;
		}
		unit.OnStop += OnStop;
		onStopApplied = true;
	}

	public void MoveStop() {
		if (unit == null || !unit.IsMoving) {
			return;
		}
		DisapplyOnStop();
		unit.Stop();
	}

	protected override void OnViewDisable() {
		base.OnViewDisable();
		Area.OnTimerEnd -= OnTimerEnd;
		Area.OnGlobalUnlocked -= Check;
	}
	private void OnTimerEnd(Area area) {
		// Only its own Area's timer counts. Stopping all coroutines keeps a pending WaitAndStart
		// from moving the mower again.
		if (area.Index == Area.Index) {
			Area.OnTimerEnd -= OnTimerEnd;
			ViewObject.StopAllCoroutines();
			MoveStop();
			unit.appearance.TriggerState("stay_hello");
		}
	}

	void PlayEffect() {
		SpawnPool _cacheParticles = PoolManager.Pools["particles"];
		Transform _prefabInstance = _cacheParticles.Spawn("Puff");
		_prefabInstance.transform.position = ViewObjectTransform.position;
		foreach (ParticleSystem _particle in _prefabInstance.GetComponentsInChildren<ParticleSystem>(true)) {
			_particle.Play();
		}
		// The puff is returned to the particles pool after 4 seconds.
		_cacheParticles.Despawn(_prefabInstance, 4);
	}
}
