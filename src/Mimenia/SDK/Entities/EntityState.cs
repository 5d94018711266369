namespace Mimenia.SDK.Entities
{
	/// <summary>
	/// States of the entity state machine; saved with the entity.
	/// </summary>
	public enum EntityState
	{
		NONE,
		IDLE,
		STATIC,
		PRODUCE,
		BUILD,
		BROKEN,
		QUEST,
		MOVE_IN,
		MOVE_OUT,
		MOVE_OUT_SAD,
		AWAY
	}

	/// <summary>
	/// Kind of an entity; storages and filters use it as a bit index (1 &lt;&lt; category).
	/// </summary>
	public enum EntityCategory
	{
		None,
		Farm,
		Animal,
		Paddock
	}
}
