// Stand-in for Prime31 GameCenter's GameCenterManager: the events by which Game Center's answers reach the
// game (only those src listens to).
using System;
using System.Collections.Generic;

public static class GameCenterManager
{
	public static event Action<string> retrieveScoresFailed;
	public static event Action<List<GameCenterScore>> scoresLoaded;

	internal static void RaiseRetrieveScoresFailed(string error)
	{
		if (retrieveScoresFailed != null)
		{
			retrieveScoresFailed(error);
		}
	}

	internal static void RaiseScoresLoaded(List<GameCenterScore> scores)
	{
		if (scoresLoaded != null)
		{
			scoresLoaded(scores);
		}
	}
}
