// Stand-in for Prime31 GameCenter's GameCenterAchievement: an achievement of the local player.
public class GameCenterAchievement
{
	public string identifier;
	public bool completed;
}
