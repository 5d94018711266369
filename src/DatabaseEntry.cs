using UnityEngine;

/// <summary>
/// An entry of one of the game's databases (items, entities, quests, tasks).
/// </summary>
public class DatabaseEntry : ScriptableObject
{
    public int id;
    public Sprite icon;

    public virtual EntryTypes Type
    {
        get { return EntryTypes.Unknown; }
    }
}
