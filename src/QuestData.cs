using UnityEngine;

/// <summary>
/// A quest: its texts (language tags), the giver shown in the quest window and pop-up, and its
/// order of acts.
/// </summary>
public class QuestData : DatabaseEntry
{
    [SerializeField] private string title = "";
    [SerializeField] private string description = "";
    public GameObject GiverPrefab;
    public QuestActionsOrder Order = new QuestActionsOrder();

    public override EntryTypes Type
    {
        get { return EntryTypes.Quest; }
    }

    public string Title
    {
        get { return Language.Get(title); }
        set { title = value; }
    }

    public string Description
    {
        get { return Language.Get(description); }
        set { description = value; }
    }
}
