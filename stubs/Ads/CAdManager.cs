// Stand-in for the ads plugin's CAdManager: only the banner positions are named by src.
public class CAdManager
{
	public enum AdPosition
	{
		Top,
		Bottom
	}
}
