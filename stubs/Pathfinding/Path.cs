// Stand-in for the A* Pathfinding Project's Path (third-party asset replacement; the asset is not available here).
namespace Pathfinding;

/// <summary>Only a parameter type of the game's GetNextTargetDelegate.</summary>
public abstract class Path
{
}
