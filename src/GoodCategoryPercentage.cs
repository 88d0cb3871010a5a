/// <summary>
/// Per-category state held in four-slot arrays (indices 0 to 3): need flags, percentages and lock
/// durations, plus a no-lock counter; Clone gives the copy its own arrays, so changing it leaves
/// this instance unchanged.
/// </summary>
public class GoodCategoryPercentage : SerializableNoMonoBehaviour
{
	public bool completed;
	public bool[] hasNeed;
	public float[] percentage;
	public int[] lockedDuration;
	public int noLockDuration;

	public const int CATEGORY_NO_LOCK_DURATION = 36;

	public GoodCategoryPercentage()
	{
		hasNeed = new bool[4];
		percentage = new float[4];
		lockedDuration = new int[4];
		noLockDuration = 0;
	}

	public GoodCategoryPercentage Clone()
	{
		GoodCategoryPercentage result = new GoodCategoryPercentage
		{
			hasNeed = (bool[])hasNeed.Clone(),
			percentage = (float[])percentage.Clone(),
			lockedDuration = (int[])lockedDuration.Clone(),
			noLockDuration = noLockDuration
		};
		return result;
	}
}
