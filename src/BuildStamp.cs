using System.IO;

/// <summary>
/// The cheat menu's build date: the time the game's assembly was written.
/// </summary>
public static class BuildStamp
{
	public static string GetBuildStamp()
	{
		return File.GetLastWriteTime(typeof(BuildStamp).Assembly.Location).ToString("yyyy-MM-dd HH:mm");
	}
}
