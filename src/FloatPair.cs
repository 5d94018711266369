using System;

/// <summary>
/// A range of two floats, such as a wait time from Min to Max seconds.
/// </summary>
[Serializable]
public struct FloatPair
{
	public float Min;
	public float Max;

	public FloatPair(float _min, float _max)
	{
		Min = _min;
		Max = _max;
	}
}
