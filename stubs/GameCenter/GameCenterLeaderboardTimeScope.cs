// Stand-in for Prime31 GameCenter's GameCenterLeaderboardTimeScope: the period of scores asked for; the
// scores kept here have no dates, so every request covers all time.
public enum GameCenterLeaderboardTimeScope
{
	AllTime
}
