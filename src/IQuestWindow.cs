/// <summary>
/// A window contract: it opens for a quest action order and skips by default.
/// </summary>
public interface IQuestWindow
{
    void Open(QuestActionsOrder _order, bool _skip = true);
}
