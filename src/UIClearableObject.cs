/*
 * Drives the feed panel for a clearable entity. It targets only EntityClearable objects and
 * subscribes to their clear-end event, then closes itself once clearing succeeds. Dragging a
 * recipe starts clearing and hides the panel, and ending the drag shows it again and ends
 * clearing. While dragging, each frame wears down the hovered item of the target.
 */
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using UnityEngine;

public class UIClearableObject : UIFeedBase
{
    protected override void SetTargets(EntityBase _entity)
    {
        EntityClearable c = _entity as EntityClearable;
        if (c != null)
        {
            // A clearable gets a single-element target array and a subscription. Any other entity
            // leaves no targets.
            this.targets = new EntityBase[] { c };
            c.OnClearEnd += this.OnCleared;
        }
        else
        {
            this.targets = null;
        }
    }

    public override void OnClose()
    {
        base.OnClose();
        // Removes the subscription made in SetTargets.
        EntityClearable c = this.target as EntityClearable;
        if (c != null)
        {
            c.OnClearEnd -= this.OnCleared;
        }
    }

    private void OnCleared(bool _b)
    {
        if (_b)
        {
            // Closing first lets OnClose unsubscribe from the cleared target.
            this.Close();
            this.target = null;
        }
    }

    protected override void OnRecipeDragStart(int _reciepeId)
    {
        base.OnRecipeDragStart(_reciepeId);
        EntityClearable c = ((EntityClearable)this.target);
        c.ClearingBegin();
        this.HidePanelAndItems();
    }

    protected override void OnRecipeeDragEnd(int _recipeID, bool _isCanceled)
    {
        base.OnRecipeeDragEnd(_recipeID, _isCanceled);

        this.ShowPanelAndItems();
        EntityClearable c = ((EntityClearable)this.target);
        if (c != null)
        {
            c.ClearingEnd();
        }
    }

    protected override bool DragHandle(GameObject _mouseObject, int _reciepeId)
    {
        ClearableObjectItem c = _mouseObject.GetComponent<ClearableObjectItem>();
        if (c != null && c.State < ClearableObjectItem.ClearState.ClearingEnd)
        {
            // Items that belong to a different clearable are ignored.
            if(this.target != c.Owner.Owner)
            {
                return false;
            }

            // Damage is scaled by frame time, so it is a rate per second: life 10 at 5 per second
            // lasts about 2 seconds of hovering. Once life reaches 0 the state becomes
            // ClearingEnd, and later frames fail the state check and return false.
            c.Life -= c.DamagePerSecond * Time.deltaTime;
            c.State = c.Life <= 0 ?
                ClearableObjectItem.ClearState.ClearingEnd : ClearableObjectItem.ClearState.Clearing;
            return true;
        }
        return false;
    }

    protected override void SetUIInfo(ref FeedUIResult _info)
    {
        _info.HarvestSprite = this.targetJob.Settings.CollectorImage;
    }
}
