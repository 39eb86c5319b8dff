// Stand-in for the OpenFeint plugin (leaderboards, achievements, sign-in, score blobs). Its "server" is the
// folder OpenFeint/ in the data folder:
//   player.txt                    "<userId>\t<name>" of the local user; there once the user has approved
//                                 OpenFeint (written with the device user's name the first time the dashboard opens)
//   achievements.txt              unlocked achievement ids, one a line
//   leaderboard_<id>.txt          "<userId>\t<name>\t<score>" a line: the local user's and friends' best scores
//   blobs/<leaderboard id>/<user> the file attached to that user's score
// An approved user is signed in when the plugin starts (the OpenFeint component's Start) or when the dashboard
// opens; sign-in and downloads answer in a later frame, as the server would. There is no dashboard screen:
// opening it is logged.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

public class OpenFeint : MonoBehaviour
{
	public enum eDashboardPage
	{
		Achievements
	}

	public class Score
	{
		public string userId;
		public string name;
		public long score;
	}

	public delegate void DownloadScoresDelegate(bool success, Score[] scores);

	public static event Action<string> OnUserLoggedIn;
	// Never raised: with no dashboard screen, the user has no way to sign out.
#pragma warning disable CS0067
	public static event Action<string> OnUserLoggedOut;
#pragma warning restore CS0067

	private class Session
	{
		public string mUserId;
		public string mUserName;
		public bool mLoggingIn;
		public DownloadScoresDelegate mPendingDownload;
	}

	private void Start()
	{
		if (hasUserApprovedFeint)
		{
			LogIn();
		}
	}

	public static bool hasUserApprovedFeint
	{
		get { return File.Exists(PlayerFile); }
	}

	public static bool isOnline
	{
		get { return NativeSession.State<Session>().mUserId != null; }
	}

	public static string localUserName
	{
		get { return NativeSession.State<Session>().mUserName; }
	}

	public static void LaunchDashboard()
	{
		OpenDashboard("main page");
	}

	public static void LaunchDashboard(eDashboardPage page)
	{
		OpenDashboard(page.ToString());
	}

	public static void LaunchDashboardWithLeaderboardID(string leaderboardId)
	{
		OpenDashboard("leaderboard " + leaderboardId);
	}

	public static void SubmitHighScore(long score, string displayText, string leaderboardId)
	{
		Session session = NativeSession.State<Session>();
		if (session.mUserId == null)
		{
			Debug.Log("OpenFeint: not signed in, score " + displayText + " not submitted");
			return;
		}
		List<Score> scores = ReadScores(leaderboardId);
		Score mine = scores.Find(entry => entry.userId == session.mUserId);
		if (mine == null)
		{
			mine = new Score();
			mine.userId = session.mUserId;
			scores.Add(mine);
		}
		mine.name = session.mUserName;
		mine.score = Math.Max(mine.score, score);
		WriteScores(leaderboardId, scores);
	}

	public static void UnlockAchievement(string achievementId)
	{
		if (!hasUserApprovedFeint)
		{
			Debug.Log("OpenFeint: not approved, achievement " + achievementId + " not kept");
			return;
		}
		List<string> unlocked = new List<string>();
		if (File.Exists(AchievementsFile))
		{
			unlocked.AddRange(File.ReadAllLines(AchievementsFile));
		}
		if (!unlocked.Contains(achievementId))
		{
			unlocked.Add(achievementId);
			File.WriteAllLines(AchievementsFile, unlocked);
			Debug.Log("OpenFeint: achievement unlocked: " + achievementId);
		}
	}

	// The best scores on the leaderboard, highest first; fails when nobody is signed in.
	public static void DownloadScores(string leaderboardId, DownloadScoresDelegate onDownloaded)
	{
		Session session = NativeSession.State<Session>();
		session.mPendingDownload = onDownloaded;
		NativeSession.Post(() =>
		{
			if (session.mPendingDownload != onDownloaded)
			{
				return;
			}
			session.mPendingDownload = null;
			if (session.mUserId == null)
			{
				onDownloaded(false, null);
				return;
			}
			List<Score> scores = ReadScores(leaderboardId);
			scores.Sort((a, b) => b.score.CompareTo(a.score));
			onDownloaded(true, scores.ToArray());
		});
	}

