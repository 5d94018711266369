/*
 * Mirrors an EntityExportParts entity in two animators: the ship animator shows "on" only while
 * the ship is away, and the chest waits while rewards are pending. Init hooks the owner's send,
 * return and reward events, and OnDestroy unhooks them.
 */
using Mimenia.SDK;
using UnityEngine;
using Mimenia.SDK.Entities;

public class EntityExportPartsView : MonoBehaviour, IEntityView
{
    public Animator Anim;
    public Animator Chest;
    EntityExportParts owner;

    // Use this for initialization
    public void Init(Mimenia.SDK.Entities.EntityBase _base, EntityData _data)
    {
        // Any other entity type leaves owner null, so no events are hooked and OnDestroy skips
        // unsubscribing.
        owner = _base as EntityExportParts;
        if (owner == null)
            return;

        owner.OnShipSend += Refresh;
        owner.OnShipReturn += Refresh;
        owner.OnRewardTaken += TakeReward;

        Refresh();
    }
    private void OnDestroy()
    {
        if (owner == null)
            return;

        owner.OnShipSend -= Refresh;
        owner.OnShipReturn -= Refresh;
        owner.OnRewardTaken -= TakeReward;

        owner = null;
    }
    void TakeReward()
    {
        Chest.Play("collect");
    }
    void Refresh()
    {
        // "on" requires an available owner whose vehicle exists and is not available.
        Anim.Play(!owner.IsAvailible || owner.Vehicle == null || owner.Vehicle.Available ? "off" : "on");
        Chest.Play(owner.IsVehicleAvailible && owner.GotRewards ? "wait" : "off");
    }
}
