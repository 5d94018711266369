/** Determines how the heuristic cost is calculated */
using Mimenia.SDK.Entities;

/// <summary>
/// Heuristic choice for path searches.
/// </summary>
public enum Heuristic {
	/** Manhattan distance, works only on grid graphs */
	Manhattan,
	/** Diagonal distance, works only on grid graphs */
	DiagonalManhattan,
	/** Euclidean distance */
	Euclidean,
	/** No heuristic is used, will give the same effect as Dijkstras algorithm */
	None
}
