/*
 * Keeps a map object from being dragged and handles its first selection by showing a soaring level
 * number.
 */
using Mimenia.SDK.Entities;
using UnityEngine;

public class EntityLocked : EntityBase {
    protected override void Init() {
        base.Init();

        var data = GetData<ComponentMapObjectData>();
        data.IsDraggable = false;
        data.OnSelectFirst += BlockIt;
    }

    bool BlockIt(bool _b) {
        // With ten defined levels, this shows 11.
        SoaringText.instance.Init(Mimenia.SDK.PlayerExperience.instance.levels.Length + 1, 1f);
        return true;
    }
    public override JsonObject Serialize() {
        return null;
    }
}
