// Seeded random source for gameplay choices, so the daily seed gives the same sequence.
public static class GameRandom
{
	static System.Random mRandom = new System.Random();

	public static void Init(int seed)
	{
		mRandom = new System.Random(seed);
	}

	public static int Range(int min, int maxExclusive)
	{
		return mRandom.Next(min, maxExclusive);
	}
}
