using UnityEngine;

/// <summary>
/// An integer range from the family and council configs. Example: minimum 16, maximum 20 gives
/// 16 to 19, or 16 to 20 when includeMaximum is set.
/// </summary>
[System.Serializable]
public class minMaxInt
{
    public int minimum;
    public int maximum;

    public int GetRandom(bool includeMaximum = false)
    {
        // Unity's int Random.Range excludes the upper bound.
        return Random.Range(minimum, includeMaximum ? maximum + 1 : maximum);
    }
}
