// Stand-in for Prime31 GameCenter's GameCenterBinding, with a local player. Game Center's "server" is the
// folder GameCenter/ in the data folder:
//   player.txt             "<playerId>\t<alias>" of the local player (when missing: "G:local" and the device
//                          user's name)
//   achievements.txt       "<identifier>\t<percent complete>" a line, as reported
//   leaderboard_<id>.txt   "<playerId>\t<alias>\t<value>" a line: the local player's and friends' scores
// The player is signed in by authenticateLocalPlayer; scores answer in a later frame through GameCenterManager.
// There is no Game Center screen: showing achievements logs them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

public static class GameCenterBinding
{
	private class Session
	{
		public bool mAuthenticated;
	}

	public static bool isGameCenterAvailable()
	{
		return true;
	}

	public static void authenticateLocalPlayer()
	{
		NativeSession.State<Session>().mAuthenticated = true;
		Debug.Log("GameCenter: signed in as " + LocalPlayer()[1]);
	}

	public static string playerIdentifier()
	{
		return NativeSession.State<Session>().mAuthenticated ? LocalPlayer()[0] : null;
	}

	public static void reportAchievement(string identifier, float percentComplete)
	{
		if (!NativeSession.State<Session>().mAuthenticated)
		{
			Debug.Log("GameCenter: not signed in, achievement " + identifier + " not reported");
			return;
		}
		Dictionary<string, float> achievements = ReadAchievements();
		float earlier;
		if (!achievements.TryGetValue(identifier, out earlier) || earlier < percentComplete)
		{
			achievements[identifier] = percentComplete;
		}
		List<string> lines = new List<string>();
		foreach (KeyValuePair<string, float> entry in achievements)
		{
			lines.Add(entry.Key + "\t" + entry.Value.ToString(CultureInfo.InvariantCulture));
		}
		Directory.CreateDirectory(Folder);
		File.WriteAllLines(AchievementsFile, lines);
	}

	public static void resetAchievements()
	{
		if (NativeSession.State<Session>().mAuthenticated && File.Exists(AchievementsFile))
		{
			File.Delete(AchievementsFile);
		}
	}

	public static void showAchievements()
	{
		foreach (KeyValuePair<string, float> entry in ReadAchievements())
		{
			Debug.Log("GameCenter: achievement " + entry.Key + " " + entry.Value + "%");
		}
	}

	// Scores ranked start..end (from 1), highest first. The file holds only the local player and friends,
	// so friendsOnly changes nothing.
	public static void retrieveScores(bool friendsOnly, GameCenterLeaderboardTimeScope timeScope, int start, int end, string leaderboardId)
	{
		bool authenticated = NativeSession.State<Session>().mAuthenticated;
		NativeSession.Post(() =>
		{
			if (!authenticated)
			{
				GameCenterManager.RaiseRetrieveScoresFailed("The local player is not authenticated");
				return;
			}
			List<GameCenterScore> scores = new List<GameCenterScore>();
			string path = Path.Combine(Folder, "leaderboard_" + leaderboardId + ".txt");
			if (File.Exists(path))
			{
				foreach (string line in File.ReadAllLines(path))
				{
					string[] fields = line.Split('\t');
					if (fields.Length < 3)
					{
						continue;
					}
					GameCenterScore score = new GameCenterScore();
					score.playerId = fields[0];
					score.alias = fields[1];
					score.value = int.Parse(fields[2], CultureInfo.InvariantCulture);
					scores.Add(score);
				}
			}
			scores.Sort((a, b) => b.value.CompareTo(a.value));
			int first = Math.Max(start, 1) - 1;
			int count = Math.Max(0, Math.Min(end, scores.Count) - first);
			GameCenterManager.RaiseScoresLoaded(scores.GetRange(Math.Min(first, scores.Count), count));
		});
	}

	private static string Folder
	{
		get { return Path.Combine(Engine.DataFolder, "GameCenter"); }
	}

	private static string AchievementsFile
	{
		get { return Path.Combine(Folder, "achievements.txt"); }
	}

	private static string[] LocalPlayer()
	{
		string path = Path.Combine(Folder, "player.txt");
		if (File.Exists(path))
		{
			string[] fields = File.ReadAllText(path).TrimEnd('\r', '\n').Split('\t');
			if (fields.Length > 1)
			{
				return fields;
			}
		}
		return new string[] { "G:local", Environment.UserName };
	}

	private static Dictionary<string, float> ReadAchievements()
	{
		Dictionary<string, float> achievements = new Dictionary<string, float>();
		if (File.Exists(AchievementsFile))
		{
			foreach (string line in File.ReadAllLines(AchievementsFile))
			{
				string[] fields = line.Split('\t');
				if (fields.Length > 1)
				{
					achievements[fields[0]] = float.Parse(fields[1], CultureInfo.InvariantCulture);
				}
			}
		}
		return achievements;
	}
}
