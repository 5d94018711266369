/** Controls what color nodes will be drawn with in the editor. */
public enum GraphDebugMode {
	/** Color nodes according to their area ID clives. */
	Areas,
	/** Color nodes by their 'G' value clives. */
	G,
	/** Color nodes by their 'H' value clives. */
	H,
	/** Color nodes by their 'F' value clives. */
	F,
	/** Color nodes according to the penalty put on the node. */
	Penalty,
	/// <summary>
	/// Color nodes by their connections.
	/// </summary>
	Connections,
	/// <summary>
	/// Color nodes by their tags.
	/// </summary>
	Tags,
}