	public static void ClearDownloadScoresDelegate()
	{
		NativeSession.State<Session>().mPendingDownload = null;
	}

	// Submits the score and attaches the file to the signed-in user's entry.
	public static void UploadScoreBlobFromFile(long score, string displayText, string leaderboardId, string filePath, Action<bool> onDone)
	{
		Session session = NativeSession.State<Session>();
		bool success = session.mUserId != null && File.Exists(filePath);
		if (success)
		{
			SubmitHighScore(score, displayText, leaderboardId);
			string blob = BlobPath(leaderboardId, session.mUserId);
			Directory.CreateDirectory(Path.GetDirectoryName(blob));
			File.Copy(filePath, blob, true);
		}
		NativeSession.Post(() => onDone(success));
	}

	// Copies the file attached to the user's (blobKey's) score to filePath.
	public static void DownloadScoreBlobToFilePath(string leaderboardId, string blobKey, string filePath, Action<bool> onDone)
	{
		string blob = BlobPath(leaderboardId, blobKey);
		bool success = NativeSession.State<Session>().mUserId != null && File.Exists(blob);
		if (success)
		{
			File.Copy(blob, filePath, true);
		}
		NativeSession.Post(() => onDone(success));
	}

	private static void OpenDashboard(string page)
	{
		if (!hasUserApprovedFeint)
		{
			// The dashboard opens on the approval screen, which the user accepts.
			Directory.CreateDirectory(Folder);
			File.WriteAllText(PlayerFile, "local\t" + Environment.UserName + "\n");
		}
		Debug.Log("OpenFeint: dashboard, " + page);
		LogIn();
	}

	private static void LogIn()
	{
		Session session = NativeSession.State<Session>();
		if (session.mUserId != null || session.mLoggingIn)
		{
			return;
		}
		session.mLoggingIn = true;
		NativeSession.Post(() =>
		{
			session.mLoggingIn = false;
			string[] player = File.ReadAllText(PlayerFile).TrimEnd('\r', '\n').Split('\t');
			session.mUserId = player[0];
			session.mUserName = player.Length > 1 ? player[1] : player[0];
			Debug.Log("OpenFeint: signed in as " + session.mUserName);
			if (OnUserLoggedIn != null)
			{
				OnUserLoggedIn(session.mUserId);
			}
		});
	}

	private static string Folder
	{
		get { return Path.Combine(Engine.DataFolder, "OpenFeint"); }
	}

	private static string PlayerFile
	{
		get { return Path.Combine(Folder, "player.txt"); }
	}

	private static string AchievementsFile
	{
		get { return Path.Combine(Folder, "achievements.txt"); }
	}

	private static string LeaderboardFile(string leaderboardId)
	{
		return Path.Combine(Folder, "leaderboard_" + leaderboardId + ".txt");
	}

	private static string BlobPath(string leaderboardId, string userId)
	{
		return Path.Combine(Folder, "blobs", leaderboardId, userId);
	}

	private static List<Score> ReadScores(string leaderboardId)
	{
		List<Score> scores = new List<Score>();
		string path = LeaderboardFile(leaderboardId);
		if (!File.Exists(path))
		{
			return scores;
		}
		foreach (string line in File.ReadAllLines(path))
		{
			string[] fields = line.Split('\t');
			if (fields.Length < 3)
			{
				continue;
			}
			Score entry = new Score();
			entry.userId = fields[0];
			entry.name = fields[1];
			entry.score = long.Parse(fields[2], CultureInfo.InvariantCulture);
			scores.Add(entry);
		}
		return scores;
	}

	private static void WriteScores(string leaderboardId, List<Score> scores)
	{
		Directory.CreateDirectory(Folder);
		List<string> lines = new List<string>();
		foreach (Score entry in scores)
		{
			lines.Add(entry.userId + "\t" + entry.name + "\t" + entry.score.ToString(CultureInfo.InvariantCulture));
		}
		File.WriteAllLines(LeaderboardFile(leaderboardId), lines);
	}
}
