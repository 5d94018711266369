/** Controls how graph updates are threaded.
 * \see Pathfinding.AstarPath.batchGraphUpdates */
public enum GraphUpdateThreading {
	/** All graph updates are done in the Unity thread using coroutines. */
	UnityThread,
	/** All graph updates are done in a separate thread.
	 * "Immediate" graph updates (like GraphUpdateObject with updatePhysics=false) will be applied
	 * IMMEDIATELY when AstarPath.FlushGraphUpdates is called.
	 * This is useful if you want to apply changes to the graph IMMEDIATELY, and do not want to wait until the next frame.
	 */
	SeparateThread,
	/** All graph updates are done in a separate thread.
	 * \deprecated not optimized */
	SeparateAndUnityInit
}
