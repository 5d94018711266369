namespace Mimenia.SDK
{
	/// <summary>
	/// An object that becomes usable after a repair or an unlock.
	/// </summary>
	public interface IUnlockable
	{
	}
}
