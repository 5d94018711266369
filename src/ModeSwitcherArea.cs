using UnityEngine;
/// <summary>
/// автоматически переключает состояние ModeSwitcher после открытия доступного на локации дома
/// </summary>
public class ModeSwitcherArea : MonoBehaviour
{
	public ModeSwitcher Switcher;

	public Area Area;
	/// <summary>
	/// Subscribes only while enabled. Area must already be set when OnEnable runs, or no unlock
	/// arrives.
	/// </summary>
	private void OnEnable()
	{
		if (Area != null)
		{
			Area.OnUnlocked += OnUnlock;
		}
	}

	private void OnDisable()
	{
		if (Area != null)
		{
			Area.OnUnlocked -= OnUnlock;
		}
	}

	/// <summary>
	/// Unlocked maps to mode 1, locked to mode 0.
	/// </summary>
	private void OnUnlock(bool _b)
	{
		Switcher.Mode = _b ? 1 : 0;
	}
}
