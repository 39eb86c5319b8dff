// Stand-in for the ads plugin's CAdManager: src names only the banner position type (a parameter).
public class CAdManager
{
	public enum AdPosition
	{
	}
}
