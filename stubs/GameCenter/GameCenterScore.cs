// Stand-in for Prime31 GameCenter's GameCenterScore: one player's score on a leaderboard.
public class GameCenterScore
{
	public string playerId;
	public string alias;
	public int value;
}
