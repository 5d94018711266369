/*
 * Sets forced hiding on each target that implements IEntityHidden, skips all other targets, then
 * completes at once.
 */
using Mimenia.SDK.Tutorial;
using Mimenia.SDK.Entities;

public class TutorialActionEntityDailyToggle : TutorialAction
{
    public const string Name = "Behaviour/IEntityHidden_Toggle";
    public bool IsHidden;

    protected override void Begin()
    {
        foreach(var t in Owner.Targets)
        {
            var e = t as IEntityHidden;
            if(e == null) continue;
            e.IsForcedHidden = IsHidden;
        }

        Complete();
    }
}
