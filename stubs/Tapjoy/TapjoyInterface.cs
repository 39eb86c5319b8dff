// Stand-in for the Tapjoy offers plugin's TapjoyInterface: the points balance is kept here and only offers
// completed on Tapjoy's server raise it, which none can be (no network), so it stays at zero; a consume
// larger than the balance fails. Points turn into game currency one to one.
public static class TapjoyInterface
{
	private static uint s_points;

	public static uint GetServerTapjoyPoints()
	{
		return s_points;
	}

	public static bool ConsumeServerTapjoyPoints(uint points)
	{
		if (points > s_points)
		{
			return false;
		}
		s_points -= points;
		return true;
	}

	public static uint ConvertPointsToGameCurrency(uint points)
	{
		return points;
	}
}
